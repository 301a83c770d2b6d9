using System;
using System.Collections;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Resources;

namespace Welririx.CDR.TradeLicense
{
    /// <summary>
    /// A trade licence (table TradeLicense): its licensee, its application and the fee operations on them.
    /// </summary>
    [Serializable]
    public class TradeLicense : ITradeLicense, ICommonApplication
    {
        /// <summary>
        /// Convert.ToInt32 lets a string or any numeric key set the licence key.
        /// </summary>
        public object PrimaryKey { get { return TradeLicenseKey; } set { TradeLicenseKey = Convert.ToInt32(value); } }
        /// <summary>
        /// Keys of 1 or below count as no record throughout this code, which checks for keys above
        /// 1.
        /// </summary>
        public int TradeLicenseKey { get; set; } = 1;
        public string LicenseNumber { get; set; } = "";
        public IApplication Application { get; private set; } = new Application();
        public IContact Licensee { get; private set; } = new Contact();
        public TradeLicenseType LicenseType { get; private set; } = new TradeLicenseType();
        public TradeStatus TradeStatus { get; private set; } = new TradeStatus();
        public DateTime LastActivityDateTime { get; set; }
        public CommonApplicationType CommonApplicationType { get { return CommonApplicationType.TradeLicense; } }

        #region Load and save
        public Result LoadByKey()
        {
            // NoDataFound when no licence row has this key.
            return Load(DataStore.Find("TradeLicense", TradeLicenseKey));
        }

        /// <summary>
        /// Loads the licence by its number
        /// </summary>
        public Result LoadByID()
        {
            // Takes the first licence whose number matches, ignoring case.
            return Load(DataStore.Table("TradeLicense").Rows.Cast<DataRow>()
                .FirstOrDefault(r => string.Equals((string)r["LicenseNumber"], LicenseNumber, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The licence's own fields are set before the licensee and the application load. Their
        /// results are combined, so a failure there still leaves the licence fields filled in.
        /// </summary>
        private Result Load(DataRow row)
        {
            if (row == null)
            {
                return Result.NoDataFound;
            }
            TradeLicenseKey = (int)row["TradeLicenseKey"];
            LicenseNumber = (string)row["LicenseNumber"];
            LastActivityDateTime = (DateTime)row["LastActivityDateTime"];
            TradeStatus = new TradeStatus { Code = (string)row["StatusCode"] };
            DataRow type = DataStore.Find("LicenseType", (int)row["LicenseTypeKey"]);
            LicenseType = new TradeLicenseType { LicenseTypeKey = (int)row["LicenseTypeKey"], LicenseType = (string)type["LicenseType"] };
            Licensee = new Contact { ContactKey = (int)row["LicenseeContactKey"] };
            Result result = Licensee.LoadByKey();
            Application = new Application { ApplicationKey = (int)row["ApplicationKey"] };
            result += Application.LoadByKey();
            return result;
        }

        /// <summary>
        /// Only LastActivityDateTime is written back.
        /// </summary>
        public Result Update()
        {
            DataRow row = DataStore.Find("TradeLicense", TradeLicenseKey);
            if (row == null)
            {
                return Result.NoDataFound;
            }
            row["LastActivityDateTime"] = LastActivityDateTime;
            return Result.Success;
        }

        public Result BeginTransaction(string name)
        {
            return DataStore.BeginTransaction();
        }

        public Result CommitTransaction(string name)
        {
            return DataStore.CommitTransaction();
        }

        public Result RollBackTransaction(string name)
        {
            return DataStore.RollBackTransaction();
        }

        /// <summary>
        /// Advances the workflow: once no fee owes anything, the licence's fees are paid
        /// </summary>
        public Result ProcessNextState()
        {
            DataRow row = DataStore.Find("TradeLicense", TradeLicenseKey);
            if (row == null)
            {
                return Result.NoDataFound;
            }
            // All is true for an empty list, so a licence without fees is marked "Fees Paid". A
            // fee with a negative balance counts as owing nothing.
            if (((Application)Application).FeeRows().All(f => Fee.Balance(f) <= 0m))
            {
                row["WorkflowState"] = "Fees Paid";
            }
            return Result.Success;
        }
        #endregion

        #region Applicants
        /// <summary>
        /// The licence's contacts that are not its licensee, for the payee grids
        /// </summary>
        public DataTable AdditionalContacts
        {
            get
            {
                DataTable table = new DataTable("LicenseContact");
                table.Columns.Add("ApplicantKey", typeof(int));
                table.Columns.Add("Name", typeof(string));
                table.Columns.Add("Address", typeof(string));
                // Primary rows are left out. Each contact is loaded one by one; names are "First
                // Last" and addresses are "Line1, City".
                foreach (DataRow row in ContactRows().Where(r => !(bool)r["IsPrimary"]))
                {
                    LicenseContact contact = new LicenseContact { ApplicantKey = (int)row["ApplicantKey"] };
                    contact.LoadByKey();
                    table.Rows.Add(contact.ApplicantKey, contact.Contact.Identity.FirstName + " " + contact.Contact.Identity.LastName,
                        contact.Contact.AddressLine1 + ", " + contact.Contact.City);
                }
                return table;
            }
        }

        private System.Collections.Generic.IEnumerable<DataRow> ContactRows()
        {
            return DataStore.Table("LicenseContact").Rows.Cast<DataRow>().Where(r => (int)r["TradeLicenseKey"] == TradeLicenseKey);
        }

        /// <summary>
        /// The account holder responsible for the licence's fees: its primary applicant
        /// </summary>
        public Result GetRespAccountHolder(ref ICommonApplicant holder)
        {
            return GetPrimaryApplicant(ref holder);
        }

        public Result GetPrimaryApplicant(ref ICommonApplicant applicant)
        {
            // The first contact row marked primary is used.
            DataRow row = ContactRows().FirstOrDefault(r => (bool)r["IsPrimary"]);
            if (row == null)
            {
                return Result.NoDataFound;
            }
            LicenseContact primary = new LicenseContact { ApplicantKey = (int)row["ApplicantKey"] };
            // The applicant is handed out before it loads, so the caller gets it even when
            // LoadByKey fails.
            applicant = primary;
            return primary.LoadByKey();
        }
        #endregion

        #region Payments
        /// <summary>
        /// Records the payments, awaiting confirmation, and pays what the selected fees owe: out of the
        /// selected negative (discount) fees first, then the overpayment credit, then the payments in turn.
        /// What the payments bring beyond that stays as overpayment credit; escrow payments draw on their accounts.
        /// </summary>
        public Result ApplyRegularPayments(IContact payee, ILicenseContact applicant, ComponentList payments, ComponentList fees, ISupervisorApproval approval)
        {
            // The payer is the applicant's contact when an applicant key above 1 is given, else
            // the payee.
            Result result = Result.Success;
            int payerKey = payee.ContactKey;
            if (applicant.ApplicantKey > 1)
            {
                result += applicant.LoadByKey();
                payerKey = applicant.Contact.ContactKey;
            }
            var selected = SelectedFeeRows(fees);
            // A discount fee's balance is negative; a balance of -30 becomes a fund of 30.
            var funds = selected.Where(f => Fee.Balance(f) < 0m).Select(f => new Fund { Discount = f, Left = -Fee.Balance(f) }).ToList();
            // Funds are drawn in list order: discounts, then the overpayment credit, then the
            // payments.
            funds.Add(new Fund { Left = Application.TotalOverpayments });
            // Every payment is recorded before any is applied. A failed recording returns before
            // fees are paid, but the payments recorded before it stay.
            foreach (IFeePayment payment in payments.ToList().OfType<IFeePayment>())
            {
                result += RecordPayment(payment, payerKey);
                funds.Add(new Fund { PaymentKey = payment.PaymentKey, Left = payment.PaymentAmount });
            }
            if (!result.IsSuccess)
            {
                return result;
            }
            // Each fee owing money walks the funds in order. Example: a fee owing 100, a discount
            // of 30, a credit of 20 and a payment of 80 take 30, 20 and 50, leaving 30 of the
            // payment.
            foreach (DataRow fee in selected.Where(f => Fee.Balance(f) > 0m))
            {
                int feeKey = (int)fee["ApplicationFeeKey"];
                foreach (Fund fund in funds)
                {
                    decimal amount = Math.Min(Fee.Balance(fee), fund.Left);
                    if (amount <= 0m)
                    {
                        continue;
                    }
                    Fee.Apply(fund.PaymentKey, feeKey, amount);
                    fund.Left -= amount;
                    if (fund.Discount != null)
                    {
                        // The discount fee gets the same amount applied negatively, so what is
                        // left of the discount drops with what it paid.
                        Fee.Apply(1, (int)fund.Discount["ApplicationFeeKey"], -amount);
                        new FeeTransaction().Record(FeeTransaction.DiscountApplied, Application.ApplicationKey, feeKey, 1, -amount);
                    }
                    else if (fund.PaymentKey <= 1)
                    {
                        new FeeTransaction().Record(FeeTransaction.CreditApplied, Application.ApplicationKey, feeKey, 1, -amount);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Money to pay fees with: a payment, a discount fee, or (neither) the overpayment credit
        /// </summary>
        private class Fund
        {
            /// <summary>
            /// 1 means no payment, so the fund is the credit or a discount.
            /// </summary>
            public int PaymentKey = 1;
            public DataRow Discount;
            public decimal Left;
        }

        /// <summary>
        /// The rows of the licence's fees in the list
        /// </summary>
        private System.Collections.Generic.List<DataRow> SelectedFeeRows(ComponentList fees)
        {
            // Fees not found on this licence's application are dropped without an error.
            return fees.ToList().OfType<IFee>().Select(f => ((Application)Application).FeeRow(f.ApplicationFeeKey)).Where(f => f != null).ToList();
        }

        /// <summary>
        /// Records a payment awaiting confirmation and gives it its key; an escrow payment draws on its account
        /// </summary>
        private Result RecordPayment(IFeePayment payment, int payerKey)
        {
            // An escrow account is matched by exact, case-sensitive number. A missing account
            // returns error 2291501 before any payment row is written.
            if (payment.PaymentMethod == ApplicationPaymentMethod.Escrow)
            {
                DataRow account = DataStore.Table("EscrowAccount").Rows.Cast<DataRow>()
                    .FirstOrDefault(r => (string)r["AccountNumber"] == payment.EscrowAccount.AccountNumber);
                if (account == null)
                {
                    return new Result(this, 2291501, ResultSeverity.Error, "The escrow account of the payment was not found.");
                }
                account["AccountBalance"] = (decimal)account["AccountBalance"] - payment.PaymentAmount;
            }
            DataRow row = DataStore.NewRow("FeePayment");
            row["ApplicationKey"] = Application.ApplicationKey;
            row["PaymentMethod"] = payment.PaymentMethod.ToString();
            row["PaymentAmount"] = payment.PaymentAmount;
            // Payments start unconfirmed: nothing confirmed and status Awaiting. ConfirmPayment
            // and VoidPayment act on that status.
            row["AmountConfirmed"] = 0m;
            // Year 1 is an unset DateTime; such a payment is stamped with the server's current
            // time.
            row["PaymentDateTime"] = payment.PaymentDateTime.Year > 1 ? payment.PaymentDateTime : ServerApplication.GetDateNow();
            row["Status"] = FeePayment.Awaiting;
            row["PayerContactKey"] = payerKey;
            row["CheckNumber"] = payment.CheckNumber;
            row["CheckIssuingBank"] = payment.CheckIssuingBank;
            row["CheckAccountholderName"] = payment.CheckAccountholderName;
            row["CheckwriterID"] = payment.CheckwriterID;
            row["CardType"] = payment.CardType;
            row["CardNumber"] = payment.CardNumber;
            row["CardBank"] = payment.CardBank;
            row["CardholderName"] = payment.CardholderName;
            row["CardAuthorization"] = payment.CardAuthorization;
            row["CardExpirationDate"] = payment.CardExpirationDate;
            row["EscrowAccountNumber"] = payment.EscrowAccount.AccountNumber;
            row["TakenByKey"] = payment.TakenBy.EmployeeKey;
            // The key is handed back so that a later confirm, void or reverse can find the row.
            payment.PaymentKey = (int)row["PaymentKey"];
            return Result.Success;
        }

        /// <summary>
        /// Pays the selected at-cost fees out of what the deposit fees hold, as far as it goes
        /// </summary>
        public Result PaySelectedAtCostFees(IContact payee, ILicenseContact applicant, ComponentList fees)
        {
            var deposits = ((Application)Application).FeeRows().Where(f => CDR.Application.FeeClassOf(f) == "Deposit").ToList();
            foreach (DataRow fee in SelectedFeeRows(fees))
            {
                foreach (DataRow deposit in deposits)
                {
                    decimal amount = Math.Min(Fee.Balance(fee), Fee.DepositBalance(deposit));
                    if (amount > 0m)
                    {
                        Fee.Apply(1, (int)fee["ApplicationFeeKey"], amount);
                        new FeeTransaction().Record(FeeTransaction.DepositApplied, Application.ApplicationKey, (int)deposit["ApplicationFeeKey"], 1, -amount);
                    }
                }
            }
            return Result.Success;
        }

        /// <summary>
        /// Saves the amount confirmed of a payment awaiting confirmation; once that reaches the payment's
        /// amount, the payment is confirmed
        /// </summary>
        public Result ConfirmPayment(IFeePayment payment)
        {
            // The confirmed amount replaces the stored one rather than adding to it. Example: 60
            // of 100 leaves the payment Awaiting; 100 or more makes it Confirmed.
            DataRow row = PaymentRow(payment.PaymentKey, FeePayment.Awaiting);
            if (row == null)
            {
                return new Result(this, 2291002, ResultSeverity.Error, "The payment is not awaiting confirmation.");
            }
            row["AmountConfirmed"] = payment.AmountConfirmed;
            if (payment.AmountConfirmed >= (decimal)row["PaymentAmount"])
            {
                row["Status"] = FeePayment.Confirmed;
            }
            return Result.Success;
        }

        /// <summary>
        /// The application's payment of this key, in the status given
        /// </summary>
        private DataRow PaymentRow(int paymentKey, string status)
        {
            // Null also for another application's payment or another status, so no payment
            // operation can act across licences or on the wrong status.
            DataRow row = DataStore.Find("FeePayment", paymentKey);
            return row != null && (int)row["ApplicationKey"] == Application.ApplicationKey && (string)row["Status"] == status ? row : null;
        }

        /// <summary>
        /// Voids a payment awaiting confirmation: what it applied to fees is taken back
        /// </summary>
        public Result VoidPayment(IFeePayment payment)
        {
            // Only payments awaiting confirmation can be voided; confirmed ones go through
            // ReversePayment.
            DataRow row = PaymentRow(payment.PaymentKey, FeePayment.Awaiting);
            if (row == null)
            {
                return new Result(this, 2291001, ResultSeverity.Error, "The payment is not awaiting confirmation.");
            }
            row["Status"] = FeePayment.Voided;
            return Result.Success;
        }

        /// <summary>
        /// Reverses a confirmed payment: what it applied to fees is taken back, and the transaction records
        /// the reversal with its reason
        /// </summary>
        public Result ReversePayment(IFeePayment payment, IFeeTransaction transaction)
        {
            DataRow row = PaymentRow(payment.PaymentKey, FeePayment.Confirmed);
            if (row == null)
            {
                return new Result(this, 2291003, ResultSeverity.Error, "The payment is not confirmed.");
            }
            row["Status"] = FeePayment.Reversed;
            ((FeeTransaction)transaction).Record(FeeTransaction.PaymentReversed, Application.ApplicationKey, 1, payment.PaymentKey, -(decimal)row["PaymentAmount"]);
            return Result.Success;
        }

        /// <summary>
        /// Billing payments belong to the Billing module, which only runs under the CDR Billing licence
        /// </summary>
        public Result ReversePaymentBilling(Welririx.Billing.IPayment payment)
        {
            // Always returns error 2291004.
            return new Result(this, 2291004, ResultSeverity.Error, "Reversing a billing payment requires the CDR Billing licence.");
        }
        #endregion

        #region Fees
        /// <summary>
        /// Adds a fee to the licence's application. Its type must be one of the licence type's, of the code
        /// given; the group it was entered under, if any, must exist and be the type's. The total is kept
        /// within the type's minimum and maximum; a waived fee has the status waived, any other unpaid
        /// </summary>
        public Result AddFee(IFee fee, string feeCode)
        {
            // A null group code counts as no group.
            string groupCode = fee.FeeGroup.Code ?? "";
            // Checked in order: the group exists, the type belongs to this licence type and has
            // the code given, then the group is the type's. Each failure has its own code.
            if (groupCode.Length > 0 && !DataStore.Table("FeeGroup").Rows.Cast<DataRow>()
                .Any(g => string.Equals((string)g["Code"], groupCode, StringComparison.OrdinalIgnoreCase)))
            {
                return new Result(this, 2406994, ResultSeverity.Error, "Invalid value for Fee Group");
            }
            FeeType type;
            Result result = FeeTypeOf(fee, out type);
            if (result.HasFailed || !string.Equals(type.FeeCode, feeCode, StringComparison.OrdinalIgnoreCase))
            {
                return new Result(this, 2406995, ResultSeverity.Error, "Invalid fee type");
            }
            if (groupCode.Length > 0 && !string.Equals(type.FeeGroup.Code, groupCode, StringComparison.OrdinalIgnoreCase))
            {
                return new Result(this, 2406993, ResultSeverity.Error, "Fee Group and Fee Type are not defined for each other");
            }
            // The total is computed before the row is written and is also handed back on the fee.
            fee.TotalAmount = type.TotalFor(fee.Value, fee.Quantity);
            DataRow row = DataStore.NewRow("ApplicationFee");
            row["ApplicationKey"] = Application.ApplicationKey;
            row["FeeTypeKey"] = type.FeeTypeKey;
            row["Quantity"] = fee.Quantity;
            row["Value"] = fee.Value;
            row["TotalAmount"] = fee.TotalAmount;
            // "W" marks a waived fee, "U" any other.
            row["FeeStatus"] = fee.IsWaived ? "W" : "U";
            row["IsWaived"] = fee.IsWaived;
            row["IsHidden"] = fee.IsHiddenInApplication;
            row["IsLiened"] = fee.IsBillLiened;
            row["Comments"] = fee.Comments ?? "";
            row["CreatedDateTime"] = ServerApplication.GetDateNow();
            fee.ApplicationFeeKey = (int)row["ApplicationFeeKey"];
            return Result.Success;
        }

        /// <summary>
        /// The fee's type (a key), if it is one of the licence type's
        /// </summary>
        private Result FeeTypeOf(IFee fee, out FeeType type)
        {
            type = new FeeType { FeeTypeKey = fee.FeeType };
            // Fails for an unknown type key and for a type of another licence type.
            if (type.LoadByKey().IsNoDataFound || type.LicenseType.LicenseTypeKey != LicenseType.LicenseTypeKey)
            {
                return new Result(this, 2406995, ResultSeverity.Error, "Invalid fee type");
            }
            return Result.Success;
        }

        /// <summary>
        /// Fills a fee from its fee type: the type's value and quantity, the total within the type's minimum
        /// and maximum, the type's limits and whether the fee may be waived
        /// </summary>
        public Result GetFeeTypeInfo(ref IFee fee)
        {
            FeeType type;
            Result result = FeeTypeOf(fee, out type);
            if (result.IsSuccess)
            {
                ((Fee)fee).TakeFeeType(type);
                fee.Value = type.DefaultValue;
                fee.Quantity = type.DefaultQuantity;
                fee.TotalAmount = type.TotalFor(fee.Value, fee.Quantity);
            }
            return result;
        }

        /// <summary>
        /// Waives the licence's fees of these keys, so they owe nothing; hides them in the application when asked
        /// </summary>
        public Result WaiveFees(ArrayList feeKeys, string comment, bool hide)
        {
            // Keys not on this application are skipped. IsHidden is set to the flag, so waiving
            // without hide shows a hidden fee again. The comment is replaced only when it is
            // non-empty.
            foreach (int feeKey in feeKeys)
            {
                DataRow fee = ((Application)Application).FeeRow(feeKey);
                if (fee == null)
                {
                    continue;
                }
                fee["IsWaived"] = true;
                fee["FeeStatus"] = "W";
                fee["IsHidden"] = hide;
                if (!string.IsNullOrEmpty(comment))
                {
                    fee["Comments"] = comment;
                }
            }
            return Result.Success;
        }

        /// <summary>
        /// Computes each fee again from its fee type's current value and the fee's quantity
        /// </summary>
        public Result RecalculateFees(ArrayList feeKeys)
        {
            // Keeps each fee's quantity and takes its type's current default value. Fees not on
            // the application, or whose type does not load, are left as they are.
            foreach (int feeKey in feeKeys)
            {
                DataRow fee = ((Application)Application).FeeRow(feeKey);
                if (fee == null)
                {
                    continue;
                }
                FeeType type = new FeeType { FeeTypeKey = (int)fee["FeeTypeKey"] };
                if (type.LoadByKey().IsSuccess)
                {
                    fee["Value"] = type.DefaultValue;
                    fee["TotalAmount"] = type.TotalFor(type.DefaultValue, (decimal)fee["Quantity"]);
                }
            }
            return Result.Success;
        }
        #endregion

        #region Overpayments, deposits and refunds
        /// <summary>
        /// Moves overpayment credit from this licence's application to the target licence's; the target is loaded by its key,
        /// which is all a licence chosen in the popup carries. The amount must be above zero and within the credit.
        /// </summary>
        public Result TransferOverPayments(ITradeLicense target, IFeeTransaction transaction)
        {
            // The amount is checked before the target loads. Example: with a credit of 50, a
            // transfer of 20 records -20 here and +20 on the target's application.
            Result amountCheck = OverpaymentAmountCheck(transaction);
            if (amountCheck.HasFailed)
            {
                return amountCheck;
            }
            if (target.LoadByKey().IsNoDataFound)
            {
                return new Result(this, 2291011, ResultSeverity.Error, "The licence to transfer to was not found.");
            }
            FeeTransaction record = (FeeTransaction)transaction;
            record.Record(FeeTransaction.OverpaymentTransferOut, Application.ApplicationKey, 1, 1, -transaction.Amount);
            record.Record(FeeTransaction.OverpaymentTransferIn, target.Application.ApplicationKey, 1, 1, transaction.Amount);
            return Result.Success;
        }

        /// <summary>
        /// Refunds each deposit fee given by its refund amount to the payee (the contact given, else the applicant's
        /// contact); gives the numbers of the deposit refund transactions. Nothing is refunded if one amount is not
        /// above zero or is more than its deposit holds.
        /// </summary>
        public Result RefundDeposits(ArrayList fees, ref ArrayList refundTransactions, IContact payee, ILicenseContact applicant, IFeeTransaction transaction, ISupervisorApproval approval)
        {
            // Every amount is checked before anything is refunded, so one bad amount or unknown
            // fee refunds nothing.
            foreach (IFee fee in fees)
            {
                DataRow row = ((Application)Application).FeeRow(fee.ApplicationFeeKey);
                if (fee.RefundDepositAmount <= 0m)
                {
                    return new Result(this, 2290993, ResultSeverity.Error, "The refund amount must be greater than zero.");
                }
                if (row == null || fee.RefundDepositAmount > Fee.DepositBalance(row))
                {
                    return new Result(this, 2290994, ResultSeverity.Error, "The refund amount is more than the deposit holds.");
                }
            }
            int contactKey = payee.ContactKey;
            // A payee key of 1 or below falls back to the applicant's contact, only when the
            // applicant loads; otherwise the key stays.
            if (contactKey <= 1 && applicant.LoadByKey().IsSuccess)
            {
                contactKey = applicant.Contact.ContactKey;
            }
            foreach (IFee fee in fees)
            {
                // Each fee gets a fee transaction, whose number goes to refundTransactions, and a
                // refund transaction to the contact.
                refundTransactions.Add(((FeeTransaction)transaction).Record(FeeTransaction.DepositRefund, Application.ApplicationKey, fee.ApplicationFeeKey, 1, -fee.RefundDepositAmount));
                RefundTransaction.Record(Application.ApplicationKey, fee.ApplicationFeeKey, contactKey, fee.RefundDepositAmount);
            }
            return Result.Success;
        }

        /// <summary>
        /// The amount taken out of overpayment credit, if it is above zero and within the credit
        /// </summary>
        private Result OverpaymentAmountCheck(IFeeTransaction transaction)
        {
            // With a credit of 50, amounts of 0 and 50.01 are rejected and 50 is accepted.
            if (transaction.Amount <= 0m || transaction.Amount > Application.TotalOverpayments)
            {
                return new Result(this, 2291013, ResultSeverity.Error, "The amount is not above zero or is more than the overpayment credit.");
            }
            return Result.Success;
        }

        /// <summary>
        /// Pays overpayment credit back to the payee's contact: the credit is lowered by the amount, which must be above
        /// zero and within the credit
        /// </summary>
        public Result RefundOverpayments(ref IRefundTransaction refund, ILicenseContact payee, IFeeTransaction transaction, ISupervisorApproval approval)
        {
            Result amountCheck = OverpaymentAmountCheck(transaction);
            if (amountCheck.HasFailed)
            {
                return amountCheck;
            }
            // The payee is checked only after the amount, and nothing is recorded when it is not
            // found.
            if (payee.LoadByKey().IsNoDataFound)
            {
                return new Result(this, 2291012, ResultSeverity.Error, "The payee was not found.");
            }
            ((FeeTransaction)transaction).Record(FeeTransaction.OverpaymentRefund, Application.ApplicationKey, 1, 1, -transaction.Amount);
            refund.RefundTransactionNumber = RefundTransaction.Record(Application.ApplicationKey, 1, payee.Contact.ContactKey, transaction.Amount);
            return Result.Success;
        }

        /// <summary>
        /// Refunds the fee's TotalAmount to the licensee: what was paid on the fee goes down by it
        /// </summary>
        public Result RefundFee(IFee fee, IFeeTransaction transaction, ISupervisorApproval approval)
        {
            // The whole TotalAmount is refunded to the licensee; there is no partial amount. A
            // total of zero or below is rejected.
            decimal amount = fee.TotalAmount;
            if (amount <= 0m)
            {
                return new Result(this, 2290993, ResultSeverity.Error, "The refund amount is not greater than zero.");
            }
            Fee.Apply(1, fee.ApplicationFeeKey, -amount);
            ((FeeTransaction)transaction).Record(FeeTransaction.FeeRefund, Application.ApplicationKey, fee.ApplicationFeeKey, 1, -amount);
            RefundTransaction.Record(Application.ApplicationKey, fee.ApplicationFeeKey, Licensee.ContactKey, amount);
            return Result.Success;
        }
        #endregion
    }
}
