/*
 * Drives the fee confirmation and reversal applets through their handlers, as a page would post
 * them, and checks the payments, fee balances and transaction rows left in the store. Each case
 * starts an applet on key 2, selects a grid row by key and runs the named handler through Host.
 * The confirmation cases first put the amount edit box into the applet's view so the detail page
 * can fill it. Payment 3 awaits confirmation of 30 on fee 3, and payments 2 and 4 are already
 * confirmed, which is why only those two appear in the reverse grid. The last case calls the
 * licence's ConfirmPayment and ReversePayment directly to check their status rules without the
 * pages.
 */
using System.Data;
using System.Linq;
using System.Web.UI;
using Welririx.CDR;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;
using Xunit;

namespace TradeLicense.Tests
{
    public class ConfirmReverseTests : TestSite
    {
        /// <summary>
        /// The detail page writes the amount still to confirm into this box's Text, which the cases
        /// read back; xUnit builds a new instance of the class, and so a new box, for each case.
        /// </summary>
        private readonly EditBox m_ConfirmAmt = new EditBox { ID = "ebConfirmAmt" };

        /// <summary>Licence TL-1001's awaiting check payment 3 (30 on fee 3) opened on the detail page.</summary>
        private void OpenAwaitingPayment()
        {
            // The box is put into the view before Next, because opening the detail page is the
            // step that fills it with the amount.
            Start("TradeFeeConfirmApplet", 2, "gFeeConfirmGrid", "gFeesPaid");
            Applet.ViewControl = new Control();
            Applet.ViewControl.Controls.Add(m_ConfirmAmt);
            Select(Grid("gFeeConfirmGrid"), 3);
            Host.Run("OnFeeConfirmGridNext");
        }

        /// <summary>
        /// Posts the amount as the page would and confirms it; the cases below follow a full
        /// amount, a part amount and an excess amount.
        /// </summary>
        private void Confirm(decimal amount)
        {
            Controls["ebConfirmAmt"] = amount;
            Host.Run("OnFeePaymentConfirm");
        }

        /// <summary>
        /// Reads the stored row anew on each call, so assertions see what the handlers saved.
        /// </summary>
        private static DataRow Payment(int key) { return DataStore.Find("FeePayment", key); }

        /// <summary>
        /// Confirming the whole 30 moves from the detail page to the receipt, marks payment 3
        /// Confirmed and lists it in gFeesPaid as one row with cells 3, the fee name, 100-300 and
        /// 30.
        /// </summary>
        [Fact]
        public void ConfirmingAnAwaitingPaymentInFullConfirmsItAndShowsTheReceipt()
        {
            OpenAwaitingPayment();
            Assert.Equal("~/TradeLicense/TradeFeeConfirmDetail.aspx", Applet.CurrentView);
            // A check payment swaps the check control into uccFeePaymentSwap, and the box offers
            // the full 30 because none of it is confirmed yet.
            Assert.Equal("~/TradeLicense/TradeFeeConfirmDetailCheck.ascx", Applet.SwappedViews["uccFeePaymentSwap"]);
            Assert.Equal("30", m_ConfirmAmt.Text);

            Confirm(30m);

            Assert.Equal("~/TradeLicense/TradeFeeConfirmReceipt.aspx", Applet.CurrentView);
            Assert.Equal(FeePayment.Confirmed, Payment(3)["Status"]);
            Assert.Equal(30m, Payment(3)["AmountConfirmed"]);
            // Once the 30 counts as paid, fee 3 still owes 40.
            Assert.Equal(40m, Owed(3));
            GridState.GridRow paid = Grid("gFeesPaid").Rows.Single();
            Assert.Equal(new object[] { 3, "Inspection Fee", "100-300", 30m }, paid.Cells.Select(c => c.Value).ToArray());

            Host.Run("OnFeeConfirmClose");
            Assert.True(Host.IsClosed);
        }

        /// <summary>
        /// Confirming 10 of 30 keeps the payment awaiting; when it is reopened, the detail page
        /// offers the remaining 20 (30 - 10), and confirming that amount finishes it.
        /// </summary>
        [Fact]
        public void APartConfirmationKeepsThePaymentAwaitingWithTheRestToConfirm()
        {
            OpenAwaitingPayment();
            Confirm(10m);

            Assert.Equal(FeePayment.Awaiting, Payment(3)["Status"]);
            Assert.Equal(10m, Payment(3)["AmountConfirmed"]);

            // Two steps back lead through the detail page to the grid, which still lists payment 3
            // because it is still awaiting.
            Host.Run("OnFeeConfirmPrevious");
            Assert.Equal("~/TradeLicense/TradeFeeConfirmDetail.aspx", Applet.CurrentView);
            Host.Run("OnFeeConfirmPrevious");
            Assert.Equal("~/TradeLicense/TradeFeeConfirmGrid.aspx", Applet.CurrentView);
            Assert.Equal(new object[] { 3 }, Keys(Grid("gFeeConfirmGrid")));

            Select(Grid("gFeeConfirmGrid"), 3);
            Host.Run("OnFeeConfirmGridNext");
            Assert.Equal("20", m_ConfirmAmt.Text);
            Confirm(20m);
            Assert.Equal(FeePayment.Confirmed, Payment(3)["Status"]);
        }

        /// <summary>
        /// The stored row is set to Confirmed after the grid has loaded, so the confirm handler has
        /// to check the current status rather than what the page showed; it refuses with a message
        /// and stays on the detail page.
        /// </summary>
        [Fact]
        public void APaymentConfirmedMeanwhileIsNotConfirmedAgain()
        {
            Start("TradeFeeConfirmApplet", 2, "gFeeConfirmGrid", "gFeesPaid");
            Applet.ViewControl = new Control();
            Applet.ViewControl.Controls.Add(m_ConfirmAmt);
            Payment(3)["AmountConfirmed"] = 30m;
            Payment(3)["Status"] = FeePayment.Confirmed;
            Select(Grid("gFeeConfirmGrid"), 3);
            Host.Run("OnFeeConfirmGridNext");

            Assert.Equal("The payment is not awaiting confirmation.", Host.Run("OnFeePaymentConfirm").Message);
            Assert.Equal("~/TradeLicense/TradeFeeConfirmDetail.aspx", Applet.CurrentView);
        }

        /// <summary>
        /// 31 is more than the payment's 30, so the handler reports it and leaves the row
        /// untouched: still awaiting, with 0 confirmed.
        /// </summary>
        [Fact]
        public void ConfirmingMoreThanThePaymentSaysSoAndSavesNothing()
        {
            OpenAwaitingPayment();
            Confirm(31m);

            Assert.Contains("Invalid Confirmed Amount - The total confirmed amount is greater than the payment amount", Applet.Messages);
            Assert.Equal("~/TradeLicense/TradeFeeConfirmDetail.aspx", Applet.CurrentView);
            Assert.Equal(FeePayment.Awaiting, Payment(3)["Status"]);
            Assert.Equal(0m, Payment(3)["AmountConfirmed"]);
        }

        /// <summary>
        /// Payment 4 is 520. Reversing it makes fee 7 owe its 500 again and removes the other 20
        /// from the application's overpayment credit. The recorded reversal carries -520 with the
        /// typed reason and authorization.
        /// </summary>
        [Fact]
        public void ReversingAConfirmedPaymentMakesItsFeesOweAgainAndRecordsTheReason()
        {
            Start("TradeFeeReverseApplet", 2, "gFeeReverseGrid");
            Assert.Equal(new object[] { 2, 4 }, Keys(Grid("gFeeReverseGrid")));
            // Taken before the reversal, so the later check compares against this baseline minus
            // 20.
            decimal credit = new Application { ApplicationKey = 2 }.TotalOverpayments;

            Select(Grid("gFeeReverseGrid"), 4);
            Host.Run("OnFeeReverseGridNext");
            Assert.Equal("~/TradeLicense/TradeFeeReverseDetail.aspx", Applet.CurrentView);
            // The detail page binds to this object, so setting Reason and Authorization here
            // stands in for typing them.
            var transaction = (FeeTransaction)Applet.ResolveBind("FeeTransaction");
            transaction.Reason = "Check returned";
            transaction.Authorization = "super";
            Assert.True(Host.Run("OnFeePaymentReverse").IsSuccess);

            Assert.True(Host.IsClosed);
            Assert.Equal(FeePayment.Reversed, Payment(4)["Status"]);
            Assert.Equal(500m, Owed(7));
            Assert.Equal(credit - 20m, new Application { ApplicationKey = 2 }.TotalOverpayments);
            // Last() picks the row the reversal appended, since new rows go to the end of the
            // table.
            DataRow recorded = DataStore.Table("FeeTransaction").Rows.Cast<DataRow>().Last();
            Assert.Equal(new object[] { FeeTransaction.PaymentReversed, 4, -520m, "Check returned", "super" },
                new[] { recorded["TransactionType"], recorded["PaymentKey"], recorded["Amount"], recorded["Reason"], recorded["Authorization"] });
        }

        /// <summary>
        /// Both applets refuse Next when no payment is selected and stay on their own grid page.
        /// </summary>
        [Theory]
        [InlineData("TradeFeeConfirmApplet", "gFeeConfirmGrid", "OnFeeConfirmGridNext", "TradeFeeConfirmGrid.aspx")]
        [InlineData("TradeFeeReverseApplet", "gFeeReverseGrid", "OnFeeReverseGridNext", "TradeFeeReverseGrid.aspx")]
        public void NextWithNoPaymentSelectedSaysSoAndStays(string applet, string grid, string next, string page)
        {
            Start(applet, 2, grid);
            Host.Run(next);

            Assert.Contains("There is no selected payment", Applet.Messages);
            Assert.Equal("~/TradeLicense/" + page, Applet.CurrentView);
        }

        /// <summary>
        /// Reversing payment 3, which is still awaiting, and confirming payment 2, which is already
        /// confirmed, both fail. Their rows stay as they were, with 150 still confirmed on payment
        /// 2, and no transaction row is added.
        /// </summary>
        [Fact]
        public void OnlyAwaitingPaymentsAreConfirmedAndOnlyConfirmedOnesReversed()
        {
            var license = new Welririx.CDR.TradeLicense.TradeLicense { TradeLicenseKey = 2 };
            license.LoadByKey();
            int transactions = DataStore.Table("FeeTransaction").Rows.Count;

            Assert.False(license.ReversePayment(new FeePayment { PaymentKey = 3 }, new FeeTransaction()).IsSuccess);
            Assert.False(license.ConfirmPayment(new FeePayment { PaymentKey = 2, AmountConfirmed = 100m }).IsSuccess);

            Assert.Equal(FeePayment.Awaiting, Payment(3)["Status"]);
            Assert.Equal(150m, Payment(2)["AmountConfirmed"]);
            Assert.Equal(transactions, DataStore.Table("FeeTransaction").Rows.Count);
        }
    }
}
