/*
 * Describes one fee type read from the FeeType table and computes totals clamped to the minimum
 * and maximum stored on the same row. LoadByKey fills the fields and keeps the row, which Version
 * and TotalFor read for the limits, so totals are unclamped until a load has succeeded.
 * GetFeeTypes treats one instance's code, description, group and licence type as a filter over
 * every fee type and returns the matches as a pageable data set.
 */
using System;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

namespace Welririx.CDR.TradeLicense
{
    /// <summary>
    /// A kind of fee that a licence type charges (table FeeType), with its current value and limits.
    /// </summary>
    [Serializable]
    public class FeeType : IFeeType
    {
        public object PrimaryKey { get { return FeeTypeKey; } set { FeeTypeKey = Convert.ToInt32(value); } }
        public int FeeTypeKey { get; set; } = 1;
        public string FeeCode { get; set; } = "";
        public string FeeDescription { get; set; } = "";
        public ApplicationFeeType FeeClass { get; private set; }
        public TradeLicenseType LicenseType { get; set; } = new TradeLicenseType();
        public FeeGroup FeeGroup { get; private set; } = new FeeGroup();
        public decimal DefaultValue { get; private set; }
        public decimal DefaultQuantity { get; private set; }
        public bool IsWaivable { get; private set; }
        public bool IsRefundable { get; private set; }

        /// <summary>
        /// The row found by the last LoadByKey; null before a load or after one that found nothing.
        /// </summary>
        private DataRow m_Row;

        public Result LoadByKey()
        {
            m_Row = DataStore.Find("FeeType", FeeTypeKey);
            if (m_Row == null)
            {
                return Result.NoDataFound;
            }
            FeeCode = (string)m_Row["FeeCode"];
            FeeDescription = (string)m_Row["FeeDescription"];
            // FeeClass is stored as the enum member's name; Enum.Parse throws when the text names
            // no member.
            FeeClass = (ApplicationFeeType)Enum.Parse(typeof(ApplicationFeeType), (string)m_Row["FeeClass"]);
            LicenseType = new TradeLicenseType { LicenseTypeKey = (int)m_Row["LicenseTypeKey"] };
            DataRow group = DataStore.Find("FeeGroup", (int)m_Row["FeeGroupKey"]);
            // Only the group's code is kept, and a missing group row leaves it empty rather than
            // failing the load.
            FeeGroup = new FeeGroup { Code = group == null ? "" : (string)group["Code"] };
            DefaultValue = (decimal)m_Row["DefaultValue"];
            DefaultQuantity = (decimal)m_Row["DefaultQuantity"];
            IsWaivable = (bool)m_Row["IsWaivable"];
            IsRefundable = (bool)m_Row["IsRefundable"];
            return Result.Success;
        }

        /// <summary>
        /// The version in force: this fee type with its amount limits
        /// </summary>
        public FeeTypeVersion Version()
        {
            // With no loaded row both flags are false and both limits zero, so TotalFor returns
            // the plain rounded product.
            return new FeeTypeVersion
            {
                FeeType = this,
                UseMinimumFeeAmount = m_Row != null && (bool)m_Row["UseMinimumFeeAmount"],
                MinimumFeeAmount = m_Row == null ? 0m : (decimal)m_Row["MinimumFeeAmount"],
                UseMaximumFeeAmount = m_Row != null && (bool)m_Row["UseMaximumFeeAmount"],
                MaximumFeeAmount = m_Row == null ? 0m : (decimal)m_Row["MaximumFeeAmount"]
            };
        }

        /// <summary>
        /// The total of a quantity at the current value, within the minimum and maximum
        /// </summary>
        public decimal TotalFor(decimal value, decimal quantity)
        {
            FeeTypeVersion version = Version();
            // Math.Round to two places rounds midpoints to even by default: value 0.25 and
            // quantity 0.5 give 0.125, which becomes 0.12, not 0.13.
            decimal total = Math.Round(value * quantity, 2);
            // The minimum is applied before the maximum, so a row whose minimum exceeds its
            // maximum ends at the maximum: with min 50, max 40 and product 10, the total is 40.
            if (version.UseMinimumFeeAmount && total < version.MinimumFeeAmount)
            {
                total = version.MinimumFeeAmount;
            }
            if (version.UseMaximumFeeAmount && total > version.MaximumFeeAmount)
            {
                total = version.MaximumFeeAmount;
            }
            return total;
        }

        /// <summary>
        /// The fee types of this one's licence type (if set) whose code, description and group code begin
        /// with this one's (those set); NoDataFound when none. Keyed by APTRADEFEETYPEKEY, the other
        /// columns named by the Bind of the fee type grids
        /// </summary>
        public Result GetFeeTypes(out DataSetPager feeTypes)
        {
            DataTable table = new DataTable("FeeType");
            table.Columns.Add("APTRADEFEETYPEKEY", typeof(int));
            table.Columns.Add("FeeType.FeeTypeKey", typeof(int));
            table.Columns.Add("FeeType.FeeLibraryType.FeeCode", typeof(string));
            table.Columns.Add("FeeType.FeeLibraryType.FeeDescription", typeof(string));
            table.Columns.Add("FeeType.FeeLibraryType.FeeGroup", typeof(string));
            // A null or blank start, once trimmed, matches every text, so unset filter fields do
            // not narrow the list; "ab " matches "ABC" ignoring case.
            Func<string, string, bool> begins = (text, start) => text.StartsWith((start ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
            foreach (DataRow row in DataStore.Table("FeeType").Rows)
            {
                // Each candidate goes through LoadByKey, one lookup of its row and one of its
                // group, so its group code is compared the same way it is shown.
                FeeType type = new FeeType { FeeTypeKey = (int)row["FeeTypeKey"] };
                type.LoadByKey();
                // A licence type key of 1 or less, the default, means no licence type filter.
                if ((LicenseType.LicenseTypeKey <= 1 || type.LicenseType.LicenseTypeKey == LicenseType.LicenseTypeKey)
                    && begins(type.FeeCode, FeeCode) && begins(type.FeeDescription, FeeDescription) && begins(type.FeeGroup.Code, FeeGroup.Code))
                {
                    table.Rows.Add(type.FeeTypeKey, type.FeeTypeKey, type.FeeCode, type.FeeDescription, type.FeeGroup.Code);
                }
            }
            DataSet data = new DataSet();
            data.Tables.Add(table);
            // feeTypes is always assigned, holding an empty table when nothing matched, alongside
            // the NoDataFound result.
            feeTypes = new DataSetPager(data);
            return table.Rows.Count == 0 ? Result.NoDataFound : Result.Success;
        }
    }
}
