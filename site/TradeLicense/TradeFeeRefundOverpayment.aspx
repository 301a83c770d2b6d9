<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" EnableViewState="false" %>
<html><body><form runat="server">
Refund amount <wx:EditBox ID="ebRefundAmt" Bind="FeeTransaction.Amount" runat="server" />
<wx:NavigationBar ID="nbTradeRefundOverpaymentDetail" runat="server">
  <wx:Button ID="btnPrevious" Text="Previous" Predefined="Previous" Method="OnFeeRefundPrevious" runat="server" />
  <wx:Button ID="btnNext" Text="Next" Predefined="Next" Method="OnFeeRefundDetailOverpaymentNext" runat="server" />
  <wx:Button ID="btnRefund" Text="Refund" Method="OnFeeRefundDetailOverpaymentNext" runat="server" />
  <wx:Button ID="btnClose" Text="Close" Method="OnRefundOverpaymentClose" runat="server" />
</wx:NavigationBar>
</form></body></html>
