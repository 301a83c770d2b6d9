/*
 * Declares the contracts shared by the CDR classes, together with the small value holders they
 * carry. Application, FeeCollection, FeePayment and FeeTransaction implement IApplication,
 * IFeeCollection, IFeePayment and IFeeTransaction. Each one exposes a key and a LoadByKey that
 * fills it from the data store.
 */
using System;
using System.Collections;
using System.Data;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.Resources;
using Welririx.CDR.TradeLicense;

namespace Welririx.CDR
{
    /// <summary>
    /// The keys of these holders default to 1, the same default the CDR entity classes give their
    /// own keys.
    /// </summary>
    [Serializable]
    public class BudgetNumber
    {
        public int BudgetNumberKey { get; set; } = 1;
        public string Code { get; set; } = "";
    }

    [Serializable]
    public class BillRun
    {
        public int BillRunKey { get; set; } = 1;
    }

    /// <summary>
    /// A new bill starts with its own BillRun object rather than null.
    /// </summary>
    [Serializable]
    public class BillingBill
    {
        public int BillKey { get; set; } = 1;
        public BillRun BillRun { get; set; } = new BillRun();
    }

    /// <summary>
    /// The version of a fee type in force when a fee was created, with its amount limits.
    /// </summary>
    [Serializable]
    public class FeeTypeVersion
    {
        /// <summary>
        /// Each limit amount is paired with a flag, and this class only holds the values without
        /// checking them.
        /// </summary>
        public IFeeType FeeType { get; set; }
        public bool UseMinimumFeeAmount { get; set; }
        public decimal MinimumFeeAmount { get; set; }
        public bool UseMaximumFeeAmount { get; set; }
        public decimal MaximumFeeAmount { get; set; }
    }

    public interface IApplication : IComponent
    {
        int ApplicationKey { get; set; }
        int Account { get; set; }
        int BillTypeKey { get; }
        CDRProductFamily CDRProductFamily { get; }
        decimal TotalDeposits { get; }
        decimal TotalOverpayments { get; }
        string RefundKeysBilling { get; }
        Result LoadByKey();
        Result GetOverpaymentBalance(ref decimal balance, CDRProductFamily family);
        /// <summary>
        /// The caller supplies the array. In Application the fee key at index i writes balances[i],
        /// and IncludePartial writes index 4, so the array needs at least five entries and at least
        /// as many entries as there are keys.
        /// </summary>
        Result GetAllBalances(decimal[] balances, APFeeBalanceFlags flags, int[] feeKeys, CDRProductFamily family);
        Result GetUnpaidFees(out DataSet fees, CDRProductFamily family);
        Result GetUnpaidFees(out DataSet fees, CDRProductFamily family, bool includeHidden, bool includeAtCost);
        /// <summary>
        /// Unlike the DataSet overloads, this one returns loaded fee objects, and the Result of
        /// each fee's LoadByKey is added into the one returned.
        /// </summary>
        Result GetUnpaidFees(out IFeeCollection fees, CDRProductFamily family);
        Result GetUnpaidAtCostFees(ref DataSet fees, CDRProductFamily family);
        Result GetPaidFees(out DataSet fees, CDRProductFamily family);
        Result GetWaivableFees(out DataSetPager fees, CDRProductFamily family);
        Result GetAwaitingFeePayments(out DataSetPager payments, CDRProductFamily family);
        Result GetPaidFeePayments(out DataSetPager payments, CDRProductFamily family);
        /// <summary>
        /// Application casts the transaction to FeeTransaction because Record is not part of this
        /// interface, and that transaction supplies the reason, authorisation, comments and budget
        /// number for each clearing.
        /// </summary>
        Result ClearDeposits(ArrayList feeKeys, IFeeTransaction transaction);
    }

    public interface IFee : IComponent
    {
        /// <summary>
        /// FeeCollection finds each fee's row by this key alone, so the key must be set before the
        /// fee is added.
        /// </summary>
        int ApplicationFeeKey { get; set; }
        IApplication Application { get; }
        CDRProductFamily CDRProductFamily { get; set; }
        int FeeType { get; set; }
        FeeTypeVersion FeeTypeVersion { get; }
        string FeeCode { get; }
        string FeeDescription { get; }
        FeeGroup FeeGroup { get; }
        FeeStatus FeeStatus { get; set; }
        decimal Quantity { get; set; }
        decimal Value { get; set; }
        decimal TotalAmount { get; set; }
        decimal TotalCharged { get; }
        decimal TotalPaidAmount { get; }
        decimal TotalPaidAtCost { get; }
        decimal TotalDepositAmount { get; set; }
        decimal RefundDepositAmount { get; set; }
        decimal TotalUnpaidPenaltyAmount { get; }
        bool IsWaived { get; set; }
        bool IsWaivable { get; }
        bool IsRefundable { get; }
        bool IsHiddenInApplication { get; set; }
        bool IsBillLiened { get; set; }
        string Comments { get; set; }
        BudgetNumber BudgetNumber { get; }
        BudgetNumber SourceBudgetNumber { get; }
        BillingBill BillingBill { get; }
        int AccountKey { get; }
        int AdjLineItemSetupKey { get; set; }
        int LineItemKey { get; }
        Result LoadByKey();
        void Clear();
        void CopyFrom(IFee fee);
        void CopyFrom(IFee fee, bool asNew);
        Result ModifyFee(IFee oldFee, string reason);
    }

    /// <summary>
    /// FeeCollection yields its IFee instances as plain objects, in the order they were added.
    /// </summary>
    public interface IFeeCollection : IComponent, IEnumerable
    {
        void Add(IFee fee);
    }

    /// <summary>
    /// Application counts PaymentAmount minus what FeePaid applied as overpayment credit.
    /// </summary>
    public interface IFeePayment : IComponent
    {
        int PaymentKey { get; set; }
        IApplication Application { get; }
        ApplicationPaymentMethod PaymentMethod { get; set; }
        decimal PaymentAmount { get; set; }
        decimal AmountConfirmed { get; set; }
        DateTime PaymentDateTime { get; set; }
        IContact Contact { get; }
        IEscrowAccount EscrowAccount { get; set; }
        Employee TakenBy { get; set; }
        string CheckNumber { get; set; }
        string CheckIssuingBank { get; set; }
        string CheckAccountholderName { get; set; }
        string CheckwriterID { get; set; }
        string CardType { get; set; }
        string CardNumber { get; set; }
        string CardBank { get; set; }
        string CardholderName { get; set; }
        string CardAuthorization { get; set; }
        DateTime CardExpirationDate { get; set; }
        Result LoadByKey();
        void Clear();
        void CopyFrom(IFeePayment payment);
        Result GetFeesPaidByPaymentKey(out DataSet fees);
        DataProvider GetProvider();
    }

    /// <summary>
    /// Reason, Authorization, Comments, BudgetNumber and Record exist only on FeeTransaction, so
    /// code that records a transaction needs the concrete class.
    /// </summary>
    public interface IFeeTransaction : IComponent
    {
        int TransactionNumber { get; set; }
        IApplication Application { get; set; }
        decimal Amount { get; set; }
        DateTime TransactionDateTime { get; }
        Result LoadByKey();
    }

    public interface IRefundTransaction : IComponent
    {
        int RefundTransactionNumber { get; set; }
        decimal RefundAmount { get; }
        DateTime TransactionDateTime { get; }
        IContact Contact { get; }
        Result LoadByKey();
    }
}
