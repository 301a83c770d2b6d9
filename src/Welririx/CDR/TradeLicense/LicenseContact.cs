/*
 * Loads one licence contact row by applicant key, reading whether it is the primary applicant and
 * then loading its contact record.
 */
using System;
using System.Data;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Resources;

namespace Welririx.CDR.TradeLicense
{
    /// <summary>
    /// A contact of a licence: the licensee or an additional contact (table LicenseContact).
    /// </summary>
    [Serializable]
    public class LicenseContact : ILicenseContact
    {
        public object PrimaryKey { get { return ApplicantKey; } set { ApplicantKey = Convert.ToInt32(value); } }
        public int ApplicantKey { get; set; } = 1;
        public IContact Contact { get; private set; } = new Contact();
        public bool IsPrimary { get; private set; }

        /// <summary>
        /// The default key of 1 finds no row and returns NoDataFound. Otherwise the contact's own
        /// load result is returned, so a failed contact load is reported as well.
        /// </summary>
        public Result LoadByKey()
        {
            DataRow row = DataStore.Find("LicenseContact", ApplicantKey);
            if (row == null)
            {
                return Result.NoDataFound;
            }
            IsPrimary = (bool)row["IsPrimary"];
            Contact = new Contact { ContactKey = (int)row["ContactKey"] };
            return Contact.LoadByKey();
        }
    }
}
