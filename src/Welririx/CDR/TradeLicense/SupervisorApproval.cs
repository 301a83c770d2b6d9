using System;
using Welririx.Core;
using Welririx.Core.AccessControl;

namespace Welririx.CDR.TradeLicense
{
    /// <summary>
    /// The supervisor who approves an operation on a licence; the page gives the supervisor's user name.
    /// </summary>
    [Serializable]
    public class SupervisorApproval : ISupervisorApproval
    {
        public object PrimaryKey { get; set; }
        public IAccessUser Supervisor { get; private set; } = new AccessUser();
        public ITradeLicense TradeLicense { get; set; }
    }
}
