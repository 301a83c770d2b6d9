<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html><body><form runat="server">
<wx:GroupBox ID="GroupBox1" Text="Refund Fee" runat="server">
  Amount paid <wx:EditBox ID="ebFeeAmount" Bind="Fee.TotalPaidAmount" ReadOnly="true" runat="server" />
  Refund amount <wx:EditBox ID="ebRefundAmount" Bind="Fee.TotalAmount" runat="server" />
</wx:GroupBox>
<wx:NavigationBar ID="nbFeeRefundDetail" runat="server">
  <wx:Button ID="btnPrevious" Text="Previous" Method="OnFeeRefundPrevious" runat="server" />
  <wx:Button ID="btnRefund" Text="Refund" Method="OnFeeRefund" runat="server" />
</wx:NavigationBar>
</form></body></html>
