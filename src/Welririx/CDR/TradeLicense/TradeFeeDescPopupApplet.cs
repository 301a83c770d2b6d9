/*
 * Opens a modal popup seeded with a fee type whose fields act as the filter. On first load it
 * fills its grid with the matching fee types, and it closes either returning the grid state or
 * returning nothing.
 */
using System;
using Welririx.Core;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.TradeLicense
{
    /// <summary>
    /// The fee description popup: lists the fee types of the licence's type that match the fee type
    /// given (group and description typed) and closes with the grid of the row chosen.
    /// </summary>
    public class TradeFeeDescPopupApplet : Welririx.UI.Web.ChildVisualApplet
    {
        const String m_FeeType = "FeeType";
        const String m_Grid = "gFeeTypes";

        public override Result InitView(object objFeeType)
        {
            // The component list is cleared first, so the single fee type stored under "FeeType"
            // is the one InitialLoad reads back.
            CompList.Clear();
            CompList.Add((IFeeType)objFeeType, m_FeeType);
            return OpenModalWindow(PagePath + "/TradeFeeDescPopup.aspx", 600, 400, "Fee Types");
        }

        protected override Result InitialLoad()
        {
            Result result = base.InitialLoad();
            DataSetPager feeTypes;
            // An empty match adds NoDataFound into the result, yet the grid still receives the
            // empty table.
            result += CompList.GetById<IFeeType>(m_FeeType).GetFeeTypes(out feeTypes);
            GridState gsFeeTypes = GetControlValue(m_Grid) as GridState;
            if (gsFeeTypes == null)
            {
                gsFeeTypes = new GridState();
                SetControlValue(m_Grid, gsFeeTypes);
            }
            gsFeeTypes.AddData(feeTypes.Tables[0]);
            return result;
        }

        public Result OnFeeTypeSelect()
        {
            GridState gsFeeTypes = GetControlValue(m_Grid) as GridState;
            // Closing needs a selected row; otherwise a message is shown and the popup stays open.
            if (gsFeeTypes == null || gsFeeTypes.SelectedRows.Count == 0)
            {
                return OpenMessageBox("There is no fee type selected");
            }
            return CloseView(true, gsFeeTypes);
        }

        public Result OnFeeTypeCancel()
        {
            return CloseView(false);
        }
    }
}
