<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Card type <wx:EditBox ID="ebCardType" Bind="FeePayment.CardType" runat="server" />
Card # <wx:EditBox ID="ebCardNumber" Bind="FeePayment.CardNumber" runat="server" />
Expires <wx:EditBox ID="ebCardExpirationDate" Bind="FeePayment.CardExpirationDate" runat="server" /></p>
<p>Bank <wx:EditBox ID="ebCardBank" Bind="FeePayment.CardBank" runat="server" />
Card holder <wx:EditBox ID="ebCardholderName" Bind="FeePayment.CardholderName" runat="server" />
Authorization <wx:EditBox ID="ebCardAuthorization" Bind="FeePayment.CardAuthorization" runat="server" /></p>
