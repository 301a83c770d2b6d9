<%@ Page Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeTransferOverpayment" %>
<html><body><form runat="server">
<wx:GroupBox ID="GroupBox1" Text="Transfer Overpayment" runat="server">
  License <wx:EditBox ID="ebApNumber" Bind="TradeLicense.LicenseNumber" ReadOnly="true" runat="server" />
  Type <wx:EditBox ID="ebLicenseType" Bind="TradeLicense.LicenseType.LicenseType" ReadOnly="true" runat="server" />
  Status <wx:EditBox ID="ebApplTypeDesc" Bind="TradeLicense.TradeStatus.Code" ReadOnly="true" runat="server" />
  <br />Overpayment <wx:EditBox ID="ebOverpaymentAmt" Bind="TradeLicense.Application.TotalOverpayments" ReadOnly="true" runat="server" />
  <br />Transfer to license <wx:EditBox ID="ebTransferTo" Bind="TransTo.LicenseNumber" runat="server" />
  <wx:TextButton ID="tbTransferTo" Text="Choose..." Method="TradeLicensesPopup" SourceControl="ebTransferTo" runat="server" />
  <br />Amount <wx:EditBox ID="ebTransferAmt" Bind="FeeTransaction.Amount" runat="server" />
  <br />Reason <wx:EditBox ID="ebAdjReason" Bind="FeeTransaction.Reason" runat="server" />
  Authorization <wx:EditBox ID="ebAuth" Bind="FeeTransaction.Authorization" runat="server" />
  Comments <wx:EditBox ID="ebComments" Bind="FeeTransaction.Comments" runat="server" />
</wx:GroupBox>
<wx:NavigationBar ID="nbTradeFeeTransfer" runat="server">
  <wx:Button ID="btnTransfer" Text="Transfer" Method="OnFeeTransferOverpayment" runat="server" />
</wx:NavigationBar>
</form></body></html>
