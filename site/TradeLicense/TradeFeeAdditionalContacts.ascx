<%@ Control Language="C#" Inherits="System.Web.UI.UserControl" %>
<wx:Grid ID="gApplicants" Bind="TradeLicense.AdditionalContacts" KeyBind="ApplicantKey" MultiSelect="false" Method="OngApplicantsSelect" runat="server">
  <wx:GridColumn ID="gcApplicantKey" Header="#" Bind="ApplicantKey" runat="server" />
  <wx:GridColumn ID="gcName" Header="Name" Bind="Name" runat="server" />
  <wx:GridColumn ID="gcAddress" Header="Address" Bind="Address" runat="server" />
  <wx:GridColumn ID="gcRespAccountHolder" Header="Responsible" Bind="RespAccountHolder" HideAlways="true" runat="server" />
</wx:Grid>
