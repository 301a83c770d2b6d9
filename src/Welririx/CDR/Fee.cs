using System;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.CDR.TradeLicense;

namespace Welririx.CDR
{
    /// <summary>
    /// A fee charged on an application (table ApplicationFee).
    /// </summary>
    [Serializable]
    public class Fee : IFee
    {
        #region Balance rule
        /// <summary>
        /// What was applied to a fee: by the payments still in force (awaiting confirmation or confirmed),
        /// and without a payment (key 1) out of overpayment credit or deposits
        /// </summary>
        public static decimal AmountPaid(int feeKey)
        {
            // Rows with a payment key of 1 or less count as they stand. The rest count only while
            // FeePayment.IsInForce holds for their payment, so a payment that drops out of force
            // takes its share off the total without any row changing. A fee with no rows gives 0.
            return DataStore.Table("FeePaid").Rows.Cast<DataRow>()
                .Where(r => (int)r["ApplicationFeeKey"] == feeKey && ((int)r["PaymentKey"] <= 1 || FeePayment.IsInForce((int)r["PaymentKey"])))
                .Sum(r => (decimal)r["AmountApplied"]);
        }

        /// <summary>
        /// Records an amount applied to a fee, by a payment or (key 1) out of credit or deposits
        /// </summary>
        public static void Apply(int paymentKey, int feeKey, decimal amount)
        {
            // The amount is stored as given, with no check against the fee's balance; a negative
            // amount lowers what AmountPaid returns.
            DataRow row = DataStore.NewRow("FeePaid");
            row["PaymentKey"] = paymentKey;
            row["ApplicationFeeKey"] = feeKey;
            row["AmountApplied"] = amount;
        }

        /// <summary>
        /// What a deposit fee still holds: what was paid on it, less what was applied, cleared or refunded from it
        /// </summary>
        public static decimal DepositBalance(DataRow fee)
        {
            int feeKey = (int)fee["ApplicationFeeKey"];
            // Transaction amounts are added with their stored sign, so what is applied, cleared or
            // refunded lowers the balance only when it is recorded as a negative amount. Example:
            // 500 paid and an applied transaction of -200 leave 300.
            return AmountPaid(feeKey) + TransactionTotal(feeKey, FeeTransaction.DepositTypes);
        }

        /// <summary>
        /// What a fee's transactions of the types given add up to
        /// </summary>
        public static decimal TransactionTotal(int feeKey, params string[] types)
        {
            // With no types given the array is empty and the total is 0.
            return DataStore.Table("FeeTransaction").Rows.Cast<DataRow>()
                .Where(r => (int)r["ApplicationFeeKey"] == feeKey && types.Contains((string)r["TransactionType"]))
                .Sum(r => (decimal)r["Amount"]);
        }

        /// <summary>
        /// What a fee owes: its total less what payments still in force applied to it; a waived fee owes nothing
        /// </summary>
        public static decimal Balance(DataRow fee)
        {
            // A waived fee reports 0 whatever was paid on it.
            if ((bool)fee["IsWaived"])
            {
                return 0m;
            }
            // The result is not floored at zero: a total of 100 with 120 applied gives -20.
            return (decimal)fee["TotalAmount"] - AmountPaid((int)fee["ApplicationFeeKey"]);
        }
        #endregion

        private TradeLicense.FeeType m_FeeType;

        public object PrimaryKey { get { return ApplicationFeeKey; } set { ApplicationFeeKey = Convert.ToInt32(value); } }
        /// <summary>
        /// Key 1 stands for no fee; Clear and CopyFrom as new both put it back to 1.
        /// </summary>
        public int ApplicationFeeKey { get; set; } = 1;
        public IApplication Application { get; private set; } = new Application();
        public CDRProductFamily CDRProductFamily { get; set; }
        public int FeeType { get; set; } = 1;
        public FeeTypeVersion FeeTypeVersion { get; private set; } = new FeeTypeVersion();
        /// <summary>
        /// Setting the code or description with no fee type creates an empty one, and IsWaivable,
        /// IsRefundable and the TotalFor call in ModifyFee then all read that object.
        /// </summary>
        public string FeeCode { get { return m_FeeType == null ? "" : m_FeeType.FeeCode; } set { (m_FeeType = m_FeeType ?? new TradeLicense.FeeType()).FeeCode = value; } }
        public string FeeDescription { get { return m_FeeType == null ? "" : m_FeeType.FeeDescription; } set { (m_FeeType = m_FeeType ?? new TradeLicense.FeeType()).FeeDescription = value; } }

        /// <summary>
        /// The fee group a new fee was entered under, checked against its fee type when it is added
        /// </summary>
        public FeeGroup FeeGroup { get; private set; } = new FeeGroup();
        public FeeStatus FeeStatus { get; set; }
        public decimal Quantity { get; set; }
        public decimal Value { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal TotalCharged { get; private set; }
        public decimal TotalPaidAmount { get; private set; }
        public decimal TotalPaidAtCost { get; private set; }
        public decimal TotalDepositAmount { get; set; }
        public decimal RefundDepositAmount { get; set; }
        public decimal TotalUnpaidPenaltyAmount { get { return 0m; } }
        public bool IsWaived { get; set; }
        public bool IsWaivable { get { return m_FeeType != null && m_FeeType.IsWaivable; } }
        public bool IsRefundable { get { return m_FeeType != null && m_FeeType.IsRefundable; } }
        public bool IsHiddenInApplication { get; set; }
        public bool IsBillLiened { get; set; }
        public string Comments { get; set; } = "";
        public BudgetNumber BudgetNumber { get; private set; } = new BudgetNumber();
        public BudgetNumber SourceBudgetNumber { get; private set; } = new BudgetNumber();
        public BillingBill BillingBill { get; private set; } = new BillingBill();
        public int AccountKey { get { return 1; } }
        public int AdjLineItemSetupKey { get; set; } = 1;
        public int LineItemKey { get { return 1; } }

        public Result LoadByKey()
        {
            // Only the fields set below are replaced; deposit amounts, FeeGroup, BillingBill and
            // AdjLineItemSetupKey keep whatever the object held before.
            DataRow row = DataStore.Find("ApplicationFee", ApplicationFeeKey);
            if (row == null)
            {
                return Result.NoDataFound;
            }
            // Each load result is added into result rather than returned, so a failed application
            // or fee type load still lets the rest of the row be read.
            Application = new Application { ApplicationKey = (int)row["ApplicationKey"] };
            Result result = Application.LoadByKey();
            CDRProductFamily = Application.CDRProductFamily;
            FeeType = (int)row["FeeTypeKey"];
            m_FeeType = new TradeLicense.FeeType { FeeTypeKey = FeeType };
            result += m_FeeType.LoadByKey();
            FeeTypeVersion = m_FeeType.Version();
            FeeStatus = StatusOf((string)row["FeeStatus"]);
            Quantity = (decimal)row["Quantity"];
            Value = (decimal)row["Value"];
            TotalAmount = (decimal)row["TotalAmount"];
            // TotalCharged keeps the stored total from this load; later edits to TotalAmount leave
            // it as is, which lets callers put the stored total back.
            TotalCharged = TotalAmount;
            TotalPaidAmount = AmountPaid(ApplicationFeeKey);
            // Only fees of class AtCost carry the paid amount here; all others get 0.
            TotalPaidAtCost = CDR.Application.FeeClassOf(row) == "AtCost" ? TotalPaidAmount : 0m;
            IsWaived = (bool)row["IsWaived"];
            IsHiddenInApplication = (bool)row["IsHidden"];
            IsBillLiened = (bool)row["IsLiened"];
            Comments = (string)row["Comments"];
            BudgetNumber = new BudgetNumber { Code = (string)row["BudgetNumber"] };
            SourceBudgetNumber = new BudgetNumber { Code = (string)row["SourceBudgetNumber"] };
            return result;
        }

        /// <summary>
        /// Takes a fee type: its key, code, description, amount limits and whether it may be waived
        /// </summary>
        internal void TakeFeeType(TradeLicense.FeeType type)
        {
            FeeType = type.FeeTypeKey;
            m_FeeType = type;
            FeeTypeVersion = type.Version();
        }

        /// <summary>
        /// U and any other code not listed read as Unpaid.
        /// </summary>
        public static FeeStatus StatusOf(string code)
        {
            switch (code)
            {
                case "I": return FeeStatus.Invoiced;
                case "W": return FeeStatus.Waived;
                case "S": return FeeStatus.IssueWaived;
                default: return FeeStatus.Unpaid;
            }
        }

        public void Clear()
        {
            // A new Fee carries key 1 and default values; FeeGroup and BillingBill are not copied,
            // so they keep their current values.
            CopyFrom(new Fee(), false);
        }

        public void CopyFrom(IFee fee)
        {
            CopyFrom(fee, false);
        }

        /// <summary>
        /// Takes the other fee's values; as a new fee, without its key
        /// </summary>
        public void CopyFrom(IFee fee, bool asNew)
        {
            // An IFee that is not a Fee throws InvalidCastException.
            Fee other = (Fee)fee;
            ApplicationFeeKey = asNew ? 1 : other.ApplicationFeeKey;
            // Application and the fee type object are assigned, not rebuilt, so both fees then
            // share them.
            Application = other.Application;
            CDRProductFamily = other.CDRProductFamily;
            FeeType = other.FeeType;
            m_FeeType = other.m_FeeType;
            FeeTypeVersion = other.FeeTypeVersion;
            FeeStatus = other.FeeStatus;
            Quantity = other.Quantity;
            Value = other.Value;
            TotalAmount = other.TotalAmount;
            TotalCharged = other.TotalCharged;
            TotalPaidAmount = other.TotalPaidAmount;
            TotalPaidAtCost = other.TotalPaidAtCost;
            TotalDepositAmount = other.TotalDepositAmount;
            RefundDepositAmount = other.RefundDepositAmount;
            IsWaived = other.IsWaived;
            IsHiddenInApplication = other.IsHiddenInApplication;
            IsBillLiened = other.IsBillLiened;
            Comments = other.Comments;
            BudgetNumber = other.BudgetNumber;
            SourceBudgetNumber = other.SourceBudgetNumber;
            AdjLineItemSetupKey = other.AdjLineItemSetupKey;
        }

        /// <summary>
        /// Saves what changed since the copy taken when the fee was opened (quantity and value, the total
        /// within the fee type's limits, waived, hidden, lien, comments) and records the change as a
        /// FeeAdjusted transaction of the difference in total, with the reason given
        /// </summary>
        public Result ModifyFee(IFee oldFee, string reason)
        {
            DataRow row = DataStore.Find("ApplicationFee", ApplicationFeeKey);
            // The key check makes a snapshot taken with CopyFrom(fee) a precondition, so a
            // snapshot copied as new (key 1) is refused.
            if (row == null || oldFee.ApplicationFeeKey != ApplicationFeeKey)
            {
                return new Result(this, 2406996, ResultSeverity.Error, "The fee is not the one opened.");
            }
            if (m_FeeType != null)
            {
                // The total is recomputed from the fee type here, so a total the caller set
                // directly is replaced whenever a fee type is known.
                TotalAmount = m_FeeType.TotalFor(Value, Quantity);
            }
            bool changed = false;
            // Only columns whose value differs from the snapshot are written, and any such write
            // marks the fee as changed.
            Action<string, object, object> save = (column, now, then) =>
            {
                if (!Equals(now, then))
                {
                    row[column] = now;
                    changed = true;
                }
            };
            // Waived takes precedence over invoiced, and every other status, IssueWaived included,
            // is written as U.
            Func<IFee, string> statusCode = fee => fee.IsWaived ? "W" : fee.FeeStatus == FeeStatus.Invoiced ? "I" : "U";
            save("Quantity", Quantity, oldFee.Quantity);
            save("Value", Value, oldFee.Value);
            save("TotalAmount", TotalAmount, oldFee.TotalAmount);
            save("IsWaived", IsWaived, oldFee.IsWaived);
            save("FeeStatus", statusCode(this), statusCode(oldFee));
            save("IsHidden", IsHiddenInApplication, oldFee.IsHiddenInApplication);
            save("IsLiened", IsBillLiened, oldFee.IsBillLiened);
            // A null comment and an empty one count as the same.
            save("Comments", Comments ?? "", oldFee.Comments ?? "");
            if (changed)
            {
                // This is recorded for any saved change, so a change to only the comments or the
                // lien flag records an amount of 0. A total going from 100 to 80 records -20.
                new FeeTransaction { Reason = reason }.Record(FeeTransaction.FeeAdjusted, Application.ApplicationKey, ApplicationFeeKey, 1, TotalAmount - oldFee.TotalAmount);
            }
            return Result.Success;
        }
    }
}
