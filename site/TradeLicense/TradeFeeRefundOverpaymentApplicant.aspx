<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeRefundOverpaymentApplicant" %>
<html><body><form runat="server">
<wx:GroupBox ID="GroupBox1" Text="Refund Overpayment" runat="server">
  License <wx:EditBox ID="ebApNumber" Bind="TradeLicense.LicenseNumber" ReadOnly="true" runat="server" />
  Type <wx:EditBox ID="ebLicenseType" Bind="TradeLicense.LicenseType.LicenseType" ReadOnly="true" runat="server" />
  Status <wx:EditBox ID="ebApplTypeDesc" Bind="TradeLicense.TradeStatus.Code" ReadOnly="true" runat="server" />
  <br />Pay to <wx:DropDownBox ID="ddbContactType" Method="OnPayeeOptionSelect" runat="server">
    <wx:DropDownItem Value="Licensee" Text="Licensee" runat="server" />
    <wx:DropDownItem Value="AdditionalContacts" Text="Additional contact" runat="server" />
  </wx:DropDownBox>
  <wx:UserControlContainer ID="uccPayeeSwap" runat="server" />
</wx:GroupBox>
<wx:NavigationBar ID="nbTradeRefundOverpayment" runat="server">
  <wx:Button ID="btnNext" Text="Next" Predefined="Next" Method="OnRefundOverpaymentApplicantNext" runat="server" />
  <wx:Button ID="btnClose" Text="Close" Method="OnRefundOverpaymentClose" runat="server" />
</wx:NavigationBar>
</form></body></html>
