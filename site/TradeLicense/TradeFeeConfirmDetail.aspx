<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeConfirmDetail" %>
<html><body><form runat="server">
<wx:GroupBox ID="gbPayment" Text="Payment" runat="server">
  Method <wx:EditBox ID="ebPaymentMethod" Bind="FeePayment.PaymentMethod" ReadOnly="true" runat="server" />
  Received <wx:EditBox ID="ebPaymentRecdDate" Bind="FeePayment.PaymentDateTime" ReadOnly="true" runat="server" />
  <wx:UserControlContainer ID="uccFeePaymentSwap" runat="server" />
</wx:GroupBox>
<wx:NavigationBar ID="nbFeePaymentConfirm" runat="server">
  <wx:Button ID="btnConfirm" Text="Confirm" Method="OnFeePaymentConfirm" runat="server" />
  <wx:Button ID="btnPrevious" Text="Previous" Predefined="Previous" Method="OnFeeConfirmPrevious" runat="server" />
  <wx:Button ID="btnClose" Text="Close" Method="OnFeeConfirmClose" runat="server" />
</wx:NavigationBar>
</form></body></html>
