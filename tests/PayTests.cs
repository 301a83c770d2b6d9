/*
 * Tests the fee payment applet: selecting regular or at-cost fees, adding, editing and deleting
 * payments in the detail window, confirming, and the supervisor and message-box branches along the
 * way. Open defers InitialLoad until a view with the payee drop-down exists. AddPayment walks the
 * detail window in the order its controls push values, and Confirm answers Yes to a message box
 * that holds up the confirm. Results are read from the data store: amounts owed, the application's
 * credit, payment rows, escrow balance and deposits. Dispose removes the escrow approval setting
 * that one test turns on.
 */
using System;
using System.Data;
using System.Linq;
using Welririx.CDR;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Resources;
using Welririx.UI.Web.Controls;
using Xunit;

namespace TradeLicense.Tests
{
    public class PayTests : TestSite, IDisposable
    {
        public void Dispose() { Settings.Values.Remove("PayWithEscrowRequiresApproval"); }

        /// <summary>Opens the pay window on a licence as the page does: InitialLoad once the view's controls exist.</summary>
        private void Open(int licenceKey)
        {
            // Start builds the applet without loading it. Host.Show runs the load once ViewControl
            // holds the ddbContactType drop-down, and the flag is then cleared for later calls.
            Host.DeferInitialLoad = true;
            Start("TradeFeePayApplet", licenceKey, "gFeePayGrid", "gAtCostFees", "gFeePayments");
            Applet.ViewControl = new System.Web.UI.Control();
            Applet.ViewControl.Controls.Add(new DropDownBox { ID = "ddbContactType" });
            Assert.True(Host.Show().IsSuccess);
            Host.DeferInitialLoad = false;
        }

        /// <summary>
        /// The payment the detail window binds; tests set its fields between the handlers.
        /// </summary>
        private FeePayment Payment { get { return (FeePayment)Applet.ResolveBind("FeePayment"); } }

        /// <summary>Adds a payment through the detail window: method, amount and fields as its controls push them (escrow: ESC-100).</summary>
        private void AddPayment(ApplicationPaymentMethod method, decimal amount, Action<FeePayment> fill = null)
        {
            Host.Run("OnFeePaymentAddRow");
            Assert.EndsWith("TradeFeePaymentDetail.aspx", Applet.CurrentView);
            // The method is set before OnPaymentMethodSelect so the window is set up for it; an
            // escrow payment then needs an account row selected.
            Payment.PaymentMethod = method;
            Host.Run("OnPaymentMethodSelect");
            if (method == ApplicationPaymentMethod.Escrow)
                SelectEscrowAccount("ESC-100");
            // Amount and extra fields, such as a check number or card expiry, come last. Save then
            // either adds the row to gFeePayments or leaves a message in Applet.Messages.
            Payment.PaymentAmount = amount;
            fill?.Invoke(Payment);
            Host.Run("OnFeePaymentDetailSave");
        }

        private void SelectEscrowAccount(string number)
        {
            // Keys the grid by AccountNumber so an account can be selected by number, then puts
            // the grid in gEscrowAccount for the save step.
            var grid = new GridState { KeyBind = "AccountNumber" };
            grid.AddData(((EscrowAccountCollection)Applet.ResolveBind("EscrowAccountCollection")).Accounts);
            Select(grid, number);
            Controls["gEscrowAccount"] = grid;
        }

        private void Confirm()
        {
            Host.Run("ConfirmPayment");
            // ConfirmPayment may stop on a message box instead of closing; answering Yes lets it
            // go on. If the window closed or no box is pending, nothing more is done.
            if (!Host.IsClosed && Applet.PendingMessageBox != null)
                Host.Answer(CmdShowMessageBox.MessageBoxButton.Yes);
        }

        /// <summary>
        /// Always application 2, whose credit is 20 before any payment in these tests.
        /// </summary>
        private static decimal Credit() { return new Application { ApplicationKey = 2 }.TotalOverpayments; }

        [Fact]
        public void PayingSelectedFeesWithCashUsesTheCreditAndKeepsTheSurplus()
        {
            Open(2);
            Assert.Equal(new object[] { 2, 3 }, Keys(Grid("gFeePayGrid")));
            Select(Grid("gFeePayGrid"), 2, 3);
            Host.Run("OnFeeSelect");
            // 170 is already net of the 20 credit. A 200 cash payment gives a balance of -30,
            // which stays as credit once both fees are paid.
            Assert.Equal("170.0", Controls["ebAmountOwed"]);

            AddPayment(ApplicationPaymentMethod.Cash, 200m);
            Assert.Equal(new object[] { 2 }, Keys(Grid("gFeePayments")));
            Assert.Equal("-30.0", Controls["ebBalance"]);
            Confirm();

            Assert.True(Host.IsClosed);
            Assert.Equal(0m, Owed(2));
            Assert.Equal(0m, Owed(3));
            Assert.Equal(30m, Credit());
            DataRow payment = DataStore.Find("FeePayment", 6);
            // The new payment row, key 6, is stored as awaiting and taken by user key 2, and the
            // licence's last activity time moves forward.
            Assert.Equal(FeePayment.Awaiting, payment["Status"]);
            Assert.Equal(2, payment["TakenByKey"]);
            Assert.True((DateTime)DataStore.Find("TradeLicense", 2)["LastActivityDateTime"] > new DateTime(2026, 11, 2, 9, 0, 0));
        }

        [Theory]
        [InlineData(100, 30, 0)]   // part payment, after the credit of 20
        [InlineData(130, 0, 0)]    // exactly what is owed
        [InlineData(200, 0, 70)]   // the overpayment stays as credit
        public void APaymentPaysWhatTheCreditLeavesOwed(decimal amount, decimal owed, decimal credit)
        {
            // Fee 2 owes 150, and the 20 credit covers part of it: 130 settles it, 100 leaves 30
            // owed and 200 leaves 70 as credit.
            Open(2);
            Select(Grid("gFeePayGrid"), 2);
            Host.Run("OnFeeSelect");
            AddPayment(ApplicationPaymentMethod.Check, amount, p => p.CheckNumber = "501");
            Confirm();

            Assert.True(Host.IsClosed);
            Assert.Equal(owed, Owed(2));
            Assert.Equal(credit, Credit());
            Assert.Equal("501", DataStore.Find("FeePayment", 6)["CheckNumber"]);
        }

        [Fact]
        public void PaymentsCanBeEditedAndDeletedBeforePaying()
        {
            Open(3);
            AddPayment(ApplicationPaymentMethod.Cash, 50m);
            AddPayment(ApplicationPaymentMethod.Cash, 20m);
            // The two cash rows get keys 2 and 3. Row 2 is reopened, raised from 50 to 60 and
            // saved, then row 3 is marked in DeletedKeys and removed, leaving one row and a total
            // of -60.0.
            Host.Run("OnFeePaymentChangeRow", 2);
            Assert.Equal(50m, Payment.PaymentAmount);
            Payment.PaymentAmount = 60m;
            Host.Run("OnFeePaymentDetailSave");
            Grid("gFeePayments").DeletedKeys.Add(3);
            Host.Run("OnFeePaymentDeleteRow");

            Assert.Equal(new object[] { 2 }, Keys(Grid("gFeePayments")));
            Assert.Equal("-60.0", Controls["ebTotalPayments"]);
        }

        [Fact]
        public void AnExpiredCardOrAnEscrowAmountAboveTheBalanceIsRefused()
        {
            Open(2);
            // Both saves are refused: a card whose expiry has passed, and an escrow amount just
            // over the account's balance. Each adds a message, and no row reaches the grid.
            AddPayment(ApplicationPaymentMethod.CreditCard, 50m, p => p.CardExpirationDate = new DateTime(2020, 1, 31));
            AddPayment(ApplicationPaymentMethod.Escrow, 1000.01m);

            Assert.Contains("The card has expired.", Applet.Messages);
            Assert.Contains("Payment is over the escrow current balance.", Applet.Messages);
            Assert.Empty(Keys(Grid("gFeePayments")));
        }

        [Theory]
        [InlineData(CmdShowMessageBox.MessageBoxButton.Yes, "AdditionalContacts", 0)]  // the escrow payment goes
        [InlineData(CmdShowMessageBox.MessageBoxButton.No, "Licensee", 1)]             // the licensee stays the payee
        public void ChangingThePayeeDeletesTheEscrowPaymentsOnlyWhenTheClerkSaysYes(CmdShowMessageBox.MessageBoxButton answer, string payee, int payments)
        {
            Open(2);
            AddPayment(ApplicationPaymentMethod.Escrow, 50m);
            // Switching the payee with an escrow payment present asks first. Yes drops the escrow
            // row and keeps the new payee; No keeps the payment and puts the licensee back, whose
            // contact then shows in the uccPayeeSwap child.
            Controls["ddbContactType"] = "AdditionalContacts";
            Host.Run("OnPayeeOptionSelect");
            Host.Answer(answer);

            Assert.Equal(payments, Keys(Grid("gFeePayments")).Length);
            Assert.Equal(payee, Controls["ddbContactType"]);
            if (payments == 1)
                Assert.Equal("Alice M Baker", ((ContactReadOnlyApplet)Applet.ContainerChildren.Single(c => c.Container == "uccPayeeSwap").Applet).ContactName);
        }

        [Fact]
        public void PayingWithNoFeeSelectedSaysSo()
        {
            Open(2);
            AddPayment(ApplicationPaymentMethod.Cash, 50m);
            // Confirming without selecting a fee is refused, and the FeePayment table keeps its
            // seeded rows.
            Host.Run("ConfirmPayment");

            Assert.Contains("There are no selected fees.", Applet.Messages);
            Assert.False(Host.IsClosed);
            Assert.Equal(4, DataStore.Table("FeePayment").Rows.Count);
        }

        [Fact]
        public void AnEscrowPaymentAboveTheAvailableBalanceWaitsForASupervisor()
        {
            Settings.Values["PayWithEscrowRequiresApproval"] = "true";
            // With approval on and a minimum balance of 990, a 130 escrow payment from a 1000
            // balance would go below the minimum, so confirming stops on the supervisor page.
            DataStore.Table("EscrowAccount").Rows[0]["MinimumAccountBalance"] = 990m;
            Open(2);
            Select(Grid("gFeePayGrid"), 2);
            Host.Run("OnFeeSelect");
            AddPayment(ApplicationPaymentMethod.Escrow, 130m);
            Confirm();
            Assert.EndsWith("TradeFeeSupervisor.aspx", Applet.CurrentView);

            // Marking ebUserName required makes the first approval fail on the blank name. The
            // name is then set on both the bound supervisor and the control, and approval pays the
            // fee and takes 130 from the escrow account.
            Applet.RequiredControls.Add("ebUserName");
            Host.Run("OnApproval");
            Assert.Equal("A value is required", Applet.ValidationMessages["ebUserName"]);
            ((Welririx.CDR.TradeLicense.SupervisorApproval)Applet.ResolveBind("SupervisorApproval")).Supervisor.UserName = "super";
            Controls["ebUserName"] = "super";
            Controls["ebPassword"] = "secret";
            Host.Run("OnApproval");

            Assert.True(Host.IsClosed);
            Assert.Equal(0m, Owed(2));
            Assert.Equal(870m, DataStore.Table("EscrowAccount").Rows[0]["AccountBalance"]);
        }

        [Fact]
        public void AFailedPaymentRollsEverythingBack()
        {
            Open(2);
            Select(Grid("gFeePayGrid"), 2);
            Host.Run("OnFeeSelect");
            AddPayment(ApplicationPaymentMethod.Cash, 100m);
            AddPayment(ApplicationPaymentMethod.Escrow, 30m);
            // Renaming the escrow account after the payment was added makes confirming fail. The
            // cash payment added before it is rolled back too, leaving fee 2 at 150 owed and the
            // credit at 20.
            DataStore.Table("EscrowAccount").Rows[0]["AccountNumber"] = "ESC-101";

            Assert.Equal("The escrow account of the payment was not found.", Host.Run("ConfirmPayment").Message);
            Assert.False(Host.IsClosed);
            Assert.Equal(4, DataStore.Table("FeePayment").Rows.Count);
            Assert.Equal(150m, Owed(2));
            Assert.Equal(20m, Credit());
        }

        [Theory]
        [InlineData(0, 0, 425)]       // the deposit pays the at-cost fee
        [InlineData(-450, 25, 0)]     // as far as the deposit goes
        [InlineData(-500, 75, 0)]     // no deposit left: refused
        public void AtCostFeesArePaidOutOfDeposits(decimal cleared, decimal owed, decimal deposits)
        {
            // A negative DepositCleared record shrinks application 2's deposits against the 75
            // at-cost fee 6. With none cleared, the fee is paid and 425 remains. Clearing 450
            // leaves 50, which pays 50 and leaves 25 owed. Clearing 500 leaves nothing, and the
            // payment is refused.
            if (cleared != 0m)
                new FeeTransaction().Record(FeeTransaction.DepositCleared, 2, 7, 1, cleared);
            Open(2);
            Assert.Equal(new object[] { 6 }, Keys(Grid("gAtCostFees")));
            Select(Grid("gAtCostFees"), 6);
            Host.Run("OnAtCostFeeSelect");
            Confirm();

            Assert.Equal(owed, Owed(6));
            Assert.Equal(deposits, new Application { ApplicationKey = 2 }.TotalDeposits);
            // The window closes only when some of the fee was paid.
            Assert.Equal(owed < 75m, Host.IsClosed);
            if (owed == 75m)
                Assert.Contains("No deposit balance available. Cannot pay atcost fees", Applet.Messages);
        }

        [Fact]
        public void ADiscountFeeInThePayGridPaysPartOfTheFeesSelected()
        {
            Open(3);
            // Fee 11 is the discount, so choosing 8 and 11 shows 130 owed with the discount
            // already netted. Paying 130 leaves both at zero.
            Assert.Equal(new object[] { 8, 9, 11 }, Keys(Grid("gFeePayGrid")));
            Select(Grid("gFeePayGrid"), 8, 11);
            Host.Run("OnFeeSelect");
            Assert.Equal("130.0", Controls["ebAmountOwed"]);
            AddPayment(ApplicationPaymentMethod.Cash, 130m);
            Confirm();

            Assert.True(Host.IsClosed);
            Assert.Equal(0m, Owed(8));
            Assert.Equal(0m, Owed(11));  // the discount is used up
        }

        [Fact]
        public void SelectedDiscountFeesPayTheOthersFirst()
        {
            // Adds an unpaid discount fee of -50 to application 2 and passes it with fee 2
            // straight to ApplyRegularPayments, with no payments.
            DataRow discount = DataStore.NewRow("ApplicationFee");
            discount["ApplicationKey"] = 2;
            discount["FeeTypeKey"] = 2;
            discount["TotalAmount"] = -50m;
            discount["FeeStatus"] = "U";
            var licence = new Welririx.CDR.TradeLicense.TradeLicense { TradeLicenseKey = 2 };
            licence.LoadByKey();
            var fees = new ComponentList();
            fees.Add(new Fee { ApplicationFeeKey = 2 }, "2");
            fees.Add(new Fee { ApplicationFeeKey = (int)discount["ApplicationFeeKey"] }, "d");

            licence.ApplyRegularPayments(licence.Licensee, new Welririx.CDR.TradeLicense.LicenseContact(), new ComponentList(), fees, null);

            // The discount and the 20 credit take 70 off fee 2's 150, leaving 80, and both the
            // discount and the credit are used up.
            Assert.Equal(80m, Owed(2));
            Assert.Equal(0m, Fee.Balance(discount));
            Assert.Equal(0m, Credit());
        }
    }
}
