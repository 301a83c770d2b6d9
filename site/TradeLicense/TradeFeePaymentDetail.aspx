<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html><body><form runat="server">
<wx:GroupBox ID="gbFeePayment" Text="Fee Payment" runat="server">
  Method <wx:DropDownBox ID="ddbPaymentMethod" Bind="FeePayment.PaymentMethod" Method="OnPaymentMethodSelect" runat="server">
    <wx:DropDownItem Value="Cash" Text="Cash" runat="server" />
    <wx:DropDownItem Value="Check" Text="Check" runat="server" />
    <wx:DropDownItem Value="CreditCard" Text="Credit Card" runat="server" />
    <wx:DropDownItem Value="DebitCard" Text="Debit Card" runat="server" />
    <wx:DropDownItem Value="Escrow" Text="Escrow" runat="server" />
    <wx:DropDownItem Value="Miscellaneous" Text="Miscellaneous" runat="server" />
  </wx:DropDownBox>
  Amount <wx:EditBox ID="ebPaymentAmount" Bind="FeePayment.PaymentAmount" runat="server" />
  Date <wx:EditBox ID="ebPaymentDate" Bind="FeePayment.PaymentDateTime" runat="server" />
  <wx:UserControlContainer ID="uccFeePaymentSwap" runat="server" />
</wx:GroupBox>
<wx:NavigationBar ID="nbFeePaymentDetail" runat="server">
  <wx:Button ID="btnSave" Text="Save" Method="OnFeePaymentDetailSave" runat="server" />
  <wx:Button ID="btnClose" Text="Close" Method="OnFeePaymentDetailClose" runat="server" />
</wx:NavigationBar>
</form></body></html>
