<%@ Control Language="C#" Inherits="Welririx.CDR.TradeLicense.TradeFeeConfirmDetailCheck" %>
<p><wx:Label ID="lbCheckNumberTitle" Text="Check #" runat="server" /> <wx:EditBox ID="ebCheckNumber" Bind="FeePayment.CheckNumber" ReadOnly="true" runat="server" />
  <wx:Label ID="lbCheckBankTitle" Text="Bank" runat="server" /> <wx:EditBox ID="ebCheckBank" Bind="FeePayment.CheckIssuingBank" ReadOnly="true" runat="server" />
  <wx:Label ID="lbCheckNameTitle" Text="Account holder" runat="server" /> <wx:EditBox ID="ebCheckName" Bind="FeePayment.CheckAccountholderName" ReadOnly="true" runat="server" />
  <wx:Label ID="lbCheckIDTitle" Text="Check writer ID" runat="server" /> <wx:EditBox ID="ebCheckID" Bind="FeePayment.CheckwriterID" ReadOnly="true" runat="server" /></p>
<p><wx:Label ID="lbCheckAmtTitle" Text="Amount" runat="server" /> <wx:EditBox ID="ebPaymentAmt" Bind="FeePayment.PaymentAmount" ReadOnly="true" runat="server" />
  <wx:Label ID="lbAmtConfirmedTitle" Text="Confirmed" runat="server" /> <wx:EditBox ID="ebAmtConfirmed" Bind="FeePayment.AmountConfirmed" ReadOnly="true" runat="server" />
  Confirm now <wx:EditBox ID="ebConfirmAmt" FormatType="Currency" ClientIDMode="Static" runat="server" /></p>
