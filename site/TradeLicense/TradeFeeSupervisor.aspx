<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeSupervisor" %>
<html><body><form runat="server">
<wx:GroupBox ID="gbFeeSupervisor" Text="Escrow payments above the available balance" runat="server">
  <wx:Grid ID="gEscrowAccount" Bind="EscrowAccountCollection.Accounts" KeyBind="AccountNumber" runat="server">
    <wx:GridColumn ID="gcAccountNumber" Header="Escrow account" Bind="AccountNumber" runat="server" />
    <wx:GridColumn ID="gcAccountBalance" Header="Balance" Bind="AccountBalance" runat="server" />
    <wx:GridColumn ID="gcAvailableBalance" Header="Available" Bind="AvailableBalance" runat="server" />
  </wx:Grid>
  Supervisor <wx:EditBox ID="ebUserName" Bind="SupervisorApproval.Supervisor.UserName" Required="true" runat="server" />
  Password <wx:EditBox ID="ebPassword" TextMode="Password" runat="server" />
</wx:GroupBox>
<wx:NavigationBar ID="nbFeeSupervisor" runat="server">
  <wx:Button ID="btnApprove" Text="Approve" Method="OnApproval" runat="server" />
  <wx:Button ID="btnCancel" Text="Cancel" Method="OnPayFeeConfirmCancel" runat="server" />
</wx:NavigationBar>
</form></body></html>
