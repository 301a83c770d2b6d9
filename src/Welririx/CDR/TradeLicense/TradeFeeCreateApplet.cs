/*
 * Child applet that creates one fee on a trade license inside a modal window. SetDefaultValues
 * puts a new license component and a new fee component into CompList under fixed names. InitView
 * loads the license by key and opens the window, and InitialLoad removes the hide option from the
 * waive drop-down when the user lacks that right. Page events then edit the shared fee component:
 * they recompute the total, resolve a fee type through LoadFeeTypeInfo, apply waive rights and
 * fill values back from the popups. OnTradeFeeCreate copies the fee, adds it to the license and
 * either closes the window or shows a saved message.
 */
using System;
using System.Web;
using System.Web.Services;

using System.ComponentModel;

using Welririx.Core;

using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;

using Welririx.Core.Security;
using System.Collections.Generic;
using Welririx.Core.Data.Paging;
using Cons = Welririx.CDR.ServerConstants;

using Welririx.CDR.TradeLicense;

namespace Welririx.CDR.TradeLicense
{
    public class TradeFeeCreateApplet : Welririx.UI.Web.ChildVisualApplet
    {
        /// <summary>
        /// Names under which the license and fee components are kept in CompList; every handler
        /// fetches them with these keys, so they must match the Add calls in SetDefaultValues.
        /// </summary>
        const String m_Trade = "TradeLicense";
        const String m_Fee = "Fee";
        const String m_FeeTrans = "FeeTransaction";

        #region Constructor, Load
        //Constructor
        public TradeFeeCreateApplet()
        {
            
        }
        #endregion

        #region OVERIDE methods
        /// <summary>
        /// The PageURL property returns the URL of the aspx file.We need to extend base.PageUrl because the applet are within the trade license module.
        /// Applet must be configured to cosider this path.
        /// The default PageUrl accesses the .aspx file next to .cs web applet.
        /// Specify the applet aspx path here.
        /// </summary>
        protected override string PageUrl
        {
            // InitView passes this URL to OpenModalWindow, so the page must sit under PagePath
            // with this file name.
            get { return PagePath + "/TradeFeeCreate.aspx"; }
        }

        protected string SessionPopupSource
        {
            // Session key scoped to this applet instance. The popup openers store
            // VContext.SourceID under it, and the popup-closed handlers remove it, so two open
            // instances keep separate values.
            get { return VContext.InstanceId + "_SOURCE"; }
        }

        protected override Result RetrieveStateSettings()
        {
            return base.RetrieveStateSettings();
        }

        protected override void SaveStateSettings(bool final)
        {
            base.SaveStateSettings(final);
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            // FeeGroupID holds the fee group box client ID saved in InitialLoad and is cleared
            // together with the base state settings.
            ClearStateValue("FeeGroupID");
        }

        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            try
            {
                // Base defaults run first; the list is then emptied so components from an earlier
                // use are discarded before the new license and fee are added.
                result = base.SetDefaultValues();
                if (CompList != null)
                {
                    CompList.Clear();
                }
                // The license component is created without a key; InitView later sets the key and
                // loads it.
                ITradeLicense trade = (ITradeLicense)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.TradeLicense.TradeLicense", null, CurrentUser);
                if (trade != null)
                {
                    CompList.Add(trade, m_Trade);
                }

                // The fee component is the user's working copy; OnTradeFeeCreate adds a copy of
                // it, not the component itself.
                IFee fee = (IFee)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Fee", null, CurrentUser);
                if (fee != null)
                {
                    CompList.Add(fee, m_Fee);
                }
            }
            catch (Exception exc)
            {
                // An exception is shown in the error box, and whatever result the base call
                // produced is still returned.
                OpenErrorBox(exc);
            }
            return result;
        }

        public override Result InitView(object objKey)
        {
            Result result = Result.Success;
            try
            {
                //Extract the trade license key
                int tradeLicenseKey = (int)objKey;
                //Make sure the key is valid (valid ids are > 1)
                if (tradeLicenseKey > 1)
                {
                    //Get a reference to the license component
                    ITradeLicense tradeLicense = (ITradeLicense)CompList.GetByID(m_Trade);
                    // The key is set before LoadByKey so the component loads that license; its
                    // license type and status code later drive the security checks and the fee
                    // type search.
                    tradeLicense.TradeLicenseKey = tradeLicenseKey;
                    result = tradeLicense.LoadByKey();
                    if (result.IsSuccess)
                    {
                        // The window opens only after a successful load, with 700 and 636 as its
                        // dimensions. A key of 1 or less loads nothing, opens nothing and returns
                        // Success.
                        result = OpenModalWindow(PageUrl, 700, 636, "Create Fee");
                    }
                }
            }
            catch (Exception exc)
            {
                OpenErrorBox(exc);
            }
            return result;
        }

        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            try
            {
                result = base.InitialLoad();
                if (result.IsSuccess)
                {
                    // The client ID is kept in state because FeeDescPopupClosed writes the chosen
                    // fee group through that ID rather than through the control name.
                    EditBox ebFeeGroup = (EditBox)FindControl("ebFeeGroup");
                    if (ebFeeGroup != null)
                    {
                        SaveStateValue("FeeGroupID", ebFeeGroup.ClientID);
                    }

                    ITradeLicense tradeLicense = CompList.GetById<ITradeLicense>(m_Trade);
                    if (tradeLicense != null)
                    {
                        // Client and server validation, and the hide check below, apply only when
                        // the license component is present.
                        PageValidationMode = PageValidationMode.ClientAndServer;
                        // Generic Access Controls
                        string[] viewFeesSecurityNode = new string[] { "CDR", "Trade License", "License Types", tradeLicense.LicenseType.LicenseType, "License", "View License", "View Fees", "Hide Fees" };
                        string[] statusCodeSecurityNode = new string[9] { "CDR", "Trade License", "Status Codes", "License", "View License", "View Fees", "Hide Fees", "Status", tradeLicense.TradeStatus.Code };
                        // Both nodes must grant Hide Fees, one under the license type and one
                        // under the current status code; these are the same nodes HasHideAccess
                        // checks.
                        bool auth = CurrentUser.HasAccess(viewFeesSecurityNode) && CurrentUser.HasAccess(statusCodeSecurityNode);
                        if (!auth)
                        {
                            DropDownBox ddbWaive = FindControl<DropDownBox>(GetDecoratedName("ddbWaive"));
                            if (ddbWaive != null)
                            {
                                // The WaiveHide entry's display text is looked up by value, and
                                // the removal command is queued only if such an entry exists.
                                string waiveHide = "";
                                foreach (DropDownItem item in ddbWaive.Items)
                                {
                                    if (item.Value == "WaiveHide")
                                    {
                                        waiveHide = item.Text ;
                                    }
                                }
                                if (waiveHide.Length > 0)
                                {
                                    // The remove command names the entry by its text, which is why
                                    // the loop maps the value to the text first; if several
                                    // entries had that value, the last one's text is used.
                                    Page.AddCommand(new CmdRemoveDropDownSelection(GetDecoratedName("ddbWaive"), waiveHide));
                                }
                            }
                        }
                    }    
                }
            }
            catch (Exception exc)
            {
                OpenErrorBox(exc);
            }
            return result;
        }

        #endregion

        #region Public Methods

        public Result OnQtyChange()
        {
            Result result = Result.Success;
            // Quantity and value changes lead to the same recalculation, and the handler always
            // returns Success.
            CalculateTotalAmount();
            return result;
        }


        public Result OnValueChange()
        {
            Result result = Result.Success;
            CalculateTotalAmount();
            return result;
        }

        public Result OnFeeTextChange()
        {
            Result result = Result.Success;

            IFee fee = (IFee)CompList.GetByID(m_Fee);
            if (fee != null)
            {
                //Only query for FeeType if 
                //1. Description and Code not blank
                if (!string.IsNullOrEmpty(fee.FeeDescription.Trim()) && !string.IsNullOrEmpty(fee.FeeCode.Trim()))
                {
                    ITradeLicense trade = (ITradeLicense)CompList.GetByID(m_Trade);
                    IFeeType feeType = NewComponent<IFeeType>();
                    feeType.FeeDescription = fee.FeeDescription;
                    feeType.FeeCode = fee.FeeCode;
                    // The search component carries the description, the code and the loaded
                    // license's type key as its criteria.
                    feeType.LicenseType.LicenseTypeKey = trade.LicenseType.LicenseTypeKey;
                    DataSetPager pager;
                    result = feeType.GetFeeTypes(out pager);
                    if (result.IsSuccess && !result.IsNoDataFound)
                    {
                        // A fee type is applied only when exactly one row comes back; with several
                        // matching rows nothing is applied and no message is set.
                        if (pager.Tables != null &&
                            pager.Tables.Count > 0 &&
                            pager.Tables[0].Rows.Count == 1)
                        {
                            //Donot call FeeType EO here
                            if (!string.IsNullOrEmpty(pager.Tables[0].Rows[0]["APTRADEFEETYPEKEY"].ToString()))
                            {
                                // The key is read from the APTRADEFEETYPEKEY column of that single
                                // row and handed to LoadFeeTypeInfo, which fills value, quantity
                                // and total.
                                int feeTypeKey = int.Parse(pager.Tables[0].Rows[0]["APTRADEFEETYPEKEY"].ToString());
                                result += LoadFeeTypeInfo(feeTypeKey);
                            }
                        }
                    }
                    else if (result.IsSuccess)
                    {
                        // A successful search that finds no data means the description and code
                        // match no fee type, so a validation message is placed on the description
                        // box.
                        SetValidationMessage("ebFeeDescription", LoadLocalString("InvalidFeeType"));
                    }

                }
                else
                {
                    // With a blank description or code the fee type key becomes 1. LoadFeeTypeInfo
                    // stores that key but does its reload work only for keys above 1.
                    result += LoadFeeTypeInfo(1);
                }
            }
            return result;
        }

        public Result OnWaivedDropDownSelectionChanged()
        {
            Result result = Result.Success;
            IFee fee = (IFee)CompList.GetByID(m_Fee);
            if (fee != null)
            {
                //Get the will value (show fee in applicaiton, this will be hidden from applicant if "hide fee"
                string willValue = GetControlValue("ddbWaive").ToString();

                // A choice the user may not make falls back to None. Waive and WaiveHide both need
                // waive access, and WaiveHide also needs hide access. Example: a user with waive
                // access but no hide access who picks WaiveHide gets None, not Waive.
                if ((willValue == "Waive" || willValue == "WaiveHide") && !HasWaiveAccess(fee))
                {
                    willValue = "None";
                }
                else if (willValue == "WaiveHide" && !HasHideAccess())
                {
                    willValue = "None";
                }

                switch (willValue)
                {
                    case "Waive":
                        {
                            fee.IsWaived = true;
                            fee.IsHiddenInApplication = false;
                            break;
                        }
                    case "WaiveHide":
                        {
                            fee.IsWaived = true;
                            fee.IsHiddenInApplication = true;
                            break;
                        }
                    // Any other value, including None, clears both flags.
                    default:
                        { 
                            //"None" Option
                            fee.IsWaived = false;
                            fee.IsHiddenInApplication = false;
                            break;
                        }
                }

                //Identify a status waived if the IS Waived flag is different from the one stored in the database
                //Using the IS Waived flag in The fee component is not correct because the fee status date addresses the 
                //   change in db. IS Waived has been updated with the value stored in db that do not match the change
                //Using the drop down list is more suitable because it had been updated with live user data
                if (fee.IsWaived)
                {
                    fee.FeeStatus = FeeStatus.IssueWaived;
                }
                else
                {
                    // The status follows the flag just set, so choosing None, or being pushed back
                    // to None, sets Invoiced.
                    fee.FeeStatus = FeeStatus.Invoiced;
                }


            }
            return result;
        }

        public Result OnWaivedCheckboxChange()
        {
            Result result = Result.Success;

            IFee fee = (IFee)CompList.GetByID(m_Fee);
            if (fee != null)
            {
                // A checked box counts only when the user has waive access; otherwise the status
                // is Invoiced. Unlike the drop-down handler, this does not change IsWaived or
                // IsHiddenInApplication.
                bool isWaived = (bool)GetControlValue("cbWaived");
                 
                if (isWaived && HasWaiveAccess(fee))
                {
                    fee.FeeStatus = FeeStatus.IssueWaived;
                }
                else
                {
                    fee.FeeStatus = FeeStatus.Invoiced;
                }
            }

            return result;
        }

        public Result CloseTradeFeeCreateWindow()
        {
            // The components are cleared before the modal closes with Close rather than Save.
            CompList.Clear();
            return CloseModalView(true, "Close");
        }

        public Result OnSaveAndClose()
        {
            Result result = Result.Success;
            // Passing SaveClose as the first value makes OnTradeFeeCreate close the window after a
            // successful add.
            result += OnTradeFeeCreate("SaveClose");

            return result;
        }

        public Result OnTradeFeeCreate(params object[] objValues)
        {
            Result result = Result.Success;
            // When page validation fails, nothing is saved and Success is returned.
            if (ValidatePageControls())
            {
                bool isError = false;
                string hcValue = (string)GetControlValue("hcComments");
                // Comments over 300 characters set a page message, and isError then keeps the fee
                // from being added.
                if (hcValue.Length > 300) {
                    result += Page.AddCommand(new CmdSetPageLevelMsg("", "Comments exceed max length of 300", false));
                    isError = true;

                }
                ITradeLicense trade = (ITradeLicense)CompList.GetByID(m_Trade);
                IFee fee = (IFee)CompList.GetByID(m_Fee);
                string strFeeGroup = (string)GetControlValue("ebFeeGroup");
                string strFeeCode = (string)GetControlValue("ebFeeCode");
                if (trade != null && fee != null && !isError)
                {
                    // The drop-down selection is applied first, so the waive flags and status
                    // match the current choice and the user's rights before the fee is copied.
                    result += OnWaivedDropDownSelectionChanged();
                    IFee trFee = NewComponent<IFee>();
                    // The copy receives the fee group code from the edit box, while the shared fee
                    // stays as the working copy; the fee code read from the page is passed to
                    // AddFee separately.
                    trFee.CopyFrom(fee, true);
                    trFee.FeeGroup.Code = strFeeGroup;
                    result = trade.AddFee(trFee, strFeeCode);
                    if (result.HasFailed)
                    {
                        // Known AddFee failure codes become field messages on the group or
                        // description box; any other failing code sets no field message here.
                        switch (result.Code)
                        {
                            case 2406993:
                                SetValidationMessage("ebFeeGroup", "Fee Group and Fee Type are not defined for each other");
                                break;
                            case 2406994:
                                SetValidationMessage("ebFeeGroup", "Invalid value for Fee Group");
                                break;
                            case 2406995:
                                SetValidationMessage("ebFeeDescription", LoadLocalString("InvalidFeeType"));
                                break;
                            default: break;
                        }
                    }
                    
                    if(result.IsSuccess)
                    {
                        //objValues can be empty array, but not null array
                        string strFrom = NullDefault.StringDefault;
                        // Only a string first argument counts as the caller's origin. With no
                        // arguments, or a non-string one, the default applies and the window stays
                        // open.
                        if ((objValues != null) && (objValues.Length > 0) && (objValues[0] is String))
                        {
                            strFrom = Converter.CastToString(objValues[0]);
                        }

                        // After SaveClose the list is cleared and the modal closes with Save. Any
                        // other origin keeps the window open, marks the page clean and shows the
                        // saved message.
                        if (strFrom.Equals("SaveClose"))
                        {
                            CompList.Clear();
                            return CloseModalView(true, "Save");
                        }
                        else
                        {
                            //reset the IsClean Flag  
                            IsClean = true;
                            string strMsg = LoadLocalString("FeeSavedSuccessfully");
                            Page.AddCommand(new CmdSetPageLevelMsg(null, strMsg, true));
                        }
                    }

                }
            }
            return result;
        }

        public Result OnFeeDescPopup()
        {
            IFee fee = (IFee)CompList.GetByID(m_Fee);
            ITradeLicense trade = (ITradeLicense)CompList.GetByID(m_Trade);

            Result result = Result.Success;
            // A new fee type component carries the popup's search criteria: the group code when
            // one is entered, the fee's current description and the loaded license's type.
            IFeeType feeType = (IFeeType)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.TradeLicense.FeeType", null, CurrentUser);
            string strFeeGroup  = (string)GetControlValue("ebFeeGroup");
            if (feeType != null && fee != null)
            {
               //get required attribute for the popup comp
                if (strFeeGroup != null && strFeeGroup.Length > 0)
                {
                    feeType.FeeGroup.Code = strFeeGroup;
                }

                feeType.FeeDescription = fee.FeeDescription;
                feeType.LicenseType = trade.LicenseType;  
                // The source ID is stored under the per-instance key before the popup opens;
                // FeeDescPopupClosed removes it.
                VContext.Session[SessionPopupSource] = VContext.SourceID;
                // The child applet receives the criteria component and calls FeeDescPopupClosed
                // when it closes.
                result = CallChildApplet("Welririx.CDR.TradeLicense.TradeFeeDescPopupApplet", new EventDelegate(FeeDescPopupClosed), feeType);
            }
            return result;
        }


        public Result FeeDescPopupClosed(params object[] val)
        {
            // The popup returns its grid state as the first value. Any other value, or no selected
            // rows, changes nothing, but the session key is removed either way.
            if (val != null && val.Length > 0 && val[0] is GridState)
            {
                GridState popupGridState = val[0] as GridState;
                if (popupGridState != null && popupGridState.SelectedRows.Count > 0)
                {
                    // Iterate through all the selected rows, and extract the data
                    foreach (GridState.GridRow selectedRow in popupGridState.SelectedRows)
                    {
                        foreach (GridState.GridCell cell in selectedRow.Cells)
                        {
                            if (cell.Column.ID != null)
                            {
                                // Retrieve the selected fee type and load the values into the UI
                                if (cell.Column.Bind.CompareTo("FeeType.FeeTypeKey") == 0)
                                {
                                    int feeTypeKey = int.Parse(cell.Value.ToString());
                                    // Keys of 1 or less are skipped, matching LoadFeeTypeInfo,
                                    // which loads fee type data only for keys above 1.
                                    if (feeTypeKey > 1)
                                    {
                                        LoadFeeTypeInfo(feeTypeKey);
                                    }

                                }
                                //From the AptFeetype EO, retrieve FeeGroup which is of composite  
                                else if (cell.Column.Bind.CompareTo("FeeType.FeeLibraryType.FeeGroup") == 0)
                                {
                                    String feeGroup = cell.Value.ToString();
                                    if (feeGroup != null)
                                    {
                                        // The group is written through the client ID saved in
                                        // InitialLoad; an empty ID skips the write.
                                        String feeGroupControlId = (String)GetStateValue("FeeGroupID");
                                      
                                        if (feeGroupControlId.Length > 0)
                                        {
                                            SetControlValue(feeGroupControlId, feeGroup);
                                        }
                                    }
                                }
                                //From the AptFeetype EO, retrieve FeeDescription which is of composite  
                                else if (cell.Column.Bind.CompareTo("FeeType.FeeLibraryType.FeeDescription") == 0)
                                {
                                    // The description and code columns fill ebFeeDescription and
                                    // ebFeeCode. When several rows are selected, later rows
                                    // overwrite values from earlier ones.
                                    String feeDesc = cell.Value.ToString();
                                    if (feeDesc != null)
                                    {
                                        SetControlValue("ebFeeDescription", feeDesc);
                                    }
                                }
                                //From the AptFeetype EO, retrieve FeeCode which is of composite  
                                else if (cell.Column.Bind.CompareTo("FeeType.FeeLibraryType.FeeCode") == 0)
                                {
                                    String feeCode = cell.Value.ToString();
                                    if (feeCode != null)
                                    {
                                        SetControlValue("ebFeeCode", feeCode);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The source ID is removed whatever the popup returned, so the next popup stores a
            // fresh one.
            VContext.Session.Remove(SessionPopupSource);
            return Result.Success;
        }

        public void OnFeeGroupPopup()
        {
            // The calling control's source ID is stored so FeeGroupPopupClosed knows which control
            // receives the chosen group.
            VContext.Session[SessionPopupSource] = VContext.SourceID;

            // The generic search runs over the FeeGroup component on its FeeGroup.Code binding and
            // reports back through FeeGroupPopupClosed.
            OpenGenericSearchWindow(
                new EventDelegate(FeeGroupPopupClosed),
                true,
                true,
                "Welririx.CDR.FeeGroup",
                "FeeGroup.Code");
        }


        public Result FeeGroupPopupClosed(params object[] val)
        {
            if (val != null && val.Length > 0 && val[0] is GridState)
            {
                GridState gsFeeGroup = val[0] as GridState;
                if (gsFeeGroup != null)
                {
                    string strFeeGroupKey = "";
                    // The grid's selected key is written into the control whose ID was stored in
                    // the session before the search opened.
                    strFeeGroupKey = gsFeeGroup.SelectedKey.ToString();

                    if (strFeeGroupKey != null)
                    {
                        string strSrc = (string)VContext.Session[SessionPopupSource];
                        SetControlValue(strSrc, strFeeGroupKey);
                    }
                }
            }
            VContext.Session.Remove(SessionPopupSource);
            return Result.Success;
        }
        #endregion

        #region Private Methods

        //Returns whether the current user may waive the given fee
        private bool HasWaiveAccess(IFee fee)
        {
            ITradeLicense trade = CompList.GetById<ITradeLicense>(m_Trade);
            // Waiving requires a loaded license and a waivable fee whose fee type key is above 1,
            // plus Waive Fee access under both the license type and the current status code.
            if (trade == null || fee == null || fee.FeeType <= 1 || !fee.IsWaivable)
            {
                return false;
            }
            String[] securityNode = new String[] { "CDR", "Trade License", "License Types", trade.LicenseType.LicenseType, "License", "View License", "View Fees", "Waive Fee" };
            String[] statusCodeSecurityNode = new String[] { "CDR", "Trade License", "Status Codes", "License", "View License", "View Fees", "Waive Fee", "Status", trade.TradeStatus.Code };
            return CurrentUser.HasAccess(securityNode) && CurrentUser.HasAccess(statusCodeSecurityNode);
        }

        //Returns whether the current user may hide fees from the applicant
        private bool HasHideAccess()
        {
            // Hide access needs only the license component; the nodes match those checked in
            // InitialLoad.
            ITradeLicense trade = CompList.GetById<ITradeLicense>(m_Trade);
            if (trade == null)
            {
                return false;
            }
            string[] viewFeesSecurityNode = new string[] { "CDR", "Trade License", "License Types", trade.LicenseType.LicenseType, "License", "View License", "View Fees", "Hide Fees" };
            string[] statusCodeSecurityNode = new string[9] { "CDR", "Trade License", "Status Codes", "License", "View License", "View Fees", "Hide Fees", "Status", trade.TradeStatus.Code };
            return CurrentUser.HasAccess(viewFeesSecurityNode) && CurrentUser.HasAccess(statusCodeSecurityNode);
        }

        //Calculates the Total Amount
        private void CalculateTotalAmount()
        {
            IFee fee = (IFee)CompList.GetByID(m_Fee);
            if (fee != null)
            {
                // The total is value times quantity rounded to 2 decimals, and 0 when either is 0.
                // Example: value 2.333 and quantity 3 give 6.999, which is stored as 7.00.
                if (fee.Value != 0 && fee.Quantity != 0)
                {
                    fee.TotalAmount = fee.Value * fee.Quantity;
                    fee.TotalAmount = Math.Round(fee.TotalAmount, 2);
                }
                else
                {
                    fee.TotalAmount = 0;
                }
            }
        }

        private Result LoadFeeTypeInfo(int feeTypeKey)
        {
            Result result = Result.Success;

            //Get a reference to the fee component
            IFee fee = (IFee)CompList.GetByID(m_Fee);

            if (fee != null)
            {
                //Indicates whether the fee type has changed
                bool isFeeTypeChanged = (fee.FeeType != feeTypeKey) ? true : false;

                //Set the fee type
                fee.FeeType = feeTypeKey;

                //If the fee type has changed, update the fee info (fee value, qty, and total amount)
                if (isFeeTypeChanged && fee.FeeType > 1)
                {
                    // Value and quantity are zeroed so figures from the previous fee type are
                    // discarded before the license fills in the new fee type's data.
                    fee.Value = 0;
                    fee.Quantity = 0;

                    ITradeLicense trade = CompList.GetById<ITradeLicense>(m_Trade);
                    if (trade != null)
                    {
                        result += trade.GetFeeTypeInfo(ref fee);
                    }

                    if (result.IsSuccess)
                    {
                        // The rounded product is compared with the total, and only when they
                        // differ can the fee type version's minimum or maximum replace the total.
                        // Example: value 5 and quantity 2 give 10; with a minimum of 25 in use and
                        // a total that is not 10, the total becomes 25 and a page message says so.
                        decimal amount = fee.Value * fee.Quantity;
                        if (Math.Round(amount, 2) != fee.TotalAmount)
                        {
                            if (fee.FeeTypeVersion.UseMinimumFeeAmount && amount < fee.FeeTypeVersion.MinimumFeeAmount)
                            {
                                fee.TotalAmount = fee.FeeTypeVersion.MinimumFeeAmount;
                                Page
                                    .AddCommand(new CmdSetPageLevelMsg("", LoadLocalString("MinimumFeeAmountApplied"), true))
                                    .Assert("Unable to add page msg");
                            }
                            if (fee.FeeTypeVersion.UseMaximumFeeAmount && amount > fee.FeeTypeVersion.MaximumFeeAmount)
                            {
                                fee.TotalAmount = fee.FeeTypeVersion.MaximumFeeAmount;
                                Page
                                    .AddCommand(new CmdSetPageLevelMsg("", LoadLocalString("MaximumFeeAmountApplied"), true))
                                    .Assert("Unable to add page msg");
                            }
                        }

                        // ToChildApplets runs only after the fee type info loads successfully.
                        result += ToChildApplets();

                    } // if result.IsSuccess


                    // The waive drop-down stays enabled only for a waivable fee with Waive Fee
                    // access on both nodes, and only if the load succeeded; the fee type key is
                    // already known to be above 1 in this branch.
                    String[] securityNode = new String[] { "CDR", "Trade License", "License Types", trade.LicenseType.LicenseType, "License", "View License", "View Fees", "Waive Fee" };
                    String[] statusCodeSecurityNode = new String[] { "CDR", "Trade License", "Status Codes", "License", "View License", "View Fees", "Waive Fee", "Status", trade.TradeStatus.Code };
                    bool auth = fee.IsWaivable && CurrentUser.HasAccess(securityNode) && CurrentUser.HasAccess(statusCodeSecurityNode);
                    if (result.HasFailed || feeTypeKey == 1)
                    {
                        auth = false;
                    }
                    EnableControl("ddbWaive", auth);
                    // Without waive rights the flags are cleared and the drop-down is reset to
                    // None, so a waiver chosen under the previous fee type does not carry over.
                    if (!auth)
                    {
                        fee.IsWaived = false;
                        fee.IsHiddenInApplication = false;
                        SetControlValue("ddbWaive", "None");
                    }
                    // The quantity and value loaded for the new fee type are sent to their edit
                    // boxes through the TextValueNoFire attribute.
                    Page.AddCommand(new CmdSetControlAttribute("ebQtyDecVal", "TextValueNoFire", fee.Quantity));
                    Page.AddCommand(new CmdSetControlAttribute("ebValueDecVal", "TextValueNoFire", fee.Value));

                }//isFeeChanged && fee.FeeType > 1

            }//if fee != null

            return result;

        }

        #endregion
    }
}
