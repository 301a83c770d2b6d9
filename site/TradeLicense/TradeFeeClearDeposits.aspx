<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeClearDeposits" %>
<html><body><form runat="server">
<wx:GroupBox ID="GroupBox1" Text="License" runat="server">
  License <wx:EditBox ID="ebApNumber" Bind="TradeLicense.LicenseNumber" ReadOnly="true" runat="server" />
  Type <wx:EditBox ID="ebLicenseType" Bind="TradeLicense.LicenseType.LicenseType" ReadOnly="true" runat="server" />
  Status <wx:EditBox ID="ebApplTypeDesc" Bind="TradeLicense.TradeStatus.Code" ReadOnly="true" runat="server" />
</wx:GroupBox>
<wx:GroupBox ID="Groupbox2" Text="Clear Deposits" runat="server">
  Budget # <wx:EditBox ID="ebBudgetNo" Bind="FeeTransaction.BudgetNumber" runat="server" />
  Reason <wx:EditBox ID="ebAdjReason" Bind="FeeTransaction.Reason" runat="server" />
  Authorization <wx:EditBox ID="ebAuth" Bind="FeeTransaction.Authorization" runat="server" />
  Comments <wx:EditBox ID="ebComments" Bind="FeeTransaction.Comments" runat="server" />
  <wx:Grid ID="gDepositAccts" Bind="TradeLicense.Application.DepositFees" KeyBind="ApplicationFeeKey" runat="server">
    <wx:GridColumn ID="gcFeeKey" Header="Fee #" Bind="ApplicationFeeKey" runat="server" />
    <wx:GridColumn ID="gcFeeDesc" Header="Description" Bind="FeeDescription" runat="server" />
    <wx:GridColumn ID="gcAmount" Header="Deposit" Bind="TotalDepositAmount" runat="server" />
  </wx:Grid>
</wx:GroupBox>
<wx:NavigationBar ID="NBTradeFeeClearDeposits" runat="server">
  <wx:Button ID="btnClear" Text="Clear Deposits" Method="OnClearDeposits" runat="server" />
</wx:NavigationBar>
</form></body></html>
