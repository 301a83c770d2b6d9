<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeCreate" %>
<html><body><form runat="server">
<wx:GroupBox ID="Groupbox2" Text="Fee Type" runat="server">
  Fee group <wx:EditBox ID="ebFeeGroup" Method="OnFeeGroupPopup" AutoPostBack="true" runat="server" />
  Description <wx:EditBox ID="ebFeeDescription" Bind="Fee.FeeDescription" Method="OnFeeTextChange" AutoPostBack="true" runat="server" />
  <wx:TextButton ID="tbFeeDescPopup" Text="Choose..." Method="OnFeeDescPopup" runat="server" />
  Code <wx:EditBox ID="ebFeeCode" Bind="Fee.FeeCode" Method="OnFeeTextChange" AutoPostBack="true" runat="server" />
</wx:GroupBox>
<wx:GroupBox ID="Groupbox3" Text="Fee" runat="server">
  Quantity <wx:EditBox ID="ebQtyDecVal" Bind="Fee.Quantity" Method="OnQtyChange" AutoPostBack="true" runat="server" />
  Value <wx:EditBox ID="ebValueDecVal" Bind="Fee.Value" Method="OnValueChange" AutoPostBack="true" runat="server" />
  Total <wx:EditBox ID="ebFeeAmount" Bind="Fee.TotalAmount" ReadOnly="true" runat="server" /><br />
  Waive <wx:DropDownBox ID="ddbWaive" DefaultValue="None" Method="OnWaivedDropDownSelectionChanged" runat="server">
    <wx:DropDownItem Value="None" Text="None" runat="server" />
    <wx:DropDownItem Value="Waive" Text="Waive" runat="server" />
    <wx:DropDownItem Value="WaiveHide" Text="Waive and hide" runat="server" />
  </wx:DropDownBox>
  <wx:CheckBox ID="cbLien" Text="Lien" Bind="Fee.IsBillLiened" runat="server" /><br />
  Comments <wx:HTMLComments ID="hcComments" Bind="Fee.Comments" runat="server" />
</wx:GroupBox>
<wx:NavigationBar ID="NavigationBar1" runat="server">
  <wx:Button ID="btnSave" Text="Save" Method="OnTradeFeeCreate" runat="server" />
  <wx:Button ID="btnSaveClose" Text="Save and Close" Method="OnSaveAndClose" runat="server" />
  <wx:Button ID="btnClose" Text="Close" Method="CloseTradeFeeCreateWindow" runat="server" />
</wx:NavigationBar>
</form></body></html>
