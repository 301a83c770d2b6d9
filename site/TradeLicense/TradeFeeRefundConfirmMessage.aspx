<%@ Page Language="C#" Inherits="Welririx.CDR.TradeFeeRefundConfirmMessage" %>
<html><body><form runat="server">
<wx:GroupBox ID="GroupBox1" runat="server">
  <wx:TextButton ID="tbFeeRefundConfirm" runat="server" />
</wx:GroupBox>
<wx:NavigationBar ID="NavigationBar1" runat="server">
  <wx:Button ID="btnOK" Text="OK" Method="OnFeeRefundConfirmOK" runat="server" />
  <wx:Button ID="btnCancel" Text="Cancel" Method="OnFeeRefundConfirmCancel" runat="server" />
</wx:NavigationBar>
</form></body></html>
