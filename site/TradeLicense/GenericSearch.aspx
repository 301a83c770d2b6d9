<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<html><body><form runat="server">
<wx:Grid ID="gSearch" MultiSelect="false" runat="server" />
<wx:NavigationBar ID="nbSearch" runat="server">
  <wx:Button ID="btnSelect" Text="Select" Method="OnSearchSelect" runat="server" />
  <wx:Button ID="btnCancel" Text="Cancel" Method="OnSearchCancel" runat="server" />
</wx:NavigationBar>
</form></body></html>
