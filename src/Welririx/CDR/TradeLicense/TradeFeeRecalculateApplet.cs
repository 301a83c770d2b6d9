/*
 * Drives a child window for recalculating a trade license's unpaid fees. SetDefaultValues
 * registers one TradeLicense component in CompList under m_Trade. InitView loads that license by
 * key and opens the recalculation grid page, and InitialLoad fills the grid with the application's
 * unpaid fees. OnFeeRecalculate reads the fee keys of the selected rows, has the license
 * recalculate those fees, and then closes the view and clears CompList. Every other method fetches
 * the component by that same key, so each one expects SetDefaultValues to have registered it.
 */
namespace Welririx.CDR.TradeLicense
{
	using System;
	using System.Collections;
	using System.Data;
	
	using Welririx.Core;
	using Welririx.CDR;
	using Welririx.Utility;
	using Welririx.UI;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web.View;

	/// <summary>
	/// Summary description for TradeFeeRecalculateApplet.
	/// </summary>
	public class TradeFeeRecalculateApplet: ChildVisualApplet
	{	
		//component references
        private const string m_Trade = "TradeLicense";

		public TradeFeeRecalculateApplet()
		{
		}
        
        protected override Result SetDefaultValues()
        {
            Result res = Result.Success;
            
            try
            {
                // Base defaults run first. The list is then cleared, so the license component is
                // the only entry registered under m_Trade.
                res = base.SetDefaultValues();
                
                if (CompList != null)
                    CompList.Clear();

                CompList.Add(NewComponent("Welririx.CDR.TradeLicense.TradeLicense", Context.CurrentUser), m_Trade);
            }
            catch(Exception e)
            {
                OpenErrorBox(e);
            }

            return res;
        }

        protected override Result InitialLoad()
        {
            Result res = Result.Success;
            
            res += base.InitialLoad();
            if (!res.IsSuccess) return res;

            // This replaces res, so once the base load succeeds the method reports whatever
            // loading the fees returns.
            res = LoadAllUnpaidFees();

			return res;
		}
        
        public override Result InitView(object objKey)
		{
			Result res = Result.Success;
            
            try
            {
                // objKey must be a boxed int. An exception from this cast or from the load is
                // shown through OpenErrorBox and is not rethrown.
                int TradeKey = (int)objKey;

                ITradeLicense component = (ITradeLicense)CompList.GetByID(m_Trade);

                component.TradeLicenseKey = TradeKey;

                res = component.LoadByKey();

                if (res.IsSuccess)
                    res = OpenWindow(PagePath + "/TradeFeeRecalculateGrid.aspx", 800, 636);
            }
            catch (Exception e)
            {
                OpenErrorBox(e);
            }

			return res;
		}

        public Result OnFeeRecalcClose()
        {
            Result res = Result.Success;
            
            CompList.Clear();
            res = CloseView(true);
            
            return res;
        }

        public Result OnFeeRecalculate()
        {
            Result res = Result.Success;

            ITradeLicense tradeLicense = (ITradeLicense)CompList.GetByID(m_Trade);

            if (tradeLicense != null)
            {
                ArrayList SelectedFeesList = new ArrayList();
                               
                // get list of selected fees as integer keys
                res = GetSelectedFees(SelectedFeesList);
                
                // Stops on failure and also on the NoDataFound code that GetSelectedFees returns
                // for an empty selection, which leaves the window open.
                if (res.IsSuccess && res.Code != Result.NoDataFound.Code)
                {
                    if (res.IsSuccess)
                        res = tradeLicense.RecalculateFees(SelectedFeesList);
                
                    if (res.IsSuccess)
                        res = OnFeeRecalcClose();           
                }            
            }

            return res;
        }

        #region private methods
        /// <summary>
        /// Collects the ApplicationFeeKey of each selected row in gFeeRecalcGrid as an int. For
        /// example, two selected rows whose key cells hold "12" and "15" yield [12, 15]. If there
        /// is no grid state, the list is left untouched and Success is returned.
        /// </summary>
        private Result GetSelectedFees(ArrayList SelectedFeesList)
        {
            Result res = Result.Success;
            
            string id = "gFeeRecalcGrid";

            if (id != null)
            {
                GridState state = GetControlValue(id) as GridState;

                if (state != null)
                {
                    if (state.SelectedRows.Count > 0)
                    {
                        SelectedFeesList.Clear();

                        foreach (GridState.GridRow selRow in state.SelectedRows)
                        {
                            foreach (GridState.GridCell cell in selRow.Cells)
                            {
                                // Only cells bound to Fee.ApplicationFeeKey contribute.
                                // Int32.Parse throws if the value is not an integer.
                                if (cell.Column.ID != null &&
                                    cell.Column.Bind.CompareTo("Fee.ApplicationFeeKey") == 0)
                                {
                                    SelectedFeesList.Add(Int32.Parse(cell.Value.ToString()));
                                }
                            }
                        }
                    }
                    else   //no fees selected
                    {
                        // The user is told that nothing is selected, and NoDataFound stops
                        // OnFeeRecalculate.
                        OpenMessageBox("There are no selected fees");
                        res = Result.NoDataFound;
                    }
                }		
            }
        
            return res;
        }

        /// <summary>
        /// Adds only the first table to the grid. It uses the control when the control is on the
        /// page and the stored GridState otherwise. A data set with no tables adds nothing and
        /// still returns Success.
        /// </summary>
        private Result LoadFeeData(DataSet dsFeeData)
        {
            Result res = Result.Success;
            
            string id = "gFeeRecalcGrid";

            Grid grd = (Grid) FindControl(id);

            if (grd != null)
            {
                if (dsFeeData.Tables.Count > 0)
                {
                    DataTable dtUnpaidFees = dsFeeData.Tables[0];
                    grd.AddData(dtUnpaidFees);
                }
            }
            else
            {
                GridState state = (GridState)GetControlValue(id);

                if (state != null && dsFeeData.Tables.Count > 0)
                {
                    DataTable dtUnpaidFees = dsFeeData.Tables[0];
                    state.AddData(dtUnpaidFees);
                }
            }
			
            return res;
        }


        private Result LoadAllUnpaidFees()
        {
            Result res = Result.Success;
            DataSet dsUnpaidFees;

            ITradeLicense tradeLicense = (ITradeLicense)CompList.GetByID(m_Trade);

            // Fees are queried only when the component exists and its application key is above 1.
            // Otherwise Success is returned and the grid stays empty.
            if (tradeLicense != null && tradeLicense.Application.ApplicationKey > 1)
            {
                res = tradeLicense.Application.GetUnpaidFees(out dsUnpaidFees, CDRProductFamily.TradeLicense, false, false);

                if (res.IsSuccess)
                    res = LoadFeeData(dsUnpaidFees);
            }

            return res;
        }
        #endregion
	}
}
