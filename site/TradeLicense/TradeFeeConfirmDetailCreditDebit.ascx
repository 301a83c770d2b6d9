<%@ Control Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeConfirmDetailCreditDebit" %>
<p>Card <wx:EditBox ID="ebCardType" Bind="FeePayment.CardType" ReadOnly="true" runat="server" />
  Bank <wx:EditBox ID="ebCardBank" Bind="FeePayment.CardBank" ReadOnly="true" runat="server" />
  Card holder <wx:EditBox ID="ebCardName" Bind="FeePayment.CardholderName" ReadOnly="true" runat="server" />
  Authorization <wx:EditBox ID="ebCardAuth" Bind="FeePayment.CardAuthorization" ReadOnly="true" runat="server" />
  Expires <wx:EditBox ID="ebExpireDate" Bind="FeePayment.CardExpirationDate" ReadOnly="true" runat="server" /></p>
<p>Amount <wx:EditBox ID="ebPaymentAmt" Bind="FeePayment.PaymentAmount" ReadOnly="true" runat="server" />
  Confirmed <wx:EditBox ID="ebAmtConfirmed" Bind="FeePayment.AmountConfirmed" ReadOnly="true" runat="server" />
  Confirm now <wx:EditBox ID="ebConfirmAmt" FormatType="Currency" ClientIDMode="Static" runat="server" /></p>
