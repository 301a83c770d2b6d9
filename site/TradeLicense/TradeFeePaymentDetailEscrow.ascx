<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:Grid ID="gEscrowAccount" Bind="EscrowAccountCollection.Accounts" KeyBind="AccountNumber" MultiSelect="false" runat="server">
  <wx:GridColumn ID="gcAccountNumber" Header="Escrow account" Bind="AccountNumber" runat="server" />
  <wx:GridColumn ID="gcAccountBalance" Header="Balance" Bind="AccountBalance" runat="server" />
  <wx:GridColumn ID="gcMinimumBalance" Header="Minimum" Bind="MinimumAccountBalanceValue" runat="server" />
  <wx:GridColumn ID="gcAvailableBalance" Header="Available" Bind="AvailableBalance" runat="server" />
</wx:Grid>
