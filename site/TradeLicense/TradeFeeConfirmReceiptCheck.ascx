<%@ Control Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeConfirmReceiptCheck" %>
<p>Check # <wx:EditBox ID="ebCheckNumber" Bind="FeePayment.CheckNumber" ReadOnly="true" runat="server" />
  Bank <wx:EditBox ID="ebCheckBank" Bind="FeePayment.CheckIssuingBank" ReadOnly="true" runat="server" />
  Account holder <wx:EditBox ID="ebCheckName" Bind="FeePayment.CheckAccountholderName" ReadOnly="true" runat="server" />
  Check writer ID <wx:EditBox ID="ebCheckID" Bind="FeePayment.CheckwriterID" ReadOnly="true" runat="server" /></p>
<p>Amount <wx:EditBox ID="ebPaymentAmt" Bind="FeePayment.PaymentAmount" ReadOnly="true" runat="server" />
  Confirmed <wx:EditBox ID="ebAmtConfirmed" Bind="FeePayment.AmountConfirmed" ReadOnly="true" runat="server" /></p>
