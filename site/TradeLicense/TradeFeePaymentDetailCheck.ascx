<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<p>Check # <wx:EditBox ID="ebCheckNumber" Bind="FeePayment.CheckNumber" runat="server" />
Issuing bank <wx:EditBox ID="ebCheckIssuingBank" Bind="FeePayment.CheckIssuingBank" runat="server" /></p>
<p>Account holder <wx:EditBox ID="ebCheckAccountholderName" Bind="FeePayment.CheckAccountholderName" runat="server" />
Check writer ID <wx:EditBox ID="ebCheckwriterID" Bind="FeePayment.CheckwriterID" runat="server" /></p>
