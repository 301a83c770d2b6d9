// Stand-in for the maker's Billing module, whose types sit behind the CDR Billing licence (interfaces
// and enums only: that licence is never bought here).
using System;
using Welririx.Core;


namespace Welririx.Billing
{
  public enum PenaltyRunType { Create, Cancel }
  public enum LineItemSetupTypeIndicator { AdjustmentFunctionalArea, Refund_CreditMemoArea }
  public enum BillingFamily { CDR }

  public interface IAccount : IComponent
  {
    int AccountKey { get; set; }
    string Number { get; }
    Result Load();
  }

  public interface IPayment : IComponent
  {
    int PaymentKey { get; set; }
    decimal Amount { get; set; }
    string Method { get; set; }
    DateTime ReceivedDateTime { get; set; }
    IAccount Account { get; }
    Welririx.Resources.IEscrowAccount EscrowAccount { get; set; }
    Welririx.Core.AccessControl.Employee ReceivedBy { get; set; }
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
    void CopyFrom(IPayment payment);
  }

  public interface IDepositTransaction : IComponent
  {
    long DepositTransactionNumber { get; set; }
    DateTime TransactionDateTime { get; }
    decimal TransactionAmount { get; }
    Result Load();
  }

  public interface ILineItemSetup : IComponent
  {
    int LineItemSetupKey { get; }
    string Code { get; }
    string Description { get; }
    LineItemSetupTypeIndicator TypeIndicator { get; }
  }

  public interface IBillTypeLineItemSetup
  {
    ILineItemSetup LineItemSetup { get; }
  }

  public interface IBillType : IComponent
  {
    int BillTypeKey { get; set; }
    IBillTypeLineItemSetup[] BillTypeLineItemSetups { get; }
    Result LoadByKey();
  }

  public interface ILineItemSetupCollection : IComponent
  {
    int Count { get; }
    ILineItemSetup this[int index] { get; }
    Result Load(Welririx.Core.Data.DBOperativeCollection criteria, Welririx.Core.Data.DBOperativeCollection ordering);
  }

  public interface ILineItem : IComponent
  {
    int LineItemKey { get; set; }
    Result LoadByKey();
  }
}
