<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html><body><form runat="server">
<wx:GroupBox ID="GroupBox1" Text="Refund Fee" runat="server">
  License <wx:EditBox ID="ebApNumber" Bind="TradeLicense.LicenseNumber" ReadOnly="true" runat="server" />
  <wx:Grid ID="gFeeRefundGrid" MultiSelect="false" runat="server">
    <wx:GridColumn ID="gcFeeKey" Header="Fee #" Bind="Fee.ApplicationFeeKey" runat="server" />
    <wx:GridColumn ID="gcFeeDesc" Header="Description" Bind="Fee.FeeDescription" runat="server" />
    <wx:GridColumn ID="gcTotal" Header="Total" Bind="Fee.TotalAmount" runat="server" />
    <wx:GridColumn ID="gcPaid" Header="Paid" Bind="Fee.AmountPaid" runat="server" />
  </wx:Grid>
</wx:GroupBox>
<wx:NavigationBar ID="nbFeeRefundGrid" runat="server">
  <wx:Button ID="btnNext" Text="Next" Method="OnFeeRefundGridNext" Predefined="Next" runat="server" />
</wx:NavigationBar>
</form></body></html>
