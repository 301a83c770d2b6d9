<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Amount <wx:Label ID="lbPaymentAmt" Bind="FeePayment.PaymentAmount" runat="server" />
  Confirmed <wx:Label ID="lbAmtConfirmed" Bind="FeePayment.AmountConfirmed" runat="server" /></p>
