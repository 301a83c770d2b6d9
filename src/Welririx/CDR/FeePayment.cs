/*
 * Holds one row of the FeePayment table in memory. LoadByKey fills every property from the row
 * found by PaymentKey, and Clear and CopyFrom overwrite them all from another instance.
 * GetFeesPaidByPaymentKey joins this payment's FeePaid rows to their fees and fee types. The
 * one-letter status codes are compared with the Status column here in IsInForce, and Application
 * uses them to pick the payments that count toward overpayment credit.
 */
using System;
using System.Data;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.Resources;

namespace Welririx.CDR
{
    /// <summary>
    /// A payment taken for an application's fees (table FeePayment). It awaits confirmation until the
    /// amount confirmed reaches its amount; a voided or reversed payment is no longer in force.
    /// </summary>
    [Serializable]
    public class FeePayment : IFeePayment
    {
        #region Status codes
        /// <summary>
        /// Awaiting and Confirmed are the two statuses Application passes to PaymentRows, so only
        /// payments in these states reach the payment grids and the overpayment sum.
        /// </summary>
        public const string Awaiting = "A";
        public const string Confirmed = "C";
        public const string Voided = "V";
        public const string Reversed = "R";

        /// <summary>
        /// Whether a payment still counts: awaiting confirmation or confirmed
        /// </summary>
        public static bool IsInForce(int paymentKey)
        {
            // A key with no row gives false rather than throwing, so an unknown payment counts as
            // not in force.
            DataRow row = DataStore.Find("FeePayment", paymentKey);
            return row != null && ((string)row["Status"] == Awaiting || (string)row["Status"] == Confirmed);
        }
        #endregion

        /// <summary>
        /// Any key object is converted to an int, so a string such as "42" selects payment 42.
        /// </summary>
        public object PrimaryKey { get { return PaymentKey; } set { PaymentKey = Convert.ToInt32(value); } }
        public int PaymentKey { get; set; } = 1;
        public IApplication Application { get; private set; } = new Application();
        public ApplicationPaymentMethod PaymentMethod { get; set; }
        public decimal PaymentAmount { get; set; }
        public decimal AmountConfirmed { get; set; }
        public DateTime PaymentDateTime { get; set; }
        /// <summary>
        /// Status changes only through LoadByKey or CopyFrom, and the empty default matches none of
        /// the status codes.
        /// </summary>
        public string Status { get; private set; } = "";
        public IContact Contact { get; private set; } = new Contact();
        public IEscrowAccount EscrowAccount { get; set; } = new EscrowAccount();
        public Employee TakenBy { get; set; } = new Employee();
        public string CheckNumber { get; set; } = "";
        public string CheckIssuingBank { get; set; } = "";
        public string CheckAccountholderName { get; set; } = "";
        public string CheckwriterID { get; set; } = "";
        public string CardType { get; set; } = "";
        public string CardNumber { get; set; } = "";
        public string CardBank { get; set; } = "";
        public string CardholderName { get; set; } = "";
        public string CardAuthorization { get; set; } = "";
        public DateTime CardExpirationDate { get; set; }

        public Result LoadByKey()
        {
            // On NoDataFound no property is touched, so a reused instance still holds the earlier
            // payment's values.
            DataRow row = DataStore.Find("FeePayment", PaymentKey);
            if (row == null)
            {
                return Result.NoDataFound;
            }
            // The related objects get only their key here and are not loaded, so their other
            // properties keep their defaults until a caller loads them.
            Application = new Application { ApplicationKey = (int)row["ApplicationKey"] };
            // The column holds the name of an ApplicationPaymentMethod member, such as Cash or
            // CreditCard, and text naming no member makes Enum.Parse throw.
            PaymentMethod = (ApplicationPaymentMethod)Enum.Parse(typeof(ApplicationPaymentMethod), (string)row["PaymentMethod"]);
            PaymentAmount = (decimal)row["PaymentAmount"];
            AmountConfirmed = (decimal)row["AmountConfirmed"];
            PaymentDateTime = (DateTime)row["PaymentDateTime"];
            Status = (string)row["Status"];
            Contact = new Contact { ContactKey = (int)row["PayerContactKey"] };
            EscrowAccount = new EscrowAccount { AccountNumber = (string)row["EscrowAccountNumber"] };
            TakenBy = new Employee { EmployeeKey = (int)row["TakenByKey"] };
            CheckNumber = (string)row["CheckNumber"];
            CheckIssuingBank = (string)row["CheckIssuingBank"];
            CheckAccountholderName = (string)row["CheckAccountholderName"];
            CheckwriterID = (string)row["CheckwriterID"];
            CardType = (string)row["CardType"];
            CardNumber = (string)row["CardNumber"];
            CardBank = (string)row["CardBank"];
            CardholderName = (string)row["CardholderName"];
            CardAuthorization = (string)row["CardAuthorization"];
            CardExpirationDate = (DateTime)row["CardExpirationDate"];
            return Result.Success;
        }

        public void Clear()
        {
            // Copying from a fresh instance resets every property to its default, with PaymentKey
            // back to 1 and Status to empty.
            CopyFrom(new FeePayment());
        }

        public void CopyFrom(IFeePayment payment)
        {
            // Because of this cast only FeePayment instances can be copied, and any other
            // IFeePayment implementation throws InvalidCastException.
            FeePayment other = (FeePayment)payment;
            PaymentKey = other.PaymentKey;
            // Reference-typed members are assigned, not cloned, so afterwards both payments share
            // the same Application, Contact, escrow account and employee objects.
            Application = other.Application;
            PaymentMethod = other.PaymentMethod;
            PaymentAmount = other.PaymentAmount;
            AmountConfirmed = other.AmountConfirmed;
            PaymentDateTime = other.PaymentDateTime;
            Status = other.Status;
            Contact = other.Contact;
            EscrowAccount = other.EscrowAccount;
            TakenBy = other.TakenBy;
            CheckNumber = other.CheckNumber;
            CheckIssuingBank = other.CheckIssuingBank;
            CheckAccountholderName = other.CheckAccountholderName;
            CheckwriterID = other.CheckwriterID;
            CardType = other.CardType;
            CardNumber = other.CardNumber;
            CardBank = other.CardBank;
            CardholderName = other.CardholderName;
            CardAuthorization = other.CardAuthorization;
            CardExpirationDate = other.CardExpirationDate;
        }

        /// <summary>
        /// The fees this payment paid: fee key, description, budget number and amount applied
        /// </summary>
        public Result GetFeesPaidByPaymentKey(out DataSet fees)
        {
            DataTable table = new DataTable("FeePaid");
            table.Columns.Add("ApplicationFeeKey", typeof(int));
            table.Columns.Add("FeeDescription", typeof(string));
            table.Columns.Add("BudgetNumber", typeof(string));
            table.Columns.Add("AmountApplied", typeof(decimal));
            // Every FeePaid row is scanned, and each one with this PaymentKey becomes one output
            // row.
            foreach (DataRow paid in DataStore.Table("FeePaid").Rows)
            {
                if ((int)paid["PaymentKey"] == PaymentKey)
                {
                    DataRow fee = DataStore.Find("ApplicationFee", (int)paid["ApplicationFeeKey"]);
                    DataRow type = DataStore.Find("FeeType", (int)fee["FeeTypeKey"]);
                    table.Rows.Add(paid["ApplicationFeeKey"], type["FeeDescription"], fee["BudgetNumber"], paid["AmountApplied"]);
                }
            }
            // A payment with no FeePaid rows still returns Success, with an empty table.
            fees = new DataSet();
            fees.Tables.Add(table);
            return Result.Success;
        }

        public DataProvider GetProvider()
        {
            // Each call returns a new provider instance.
            return new DataProvider();
        }
    }
}
