using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core.Data;

namespace Welririx.CDR
{
    /// <summary>
    /// A list of fees, such as an application's unpaid fees.
    /// </summary>
    [Serializable]
    public class FeeCollection : IFeeCollection
    {
        private readonly List<IFee> m_Fees = new List<IFee>();

        public object PrimaryKey { get; set; }

        /// <summary>
        /// The fees as a table, the columns named by the Bind of the grids
        /// </summary>
        public DataTable Table
        {
            get { return Application.FeeTable(m_Fees.Select(f => DataStore.Find("ApplicationFee", f.ApplicationFeeKey))); }
        }

        public void Add(IFee fee)
        {
            m_Fees.Add(fee);
        }

        public IEnumerator GetEnumerator()
        {
            return m_Fees.GetEnumerator();
        }
    }
}
