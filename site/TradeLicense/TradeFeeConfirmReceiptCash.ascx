<%@ Control Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeConfirmReceiptCash" %>
<p><wx:Label ID="lbCashTitle" Text="Cash" runat="server" /> <wx:Label ID="lbCashAmt" Bind="FeePayment.PaymentAmount" runat="server" />
  <wx:Label ID="lbAmtConfirmedTitle" Text="Confirmed" runat="server" /> <wx:Label ID="lbAmtConfirmed" Bind="FeePayment.AmountConfirmed" runat="server" /></p>
