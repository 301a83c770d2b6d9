<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeRefundSupervisor" %>
<html><body><form runat="server">
<wx:GroupBox ID="gbFeeRefundSupervisor" Text="Supervisor" runat="server">
  User name <wx:EditBox ID="ebUserName" Bind="SupervisorApproval.Supervisor.UserName" runat="server" />
  Password <wx:EditBox ID="ebPassword" TextMode="Password" runat="server" />
</wx:GroupBox>
<wx:GroupBox ID="gbComments" Text="Comments" runat="server">
  <wx:HTMLComments ID="HTMLSupervisorComments" Bind="FeeTransaction.Comments" runat="server" />
</wx:GroupBox>
<wx:NavigationBar ID="nbFeeRefundSupervisor" runat="server">
  <wx:Button ID="btnPrevious" Text="Previous" Predefined="Previous" Method="OnFeeRefundPrevious" runat="server" />
  <wx:Button ID="btnRefund" Text="Refund" Method="OnFeeRefund" runat="server" />
</wx:NavigationBar>
</form></body></html>
