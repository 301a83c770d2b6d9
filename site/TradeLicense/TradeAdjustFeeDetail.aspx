<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeAdjustFeeDetail" %>
<html><body><form runat="server">
<wx:GroupBox ID="gbFeeRefund" Text="Fee" runat="server">
  Description <wx:EditBox ID="ebFeeDescription" Bind="Fee.FeeDescription" ReadOnly="true" runat="server" />
  Budget number <wx:EditBox ID="ebDestBudgetNo" Bind="Fee.BudgetNumber.Code" ReadOnly="true" runat="server" /><br />
  <wx:CheckBox ID="cbAjustFee" Text="Adjust fee" Method="EnableEditableFields" AutoPostBack="true" runat="server" /><br />
  Quantity <wx:EditBox ID="ebQtyDecVal" Bind="Fee.Quantity" Method="OnQtyChange" AutoPostBack="true" runat="server" />
  Value <wx:EditBox ID="ebValueDecVal" Bind="Fee.Value" Method="OnValueChange" AutoPostBack="true" runat="server" />
  Total <wx:EditBox ID="ebFeeAmount" Bind="Fee.TotalAmount" ReadOnly="true" runat="server" /><br />
  Adjustment reason <wx:EditBox ID="ebAdjustmentReason" runat="server" /><br />
  Waive <wx:DropDownBox ID="ddbWaive" Method="OnWaivedDropDownSelectionChanged" runat="server">
    <wx:DropDownItem Value="None" Text="None" runat="server" />
    <wx:DropDownItem Value="Waive" Text="Waive" runat="server" />
    <wx:DropDownItem Value="WaiveHide" Text="Waive and hide" runat="server" />
  </wx:DropDownBox>
  <wx:CheckBox ID="cbLien" Text="Lien" Bind="Fee.IsBillLiened" runat="server" /><br />
  Comments <wx:HTMLComments ID="ebComments" Bind="Fee.Comments" runat="server" />
</wx:GroupBox>
<wx:NavigationBar ID="nbAdjustFee" runat="server">
  <wx:Button ID="nbbtnSave" Text="Save" Method="OnSave" runat="server" />
  <wx:Button ID="btnAccount" Text="Account" Method="OnManageAccount" runat="server" />
  <wx:Button ID="btnBill" Text="Bill" Method="OnOpenBillInfoViewer" runat="server" />
  <wx:Button ID="btnBillRun" Text="Bill Run" Method="OnOpenBillRunInfoViewer" runat="server" />
</wx:NavigationBar>
</form></body></html>
