<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html><body><form runat="server">
<wx:GroupBox ID="GroupBox1" Text="Adjust Fees" runat="server">
  License <wx:EditBox ID="ebApNumber" Bind="TradeLicense.LicenseNumber" ReadOnly="true" runat="server" />
  <wx:Grid ID="gAdjustFeeGrid" Bind="UnpaidFees.Table" MultiSelect="false" runat="server">
    <wx:GridColumn ID="gcFeeKey" Header="Fee #" Bind="Fee.ApplicationFeeKey" runat="server" />
    <wx:GridColumn ID="gcFeeCode" Header="Code" Bind="Fee.FeeCode" runat="server" />
    <wx:GridColumn ID="gcFeeDesc" Header="Description" Bind="Fee.FeeDescription" runat="server" />
    <wx:GridColumn ID="gcTotal" Header="Total" Bind="Fee.TotalAmount" runat="server" />
    <wx:GridColumn ID="gcUnpaid" Header="Unpaid" Bind="Fee.UnpaidAmount" runat="server" />
  </wx:Grid>
</wx:GroupBox>
<wx:NavigationBar ID="nbAdjustFeeGrid" runat="server">
  <wx:Button ID="btnNext" Text="Next" Predefined="Next" Method="OnAdjustFeeGridNext" runat="server" />
</wx:NavigationBar>
</form></body></html>
