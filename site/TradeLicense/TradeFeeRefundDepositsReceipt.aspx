<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html><head><style>#gbInfo fieldset { height: 300px } #gbInfo span[id^=lblRefundTransAmt_] { text-align: right }</style></head>
<body><form runat="server">
<wx:GroupBox ID="gbInfo" Text="Deposit Refund Receipt" style="position:relative;height:320px" runat="server">
  <p>Payee <wx:Label ID="lbCustomer" runat="server" /></p>
  <p>Address <wx:Label ID="lbAddr" style="white-space:pre-line" runat="server" /></p>
</wx:GroupBox>
</form></body></html>
