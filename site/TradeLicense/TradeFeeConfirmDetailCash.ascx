<%@ Control Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeConfirmDetailCash" %>
<p>Cash <wx:EditBox ID="ebCashAmt" Bind="FeePayment.PaymentAmount" ReadOnly="true" runat="server" />
  Confirmed <wx:EditBox ID="ebAmtConfirmed" Bind="FeePayment.AmountConfirmed" ReadOnly="true" runat="server" />
  Confirm now <wx:EditBox ID="ebConfirmAmt" FormatType="Currency" ClientIDMode="Static" runat="server" /></p>
