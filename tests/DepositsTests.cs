/*
 * Covers clearing and refunding the deposit held on fee 7 of licence TL-1001's application, both
 * through the applets' handlers and through the licence's methods directly. Deposits fills the
 * deposit grid, and EditRefund changes a row in it as a posted page would, so the handlers act on
 * the selected or updated rows. Results are read back from the store: the fee's deposit balance,
 * FeeTransaction rows by type and the RefundTransaction table. Fee 7 holds 500, so refunding 200
 * leaves 300 and clearing records -500.
 */
using System.Collections;
using System.Data;
using System.Linq;
using Welririx.CDR;
using Welririx.CDR.TradeLicense;
using Welririx.Core.Data;
using Welririx.Resources;
using Welririx.UI.Web.Controls;
using Xunit;
using License = Welririx.CDR.TradeLicense.TradeLicense;

namespace TradeLicense.Tests
{
    public class DepositsTests : TestSite
    {
        /// <summary>The deposit grid as its view fills it: licence TL-1001's deposit fees.</summary>
        private GridState Deposits()
        {
            // Each column maps a grid cell ID to a column of the DepositFees table; EditRefund
            // writes through gcRefundAmt.
            GridState grid = Grid("gDepositAccts");
            grid.Columns.Add(new GridColumn("gcFeeKey", "Fee #", "ApplicationFeeKey"));
            grid.Columns.Add(new GridColumn("gcAmount", "Deposit", "TotalDepositAmount"));
            grid.Columns.Add(new GridColumn("gcRefundAmt", "Refund", "RefundDepositAmount"));
            grid.AddData(new Application { ApplicationKey = 2 }.DepositFees);
            return grid;
        }

        /// <summary>Edits the refund amount of the deposit fee 7, selected, as the page posts it.</summary>
        private void EditRefund(string amount)
        {
            // The refund arrives as text, like a posted value, and the row is marked both updated
            // and selected, as an edited and ticked row would be.
            GridState.GridRow row = Deposits().Rows.Single(r => (int)r.Key == 7);
            row.Cells["gcRefundAmt"].Value = amount;
            row.Updated = row.Selected = true;
        }

        private static decimal Held(int feeKey) { return Fee.DepositBalance(DataStore.Find("ApplicationFee", feeKey)); }

        private static DataRow[] Transactions(string type)
        {
            return DataStore.Table("FeeTransaction").Rows.Cast<DataRow>().Where(r => (string)r["TransactionType"] == type).ToArray();
        }

        /// <summary>
        /// RefundDeposits takes fees that carry the amount to refund, here only fee 7.
        /// </summary>
        private static ArrayList Refund(decimal amount)
        {
            return new ArrayList { new Fee { ApplicationFeeKey = 7, RefundDepositAmount = amount } };
        }

        /// <summary>
        /// Fee 7 is the application's only deposit. Clearing it records -500 with the reason and
        /// budget number from the bound transaction, after which the application holds and lists no
        /// deposits.
        /// </summary>
        [Fact]
        public void ClearingASelectedDepositEmptiesItWithTheTransactionsDetails()
        {
            Start("TradeFeeClearDepositsApplet", 2, "gDepositAccts");
            Assert.Equal(new object[] { 7 }, Keys(Deposits()));
            var transaction = (FeeTransaction)Applet.ResolveBind("FeeTransaction");
            transaction.Reason = "Licence closed";
            transaction.BudgetNumber = "100-500";

            Select(Grid("gDepositAccts"), 7);
            Assert.True(Host.Run("OnClearDeposits").IsSuccess);

            Assert.True(Host.IsClosed);
            DataRow cleared = Assert.Single(Transactions(FeeTransaction.DepositCleared));
            Assert.Equal(-500m, cleared["Amount"]);
            Assert.Equal("Licence closed", cleared["Reason"]);
            Assert.Equal("100-500", cleared["BudgetNumber"]);
            Assert.Equal(0m, new Application { ApplicationKey = 2 }.TotalDeposits);
            Assert.Empty(new Application { ApplicationKey = 2 }.DepositFees.Rows);
        }

        [Fact]
        public void ClearWithNothingSelectedSaysSoAndKeepsTheDeposit()
        {
            Start("TradeFeeClearDepositsApplet", 2, "gDepositAccts");
            Deposits();
            Host.Run("OnClearDeposits");

            Assert.Contains("There are no selected deposits", Applet.Messages);
            Assert.False(Host.IsClosed);
            Assert.Equal(500m, Held(7));
        }

        /// <summary>
        /// Fees 4 and 9 are not the application's deposits and are passed over, so only fee 7 gets
        /// a cleared row and fee 4 still owes 0.
        /// </summary>
        [Fact]
        public void ClearingSkipsFeesThatAreNotTheApplicationsDeposits()
        {
            var license = new License { TradeLicenseKey = 2 };
            license.LoadByKey();

            license.Application.ClearDeposits(new ArrayList { 4, 9, 7 }, new FeeTransaction());

            Assert.Equal(7, Assert.Single(Transactions(FeeTransaction.DepositCleared))["ApplicationFeeKey"]);
            Assert.Equal(0m, Owed(4));
        }

        /// <summary>
        /// Licensee pays contact 2, while AdditionalContacts pays the contact of selected applicant
        /// row 3, which is contact 5. Refunding 200 of 500 leaves 300, clears the grid's edits and
        /// writes one refund row. The receipt shows the payee's name, the transaction number and
        /// -200.
        /// </summary>
        [Theory]
        [InlineData("Licensee", 2, "Alice M. Baker")]
        [InlineData("AdditionalContacts", 5, "Erin J. Ford")]
        public void RefundingPartOfADepositPaysThePayeeAndShowsTheReceipt(string payee, int contactKey, string name)
        {
            Start("TradeFeeRefundDepositsApplet", 2, "gDepositAccts", "gApplicants");
            Controls["ddbContactType"] = payee;
            Grid("gApplicants").AddData(new License { TradeLicenseKey = 2 }.AdditionalContacts);
            Select(Grid("gApplicants"), 3);
            var receipt = new System.Web.UI.Control();
            var customer = new Label { ID = "lbCustomer" };
            var info = new GroupBox { ID = "gbInfo" };
            receipt.Controls.Add(customer);
            receipt.Controls.Add(info);
            Applet.ViewControl = receipt;

            EditRefund("200");
            Assert.True(Host.Run("OnFeeRefund").IsSuccess);

            Assert.EndsWith("/TradeFeeRefundDepositsReceipt.aspx", Applet.CurrentView);
            Assert.Equal(300m, Held(7));
            Assert.Empty(Grid("gDepositAccts").UpdatedRows);
            DataRow refund = Assert.Single(DataStore.Table("RefundTransaction").Rows.Cast<DataRow>());
            Assert.Equal(contactKey, refund["ContactKey"]);
            Assert.Equal(200m, refund["RefundAmount"]);
            DataRow transaction = Assert.Single(Transactions(FeeTransaction.DepositRefund));
            Assert.Equal(name + "\n", customer.Text);
            Assert.Contains(info.Controls.OfType<Label>(), l => l.Text == "Transaction #: " + transaction["TransactionNumber"]);
            Assert.Contains(info.Controls.OfType<Label>(), l => l.Text == "-200");
        }

        /// <summary>
        /// 900 is more than the 500 held, and 0 is not above zero. The message may be a validation
        /// message or a plain one, so both are searched; the page, the deposit and the refund table
        /// stay unchanged.
        /// </summary>
        [Theory]
        [InlineData("900", "Invalid Amount")]
        [InlineData("0", "The refund amount must be greater than zero.")]
        public void AnEditedRefundAboveTheDepositOrNotAboveZeroRefundsNothing(string amount, string message)
        {
            Start("TradeFeeRefundDepositsApplet", 2, "gDepositAccts");
            Controls["ddbContactType"] = "Licensee";

            EditRefund(amount);
            Host.Run("OnFeeRefund");

            Assert.Contains(message, Applet.ValidationMessages.Values.Concat(Applet.Messages));
            Assert.EndsWith("/TradeFeeRefundDeposits.aspx", Applet.CurrentView);
            Assert.Equal(500m, Held(7));
            Assert.Empty(DataStore.Table("RefundTransaction").Rows);
        }

        [Fact]
        public void ARefundAboveWhatTheDepositStillHoldsIsRefused()
        {
            var license = new License { TradeLicenseKey = 2 };
            license.LoadByKey();
            // Passed by ref through both calls; only the successful refund adds an entry.
            var numbers = new ArrayList();
            var payee = new Contact { ContactKey = 2 };

            Assert.True(license.RefundDeposits(Refund(200m), ref numbers, payee, new LicenseContact(), new FeeTransaction(), null).IsSuccess);
            Assert.Equal(300m, Held(7));

            // 400 is more than the 300 left after the first refund, so the call fails with this
            // code and the balance and deposit total stay at 300.
            Assert.Equal(2290994, license.RefundDeposits(Refund(400m), ref numbers, payee, new LicenseContact(), new FeeTransaction(), null).Code);
            Assert.Single(numbers);
            Assert.Equal(300m, Held(7));
            Assert.Equal(300m, license.Application.TotalDeposits);
        }
    }
}
