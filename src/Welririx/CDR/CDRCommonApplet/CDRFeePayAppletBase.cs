using System;
using System.Linq;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.CDR.TradeLicense;

namespace Welririx.CDR.CDRCommonApplet
{
    /// <summary>
    /// Base of the CDR applets that take or give back money for an application's fees:
    /// the payee's responsible account holder and the refund details of the receipt.
    /// </summary>
    public abstract class CDRFeePayAppletBase : ChildVisualApplet
    {
        public struct ResultCodesApplet
        {
            public static long NoPaymentEntered = 2290990;
        }

        /// <summary>
        /// Selects the row of the application's responsible account holder in the applicants grid
        /// </summary>
        protected Result SelectAndGetResponsibleAccountHolder(ICommonApplication application, Grid grid, out ICommonApplicant holder)
        {
            holder = null;
            Result result = application.GetRespAccountHolder(ref holder);
            if (result.IsSuccess && holder != null && grid != null)
            {
                grid.State.SelectRowByKey(holder.PrimaryKey, true);
            }
            return result;
        }

        /// <summary>
        /// Shows the responsible account holder column for the application types that have one
        /// </summary>
        protected Result ShowHideRespAccountHolderGridColumn(Grid grid, CommonApplicationType type, object subType, string columnId)
        {
            if (grid != null)
            {
                GridColumn column = grid.Columns.FirstOrDefault(c => c.ID == columnId);
                if (column != null)
                {
                    column.HideAlways = type != CommonApplicationType.TradeLicense;
                }
            }
            return Result.Success;
        }

        /// <summary>
        /// Shows the refund transactions whose keys are given, comma separated, on the receipt
        /// </summary>
        protected Result ShowRefundDetails(string refundKeys)
        {
            SetControlValue("lbTransNo", refundKeys);
            return Result.Success;
        }
    }
}
