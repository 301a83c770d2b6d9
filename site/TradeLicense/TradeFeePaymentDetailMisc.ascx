<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Miscellaneous payment.</p>
