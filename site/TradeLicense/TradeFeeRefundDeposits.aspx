<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeRefundDeposits" %>
<html><body><form runat="server">
<wx:GroupBox ID="GroupBox1" Text="License" runat="server">
  License <wx:EditBox ID="ebApNumber" Bind="TradeLicense.LicenseNumber" ReadOnly="true" runat="server" />
  Type <wx:EditBox ID="ebLicenseType" Bind="TradeLicense.LicenseType.LicenseType" ReadOnly="true" runat="server" />
  Status <wx:EditBox ID="ebApplTypeDesc" Bind="TradeLicense.TradeStatus.Code" ReadOnly="true" runat="server" />
  <p>Payee <wx:DropDownBox ID="ddbContactType" Method="OnPayeeOptionSelect" runat="server">
    <wx:DropDownItem Value="Licensee" Text="Licensee" runat="server" />
    <wx:DropDownItem Value="AdditionalContacts" Text="Additional contact" runat="server" />
  </wx:DropDownBox></p>
  <wx:UserControlContainer ID="uccPayeeSwap" runat="server" />
</wx:GroupBox>
<wx:GroupBox ID="Groupbox2" Text="Refund Deposits" runat="server">
  Reason <wx:EditBox ID="ebAdjReason" Bind="FeeTransaction.Reason" runat="server" />
  Authorization <wx:EditBox ID="ebAuth" Bind="FeeTransaction.Authorization" runat="server" />
  Comments <wx:EditBox ID="ebComments" Bind="FeeTransaction.Comments" runat="server" />
  <wx:Grid ID="gDepositAccts" Bind="TradeLicense.Application.DepositFees" KeyBind="ApplicationFeeKey" runat="server">
    <wx:GridColumn ID="gcFeeKey" Header="Fee #" Bind="ApplicationFeeKey" runat="server" />
    <wx:GridColumn ID="gcFeeDesc" Header="Description" Bind="FeeDescription" runat="server" />
    <wx:GridColumn ID="gcAmount" Header="Deposit" Bind="TotalDepositAmount" runat="server" />
    <wx:GridColumn ID="gcRefundAmt" Header="Refund" Bind="RefundDepositAmount" Editable="true" runat="server" />
  </wx:Grid>
</wx:GroupBox>
<wx:NavigationBar ID="NBTradeFeeRefundDeposits" runat="server">
  <wx:Button ID="btnRefund" Text="Refund" Method="OnFeeRefund" runat="server" />
</wx:NavigationBar>
</form></body></html>
