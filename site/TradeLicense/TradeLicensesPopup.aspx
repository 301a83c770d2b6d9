<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html><body><form runat="server">
<wx:Grid ID="gTradeLicenses" MultiSelect="false" Method="OnTradeLicenseSelect" runat="server">
  <wx:GridColumn ID="gcLicenseNumber" Header="License" Bind="TradeLicense.LicenseNumber" runat="server" />
  <wx:GridColumn ID="gcTradeLicenseKey" Header="#" Bind="TradeLicense.TradeLicenseKey" HideAlways="true" runat="server" />
  <wx:GridColumn ID="gcLicensee" Header="Licensee" Bind="TradeLicense.Licensee" runat="server" />
</wx:Grid>
<wx:NavigationBar ID="nbTradeLicenses" runat="server">
  <wx:Button ID="btnCancel" Text="Cancel" Method="OnTradeLicensesCancel" runat="server" />
</wx:NavigationBar>
</form></body></html>
