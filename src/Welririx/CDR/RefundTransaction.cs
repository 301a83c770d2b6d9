/*
 * Loads a recorded refund and its contact by refund number, and records new refunds as rows of the
 * RefundTransaction table, each stamped with the server's current time.
 */
using System;
using System.Data;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Resources;

namespace Welririx.CDR
{
    /// <summary>
    /// Money paid back to a contact (table RefundTransaction).
    /// </summary>
    [Serializable]
    public class RefundTransaction : IRefundTransaction
    {
        public object PrimaryKey { get { return RefundTransactionNumber; } set { RefundTransactionNumber = Convert.ToInt32(value); } }
        public int RefundTransactionNumber { get; set; } = 1;
        public decimal RefundAmount { get; private set; }
        public DateTime TransactionDateTime { get; private set; }
        public IContact Contact { get; private set; } = new Contact();

        /// <summary>
        /// Until RefundTransactionNumber is set above 1 the lookup finds nothing, so the default of
        /// 1 yields NoDataFound. On a hit the amount and time are filled, and the outcome of
        /// loading the contact becomes the result.
        /// </summary>
        public Result LoadByKey()
        {
            DataRow row = DataStore.Find("RefundTransaction", RefundTransactionNumber);
            if (row == null)
            {
                return Result.NoDataFound;
            }
            RefundAmount = (decimal)row["RefundAmount"];
            TransactionDateTime = (DateTime)row["TransactionDateTime"];
            Contact = new Contact { ContactKey = (int)row["ContactKey"] };
            return Contact.LoadByKey();
        }

        /// <summary>
        /// Records a refund to a contact; returns its number
        /// </summary>
        public static int Record(int applicationKey, int feeKey, int contactKey, decimal amount)
        {
            // The row is added at once with key max + 1 (2 for an empty table) and stays in the
            // Added state, so a later DataStore.RollBackTransaction discards it.
            DataRow row = DataStore.NewRow("RefundTransaction");
            row["ApplicationKey"] = applicationKey;
            row["ApplicationFeeKey"] = feeKey;
            row["ContactKey"] = contactKey;
            row["RefundAmount"] = amount;
            row["TransactionDateTime"] = ServerApplication.GetDateNow();
            return (int)row["RefundTransactionNumber"];
        }
    }
}
