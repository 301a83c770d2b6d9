/*
 * Shows a trade license's waivable application fees in a grid, lets the user select rows and waive
 * them with a comment, and can pass one fee's unpaid penalty to a billing penalty-waive applet.
 * SetDefaultValues registers a trade license component under m_Trade, InitView loads it by key and
 * opens the grid page, and InitialLoad fills the grid through LoadWaivableFees and then sets
 * penalty controls and the hide checkbox from licensing and access checks. GetSelectedFees is the
 * shared reader of the grid selection: it gathers fee keys and recomputes m_TotalSelectedFees,
 * which OnFeeSelect displays and SaveStateSettings stores. A successful waive, or a penalty popup
 * that is not cancelled, ends in OnFeeWaiveClose, which empties CompList and closes the view.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Welririx.Core.Data.Paging;
using Welririx.Core.DebugLog.Base;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.CDR;
using Welririx.Billing;



namespace Welririx.CDR.TradeLicense
{
    public class TradeFeeWaiveApplet : Welririx.UI.Web.ChildVisualApplet
    {
        /// <summary>
        /// Key under which the trade license component is stored in CompList and fetched again by
        /// InitialLoad, InitView, OnFeeWaive and LoadWaivableFees.
        /// </summary>
        private const string m_Trade = "TradeLicense";
        /// <summary>
        /// Recomputed from zero by GetSelectedFees only when at least one row is selected; with an
        /// empty selection it keeps its previous value.
        /// </summary>
        decimal m_TotalSelectedFees = 0.0M;                                         //Amount selected for Waiving Fees

        private const string ISHIDEINAPPLCHECKBOXVISIBLE_STATEVALUEID = "IsHideInApplicationVisible"; // State value ID for IsHideInApplCheckBoxVisible

        public TradeFeeWaiveApplet()
        {
        }

        public bool IsHideInApplCheckBoxVisible
        {
            get
            {
                // Yields false until a value has been stored, so the checkbox counts as hidden
                // until InitialLoad records the access result.
                return (GetStateValue(
                                ISHIDEINAPPLCHECKBOXVISIBLE_STATEVALUEID) == null ? false : GetStateValue<bool>(ISHIDEINAPPLCHECKBOXVISIBLE_STATEVALUEID));
            }

            set
            {
                SaveStateValue(
                                ISHIDEINAPPLCHECKBOXVISIBLE_STATEVALUEID, value);
            }
        }

        #region State Settings
        protected override Result RetrieveStateSettings()
        {
            return base.RetrieveStateSettings();
        }

        protected override void SaveStateSettings(bool final)
        {
            base.SaveStateSettings(final);

            // Keeps the running selected-fee total in the applet state alongside the base
            // settings.
            SaveStateValue("TotalSelectedFees", m_TotalSelectedFees);
        }

        /// <summary>
        /// Removes this applet's own state values, including the hide-checkbox flag, so a later use
        /// starts from the property's false default.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            ClearStateValue("TotalSelectedFees");
            ClearStateValue("TotalID");
            ClearStateValue(ISHIDEINAPPLCHECKBOXVISIBLE_STATEVALUEID);
        }
        #endregion

        /// <summary>
        /// Empties CompList and registers a new trade license component under m_Trade, so every
        /// later lookup by that key finds this one instance. An exception is shown in an error box
        /// and the base result is still returned.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result l_oResult = Result.Success;

            try
            {
                l_oResult = base.SetDefaultValues();

                if (CompList != null)
                {
                    CompList.Clear();
                }

                CompList.Add(NewComponent("Welririx.CDR.TradeLicense.TradeLicense", this.Context.CurrentUser), m_Trade);
            }
            catch (Exception l_oEx)
            {
                OpenErrorBox(l_oEx);
            }

            return l_oResult;
        }

        protected override Result InitialLoad()
        {
            Result l_oResult = Result.Success;

            l_oResult += base.InitialLoad();

            if (l_oResult.IsSuccess)
            {
                // The fee-load result replaces the base result and becomes the return value; the
                // control adjustments below run whether or not it succeeded.
                l_oResult = LoadWaivableFees();

                // Without the "CDR Billing" server license, penalty waiving is unavailable, so its
                // button and the unpaid-penalty column are taken away.
                if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                {
                    // The button is looked up only when the navigation bar is found; if the bar is
                    // absent the button is left as it is.
                    NavigationBar l_nbNavBar = FindControl<NavigationBar>("nbTradeFeeWaive");
                    if (l_nbNavBar != null)
                    {
                        Button l_btnWaivePenalty = FindControl<Button>("btnWaivePenalty");
                        if (l_btnWaivePenalty != null)
                        {
                            l_btnWaivePenalty.Visible = false;
                        }
                    }

                    //Hide totalunpaidpenaltyamount column
                    Grid l_gFeeGrid = FindControl<Grid>("gFeeWaiveGrid");
                    GridState l_gsGridState = null;
                    if (l_gFeeGrid == null)
                    {
                        // When the grid control object is not available, its stored GridState is
                        // used instead, so the column is removed from the grid state in either
                        // case.
                        l_gsGridState = (GridState)GetControlValueContaining("gFeeWaiveGrid");
                    }
                    else
                    {
                        l_gsGridState = l_gFeeGrid.State;
                    }

                    if (l_gsGridState != null && l_gsGridState != null)
                    {
                        GridColumn l_gcPenaltyCol = null;
                        // Only the first column with a matching internal ID is taken, and it is
                        // removed after the loop so the collection is not changed while being
                        // enumerated.
                        foreach (GridColumn l_gcCol in l_gsGridState.Columns)
                        {
                            if (l_gcCol.InternalColumnID == "TotalUnpaidPenaltyAmount")
                            {
                                l_gcPenaltyCol = l_gcCol;
                                break;
                            }
                        }

                        if (l_gcPenaltyCol != null)
                        {
                            l_gsGridState.Columns.Remove(l_gcPenaltyCol);
                        }
                    }
                }
                
                ITradeLicense l_oTrd = CompList.GetById<ITradeLicense>(m_Trade);

                if (l_oTrd != null)
                {
                    // Two access paths are checked: this one keyed by the license's type and the
                    // next by its current status code.
                    string[] l_sLicTyp = new string[] {"CDR", "Trade License", "License Types", l_oTrd.LicenseType.LicenseType,
                        "License", "View License", "View Fees", "Hide Fees" }; // Access check for license type

                    string[] l_sTrdStatCod = new string[] { "CDR", "Trade License", "Status Codes", "License",
                                            "View License", "View Fees", "Hide Fees", "Status", l_oTrd.TradeStatus.Code };  // Access check for status code

                    // Both checks must pass, e.g. a user granted the license type but not the
                    // license's current status still gets the checkbox hidden.
                    bool l_bHasHideAccess = CurrentUser.HasAccess(l_sLicTyp) && CurrentUser.HasAccess(l_sTrdStatCod);

                    CheckBox l_ckHideInAppli = FindControl<CheckBox>("cbHideInApplication");
                    if (l_ckHideInAppli != null)
                    {
                        l_ckHideInAppli.Visible = l_bHasHideAccess;
                    }

                    // OnFeeWaive reads the checkbox only while this flag is true; otherwise it
                    // passes false.
                    IsHideInApplCheckBoxVisible = l_bHasHideAccess; // Value of IsHideInApplCheckBoxVisible 
                }
            }

            return l_oResult;
        }

        /// <summary>
        /// objKey must be a boxed Int32 license key; any other type throws InvalidCastException,
        /// which is caught, shown and returned as a failure. The grid page opens at 800 by 636 only
        /// after the license loads successfully.
        /// </summary>
        public override Result InitView(object objKey)
        {
            Result l_oResult = Result.Success;

            try
            {
                Int32 l_iTrdKey = (Int32)objKey;

                ITradeLicense l_oTrd = (ITradeLicense)CompList.GetByID(m_Trade);
                l_oTrd.TradeLicenseKey = l_iTrdKey;
                l_oResult = l_oTrd.LoadByKey();

                if (l_oResult.IsSuccess)
                {
                    l_oResult = OpenWindow(base.PagePath + "/TradeFeeWaiveGrid.aspx", 800, 636);
                }
            }
            catch (Exception l_oEx)
            {
                OpenErrorBox(l_oEx);
                l_oResult = Result.Failure(l_oEx.Message);
            }

            return l_oResult;
        }

        /// <summary>
        /// Re-reads the selection, shows the total, and with the billing license enables
        /// btnWaivePenalty only when exactly one fee is selected and its unpaid penalty is above
        /// zero; two selected rows disable it even if both carry penalties.
        /// </summary>
        public Result OnFeeSelect()
        {
            Result l_oResult = Result.Success;
            ArrayList l_alApplicationFeeKeys = new ArrayList();
            // The result is ignored: with nothing selected the key list stays empty and the total
            // shown keeps its last value.
            GetSelectedFees(l_alApplicationFeeKeys);

            //Update the TotalSelectedFees edit box
            string l_strFeeTotalId = "ebTotalSelectedFees";
            SetControlValue(l_strFeeTotalId, m_TotalSelectedFees);

            if (CurrentUser.HasPurchasedServerLicense("CDR Billing"))
            {
                //If we have one row selected, and that fee has an unpaid amount, 
                //enable the waive penalty button and set the fee to the fee selected
                if (l_alApplicationFeeKeys.Count == 1)
                {
                    bool l_bHasUnpaidAmount = false;
                    // The fee is loaded by key to read its penalty amount, since the grid cells
                    // read here supply only the key and total.
                    CDR.IFee l_oFee = NewComponent<CDR.IFee>();
                    l_oFee.ApplicationFeeKey = (Int32)l_alApplicationFeeKeys[0];
                    l_oFee.LoadByKey();

                    if (l_oFee.TotalUnpaidPenaltyAmount > 0.0M)
                    {
                        l_bHasUnpaidAmount = true;
                    }

                    l_oResult += Page.AddCommand(new CmdSetInternalButtonDisabled("btnWaivePenalty", !l_bHasUnpaidAmount));
                }
                else
                {
                    //otherwise disable the button
                    l_oResult += Page.AddCommand(new CmdSetInternalButtonDisabled("btnWaivePenalty", true));
                }
            }
            return l_oResult;
        }
        /// <summary>
        /// Empties all components before closing so no loaded license is left in CompList; the
        /// CloseView(true) result is returned.
        /// </summary>
        public Result OnFeeWaiveClose()
        {
            Result l_oResult = Result.Success;
            CompList.Clear();
            l_oResult = CloseView(true);
            return l_oResult;
        }
        /// <summary>
        /// Acts only when page validation passes and the license component exists. With a selection
        /// it waives those fees with the comment and hide flag and closes on success; with none it
        /// shows the localized "NoSelectedFees" message.
        /// </summary>
        public Result OnFeeWaive()
        {
            Result l_oResult = Result.Success;
            string l_comment = null;

            if (ValidatePageControls())
            {
                ITradeLicense l_oTradeLicense = (ITradeLicense)CompList.GetByID(m_Trade);

                if (l_oTradeLicense != null)
                {
                    ArrayList l_alSelectedFees = new ArrayList();
                    if (l_alSelectedFees != null)
                    {
                        l_oResult = GetSelectedFees(l_alSelectedFees);

                        // GetSelectedFees returns NoDataFound for an empty selection, and this
                        // code check keeps that case apart from a success that has rows.
                        if (l_oResult.IsSuccess && l_oResult.Code != Result.NoDataFound.Code)
                        {
                            bool l_bIsHideInAppli = false ; // Default value for IsHideInApplCheckBox
                            if (IsHideInApplCheckBoxVisible)
                            {
                                // Read only when the checkbox was shown; otherwise the hide flag
                                // passed to WaiveFees stays false.
                                l_bIsHideInAppli = GetControlValueContaining<bool>(
                                                                        "cbHideInApplication"); // value of hide in application checkbox
                            }

                            // The comment is taken as the control's raw value cast to string.
                            l_comment = (string)GetControlValue("ebWaiveComment");
                            l_oResult = l_oTradeLicense.WaiveFees(l_alSelectedFees, l_comment, l_bIsHideInAppli);
                            if (l_oResult.IsSuccess)
                            {
                                l_oResult = OnFeeWaiveClose();
                            }
                        }
                        else if (l_oResult.Code == Result.NoDataFound.Code)
                        {
                            string l_strMessage = "";
                            l_strMessage = ServerApplication.Strings.LoadLocalString("NoSelectedFees", this);
                            OpenMessageBox(l_strMessage);
                        }
                    }
                }
            }
            return l_oResult;
        }
        /// <summary>
        /// With the billing license and exactly one selected fee whose line item key is above 1 and
        /// whose unpaid penalty is above zero, opens the billing penalty-waive applet for that
        /// fee's line item with PenaltyRunType.Create and the server's current date. In any other
        /// case it does nothing and returns success.
        /// </summary>
        public Result OnWaiveLineItemPenalty()
        {
            Result l_oResult = Result.Success;
            ArrayList l_alApplicationFeeKeys = new ArrayList();

            if (CurrentUser.HasPurchasedServerLicense("CDR Billing"))
            {
                GetSelectedFees(l_alApplicationFeeKeys);

                if (l_alApplicationFeeKeys.Count == 1)
                {
                    CDR.IFee l_oFee = NewComponent<CDR.IFee>();
                    l_oFee.ApplicationFeeKey = (Int32)l_alApplicationFeeKeys[0];
                    l_oFee.LoadByKey();

                    if (l_oFee.LineItemKey > 1 && l_oFee.TotalUnpaidPenaltyAmount > 0.0M)
                    {
                        ILineItem l_oLineItem = NewComponent<ILineItem>();
                        l_oLineItem.LineItemKey = l_oFee.LineItemKey;
                        l_oLineItem.LoadByKey();

                        l_oResult += CallChildApplet("Welririx.Billing.PenaltyRunWaivePenaltyApplet", new EventDelegate(OnWaiveLineItemPenaltyPopupClose), l_oLineItem, PenaltyRunType.Create, ServerApplication.GetDateNow());
                    }
                }
            }
            return l_oResult;
        }

        /// <summary>
        /// Receives the penalty applet's reply; with no parameters nothing happens.
        /// </summary>
        public Result OnWaiveLineItemPenaltyPopupClose(params object[] p_objParams)
        {
            Result l_oResult = Result.Success;

            if (p_objParams.Length > 0)
            {
                // The first parameter is parsed from its string form, so a string naming no
                // PenaltyRunType member makes Enum.Parse throw.
                PenaltyRunType l_oPenaltyRunType = (PenaltyRunType)Enum.Parse(typeof(PenaltyRunType), p_objParams[0].ToString());

                // Any outcome other than Cancel closes this window as well.
                if (l_oPenaltyRunType != PenaltyRunType.Cancel)
                {
                    l_oResult += this.OnFeeWaiveClose();
                }
            }

            return l_oResult;
        }

        /// <summary>
        /// For each selected row, a cell bound to Fee.ApplicationFeeKey adds its key to the list
        /// and a cell bound to Fee.TotalAmount adds to m_TotalSelectedFees; e.g. two rows totalling
        /// 25.00 and 10.50 give two keys and 35.50. The list and total are reset only when rows are
        /// selected; an empty selection returns NoDataFound and leaves both untouched.
        /// </summary>
        private Result GetSelectedFees(ArrayList SelectedFeesList)
        {
            Result l_oResult = Result.Success;
            string l_strControlId = "gFeeWaiveGrid";

            if (l_strControlId != null)
            {
                GridState l_gsGridState = GetControlValue(l_strControlId) as GridState;
                if (l_gsGridState != null)
                {
                    if (l_gsGridState.SelectedRows.Count > 0)
                    {
                        m_TotalSelectedFees = 0.0M;
                        SelectedFeesList.Clear();
                        foreach (GridState.GridRow l_grRow in l_gsGridState.SelectedRows)
                        {
                            CDR.IFee l_oFee = (CDR.IFee)ServerApplication.NewComponent("Welririx.CDR.Fee", null, CurrentUser);
                            foreach (GridState.GridCell l_gcCell in l_grRow.Cells)
                            {
                                if (l_oFee != null)
                                {
                                    if (l_gcCell.Column.ID != null)
                                    {
                                        // Cells are matched by binding path; columns with a null
                                        // ID are skipped, and a cell value that is not numeric
                                        // makes Int32.Parse or Decimal.Parse throw.
                                        if (l_gcCell.Column.Bind.CompareTo("Fee.ApplicationFeeKey") == 0)
                                        {
                                            SelectedFeesList.Add(Int32.Parse(l_gcCell.Value.ToString()));
                                        }
                                        else if (l_gcCell.Column.Bind.CompareTo("Fee.TotalAmount") == 0)
                                        {
                                            decimal l_mTotalAmount = 0.0M;
                                            l_mTotalAmount = Decimal.Parse(l_gcCell.Value.ToString());
                                            m_TotalSelectedFees += l_mTotalAmount;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        l_oResult = Result.NoDataFound;
                    }
                }
            }
            return l_oResult;
        }
        /// <summary>
        /// Uses only the first table of the data set and hands it to the grid control or, when that
        /// control is not found, to its stored GridState. With no tables nothing is added and
        /// success is returned.
        /// </summary>
        private Result LoadWaivableFeeData(DataSetPager dsFeeData)
        {
            Result l_oResult = Result.Success;
            string l_strControlId = "gFeeWaiveGrid";
            Grid l_gFeeGrid  = (Grid)FindControl(l_strControlId);
            if (dsFeeData.Tables.Count > 0)
            {
                DataTablePager l_dtFeeData = dsFeeData.Tables[0];
                // AutoPage is switched off on the table before it is passed on in either branch.
                l_dtFeeData.AutoPage = false;
                if (l_gFeeGrid != null)
                {
                    if (l_oResult.IsSuccess)
                    {
                        l_gFeeGrid.AddData(l_dtFeeData);
                    }
                }
                else
                {
                    GridState l_gsGridState = (GridState)GetControlValue(l_strControlId);
                    if (l_gsGridState != null)
                    {
                        if (l_oResult.IsSuccess)
                        {
                            l_gsGridState.AddData(l_dtFeeData);
                        }
                    }
                }
            }
            return l_oResult;
        }
        /// <summary>
        /// Fetches waivable fees for the trade license product family only when the license's
        /// application key is above 1; otherwise returns success without adding rows to the grid.
        /// </summary>
        private Result LoadWaivableFees()
        {
            Result l_oResult = Result.Success;

            DataSetPager l_dsFeeData;
            ITradeLicense l_oTradeLicense = (ITradeLicense)CompList.GetByID(m_Trade);
            if (l_oTradeLicense != null && l_oTradeLicense.Application.ApplicationKey > 1)
            {
                l_oResult = l_oTradeLicense.Application.GetWaivableFees(out l_dsFeeData, CDRProductFamily.TradeLicense);
                if (l_oResult.IsSuccess)
                {
                    l_oResult = LoadWaivableFeeData(l_dsFeeData);
                }

            }
            return l_oResult;
        }
    }

}
