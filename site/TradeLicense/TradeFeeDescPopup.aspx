<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html><body><form runat="server">
<wx:Grid ID="gFeeTypes" MultiSelect="false" runat="server">
  <wx:GridColumn ID="gcFeeTypeKey" Header="#" Bind="FeeType.FeeTypeKey" runat="server" />
  <wx:GridColumn ID="gcFeeGroup" Header="Group" Bind="FeeType.FeeLibraryType.FeeGroup" runat="server" />
  <wx:GridColumn ID="gcFeeDescription" Header="Description" Bind="FeeType.FeeLibraryType.FeeDescription" runat="server" />
  <wx:GridColumn ID="gcFeeCode" Header="Code" Bind="FeeType.FeeLibraryType.FeeCode" runat="server" />
</wx:Grid>
<wx:NavigationBar ID="nbFeeTypes" runat="server">
  <wx:Button ID="btnSelect" Text="Select" Method="OnFeeTypeSelect" runat="server" />
  <wx:Button ID="btnCancel" Text="Cancel" Method="OnFeeTypeCancel" runat="server" />
</wx:NavigationBar>
</form></body></html>
