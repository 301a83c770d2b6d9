/*
 * Declares the contracts and small value types of the trade licence code: the licence with its
 * payment, fee and refund operations, its contacts, supervisor approvals and fee types. The value
 * classes are serializable holders of a key or code, defaulting to 1 and empty. FeeType and
 * LicenseContact implement IFeeType and ILicenseContact, and the fee description popup works
 * through IFeeType.
 */
using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data.Paging;
using Welririx.Resources;

namespace Welririx.CDR.TradeLicense
{
    /// <summary>
    /// Kind of a CDR application, as shared by the CDR products.
    /// </summary>
    public enum CommonApplicationType
    {
        TradeLicense
    }

    [Serializable]
    public class TradeLicenseType
    {
        /// <summary>
        /// The default of 1 stands for no licence type: FeeType.GetFeeTypes skips the licence type
        /// filter for keys of 1 or less.
        /// </summary>
        public int LicenseTypeKey { get; set; } = 1;
        public string LicenseType { get; set; } = "";
    }

    [Serializable]
    public class TradeStatus
    {
        public string Code { get; set; } = "";
    }

    [Serializable]
    public class FeeGroup
    {
        /// <summary>
        /// Only the group's code is held; FeeType fills it from the FeeGroup table and leaves it
        /// empty when the group row is missing.
        /// </summary>
        public string Code { get; set; } = "";
    }

    public interface ICommonApplication : IComponent
    {
        CommonApplicationType CommonApplicationType { get; }
        /// <summary>
        /// The holder is passed by ref, so an implementation can replace the caller's object with
        /// the one it finds while returning a Result.
        /// </summary>
        Result GetRespAccountHolder(ref ICommonApplicant holder);
        Result GetPrimaryApplicant(ref ICommonApplicant applicant);
    }

    public interface ICommonApplicant : IComponent
    {
        bool IsPrimary { get; }
    }

    public interface ITradeLicense : IComponent
    {
        int TradeLicenseKey { get; set; }
        string LicenseNumber { get; set; }
        IApplication Application { get; }
        IContact Licensee { get; }
        TradeLicenseType LicenseType { get; }
        TradeStatus TradeStatus { get; }
        DateTime LastActivityDateTime { get; set; }
        Result LoadByKey();
        Result LoadByID();
        Result Update();
        Result BeginTransaction(string name);
        Result CommitTransaction(string name);
        Result RollBackTransaction(string name);
        Result ProcessNextState();
        Result ApplyRegularPayments(IContact payee, ILicenseContact applicant, ComponentList payments, ComponentList fees, ISupervisorApproval approval);
        Result PaySelectedAtCostFees(IContact payee, ILicenseContact applicant, ComponentList fees);
        Result ConfirmPayment(IFeePayment payment);
        Result VoidPayment(IFeePayment payment);
        Result ReversePayment(IFeePayment payment, IFeeTransaction transaction);
        Result ReversePaymentBilling(Welririx.Billing.IPayment payment);
        Result AddFee(IFee fee, string feeCode);
        Result GetFeeTypeInfo(ref IFee fee);
        Result WaiveFees(ArrayList feeKeys, string comment, bool hide);
        Result RecalculateFees(ArrayList feeKeys);
        Result TransferOverPayments(ITradeLicense target, IFeeTransaction transaction);
        Result RefundDeposits(ArrayList fees, ref ArrayList refundTransactions, IContact payee, ILicenseContact applicant, IFeeTransaction transaction, ISupervisorApproval approval);
        Result RefundOverpayments(ref IRefundTransaction refund, ILicenseContact payee, IFeeTransaction transaction, ISupervisorApproval approval);
        Result RefundFee(IFee fee, IFeeTransaction transaction, ISupervisorApproval approval);
    }

    public interface ILicenseContact : ICommonApplicant
    {
        int ApplicantKey { get; set; }
        IContact Contact { get; }
        Result LoadByKey();
    }

    public interface ISupervisorApproval : IComponent
    {
        IAccessUser Supervisor { get; }
        ITradeLicense TradeLicense { get; set; }
    }

    public interface IFeeType : IComponent
    {
        string FeeCode { get; set; }
        string FeeDescription { get; set; }
        ApplicationFeeType FeeClass { get; }
        TradeLicenseType LicenseType { get; set; }
        FeeGroup FeeGroup { get; }
        /// <summary>
        /// feeTypes is an out parameter, so every implementation assigns it even when the Result
        /// reports no data; FeeType then fills it with an empty table.
        /// </summary>
        Result GetFeeTypes(out DataSetPager feeTypes);
    }
}
