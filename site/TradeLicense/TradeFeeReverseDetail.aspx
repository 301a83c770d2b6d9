<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeReverseDetail" %>
<html><body><form runat="server">
<wx:GroupBox ID="gbPayment" Text="Reverse Payment" runat="server">
  Reason <wx:EditBox ID="ebAdjReason" Bind="FeeTransaction.Reason" runat="server" />
  Authorization <wx:EditBox ID="ebAuth" Bind="FeeTransaction.Authorization" runat="server" />
  Comments <wx:EditBox ID="ebComments" Bind="FeeTransaction.Comments" runat="server" />
</wx:GroupBox>
<wx:NavigationBar ID="nbFeePaymentReverse" runat="server">
  <wx:Button ID="btnReverse" Text="Reverse" Method="OnFeePaymentReverse" runat="server" />
  <wx:Button ID="btnPrevious" Text="Previous" Predefined="Previous" Method="OnFeeReversePrevious" runat="server" />
  <wx:Button ID="btnClose" Text="Close" Method="OnFeeReverseClose" runat="server" />
</wx:NavigationBar>
</form></body></html>
