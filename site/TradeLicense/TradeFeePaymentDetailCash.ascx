<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Cash payment.</p>
