/*
 * Exercises the applets that create a fee on licence TL-1001's application and adjust an existing
 * fee. Each case sets posted control values and the bound Fee object, then runs handlers through
 * Host. Creation checks the fee type lookup, the type's minimum and maximum on the total, whether
 * group and type fit, the comment limit and the waive rights; results are read from the new
 * ApplicationFee row, expected under key 12, and the amount it owes. Adjustment checks which fees
 * may be picked, that editing stays locked until the adjust box is ticked, and the FeeAdjusted
 * transaction that records each change in total.
 */
using System.Data;
using System.Linq;
using Welririx.CDR;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;
using Xunit;

namespace TradeLicense.Tests
{
    public class CreateAdjustTests : TestSite
    {
        /// <summary>
        /// The waive cases remove one right under this path from the user; for the null row they
        /// remove this bare prefix, since concatenating null adds nothing.
        /// </summary>
        private const string Rights = "CDR/Trade License/License Types/Retail/License/View License/View Fees/";

        private Fee Fee { get { return (Fee)Applet.ResolveBind("Fee"); } }

        /// <summary>
        /// Gives null when the fee does not exist, which is how the refused cases show that no row
        /// 12 was saved.
        /// </summary>
        private static DataRow Row(int feeKey) { return DataStore.Find("ApplicationFee", feeKey); }

        private static DataRow[] Adjustments(int feeKey)
        {
            return DataStore.Table("FeeTransaction").Rows.Cast<DataRow>()
                .Where(r => (int)r["ApplicationFeeKey"] == feeKey && (string)r["TransactionType"] == FeeTransaction.FeeAdjusted).ToArray();
        }

        /// <summary>Opens Create a fee on TL-1001 and types a fee type's description and code, as the bound boxes would.</summary>
        private void CreateWithType(string description, string code)
        {
            Start("TradeFeeCreateApplet", 2);
            Controls["hcComments"] = "";
            Controls["ddbWaive"] = "None";
            // The code goes into both the box and the bound Fee, as typing would, before
            // OnFeeTextChange looks the type up.
            Controls["ebFeeCode"] = Fee.FeeCode = code;
            Fee.FeeDescription = description;
            Host.Run("OnFeeTextChange");
        }

        /// <summary>
        /// Inspection is 40 a unit with a 50 minimum, so one unit totals 50 and brings a note.
        /// Three units give 120 (3 × 40), saved with type 3, status U and the comments, and all of
        /// it owed.
        /// </summary>
        [Fact]
        public void CreatingAFeeAddsItToTheLicencesApplication()
        {
            CreateWithType("Inspection", "INSP");
            Assert.Equal(new[] { 40m, 1m, 50m }, new[] { Fee.Value, Fee.Quantity, Fee.TotalAmount });
            Assert.Contains("The fee type's minimum amount was applied.", Applet.Messages);

            Fee.Quantity = 3;
            Host.Run("OnQtyChange");
            Assert.Equal(120m, Fee.TotalAmount);
            Controls["ebFeeGroup"] = "INS";
            Controls["hcComments"] = Fee.Comments = "Second room";
            Assert.True(Host.Run("OnSaveAndClose").IsSuccess);

            Assert.True(Host.IsClosed);
            Assert.Equal(new object[] { 2, 3, 120m, "U", "Second room" },
                new[] { "ApplicationKey", "FeeTypeKey", "TotalAmount", "FeeStatus", "Comments" }.Select(c => Row(12)[c]).ToArray());
            Assert.Equal(120m, Owed(12));
        }

        /// <summary>
        /// The type popup lists only the types of the group in ebFeeGroup (3 and 5 for INS), and
        /// picking 5 fills in the value 75, the description and the code. The group popup is the
        /// generic search, whose gSearch grid is keyed by group code.
        /// </summary>
        [Fact]
        public void ThePopupsFillTheFeeTypeAndTheFeeGroup()
        {
            Start("TradeFeeCreateApplet", 2);
            Applet.SaveStateValue("FeeGroupID", "ebFeeGroup");
            Controls["ebFeeGroup"] = "INS";
            Host.Run("OnFeeDescPopup");
            GridState types = (GridState)Applet.GetControlValue("gFeeTypes");
            Assert.Equal(new object[] { 3, 5 }, Keys(types));
            Select(types, 5);
            Host.Run("OnFeeTypeSelect");

            Assert.Equal(new object[] { 5, 75m, "Lab Test", "LAB" }, new object[] { Fee.FeeType, Fee.Value, Controls["ebFeeDescription"], Controls["ebFeeCode"] });

            // SourceID names the box that receives the chosen group.
            Applet.VContext.SourceID = "ebFeeGroup";
            Host.Run("OnFeeGroupPopup");
            GridState groups = (GridState)Applet.GetControlValue("gSearch");
            Assert.Equal(new object[] { "APP", "INS", "DEP" }, Keys(groups));
            Select(groups, "DEP");
            Host.Run("OnSearchSelect");

            Assert.Equal("DEP", Controls["ebFeeGroup"]);
        }

        /// <summary>
        /// Each row breaks one rule: DEP and INSP are not paired, XYZ is not a group, and APPFEE is
        /// not the code of the Inspection type looked up earlier. The message goes to the named
        /// control, the applet stays open and nothing is saved.
        /// </summary>
        [Theory]
        [InlineData("DEP", "INSP", "ebFeeGroup", "Fee Group and Fee Type are not defined for each other")]
        [InlineData("XYZ", "INSP", "ebFeeGroup", "Invalid value for Fee Group")]
        [InlineData("INS", "APPFEE", "ebFeeDescription", "Invalid fee type.")]  // the code typed is not the type's
        public void AGroupOrTypeThatDoesNotFitIsRefused(string group, string code, string control, string message)
        {
            CreateWithType("Inspection", "INSP");
            Controls["ebFeeGroup"] = group;
            Controls["ebFeeCode"] = code;
            Host.Run("OnTradeFeeCreate");

            Assert.Equal(message, Applet.ValidationMessages[control]);
            Assert.False(Host.IsClosed);
            Assert.Null(Row(12));
        }

        /// <summary>
        /// An unknown description and code leave the fee type at 1 with a message; after that, 301
        /// characters of comments exceed the 300 limit and stop the save.
        /// </summary>
        [Fact]
        public void AnUnknownTypeOrLongCommentsAreRefused()
        {
            CreateWithType("Nothing", "ZZZ");
            Assert.Equal("Invalid fee type.", Applet.ValidationMessages["ebFeeDescription"]);
            Assert.Equal(1, Fee.FeeType);

            CreateWithType("Application", "APPFEE");
            Controls["hcComments"] = new string('x', 301);
            Host.Run("OnSaveAndClose");
            Assert.Contains("Comments exceed max length of 300", Applet.Messages);
            Assert.Null(Row(12));
        }

        /// <summary>
        /// The total is quantity × 40, kept between the minimum 50 and the maximum 200: 3 gives
        /// 120, 10 gives 400 cut to 200, and 0.5 gives 20 raised to 50.
        /// </summary>
        [Theory]
        [InlineData(3, 120)]
        [InlineData(10, 200)]  // 400 is above the maximum
        [InlineData(0.5, 50)]  // 20 is below the minimum
        public void ANewFeesTotalStaysWithinItsTypesMinimumAndMaximum(decimal quantity, decimal total)
        {
            CreateWithType("Inspection", "INSP");
            Fee.Quantity = quantity;
            Host.Run("OnQtyChange");
            Host.Run("OnSaveAndClose");

            Assert.Equal(total, Row(12)["TotalAmount"]);
        }

        /// <summary>
        /// Without Waive Fee, the checkbox leaves the status Invoiced and the Waive choice saves
        /// nothing waived. Without Hide Fees, the checkbox still waives but WaiveHide saves neither
        /// flag. The null row is saved waived, hidden and with status W, owing 0 instead of 150.
        /// </summary>
        [Theory]
        [InlineData(null, "WaiveHide", true, true)]
        [InlineData("Hide Fees", "WaiveHide", true, false)]
        [InlineData("Waive Fee", "Waive", false, false)]
        public void WaivingANewFeeFollowsTheUsersRights(string rightTaken, string choice, bool checkboxWaives, bool waivedAndHidden)
        {
            Host.User.Rights.Remove(Rights + rightTaken);
            CreateWithType("Application", "APPFEE");
            Controls["cbWaived"] = true;
            Host.Run("OnWaivedCheckboxChange");
            Assert.Equal(checkboxWaives ? FeeStatus.IssueWaived : FeeStatus.Invoiced, Fee.FeeStatus);

            Controls["ddbWaive"] = choice;
            Host.Run("OnSaveAndClose");

            Assert.Equal(new object[] { waivedAndHidden, waivedAndHidden, waivedAndHidden ? "W" : "U" },
                new[] { Row(12)["IsWaived"], Row(12)["IsHidden"], Row(12)["FeeStatus"] });
            Assert.Equal(waivedAndHidden ? 0m : 150m, Owed(12));
        }

        /// <summary>
        /// Only fees 2 and 3 are offered. Three units of 35 make 105, so the recorded adjustment is
        /// 35, the difference from the stored 70.
        /// </summary>
        [Fact]
        public void AdjustingAFeeSavesTheChangeAndRecordsIt()
        {
            Start("TradeAdjustFeeApplet", 2, "gAdjustFeeGrid");
            Grid("gAdjustFeeGrid").AddData(Applet.ResolveBind("UnpaidFees.Table"));
            Assert.Equal(new object[] { 2, 3 }, Keys(Grid("gAdjustFeeGrid")));  // the clerk may not adjust the unpaid LAB fee 6

            Select(Grid("gAdjustFeeGrid"), 3);
            Host.Run("OnAdjustFeeGridNext");
            Assert.EndsWith("/TradeAdjustFeeDetail.aspx", Applet.CurrentView);
            Assert.Contains("ebQtyDecVal", Applet.DisabledControls);
            Controls["cbAjustFee"] = true;
            Host.Run("EnableEditableFields");
            Assert.DoesNotContain("ebQtyDecVal", Applet.DisabledControls);

            Fee.Quantity = 3;
            Host.Run("OnQtyChange");
            Assert.Equal(105m, Fee.TotalAmount);
            Controls["ebAdjustmentReason"] = "Third inspection";
            Controls["ddbWaive"] = "None";
            Assert.True(Host.Run("OnSave").IsSuccess);

            Assert.True(Host.IsClosed);
            Assert.Equal(new object[] { 3m, 105m }, new[] { Row(3)["Quantity"], Row(3)["TotalAmount"] });
            DataRow adjustment = Adjustments(3).Single();
            Assert.Equal(new object[] { 35m, "Third inspection", 2 }, new[] { adjustment["Amount"], adjustment["Reason"], adjustment["ApplicationKey"] });
        }

        [Fact]
        public void NextWithNoFeeSelectedSaysSo()
        {
            Start("TradeAdjustFeeApplet", 2, "gAdjustFeeGrid");
            Host.Run("OnAdjustFeeGridNext");

            Assert.Contains("There is no fee selected", Applet.Messages);
            Assert.EndsWith("/TradeAdjustFeeGrid.aspx", Applet.CurrentView);
        }

        /// <summary>
        /// InitView opens the fee directly on the detail page. Fee 3 is 2 units of 35, or 70. Left
        /// unchanged, it records nothing. Waived, it keeps 70 and records 0. At 1 unit, it is
        /// raised from 35 to the 50 minimum and records -20 (50 - 70). Fee 5, which was waived,
        /// owes 50 again and records 0.
        /// </summary>
        [Theory]
        [InlineData(3, 2, "None", 70, false, null)]   // nothing changed: nothing recorded
        [InlineData(3, 2, "Waive", 70, true, 0)]
        [InlineData(5, 1, "None", 50, false, 0)]      // the waived fee owes again; 40 stays at the minimum
        [InlineData(3, 1, "None", 50, false, -20)]    // 35 is below the minimum
        public void ModifyFeeSavesWhatChangedAndRecordsIt(int feeKey, decimal quantity, string waive, decimal total, bool waived, object amount)
        {
            Start("TradeAdjustFeeApplet", 2);
            Host.Run("InitView", feeKey, 2);
            Controls["cbAjustFee"] = true;
            Host.Run("EnableEditableFields");
            Fee.Quantity = quantity;
            Controls["ddbWaive"] = waive;
            Controls["ebAdjustmentReason"] = "Review";
            Host.Run("OnSave");

            Assert.Equal(new object[] { total, waived, waived ? "W" : "U" }, new[] { Row(feeKey)["TotalAmount"], Row(feeKey)["IsWaived"], Row(feeKey)["FeeStatus"] });
            Assert.Equal(waived ? 0m : total - Fee.AmountPaid(feeKey), Owed(feeKey));
            // InlineData boxes the amount as an int, so it is unboxed to int before the conversion
            // to decimal; a null amount expects no adjustment row.
            Assert.Equal(amount == null ? new object[0] : new object[] { (decimal)(int)amount }, Adjustments(feeKey).Select(r => r["Amount"]).ToArray());
        }

        /// <summary>
        /// Fee 2 has no account, bill or bill run, so each button answers with its own message.
        /// </summary>
        [Theory]
        [InlineData("OnManageAccount", "No Account Available")]
        [InlineData("OnOpenBillInfoViewer", "The fee is not billed.")]
        [InlineData("OnOpenBillRunInfoViewer", "No Bill Run # is available for this fee.")]
        public void TheAccountAndBillButtonsSaySoWhenTheFeeHasNone(string method, string message)
        {
            Start("TradeAdjustFeeApplet", 2);
            Host.Run("InitView", 2, 2);
            Host.Run(method);

            Assert.Contains(message, Applet.Messages);
        }
    }
}
