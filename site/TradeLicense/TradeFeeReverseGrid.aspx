<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeReverseGrid" %>
<html><body><form runat="server">
<wx:GroupBox ID="GroupBox1" Text="Reverse Payment" runat="server">
  License <wx:EditBox ID="ebApNumber" Bind="TradeLicense.LicenseNumber" ReadOnly="true" runat="server" />
  Type <wx:EditBox ID="ebLicenseType" Bind="TradeLicense.LicenseType.LicenseType" ReadOnly="true" runat="server" />
  Status <wx:EditBox ID="ebApplTypeDesc" Bind="TradeLicense.TradeStatus.Code" ReadOnly="true" runat="server" />
  <wx:Grid ID="gFeeReverseGrid" MultiSelect="false" runat="server">
    <wx:GridColumn ID="gcPaymentKey" Header="Payment #" Bind="FeePayment.PaymentKey" runat="server" />
    <wx:GridColumn ID="gcPaymentMethod" Header="Method" Bind="FeePayment.PaymentMethod" runat="server" />
    <wx:GridColumn ID="gcPaymentDate" Header="Date" Bind="FeePayment.PaymentDateTime" runat="server" />
    <wx:GridColumn ID="gcPaymentAmt" Header="Amount" Bind="FeePayment.PaymentAmount" runat="server" />
  </wx:Grid>
</wx:GroupBox>
<wx:NavigationBar ID="nbTradeFeeReverseGrid" runat="server">
  <wx:Button ID="btnNext" Text="Next" Predefined="Next" Method="OnFeeReverseGridNext" runat="server" />
  <wx:Button ID="btnClose" Text="Close" Method="OnFeeReverseClose" runat="server" />
</wx:NavigationBar>
</form></body></html>
