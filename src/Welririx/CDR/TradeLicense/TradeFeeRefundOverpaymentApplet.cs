/*
 * Runs a multi-page wizard that refunds the overpaid balance of a trade license: an applicant page
 * picks the payee, a detail page takes the amount, an optional supervisor page checks credentials,
 * and a receipt page shows the outcome. InitView loads the license and opens the applicant page.
 * Each Next handler shows the following page and pushes its file name onto a Stack kept in applet
 * state, and InitialLoad reads the top of that stack to decide which page it is setting up. The
 * license, fee transaction, fee and supervisor approval components live in CompList, while the
 * chosen applicant key, contact type, overpayment amounts and refund key pass between pages as
 * state values. PerformTheRefund hands all of these to the license's RefundOverpayments call, and
 * whether the CDR Billing server license is owned decides both how the payee is chosen and what
 * refund key the receipt reads.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.ConfigurationNew.Derived.CDR;
using Welririx.CDR;
using Welririx.CDR.TradeLicense;
using Welririx.Resources;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;



namespace Welririx.CDR.TradeLicense 
{
	/// <summary>
	/// This applet is to refund an overpayment
	/// </summary>
    public class TradeFeeRefundOverpaymentApplet : Welririx.CDR.CDRCommonApplet.CDRFeePayAppletBase

	{
        #region Private variables
        /// <summary>
        /// IDs under which the license, fee transaction, fee and supervisor approval components are
        /// stored in and fetched from CompList.
        /// </summary>
        const string m_Trade = "TradeLicense";
        const string m_FeeTransaction = "FeeTransaction";
        const string m_Fee = "Fee";
        const string m_SupervisorApproval = "SupervisorApproval";
        /// <summary>
        /// Keys of values kept in applet state between pages; m_ApplicantKey is also compared with
        /// the Bind of a grid column in GetSelectedApplicant, so the grid column must be bound to
        /// the same name.
        /// </summary>
        const string m_PageNav = "PageNav";
        const string m_ApplicantKey = "ApplicantKey";
        const string m_ContactType = "ContactType";
        const string m_SaveOverpayment = "SaveOverpayment";
        const string m_ActOverpayment = "ActOverpayment";
        const string m_SaveRefundKey = "SaveRefundKey";

        // Result codes returned when a refund is not allowed
        const long cNoLineItemSetupOnTrans = 8985989L;
        const long cNoBillTypeFound = 8985990L;
        const long cNoApprovalLevel = 6441002L;
        const long cApprovalAmountEmpty = 6442000L;
        const long cApprovalLevelNotSet = 6442001L;
        const long cNoApprovalSetup = 2473970L;
        const long cNoDefaultAdjustmentSetup = 2473971L;
        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public TradeFeeRefundOverpaymentApplet()
		{
		}

        #region Overrides
        /// <summary>
        /// Retrieves the applet's state settings
        /// </summary>
        /// <returns></returns>
        protected override Result RetrieveStateSettings()
        {
            return base.RetrieveStateSettings();
        }

        /// <summary>
        /// Save state data on the applet
        /// </summary>
        /// <param name="final"></param>
        protected override void SaveStateSettings(bool final)
        {
            base.SaveStateSettings(final);
        }

        /// <summary>
        /// Remove saved state on CleanUp
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            // The base state is cleaned first, then the page stack, payee key, contact type, both
            // overpayment amounts and the refund key are dropped so a new refund run starts from
            // the seeds set in SetDefaultValues.
            this.ClearStateValue(m_PageNav);
            this.ClearStateValue(m_ApplicantKey);
            this.ClearStateValue(m_ContactType);
            this.ClearStateValue(m_SaveOverpayment);
            this.ClearStateValue(m_ActOverpayment);
            this.ClearStateValue(m_SaveRefundKey);
        }

        /// <summary>
        /// Set default values.
        /// </summary>
        /// <returns></returns>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success; 

            try
            {
                // Starts the page stack empty; InitView pushes the first page name, and
                // GetCurrentPage reads the top entry, so InitialLoad depends on this entry being
                // present in state.
                Stack pageList = new Stack();
                if (pageList != null)
                {
                    this.SaveStateValue(m_PageNav, pageList);
                }
                // Seed values: ApplicantKey and SaveRefundKey start at 1, and the receipt page
                // treats a refund number of 1 or less as no refund recorded; both overpayment
                // amounts start at zero.
                this.SaveStateValue(m_ApplicantKey, 1);
                this.SaveStateValue(m_SaveOverpayment, 0m);
                this.SaveStateValue(m_ActOverpayment, 0m);
                this.SaveStateValue(m_SaveRefundKey, 1);
                result = base.SetDefaultValues();

                if (this.CompList != null)
                {
                    // With the list emptied, the TradeLicense component is replaced and the
                    // GetByID checks below find nothing, so the other three components are created
                    // fresh as well.
                    this.CompList.Clear();
                }

                // Trade License component
                this.CompList.Add(this.NewComponent("Welririx.CDR.TradeLicense.TradeLicense", this.Context.CurrentUser), m_Trade);

                // Fee transaction component
                if (this.CompList.GetByID(m_FeeTransaction) == null)
                {
                    // Created without a key; InitialLoad later fills its Amount and
                    // PerformTheRefund its application key.
                    IFeeTransaction feeTransaction = 
                        (IFeeTransaction) Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.FeeTransaction", null, this.CurrentUser);
                    if (feeTransaction != null)
                    {
                        this.CompList.Add(feeTransaction, m_FeeTransaction);
                    }
                }
                // Fee component
                if (this.CompList.GetByID(m_Fee) == null)
                {
                    IFee fee =
                        (IFee)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.Fee", null, this.CurrentUser);
                    if (fee != null)
                    {
                        this.CompList.Add(fee, m_Fee);
                    }
                }
                // Supervisor approval component
                if (this.CompList.GetByID(m_SupervisorApproval) == null)
                {
                    // Holds the supervisor user entered on the supervisor page, and
                    // PerformTheRefund attaches the license to it before the refund call.
                    ISupervisorApproval supervisorApproval =
                        (ISupervisorApproval)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.TradeLicense.SupervisorApproval", null, this.CurrentUser);
                    if (supervisorApproval != null)
                    {
                        this.CompList.Add(supervisorApproval, m_SupervisorApproval);
                    }
                }
            }
            catch (Exception exp)
            {
                // Any failure while building the components is shown in an error box, and the
                // returned result is whatever the base defaults gave.
                this.OpenErrorBox(exp);
            }

            return result;
        }

        /// <summary>
        /// Initial load initializes form
        /// </summary>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            result += base.InitialLoad();
            // Page-specific setup runs only when the base load succeeded; otherwise the base
            // result is returned unchanged.
            if (result.IsSuccess == true)
            {
                // The top of the page stack names the page being loaded, and the branches below
                // compare it with exact file names, so a page pushed under a different name gets
                // no setup here.
                String pageUrl = GetCurrentPage();
                // if the current page is the TradeFeeRefundOverpayment.aspx page
                if (pageUrl.CompareTo("TradeFeeRefundOverpayment.aspx") == 0)
                {
                    // TradeLicense component
                    ITradeLicense trade = (ITradeLicense)this.CompList.GetByID(m_Trade);
                    IFeeTransaction feeTransaction = (IFeeTransaction)this.CompList.GetByID(m_FeeTransaction);
                    // Pre-fills the refund amount with the whole overpaid balance; the user may
                    // lower it, and OnFeeRefundDetailOverpaymentNext checks it against the same
                    // total.
                    if (trade != null && feeTransaction != null)
                    {
                        // set the fee transaction amount with the total overpayment amount
                        feeTransaction.Amount = trade.Application.TotalOverpayments;
                    }

                    // The CDR setting for the license's product family decides which forward
                    // button stays: without approval the Next button is removed, with approval the
                    // button whose ID contains btnRefund is removed, leaving Next to reach the
                    // supervisor page.
                    NavigationBar navBar = FindControl<NavigationBar>("nbTradeRefundOverpaymentDetail");
                    if (navBar != null)
                    {
                        CDRConfig cdrConfig = (CDRConfig)Welririx.Core.ServerApplication.ConfigContext.GetConfig("CDR");
                        // Remove the predefined button if refunding overpayments does not require approval
                        if (cdrConfig != null && cdrConfig.RefundOverpaymentsRequiresApproval(trade.Application.CDRProductFamily) == false)
                        {
                            // Remove the predefined button from navigation bar
                            int index = navBar.Items.FindButton(Button.PredefinedButtons.Next);
                            // FindButton returns -1 when the bar has no Next button, and then
                            // nothing is removed.
                            if (index != -1)
                            {
                                navBar.Items.RemoveAt(index);
                            }
                        }
                        else
                        {
                            // Remove the Refund button that is set up specifically for TradeLicense
                            foreach (Button navButton in navBar.Items)
                            {
                                if (navButton.ID != null)
                                {
                                    // Matches any ID containing btnRefund; the break stops the
                                    // loop after the first match, so only one such button is
                                    // removed.
                                    if (navButton.ID.Contains("btnRefund") == true)
                                    {
                                        navBar.Items.Remove(navButton);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // else if the current page is the TradeFeeRefundOverpaymentApplicant.aspx page
                else if (pageUrl.CompareTo("TradeFeeRefundOverpaymentApplicant.aspx") == 0)
                {
                    // Trade License component
                    ITradeLicense trade = (ITradeLicense)this.CompList.GetByID(m_Trade);
                    // Keeps the full overpaid total for the receipt page, which shows it next to
                    // the amount actually refunded.
                    this.SaveStateValue(m_SaveOverpayment, trade.Application.TotalOverpayments);
                    // If it does not have Add-On Billing then load the applicant person only, and not to show contact type drop down
                    if (this.CurrentUser.HasPurchasedServerLicense("CDR Billing") == false)
                    {
                        if (trade != null)
                        {
                            DropDownBox ddbContactType = (DropDownBox)FindControl("ddbContactType");
                            if (ddbContactType != null)
                            {
                                String classname = "";
                                String view = "";
                                ddbContactType.DefaultValue = "Licensee";
                                this.SaveStateValue(m_ContactType, "Licensee");
                                classname = "Welririx.Resources.ContactReadOnlyApplet";
                                view = "TradeLicense.Licensee.ContactKey";
                                // Loads the read-only contact applet into the uccPayeeSwap
                                // container, bound to the licensee's contact key; its result
                                // becomes the page's result.
                                result = this.ChangeContainerChild("uccPayeeSwap", null, classname, view, false, new Object[] { false, false });
                            }
                        }
                    }
                    // Else if it has Add-On Billing then load the applicant persons with resposibility selection
                    else
                    {
                        // With CDR Billing, the responsible account holder sets the default payee:
                        // the licensee when that holder is the primary applicant, otherwise the
                        // additional contacts list.
                        ICommonApplication tradeLicense = this.CompList.GetById<ICommonApplication>(m_Trade);
                        if (tradeLicense != null)
                        {
                            ICommonApplicant respAccountHolder = null;
                            // When this lookup fails or finds no holder, the dropdown and payee
                            // area are left as the page defines them.
                            result = tradeLicense.GetRespAccountHolder(ref respAccountHolder);
                            if (result.IsSuccess == true && respAccountHolder != null)
                            {
                                DropDownBox ddbContactType = (DropDownBox)FindControl("ddbContactType");
                                if (ddbContactType != null)
                                {
                                    if (respAccountHolder.IsPrimary == true)
                                    {
                                        String classname = "";
                                        String view = "";
                                        ddbContactType.DefaultValue = "Licensee";
                                        this.SaveStateValue(m_ContactType, "Licensee");
                                        classname = "Welririx.Resources.ContactReadOnlyApplet";
                                        view = "TradeLicense.Licensee.ContactKey";
                                        result = this.ChangeContainerChild("uccPayeeSwap", null, classname, view, false, new Object[] { false, false });
                                    }
                                    else
                                    {
                                        ddbContactType.DefaultValue = "AdditionalContacts";
                                        this.SaveStateValue(m_ContactType, "AdditionalContacts");
                                        // Display the applet of CommonApplicant
                                        this.SwapView("uccPayeeSwap", PagePath + "/TradeFeeAdditionalContacts.ascx");
                                        // Perform only when the applet is swapped
                                        Grid gridApplicantLists = this.FindControl<Grid>("gApplicants");
                                        if (gridApplicantLists != null)
                                        {
                                            // Selects the responsible account holder in the grid,
                                            // then sets the visibility of the gcRespAccountHolder
                                            // column for this application type; the column step is
                                            // skipped when selection fails.
                                            result = SelectAndGetResponsibleAccountHolder(tradeLicense, gridApplicantLists, out respAccountHolder);
                                            if (result.IsSuccess == true)
                                            {
                                                result = ShowHideRespAccountHolderGridColumn(gridApplicantLists, tradeLicense.CommonApplicationType, null, "gcRespAccountHolder");  
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // else if the current page is the TradeFeeRefundOverpaymentReceipt.aspx page
                else if (pageUrl.CompareTo("TradeFeeRefundOverpaymentReceipt.aspx") == 0)
                {
                    // Both totals come from state written on earlier pages: SaveOverpayment on the
                    // applicant page and ActOverpayment by the detail page's Next handler.
                    Decimal overpayAmt = (Decimal)this.GetStateValue(m_SaveOverpayment);
                    this.SetControlValue("lbOverpayAmt", overpayAmt.ToString());

                    // Build up the customer name and customer address
                    String custName = "";
                    String custAddr = "";

                    // If it has Add-On Billing then get refund records from refund keys
                    if (this.CurrentUser.HasPurchasedServerLicense("CDR Billing") == true)
                    {
                        // With CDR Billing, ActOverpayment holds the refund amount as text and
                        // SaveRefundKey holds the billing refund keys as a string, both set before
                        // this page is reached; ShowRefundDetails shows the refund records for
                        // those keys.
                        this.SetControlValue("lbRefundAmt", (String)this.GetStateValue(m_ActOverpayment));
                        String refundKeyList = (String)this.GetStateValue(m_SaveRefundKey);
                        ShowRefundDetails(refundKeyList);
                        
                        // The payee's name and address come from the license contact whose key was
                        // chosen on the applicant page.
                        int applicantKey = (int)this.GetStateValue(m_ApplicantKey);
                        ILicenseContact licenseContact = Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.TradeLicense.LicenseContact", null, this.CurrentUser) as ILicenseContact;
                        licenseContact.ApplicantKey = applicantKey;
                        result += licenseContact.LoadByKey();
                        if (result.IsSuccess == true)
                        {
                            // Get the Refund Transaction Number, From the name, to the Address
                            custName = licenseContact.Contact.Identity.FirstName.ToString() + " ";
                            // A middle name is written followed by a period: Ann, B and Lee give
                            // Ann B. Lee, while an empty middle name gives Ann Lee.
                            if (licenseContact.Contact.Identity.MiddleName.Length > 0)
                            {
                                custName += licenseContact.Contact.Identity.MiddleName.ToString() + ". ";
                            }
                            custName += licenseContact.Contact.Identity.LastName.ToString();
                            custAddr += licenseContact.Contact.AddressLine1.ToString();
                            if (licenseContact.Contact.AddressLine1.Length > 0)
                            {
                                custAddr += "\n";
                            }
                            custAddr += licenseContact.Contact.AddressLine2.ToString();
                            if (licenseContact.Contact.AddressLine2.Length > 0)
                            {
                                custAddr += "\n";
                            }
                            custAddr += licenseContact.Contact.City.ToString() + " ";
                            if (licenseContact.Contact.State.Length > 0)
                            {
                                custAddr += licenseContact.Contact.State.ToString() + ",  ";
                            }
                            custAddr += licenseContact.Contact.PostalCode.ToString();
                        }
                    }
                    // Else only keeping the refund transaction number, to get the other information from refund transaction component
                    else
                    {
                        // Without CDR Billing, SaveRefundKey holds the refund transaction number
                        // as an int; the seed value of 1 fails the test below, so nothing is
                        // loaded unless a larger number was saved.
                        int refundTransNo = (int)this.GetStateValue(m_SaveRefundKey);
                        if (refundTransNo > 1)
                        {
                            IRefundTransaction refundTransaction = (IRefundTransaction)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.RefundTransaction", null, this.CurrentUser);
                            if (refundTransaction != null)
                            {
                                refundTransaction.RefundTransactionNumber = refundTransNo;
                                result = refundTransaction.LoadByKey();
                                // Amount, transaction number and date are shown only when the
                                // transaction was found.
                                if (result.IsSuccess == true && !result.IsNoDataFound)
                                {
                                    this.SetControlValue("lbRefundAmt", refundTransaction.RefundAmount.ToString());
                                    this.SetControlValue("lbTransNo", refundTransaction.RefundTransactionNumber.ToString());
                                    this.SetControlValue("lbTransDateTime", refundTransaction.TransactionDateTime.ToString());
                                }
                                // Get the Refund Applicant infomration from the refund transaction - contact component
                                result = refundTransaction.Contact.LoadByKey();
                                // The contact load replaces the earlier result, and name and
                                // address are then built the same way as in the billing branch.
                                if (result.IsSuccess == true)
                                {
                                    // Get the Refund Transaction Number, From the name, to the Address
                                    custName = refundTransaction.Contact.Identity.FirstName.ToString() + " ";
                                    if (refundTransaction.Contact.Identity.MiddleName.Length > 0)
                                    {
                                        custName += refundTransaction.Contact.Identity.MiddleName.ToString() + ". ";
                                    }
                                    custName += refundTransaction.Contact.Identity.LastName.ToString();
                                    custAddr += refundTransaction.Contact.AddressLine1.ToString();
                                    if (refundTransaction.Contact.AddressLine1.Length > 0)
                                    {
                                        custAddr += "\n";
                                    }
                                    custAddr += refundTransaction.Contact.AddressLine2.ToString();
                                    if (refundTransaction.Contact.AddressLine2.Length > 0)
                                    {
                                        custAddr += "\n";
                                    }
                                    custAddr += refundTransaction.Contact.City.ToString() + " ";
                                    if (refundTransaction.Contact.State.Length > 0)
                                    {
                                        custAddr += refundTransaction.Contact.State.ToString() + ",  ";
                                    }
                                    custAddr += refundTransaction.Contact.PostalCode.ToString();
                                }
                            }
                        }
                    }

                    Label lbCustomer = (Label)this.FindControl("lbCustomer");
                    if (lbCustomer != null)
                    {
                        // The customer label is set only when a name was built, with a trailing
                        // newline, while the address label is set even when the address is empty.
                        if (custName.Length > 0)
                        {
                            lbCustomer.Text = custName + "\n";
                        }
                    }
                    Label lbAddr = (Label)this.FindControl("lbAddr");
                    if (lbAddr != null)
                    {
                        lbAddr.Text = custAddr;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Initialize the view
        /// </summary>
        /// <param name="objKey"></param>
        /// <returns></returns>
        public override Result InitView(object objKey)
		{
			Result result = Result.Success;

			try
			{
                // objKey must be a boxed int holding the trade license key; any other value
                // throws, and the catch below shows the exception in an error box.
                int tradeKey = (int)objKey;

                ITradeLicense trade = (ITradeLicense)this.CompList.GetByID(m_Trade);
				trade.TradeLicenseKey = tradeKey;
                result = trade.LoadByKey();
                if (result.IsSuccess == true)
				{
                    // The applicant page opens in an 800 by 636 window, and its name becomes the
                    // first entry on the page stack, which InitialLoad then reads for that page.
                    result = this.OpenWindow(PagePath + "/TradeFeeRefundOverpaymentApplicant.aspx", 800, 636);
                    AddCurrentPage("TradeFeeRefundOverpaymentApplicant.aspx");              
				}
				
			}
			catch(System.Exception exp)
			{
				this.OpenErrorBox(exp);
			}

            return result;
        }
        #endregion

        #region Private Methods
        private void AddCurrentPage(String sCurrentPageUrl)
        {
            // Records a page name so GetCurrentPage and GetPreviousPage can follow the wizard;
            // nothing is recorded when no stack is stored in state.
            Stack pageList = (Stack)this.GetStateValue(m_PageNav);
            if (pageList != null)
            {
                pageList.Push(sCurrentPageUrl);
            }
        }

        private String GetPreviousPage()
        {
            String sPrevPageUrl = "";

            Stack pageList = (Stack)this.GetStateValue(m_PageNav);
            if (pageList != null)
            {
                // Pops the current page and returns the one beneath it without removing it, so it
                // becomes current again: with the applicant page under the detail page, the detail
                // page is dropped and the applicant page name returned. The stack must hold at
                // least two entries.
                pageList.Pop();
                sPrevPageUrl = (String)pageList.Peek();
            }

            return sPrevPageUrl;
        }

        private String GetCurrentPage()
        {
            String sCurrPageUrl = "";

            Stack pageList = (Stack)this.GetStateValue(m_PageNav);
            if (pageList != null)
            {
                // Returns the top entry without removing it; an empty string comes back only when
                // no stack is stored.
                sCurrPageUrl = (String)pageList.Peek();
            }

            return sCurrPageUrl;
        }
        #endregion

        #region Public methods
        public Result OnRefundOverpaymentClose()
        {
            // The components are released before the view is closed.
            this.CompList.Clear();
            return this.CloseView(true);
        }

        public void OnFeeRefundPrevious()
        {
            String prevPageUrl = "";
            String currPageUrl = "";

            // Steps back by popping the stack and showing the page beneath it under PagePath; an
            // empty name, returned only when no stack is stored, leaves the page unchanged.
            prevPageUrl = GetPreviousPage();
            if (prevPageUrl.Length > 0)
            {
                currPageUrl = PagePath + "/" + prevPageUrl;
                this.SetViewPage(currPageUrl);
            }
        }

        public Result OnRefundOverpaymentApplicantNext()
        {
            Result result = Result.Success;

            
            // get the selected applicant
            result = GetSelectedApplicant();
            // Moves on only when a payee was found, since GetSelectedApplicant reports a missing
            // payee as NoDataFound.
            if (result.IsSuccess && result.Code != Result.NoDataFound.Code)
            {
                this.SetViewPage(PagePath + "/TradeFeeRefundOverpayment.aspx");
                AddCurrentPage("TradeFeeRefundOverpayment.aspx");
            }

            return result;
        }

        public Result OnFeeRefundDetailOverpaymentNext()
        {
            Result result = Result.Success;

            // The refund amount is checked only after the page's own control checks pass.
            if (ValidatePageControls())
            {
                // TradeLicense component
                ITradeLicense trade = (ITradeLicense)this.CompList.GetByID(m_Trade);
                // FeeTransaction component
                IFeeTransaction feeTransaction = (IFeeTransaction)this.CompList.GetByID(m_FeeTransaction);
                if (feeTransaction != null && trade != null )
                {
                    // The amount must lie between 0.001 and the total overpayment inclusive: with
                    // 50.00 overpaid, 60.00 and 0 are rejected with a message and the wizard stays
                    // on this page, while 25.00 or 50.00 is accepted.
                    if (feeTransaction.Amount > trade.Application.TotalOverpayments 
                        || feeTransaction.Amount < new Decimal(0.001))
                    {
                        SetValidationMessage("ebRefundAmt", "Invalid refund amount");
                        return result;
                    }
                }

                // Stored as text, because the receipt page reads ActOverpayment back as a string.
                this.SaveStateValue(m_ActOverpayment, feeTransaction.Amount.ToString());

                // Get CDR config. If CDR config is defined to go to the approval page
                CDRConfig cdrConfig = (CDRConfig)Welririx.Core.ServerApplication.ConfigContext.GetConfig("CDR");
                // When the product family needs no approval, the refund is made at once with the
                // supervisor approval component as it stands; otherwise, including when no CDR
                // config is found, the supervisor page is shown and pushed.
                if (cdrConfig != null && cdrConfig.RefundOverpaymentsRequiresApproval(trade.Application.CDRProductFamily) == false)
                {
                    ISupervisorApproval supervisorApproval = (ISupervisorApproval)this.CompList.GetByID(m_SupervisorApproval);
                    result = PerformTheRefund(supervisorApproval);
                }
                else
                {
                    // Go to the TradeFeeRefundSupervisor page
                    this.SetViewPage(PagePath + "/TradeFeeRefundSupervisor.aspx");
                    AddCurrentPage("TradeFeeRefundSupervisor.aspx");
                }

            }

            return result;
        }

        public Result OnFeeRefund()
        {
            Result result = Result.Success;
            Boolean success = true;
            String payeeContactType = (String)this.GetStateValue(m_ContactType);

            // Before refunding, the supervisor page must give a user name that belongs to a
            // supervisor and a password that matches that user.
            if (ValidatePageControls() == true)
            {
                ISupervisorApproval supervisorApproval = (ISupervisorApproval)this.CompList.GetByID(m_SupervisorApproval);
                if (supervisorApproval != null)
                {
                    // A blank user name raises a message here, and the following condition also
                    // rejects it, so no supervisor is loaded in that case.
                    if (String.IsNullOrWhiteSpace(supervisorApproval.Supervisor.UserName))
                    {
                        SetValidationMessage("ebUserName", "Supervisor user name is required");
                        success = false;
                    }

                    if (success == true && supervisorApproval.Supervisor.UserName.Length > 0
                        && supervisorApproval.Supervisor.UserName.CompareTo(" ") != 0)
                    {
                        // The named user must load and be marked as a supervisor employee before
                        // the password is compared.
                        result = supervisorApproval.Supervisor.Load();
                        if (result.IsSuccess == true)
                        {
                            if (supervisorApproval.Supervisor.Employee.IsSupervisor == false)
                            {
                                SetValidationMessage("ebUserName", "This user name does not belong to a supervisor");
                                success = false;
                            }
                            else
                            {
                                // The password is checked on a separate access user component
                                // loaded by the same user name; ComparePassword sets pwMatch, and
                                // a successful call with no match blocks the refund.
                                IAccessUser supervisor = (IAccessUser)Welririx.Core.ServerApplication.NewComponent("Welririx.Core.AccessControl.AccessUser", null, this.CurrentUser);
                                if (supervisor != null)
                                {
                                    String password = "";
                                    password = (String)GetControlValue("ebPassword");
                                    supervisor.UserName = supervisorApproval.Supervisor.UserName;
                                    supervisor.Load();
                                    Boolean pwMatch = false;
                                    result += supervisor.ComparePassword(password, ref pwMatch);
                                    if (result.IsSuccess == true && pwMatch == false)
                                    {
                                        SetValidationMessage("ebPassword", "Invalid Password");
                                        success = false;
                                    }
                                }
                            }
                        }
                    }

                    // The refund runs only when no load or comparison failed and no validation
                    // message was raised; a failed result is returned unchanged.
                    if (result.IsSuccess == true)
                    {
                        if (success == true)
                        {
                            result = PerformTheRefund(supervisorApproval);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the refund to the license and, on success, records the refund key for the receipt
        /// page and shows it; seven known refusal codes instead open a message box naming the
        /// reason, and any other failure is returned as it is.
        /// </summary>
        private Result PerformTheRefund(ISupervisorApproval supervisorApproval)
        {
            Result result = Result.Success;

            // TradeLicense component
            ITradeLicense trade = (ITradeLicense)this.CompList.GetByID(m_Trade);
            // FeeTransaction component
            IFeeTransaction feeTransaction = (IFeeTransaction)this.CompList.GetByID(m_FeeTransaction);
            // Fee component
            IFee fee = (IFee)this.CompList.GetByID(m_Fee);
            
            ILicenseContact refundApplicant = (ILicenseContact)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.TradeLicense.LicenseContact", null, this.CurrentUser);
            IRefundTransaction refundTransaction = (IRefundTransaction)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.RefundTransaction", null, this.CurrentUser);
            // The fee transaction is tied to the license's application, and the approval to the
            // license, before RefundOverpayments reads them.
            feeTransaction.Application.ApplicationKey = trade.Application.ApplicationKey;
            supervisorApproval.TradeLicense = trade;
            
            // The payee is the applicant key chosen on the applicant page, or the seed value of 1
            // when none was saved.
            refundApplicant.ApplicantKey = (int)this.GetStateValue(m_ApplicantKey);

            // refundTransaction is passed by ref, so the transaction number read below for the
            // receipt comes from the object the call leaves there.
            result = trade.RefundOverpayments(ref refundTransaction, refundApplicant, feeTransaction, supervisorApproval);
            if (result.IsSuccess)
            {
                // What the receipt page reads depends on the CDR Billing license: the billing
                // refund keys as a string, or the refund transaction number as an int.
                if (this.CurrentUser.HasPurchasedServerLicense("CDR Billing") == true)
                {
                    this.SaveStateValue(m_SaveRefundKey, trade.Application.RefundKeysBilling);
                }
                else
                {
                    this.SaveStateValue(m_SaveRefundKey, refundTransaction.RefundTransactionNumber);
                }

                this.SetViewPage(PagePath + "/TradeFeeRefundOverpaymentReceipt.aspx");
                AddCurrentPage("TradeFeeRefundOverpaymentReceipt.aspx");
            }
            else if (result.Code == cNoLineItemSetupOnTrans 
                || result.Code == cNoBillTypeFound 
                || result.Code == cNoApprovalLevel 
                || result.Code == cApprovalAmountEmpty
                || result.Code == cNoApprovalSetup
                || result.Code == cNoDefaultAdjustmentSetup
                || result.Code == cApprovalLevelNotSet)

            {
                // The result is replaced by the message box result, so the caller sees how the box
                // was handled rather than the refusal code.
                String message = "Overpayment approval not allowed";
                switch (result.Code)
                {
                    case cNoLineItemSetupOnTrans:
                        message += " - No line item setup associated.";
                        break;
                    case cNoBillTypeFound:
                        message += " - No bill type defined.";
                        break;
                    case cNoApprovalLevel:
                        message += " - No Approval level.";
                        break;
                    case cApprovalAmountEmpty:
                        message += " - Approval amounts are all zero.";
                        break;
                    case cNoApprovalSetup:
                        message += " - Approval setup not defined.";
                        break;
                    case cNoDefaultAdjustmentSetup:
                        message += " - No default adjustment setup.";
                        break;
                    case cApprovalLevelNotSet:
                        message += " - Approval level not set.";
                        break;
                    default:
                        break;
                }
                result = this.OpenMessageBox(message);
            }

            return result;
        }

        private Result GetSelectedApplicant()
        {
            Result result = Result.Success;

            // The dropdown value is saved as the contact type even when no payee is then found.
            String payeeContactType = (String)this.GetControlValue("ddbContactType");
            if (payeeContactType != null)
            {
                this.SaveStateValue(m_ContactType, payeeContactType);
                // Compared in upper case, so Licensee and LICENSEE both select the primary
                // applicant.
                if (payeeContactType.ToUpper() == "LICENSEE")
                {
                    ICommonApplication commonApplication = this.CompList.GetById<ICommonApplication>(m_Trade);
                    if (commonApplication != null)
                    {
                        ICommonApplicant primaryApplicant = null;
                        // The primary applicant's key becomes the payee; a failed or empty lookup
                        // adds NoDataFound to the result.
                        result = commonApplication.GetPrimaryApplicant(ref primaryApplicant);
                        if (result.IsSuccess == true && primaryApplicant != null)
                        {
                            this.SaveStateValue(m_ApplicantKey, primaryApplicant.PrimaryKey);
                        }
                        else
                        {
                            result += Result.NoDataFound;
                        }
                    }
                    else
                    {
                        // Without the license component the key falls back to 1 and NoDataFound is
                        // returned.
                        this.SaveStateValue(m_ApplicantKey, 1);
                        result = Result.NoDataFound;
                    }  
                }
                else
                {
                    String controlId = "gApplicants";
                    if (controlId != null)
                    {
                        // For other contact types the payee comes from the selected rows of the
                        // gApplicants grid state; without that grid state the key is left
                        // unchanged and success is returned.
                        GridState gridApplicants = this.GetControlValueContaining(controlId) as GridState;
                        if (gridApplicants != null)
                        {
                            if (gridApplicants.SelectedRows.Count > 0)
                            {
                                // Each selected row's cell bound to ApplicantKey is parsed as an
                                // int and saved, so with several rows selected the last one
                                // processed wins; cells whose column has no ID are skipped.
                                foreach (GridState.GridRow gridRow in gridApplicants.SelectedRows)
                                {
                                    foreach (GridState.GridCell gridCell in gridRow.Cells)
                                    {
                                        if (gridCell.Column.ID != null)
                                        {
                                            if (gridCell.Column.Bind.CompareTo(m_ApplicantKey) == 0)
                                            {
                                                int applicantKey = int.Parse(gridCell.Value.ToString());
                                                this.SaveStateValue(m_ApplicantKey, applicantKey);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With no row selected the user is told, the key falls back to 1,
                                // and NoDataFound keeps the wizard on this page.
                                OpenMessageBox("There is no selected license contact");
                                this.SaveStateValue(m_ApplicantKey, 1);
                                result = Result.NoDataFound;
                            }
                        }
                    }
                }
            }

            return result;
        }

        public Result OnPayeeOptionSelect()
        {
            Result result = Result.Success;

            String payeeContactType = (String)this.GetControlValue("ddbContactType");
            if (payeeContactType != null)
            {
                // Licensee shows the licensee's contact read-only; any other choice swaps in the
                // additional contacts list and, when the swap succeeds, sets the responsible
                // account holder column for this application type.
                if (payeeContactType.ToUpper() == "LICENSEE")
                {
                    String classname = "";
                    String view = "";
                    classname = "Welririx.Resources.ContactReadOnlyApplet";
                    view = "TradeLicense.Licensee.ContactKey";
                    result = this.ChangeContainerChild("uccPayeeSwap", null, classname, view, false, new Object[] { false, false });
                }
                else
                {
                    result = this.SwapView("uccPayeeSwap", PagePath + "/TradeFeeAdditionalContacts.ascx");
                    if (result.IsSuccess == true)
                    {
                        ICommonApplication commonApplication = this.CompList.GetById<ICommonApplication>(m_Trade);
                        Grid gridApplicantLists = this.FindControl<Grid>("gApplicants");
                        if (commonApplication != null)
                        {
                            result = this.ShowHideRespAccountHolderGridColumn(gridApplicantLists, commonApplication.CommonApplicationType, null, "gcRespAccountHolder");
                        }
                    }
                }
            }

            return result;
        }

        public Result OngApplicantsSelect()
        {
            // Grid selection needs no action here; the selected rows are read later by
            // GetSelectedApplicant.
            return Result.Success;
        }
        #endregion
    }
}
