<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeePayment" %>
<html><body><form runat="server">
<wx:GroupBox ID="GroupBox1" Text="Pay Fees" runat="server">
  License <wx:EditBox ID="ebApNumber" Bind="TradeLicense.LicenseNumber" ReadOnly="true" runat="server" />
  Type <wx:EditBox ID="ebLicenseType" Bind="TradeLicense.LicenseType.LicenseType" ReadOnly="true" runat="server" />
  Status <wx:EditBox ID="ebApplTypeDesc" Bind="TradeLicense.TradeStatus.Code" ReadOnly="true" runat="server" />
  <p>Payee <wx:DropDownBox ID="ddbContactType" Method="OnPayeeOptionSelect" runat="server">
    <wx:DropDownItem ID="ddiLicensee" Value="Licensee" Text="Licensee" runat="server" />
    <wx:DropDownItem ID="ddiAdditionalContacts" Value="AdditionalContacts" Text="Additional Contacts" runat="server" />
  </wx:DropDownBox></p>
  <wx:UserControlContainer ID="uccPayeeSwap" runat="server" />
</wx:GroupBox>
<wx:GroupBox ID="Groupbox2" Text="Fees" runat="server">
  <wx:Grid ID="gFeePayGrid" Method="OnFeeSelect" runat="server">
    <wx:GridColumn ID="gcFeeKey" Header="Fee #" Bind="Fee.ApplicationFeeKey" runat="server" />
    <wx:GridColumn ID="gcFeeDesc" Header="Description" Bind="Fee.FeeDescription" runat="server" />
    <wx:GridColumn ID="gcTotal" Header="Total" Bind="Fee.TotalAmount" runat="server" />
    <wx:GridColumn ID="gcUnpaid" Header="Unpaid" Bind="Fee.UnpaidAmount" runat="server" />
    <wx:GridColumn ID="gcFeeStatus" Header="Status" Bind="Fee.FeeStatus" runat="server" />
    <wx:GridColumn ID="gcBudgetNumber" Header="Budget #" Bind="Fee.BudgetNumber" runat="server" />
    <wx:GridColumn ID="gcFeeType" Bind="Fee.FeeType" HideAlways="true" runat="server" />
  </wx:Grid>
  At-cost fees (paid out of deposits)
  <wx:Grid ID="gAtCostFees" Method="OnAtCostFeeSelect" runat="server">
    <wx:GridColumn ID="gcACFeeKey" Header="Fee #" Bind="Fee.ApplicationFeeKey" runat="server" />
    <wx:GridColumn ID="gcACFeeDesc" Header="Description" Bind="Fee.FeeDescription" runat="server" />
    <wx:GridColumn ID="gcACUnpaid" Header="Unpaid" Bind="Fee.UnpaidAmount" runat="server" />
    <wx:GridColumn ID="gcACFeeStatus" Header="Status" Bind="Fee.FeeStatus" runat="server" />
    <wx:GridColumn ID="gcACBudgetNumber" Header="Budget #" Bind="Fee.BudgetNumber" runat="server" />
    <wx:GridColumn ID="gcACFeeType" Bind="Fee.FeeType" HideAlways="true" runat="server" />
  </wx:Grid>
  At-cost selected <wx:EditBox ID="ebTotalAtCostSelected" ReadOnly="true" runat="server" />
  Deposit balance <wx:EditBox ID="ebDepositBalance" Bind="TradeLicense.Application.TotalDeposits" ReadOnly="true" runat="server" />
</wx:GroupBox>
<wx:GroupBox ID="Groupbox3" Text="Payments" runat="server">
  <wx:Grid ID="gFeePayments" MultiSelect="false" AddRowMethod="OnFeePaymentAddRow" ChangeRowMethod="OnFeePaymentChangeRow" DeleteRowMethod="OnFeePaymentDeleteRow" runat="server">
    <wx:GridColumn ID="gcPaymentKey" Header="#" Bind="gcPaymentKey" runat="server" />
    <wx:GridColumn ID="gcPaymentMethod" Header="Method" Bind="gcPaymentMethod" runat="server" />
    <wx:GridColumn ID="gcPaymentDate" Header="Date" Bind="gcPaymentDate" runat="server" />
    <wx:GridColumn ID="gcPaymentAmt" Header="Amount" Bind="gcPaymentAmt" runat="server" />
    <wx:GridColumn ID="gcPaymentDesc" Header="Details" Bind="gcPaymentDesc" runat="server" />
  </wx:Grid>
  <p>Selected fees <wx:EditBox ID="ebTotalSelectedFees" ReadOnly="true" runat="server" />
  Overpayment credit <wx:EditBox ID="ebOverPayments" ReadOnly="true" runat="server" />
  Amount owed <wx:EditBox ID="ebAmountOwed" ReadOnly="true" runat="server" /></p>
  <p>Payments <wx:EditBox ID="ebTotalPayments" ReadOnly="true" runat="server" />
  Balance <wx:EditBox ID="ebBalance" ReadOnly="true" runat="server" /></p>
</wx:GroupBox>
<wx:NavigationBar ID="NavigationBar1" runat="server">
  <wx:Button ID="btnPay" Text="Pay" Method="ConfirmPayment" runat="server" />
  <wx:Button ID="btnClose" Text="Close" Method="OnFeePayClose" runat="server" />
</wx:NavigationBar>
</form></body></html>
