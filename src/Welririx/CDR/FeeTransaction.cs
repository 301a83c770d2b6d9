using System;
using System.Data;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.CDR
{
    /// <summary>
    /// A money movement on an application outside the payments (table FeeTransaction): reversals,
    /// overpayment credit applied, refunded or transferred, deposits applied, cleared or refunded, discounts applied.
    /// Its reason, authorisation, comments and budget number come from the page that asks for it.
    /// </summary>
    [Serializable]
    public class FeeTransaction : IFeeTransaction
    {
        #region Transaction types
        public const string PaymentReversed = "PaymentReversed";
        public const string CreditApplied = "CreditApplied";
        public const string OverpaymentRefund = "OverpaymentRefund";
        public const string OverpaymentTransferOut = "OverpaymentTransferOut";
        public const string OverpaymentTransferIn = "OverpaymentTransferIn";
        public const string DepositApplied = "DepositApplied";
        public const string DepositCleared = "DepositCleared";
        public const string DepositRefund = "DepositRefund";
        public const string FeeAdjusted = "FeeAdjusted";
        public const string FeeRefund = "FeeRefund";
        public const string DiscountApplied = "DiscountApplied";

        /// <summary>
        /// The types that move an application's overpayment credit, and those that move a deposit fee's balance
        /// </summary>
        public static readonly string[] CreditTypes = { CreditApplied, OverpaymentRefund, OverpaymentTransferOut, OverpaymentTransferIn };
        public static readonly string[] DepositTypes = { DepositApplied, DepositCleared, DepositRefund };
        #endregion

        public object PrimaryKey { get { return TransactionNumber; } set { TransactionNumber = Convert.ToInt32(value); } }
        public int TransactionNumber { get; set; } = 1;
        public IApplication Application { get; set; } = new Application();
        public decimal Amount { get; set; }
        public DateTime TransactionDateTime { get; private set; }
        public string TransactionType { get; private set; } = "";
        public string Reason { get; set; } = "";
        public string Authorization { get; set; } = "";
        public string Comments { get; set; } = "";
        public string BudgetNumber { get; set; } = "";

        public Result LoadByKey()
        {
            DataRow row = DataStore.Find("FeeTransaction", TransactionNumber);
            if (row == null)
            {
                return Result.NoDataFound;
            }
            Application = new Application { ApplicationKey = (int)row["ApplicationKey"] };
            Amount = (decimal)row["Amount"];
            TransactionDateTime = (DateTime)row["TransactionDateTime"];
            TransactionType = (string)row["TransactionType"];
            Reason = (string)row["Reason"];
            Authorization = (string)row["Authorization"];
            Comments = (string)row["Comments"];
            BudgetNumber = (string)row["BudgetNumber"];
            return Result.Success;
        }

        /// <summary>
        /// Records a transaction of this reason, authorisation, comments and budget number; returns its number
        /// </summary>
        public int Record(string type, int applicationKey, int feeKey, int paymentKey, decimal amount)
        {
            DataRow row = DataStore.NewRow("FeeTransaction");
            row["ApplicationKey"] = applicationKey;
            row["ApplicationFeeKey"] = feeKey;
            row["PaymentKey"] = paymentKey;
            row["TransactionType"] = type;
            row["Amount"] = amount;
            row["TransactionDateTime"] = ServerApplication.GetDateNow();
            row["Reason"] = Reason ?? "";
            row["Authorization"] = Authorization ?? "";
            row["Comments"] = Comments ?? "";
            row["BudgetNumber"] = BudgetNumber ?? "";
            return (int)row["TransactionNumber"];
        }
    }
}
