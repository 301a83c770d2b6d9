<%@ Control Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeConfirmReceiptCreditDebit" %>
<p><wx:Label ID="lbCardTypeTitle" Text="Card" runat="server" /> <wx:Label ID="lbCardType" Bind="FeePayment.CardType" runat="server" />
  <wx:Label ID="lbCardBankTitle" Text="Bank" runat="server" /> <wx:Label ID="lbCardBank" Bind="FeePayment.CardBank" runat="server" />
  <wx:Label ID="lbCardNameTitle" Text="Card holder" runat="server" /> <wx:Label ID="lbCardName" Bind="FeePayment.CardholderName" runat="server" />
  <wx:Label ID="lbCardAuthTitle" Text="Authorization" runat="server" /> <wx:Label ID="lbCardAuth" Bind="FeePayment.CardAuthorization" runat="server" />
  <wx:Label ID="lbExpireTitle" Text="Expires" runat="server" /> <wx:Label ID="lbExpire" Bind="FeePayment.CardExpirationDate" runat="server" /></p>
<p><wx:Label ID="lbCheckAmtTitle" Text="Amount" runat="server" /> <wx:Label ID="lbCheckAmt" Bind="FeePayment.PaymentAmount" runat="server" />
  <wx:Label ID="lbAmtConfirmedTitle" Text="Confirmed" runat="server" /> <wx:Label ID="lbAmtConfirmed" Bind="FeePayment.AmountConfirmed" runat="server" /></p>
