/*
 * Runs the void and recalculate applets on licence 2 through the shared host, and calls the
 * licence's fee methods directly to check balances and limits. xUnit builds a new instance for
 * each test, and the base constructor reloads the seed data each time, so a void or recalculation
 * in one test is not seen by another.
 */
using System.Collections;
using Welririx.CDR;
using System.Data;
using Welririx.Core.Data;
using Xunit;

namespace TradeLicense.Tests
{
    public class VoidRecalculateTests : TestSite
    {
        [Fact]
        public void VoidingAnAwaitingPaymentTakesBackWhatItApplied()
        {
            Start("TradeFeeVoidApplet", 2, "gFeeVoidGrid");
            Assert.Equal(new object[] { 3 }, Keys(Grid("gFeeVoidGrid")));
            Assert.Equal(40m, Owed(3));

            Select(Grid("gFeeVoidGrid"), 3);
            Assert.True(Host.Run("OnFeeVoidPayment").IsSuccess);

            Assert.True(Host.IsClosed);
            Assert.Equal(FeePayment.Voided, DataStore.Find("FeePayment", 3)["Status"]);
            // The balance rises from 40 to 70, so the voided payment had applied 30 to fee 3.
            Assert.Equal(70m, Owed(3));
        }

        [Fact]
        public void VoidWithNothingSelectedSaysSoAndChangesNothing()
        {
            Start("TradeFeeVoidApplet", 2, "gFeeVoidGrid");
            // The result is not asserted; the test checks the message, that the applet stays open
            // and that payment 3 is still awaiting.
            Host.Run("OnFeeVoidPayment");

            Assert.Contains("There is no selected payment", Applet.Messages);
            Assert.False(Host.IsClosed);
            Assert.Equal(FeePayment.Awaiting, DataStore.Find("FeePayment", 3)["Status"]);
        }

        [Theory]
        [InlineData(2, 150)]  // unpaid
        [InlineData(3, 40)]   // part paid by a payment awaiting confirmation
        [InlineData(4, 0)]    // paid by a confirmed payment
        [InlineData(5, 0)]    // waived
        public void AFeeOwesItsTotalLessWhatPaymentsInForceApplied(int feeKey, decimal owed)
        {
            Assert.Equal(owed, Owed(feeKey));
        }

        [Fact]
        public void RecalculatingASelectedFeeUsesTheFeeTypesCurrentValue()
        {
            Start("TradeFeeRecalculateApplet", 2, "gFeeRecalcGrid");
            // Both fees are listed but only fee 3 is selected, so fee 2 must keep its total of
            // 150.
            Assert.Equal(new object[] { 2, 3 }, Keys(Grid("gFeeRecalcGrid")));

            Select(Grid("gFeeRecalcGrid"), 3);
            Assert.True(Host.Run("OnFeeRecalculate").IsSuccess);

            Assert.True(Host.IsClosed);
            DataRow fee = DataStore.Find("ApplicationFee", 3);
            // Fee 3's total was 70 before; it is now recomputed from the fee type's value of 40.
            Assert.Equal(40m, fee["Value"]);
            Assert.Equal(80m, fee["TotalAmount"]);
            Assert.Equal(150m, DataStore.Find("ApplicationFee", 2)["TotalAmount"]);
        }

        [Fact]
        public void RecalculateWithNothingSelectedSaysSo()
        {
            Start("TradeFeeRecalculateApplet", 2, "gFeeRecalcGrid");
            Host.Run("OnFeeRecalculate");

            Assert.Contains("There are no selected fees", Applet.Messages);
            Assert.Equal(70m, DataStore.Find("ApplicationFee", 3)["TotalAmount"]);
        }

        [Theory]
        [InlineData(1, 50)]   // 40 is below the minimum
        [InlineData(6, 200)]  // 240 is above the maximum
        public void RecalculationKeepsWithinTheFeeTypesMinimumAndMaximum(decimal quantity, decimal total)
        {
            // The licence is loaded without an applet so RecalculateFees can work on a quantity
            // set directly on the stored row.
            var license = new Welririx.CDR.TradeLicense.TradeLicense { TradeLicenseKey = 2 };
            license.LoadByKey();
            DataStore.Find("ApplicationFee", 3)["Quantity"] = quantity;

            license.RecalculateFees(new ArrayList { 3 });

            // With a value of 40, quantity 1 gives 40, raised to the minimum of 50; quantity 6
            // gives 240, cut to the maximum of 200.
            Assert.Equal(total, DataStore.Find("ApplicationFee", 3)["TotalAmount"]);
        }
    }
}
