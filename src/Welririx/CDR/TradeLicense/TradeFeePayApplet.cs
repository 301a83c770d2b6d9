/*
 * Runs the fee payment workflow for a trade license across several pages: it lists unpaid fees and
 * at-cost fees, lets the user pick fees, a payee and one or more payments, and then applies them
 * in one database transaction. RetrieveStateSettings restores the fields from session state and
 * SaveStateSettings writes them back, while a stack of page names decides which page InitialLoad
 * prepares. Each payment step exists twice: for CDR fee payments when the user lacks the "CDR
 * Billing" server license, and for billing payments when it is present. SetTotalFields keeps the
 * stored balance current, and that balance steers confirmation and escrow approval before
 * OnFeePaymentSave commits.
 */
namespace Welririx.CDR.TradeLicense
{
	using Welririx.Billing;
	using Welririx.Core;
	using Welririx.Core.AccessControl;
	using Welririx.Core.Business;
	using Welririx.Core.Data;
	using Welririx.Resources;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;
	using System;
    using System.Data;
    using System.Web.UI.WebControls;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Handles Trade license fee pay applet.
    /// </summary>
    public class TradeFeePayApplet : Welririx.CDR.CDRCommonApplet.CDRFeePayAppletBase
    {
        /// <summary>
        /// This key and the next three are CompList IDs rather than state keys: they name the
        /// license, the payee contact, a fee and the payment being edited, which SetDefaultValues
        /// creates and most handlers fetch with GetByID.
        /// </summary>
        private const string m_APTRADE = "TradeLicense";
        private const string m_APPL = "Applicant";
        private const string m_FEE = "Fee";
        private const string m_FEEPAYMENT = "FeePayment";
        /// <summary>
        /// State key for the Stack of page names. Its top entry is what GetCurrentPage returns and
        /// what InitialLoad dispatches on.
        /// </summary>
        private const string m_PAGENAV = "PageNav";
        private const string m_TotalFees = "TotalFees";
        /// <summary>
        /// Holds the last payment key handed out. SetDefaultValues seeds it with 1, and
        /// OnPaymentSave gives each new payment this value plus one.
        /// </summary>
        private const string m_PaymentKey = "PaymentKey";
        /// <summary>
        /// Besides naming the selected applicant in state, this string is also matched against the
        /// Bind of the gApplicants grid cells in GetSelectedApplicant, so the state key and the
        /// grid column binding share one value.
        /// </summary>
        private const string m_ApplicantKey = "ApplicantKey";
        /// <summary>
        /// Stores the payee choice taken from ddbContactType. Most handlers compare it upper-cased
        /// against LICENSEE and treat any other value as an additional contact.
        /// </summary>
        private const string m_ContactType = "ContactType";

        /// <summary>
        /// The _old keys keep the applicant and contact seen before the latest selection, so
        /// OngApplicantsSelect can tell whether the payee really changed. The value 1 means nothing
        /// is recorded yet.
        /// </summary>
        private const string m_ApplicantKey_old = "ApplicantKey_old";
        private const string m_ContactKey = "ContactKey";
        private const string m_ContactKey_old = "ContactKey_old";

        /// <summary>
        /// These hold values of the escrow account chosen in GetSelectedEscrowAccount. The balances
        /// are stored as strings, and OnPaymentSave parses the current balance back with
        /// decimal.Parse.
        /// </summary>
        private const string m_EscrowAccountID = "EscrowAccountID";
        private const string m_EscrowMinimumBalance = "EscrowMinimumBalance";
        private const string m_EscrowAvailableBalance = "EscrowAvailableBalance";
        private const string m_EscrowCurrentBalance = "EScrowCurrentBalance";
        /// <summary>
        /// This key and the next one are CompList IDs for the escrow account collection and the
        /// supervisor approval component, not state keys.
        /// </summary>
        private const string m_EscrowAccountCollection = "EscrowAccountCollection";
        private const string m_SupervisorApproval = "SupervisorApproval";
        /// <summary>
        /// State key for the list of entered payments, keyed by payment key string. The list holds
        /// IFeePayment objects without the billing license and IPayment objects with it.
        /// </summary>
        private const string m_AllPayments = "AllPayments";

        /// <summary>
        /// Source budget state. The two fee lists are cleared whenever the selected fees are
        /// rebuilt, and m_SrcBgtNo holds a Hashtable whose decimal values
        /// GetSourceBudgetNumberFeesTotal adds up.
        /// </summary>
        private const string m_SrcBudgetFees = "SrcBudgetFees";
        private const string m_AllSrcBudgetFees = "AllSrcBudgetFees";
        private const string m_AllSelectedFees = "AllSelectedFees";
        private const string m_SrcBgtNo = "SourceBugetPayments";
        /// <summary>
        /// Holds AddPayment or EditPayment. The detail pages prefill amount and date only for
        /// AddPayment, and OnPaymentSave runs the duplicate escrow account check only when the
        /// value is not EditPayment.
        /// </summary>
        private const string m_Action = "Action";
        /// <summary>
        /// The balance last computed by SetTotalFields: amount owed plus the negated payment total.
        /// A positive value is still owed, and a negative value means the payments exceed what is
        /// owed.
        /// </summary>
        private const string m_BalanceAmt = "BalanceAmt";
        /// <summary>
        /// Set to true when any selected fee's total comes back negative. SaveRegularPayments then
        /// applies payments even when none were entered.
        /// </summary>
        private const string m_DiscountCheck = "DiscountCheck";

        // Add At Cost Fee Logic
        private const string m_TotalAtCostFees = "TotalAtCostFees";
        /// <summary>
        /// At-cost fees are tracked apart from regular fees, with their own list and total.
        /// SaveRegularPayments pays them only when the application has a non-zero deposit total.
        /// </summary>
        private const string m_AllAtCostFees = "AllAtCostFees";

        /// <summary>
        /// In-memory copies of the state lists. RetrieveStateSettings fills them and
        /// SaveStateSettings writes them back.
        /// </summary>
        private ComponentList m_AllPaymentList;
        private ComponentList m_SrcBudgetFeesList;
        private ComponentList m_AllSrcBudgetFeesList;
        private ComponentList m_AllSelectedFeesList;

        //the sum of total amounts for all the selected fees
        private decimal m_TotalSelectedFees = 0m;
        /// <summary>
        /// Created empty in SetDefaultValues. GetSourceBudgetNumberFeesTotal reads its Count, so
        /// the table must be restored before that call.
        /// </summary>
        private System.Collections.Hashtable m_SrcBgtNoHashTable;

        /// <summary>
        /// Sum of the balances of the selected at-cost fees. GetSelectedAtCostFees rebuilds it from
        /// zero on each selection.
        /// </summary>
        private decimal m_TotalSelectedAtCostFees = 0m;
        /// <summary>
        /// Selected at-cost fees keyed by application fee key string. The whole list is passed to
        /// PaySelectedAtCostFees.
        /// </summary>
        private ComponentList m_AllAtCostFeesList;

        /// <summary>
        /// Initializes a new instance of the <see cref="TradeFeePayApplet"/> class.
        /// </summary>
        public TradeFeePayApplet()
            : base()
        {

        }

        /// <summary>
        /// Retrieves the state settings.
        /// </summary>
        /// <returns>Result</returns>
        protected override Result RetrieveStateSettings()
        {
            // The base class restores its own state first. The casts below unbox, so each key must
            // hold a value of exactly that type, as SaveStateSettings writes it, or the cast
            // throws.
            Result result = base.RetrieveStateSettings();

            m_TotalSelectedFees = (decimal)GetStateValue(m_TotalFees);

            m_SrcBgtNoHashTable = (System.Collections.Hashtable)GetStateValue(m_SrcBgtNo);

            m_AllPaymentList = (ComponentList)GetStateValue(m_AllPayments);

            m_SrcBudgetFeesList = (ComponentList)GetStateValue(m_SrcBudgetFees);
            m_AllSrcBudgetFeesList = (ComponentList)GetStateValue(m_AllSrcBudgetFees);
            m_AllSelectedFeesList = (ComponentList)GetStateValue(m_AllSelectedFees);

            m_TotalSelectedAtCostFees = (decimal)GetStateValue(m_TotalAtCostFees);
            m_AllAtCostFeesList = (ComponentList)GetStateValue(m_AllAtCostFees);

            return result;
        }

        /// <summary>
        /// Saves the state settings.
        /// </summary>
        /// <param name="final">if set to <c>true</c> [final].</param>
        protected override void SaveStateSettings(bool final)
        {
            // Mirrors RetrieveStateSettings key for key. A field added to one method must also be
            // added to the other, or its value is lost between requests.
            base.SaveStateSettings(final);
            SaveStateValue(m_TotalFees, m_TotalSelectedFees);

            SaveStateValue(m_SrcBgtNo, m_SrcBgtNoHashTable);

            SaveStateValue(m_AllPayments, m_AllPaymentList);
            SaveStateValue(m_SrcBudgetFees, m_SrcBudgetFeesList);
            SaveStateValue(m_AllSrcBudgetFees, m_AllSrcBudgetFeesList);
            SaveStateValue(m_AllSelectedFees, m_AllSelectedFeesList);

            SaveStateValue(m_TotalAtCostFees, m_TotalSelectedAtCostFees);
            SaveStateValue(m_AllAtCostFees, m_AllAtCostFeesList);
        }

        /// <summary>
        /// Cleanups the state settings.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            // Clears every state key this class reads or writes, including the values only some
            // handlers set (page stack, action, balance, contact and escrow values), so no value
            // carries over into a later session.
            base.CleanUpStateSettings();
            ClearStateValue(m_PAGENAV);
            ClearStateValue(m_TotalFees);
            ClearStateValue(m_SrcBgtNo);
            ClearStateValue(m_AllPayments);
            ClearStateValue(m_PaymentKey);
            ClearStateValue(m_ApplicantKey);

            ClearStateValue(m_SrcBudgetFees);
            ClearStateValue(m_AllSrcBudgetFees);
            ClearStateValue(m_AllSelectedFees);

            ClearStateValue(m_Action);
            ClearStateValue(m_BalanceAmt);

            ClearStateValue(m_ContactType);
            ClearStateValue(m_DiscountCheck);
            ClearStateValue(m_EscrowAccountID);
            ClearStateValue(m_EscrowAvailableBalance);
            ClearStateValue(m_EscrowMinimumBalance);
            ClearStateValue(m_EscrowCurrentBalance);
            ClearStateValue(m_ContactKey);
            ClearStateValue(m_ContactKey_old);
            ClearStateValue(m_ApplicantKey_old);

            ClearStateValue(m_TotalAtCostFees);
            ClearStateValue(m_AllAtCostFees);
        }

        /// <summary>
        /// Sets the default values.
        /// </summary>
        /// <returns>Result</returns>
        protected override Result SetDefaultValues()
        {
            // Seeds a new session: an empty page stack, key values of 1 (which the code treats as
            // "no key"), and then the components the pages bind to.
            Result result = Result.Success;

            try
            {
                Stack PageNav = new Stack();
                if (PageNav is object)
                {
                    SaveStateValue(m_PAGENAV, PageNav);
                }

                // The hashtable, the payment list and the fee lists made here reach state only
                // through SaveStateSettings. RetrieveStateSettings expects to find them there
                // later.
                m_SrcBgtNoHashTable = new System.Collections.Hashtable();
                SaveStateValue(m_DiscountCheck, false);
                m_AllPaymentList = new ComponentList(CurrentUser);
                // Payment, contact and applicant keys start at 1. Later code treats only values
                // above 1 as real keys, and OngApplicantsSelect reads 1 in the _old keys as "no
                // baseline recorded yet".
                SaveStateValue(m_PaymentKey, 1);
                SaveStateValue(m_ContactKey_old, 1);
                SaveStateValue(m_ContactKey, 1);
                SaveStateValue(m_ApplicantKey_old, 1);
                SaveStateValue(m_ApplicantKey, 1);
                // The base defaults run after this class has seeded its own state and before
                // CompList is rebuilt.
                result = base.SetDefaultValues();
                if (CompList is object)
                {
                    // CompList is emptied and the license is added first; it is the anchor that
                    // InitView loads and most methods fetch by m_APTRADE. After the Clear, each
                    // GetByID check below finds nothing, so each component is created anew.
                    CompList.Clear();
                }

                // Trade License
                CompList.Add(NewComponent("Welririx.CDR.TradeLicense.TradeLicense", Context.CurrentUser), m_APTRADE);

                // Applicant
                if (CompList.GetByID(m_APPL) is null)
                {
                    // The applicant contact component, the escrow account collection and the fee
                    // are created blank here. Later code fills them or uses them as criteria
                    // holders.
                    var applicant = (ILicenseContact)ServerApplication.NewComponent("Welririx.CDR.TradeLicense.LicenseContact", null, CurrentUser);
                    if (applicant is object)
                    {
                        CompList.Add(applicant, m_APPL);
                    }
                }

                // EscrowAccountCollection
                if (CompList.GetByID(m_EscrowAccountCollection) is null)
                {
                    var escrowAccountCollection = (IEscrowAccountCollection)ServerApplication.NewComponent("Welririx.Resources.EscrowAccountCollection", null, CurrentUser);
                    if (escrowAccountCollection is object)
                    {
                        CompList.Add(escrowAccountCollection, m_EscrowAccountCollection);
                    }
                }

                // Fee 
                if (CompList.GetByID(m_FEE) is null)
                {
                    var fee = (IFee)ServerApplication.NewComponent("Welririx.CDR.Fee", null, CurrentUser);
                    if (fee is object)
                    {
                        CompList.Add(fee, m_FEE);
                    }
                }

                // FeePayment
                if (CompList.GetByID(m_FEEPAYMENT) is null)
                {
                    // The type of the in-progress payment depends on the license: without CDR
                    // Billing it is an IFeePayment, with it an IPayment. Every later cast of the
                    // m_FEEPAYMENT component runs the same license test first.
                    if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                    {
                        var feePayment = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);
                        if (feePayment is object)
                        {
                            CompList.Add(feePayment, m_FEEPAYMENT);
                        }
                    }
                    else
                    {
                        var feePayment = (IPayment)ServerApplication.NewComponent("Welririx.Billing.Payment", null, CurrentUser);
                        if (feePayment is object)
                        {
                            CompList.Add(feePayment, m_FEEPAYMENT);
                        }
                    }
                }

                // SupervisorApproval
                if (CompList.GetByID(m_SupervisorApproval) is null)
                {
                    // The supervisor approval component carries the user name and password entered
                    // on the approval page that OnApproval checks, and SaveRegularPayments passes
                    // it to ApplyRegularPayments.
                    var sa = (ISupervisorApproval)ServerApplication.NewComponent("Welririx.CDR.TradeLicense.SupervisorApproval", null, CurrentUser);
                    if (sa is object)
                    {
                        CompList.Add(sa, m_SupervisorApproval);
                    }
                }

                // The selected fee lists start empty. GetSelectedFees and GetSelectedAtCostFees
                // clear and refill them on each selection.
                m_AllSelectedFeesList = new ComponentList(CurrentUser);
                m_AllSrcBudgetFeesList = new ComponentList(CurrentUser);
                m_SrcBudgetFeesList = new ComponentList(CurrentUser);

                // Create component list for atcost fees
                m_AllAtCostFeesList = new ComponentList(CurrentUser);
            }
            catch (Exception ex)
            {
                // An exception is shown in an error box, and the method then returns whatever
                // result it had reached before the exception.
                OpenErrorBox(ex);
            }

            return result;
        }

        /// <summary>
        /// Initializes the load.
        /// </summary>
        /// <returns>Result</returns>
        protected override Result InitialLoad()
        {
            // Prepares the page on top of the navigation stack: the main fee page, one of the two
            // payment detail pages, or the confirmation message page. Nothing is prepared if the
            // base load failed.
            Result result = Result.Success;
            result += base.InitialLoad();
            string strTemp = null;

            // check that something was loaded
            if (result.IsSuccess)
            {
                string sPage = this.GetCurrentPage();
                // Main page: load both fee grids, choose the default payee view, fill the payment
                // grid and recompute the totals.
                if (sPage.CompareTo("TradeFeePayment.aspx") == 0)
                {
                    result = this.LoadFees();
                    if (result.IsSuccess)
                    {

                        // Without the billing license the payee always defaults to the licensee,
                        // shown read-only in the uccPayeeSwap container and bound to the
                        // licensee's contact key.
                        if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                        {
                            DropDownBox oDdbContactType = (DropDownBox)FindControl("ddbContactType");
                            if (oDdbContactType is object)
                            {
                                string ActionName = "";
                                string DataBindingExpression = "";
                                oDdbContactType.DefaultValue = "Licensee";
                                SaveStateValue(m_ContactType, "Licensee");
                                ActionName = "Welririx.Resources.ContactReadOnlyApplet";
                                DataBindingExpression = "TradeLicense.Licensee.ContactKey";
                                result = ChangeContainerChild("uccPayeeSwap", null, ActionName, DataBindingExpression, false, false, false);
                            }

                            LoadPaymentGrid();
                        }
                        else
                        {
                            // With billing, the default payee follows the application's
                            // responsible account holder. A primary holder gives the licensee
                            // view; otherwise the additional contacts control is shown with that
                            // holder's row selected.
                            var oApp = CompList.GetById<ICommonApplication>(m_APTRADE);
                            if (oApp is object)
                            {
                                ICommonApplicant objRespAcctHolder = null;
                                result = oApp.GetRespAccountHolder(ref objRespAcctHolder);

                                if (result.IsSuccess && objRespAcctHolder is object)
                                {
                                    DropDownBox oDdbContactType = (DropDownBox)FindControl("ddbContactType");
                                    if (oDdbContactType is object)
                                    {
                                        if (objRespAcctHolder.IsPrimary)
                                        {
                                            string ActionName = "";
                                            string DataBindingExpression = "";
                                            oDdbContactType.DefaultValue = "Licensee";
                                            SaveStateValue(m_ContactType, "Licensee");
                                            ActionName = "Welririx.Resources.ContactReadOnlyApplet";
                                            DataBindingExpression = "TradeLicense.Licensee.ContactKey";
                                            result = ChangeContainerChild("uccPayeeSwap", null, ActionName, DataBindingExpression, false, false, false);
                                        }
                                        else
                                        {
                                            oDdbContactType.DefaultValue = "AdditionalContacts";
                                            SaveStateValue(m_ContactType, "AdditionalContacts");
                                            SwapView("uccPayeeSwap", this.PagePath + "/TradeFeeAdditionalContacts.ascx");
                                            var grid = this.FindControl<Grid>("gApplicants");
                                            if (grid is object)
                                            {
                                                objRespAcctHolder = null;
                                                // Selects the responsible holder's row in
                                                // gApplicants, so the chosen payee matches the
                                                // account holder from the start.
                                                result = SelectAndGetResponsibleAccountHolder(oApp, grid, out objRespAcctHolder);
                                                if (result.IsSuccess)
                                                {
                                                    // The responsible account holder column is shown or
                                                    // hidden depending on the application type.
                                                    result = ShowHideRespAccountHolderGridColumn(grid, oApp.CommonApplicationType, null, "gcRespAccountHolder");
                                                }
                                            }
                                        }
                                    }

                                    LoadPaymentGrid();
                                }
                            }

                            // Billing payments are listed in the gFeePayments grid, and
                            // AddAccountGridColumns adds the hidden account columns to both fee
                            // grids.
                            LoadBillingPaymentGrid();
                            this.AddAccountGridColumns();
                        }

                        // Totals are computed after the grids are loaded, so the balance already
                        // counts payments entered earlier in the session.
                        this.SetTotalFields();
                    }
                }
                else if (sPage.CompareTo("TradeFeePaymentDetail.aspx") == 0)
                {
                    // Load Fee Payment for edit purpose
                    IFeePayment oFeePayment = (IFeePayment)CompList.GetByID(m_FEEPAYMENT);
                    if (oFeePayment is object)
                    {
                        string sAction = (string)GetStateValue(m_Action);
                        // Only a new payment is prefilled. An edited payment keeps the values that
                        // GetFeePayment copied into the component.
                        if (sAction.CompareTo("AddPayment") == 0)
                        {
                            // Set amount now if balance is negative or existing payment methods have no required fields
                            decimal dBalanceAmt = 0.0m;
                            dBalanceAmt = (decimal)GetStateValue(m_BalanceAmt);
                            // A positive balance is what is still owed, so the new payment
                            // defaults to it. Example: owed 150 with 100 already paid stores a
                            // balance of 50, so the amount is prefilled with 50. A balance of zero
                            // or less leaves the amount as it is.
                            if (dBalanceAmt > 0m)
                            {
                                oFeePayment.PaymentAmount = (decimal)GetStateValue(m_BalanceAmt);
                            }

                            // Set default payment date/time to current
                            if (oFeePayment.PaymentDateTime.Year <= 1)
                            {
                                // A year of 1 or less is the DateTime default, which means no
                                // payment date has been set yet.
                                oFeePayment.PaymentDateTime = ServerApplication.GetDateNow();
                            }
                        }

                        // Shows the detail sub-view that matches the payment's current method.
                        OnPaymentMethodSelect();
                    }
                }

                else if (sPage.CompareTo("TradeFeePaymentDetailBilling.aspx") == 0)
                {
                    // Load Fee Payment for edit purpose
                    IPayment feePayment = (IPayment)CompList.GetByID(m_FEEPAYMENT);
                    if (feePayment is object)
                    {
                        string action = (string)GetStateValue(m_Action);
                        // Same prefill rules as the CDR detail page, applied to the billing
                        // payment's Amount and ReceivedDateTime.
                        if (action.CompareTo("AddPayment") == 0)
                        {
                            // Set amount now if balance is negative or existing payment methods have no required fields
                            decimal dBalanceAmt = 0.0m;
                            dBalanceAmt = (decimal)GetStateValue(m_BalanceAmt);
                            if (dBalanceAmt > 0m)
                            {
                                feePayment.Amount = (decimal)GetStateValue(m_BalanceAmt);
                            }

                            // Set default payment date/time to current
                            if (feePayment.ReceivedDateTime.Year <= 1)
                            {
                                feePayment.ReceivedDateTime = ServerApplication.GetDateNow();
                            }
                        }

                        // Picks the billing detail sub-view from the payment's method string.
                        OnPaymentMethodSelectBilling();
                    }
                }
                else if (sPage.CompareTo("TradeFeePayConfirmMessage.aspx") == 0)
                {
                    // The confirmation wording follows the stored balance. Below zero the payments
                    // exceed what is owed, and above 0.005 they fall short. A balance from 0 to
                    // 0.005 leaves the link text as it is. Example: balance -20 loads
                    // PayConfirmOver.
                    decimal dSelectedTotal = 0.0m;
                    dSelectedTotal = (decimal)GetStateValue(m_BalanceAmt);
                    var objPayConfirmLink = (TextButton)FindControl("tbTradeFeePayConfirm");
                    if (dSelectedTotal < 0.0m)
                    {
                        if (objPayConfirmLink is object)
                        {
                            result = ServerApplication.Strings.LoadLocalString(ref strTemp, this, "PayConfirmOver");
                            objPayConfirmLink.Text = strTemp;
                            // When the link text is replaced by a message, the underline is turned
                            // off.
                            objPayConfirmLink.Font.Underline = false;
                        }
                    }
                    else if (dSelectedTotal > 0.005m)
                    {
                        if (objPayConfirmLink is object)
                        {
                            result = ServerApplication.Strings.LoadLocalString(ref strTemp, this, "PayConfirmUnder");
                            objPayConfirmLink.Text = strTemp;
                            objPayConfirmLink.Font.Underline = false;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Add new fee grid columns
        /// </summary>
        private void AddAccountGridColumns()
        {
            // Adds two always-hidden columns to each fee grid: the fee's account key, and an
            // account number link whose zoom opens the account information viewer applet.
            // ZoomColumn refers to the key column by its ID, so the two IDs must be kept in step.
            var feePayGrid = (Grid)FindControl("gFeePayGrid");
            if (feePayGrid is object)
            {
                GridColumn gcFeeAccountKey = new GridColumn("gcFeeAccountKey", "Account Key", "Fee.AccountKey");
                gcFeeAccountKey.ID = "gcFeeAccountKey";
                gcFeeAccountKey.DataType = DataType.Text;
                gcFeeAccountKey.Format = Welririx.UI.Web.Controls.EditBox.TextFormats.Language;
                gcFeeAccountKey.HideAlways = true;
                feePayGrid.Columns.Add(gcFeeAccountKey);

                GridColumn gcACFeeAccountNumber = new GridColumn("gcACFeeAccountNumber", "Account #", "Account.Number");
                gcACFeeAccountNumber.DataType = DataType.Link_JavaScript;
                gcACFeeAccountNumber.Format = Welririx.UI.Web.Controls.EditBox.TextFormats.Nonlocalized;
                gcACFeeAccountNumber.Zoom = "Welririx.Billing.AccountInformationViewerApplet";
                gcACFeeAccountNumber.ZoomColumn = "gcFeeAccountKey";
                gcACFeeAccountNumber.HideAlways = true;
                feePayGrid.Columns.Add(gcACFeeAccountNumber);
            }

            //Added new column in the AtCostFees Grid

            var atcostFees = (Grid)FindControl("gAtCostFees");
            // Same pair of columns for the at-cost fee grid. Here the zoom refers to
            // gcACFeeAccountKey, the key column added just before it.
            if (atcostFees is object)
            {
                GridColumn gcACFeeAccountKey = new GridColumn("gcACFeeAccountKey", "Account Key", "Fee.AccountKey");
                gcACFeeAccountKey.DataType = DataType.Text;
                gcACFeeAccountKey.Format = Welririx.UI.Web.Controls.EditBox.TextFormats.Language;
                gcACFeeAccountKey.HideAlways = true;
                atcostFees.Columns.Add(gcACFeeAccountKey);

                GridColumn gcACFeeAccountNumber = new GridColumn("gcACFeeAccountNumber", "Account #", "Account.Number");
                gcACFeeAccountNumber.DataType = DataType.Link_JavaScript;
                gcACFeeAccountNumber.Format = Welririx.UI.Web.Controls.EditBox.TextFormats.Nonlocalized;
                gcACFeeAccountNumber.Zoom = "Welririx.Billing.AccountInformationViewerApplet";
                gcACFeeAccountNumber.ZoomColumn = "gcACFeeAccountKey";
                gcACFeeAccountNumber.HideAlways = true;
                atcostFees.Columns.Add(gcACFeeAccountNumber);
            }
        }

        /// <summary>
        /// Inits the view.
        /// </summary>
        /// <param name="objKey">The obj key.</param>
        /// <returns>Result</returns>
        public override Result InitView(object objKey)
        {
            Result result = Result.Success;

            try
            {
                int nKey = 1;

                // objKey must be a boxed int license key. Any other type throws
                // InvalidCastException, which the catch below turns into an error box.
                nKey = (int)objKey;

                ITradeLicense cmpLicense = (ITradeLicense)CompList.GetByID(m_APTRADE);
                // Loads the license this session works on. Its Application, Licensee and keys feed
                // every later step.
                cmpLicense.TradeLicenseKey = nKey;
                result = cmpLicense.LoadByKey();
                if (result.IsSuccess)
                {
                    // The session starts with the licensee as payee: no applicant (1) and the
                    // licensee's contact key.
                    SaveStateValue(m_ApplicantKey, 1);
                    SaveStateValue(m_ContactKey, cmpLicense.Licensee.ContactKey);
                    // The page name pushed on the stack makes TradeFeePayment.aspx the top entry,
                    // which is what InitialLoad reads to set up the main page.
                    result = OpenWindow(this.PagePath + "/TradeFeePayment.aspx", 1100, 700);
                    AddCurrentPage("TradeFeePayment.aspx");
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return result;
        }

        /// <summary>
        /// Adds the current page.
        /// </summary>
        /// <param name="sCurrentPageUrl">The s current page URL.</param>
        private void AddCurrentPage(string sCurrentPageUrl)
        {
            // Pushes a page name. Closing a detail window pushes the main page again instead of
            // popping, so the stack grows during a session; only GetPreviousPage pops it.
            Stack PageNav = (Stack)GetStateValue(m_PAGENAV);
            if (PageNav is object)
            {
                PageNav.Push(sCurrentPageUrl);
            }
        }

        /// <summary>
        /// Gets the previous page.
        /// </summary>
        /// <returns>string</returns>
        private string GetPreviousPage()
        {
            string strPreviousPageUrl = "";

            Stack PageNav = (Stack)GetStateValue(m_PAGENAV);
            if (PageNav is object)
            {
                // Discards the top page and returns the one below it, which stays on the stack.
                // With fewer than two entries, Pop or Peek throws InvalidOperationException.
                PageNav.Pop();
                strPreviousPageUrl = (string)PageNav.Peek();
            }

            return strPreviousPageUrl;
        }

        /// <summary>
        /// Gets the current page.
        /// </summary>
        /// <returns>string</returns>
        private string GetCurrentPage()
        {
            string strPreviousPageUrl = "";

            Stack PageNav = (Stack)GetStateValue(m_PAGENAV);
            if (PageNav is object)
            {
                // Returns the top page without removing it. An empty stack makes Peek throw. A
                // missing stack returns an empty string, which matches none of InitialLoad's page
                // names.
                strPreviousPageUrl = (string)PageNav.Peek();
            }

            return strPreviousPageUrl;
        }

        /// <summary>
        /// Called when [fee pay close].
        /// </summary>
        /// <returns>Result</returns>
        public Result OnFeePayClose()
        {
            // All components are dropped before the view closes, so nothing from this session
            // stays in CompList.
            CompList.Clear();
            return CloseView(true, "Close");
        }

        /// <summary>
        /// Called when [payee option select].
        /// </summary>
        /// <returns>Result</returns>
        public Result OnPayeeOptionSelect()
        {
            Result result = Result.Success;
            // Reacts to the payee dropdown. IsContactChangeWithEscrow is called inside the
            // conditions, so it may open the escrow deletion prompt, and it records the chosen
            // option as the contact type.
            string sValue = (string)GetControlValue("ddbContactType");
            if (sValue is object)
            {
                if (sValue.ToUpper() == "LICENSEE" && !IsContactChangeWithEscrow(sValue))
                {
                    string ActionName = "";
                    string DataBindingExpression = "";
                    // Refreshes the applicant and contact keys for the licensee before the
                    // read-only licensee view is shown.
                    result += GetSelectedApplicant();
                    ActionName = "Welririx.Resources.ContactReadOnlyApplet";
                    DataBindingExpression = "TradeLicense.Licensee.ContactKey";
                    result = ChangeContainerChild("uccPayeeSwap", null, ActionName, DataBindingExpression, false, false, false);
                }
                else if (sValue.ToUpper() != "LICENSEE" && !IsContactChangeWithEscrow(sValue))
                {
                    // Any other option shows the additional contacts control, and the responsible
                    // account holder column of its gApplicants grid is shown or hidden by
                    // application type.
                    SwapView("uccPayeeSwap", this.PagePath + "/TradeFeeAdditionalContacts.ascx");
                    if (result.IsSuccess)
                    {
                        var oApp = CompList.GetById<ICommonApplication>(m_APTRADE);
                        var grid = this.FindControl<Grid>("gApplicants");

                        if (oApp is object)
                        {
                            result = ShowHideRespAccountHolderGridColumn(grid, oApp.CommonApplicationType, null, "gcRespAccountHolder");
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Called when [fee select].
        /// </summary>
        /// <returns>Result</returns>
        public Result OnFeeSelect()
        {
            Result result = Result.Success;
            // Rebuilds the selected fee list and its total from the grid, then redisplays the
            // totals and the balance.
            this.GetSelectedFees();

            this.SetTotalFields();
            return result;
        }

        /// <summary>
        /// Ongs the applicants select.
        /// </summary>
        /// <returns>Result</returns>
        public Result OngApplicantsSelect()
        {
            Result result = Result.Success;

            result += GetSelectedApplicant();
            if (!result.IsNoDataFound)
            {
                // On the first successful selection the _old contact key still holds 1, so the
                // current keys are copied in as the baseline. Example: licensee contact 5, user
                // picks applicant 7. GetSelectedApplicant sets applicant 7 and applicant_old 1,
                // then this block sets contact_old 5 and applicant_old 7, so nothing counts as
                // changed yet.
                if ((int)GetStateValue(m_ContactKey_old) == 1)
                {
                    SaveStateValue(m_ContactKey_old, GetStateValue(m_ContactKey));
                    SaveStateValue(m_ApplicantKey_old, GetStateValue(m_ApplicantKey));
                }
            }

            // && binds tighter than ||, so this reads: a selection was found, and either the
            // contact or the applicant differs from its _old value. Continuing the example,
            // picking applicant 9 next sets applicant_old 7 and applicant 9, so the escrow check
            // below runs.
            if (!result.IsNoDataFound && (int)GetStateValue(m_ContactKey) != (int)GetStateValue(m_ContactKey_old) || !result.IsNoDataFound && (int)GetStateValue(m_ApplicantKey) != (int)GetStateValue(m_ApplicantKey_old))
            {
                var AllPaymentList = (ComponentList)GetStateValue(m_AllPayments);
                // Only existing payments matter. The user is asked once, at the first escrow
                // payment found, whether escrow payments for the previous payee may be deleted,
                // and the answer goes to OnApplicantChangeClosed.
                if (AllPaymentList is object && AllPaymentList.Count > 0)
                {
                    if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                    {
                        foreach (DictionaryEntry objItem in AllPaymentList)
                        {
                            var objFeePayment = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);

                            if (objFeePayment is object)
                            {
                                objFeePayment = (IFeePayment)objItem.Value;
                                if (objFeePayment is object)
                                {
                                    if (objFeePayment.PaymentMethod == ApplicationPaymentMethod.Escrow)
                                    {
                                        OpenMessageBox("Applicant has changed.All escrow payment related to previous applicant will be delete", CmdShowMessageBox.MessageBoxType.YesNo, this.OnApplicantChangeClosed, CmdShowMessageBox.MessageBoxButton.No);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (DictionaryEntry objItem in AllPaymentList)
                        {
                            var objPayment = (IPayment)ServerApplication.NewComponent("Welririx.Billing.Payment", null, CurrentUser);

                            if (objPayment is object)
                            {
                                objPayment = (IPayment)objItem.Value;
                                if (objPayment is object)
                                {
                                    // Billing methods are upper-cased before they are compared
                                    // with ESCROW.
                                    if (objPayment.Method.ToUpper() == "ESCROW")
                                    {
                                        OpenMessageBox("Applicant has changed.All escrow payment related to previous applicant will be delete", CmdShowMessageBox.MessageBoxType.YesNo, this.OnApplicantChangeClosed, CmdShowMessageBox.MessageBoxButton.No);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Called when [applicant change closed].
        /// </summary>
        /// <param name="args">Args</param>
        /// <returns>Result</returns>
        public Result OnApplicantChangeClosed(params object[] args)
        {
            Result result = Result.Success;

            string sValue = "";
            // args[0] is the name of the pressed button. Yes removes every escrow payment, and any
            // other answer switches the payee dropdown back.
            if (args is object && args.Length > 0)
            {
                sValue = args[0].ToString();
                if (sValue == CmdShowMessageBox.MessageBoxButton.Yes.ToString())
                {
                    result += DeleteEscrowAccount();
                }
                else
                {
                    string sContactValue = (string)GetControlValue("ddbContactType");
                    if (sContactValue is object)
                    {
                        // Declining flips the dropdown to the other option: a non-licensee choice
                        // goes back to Licensee with the read-only contact view, and Licensee goes
                        // to AdditionalContacts with the contacts control.
                        if (sContactValue.ToUpper() != "LICENSEE")
                        {
                            result += SetControlValue("ddbContactType", "Licensee");
                            // The value is stored upper-case here. SaveRegularPayments and
                            // OnFeePaymentAddRow upper-case it before comparing, so their branch
                            // is the same either way.
                            SaveStateValue(m_ContactType, "LICENSEE");
                            string ActionName = "";
                            string DataBindingExpression = "";
                            ActionName = "Welririx.Resources.ContactReadOnlyApplet";
                            DataBindingExpression = "TradeLicense.Licensee.ContactKey";
                            result = ChangeContainerChild("uccPayeeSwap", null, ActionName, DataBindingExpression, false, false, false);
                        }
                        else
                        {
                            result += SetControlValue("ddbContactType", "AdditionalContacts");
                            SaveStateValue(m_ContactType, "AdditionalContacts");
                            SwapView("uccPayeeSwap", this.PagePath + "/TradeFeeAdditionalContacts.ascx");
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Called when [fee payment add row].
        /// </summary>
        /// <returns>Result</returns>
        public Result OnFeePaymentAddRow()
        {
            IFeePayment objFeePayment;
            Result result = Result.Success;

            ITradeLicense objTL = (ITradeLicense)CompList.GetByID(m_APTRADE);
            // A payment can only be added with a loaded license (key above 1) and an existing
            // payment list; otherwise no window opens.
            if (m_AllPaymentList is object && objTL is object && objTL.TradeLicenseKey > 1)
            {
                var nApplicantKey = (int)GetStateValue(m_ApplicantKey);
                var nContactKey = (int)GetStateValue(m_ContactKey);

                // The criteria select escrow accounts whose account holder is the payee's contact:
                // the licensee's contact key, or the contact of the applicant loaded by
                // m_ApplicantKey.
                var mainCriteria = new DBOperativeCollection();
                var subCriteria = new DBOperativeCollection();

                string strContactType = (string)GetStateValue(m_ContactType);

                if (strContactType.ToUpper() == "LICENSEE")
                {
                    mainCriteria.Add(new IDOperativeByCommonID("Resources", "EscrowAccount"));
                    subCriteria.Add(new IDOperativeByCommonID("Resources", "EscrowAccount.AccountHolder", ComparisonOperator.Equal, nContactKey));
                }
                else
                {
                    // The applicant is loaded only to get its contact key. If the load fails, both
                    // criteria collections stay empty.
                    ILicenseContact objApplicant = ServerApplication.NewComponent("Welririx.CDR.TradeLicense.LicenseContact", null, this.CurrentUser) as ILicenseContact;
                    objApplicant.ApplicantKey = nApplicantKey;
                    result += objApplicant.LoadByKey();
                    if (result.IsSuccess)
                    {
                        mainCriteria.Add(new IDOperativeByCommonID("Resources", "EscrowAccount"));
                        subCriteria.Add(new IDOperativeByCommonID("Resources", "EscrowAccount.AccountHolder", ComparisonOperator.Equal, objApplicant.Contact.ContactKey));
                    }
                }

                if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                {
                    objFeePayment = (IFeePayment)CompList.GetByID(m_FEEPAYMENT);
                    if (objFeePayment is object)
                    {
                        // The previous in-progress payment is replaced by a new component, so the
                        // detail page starts blank.
                        CompList.Remove(objFeePayment, m_FEEPAYMENT);
                        objFeePayment = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);
                        if (objFeePayment is object)
                        {
                            CompList.Add(objFeePayment, m_FEEPAYMENT);

                            var escrowAccounts = (IEscrowAccountCollection)CompList.GetByID(m_EscrowAccountCollection);
                            if (escrowAccounts is object)
                            {
                                // If the payee holds at least one escrow account, the new payment
                                // defaults to Escrow and the method returns early. Otherwise, or
                                // when loading fails, it falls through to Cash.
                                result = escrowAccounts.Load(mainCriteria, subCriteria);
                                if (result.IsSuccess && escrowAccounts.Count > 0)
                                {
                                    objFeePayment.PaymentMethod = ApplicationPaymentMethod.Escrow;
                                    // Ties the payment to the license's application before the
                                    // detail window opens.
                                    objFeePayment.Application.ApplicationKey = objTL.Application.ApplicationKey;
                                    this.SaveStateValue(m_Action, "AddPayment");
                                    // AddPayment tells the detail page's InitialLoad to prefill
                                    // amount and date. The page name pushed afterwards becomes the
                                    // top of the navigation stack.
                                    result = OpenModalWindow(this.PagePath + "/TradeFeePaymentDetail.aspx", 600, 406, "Create Fee Payment");
                                    this.AddCurrentPage("TradeFeePaymentDetail.aspx");
                                    return result;
                                }
                            }

                            objFeePayment.PaymentMethod = ApplicationPaymentMethod.Cash;
                            objFeePayment.Application.ApplicationKey = objTL.Application.ApplicationKey;
                            this.SaveStateValue(m_Action, "AddPayment");
                            result = OpenModalWindow(this.PagePath + "/TradeFeePaymentDetail.aspx", 600, 406, "Create Fee Payment");
                            this.AddCurrentPage("TradeFeePaymentDetail.aspx");
                        }
                    }
                }
                else
                {
                    var objBillingPmt = (IPayment)CompList.GetByID(m_FEEPAYMENT);
                    if (objBillingPmt is object)
                    {
                        CompList.Remove(objBillingPmt, m_FEEPAYMENT);
                        objBillingPmt = (IPayment)ServerApplication.NewComponent("Welririx.Billing.Payment", null, CurrentUser);
                        if (objBillingPmt is object)
                        {
                            CompList.Add(objBillingPmt, m_FEEPAYMENT);

                            var escrowAccounts = (IEscrowAccountCollection)CompList.GetByID(m_EscrowAccountCollection);
                            if (escrowAccounts is object)
                            {
                                result = escrowAccounts.Load(mainCriteria, subCriteria);
                                if (result.IsSuccess && escrowAccounts.Count > 0)
                                {
                                    objBillingPmt.Method = "ESCROW";
                                    // Billing payments are tied to the application's billing
                                    // account, not to the application key.
                                    objBillingPmt.Account.AccountKey = objTL.Application.Account;
                                    this.SaveStateValue(m_Action, "AddPayment");
                                    result = OpenModalWindow(this.PagePath + "/TradeFeePaymentDetailBilling.aspx", 600, 406, "Create Fee Payment");
                                    this.AddCurrentPage("TradeFeePaymentDetailBilling.aspx");
                                    return result;
                                }
                            }

                            objBillingPmt.Method = "CASH";
                            objBillingPmt.Account.AccountKey = objTL.Application.Account;
                            this.SaveStateValue(m_Action, "AddPayment");
                            result = OpenModalWindow(this.PagePath + "/TradeFeePaymentDetailBilling.aspx", 600, 406, "Create Fee Payment");
                            this.AddCurrentPage("TradeFeePaymentDetailBilling.aspx");
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Called when [fee payment change row].
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Result</returns>
        public Result OnFeePaymentChangeRow(object key)
        {
            Result returnResult = Result.Success;
            string strWindowName;

            try
            {
                // key is the payment key of the grid row, unboxed to int. GetFeePayment copies the
                // matching payment's values into the in-progress component, and OnPaymentSave
                // later writes them back through UpdateFeePayment.
                GetFeePayment((int)key);

                // EditPayment makes OnPaymentSave skip the duplicate escrow account check and
                // makes the detail page skip the prefill.
                SaveStateValue(m_Action, "EditPayment");
                if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                {
                    strWindowName = "/TradeFeePaymentDetail.aspx";
                    OpenModalWindow(this.PagePath + strWindowName, 600, 396, "Edit Fee Payment");
                    AddCurrentPage("TradeFeePaymentDetail.aspx");
                }
                else
                {
                    strWindowName = "/TradeFeePaymentDetailBilling.aspx";
                    OpenModalWindow(this.PagePath + strWindowName, 600, 396, "Edit Fee Payment");
                    AddCurrentPage("TradeFeePaymentDetailBilling.aspx");
                }
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return returnResult;
        }

        /// <summary>
        /// Called when [fee payment delete row].
        /// </summary>
        public void OnFeePaymentDeleteRow()
        {
            // Only the first deleted key is handled, and keys of 0 or less are ignored.
            var GrdState = (GridState)GetControlValue("gFeePayments");
            if (GrdState is object && GrdState.DeletedKeys is object)
            {
                int nPaymentKey = 0;
                nPaymentKey = (int)GrdState.DeletedKeys[0];
                if (nPaymentKey > 0)
                {
                    DeleteFeePayment(nPaymentKey);
                }
            }
        }

        /// <summary>
        /// Called when [payment method select].
        /// </summary>
        public void OnPaymentMethodSelect()
        {
            // Maps the payment method to its detail user control in uccFeePaymentSwap. Credit and
            // debit share one control, and None or any other value leaves the current view in
            // place.
            IFeePayment oFeePayment = (IFeePayment)CompList.GetByID(m_FEEPAYMENT);
            ITradeLicense cmpTradeLicense = (ITradeLicense)CompList.GetByID(m_APTRADE);
            if (oFeePayment is object)
            {
                if (oFeePayment.PaymentMethod == ApplicationPaymentMethod.Cash)
                {
                    SwapView("uccFeePaymentSwap", this.PagePath + "/TradeFeePaymentDetailCash.ascx");
                    PerformToWindow = true;
                }
                else if (oFeePayment.PaymentMethod == ApplicationPaymentMethod.CreditCard || oFeePayment.PaymentMethod == ApplicationPaymentMethod.DebitCard)
                {
                    SwapView("uccFeePaymentSwap", this.PagePath + "/TradeFeePaymentDetailCreditDebit.ascx");
                    PerformToWindow = true;
                }
                else if (oFeePayment.PaymentMethod == ApplicationPaymentMethod.Check)
                {
                    SwapView("uccFeePaymentSwap", this.PagePath + "/TradeFeePaymentDetailCheck.ascx");
                    PerformToWindow = true;
                }
                else if (oFeePayment.PaymentMethod == ApplicationPaymentMethod.Escrow)
                {
                    SwapView("uccFeePaymentSwap", this.PagePath + "/TradeFeePaymentDetailEscrow.ascx");
                    PerformToWindow = true;
                }
                else if (oFeePayment.PaymentMethod == ApplicationPaymentMethod.Miscellaneous)
                {
                    SwapView("uccFeePaymentSwap", this.PagePath + "/TradeFeePaymentDetailMisc.ascx");
                    PerformToWindow = true;
                }
            }
        }

        /// <summary>
        /// Called when [payment method select billing].
        /// </summary>
        public void OnPaymentMethodSelectBilling()
        {
            IPayment billingPayment = (IPayment)CompList.GetByID(m_FEEPAYMENT);
            if (billingPayment is object)
            {
                // The method is upper-cased for the switch, so any casing of CASH, CREDIT, DEBIT,
                // CHECK, ESCROW or MISCELLANEOUS selects a control. Other values swap nothing.
                switch (billingPayment.Method.ToUpper())
                {
                    case "CASH":
                        {
                            SwapView("uccFeePaymentSwap", this.PagePath + "/TradeFeePaymentDetailCashBilling.ascx");
                            PerformToWindow = true;
                            break;
                        }

                    case "CREDIT":
                    case "DEBIT":
                        {
                            SwapView("uccFeePaymentSwap", this.PagePath + "/TradeFeePaymentDetailCreditDebitBilling.ascx");
                            PerformToWindow = true;
                            break;
                        }

                    case "CHECK":
                        {
                            SwapView("uccFeePaymentSwap", this.PagePath + "/TradeFeePaymentDetailCheckBilling.ascx");
                            PerformToWindow = true;
                            break;
                        }

                    case "ESCROW":
                        {
                            SwapView("uccFeePaymentSwap", this.PagePath + "/TradeFeePaymentDetailEscrowBilling.ascx");
                            PerformToWindow = true;
                            break;
                        }

                    case "MISCELLANEOUS":
                        {
                            SwapView("uccFeePaymentSwap", this.PagePath + "/TradeFeePaymentDetailMiscBilling.ascx");
                            PerformToWindow = true;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Called when [payment save].
        /// </summary>
        /// <returns>Result</returns>
        public Result OnPaymentSave()
        {
            var result = Result.Success;
            string message;

            // Moves the in-progress payment from the detail window into the payment list. Both
            // license paths run the same steps: escrow checks, CleanupPaymentData, a card expiry
            // check, then adding it as new or updating it in place, followed by a grid reload and
            // totals.
            if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
            {
                IFeePayment newFeePayment = (IFeePayment)CompList.GetByID(m_FEEPAYMENT);
                var temp = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);
                if (newFeePayment is object && m_AllPaymentList is object && temp is object)
                {
                    // For Escrow Payment check available balance of escrow account.
                    if (newFeePayment.PaymentMethod == ApplicationPaymentMethod.Escrow)
                    {
                        if (result.IsSuccess && !result.IsNoDataFound)
                        {
                            // The current balance comes from GetSelectedEscrowAccount as a string,
                            // and a payment above it is refused. Example: current balance 200 and
                            // payment 250 shows the message and saves nothing.
                            if (newFeePayment.PaymentAmount > decimal.Parse(GetStateValue(m_EscrowCurrentBalance).ToString()))
                            {
                                OpenMessageBox("Payment is over the escrow current balance.");
                                return result;
                            }

                            var lstPayments = (ComponentList)GetStateValue(m_AllPayments);
                            // For a new payment, an escrow account already used by a listed
                            // payment is refused. An edit skips this check, so the payment is not
                            // blocked by its own entry in the list.
                            if (GetStateValue(m_Action).ToString() != "EditPayment")
                            {
                                if (lstPayments is object && lstPayments.Count > 0)
                                {
                                    foreach (DictionaryEntry objItem in lstPayments)
                                    {
                                        var objFeePayment = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);

                                        if (objFeePayment is object)
                                        {
                                            objFeePayment = (IFeePayment)objItem.Value;
                                            if (objFeePayment is object)
                                            {
                                                // The chosen account number is compared with the
                                                // escrow account number of every listed payment,
                                                // whatever that payment's method.
                                                if (objFeePayment.EscrowAccount.AccountNumber == (string)GetStateValue(m_EscrowAccountID))
                                                {
                                                    OpenMessageBox("Escrow account already used for payment.");
                                                    return result;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The chosen account is loaded again by account number and attached to
                            // the payment only if the load succeeds.
                            IEscrowAccount objEscrowAccount = (IEscrowAccount)ServerApplication.NewComponent("Welririx.Resources.EscrowAccount", null, CurrentUser);
                            if (objEscrowAccount is object)
                            {
                                objEscrowAccount.AccountNumber = GetStateValue(m_EscrowAccountID).ToString();
                                result += objEscrowAccount.LoadByID();
                            }

                            if (result.IsSuccess)
                            {
                                newFeePayment.EscrowAccount = objEscrowAccount;
                            }
                        }
                        else
                        {
                            return result;
                        }
                    }

                    // Blanks the fields that do not belong to the chosen method before the payment
                    // is checked and copied.
                    CleanupPaymentData();
                    bool cardExpired = false;
                    // A card counts as expired when its expiration is at or before now and was
                    // actually set (year above 1; CleanupPaymentData resets it to DateTime(1, 1,
                    // 1)). Only credit and debit payments are refused for it.
                    if (newFeePayment.CardExpirationDate <= DateTime.Now)
                    {
                        if (newFeePayment.CardExpirationDate.Year > 1)
                        {
                            if (newFeePayment.PaymentMethod == ApplicationPaymentMethod.CreditCard
                                || newFeePayment.PaymentMethod == ApplicationPaymentMethod.DebitCard)
                            {
                                message = NullDefault.StringDefault;
                                result += ServerApplication.Strings.LoadLocalString(ref message, this, "CardExpired");
                                OpenMessageBox(message);
                                cardExpired = true;
                            }
                        }
                    }

                    if (!cardExpired)
                    {
                        // The payment is kept as a copy in temp, so the in-progress component can
                        // be cleared and reused for the next payment.
                        temp.CopyFrom(newFeePayment);

                        temp.TakenBy = this.CurrentUser.Employee;
                        // A key of 1 or less marks a new payment, which gets the last issued key
                        // plus one. Example: m_PaymentKey 1 gives key 2; after the add
                        // m_PaymentKey becomes 2, so the next new payment gets 3.
                        if (temp.PaymentKey <= 1)
                        {
                            temp.PaymentKey = (int)GetStateValue(m_PaymentKey) + 1;
                        }

                        // A key that changed above means a newly numbered payment to add. An
                        // unchanged key means an edit of a listed payment whose key came in
                        // through GetFeePayment, and UpdateFeePayment replaces that entry.
                        if (temp.PaymentKey != newFeePayment.PaymentKey)
                        {
                            if (m_AllPaymentList.GetByID(temp.PaymentKey.ToString()) is null)
                            {
                                int nIndex;

                                // The in-progress payment is cleared and the key counter advanced
                                // only when Add returns a positive index.
                                nIndex = m_AllPaymentList.Add(temp, temp.PaymentKey.ToString());
                                if (nIndex > 0)
                                {
                                    newFeePayment.Clear();
                                    this.SaveStateValue(m_PaymentKey, temp.PaymentKey);
                                }
                            }
                            else
                            {
                                // Reached when the generated key is already in the list; nothing
                                // is added.
                                this.OpenMessageBox(temp.PaymentMethod + " payment already exists");
                            }
                        }
                        else
                        {
                            this.UpdateFeePayment(temp.PaymentKey);
                        }
                    }
                }

                // The payment grid is reloaded unless an escrow check returned early.
                this.LoadPaymentGrid();
            }
            else
            {
                IPayment newPayment = (IPayment)CompList.GetByID(m_FEEPAYMENT);
                var temp = (IPayment)ServerApplication.NewComponent("Welririx.Billing.Payment", null, CurrentUser);
                // Billing path with the same steps. Here the method is compared with ESCROW
                // exactly, without upper-casing.
                if (newPayment is object && m_AllPaymentList is object && temp is object)
                {
                    // For Escrow Payment check available balance of escrow account.
                    if (newPayment.Method == "ESCROW")
                    {
                        if (result.IsSuccess && !result.IsNoDataFound)
                        {
                            if (newPayment.Amount > decimal.Parse(GetStateValue(m_EscrowCurrentBalance).ToString()))
                            {
                                OpenMessageBox("Payment is over the escrow current balance.");
                                return result;
                            }

                            var lstPayments = (ComponentList)GetStateValue(m_AllPayments);
                            if (GetStateValue(m_Action).ToString() != "EditPayment")
                            {
                                if (lstPayments is object && lstPayments.Count > 0)
                                {
                                    foreach (DictionaryEntry objItem in lstPayments)
                                    {
                                        var objBillingPayment = (IPayment)ServerApplication.NewComponent("Welririx.Billing.Payment", null, CurrentUser);

                                        if (objBillingPayment is object)
                                        {
                                            objBillingPayment = (IPayment)objItem.Value;
                                            if (objBillingPayment is object)
                                            {
                                                if (objBillingPayment.EscrowAccount.AccountNumber == (string)GetStateValue(m_EscrowAccountID))
                                                {
                                                    OpenMessageBox("Escrow account already used for payment.");
                                                    return result;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            IEscrowAccount objEscrowAccount = (IEscrowAccount)ServerApplication.NewComponent("Welririx.Resources.EscrowAccount", null, CurrentUser);
                            if (objEscrowAccount is object)
                            {
                                objEscrowAccount.AccountNumber = GetStateValue(m_EscrowAccountID).ToString();
                                result += objEscrowAccount.LoadByID();
                            }

                            if (result.IsSuccess)
                            {
                                newPayment.EscrowAccount = objEscrowAccount;
                            }
                        }
                        else
                        {
                            return result;
                        }
                    }

                    CleanupPaymentData();

                    bool cardExpired = false;
                    if (newPayment.CardExpirationDate <= DateTime.Now)
                    {
                        if (newPayment.CardExpirationDate.Year > 1)
                        {
                            if (newPayment.Method.ToUpper() == "CREDIT"
                                || newPayment.Method.ToUpper() == "DEBIT")
                            {
                                message = NullDefault.StringDefault;
                                result += ServerApplication.Strings.LoadLocalString(ref message, this, "CardExpired");
                                OpenMessageBox(message);
                                cardExpired = true;
                            }
                        }
                    }

                    if (!cardExpired)
                    {
                        temp.CopyFrom(newPayment);
                        // Billing payments record the receiving employee in ReceivedBy instead of
                        // TakenBy.
                        temp.ReceivedBy = this.CurrentUser.Employee;
                        if (temp.PaymentKey <= 1)
                        {
                            temp.PaymentKey = (int)GetStateValue(m_PaymentKey) + 1;
                        }

                        if (temp.PaymentKey != newPayment.PaymentKey)
                        {
                            if (m_AllPaymentList.GetByID(temp.PaymentKey.ToString()) is null)
                            {
                                int nIndex;

                                nIndex = m_AllPaymentList.Add(temp, temp.PaymentKey.ToString());
                                if (nIndex > 0)
                                {
                                    newPayment.Clear();
                                    this.SaveStateValue(m_PaymentKey, temp.PaymentKey);
                                }
                            }
                            else
                            {
                                this.OpenMessageBox(temp.Method + " payment already exists");
                            }
                        }
                        else
                        {
                            this.UpdateFeePayment(temp.PaymentKey);
                        }
                    }
                }

                this.LoadBillingPaymentGrid();
            }

            // Totals and the stored balance are refreshed after either path.
            this.SetTotalFields();

            return result;
        }

        /// <summary>
        /// Called when [approval].
        /// </summary>
        /// <returns>Result</returns>
        public Result OnApproval()
        {
            // Checks the supervisor credentials typed on the approval page: the user must be a
            // supervisor, must hold the escrow NSF override access right and must give a matching
            // password. Each failed check puts a validation message on its field, and the window
            // stays open.
            Result result = Result.Success;
            bool bValid = true;

            if (this.ValidatePageControls())
            {
                ISupervisorApproval objSA = (ISupervisorApproval)CompList.GetByID(m_SupervisorApproval);
                if (objSA is object)
                {
                    if (objSA.Supervisor.UserName.Length > 0 && objSA.Supervisor.UserName.CompareTo(" ") != 0)
                    {
                        result = objSA.Supervisor.Load();
                        if (result.IsSuccess)
                        {
                            if (!objSA.Supervisor.Employee.IsSupervisor)
                            {
                                SetValidationMessage("ebUserName", "This user name does not belong to a supervisor");
                                bValid = false;
                            }
                            else
                            {
                                bool EscrowOverride = objSA.Supervisor.HaveAccRight("CDR/Trade License/Supervisor Approval/Fee Escrow NSF Override");
                                if (!EscrowOverride)
                                {
                                    SetValidationMessage("ebUserName", "This supervisor does not have access right.");
                                    bValid = false;
                                }
                                else
                                {
                                    var sPassword = GetControlValue<string>("ebPassword");
                                    var bMatched = true;

                                    // bMatched starts as true and is only trusted when the
                                    // comparison itself succeeded.
                                    result += objSA.Supervisor.ComparePassword(sPassword, ref bMatched);
                                    if (result.IsSuccess && !bMatched)
                                    {
                                        SetValidationMessage("ebPassword", "Invalid Password");
                                        bValid = false;
                                    }
                                }
                            }
                        }
                    }

                    if (result.IsSuccess)
                    {
                        if (bValid)
                        {
                            // On success the modal closes and passes the name OnFeePaymentSave,
                            // matching the method of that name that commits the payments.
                            result = this.CloseModalView("OnFeePaymentSave");
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Called when [fee payment detail save].
        /// </summary>
        /// <returns>Result</returns>
        public Result OnFeePaymentDetailSave()
        {
            Result result = Result.Success;
            // Reads the escrow grid first. If its state is found and the selection is missing,
            // multiple, fails to load or is inactive, the result is NoDataFound and the window
            // stays open. Without escrow grid state the result stays successful and the window
            // closes towards OnPaymentSave.
            result += GetSelectedEscrowAccount();
            if (!result.IsNoDataFound)
            {
                result += this.CloseModalView("OnPaymentSave");
            }

            return result;
        }

        /// <summary>
        /// Called when [fee payment detail close].
        /// </summary>
        /// <returns>Result</returns>
        public Result OnFeePaymentDetailClose()
        {
            // Closes the detail window and passes OnFeePaymentClose, which pushes the main page
            // back onto the stack.
            return this.CloseModalView("OnFeePaymentClose");
        }

        /// <summary>
        /// Called when [fee payment close].
        /// </summary>
        public void OnFeePaymentClose()
        {
            // Pushing instead of popping makes the main page the top of the stack again, so the
            // next InitialLoad sets up TradeFeePayment.aspx.
            this.AddCurrentPage("TradeFeePayment.aspx");
        }

        /// <summary>
        /// Cleanups the payment data.
        /// </summary>
        private void CleanupPaymentData()
        {
            // Blanks the fields of the in-progress payment that belong to other methods, so a user
            // who switched method does not carry card, check or escrow data into the saved
            // payment.
            IFeePayment feePayment;
            DateTime t;
            IPayment payment;

            if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
            {
                feePayment = (IFeePayment)CompList.GetByID(m_FEEPAYMENT);
                // A missing component or the method None leaves nothing to clean.
                if (feePayment is null || feePayment.PaymentMethod == Welririx.CDR.ApplicationPaymentMethod.None)
                {
                    return;
                }

                // DateTime(1, 1, 1) is the "unset" expiration, which the Year > 1 test in
                // OnPaymentSave does not treat as expired.
                t = new DateTime(1, 1, 1);
                switch (feePayment.PaymentMethod)
                {
                    case Welririx.CDR.ApplicationPaymentMethod.Cash:
                        {
                            feePayment.CardAuthorization = "";
                            feePayment.CardBank = "";
                            feePayment.CardExpirationDate = t;
                            feePayment.CardholderName = "";
                            feePayment.CardNumber = "";
                            feePayment.CardType = "";
                            feePayment.CheckAccountholderName = "";
                            feePayment.CheckIssuingBank = "";
                            feePayment.CheckNumber = "";
                            feePayment.CheckwriterID = "";
                            break;
                        }

                    case Welririx.CDR.ApplicationPaymentMethod.Check:
                        {
                            feePayment.CardAuthorization = "";
                            feePayment.CardBank = "";
                            feePayment.CardExpirationDate = t;
                            feePayment.CardholderName = "";
                            feePayment.CardNumber = "";
                            feePayment.CardType = "";
                            // The CDR path clears the escrow account number but keeps the escrow
                            // account object, while the billing path below sets the account to
                            // null.
                            feePayment.EscrowAccount.AccountNumber = "";
                            break;
                        }

                    case Welririx.CDR.ApplicationPaymentMethod.CreditCard:
                    case Welririx.CDR.ApplicationPaymentMethod.DebitCard:
                        {
                            feePayment.CheckAccountholderName = "";
                            feePayment.CheckIssuingBank = "";
                            feePayment.CheckNumber = "";
                            feePayment.CheckwriterID = "";
                            feePayment.EscrowAccount.AccountNumber = "";
                            break;
                        }

                    case Welririx.CDR.ApplicationPaymentMethod.Escrow:
                        {
                            feePayment.CardAuthorization = "";
                            feePayment.CardBank = "";
                            feePayment.CardExpirationDate = t;
                            feePayment.CardholderName = "";
                            feePayment.CardNumber = "";
                            feePayment.CardType = "";
                            feePayment.CheckAccountholderName = "";
                            feePayment.CheckIssuingBank = "";
                            feePayment.CheckNumber = "";
                            feePayment.CheckwriterID = "";
                            // Escrow keeps its account but zeroes the cached escrow balances in
                            // state, so a later decimal.Parse of them reads 0.
                            SaveStateValue(m_EscrowCurrentBalance, 0);
                            SaveStateValue(m_EscrowAvailableBalance, 0);
                            SaveStateValue(m_EscrowMinimumBalance, 0);
                            break;
                        }

                    // Miscellaneous and any other method are left as they are.
                    default:
                        {
                            return;
                        }
                }
            }
            else
            {
                payment = (IPayment)CompList.GetByID(m_FEEPAYMENT);
                if (payment is object)
                {
                    // Billing methods are matched here by exact string, so only upper-case values
                    // such as CASH are cleaned; other values fall through the switch unchanged.
                    if (payment.Method != "None")
                    {
                        t = new DateTime(1, 1, 1);
                        switch (payment.Method)
                        {
                            case "CASH":
                                {
                                    payment.CardAuthorization = "";
                                    payment.CardBank = "";
                                    payment.CardExpirationDate = t;
                                    payment.CardholderName = "";
                                    payment.CardNumber = "";
                                    payment.CardType = "";
                                    payment.CheckAccountholderName = "";
                                    payment.CheckIssuingBank = "";
                                    payment.CheckNumber = "";
                                    payment.CheckwriterID = "";
                                    payment.EscrowAccount = null;
                                    break;
                                }

                            case "CHECK":
                                {
                                    payment.CardAuthorization = "";
                                    payment.CardBank = "";
                                    payment.CardExpirationDate = t;
                                    payment.CardholderName = "";
                                    payment.CardNumber = "";
                                    payment.CardType = "";
                                    payment.EscrowAccount = null;
                                    break;
                                }

                            case "CREDIT":
                            case "DEBIT":
                                {
                                    payment.CheckAccountholderName = "";
                                    payment.CheckIssuingBank = "";
                                    payment.CheckNumber = "";
                                    payment.CheckwriterID = "";
                                    payment.EscrowAccount = null;
                                    break;
                                }

                            case "ESCROW":
                                {
                                    payment.CardAuthorization = "";
                                    payment.CardBank = "";
                                    payment.CardExpirationDate = t;
                                    payment.CardholderName = "";
                                    payment.CardNumber = "";
                                    payment.CardType = "";
                                    payment.CheckAccountholderName = "";
                                    payment.CheckIssuingBank = "";
                                    payment.CheckNumber = "";
                                    payment.CheckwriterID = "";
                                    SaveStateValue(m_EscrowCurrentBalance, 0);
                                    SaveStateValue(m_EscrowAvailableBalance, 0);
                                    SaveStateValue(m_EscrowMinimumBalance, 0);
                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Backups the old fee pay keys.
        /// </summary>
        /// <returns>OldKeys</returns>
        private Dictionary<string, int> BackupOldFeePayKeys()
        {
            // Maps each list key to its component's current primary key before the save
            // transaction, so RestoreOldFeePayKeys can undo changes to them after a rollback. Each
            // PrimaryKey is cast to int, so a key of another type throws.
            Dictionary<string, int> oldKeys = new Dictionary<string, int>();
            foreach (DictionaryEntry fp in this.m_AllPaymentList)
            {
                oldKeys.Add(fp.Key.ToString(), (int)((IComponent)fp.Value).PrimaryKey);
            }
            return oldKeys;
        }

        /// <summary>
        /// Restores the old fee pay keys.
        /// </summary>
        /// <param name="oldKeys">Oldkeys</param>
        private void RestoreOldFeePayKeys(Dictionary<string, int> oldKeys)
        {
            int oldKey;
            foreach (DictionaryEntry fp in this.m_AllPaymentList)
            {
                // TryGetValue leaves oldKey at 0 for a list key that was not recorded, and keys of
                // 0 or less are skipped, so only recorded positive keys are put back.
                oldKeys.TryGetValue(fp.Key.ToString(), out oldKey);
                if (oldKey > 0)
                {
                    ((IComponent)fp.Value).PrimaryKey = oldKey;
                }
            }
        }

        /// <summary>
        /// Called when [fee billing payment prior save].
        /// </summary>
        /// <returns>Result</returns>
        private Result OnFeeBillingPaymentPriorSave()
        {
            // Billing check before saving. All selected fees must share one billing account. Fees
            // on an account other than the application's current one are paid against that prior
            // account and always ask for confirmation; current-account fees ask only when the
            // balance is over or under.
            Result result = Result.Success;

            decimal dTotalPayment = 0.0m;
            string sConfirmMessage = null;
            var fees = this.m_AllSelectedFeesList.ToList().OfType<IFee>();
            // Counts the distinct account keys among the selected fees. Example: fees on accounts
            // 12, 12 and 15 give 2, which stops here with a message and opens no confirmation.
            var selectedAccountCount = fees.Select(x => x.AccountKey).Distinct().Count();

            // can't pay fees from current and prior accounts
            if (selectedAccountCount > 1)
            {
                result = this.OpenMessageBox(this.LoadLocalString("CannotPayFeesFromCurrentAndPriorAccount"));
            }
            // check if any of the selected fees is non-current account. If it is, set it to be prior billing account
            else if (fees.Any(x => x.AccountKey != x.Application.Account))
            {
                // user must make a payment if paying for prior account fees
                if (this.m_AllPaymentList.ToList().Count == 0)
                {
                    // Prior-account fees need at least one payment; otherwise nothing is saved.
                    return this.OpenMessageBox(this.LoadLocalString("PaymentRequiredForPriorAccountFees"));
                }

                var priorBillingAccount = this.NewComponent<IAccount>();
                // At this point all selected fees share one account, so the first fee's account
                // stands for all of them.
                priorBillingAccount.AccountKey = fees.First().AccountKey;
                result = priorBillingAccount.Load();

                foreach (var p in this.m_AllPaymentList.ToList())
                {
                    // Every billing payment in the list is moved to the prior account before
                    // saving.
                    if (p is IPayment)
                    {
                        ((IPayment)p).Account.AccountKey = priorBillingAccount.AccountKey;
                    }
                }

                dTotalPayment = (decimal)GetStateValue(m_BalanceAmt);
                // Same balance thresholds as elsewhere: below zero is too much, above 0.005 is too
                // little. The wording includes the prior account number, and when neither applies
                // a plain prior-account confirmation is used, so this path always asks.
                if (this.m_AllPaymentList.Count > 0 && dTotalPayment < 0.0m && this.m_TotalSelectedFees != 0.0m)
                {
                    sConfirmMessage = this.LoadLocalString("PayConfirmOverPriorBillingAccount", priorBillingAccount.Number);
                }
                // check if payment amount is under selected amounts
                else if (this.m_AllPaymentList.Count > 0 && dTotalPayment > 0.005m && this.m_TotalSelectedFees != 0.0m)
                {
                    sConfirmMessage = this.LoadLocalString("PayConfirmUnderPriorBillingAccount", priorBillingAccount.Number);
                }
                else
                {
                    sConfirmMessage = this.LoadLocalString("PayFeesForPriorAccount", priorBillingAccount.Number);
                }
            }
            else
            {
                // case: payment not required and overpayment exists
                var cmpTradeLicense = (ITradeLicense)this.CompList.GetByID(m_APTRADE);
                var dOverPayment = 0.0m;
                // With no payments, fees selected and an overpayment balance present, the user
                // must still enter a payment.
                cmpTradeLicense.Application.GetOverpaymentBalance(ref dOverPayment, Welririx.CDR.CDRProductFamily.TradeLicense);
                if (this.m_AllPaymentList.Count == 0 && this.m_TotalSelectedFees != 0.0m && dOverPayment != 0.0m)
                {
                    return this.OpenMessageBox(this.LoadLocalString("PaymentRequiredNotOnlyOverpayment"));
                }

                dTotalPayment = (decimal)GetStateValue(m_BalanceAmt);
                if (this.m_AllPaymentList.Count > 0 && dTotalPayment < 0.0m && this.m_TotalSelectedFees != 0.0m)
                {
                    sConfirmMessage = this.LoadLocalString("PayConfirmOver");
                }
                else if (this.m_AllPaymentList.Count > 0 && dTotalPayment > 0.005m && this.m_TotalSelectedFees != 0.0m)
                {
                    sConfirmMessage = this.LoadLocalString("PayConfirmUnder");
                }
                else if (!this.CheckEscrowPaymentApproval())
                {
                    // A balanced current-account selection skips confirmation: it saves at once,
                    // or opens supervisor approval first when an escrow payment needs it.
                    result = this.OnFeePaymentSave();
                }
                else
                {
                    result = this.OpenSupervisorApprovalWindow();
                }
            }

            if (result.IsSuccess && sConfirmMessage is object && sConfirmMessage.Length > 0)
            {
                // The answers from this Yes/No/Cancel box go to OnConfirmBillingMessageBoxClosed.
                this.OpenMessageBox(sConfirmMessage, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.YesNoCancel, "Pay Fee Confirm Message", "", this.OnConfirmBillingMessageBoxClosed, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton.Yes, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton.No, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton.Cancel);
            }

            return result;
        }

        /// <summary>
        /// Called when [confirm billing message box closed].
        /// </summary>
        /// <param name="args">Args</param>
        /// <returns>Result</returns>
        public Result OnConfirmBillingMessageBoxClosed(params object[] args)
        {
            // Yes saves, or asks for supervisor approval first; Cancel pushes the main page back
            // onto the stack; No does nothing.
            Result result = Result.Success;

            string sValue = "";
            if (args is object && args.Length > 0)
            {
                sValue = args[0].ToString();
                if (sValue == Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton.Yes.ToString())
                {
                    if (!CheckEscrowPaymentApproval())
                    {
                        result = this.OnFeePaymentSave();
                    }
                    else
                    {
                        result = this.OpenSupervisorApprovalWindow();
                    }
                }
                else if (sValue == Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton.Cancel.ToString())
                {
                    this.OnModalWindowClose();
                }
            }

            return result;
        }

        /// <summary>
        /// Called when [fee payment save].
        /// </summary>
        /// <returns>Result</returns>
        public Result OnFeePaymentSave()
        {
            Result result = Result.Success;

            // Commits everything in one transaction named PayFee: reload the license, apply the
            // payments, stamp the last activity time and update, then commit and advance the
            // license's state. Any failure or exception rolls back and restores the payment
            // primary keys.
            ITradeLicense cmpTradeLicense = (ITradeLicense)CompList.GetByID(m_APTRADE);
            if (cmpTradeLicense is object)
            {
                // The keys are backed up before the transaction starts, so any change made to them
                // during a failed attempt can be undone.
                var oldKeys = BackupOldFeePayKeys();
                result = cmpTradeLicense.BeginTransaction("PayFee");
                if (result.IsSuccess)
                {
                    try
                    {
                        // The license is reloaded inside the transaction before the payments are
                        // applied.
                        result = cmpTradeLicense.LoadByKey();
                        if (result.IsSuccess)
                        {
                            if (result.IsSuccess && result.IsSuccess)
                            {
                                result += this.SaveRegularPayments();
                            }
                        }

                        if (result.IsSuccess)
                        {
                            cmpTradeLicense.LastActivityDateTime = ServerApplication.GetDateNow();
                            result += cmpTradeLicense.Update();
                        }

                        if (result.IsSuccess)
                        {
                            result += cmpTradeLicense.CommitTransaction("PayFee");
                            // ProcessNextState runs only after a successful commit whose code is
                            // not NoDataFound.
                            if (result.IsSuccess && result.Code != Result.NoDataFound.Code)
                            {
                                result += cmpTradeLicense.ProcessNextState();
                            }

                            if (result.IsSuccess)
                            {
                                var licenseKey = cmpTradeLicense.TradeLicenseKey;

                                // On success all components are dropped and the view closes with
                                // Save.
                                this.CompList.Clear();
                                return this.CloseView(true, "Save");
                            }
                        }
                        else
                        {
                            result += cmpTradeLicense.RollBackTransaction("PayFee");
                            RestoreOldFeePayKeys(oldKeys);
                            // Code NoPaymentEntered corresponds to
                            // customer declining to enter a payment
                            if (result.Code == CDRCommonApplet.CDRFeePayAppletBase.ResultCodesApplet.NoPaymentEntered)
                            {
                                // A missing payment is not reported as an error: after the
                                // rollback the result is reset to a new Result, because
                                // SaveRegularPayments has already shown its message.
                                result = new Result();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        result += cmpTradeLicense.RollBackTransaction("PayFee");
                        RestoreOldFeePayKeys(oldKeys);
                        OpenErrorBox(ex);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Saves the regular payments.
        /// </summary>
        /// <returns>Result</returns>
        private Result SaveRegularPayments()
        {
            // Builds the payer and calls ApplyRegularPayments and PaySelectedAtCostFees on the
            // license. It runs inside the transaction that OnFeePaymentSave opens.
            Result result = Result.Success;
            decimal dOverPayment = 0.0m;
            var saveregularpayment = true;
            bool bDiscount = (bool)GetStateValue(m_DiscountCheck);
            string strContactType = (string)GetStateValue(m_ContactType);
            var objApplicant = (ILicenseContact)ServerApplication.NewComponent("Welririx.CDR.TradeLicense.LicenseContact", null, CurrentUser);
            var objTradeLicense = (ITradeLicense)CompList.GetByID(m_APTRADE);
            var objSA = (ISupervisorApproval)CompList.GetByID(m_SupervisorApproval);
            var objContact = (IContact)ServerApplication.NewComponent("Welririx.Resources.Contact", null, CurrentUser);
            if (objTradeLicense is object && objApplicant is object && objContact is object && objSA is object)
            {
                if (objTradeLicense is object && objTradeLicense.Application.ApplicationKey > 1)
                {
                    // The overpayment balance is read only for a real application (key above 1).
                    objTradeLicense.Application.GetOverpaymentBalance(ref dOverPayment, Welririx.CDR.CDRProductFamily.TradeLicense);
                }

                if (strContactType is object)
                {
                    // Only one of the two payer objects gets a key: the contact receives the
                    // licensee's contact key from state, or the applicant receives the selected
                    // applicant key. The other object stays blank.
                    if (strContactType.ToUpper() == "LICENSEE")
                    {
                        objContact.ContactKey = (int)GetStateValue(m_ContactKey);
                    }
                    else
                    {
                        objApplicant.ApplicantKey = (int)GetStateValue(m_ApplicantKey);
                    }
                }

                // Payments are applied when any payment, an overpayment balance or a negative fee
                // (the discount flag) exists, and only when fees are selected.
                if (m_AllPaymentList.Count > 0 || dOverPayment != 0.0m || bDiscount == true)
                {
                    if (m_AllSelectedFeesList.Count > 0)
                    {
                        result = objTradeLicense.ApplyRegularPayments(objContact, objApplicant, this.m_AllPaymentList, this.m_AllSelectedFeesList, objSA);
                    }
                }
                else if (m_TotalSelectedFees > 0.0m && m_AllSelectedFeesList.Count > 0)
                {
                    // Example: fees totalling 120 with no payment, no overpayment and no discount
                    // report NoPaymentEntered. Selected fees totalling zero or less with nothing
                    // entered reach neither branch and pass with success.
                    OpenMessageBox("There are no payments entered");
                    saveregularpayment = false;
                    result = new Result(CDRCommonApplet.CDRFeePayAppletBase.ResultCodesApplet.NoPaymentEntered, ResultSeverity.Error, "SaveRegularPayment(): no payment entered.");
                }

                if (result.IsSuccess)
                {
                    // At-cost fees are paid only when some are selected and the application's
                    // deposit total is not zero.
                    if (saveregularpayment == true && m_AllAtCostFeesList.Count > 0 && objTradeLicense.Application.TotalDeposits != 0.0m)
                    {
                        result = objTradeLicense.PaySelectedAtCostFees(objContact, objApplicant, this.m_AllAtCostFeesList);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Confirms the payment.
        /// </summary>
        /// <returns>Result</returns>
        public Result ConfirmPayment()
        {
            // Handler for the pay action. It needs at least one selected regular or at-cost fee
            // and a valid payee. Billing users go through OnFeeBillingPaymentPriorSave; others go
            // through the escrow overpayment check and the balance-based confirmation.
            Result result = Result.Success;

            decimal dTotalPayment = 0.0m;
            ITradeLicense cmpTradeLicense = (ITradeLicense)CompList.GetByID(m_APTRADE);
            if (this.m_AllSelectedFeesList.Count > 0 || m_AllAtCostFeesList.Count > 0)
            {
                // GetSelectedApplicant also refreshes the payee keys in state. NoDataFound (no
                // applicant row, or no license) stops here after its own message.
                result = GetSelectedApplicant();
                if (result.Code != Result.NoDataFound.Code)
                {
                    if (CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                    {
                        result = this.OnFeeBillingPaymentPriorSave();
                    }
                    else if (CheckEscrowOverpayment())
                    {
                        // Escrow payments may not exceed the selected fees plus the overpayment
                        // balance; CheckEscrowOverpayment applies that rule.
                        this.OpenMessageBox("Escrow payments and overpayments cannot be more than the selected fees");
                    }
                    else
                    {
                        // check to ensure that the payment amount = total amount of all selected fees
                        dTotalPayment = (decimal)GetStateValue(m_BalanceAmt);

                        // Pay Confirm Logic updates for Atcost fees
                        if ((dTotalPayment == 0.0m && m_TotalSelectedFees != 0.0m)
                              || (m_TotalSelectedAtCostFees != 0.0m && cmpTradeLicense.Application.TotalDeposits > 0.0m))
                        {
                            // Saves at once when the balance is exactly zero with fees selected,
                            // or when at-cost fees are selected and deposits are positive.
                            // Example: fees 100 and payments 100 give balance 0, so the save
                            // starts here.
                            if (!CheckEscrowPaymentApproval())
                            {
                                result = this.OnFeePaymentSave();
                            }
                            else
                            {
                                result = this.OpenSupervisorApprovalWindow();
                            }
                        }
                        else if (m_TotalSelectedAtCostFees != 0.0m && cmpTradeLicense.Application.TotalDeposits == 0.0m)
                        {
                            // Selected at-cost fees with no deposit total cannot be paid.
                            OpenMessageBox("No deposit balance available. Cannot pay atcost fees");
                        }
                        else
                        {
                            string strTemp = null;
                            if (ServerApplication.Strings is object)
                            {
                                // Otherwise the user confirms an over- or underpayment in a
                                // Yes/No/Cancel box, which OnConfirmMessageBoxClosed handles.
                                if (dTotalPayment < 0.0m)
                                {
                                    result = ServerApplication.Strings.LoadLocalString(ref strTemp, this, "PayConfirmOver");
                                }
                                else if (dTotalPayment > 0.005m)
                                {
                                    result = ServerApplication.Strings.LoadLocalString(ref strTemp, this, "PayConfirmUnder");
                                }
                            }

                            if (result.IsSuccess && strTemp is object && strTemp.Length > 0)
                            {
                                this.OpenMessageBox(strTemp, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.YesNoCancel, "Pay Fee Confirm Message", "", this.OnConfirmMessageBoxClosed, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton.Yes, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton.No, Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton.Cancel);
                            }
                        }
                    }
                }
            }
            else
            {
                // With no fees of either kind selected, only a message is shown.
                string strTemp = null;
                result = ServerApplication.Strings.LoadLocalString(ref strTemp, this, "NoSelectedFees");
                OpenMessageBox(strTemp);
            }

            return result;
        }

        /// <summary>
        /// Opens the supervisor approval window.
        /// </summary>
        /// <returns>Result</returns>
        public Result OpenSupervisorApprovalWindow()
        {
            Result result = Result.Success;
            // The approval page is pushed onto the navigation stack before its window opens.
            // OnApproval later closes this window towards OnFeePaymentSave once the supervisor
            // checks pass.
            AddCurrentPage("TradeFeeSupervisor.aspx");
            result = OpenModalWindow(this.PagePath + "/TradeFeeSupervisor.aspx", 600, 600, "Supervisor Approval");

            return result;
        }

        /// <summary>
        /// Called when [confirm message box closed].
        /// </summary>
        /// <param name="args">Args</param>
        /// <returns>Result</returns>
        public Result OnConfirmMessageBoxClosed(params object[] args)
        {
            // Non-billing counterpart of OnConfirmBillingMessageBoxClosed, with the same handling
            // of Yes, Cancel and No.
            Result result = Result.Success;

            string sValue = "";
            if (args is object && args.Length > 0)
            {
                sValue = args[0].ToString();
                if (sValue == CmdShowMessageBox.MessageBoxButton.Yes.ToString())
                {
                    if (!CheckEscrowPaymentApproval())
                    {
                        result = this.OnFeePaymentSave();
                    }
                    else
                    {
                        result = this.OpenSupervisorApprovalWindow();
                    }
                }
                else if (sValue == CmdShowMessageBox.MessageBoxButton.Cancel.ToString())
                {
                    this.OnModalWindowClose();
                }
            }

            return result;
        }

        /// <summary>
        /// Called when [pay fee confirm yes].
        /// </summary>
        /// <returns>Result</returns>
        public Result OnPayFeeConfirmOK()
        {
            // When no escrow approval is needed the modal closes and passes
            // OnFeeBillingPaymentPriorSave, so the billing checks run again; otherwise the
            // supervisor window opens.
            Result result = Result.Success;
            if (!CheckEscrowPaymentApproval())
            {
                result = this.CloseModalView("OnFeeBillingPaymentPriorSave");
            }
            else
            {
                result = this.OpenSupervisorApprovalWindow();
            }

            return result;
        }

        /// <summary>
        /// Called when [pay fee confirm no].
        /// </summary>
        /// <returns>Result</returns>
        public Result OnPayFeeConfirmCancel()
        {
            // Closes the modal and passes OnModalWindowClose, which puts the main page back on top
            // of the stack.
            return this.CloseModalView("OnModalWindowClose");
        }

        /// <summary>
        /// Called when [modal window close].
        /// </summary>
        public void OnModalWindowClose()
        {
            this.AddCurrentPage("TradeFeePayment.aspx");
        }

        /// <summary>
        /// Checks the escrow payment approval.
        /// </summary>
        /// <returns>bool</returns>
        private bool CheckEscrowPaymentApproval()
        {
            // Returns true when an escrow payment exceeds its account's available balance and the
            // CDR configuration requires approval for escrow payments of this product family. The
            // accounts that fall short are gathered in the escrow account collection for the
            // approval step.
            Result result = Result.Success;
            bool bApprovalRequired = false;

            ComponentList componentList = (ComponentList)GetStateValue(m_AllPayments);
            IEscrowAccountCollection objEAC = (IEscrowAccountCollection)CompList.GetByID(m_EscrowAccountCollection);

            if (objEAC is object && componentList is object && componentList.Count > 0)
            {
                // The collection is emptied first, so it holds only accounts that fall short for
                // the current payments.
                objEAC.Clear();
                foreach (DictionaryEntry item in componentList)
                {
                    if (CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                    {
                        var objBillingPayment = ServerApplication.NewComponent<IPayment>(CurrentUser);
                        if (objBillingPayment is object)
                        {
                            objBillingPayment = (Welririx.Billing.IPayment)item.Value;
                            if (objBillingPayment is object && objBillingPayment.Method.ToUpper() == "ESCROW")
                            {
                                IEscrowAccount escrowAccount = (IEscrowAccount)ServerApplication.NewComponent("Welririx.Resources.EscrowAccount", null, CurrentUser);
                                if (escrowAccount is object)
                                {
                                    escrowAccount.AccountNumber = objBillingPayment.EscrowAccount.AccountNumber;
                                    result += escrowAccount.LoadByID();
                                    // Example: a payment of 500 on an account with 300 available
                                    // sets the flag and adds that account. A payment of 300 on the
                                    // same account does not, because the test is strictly greater.
                                    if (result.IsSuccess && objBillingPayment.Amount > escrowAccount.AvailableBalance)
                                    {
                                        bApprovalRequired = true;
                                        result += objEAC.Add(escrowAccount);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        var objFeePayment = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);
                        if (objFeePayment is object)
                        {
                            objFeePayment = (IFeePayment)item.Value;
                            if (objFeePayment is object && objFeePayment.PaymentMethod == ApplicationPaymentMethod.Escrow)
                            {
                                IEscrowAccount escrowAccount = (IEscrowAccount)ServerApplication.NewComponent("Welririx.Resources.EscrowAccount", null, CurrentUser);
                                if (escrowAccount is object)
                                {
                                    escrowAccount.AccountNumber = objFeePayment.EscrowAccount.AccountNumber;
                                    result += escrowAccount.LoadByID();
                                    if (result.IsSuccess && objFeePayment.PaymentAmount > escrowAccount.AvailableBalance)
                                    {
                                        bApprovalRequired = true;
                                        result += objEAC.Add(escrowAccount);
                                    }
                                }
                            }
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    // When every load succeeded, the filled collection is added back to CompList
                    // under its ID.
                    CompList.Add(objEAC, m_EscrowAccountCollection);
                }
            }

            // approval not needed if PayWithEscrowRequiresApproval setting is disabled
            if (bApprovalRequired)
            {
                var config = (Welririx.Core.ConfigurationNew.Derived.CDR.CDRConfig)ServerApplication.ConfigContext.GetConfig("CDR");
                var license = (ITradeLicense)CompList.GetByID(m_APTRADE);
                // A missing configuration keeps the requirement. Only a configuration stating that
                // approval is not required for this product family clears it.
                if (config != null && !config.PayWithEscrowRequiresApproval(license.Application.CDRProductFamily))
                {
                    bApprovalRequired = false;
                }
            }

            return bApprovalRequired;
        }

        /// <summary>
        /// Checks the escrow overpayment.
        /// </summary>
        /// <returns>bool</returns>
        private bool CheckEscrowOverpayment()
        {
            // Adds up the escrow payments and returns true when they exceed the selected fees plus
            // the overpayment balance. Items are read as IFeePayment. Example: fees 100,
            // overpayment -30 and escrow 80: 100 + -30 = 70 < 80, so true. With escrow 70 the
            // result is false.
            Result result = Result.Success;
            bool bOverpayment = false;
            decimal dTotalEscrowAmount = 0.0m;
            decimal dTotalOverPayment = 0.0m;
            ComponentList componentList = (ComponentList)GetStateValue(m_AllPayments);
            ITradeLicense objTradeLicense = (ITradeLicense)CompList.GetByID(m_APTRADE);
            objTradeLicense.Application.GetOverpaymentBalance(ref dTotalOverPayment, CDRProductFamily.TradeLicense);

            if (componentList is object && componentList.Count > 0)
            {
                foreach (DictionaryEntry item in componentList)
                {
                    var objFeePayment = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);
                    if (objFeePayment is object)
                    {
                        objFeePayment = (IFeePayment)item.Value;
                        if (objFeePayment is object && objFeePayment.PaymentMethod == ApplicationPaymentMethod.Escrow)
                        {
                            dTotalEscrowAmount += objFeePayment.PaymentAmount;
                        }
                    }
                }
            }

            // Without escrow payments (total 0) the result is never an overpayment.
            if (dTotalEscrowAmount > 0 && m_TotalSelectedFees + dTotalOverPayment < dTotalEscrowAmount)
            {
                bOverpayment = true;
            }

            return bOverpayment;
        }

        /// <summary>
        /// Gets the selected applicant.
        /// </summary>
        /// <returns>Result</returns>
        private Result GetSelectedApplicant()
        {
            // Copies the payee choice into state. Licensee sets the applicant to 1 and the contact
            // to the licensee's contact, keeping the previous values in the _old keys; otherwise
            // the applicant key comes from the selected gApplicants row.
            Result result = Result.Success;
            string sContactType = (string)GetControlValue("ddbContactType");
            if (sContactType is object)
            {
                SaveStateValue(m_ContactType, sContactType);
                if (sContactType.ToUpper() == "LICENSEE")
                {
                    var objTL = (ITradeLicense)CompList.GetByID(m_APTRADE);
                    if (objTL is object)
                    {
                        SaveStateValue(m_ApplicantKey_old, GetStateValue(m_ApplicantKey));
                        SaveStateValue(m_ApplicantKey, 1);
                        SaveStateValue(m_ContactKey_old, GetStateValue(m_ContactKey));
                        SaveStateValue(m_ContactKey, objTL.Licensee.ContactKey);
                    }
                    else
                    {
                        SaveStateValue(m_ApplicantKey, 1);
                        SaveStateValue(m_ContactKey, 1);
                        // Without a license both keys fall back to 1, and NoDataFound tells
                        // callers to stop.
                        result = Result.NoDataFound;
                    }
                }
                else
                {
                    string sName = "gApplicants";
                    if (sName is object)
                    {
                        var GrdState = GetControlValueContaining(sName) as GridState;
                        if (GrdState is object)
                        {
                            if (GrdState.SelectedRows.Count > 0)
                            {
                                // With several selected rows each one is visited, and the last
                                // applicant key found wins.
                                foreach (GridState.GridRow row in GrdState.SelectedRows)
                                {
                                    // Get the cell with the primary key value.
                                    foreach (GridState.GridCell cell in row.Cells)
                                    {
                                        if (cell.Column.ID is object)
                                        {
                                            // The key cell is the one bound to "ApplicantKey", the
                                            // same string as m_ApplicantKey. int.Parse throws on a
                                            // non-numeric cell value.
                                            if (cell.Column.Bind.CompareTo(m_ApplicantKey) == 0)
                                            {
                                                int nApplicantKey = int.Parse(cell.Value.ToString());
                                                // The old key is replaced only when the selection
                                                // really changes, which keeps the comparison in
                                                // OngApplicantsSelect meaningful.
                                                if ((int)GetStateValue(m_ApplicantKey) != nApplicantKey)
                                                {
                                                    SaveStateValue(m_ApplicantKey_old, GetStateValue(m_ApplicantKey));
                                                    SaveStateValue(m_ApplicantKey, nApplicantKey);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With no selected row the user is told, both keys are reset to 1,
                                // and NoDataFound is returned.
                                string strTemp = "";
                                result = ServerApplication.Strings.LoadLocalString(ref strTemp, this, "NoSelectedLicenseContact");
                                OpenMessageBox(strTemp);
                                SaveStateValue(m_ApplicantKey, 1);
                                SaveStateValue(m_ContactKey, 1);
                                result = Result.NoDataFound;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes the escrow account.
        /// </summary>
        /// <returns>Result</returns>
        private Result DeleteEscrowAccount()
        {
            // Removes every escrow payment from the payment list after the user agreed to drop
            // them, then reloads the matching grid and the totals.
            Result returnResult = Result.Success;

            // If the contact type has changed, delete all previous escrow accounts.
            if (m_AllPaymentList is object && m_AllPaymentList.Count > 0)
            {
                int nEscrow = 0;
                int nDelCtr = 0;

                if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                {
                    foreach (DictionaryEntry item in m_AllPaymentList)
                    {
                        IFeePayment objFeePayment = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);
                        if (objFeePayment is object)
                        {
                            objFeePayment = (IFeePayment)item.Value;
                            if (objFeePayment is object)
                            {
                                if (objFeePayment.PaymentMethod == ApplicationPaymentMethod.Escrow)
                                {
                                    // The first pass only counts the escrow payments, so the
                                    // removal loop below knows how many to take out.
                                    nEscrow++;
                                }
                            }
                        }
                    }

                    if (nEscrow > 0)
                    {
                        // Each removal ends the foreach with break, because enumeration cannot
                        // continue over a collection that has just changed. The outer loop then
                        // starts a new scan until as many escrow payments as were counted are
                        // gone. Example: three escrow payments take three scans.
                        while (nDelCtr < nEscrow)
                        {
                            foreach (DictionaryEntry item in m_AllPaymentList)
                            {
                                IFeePayment objFeePayment = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);
                                if (objFeePayment is object)
                                {
                                    objFeePayment = (IFeePayment)item.Value;
                                    if (objFeePayment is object)
                                    {
                                        if (objFeePayment.PaymentMethod == ApplicationPaymentMethod.Escrow)
                                        {
                                            m_AllPaymentList.Remove(objFeePayment, objFeePayment.PaymentKey.ToString());
                                            // The list is written back to state after each
                                            // removal.
                                            this.SaveStateValue(m_AllPayments, m_AllPaymentList);
                                            nDelCtr += 1;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    LoadPaymentGrid();
                }
                else
                {
                    foreach (DictionaryEntry item in m_AllPaymentList)
                    {
                        var objBillingPayment = (IPayment)ServerApplication.NewComponent("Welririx.Billing.Payment", null, CurrentUser);
                        if (objBillingPayment is object)
                        {
                            objBillingPayment = (Welririx.Billing.IPayment)item.Value;
                            if (objBillingPayment is object)
                            {
                                if (objBillingPayment.Method.ToUpper() == "ESCROW")
                                {
                                    nEscrow++;
                                }
                            }
                        }
                    }

                    if (nEscrow > 0)
                    {
                        while (nDelCtr < nEscrow)
                        {
                            foreach (DictionaryEntry item in m_AllPaymentList)
                            {
                                var objBillingPayment = (IPayment)ServerApplication.NewComponent("Welririx.Billing.Payment", null, CurrentUser);
                                if (objBillingPayment is object)
                                {
                                    objBillingPayment = (Welririx.Billing.IPayment)item.Value;
                                    if (objBillingPayment is object)
                                    {
                                        if (objBillingPayment.Method.ToUpper() == "ESCROW")
                                        {
                                            m_AllPaymentList.Remove(objBillingPayment, objBillingPayment.PaymentKey.ToString());
                                            this.SaveStateValue(m_AllPayments, m_AllPaymentList);
                                            nDelCtr += 1;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    LoadBillingPaymentGrid();
                }
            }

            // Totals are recomputed even when there was nothing to delete.
            this.SetTotalFields();
            return returnResult;
        }

        /// <summary>
        /// Gets the selected escrow account.
        /// </summary>
        /// <returns>Result</returns>
        private Result GetSelectedEscrowAccount()
        {
            // Reads the escrow grid on the payment detail page. Exactly one row must be selected.
            // Its account number and minimum balance are read from the cells, the account is
            // loaded again, and its current and available balances go into state for
            // OnPaymentSave.
            Result result = Result.Success;
            string sName = "gEscrowAccount";
            if (sName is object)
            {
                var GrdState = (GridState)GetControlValueContaining(sName);
                if (GrdState is object)
                {
                    // With more than one row selected, the escrow state is reset and NoDataFound
                    // keeps the detail window open.
                    if (GrdState.SelectedRows.Count > 1)
                    {
                        OpenMessageBox("Cannot choose multiple Escrow accounts.");
                        SaveStateValue(m_EscrowAccountID, 1);
                        SaveStateValue(m_EscrowCurrentBalance, 0);
                        SaveStateValue(m_EscrowAvailableBalance, 0);
                        SaveStateValue(m_EscrowMinimumBalance, 0);
                        result = Result.NoDataFound;
                    }
                    else if (GrdState.SelectedRows.Count == 1)
                    {
                        string accountId = "";
                        foreach (GridState.GridRow row in GrdState.SelectedRows)
                        {
                            foreach (GridState.GridCell cell in row.Cells)
                            {
                                if (cell.Column.ID is object)
                                {
                                    // The cells are found by their column Bind: AccountNumber for
                                    // the account and MinimumAccountBalanceValue for the minimum
                                    // balance.
                                    if (cell.Column.Bind.CompareTo("AccountNumber") == 0)
                                    {
                                        accountId = cell.Value.ToString();
                                        SaveStateValue(m_EscrowAccountID, cell.Value.ToString());
                                    }

                                    if (cell.Column.Bind.CompareTo("MinimumAccountBalanceValue") == 0)
                                    {
                                        SaveStateValue(m_EscrowMinimumBalance, cell.Value.ToString());
                                    }
                                }
                            }
                        }

                        IEscrowAccount escrowAccount = (IEscrowAccount)ServerApplication.NewComponent("Welririx.Resources.EscrowAccount", null, CurrentUser);
                        escrowAccount.AccountNumber = accountId;
                        result += escrowAccount.LoadByID();
                        if (result.IsSuccess)
                        {
                            SaveStateValue(m_EscrowAccountID, escrowAccount.AccountNumber);
                            // The balances are stored as strings; OnPaymentSave parses the current
                            // balance back.
                            SaveStateValue(m_EscrowCurrentBalance, escrowAccount.AccountBalance.ToString());
                            SaveStateValue(m_EscrowAvailableBalance, escrowAccount.AvailableBalance.ToString());

                            // An account that loads but is not Active still has its balances
                            // stored, but NoDataFound blocks the payment.
                            if (escrowAccount.AccountStatus != EscrowAccountStatus.Active)
                            {
                                OpenMessageBox("Cannot add payment. Escrow account is not Active.");
                                result = Result.NoDataFound;
                            }
                        }
                        else
                        {
                            OpenMessageBox("Failed to load escrow account");
                            result = Result.NoDataFound;
                        }
                    }
                    else
                    {
                        OpenMessageBox("Select an escrow account.");
                        SaveStateValue(m_EscrowAccountID, 1);
                        SaveStateValue(m_EscrowCurrentBalance, 0);
                        SaveStateValue(m_EscrowAvailableBalance, 0);
                        SaveStateValue(m_EscrowMinimumBalance, 0);
                        result = Result.NoDataFound;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the fee grid data.
        /// </summary>
        /// <param name="dsFeeData">The DS fee data.</param>
        /// <returns>Result</returns>
        private Result LoadFeeGridData(DataSet dsFeeData)
        {
            // Uses the grid control when it is on the page and falls back to its posted GridState.
            // Only the first table of the data set is used, and a data set with no tables adds
            // nothing.
            Result result = Result.Success;

            string sName = "gFeePayGrid";
            var grd = (Grid)FindControl(sName);
            if (grd is object)
            {
                if (dsFeeData.Tables.Count > 0)
                {
                    DataTable TempTable = dsFeeData.Tables[0];
                    grd.AddData(TempTable);
                }
            }
            else
            {
                var GrdState = (GridState)GetControlValue(sName);
                if (GrdState is object)
                {
                    if (dsFeeData.Tables.Count > 0)
                    {
                        DataTable TempTable = dsFeeData.Tables[0];
                        GrdState.AddData(TempTable);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the fees.
        /// </summary>
        /// <returns>Result</returns>
        private Result LoadFees()
        {
            Result result = Result.Success;
            DataSet dsFeeData;

            ITradeLicense objTL = (ITradeLicense)CompList.GetByID(m_APTRADE);
            // Fees are fetched only for an application whose key is above 1.
            if (objTL is object && objTL.Application.ApplicationKey > 1)
            {
                result = objTL.Application.GetUnpaidFees(out dsFeeData, Welririx.CDR.CDRProductFamily.TradeLicense);
                if (result.IsSuccess)
                {
                    result = LoadFeeGridData(dsFeeData);
                }

                // At-cost fees are loaded only after the regular fees succeeded, reusing the same
                // DataSet variable.
                if (result.IsSuccess)
                {
                    //AtCost Fees
                    result = objTL.Application.GetUnpaidAtCostFees(ref dsFeeData, CDRProductFamily.TradeLicense);
                    if (result.IsSuccess)
                    {
                        result = LoadAtCostFeeGridData(dsFeeData);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the selected fees.
        /// </summary>
        /// <returns>Result</returns>
        private Result GetSelectedFees()
        {
            // Billing users go to GetSelectedFeesBilling, which also enforces a single billing
            // account. Otherwise the selected fee list and total are rebuilt from the selected
            // rows of gFeePayGrid.
            Result result = Result.Success;

            if (CurrentUser.HasPurchasedServerLicense("CDR Billing"))
            {
                result = GetSelectedFeesBilling();
            }
            else
            {
                string sName = "gFeePayGrid";
                if (sName is object)
                {
                    var GrdState = GetControlValue(sName) as GridState;
                    if (GrdState is object)
                    {
                        m_AllSelectedFeesList.Clear();
                        m_AllSrcBudgetFeesList.Clear();
                        // Clearing before refilling keeps the total equal to the current
                        // selection; with no rows selected both end up empty and zero.
                        m_TotalSelectedFees = 0.0m;

                        // get at least a single row that has been selected
                        if (GrdState.SelectedRows.Count > 0)
                        {
                            foreach (GridState.GridRow aRow in GrdState.SelectedRows)
                            {
                                IFee selectedFee = (IFee)ServerApplication.NewComponent("Welririx.CDR.Fee", null, CurrentUser);
                                // Passing 0 counts every fee in the total, whatever its account.
                                result += FillFeeInfoFromGridRow(aRow, selectedFee, 0);
                                if (result.IsSuccess)
                                {
                                    if (m_AllSelectedFeesList is object && m_AllSrcBudgetFeesList is object)
                                    {
                                        selectedFee.CDRProductFamily = Welririx.CDR.CDRProductFamily.TradeLicense;
                                        // Fees are keyed by application fee key string, and a fee
                                        // whose fill failed is not added.
                                        m_AllSelectedFeesList.Add(selectedFee, selectedFee.ApplicationFeeKey.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Billing version of GetSelectedFees. The account of the fees selected before this click
        /// is remembered; fees from any other account stay out of the list and the total, their
        /// rows are unselected and a message explains why. Example: a fee on account 12 is already
        /// selected and the user ticks a fee on account 15, so that fee is skipped and its row
        /// unticked.
        /// </summary>
        private Result GetSelectedFeesBilling()
        {
            var result = Result.Success;
            string gridName = "gFeePayGrid";
            var existingAccountKey = 0;
            var haveDifferentAccounts = false;
            IList differentAccounts = new List<int>();

            // set existing fees account
            if (this.m_AllSelectedFeesList is object)
            {
                var existingFees = (this.m_AllSelectedFeesList.ToList()).OfType<IFee>();
                if (existingFees.Count() > 0)
                {
                    // The first previously selected fee's account becomes the reference. With
                    // nothing selected before, it stays 0 and every account is accepted, which
                    // leaves OnFeeBillingPaymentPriorSave to reject a mix of accounts.
                    existingAccountKey = existingFees.First().AccountKey;
                }
            }

            // Only a posted GridState is processed; otherwise the lists and total stay as they
            // were.
            if (GetControlValue(gridName) is GridState grid)
            {
                m_AllSelectedFeesList.Clear();
                m_AllSrcBudgetFeesList.Clear();
                m_TotalSelectedFees = 0.0m;

                // get at least a single row that has been selected
                if (grid.SelectedRows.Count > 0)
                {
                    foreach (GridState.GridRow row in grid.SelectedRows)
                    {
                        var fee = (IFee)ServerApplication.NewComponent("Welririx.CDR.Fee", null, CurrentUser);
                        result += FillFeeInfoFromGridRow(row, fee, existingAccountKey);
                        if (result.IsSuccess)
                        {
                            if (this.m_AllSelectedFeesList is object && m_AllSrcBudgetFeesList is object)
                            {
                                if (existingAccountKey == 0 || fee.AccountKey == existingAccountKey)
                                {
                                    fee.CDRProductFamily = Welririx.CDR.CDRProductFamily.TradeLicense;
                                    this.m_AllSelectedFeesList.Add(fee, fee.ApplicationFeeKey.ToString());
                                }
                            }

                            if (existingAccountKey > 0 && fee.AccountKey != existingAccountKey)
                            {
                                haveDifferentAccounts = true;
                                differentAccounts.Add(fee.ApplicationFeeKey);
                            }
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    if (haveDifferentAccounts)
                    {
                        foreach (var key in differentAccounts)
                        {
                            // Rows are unselected after the loop, once every row has been checked.
                            grid.SelectRowByKey(key, false);
                        }

                        result = this.OpenMessageBox(this.LoadLocalString("CannotPayFeesFromCurrentAndPriorAccount"));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fills the fee info from grid row.
        /// </summary>
        /// <param name="aRow">Arow</param>
        /// <param name="objFee">Objfee</param>
        /// <param name="selectedFeeBillingAccountKey">Billing account key of the already selected fees, or 0</param>
        /// <returns>Result</returns>
        private Result FillFeeInfoFromGridRow(GridState.GridRow aRow, IFee objFee, int selectedFeeBillingAccountKey)
        {
            // Fills a fee from the cells of a grid row, loads it, and adds its balance to
            // m_TotalSelectedFees when its account matches selectedFeeBillingAccountKey or that
            // key is 0. The fee's TotalAmount is set in both cases.
            Result result = Result.Success;
            string sTemp = "";

            if (objFee is object)
            {
                // Loop through all the cells in the selected Row.
                foreach (GridState.GridCell cell in aRow.Cells)
                {
                    // Get the feekey for each row selected.
                    if (cell.Column.ID is object)
                    {
                        // Cells are matched by the Bind string of their column. The displayed
                        // TotalAmount cell is skipped because the amount is recomputed below.
                        if (cell.Column.Bind.CompareTo("Fee.ApplicationFeeKey") == 0)
                        {
                            objFee.ApplicationFeeKey = int.Parse(cell.Value.ToString());
                        }
                        else if (cell.Column.Bind.CompareTo("Fee.TotalAmount") != 0)
                        {
                            if (cell.Column.Bind.CompareTo("Fee.FeeStatus") == 0)
                            {
                                sTemp = "";
                                sTemp = cell.Value.ToString();
                                // get the initial char for unpaid 'U' and Invoiced 'I'
                                if (sTemp[0] == 'U')
                                {
                                    objFee.FeeStatus = Welririx.CDR.FeeStatus.Unpaid;
                                }
                                else if (sTemp[0] == 'I')
                                {
                                    objFee.FeeStatus = Welririx.CDR.FeeStatus.Invoiced;
                                }
                            }
                            else if (cell.Column.Bind.CompareTo("Fee.BudgetNumber") == 0)
                            {
                                objFee.BudgetNumber.Code = cell.Value.ToString();
                            }
                            else if (cell.Column.Bind.CompareTo("Fee.FeeType") == 0)
                            {
                                cell.Value.ToString();

                                // int.Parse throws FormatException on a non-numeric fee type cell.
                                objFee.FeeType = int.Parse(cell.Value.ToString());
                            }
                        }
                    }
                }

                // if the fee key is not 0 then calculate the fee balances
                // required for the payment screen.
                if (objFee.ApplicationFeeKey > 1)
                {
                    // Only fees whose key is above 1 are loaded and balanced; others keep just the
                    // cell values.
                    result = objFee.LoadByKey();
                    if (result.IsSuccess)
                    {
                        decimal[] arryBalances = new decimal[15];
                        int[] arrFeeKeys = new int[15];

                        ITradeLicense objTL = (ITradeLicense)CompList.GetByID(m_APTRADE);
                        if (arryBalances is object && objTL is object && arrFeeKeys is object)
                        {
                            objFee.Application.ApplicationKey = objTL.Application.ApplicationKey;
                            // The fee's key goes into element 1 of the 15-element key array passed
                            // to GetAllBalances; the other elements stay 0.
                            arrFeeKeys.SetValue(objFee.ApplicationFeeKey, 1);
                            objTL.Application.GetAllBalances(arryBalances, APFeeBalanceFlags.IncludePartial, arrFeeKeys, Welririx.CDR.CDRProductFamily.TradeLicense);

                            // Get the total amount here from 5th argument.
                            if (arryBalances is object)
                            {
                                if (selectedFeeBillingAccountKey == 0 || objFee.AccountKey == selectedFeeBillingAccountKey)
                                {
                                    // Element 4 of the returned balances is the amount that is
                                    // added. Example: 75 at index 4 raises the running total by 75
                                    // when the account check passes.
                                    m_TotalSelectedFees += (decimal)arryBalances.GetValue(4);
                                }
                                objFee.TotalAmount = (decimal)arryBalances.GetValue(4); //if we dont need to render total column then this will be just fee.TotalAmount

                                // A negative fee total marks the session as having a discount,
                                // which lets SaveRegularPayments apply payments even when none
                                // were entered.
                                if (objFee.TotalAmount < 0.0m)
                                {
                                    this.SaveStateValue(m_DiscountCheck, true);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get the source budget number fees total
        /// </summary>
        /// <param name="dmTotalSrcBgtFees"></param>
        /// <returns></returns>
        private Result GetSourceBudgetNumberFeesTotal(out decimal dmTotalSrcBgtFees)
        {
            // Adds up the decimal values of the source budget hashtable and returns the negated
            // sum. Example: values 20 and 30 give -50, and an empty table gives 0. Each value must
            // be a boxed decimal, or the cast throws.
            Result result = Result.Success;

            dmTotalSrcBgtFees = 0.0m;

            if (m_SrcBgtNoHashTable.Count > 0)
            {
                IDictionaryEnumerator enumerator = m_SrcBgtNoHashTable.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var dmVal = (decimal)enumerator.Value;
                    dmTotalSrcBgtFees = dmTotalSrcBgtFees + dmVal;
                }

                dmTotalSrcBgtFees = dmTotalSrcBgtFees * -1m;
            }

            return result;
        }

        /// <summary>
        /// Loads the payment grid.
        /// </summary>
        private void LoadPaymentGrid()
        {
            // Rebuilds the gFeePayments grid from the payment list in state, reading each entry as
            // an IFeePayment. The DataTable columns from SetupPaymentGridData and the value order
            // in FillPaymentData must stay aligned.
            DataTable TempTable = new DataTable();

            SetupPaymentGridData(TempTable);

            ComponentList componentList = (ComponentList)GetStateValue(m_AllPayments);
            if (componentList is object)
            {
                foreach (DictionaryEntry item in componentList)
                {
                    IFeePayment objFeePayment = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);
                    if (objFeePayment is object)
                    {
                        objFeePayment = (IFeePayment)item.Value;
                        if (objFeePayment is object)
                        {
                            string sPaymentDesc = "";
                            // The description depends on the method: "Check # " plus the check
                            // number, the card type plus a space for cards, or "Escrow Account # "
                            // plus the account number. Cash and miscellaneous payments get none.
                            if (objFeePayment.PaymentMethod == ApplicationPaymentMethod.Check)
                            {
                                sPaymentDesc = "Check # ";
                                sPaymentDesc += objFeePayment.CheckNumber.ToString();
                            }
                            else if (objFeePayment.PaymentMethod == ApplicationPaymentMethod.CreditCard || objFeePayment.PaymentMethod == ApplicationPaymentMethod.DebitCard)
                            {
                                if (objFeePayment.CardType.Length > 0)
                                {
                                    sPaymentDesc = objFeePayment.CardType.ToString();
                                    sPaymentDesc += " ";
                                }
                            }
                            else if (objFeePayment.PaymentMethod == ApplicationPaymentMethod.Escrow)
                            {
                                sPaymentDesc = "Escrow Account # ";
                                sPaymentDesc += objFeePayment.EscrowAccount.AccountNumber.ToString();
                            }

                            string strType = "";
                            // The method column shows the enum value's name.
                            strType = objFeePayment.PaymentMethod.ToString();
                            FillPaymentData(strType, objFeePayment.PaymentAmount, objFeePayment.PaymentKey, sPaymentDesc, objFeePayment.PaymentDateTime, TempTable);
                        }
                    }
                }

                string sName = "gFeePayments";
                var grd = (Grid)FindControl(sName);
                // The grid control is used when present, otherwise its posted state. Nothing is
                // shown when the list is missing from state.
                if (grd is object)
                {
                    grd.AddData(TempTable);
                }
                else
                {
                    var GrdState = (GridState)GetControlValue(sName);
                    if (GrdState is object)
                    {
                        GrdState.AddData(TempTable);
                    }
                }
            }
        }

        /// <summary>
        /// Billing counterpart of LoadPaymentGrid that reads each entry as an IPayment. Unlike
        /// LoadPaymentGrid, it tries the posted GridState before the grid control.
        /// </summary>
        private void LoadBillingPaymentGrid()
        {
            DataTable tempTable = new DataTable();
            this.SetupPaymentGridData(tempTable);

            ComponentList componentList = (ComponentList)GetStateValue(m_AllPayments);
            if (componentList is object)
            {
                foreach (DictionaryEntry item in componentList)
                {
                    var objBillingPayment = (IPayment)ServerApplication.NewComponent("Welririx.Billing.Payment", null, CurrentUser);
                    if (objBillingPayment is object)
                    {
                        objBillingPayment = (Welririx.Billing.IPayment)item.Value;
                        if (objBillingPayment is object)
                        {
                            string sPaymentDesc = "";
                            if (objBillingPayment.Method.ToUpper() == "CHECK")
                            {
                                sPaymentDesc = "Check # ";
                                sPaymentDesc += objBillingPayment.CheckNumber;
                            }
                            else if (objBillingPayment.Method.ToUpper() == "CREDIT" || objBillingPayment.Method.ToUpper() == "DEBIT")
                            {
                                if (objBillingPayment.CardType.Length > 0)
                                {
                                    sPaymentDesc = objBillingPayment.CardType.ToString();
                                    sPaymentDesc += " ";
                                }
                            }
                            else if (objBillingPayment.Method == "ESCROW")
                            {
                                // Escrow is matched without upper-casing, while check and card
                                // methods are upper-cased before the comparison.
                                sPaymentDesc = "Escrow Account # ";
                                sPaymentDesc += objBillingPayment.EscrowAccount.AccountNumber.ToString();
                            }

                            string strType = "";
                            strType = objBillingPayment.Method;
                            FillPaymentData(strType, objBillingPayment.Amount, objBillingPayment.PaymentKey, sPaymentDesc, objBillingPayment.ReceivedDateTime, tempTable);
                        }
                    }
                }
                {
                    string sName = "gFeePayments";
                    var grdState = (GridState)GetControlValue(sName);
                    if (grdState is object)
                    {
                        grdState.AddData(tempTable);
                    }
                    else
                    {
                        var grd = (Grid)FindControl(sName);
                        if (grd is object)
                        {
                            grd.AddData(tempTable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Setups the payment grid data.
        /// </summary>
        /// <param name="TempTable">The temp table.</param>
        private void SetupPaymentGridData(DataTable TempTable)
        {
            // Column order must match the value order in FillPaymentData: key, method, date,
            // amount, description.
            TempTable.Columns.Add("gcPaymentKey", System.Type.GetType("System.Int32"));
            TempTable.Columns.Add("gcPaymentMethod", System.Type.GetType("System.String"));
            TempTable.Columns.Add("gcPaymentDate", System.Type.GetType("System.DateTime"));
            TempTable.Columns.Add("gcPaymentAmt", System.Type.GetType("System.Decimal"));
            TempTable.Columns.Add("gcPaymentDesc", System.Type.GetType("System.String"));
        }

        /// <summary>
        /// Fills the payment data.
        /// </summary>
        /// <param name="sPaymentMethod">The s payment method.</param>
        /// <param name="dmAmt">The dm amt.</param>
        /// <param name="nPaymentKey">The n payment key.</param>
        /// <param name="sPaymentDesc">Details of the s payment.</param>
        /// <param name="dPaymentDateTime">The d payment date time.</param>
        /// <param name="TempTable">The temp table.</param>
        private void FillPaymentData(string sPaymentMethod, decimal dmAmt, int nPaymentKey, string sPaymentDesc, DateTime dPaymentDateTime, DataTable TempTable)
        {
            // Rows.Add with an object array fills the columns by position, so a value that cannot
            // be stored as its column's type throws ArgumentException.
            TempTable.Rows.Add(new object[] { nPaymentKey, sPaymentMethod, dPaymentDateTime, dmAmt, sPaymentDesc });
        }

        /// <summary>
        /// Gets the fee payment.
        /// </summary>
        /// <param name="nPaymentKey">The n payment key.</param>
        private void GetFeePayment(int nPaymentKey)
        {
            // Copies the listed payment with the given key into the in-progress component, so the
            // detail page edits it. A key that is not in the list leaves the component unchanged.
            var lstPayments = (ComponentList)GetStateValue(m_AllPayments);

            if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
            {
                var existingFeePayment = (IFeePayment)CompList.GetByID(m_FEEPAYMENT);
                if (lstPayments is object && existingFeePayment is object)
                {
                    foreach (DictionaryEntry item in lstPayments)
                    {
                        var objFeePayment = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);
                        if (objFeePayment is object)
                        {
                            objFeePayment = (IFeePayment)item.Value;
                            if (objFeePayment is object)
                            {
                                if (objFeePayment.PaymentKey == nPaymentKey)
                                {
                                    // break ends the search at the first match.
                                    existingFeePayment.CopyFrom(objFeePayment);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                var existingFeePayment = (IPayment)CompList.GetByID(m_FEEPAYMENT);
                if (lstPayments is object && existingFeePayment is object)
                {
                    foreach (DictionaryEntry item in lstPayments)
                    {
                        var objBillingPayment = (IPayment)ServerApplication.NewComponent("Welririx.Billing.Payment", null, CurrentUser);
                        if (objBillingPayment is object)
                        {
                            objBillingPayment = (Welririx.Billing.IPayment)item.Value;
                            if (objBillingPayment is object)
                            {
                                if (objBillingPayment.PaymentKey == nPaymentKey)
                                {
                                    existingFeePayment.CopyFrom(objBillingPayment);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the fee payment.
        /// </summary>
        /// <param name="nPaymentKey">The n payment key.</param>
        private void DeleteFeePayment(int nPaymentKey)
        {
            // Removes the payment with the given key, saves the list back to state, reloads the
            // matching grid, and recomputes the totals in every case.
            if (m_AllPaymentList is object && m_AllPaymentList.Count > 0)
            {
                if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                {
                    foreach (DictionaryEntry item in m_AllPaymentList)
                    {
                        var objFeePayment = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);
                        if (objFeePayment is object)
                        {
                            objFeePayment = (IFeePayment)item.Value;
                            if (objFeePayment is object)
                            {
                                if (objFeePayment.PaymentKey == nPaymentKey)
                                {
                                    m_AllPaymentList.Remove(objFeePayment, objFeePayment.PaymentKey.ToString());
                                    this.SaveStateValue(m_AllPayments, m_AllPaymentList);
                                    // Leaving the loop right after Remove stops the enumeration
                                    // from continuing over a collection that has changed.
                                    break;
                                }
                            }
                        }
                    }

                    // Refresh Grid of the FeePayment List.
                    LoadPaymentGrid();
                }
                else
                {
                    foreach (DictionaryEntry item in m_AllPaymentList)
                    {
                        var objBillingPayment = (IPayment)ServerApplication.NewComponent("Welririx.Billing.Payment", null, CurrentUser);
                        if (objBillingPayment is object)
                        {
                            objBillingPayment = (Welririx.Billing.IPayment)item.Value;
                            if (objBillingPayment is object)
                            {
                                if (objBillingPayment.PaymentKey == nPaymentKey)
                                {
                                    m_AllPaymentList.Remove(objBillingPayment, objBillingPayment.PaymentKey.ToString());
                                    this.SaveStateValue(m_AllPayments, m_AllPaymentList);
                                    break;
                                }
                            }
                        }
                    }

                    LoadBillingPaymentGrid();
                }
            }

            this.SetTotalFields();
        }

        /// <summary>
        /// Updates the fee payment.
        /// </summary>
        /// <param name="nPaymentKey">The n payment key.</param>
        private void UpdateFeePayment(int nPaymentKey)
        {
            // Writes the edited in-progress payment back into the list: the entry with the given
            // key is removed, overwritten from the in-progress component and added again under the
            // same key.
            if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
            {
                IFeePayment existingFeePayment = (IFeePayment)CompList.GetByID(m_FEEPAYMENT);
                if (m_AllPaymentList is object && m_AllPaymentList.Count > 0 && existingFeePayment is object)
                {
                    foreach (DictionaryEntry item in m_AllPaymentList)
                    {
                        if (item.Value is object)
                        {
                            var objFeePayment = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);
                            objFeePayment = (IFeePayment)item.Value;
                            if (objFeePayment is object)
                            {
                                if (objFeePayment.PaymentKey == nPaymentKey)
                                {
                                    m_AllPaymentList.Remove(objFeePayment, objFeePayment.PaymentKey.ToString());
                                    objFeePayment.CopyFrom(existingFeePayment);
                                    m_AllPaymentList.Add(objFeePayment, objFeePayment.PaymentKey.ToString());
                                    // The break ends the enumeration right after the list was
                                    // changed.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                IPayment existingBillingPayment = (IPayment)CompList.GetByID(m_FEEPAYMENT);
                if (m_AllPaymentList is object && m_AllPaymentList.Count > 0 && existingBillingPayment is object)
                {
                    foreach (DictionaryEntry item in m_AllPaymentList)
                    {
                        if (item.Value is object)
                        {
                            var objBillingPayment = (IPayment)ServerApplication.NewComponent("Welririx.Billing.Payment", null, CurrentUser);
                            objBillingPayment = (Welririx.Billing.IPayment)item.Value;
                            if (objBillingPayment is object)
                            {
                                if (objBillingPayment.PaymentKey == nPaymentKey)
                                {
                                    m_AllPaymentList.Remove(objBillingPayment, objBillingPayment.PaymentKey.ToString());
                                    objBillingPayment.CopyFrom(existingBillingPayment);
                                    m_AllPaymentList.Add(objBillingPayment, objBillingPayment.PaymentKey.ToString());
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the fee payment total amount.
        /// </summary>
        /// <param name="dmTotalAmount">The dm total amount.</param>
        private void GetFeePaymentTotalAmount(out decimal dmTotalAmount)
        {
            // Adds up all payment amounts and negates the sum, so payments reduce the balance in
            // SetTotalFields. Example: payments of 40 and 60 give -100; an empty or missing list
            // gives 0.
            dmTotalAmount = 0.0m;

            if (m_AllPaymentList is object && m_AllPaymentList.Count > 0)
            {
                if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                {
                    foreach (DictionaryEntry item in m_AllPaymentList)
                    {
                        if (item.Value is object)
                        {
                            var objFeePayment = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);
                            objFeePayment = (IFeePayment)item.Value;
                            if (objFeePayment is object)
                            {
                                dmTotalAmount += objFeePayment.PaymentAmount;
                            }
                        }
                    }
                }
                else
                {
                    foreach (DictionaryEntry item in m_AllPaymentList)
                    {
                        if (item.Value is object)
                        {
                            var objBillingPayment = (IPayment)ServerApplication.NewComponent("Welririx.Billing.Payment", null, CurrentUser);
                            objBillingPayment = (Welririx.Billing.IPayment)item.Value;
                            if (objBillingPayment is object)
                            {
                                dmTotalAmount += objBillingPayment.Amount;
                            }
                        }
                    }
                }

                dmTotalAmount *= -1m;
            }
        }

        /// <summary>
        /// Sets the total fields.
        /// </summary>
        private void SetTotalFields()
        {
            // Recomputes and shows the selected fees, overpayment, amount owed, payments and
            // balance, and stores the balance for the confirmation logic. Amount owed = selected
            // fees + overpayment, and balance = amount owed + negated payment total.
            decimal dmOverPayment = 0.0m;
            decimal dmAmountsOwed = 0.0m;
            decimal dmTotalPayment = 0.0m;
            decimal dmBalance = 0.0m;

            this.GetFeePaymentTotalAmount(out dmTotalPayment);
            this.SetControlValue("ebTotalSelectedFees", this.m_TotalSelectedFees.ToString());
            ITradeLicense objTL = (ITradeLicense)CompList.GetByID(m_APTRADE);
            if (objTL is object)
            {
                if (objTL.Application.ApplicationKey > 1)
                {
                    // A separate application component is loaded, so its billing account can be
                    // changed without touching the license's own application.
                    IApplication objApp = this.NewComponent<IApplication>();
                    objApp.ApplicationKey = objTL.Application.ApplicationKey;
                    objApp.LoadByKey();

                    if (CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                    {
                        if (this.m_AllSelectedFeesList is object)
                        {
                            var fees = (this.m_AllSelectedFeesList.ToList()).OfType<IFee>();
                            // With billing, when all selected fees share one account, the
                            // overpayment is read for that account.
                            if (fees.Count() > 0 && fees.Select(x => x.AccountKey).Distinct().Count() == 1)
                            {
                                objApp.Account = fees.First().AccountKey;
                            }
                        }
                    }

                    objApp.GetOverpaymentBalance(ref dmOverPayment, Welririx.CDR.CDRProductFamily.TradeLicense);
                    // A non-zero overpayment is capped at the selected fees. Example: selected 20
                    // and overpayment -30 give a negated value of 30, which is at least 20, so the
                    // overpayment becomes -20 and the amount owed is 0. With selected 100 it stays
                    // -30 and the amount owed is 70.
                    if (dmOverPayment != 0.0m)
                    {
                        decimal dmOvrPaymntValue = 0.0m;
                        dmOvrPaymntValue = dmOverPayment * -1m;

                        if (this.m_TotalSelectedFees <= dmOvrPaymntValue)
                        {
                            dmOverPayment = this.m_TotalSelectedFees;
                            dmOverPayment *= -1m;
                        }
                    }
                }
            }

            this.SetControlValue("ebOverPayments", dmOverPayment.ToString());
            dmAmountsOwed = this.m_TotalSelectedFees + dmOverPayment;
            this.SetControlValue("ebAmountOwed", dmAmountsOwed.ToString());
            // Example: owed 70 and payments of 50 (negated to -50) leave a balance of 20 still
            // due.
            dmBalance = dmAmountsOwed + dmTotalPayment;
            this.SaveStateValue(m_BalanceAmt, dmBalance);
            this.SetControlValue("ebBalance", dmBalance.ToString());
            this.SetControlValue("ebTotalPayments", dmTotalPayment.ToString());
        }

        /// <summary>
        /// Determines whether this instance is contact change with escrow.
        /// </summary>
        /// <param name="sOption">The s option.</param>
        /// <returns>if contact change with escrow</returns>
        private bool IsContactChangeWithEscrow(string sOption)
        {
            // When the payee option differs from the stored one and escrow payments exist, opens a
            // Yes/No prompt whose answer goes to OnApplicantChangeClosed. The new option is stored
            // as the contact type in every case.
            bool isChange = false;
            // The stored value is compared exactly, without upper-casing.
            if ((string)GetStateValue(m_ContactType) != sOption)
            {
                ComponentList componentList = (ComponentList)GetStateValue(m_AllPayments);
                if (componentList is object && componentList.Count > 0)
                {
                    if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                    {
                        foreach (DictionaryEntry item in componentList)
                        {
                            var objFeePayment = (IFeePayment)ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);
                            if (objFeePayment is object)
                            {
                                objFeePayment = (IFeePayment)item.Value;
                                if (objFeePayment is object)
                                {
                                    if (objFeePayment.PaymentMethod == ApplicationPaymentMethod.Escrow)
                                    {
                                        OpenMessageBox("Applicant has changed.All escrow payment related to previous applicant will be delete", CmdShowMessageBox.MessageBoxType.YesNo, this.OnApplicantChangeClosed, CmdShowMessageBox.MessageBoxButton.No);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (DictionaryEntry item in componentList)
                        {
                            var objBillingPayment = (IPayment)ServerApplication.NewComponent("Welririx.Billing.Payment", null, CurrentUser);
                            if (objBillingPayment is object)
                            {
                                objBillingPayment = (Welririx.Billing.IPayment)item.Value;
                                if (objBillingPayment is object)
                                {
                                    if (objBillingPayment.Method.ToUpper() == "ESCROW")
                                    {
                                        OpenMessageBox("Applicant has changed.All escrow payment related to previous applicant will be delete", CmdShowMessageBox.MessageBoxType.YesNo, this.OnApplicantChangeClosed, CmdShowMessageBox.MessageBoxButton.No);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            this.SaveStateValue(m_ContactType, sOption);
            return isChange;
        }

        /// <summary>
        /// Called when an at-cost fee is selected.
        /// </summary>
        /// <returns></returns>
        public Result OnAtCostFeeSelect()
        {
            // Rebuilds the at-cost selection and shows its total. The regular totals and the
            // stored balance are not recomputed here.
            Result result = Result.Success;
            this.GetSelectedAtCostFees();
            SetControlValue("ebTotalAtCostSelected", m_TotalSelectedAtCostFees.ToString());
            return result;
        }

        /// <summary>
        /// Same as LoadFeeGridData for the gAtCostFees grid: grid control first, posted state
        /// otherwise, first table only.
        /// </summary>
        private Result LoadAtCostFeeGridData(DataSet dsFeeData)
        {
            Result result = Result.Success;

            string sName = "gAtCostFees";
            var grd = (Grid)FindControl(sName);

            if (dsFeeData.Tables.Count > 0)
            {
                DataTable TempTable = dsFeeData.Tables[0];

                if (grd is object)
                {
                    grd.AddData(TempTable);
                }
                else
                {
                    var GrdState = (GridState)GetControlValue(sName);
                    if (GrdState is object)
                    {
                        GrdState.AddData(TempTable);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the at-cost list and its total from the selected rows of gAtCostFees. It parses
        /// the cells the same way as FillFeeInfoFromGridRow but applies no account filter.
        /// </summary>
        private Result GetSelectedAtCostFees()
        {
            Result result = Result.Success;
            string sTemp = "";
            string sName = "gAtCostFees";

            if (sName is object)
            {
                var GrdState = GetControlValue(sName) as GridState;

                if (GrdState is object)
                {
                    m_AllAtCostFeesList.Clear();
                    m_TotalSelectedAtCostFees = 0.0m;

                    if (GrdState.SelectedRows.Count > 0)
                    {
                        foreach (GridState.GridRow aRow in GrdState.SelectedRows)
                        {
                            IFee selectedFee = (IFee)ServerApplication.NewComponent("Welririx.CDR.Fee", null, CurrentUser);
                            foreach (GridState.GridCell cell in aRow.Cells)
                            {

                                if (selectedFee is object && cell.Column.ID is object)
                                {
                                    if (cell.Column.Bind.CompareTo("Fee.ApplicationFeeKey") == 0)
                                    {
                                        selectedFee.ApplicationFeeKey = int.Parse(cell.Value.ToString());
                                    }
                                    else if (cell.Column.Bind.CompareTo("Fee.TotalAmount") != 0)
                                    {
                                        if (cell.Column.Bind.CompareTo("Fee.FeeStatus") == 0)
                                        {
                                            sTemp = "";
                                            // Only the first character decides the status, and an
                                            // empty cell value makes sTemp[0] throw.
                                            sTemp = cell.Value.ToString();
                                            // get the initial char for unpaid 'U' and Invoiced 'I'
                                            if (sTemp[0] == 'U')
                                            {
                                                selectedFee.FeeStatus = Welririx.CDR.FeeStatus.Unpaid;
                                            }
                                            else if (sTemp[0] == 'I')
                                            {
                                                selectedFee.FeeStatus = Welririx.CDR.FeeStatus.Invoiced;
                                            }
                                        }
                                        else if (cell.Column.Bind.CompareTo("Fee.BudgetNumber") == 0)
                                        {
                                            selectedFee.BudgetNumber.Code = cell.Value.ToString();
                                        }
                                        else if (cell.Column.Bind.CompareTo("Fee.FeeType") == 0)
                                        {
                                            cell.Value.ToString();
                                            selectedFee.FeeType = int.Parse(cell.Value.ToString());
                                        }
                                    }
                                }

                            }

                            // if the fee key is not 0 then calculate the fee balances
                            // required for the payment screen.
                            if (selectedFee.ApplicationFeeKey > 1)
                            {
                                // Only fees whose key is above 1 are balanced; others are added to
                                // the list without a total.
                                result = selectedFee.LoadByKey();
                                if (result.IsSuccess)
                                {
                                    decimal[] arryBalances = new decimal[15];
                                    int[] arrFeeKeys = new int[15];

                                    ITradeLicense objTL = (ITradeLicense)CompList.GetByID(m_APTRADE);
                                    if (arryBalances is object && objTL is object && arrFeeKeys is object)
                                    {
                                        selectedFee.Application.ApplicationKey = objTL.Application.ApplicationKey;
                                        arrFeeKeys.SetValue(selectedFee.ApplicationFeeKey, 1);
                                        objTL.Application.GetAllBalances(arryBalances, APFeeBalanceFlags.IncludePartial, arrFeeKeys, Welririx.CDR.CDRProductFamily.TradeLicense);

                                        // Get the total amount here from 5th argument.
                                        if (arryBalances is object)
                                        {
                                            // Element 4 of the balances is added to the at-cost
                                            // total for each balanced fee.
                                            m_TotalSelectedAtCostFees += (decimal)arryBalances.GetValue(4);
                                            selectedFee.TotalAmount = (decimal)arryBalances.GetValue(4); //if we dont need to render total column then this will be just fee.TotalAmount
                                        }
                                    }
                                }
                            }

                            selectedFee.CDRProductFamily = Welririx.CDR.CDRProductFamily.TradeLicense;
                            // Each selected row is added, even when its key was 1 or less and no
                            // balance was loaded.
                            m_AllAtCostFeesList.Add(selectedFee, selectedFee.ApplicationFeeKey.ToString());
                        }
                    }
                }
            }
            return result;
        }
    }
}
