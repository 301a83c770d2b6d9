<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html><body><form runat="server">
<wx:GroupBox ID="GroupBox1" Text="Recalculate Fees" runat="server">
  License <wx:EditBox ID="ebApNumber" Bind="TradeLicense.LicenseNumber" ReadOnly="true" runat="server" />
  <wx:Grid ID="gFeeRecalcGrid" runat="server">
    <wx:GridColumn ID="gcFeeKey" Header="Fee #" Bind="Fee.ApplicationFeeKey" runat="server" />
    <wx:GridColumn ID="gcFeeDesc" Header="Description" Bind="Fee.FeeDescription" runat="server" />
    <wx:GridColumn ID="gcQuantity" Header="Quantity" Bind="Fee.Quantity" runat="server" />
    <wx:GridColumn ID="gcValue" Header="Value" Bind="Fee.Value" runat="server" />
    <wx:GridColumn ID="gcTotal" Header="Total" Bind="Fee.TotalAmount" runat="server" />
    <wx:GridColumn ID="gcUnpaid" Header="Unpaid" Bind="Fee.UnpaidAmount" runat="server" />
  </wx:Grid>
</wx:GroupBox>
<wx:NavigationBar ID="nbFeeRecalc" runat="server">
  <wx:Button ID="btnRecalculate" Text="Recalculate" Method="OnFeeRecalculate" runat="server" />
  <wx:Button ID="btnClose" Text="Close" Method="OnFeeRecalcClose" runat="server" />
</wx:NavigationBar>
</form></body></html>
