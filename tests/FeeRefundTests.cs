/*
 * Drives the fee refund applet through its grid, detail, supervisor and confirmation views against
 * the seeded data store, then checks what was written to the RefundTransaction and FeeTransaction
 * tables. Each test starts the applet on a licence key and selects a fee row by key. It enters the
 * refund amount by writing the bound fee's TotalAmount, then runs the view handlers in the order
 * the pages would. The constructor turns approval on, so most paths pass through the supervisor
 * view. Helpers wrap the grid-to-detail and detail-to-supervisor steps so every test takes them in
 * the same order.
 */
using System.Data;
using System.Linq;
using Welririx.CDR;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Xunit;

namespace TradeLicense.Tests
{
    public class FeeRefundTests : TestSite
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with approval required
        /// unless it sets the value itself, as the approval theory does.
        /// </summary>
        public FeeRefundTests()
        {
            Settings.Values["RefundFeeRequiresApproval"] = "true";
        }

        /// <summary>
        /// Writing TotalAmount on this bound fee before OnFeeRefundDetailNext is how the tests
        /// enter the refund amount, as the amount validation theory shows.
        /// </summary>
        private IFee SelectedFee { get { return (IFee)Applet.ResolveBind("Fee"); } }

        /// <summary>
        /// Where Next lands depends on the approval setting and the fee type, so callers check the
        /// view themselves rather than this helper asserting it.
        /// </summary>
        private void ToDetail(int licenseKey, int feeKey)
        {
            Start("TradeFeeRefundApplet", licenseKey, "gFeeRefundGrid");
            Select(Grid("gFeeRefundGrid"), feeKey);
            Host.Run("OnFeeRefundGridNext");
        }

        /// <summary>Takes a fee of a licence to the supervisor page, to be refunded by the amount given.</summary>
        private void ToSupervisor(int licenseKey, int feeKey, decimal amount)
        {
            ToDetail(licenseKey, feeKey);
            SelectedFee.TotalAmount = amount;
            Host.Run("OnFeeRefundDetailNext");
            // Stops a test here if validation kept the applet on the detail page, so a later
            // failure is not blamed on the wrong step.
            Assert.EndsWith("TradeFeeRefundSupervisor.aspx", Applet.CurrentView);
        }

        /// <summary>
        /// Only fills the bound supervisor name and the password control; nothing is checked until
        /// OnFeeRefund runs.
        /// </summary>
        private void SignSupervisor(string user, string password)
        {
            ((IAccessUser)Applet.ResolveBind("SupervisorApproval.Supervisor")).UserName = user;
            Controls["ebPassword"] = password;
        }

        /// <summary>Pays what TL-1002's fee 9 still owes (20) with the seed's discount fee 11.</summary>
        private static void PayFee9WithTheDiscount()
        {
            // Besides the two fees, ApplyRegularPayments gets empty contact and list arguments and
            // null, so the discount fee 11 is what pays fee 9. Afterwards fee 9 counts 120 paid,
            // the 100 before plus the discount's 20, as the later tests assert.
            var licence = new Welririx.CDR.TradeLicense.TradeLicense { TradeLicenseKey = 3 };
            licence.LoadByKey();
            var fees = new ComponentList();
            fees.Add(new Fee { ApplicationFeeKey = 9 }, "9");
            fees.Add(new Fee { ApplicationFeeKey = 11 }, "11");
            licence.ApplyRegularPayments(licence.Licensee, new Welririx.CDR.TradeLicense.LicenseContact(), new ComponentList(), fees, null);
        }

        private static DataRow[] Refunds(int feeKey)
        {
            // Reads persisted rows straight from the store rather than through the applet; an
            // empty array means no refund was written for the fee.
            return DataStore.Table("RefundTransaction").Rows.Cast<DataRow>().Where(r => (int)r["ApplicationFeeKey"] == feeKey).ToArray();
        }

        [Fact]
        public void RefundingAPaidFeePaysTheLicenseeAndLowersWhatWasPaid()
        {
            Start("TradeFeeRefundApplet", 2, "gFeeRefundGrid");
            // Licence 2 offers only fees 3, 4 and 7 for refund, in that order.
            Assert.Equal(new object[] { 3, 4, 7 }, Keys(Grid("gFeeRefundGrid")));

            Select(Grid("gFeeRefundGrid"), 4);
            Host.Run("OnFeeRefundGridNext");
            Assert.EndsWith("TradeFeeRefundDetail.aspx", Applet.CurrentView);
            // The detail page opens with the amount paid, 150, as the refund amount.
            Assert.Equal(150m, SelectedFee.TotalAmount);

            SelectedFee.TotalAmount = 100m;
            Host.Run("OnFeeRefundDetailNext");
            Assert.True(Host.Run("OnFeeRefund").IsSuccess);

            Assert.True(Host.IsClosed);
            DataRow refund = Assert.Single(Refunds(4));
            Assert.Equal(2, refund["ContactKey"]);
            Assert.Equal(100m, refund["RefundAmount"]);
            // Refunding 100 of the 150 paid leaves 50 paid and turns 100 back into an amount owed.
            Assert.Equal(50m, Fee.AmountPaid(4));
            Assert.Equal(100m, Owed(4));
            // Single also proves the refund wrote exactly one FeeTransaction row for the fee, a
            // negative FeeRefund entry.
            DataRow transaction = DataStore.Table("FeeTransaction").Rows.Cast<DataRow>().Single(r => (int)r["ApplicationFeeKey"] == 4);
            Assert.Equal(FeeTransaction.FeeRefund, transaction["TransactionType"]);
            Assert.Equal(-100m, transaction["Amount"]);
        }

        [Fact]
        public void NextWithNoFeeSelectedSaysSo()
        {
            Start("TradeFeeRefundApplet", 2, "gFeeRefundGrid");
            // No row is selected, so the handler reports it and stays on the grid view.
            Host.Run("OnFeeRefundGridNext");

            Assert.Contains("There is no fee selected", Applet.Messages);
            Assert.EndsWith("TradeFeeRefundGrid.aspx", Applet.CurrentView);
        }

        [Theory]
        [InlineData(-1, false)]
        [InlineData(151, false)]  // above what was paid
        [InlineData(0, true)]
        [InlineData(150, true)]
        public void TheRefundAmountLiesBetweenZeroAndWhatWasPaid(decimal amount, bool valid)
        {
            // Both bounds are inclusive: 0 and the full 150 paid move on to the supervisor page,
            // while -1 and 151 keep the detail page with a message on ebRefundAmount.
            ToDetail(2, 4);
            SelectedFee.TotalAmount = amount;
            Host.Run("OnFeeRefundDetailNext");

            Assert.Equal(valid, Applet.CurrentView.EndsWith("TradeFeeRefundSupervisor.aspx"));
            Assert.Equal(!valid, Applet.ValidationMessages.ContainsKey("ebRefundAmount"));
        }

        [Theory]
        [InlineData(3, "true", "TradeFeeRefundDetailNext.aspx")]  // INSP is not refundable
        [InlineData(3, "false", "TradeFeeRefundDetail.aspx")]
        [InlineData(4, "true", "TradeFeeRefundDetail.aspx")]      // APPFEE is refundable
        public void ANonRefundableFeeNeedsApprovalWhenTheSettingAsks(int feeKey, string setting, string view)
        {
            // With the setting on, the non-refundable fee 3 goes to an extra page before the
            // detail page; with it off, or for the refundable fee 4, Next lands on the detail
            // page.
            Settings.Values["RefundFeeRequiresApproval"] = setting;
            ToDetail(2, feeKey);

            Assert.EndsWith("/" + view, Applet.CurrentView);
        }

        [Theory]
        [InlineData("", "", "ebUserName")]
        [InlineData("clerk", "clerk", "ebUserName")]  // not a supervisor
        [InlineData("super", "wrong", "ebPassword")]
        public void AnApprovalNeedsASupervisorAndTheirPassword(string user, string password, string field)
        {
            // Each bad sign-in leaves a message on the field at fault, keeps the window open and
            // writes no refund row for fee 9.
            ToSupervisor(3, 9, 100m);
            SignSupervisor(user, password);
            Host.Run("OnFeeRefund");

            Assert.True(Applet.ValidationMessages.ContainsKey(field));
            Assert.False(Host.IsClosed);
            Assert.Empty(Refunds(9));
        }

        [Theory]
        [InlineData(true, 80, 40)]    // paid 100 and a discount of 20: 80 available
        [InlineData(false, 0, 120)]
        public void WhenLessIsAvailableTheConfirmationDecides(bool ok, decimal refunded, decimal paid)
        {
            // After the discount pays 20 of fee 9, only 80 of the 100 asked can be refunded, so
            // the applet stops on a confirmation page holding 80 in AvailRefundAmt. OK refunds 80
            // and leaves 40 of the 120 paid; Cancel refunds nothing and leaves 120.
            PayFee9WithTheDiscount();
            ToSupervisor(3, 9, 100m);
            SignSupervisor("super", "secret");
            Host.Run("OnFeeRefund");
            Assert.EndsWith("TradeFeeRefundConfirmMessage.aspx", Applet.CurrentView);
            Assert.Equal(80m, Applet.GetStateValue("AvailRefundAmt"));

            Host.Run(ok ? "OnFeeRefundConfirmOK" : "OnFeeRefundConfirmCancel");

            Assert.True(Host.IsClosed);
            Assert.Equal(refunded, Refunds(9).Sum(r => (decimal)r["RefundAmount"]));
            Assert.Equal(paid, Fee.AmountPaid(9));
        }

        [Fact]
        public void NothingIsRefundedWhenNothingIsAvailable()
        {
            PayFee9WithTheDiscount();
            // In this and the test above, the available amount equals the amount asked less the
            // discount's 20: asking 100 gives 80 and asking 20 gives 0. Confirming with 0
            // available fails and writes nothing.
            ToSupervisor(3, 9, 20m);  // the discount's 20 is all that is asked
            SignSupervisor("super", "secret");
            Host.Run("OnFeeRefund");
            Assert.Equal(0m, Applet.GetStateValue("AvailRefundAmt"));

            Assert.False(Host.Run("OnFeeRefundConfirmOK").IsSuccess);

            Assert.Empty(Refunds(9));
            Assert.Equal(120m, Fee.AmountPaid(9));
        }

        [Fact]
        public void APartPaidFeeWithNoDiscountIsRefundedAllThatIsAsked()
        {
            // Fee 3 on licence 2 has no discount, so the full amount asked is refunded with no
            // confirmation step, and nothing remains paid.
            ToSupervisor(2, 3, 30m);  // paid 30 of 70
            SignSupervisor("super", "secret");
            Host.Run("OnFeeRefund");

            Assert.True(Host.IsClosed);
            Assert.Equal(30m, Assert.Single(Refunds(3))["RefundAmount"]);
            Assert.Equal(0m, Fee.AmountPaid(3));
        }
    }
}
