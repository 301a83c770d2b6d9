/*
 * Tests two applets that move an application's overpayment credit. The refund applet pays the
 * credit back to the licensee or a chosen additional contact, optionally after supervisor
 * approval. The transfer applet moves it to another licence's application. Results are read back
 * through Application.TotalOverpayments and the FeeTransaction and RefundTransaction tables rather
 * than from the applet state. The constructor turns approval on and Dispose removes the setting,
 * so each test starts with approval required and leaves no value behind. The payee goes into
 * ddbContactType before the applet starts, and the amount is entered through the bound
 * FeeTransaction.
 */
using System;
using System.Data;
using System.Linq;
using Welririx.CDR;
using Welririx.CDR.TradeLicense;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;
using Xunit;

namespace TradeLicense.Tests
{
    /// <summary>
    /// Refund overpayment and transfer overpayment; licence TL-1001 (application 2) holds 20 of credit.
    /// </summary>
    public class OverpaymentTests : TestSite, IDisposable
    {
        /// <summary>
        /// Setting that decides whether a refund stops at the supervisor page; with it false, Next
        /// on the amount page refunds at once.
        /// </summary>
        const string Approval = "RefundOverpaymentsRequiresApproval";

        public OverpaymentTests() { Settings.Values[Approval] = "true"; }

        public void Dispose() { Settings.Values.Remove(Approval); }

        /// <summary>
        /// Builds a new Application by key on each call instead of reusing the applet's objects.
        /// </summary>
        private static decimal Credit(int applicationKey) { return new Application { ApplicationKey = applicationKey }.TotalOverpayments; }

        /// <summary>
        /// Its Amount opens at the credit still available, 20 at first and 15 after a part refund,
        /// and it is where tests type the amount.
        /// </summary>
        private IFeeTransaction Transaction { get { return (IFeeTransaction)Applet.ResolveBind("FeeTransaction"); } }

        private static DataRow[] Transactions(string type)
        {
            // The type column is compared with the FeeTransaction constants, such as
            // OverpaymentRefund.
            return DataStore.Table("FeeTransaction").Rows.Cast<DataRow>().Where(r => (string)r["TransactionType"] == type).ToArray();
        }

        /// <summary>Starts the refund on TL-1001 and goes on to the amount page with the payee chosen.</summary>
        private void RefundAmountPage(string payee)
        {
            // The payee sits in ddbContactType before Start. The applicant Next step then picks
            // the licensee, or for AdditionalContacts needs a row selected in gApplicants.
            Controls["ddbContactType"] = payee;
            Start("TradeFeeRefundOverpaymentApplet", 2);
            Host.Run("OnRefundOverpaymentApplicantNext");
        }

        /// <summary>
        /// On failure the applet stays on the supervisor page with a message on ebUserName or
        /// ebPassword.
        /// </summary>
        private void Approve(string user, string password)
        {
            ((IAccessUser)Applet.ResolveBind("SupervisorApproval.Supervisor")).UserName = user;
            Controls["ebPassword"] = password;
            Host.Run("OnFeeRefund");
        }

        [Fact]
        public void RefundingPartOfTheCreditWithApprovalPaysTheLicenseeAndShowsTheReceipt()
        {
            RefundAmountPage("Licensee");
            Assert.EndsWith("/TradeFeeRefundOverpayment.aspx", Applet.CurrentView);
            Assert.Equal(20m, Transaction.Amount);

            Transaction.Amount = 5m;
            Host.Run("OnFeeRefundDetailOverpaymentNext");
            Assert.EndsWith("/TradeFeeRefundSupervisor.aspx", Applet.CurrentView);

            // The receipt writes the payee's name and address into lbCustomer and lbAddr, found
            // among the view's controls. So a bare view holding those two labels is built before
            // approving, and their Text is read afterwards.
            var customer = new Label { ID = "lbCustomer" };
            var address = new Label { ID = "lbAddr" };
            Applet.ViewControl = new System.Web.UI.Control();
            Applet.ViewControl.Controls.Add(customer);
            Applet.ViewControl.Controls.Add(address);
            Approve("super", "secret");

            Assert.EndsWith("/TradeFeeRefundOverpaymentReceipt.aspx", Applet.CurrentView);
            // Refunding 5 of the 20 credit leaves 15 and records the 5 both as a refund row and as
            // a -5 OverpaymentRefund transaction.
            Assert.Equal(15m, Credit(2));
            DataRow refund = DataStore.Find("RefundTransaction", 2);
            Assert.Equal(2, refund["ContactKey"]);
            Assert.Equal(5m, refund["RefundAmount"]);
            Assert.Equal(-5m, Transactions(FeeTransaction.OverpaymentRefund).Single()["Amount"]);
            // Receipt labels show the credit before the refund, the amount refunded and the refund
            // transaction number.
            Assert.Equal("20", Controls["lbOverpayAmt"]);
            Assert.Equal("5", Controls["lbRefundAmt"]);
            Assert.Equal("2", Controls["lbTransNo"]);
            Assert.Equal("Alice M. Baker\n", customer.Text);
            Assert.Equal("12 Main Street\nSuite 4\nSpringfield IL,  62701", address.Text);
        }

        [Fact]
        public void WithoutApprovalTheRefundRunsAtOnceToTheAdditionalContactChosen()
        {
            Settings.Values[Approval] = "false";
            var license = new Welririx.CDR.TradeLicense.TradeLicense { TradeLicenseKey = 2 };
            license.LoadByKey();
            // The additional contacts grid is filled from the licence's own contacts. The first
            // Next runs with no row selected and is refused with a message, staying on the
            // applicant page.
            var contacts = new GridState();
            contacts.AddData(license.AdditionalContacts);
            Controls["gApplicants"] = contacts;

            RefundAmountPage("AdditionalContacts");
            Assert.Contains("There is no selected license contact", Applet.Messages);
            Assert.EndsWith("/TradeFeeRefundOverpaymentApplicant.aspx", Applet.CurrentView);

            // Selecting row 3 and going on refunds the whole 20 at once, stored against ContactKey
            // 5.
            Select(contacts, 3);
            Host.Run("OnRefundOverpaymentApplicantNext");
            Host.Run("OnFeeRefundDetailOverpaymentNext");

            Assert.EndsWith("/TradeFeeRefundOverpaymentReceipt.aspx", Applet.CurrentView);
            Assert.Equal(0m, Credit(2));
            Assert.Equal(5, DataStore.Find("RefundTransaction", 2)["ContactKey"]);
        }

        [Fact]
        public void AfterAPartRefundOnlyTheCreditLeftCanBeRefunded()
        {
            Settings.Values[Approval] = "false";
            RefundAmountPage("Licensee");
            Transaction.Amount = 5m;
            Host.Run("OnFeeRefundDetailOverpaymentNext");
            // Closing the receipt lets the applet be started again for the second pass.
            Host.Run("OnRefundOverpaymentClose");
            Assert.True(Host.IsClosed);

            RefundAmountPage("Licensee");
            // The second pass opens with the 15 the first refund left. 15.01 is refused, while 15
            // empties the credit and records a second OverpaymentRefund row.
            Assert.Equal(15m, Transaction.Amount);
            Transaction.Amount = 15.01m;
            Host.Run("OnFeeRefundDetailOverpaymentNext");
            Assert.Equal("Invalid refund amount", Applet.ValidationMessages["ebRefundAmt"]);

            Transaction.Amount = 15m;
            Host.Run("OnFeeRefundDetailOverpaymentNext");
            Assert.Equal(0m, Credit(2));
            Assert.Equal(2, Transactions(FeeTransaction.OverpaymentRefund).Length);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(0.0009)]
        [InlineData(20.01)]
        public void ARefundBelowAThousandthOrAboveTheCreditIsRefused(double amount)
        {
            RefundAmountPage("Licensee");
            // InlineData cannot hold decimal constants, so amounts arrive as double and are cast.
            // 0 and 0.0009 fall below a thousandth and 20.01 exceeds the 20 credit; each keeps the
            // amount page and leaves the credit untouched.
            Transaction.Amount = (decimal)amount;
            Host.Run("OnFeeRefundDetailOverpaymentNext");

            Assert.Equal("Invalid refund amount", Applet.ValidationMessages["ebRefundAmt"]);
            Assert.EndsWith("/TradeFeeRefundOverpayment.aspx", Applet.CurrentView);
            Assert.Equal(20m, Credit(2));
        }

        [Fact]
        public void ARefundApprovedAfterTheCreditWasTransferredAwayIsRefused()
        {
            RefundAmountPage("Licensee");
            // Next with the opening amount reaches the supervisor page asking all 20. The credit
            // is then moved to licence 3 outside the applet, so approval finds none left, refuses
            // and stays on the supervisor page.
            Host.Run("OnFeeRefundDetailOverpaymentNext");
            var license = new Welririx.CDR.TradeLicense.TradeLicense { TradeLicenseKey = 2 };
            license.LoadByKey();
            Assert.True(license.TransferOverPayments(new Welririx.CDR.TradeLicense.TradeLicense { TradeLicenseKey = 3 }, new FeeTransaction { Amount = 20m }).IsSuccess);

            Approve("super", "secret");

            Assert.EndsWith("/TradeFeeRefundSupervisor.aspx", Applet.CurrentView);
            Assert.Equal(0m, Credit(2));
            Assert.Empty(DataStore.Table("RefundTransaction").Rows);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(20.01)]
        public void CreditThatIsNotThereIsNotTransferred(double amount)
        {
            var license = new Welririx.CDR.TradeLicense.TradeLicense { TradeLicenseKey = 2 };
            license.LoadByKey();

            // Model-level transfer: 0 and anything over the 20 credit fail, and neither
            // application's credit moves.
            Assert.False(license.TransferOverPayments(new Welririx.CDR.TradeLicense.TradeLicense { TradeLicenseKey = 3 }, new FeeTransaction { Amount = (decimal)amount }).IsSuccess);

            Assert.Equal(20m, Credit(2));
            Assert.Equal(0m, Credit(3));
        }

        [Theory]
        [InlineData("", "", "ebUserName", "Supervisor user name is required")]
        [InlineData("clerk", "clerk", "ebUserName", "This user name does not belong to a supervisor")]
        [InlineData("nobody", "x", "ebUserName", "This user name does not belong to a supervisor")]
        [InlineData("super", "wrong", "ebPassword", "Invalid Password")]
        public void OnlyASupervisorWithTheRightPasswordApprovesTheRefund(string user, string password, string control, string message)
        {
            RefundAmountPage("Licensee");
            Host.Run("OnFeeRefundDetailOverpaymentNext");
            // A blank name, a non-supervisor and an unknown name all fail on ebUserName; a wrong
            // password fails on ebPassword. Nothing is refunded in any case.
            Approve(user, password);

            Assert.Equal(message, Applet.ValidationMessages[control]);
            Assert.EndsWith("/TradeFeeRefundSupervisor.aspx", Applet.CurrentView);
            Assert.Equal(20m, Credit(2));
            Assert.Empty(DataStore.Table("RefundTransaction").Rows);
        }

        [Fact]
        public void TransferringToATypedLicenceMovesTheCreditBetweenTheApplications()
        {
            Start("TradeFeeTransferOverpaymentApplet", 2);
            Assert.Equal(20m, Transaction.Amount);

            ((ITradeLicense)Applet.ResolveBind("TransTo")).LicenseNumber = "TL-1002";
            // The amount opens at the full 20. Sending 12 to the typed licence leaves 8 on
            // application 2 and gives 12 to application 3, with a transfer-out row on the source
            // and a transfer-in row on the target.
            Transaction.Amount = 12m;
            Host.Run("OnFeeTransferOverpayment");

            Assert.True(Host.IsClosed);
            Assert.Equal(8m, Credit(2));
            Assert.Equal(12m, Credit(3));
            Assert.Equal(2, Transactions(FeeTransaction.OverpaymentTransferOut).Single()["ApplicationKey"]);
            Assert.Equal(3, Transactions(FeeTransaction.OverpaymentTransferIn).Single()["ApplicationKey"]);
        }

        [Fact]
        public void TheLicenceChosenInThePopupReceivesTheCredit()
        {
            Start("TradeFeeTransferOverpaymentApplet", 2);
            // With SourceID on the transfer-to box, TradeLicensesPopup makes the licence picker
            // the current applet. Selecting a row returns to the transfer applet, and the whole 20
            // then goes to application 4.
            Applet.VContext.SourceID = "tbTransferTo";
            Host.Run("TradeLicensesPopup");

            Assert.IsType<TradeLicensesPopupApplet>(Applet);
            var licenses = (GridState)Applet.GetControlValue("gTradeLicenses");
            Assert.Equal(new object[] { "TL-1001", "TL-1002", "TL-1003" }, Keys(licenses));
            Select(licenses, "TL-1003");
            Host.Run("OnTradeLicenseSelect");

            Assert.IsType<TradeFeeTransferOverpaymentApplet>(Applet);
            Host.Run("OnFeeTransferOverpayment");
            Assert.True(Host.IsClosed);
            Assert.Equal(0m, Credit(2));
            Assert.Equal(20m, Credit(4));
        }

        [Fact]
        public void WithNoLicenceFoundNothingIsTransferred()
        {
            Start("TradeFeeTransferOverpaymentApplet", 2);
            Applet.VContext.SourceID = "tbTransferTo";
            Host.Run("TradeLicensesPopup");
            // Cancelling the popup leaves no target licence, and later an unknown number finds
            // none. Both times the applet stays open and no FeeTransaction row is written.
            Host.Run("OnTradeLicensesCancel");
            Host.Run("OnFeeTransferOverpayment");
            Assert.False(Host.IsClosed);

            ((ITradeLicense)Applet.ResolveBind("TransTo")).LicenseNumber = "TL-9999";
            Host.Run("OnFeeTransferOverpayment");

            Assert.False(Host.IsClosed);
            Assert.Equal(20m, Credit(2));
            Assert.Empty(DataStore.Table("FeeTransaction").Rows);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(0.0009)]
        [InlineData(20.01)]
        public void ATransferBelowAThousandthOrAboveTheCreditIsRefused(double amount)
        {
            Start("TradeFeeTransferOverpaymentApplet", 2);
            ((ITradeLicense)Applet.ResolveBind("TransTo")).LicenseNumber = "TL-1002";
            // Same bounds as the refund: below a thousandth or over the 20 credit gives the
            // transfer message, and both credits stay where they were.
            Transaction.Amount = (decimal)amount;
            Host.Run("OnFeeTransferOverpayment");

            Assert.Equal("Invalid transfer amount", Applet.ValidationMessages["ebTransferAmt"]);
            Assert.False(Host.IsClosed);
            Assert.Equal(20m, Credit(2));
            Assert.Equal(0m, Credit(3));
        }
    }
}
