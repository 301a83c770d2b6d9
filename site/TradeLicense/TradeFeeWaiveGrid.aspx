<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeWaiveGrid" %>
<html><body><form runat="server">
<wx:GroupBox ID="GroupBox1" Text="Waive Fees" runat="server">
  <wx:Grid ID="gFeeWaiveGrid" Method="OnFeeSelect" runat="server">
    <wx:GridColumn ID="gcFeeKey" Header="Fee #" Bind="Fee.ApplicationFeeKey" runat="server" />
    <wx:GridColumn ID="gcFeeDesc" Header="Description" Bind="Fee.FeeDescription" runat="server" />
    <wx:GridColumn ID="gcTotal" Header="Total" Bind="Fee.TotalAmount" runat="server" />
    <wx:GridColumn ID="gcUnpaid" Header="Unpaid" Bind="Fee.UnpaidAmount" runat="server" />
  </wx:Grid>
  Total selected <wx:EditBox ID="ebTotalSelectedFees" ReadOnly="true" runat="server" />
  <wx:CheckBox ID="cbHideInApplication" Text="Hide in application" runat="server" />
  Comment <wx:EditBox ID="ebWaiveComment" runat="server" />
</wx:GroupBox>
<wx:NavigationBar ID="nbTradeFeeWaive" runat="server">
  <wx:Button ID="btnWaive" Text="Waive" Method="OnFeeWaive" runat="server" />
  <wx:Button ID="btnWaivePenalty" Text="Waive Penalty" Method="OnWaiveLineItemPenalty" runat="server" />
  <wx:Button ID="btnClose" Text="Close" Method="OnFeeWaiveClose" runat="server" />
</wx:NavigationBar>
</form></body></html>
