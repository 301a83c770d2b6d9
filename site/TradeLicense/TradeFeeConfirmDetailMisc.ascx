<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Amount <wx:EditBox ID="ebPaymentAmt" Bind="FeePayment.PaymentAmount" ReadOnly="true" runat="server" />
  Confirmed <wx:EditBox ID="ebAmtConfirmed" Bind="FeePayment.AmountConfirmed" ReadOnly="true" runat="server" />
  Confirm now <wx:EditBox ID="ebConfirmAmt" FormatType="Currency" ClientIDMode="Static" runat="server" /></p>
