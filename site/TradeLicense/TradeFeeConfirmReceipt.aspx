<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeConfirmReceipt" %>
<html><body><form runat="server">
<wx:GroupBox ID="gbPayment" Text="Payment" runat="server">
  <p><wx:Label ID="lbAPTitle" Text="License" runat="server" /> <wx:Label ID="lbAPNo" Bind="TradeLicense.LicenseNumber" runat="server" />
    <wx:Label ID="lbAPTypeTitle" Text="Type" runat="server" /> <wx:Label ID="lbAPType" Bind="TradeLicense.LicenseType.LicenseType" runat="server" />
    <wx:Label ID="lbAPTypeDesc" Bind="TradeLicense.TradeStatus.Code" runat="server" /></p>
  <p><wx:Label ID="lbPaymentNoTitle" Text="Payment #" runat="server" /> <wx:Label ID="lbPaymentNo" Bind="FeePayment.PaymentKey" runat="server" />
    <wx:Label ID="lbPaymentDateTitle" Text="Date" runat="server" /> <wx:Label ID="lbPaymentDate" Bind="FeePayment.PaymentDateTime" runat="server" />
    <wx:Label ID="lbPaymentMethodTitle" Text="Method" runat="server" /> <wx:Label ID="lbPaymentMethod" Bind="FeePayment.PaymentMethod" runat="server" /></p>
  <p><wx:Label ID="lbCustomerTitle" Text="Paid by" runat="server" /> <wx:Label ID="lbCustomer" runat="server" />
    <wx:Label ID="lbAddrTitle" Text="Address" runat="server" /> <wx:Label ID="lbAddr" runat="server" /></p>
  <wx:UserControlContainer ID="uccFeePaymentSwap" runat="server" />
  <wx:Grid ID="gFeesPaid" MultiSelect="false" runat="server">
    <wx:GridColumn ID="gcFeeKey" Header="Fee #" runat="server" />
    <wx:GridColumn ID="gcFeeDesc" Header="Description" runat="server" />
    <wx:GridColumn ID="gcBudgetNo" Header="Budget #" runat="server" />
    <wx:GridColumn ID="gcPaymentAmt" Header="Paid" runat="server" />
  </wx:Grid>
</wx:GroupBox>
<wx:NavigationBar ID="nbTradeFeeConfirmReceipt" runat="server">
  <wx:Button ID="btnPrevious" Text="Previous" Predefined="Previous" Method="OnFeeConfirmPrevious" runat="server" />
  <wx:Button ID="btnClose" Text="Close" Method="OnFeeConfirmClose" runat="server" />
</wx:NavigationBar>
</form></body></html>
