<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeRefundOverpaymentReceipt" %>
<html><body><form runat="server">
<wx:GroupBox ID="gbInfo" Text="Overpayment Refund Receipt" runat="server">
  <wx:Label ID="lbAPTitle" Text="License:" runat="server" /> <wx:Label ID="lbAPNo" Bind="TradeLicense.LicenseNumber" runat="server" /><br />
  <wx:Label ID="lbAPTypeTitle" Text="Type:" runat="server" /> <wx:Label ID="lbAPType" Bind="TradeLicense.LicenseType.LicenseType" runat="server" />
  <wx:Label ID="lbAPTypeDesc" Bind="TradeLicense.TradeStatus.Code" runat="server" /><br />
  <wx:Label ID="lbCustomerTitle" Text="Paid to:" runat="server" /> <wx:Label ID="lbCustomer" runat="server" /><br />
  <wx:Label ID="lbAddrTitle" Text="Address:" runat="server" /> <wx:Label ID="lbAddr" style="white-space:pre-line" runat="server" /><br />
  <wx:Label ID="lbOverpayTitle" Text="Overpayment:" runat="server" /> <wx:Label ID="lbOverpayAmt" runat="server" /><br />
  <wx:Label ID="lbRefundAmtTitle" Text="Refunded:" runat="server" /> <wx:Label ID="lbRefundAmt" runat="server" /><br />
  <wx:Label ID="lbTransNoTitle" Text="Transaction:" runat="server" /> <wx:Label ID="lbTransNo" runat="server" /><br />
  <wx:Label ID="lbTransDateTimeTitle" Text="Date:" runat="server" /> <wx:Label ID="lbTransDateTime" runat="server" />
</wx:GroupBox>
<wx:NavigationBar ID="nbTradeFeeConfirmReceipt" runat="server">
  <wx:Button ID="btnClose" Text="Close" Method="OnRefundOverpaymentClose" runat="server" />
</wx:NavigationBar>
</form></body></html>
