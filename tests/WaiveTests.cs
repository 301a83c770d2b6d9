/*
 * Runs the waive applet on licences 2 and 4 through the shared host, and calls the licence's
 * WaiveFees directly. The tests check that waived fees owe nothing and carry the comment, and that
 * they are hidden only where the Hide Fees right allows it. Rows are selected on the grid state
 * handed to the host, and OnFeeSelect writes the selected total back into the same control table
 * that later holds the hide box and comment.
 */
using System.Collections;
using System.Data;
using System.Linq;
using Welririx.CDR;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Xunit;

namespace TradeLicense.Tests
{
    public class WaiveTests : TestSite
    {
        [Fact]
        public void WaivingSelectedFeesLeavesThemOwingNothingHiddenWithTheComment()
        {
            Start("TradeFeeWaiveApplet", 2, "gFeeWaiveGrid");
            Assert.Equal(new object[] { 2, 3 }, Keys(Grid("gFeeWaiveGrid")));

            Select(Grid("gFeeWaiveGrid"), 2, 3);
            Host.Run("OnFeeSelect");
            // 220 is the two fees' totals, 150 plus 70, not their balances of 150 plus 40.
            Assert.Equal(220m, Controls["ebTotalSelectedFees"]);

            // The hide box and comment are set as control values before OnFeeWaive reads them.
            Controls["cbHideInApplication"] = true;
            Controls["ebWaiveComment"] = "Hardship";
            Assert.True(Host.Run("OnFeeWaive").IsSuccess);

            Assert.True(Host.IsClosed);
            foreach (int key in new[] { 2, 3 })
            {
                DataRow fee = DataStore.Find("ApplicationFee", key);
                Assert.Equal(0m, Owed(key));
                Assert.Equal("W", fee["FeeStatus"]);
                Assert.Equal(true, fee["IsHidden"]);
                Assert.Equal("Hardship", fee["Comments"]);
            }
        }

        [Fact]
        public void WaiveWithNothingSelectedSaysSoAndChangesNothing()
        {
            Start("TradeFeeWaiveApplet", 2, "gFeeWaiveGrid");
            Host.Run("OnFeeWaive");

            Assert.Contains("There are no selected fees.", Applet.Messages);
            Assert.False(Host.IsClosed);
            // Nothing was selected, so fee 2 must still owe its full 150.
            Assert.Equal(150m, Owed(2));
        }

        [Theory]
        [InlineData(2, 2, true)]    // Retail, ACTIVE: the clerk has the Hide Fees right
        [InlineData(4, 10, false)]  // Food Service: no Hide Fees right, a ticked box is ignored
        public void OnlyAUserWithTheHideFeesRightHidesWaivedFees(int licenseKey, int feeKey, bool hidden)
        {
            Start("TradeFeeWaiveApplet", licenseKey, "gFeeWaiveGrid");
            Select(Grid("gFeeWaiveGrid"), feeKey);
            Controls["cbHideInApplication"] = true;
            Host.Run("OnFeeWaive");

            Assert.Equal(0m, Owed(feeKey));
            Assert.Equal(hidden, DataStore.Find("ApplicationFee", feeKey)["IsHidden"]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AWaivedFeeOwesNothingAndLeavesTheUnpaidAndWaivableLists(bool hide)
        {
            var license = new Welririx.CDR.TradeLicense.TradeLicense { TradeLicenseKey = 2 };
            license.LoadByKey();

            // Fee 8 belongs to another licence; passing it with fee 3 checks that WaiveFees leaves
            // it alone.
            license.WaiveFees(new ArrayList { 3, 8 }, "", hide);

            DataSet unpaid;
            DataSetPager waivable;
            license.Application.GetUnpaidFees(out unpaid, CDRProductFamily.TradeLicense);
            license.Application.GetWaivableFees(out waivable, CDRProductFamily.TradeLicense);
            Assert.Equal(0m, Owed(3));
            Assert.Equal(hide, DataStore.Find("ApplicationFee", 3)["IsHidden"]);
            Assert.DoesNotContain(3, unpaid.Tables[0].Rows.Cast<DataRow>().Select(r => (int)r[0]));
            // Once fee 3 is waived, fee 2 is the only waivable fee left on licence 2.
            Assert.Equal(new[] { 2 }, waivable.Tables[0].Rows.Cast<DataRow>().Select(r => (int)r[0]));
            Assert.Equal(150m, Owed(8));  // another licence's fee is left alone
        }
    }
}
