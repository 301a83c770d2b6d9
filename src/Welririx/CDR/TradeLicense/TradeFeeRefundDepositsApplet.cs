/*
 * Runs a trade license deposit refund as two pages, a refund selection page and a receipt page,
 * inside one applet whose state survives between requests. SetDefaultValues seeds the state and
 * the component list (license, fee transaction, fee, supervisor approval). InitView loads the
 * license by key, opens the selection page and pushes its name onto a page stack kept in state.
 * InitialLoad looks at the top of that stack to decide which page it is preparing. OnFeeRefund
 * reads the chosen payee and the selected deposit rows, asks the license to refund them, then
 * pushes and shows the receipt page, whose InitialLoad pass draws one block of labels for each
 * refund transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Label = Welririx.UI.Web.Controls.Label;
using Welririx.Web.StateSettings;
using Welririx.Search.WebUI;
using Welririx.CDR;
using Welririx.Resources;
using Welririx.CDR.TradeLicense;
using System.Web.UI.HtmlControls;
using Welririx.Billing;

namespace Welririx.CDR.TradeLicense
{
   /// <summary>
   /// The applet keeps no instance fields of its own; everything that must outlive a request goes
   /// through GetStateValue and SaveStateValue under the string keys below, or into CompList under
   /// the component IDs below.
   /// </summary>
   public class TradeFeeRefundDepositsApplet : CDRCommonApplet.CDRFeePayAppletBase
   {
      #region Member Variables
      /// <summary>
      /// IDs under which components are stored in and fetched from CompList; the literal
      /// "TradeLicense" used elsewhere in the class is the same ID as m_Lic.
      /// </summary>
      private const string m_Lic = "TradeLicense";
      private const string m_FeeTransaction = "FeeTransaction";
      private const string m_Fee = "Fee";
      private const string m_SupervisorApproval = "SupervisorApproval";
      /// <summary>
      /// State keys: PageNav holds a Stack of page file names, ApplicantKey an int, ContactType the
      /// payee dropdown value, and the last two hold ArrayLists of selected fees and refund
      /// transaction numbers.
      /// </summary>
      private const string m_PageNav = "PageNav";
      private const string m_ApplicantKey = "ApplicantKey";
      private const string m_ContactType = "ContactType";
      private const string m_SelectedDepAcct = "SelectedDepositAccounts";
      private const string m_RefundTrans = "RefundTransactions";
      /// <summary>
      /// Pixel layout for the receipt rows: the first row sits at top 128, each later row 16 pixels
      /// lower, with left offsets for the columns and 200 as the width of the amount label.
      /// </summary>
      private const int m_iFirstRowTop = 128;
      private const int m_iFirstColOffset = 16;
      private const int m_iSecondColOffset = 240;
      private const int m_iFirstXtraColOffset = 26;
      private const int m_iRowSpacing = 16;
      private const int m_iTotalChangeOffset = 200;
      #endregion
      public TradeFeeRefundDepositsApplet() : base() { }

      #region Properties

      /// <summary>
      /// Returns null until SetDefaultValues has stored an empty list, so GetSelectedDeposits
      /// relies on that call having run before it calls Clear and Add on the result.
      /// </summary>
      protected System.Collections.ArrayList SelectedDepositAccounts
      {
         get
         {
            if (this.GetStateValue(m_SelectedDepAcct) != null)
            {
               return (System.Collections.ArrayList)GetStateValue(m_SelectedDepAcct);
            }
            return null;
         }
         set
         {
            this.SaveStateValue(m_SelectedDepAcct, value);
         }
      }

      /// <summary>
      /// Holds the transaction numbers returned by RefundDeposits, stored only without the CDR
      /// Billing license; LoadPrintReceiptPage reads each item back with an int cast.
      /// </summary>
      protected System.Collections.ArrayList RefundTransactions
      {
         get
         {
            if (this.GetStateValue(m_RefundTrans) != null)
            {
               return (System.Collections.ArrayList)GetStateValue(m_RefundTrans);
            }
            return null;
         }
         set
         {
            this.SaveStateValue(m_RefundTrans, value);
         }
      }
      #endregion
      /// <summary>
      ///  This method is responsible for pushing current page's URL
      ///  onto the page stack.
      /// </summary>
      /// <param name="sCurrentPageUrl">String: Current Page URL</param>
      /// 
      #region Private Methods
      private void AddCurrentPage(string sCurrentPageUrl)
      {
         // The stack lives in state, so pushing onto the instance it returns changes the stored
         // navigation history directly, with no further save.
         Stack stackPageNav = (Stack)GetStateValue(m_PageNav);
         // When no stack is stored yet, the URL is silently dropped.
         if (stackPageNav != null)
         {
            stackPageNav.Push(sCurrentPageUrl);
         }
      }

      /// <summary>
      ///   This method is responsible for popping the current page and retrieving
      ///   the previous page URL off the stack.
      /// </summary>
      /// <returns>Previous Page URL (String)</returns>
      private string GetPreviousPage()
      {
         // Returns an empty string when no stack is stored.
         string sResult = "";

         Stack stackPageNav = (Stack)GetStateValue(m_PageNav);
         if (stackPageNav != null)
         {
            // Pop removes the current page and Peek reads the one below it, so the stack needs at
            // least two entries; Peek on an empty Stack throws InvalidOperationException.
            stackPageNav.Pop();
            sResult = (string)stackPageNav.Peek();
         }

         return sResult;
      }


      /// <summary>
      /// Reads the top of the page stack without removing it; InitialLoad uses this name to tell
      /// the selection page from the receipt page.
      /// </summary>
      private string GetCurrentPage()
      {
         string sResult = "";

         Stack stackPageNav = (Stack)GetStateValue(m_PageNav);
         if (stackPageNav != null)
         {
            // Peek throws InvalidOperationException on an empty stack, so a page must already have
            // been pushed, as InitView does before the selection page loads.
            sResult = (string)stackPageNav.Peek();
         }
         return sResult;
      }

      #endregion


      #region Workflow Wizard Related Methods

      protected override Result RetrieveStateSettings()
      {
         return base.RetrieveStateSettings();
      }

      protected override void SaveStateSettings(bool final)
      {
         base.SaveStateSettings(final);
      }

      /// <summary>
      /// Runs the base cleanup first, then removes the five state keys this class adds, so a new
      /// run of the wizard begins without earlier navigation, payee or selections.
      /// </summary>
      protected override void CleanUpStateSettings()
      {
         base.CleanUpStateSettings();
         this.ClearStateValue(m_PageNav);
         this.ClearStateValue(m_ApplicantKey);
         this.ClearStateValue(m_SelectedDepAcct);
         this.ClearStateValue(m_RefundTrans);
         this.ClearStateValue(m_ContactType);
      }
      #endregion

      #region InitComp Related Methods
      /// <summary>
      /// Sets any defaults for the controls on the applet, and handles
      /// any system metafields that should not be controled via MetaData.
      /// This method overrides the base Applet SetDefaultValues method
      /// which gets called after all MetaComponent controls on an applet
      /// form have been initialized, and after the MetaData has been loaded
      /// into the controls.
      /// </summary>
      /// <returns></returns>
      protected override Result SetDefaultValues()
      {
         Result rResult = Result.Success;

         try
         {
            //initialize stack
            Stack stackPageNav = new Stack();
            // A freshly created Stack is never null, so the empty stack is always saved, replacing
            // any earlier navigation history.
            if (stackPageNav != null)
            {
               // The stack starts empty; InitView pushes the first page after the license loads.
               this.SaveStateValue(m_PageNav, stackPageNav);
            }
            // Initialize the applicant key.
            this.SaveStateValue(m_ApplicantKey, 1);
            // Both lists start empty so that later code can Clear, Add and Count them without a
            // null check.
            this.SelectedDepositAccounts = new ArrayList();
            this.RefundTransactions = new ArrayList();
            // Keep this statement to make sure the metadata gets initialized
            rResult = base.SetDefaultValues();
            // The base call above may have filled CompList; clearing it makes the license
            // component added next the first entry.
            if (this.CompList != null)
            {
               this.CompList.Clear();
            }
            // Initialize the components in comp list.
            this.CompList.Add(this.NewComponent("Welririx.CDR.TradeLicense.TradeLicense", this.Context.CurrentUser), m_Lic);
            // Each of the three helper components is added only when no component with that ID is
            // present and the factory returned a non-null object.
            if (this.CompList.GetByID(m_FeeTransaction) == null)
            {
               IFeeTransaction ftFeeTransaction = (IFeeTransaction)ServerApplication.NewComponent("Welririx.CDR.FeeTransaction", null, this.CurrentUser);
               if (ftFeeTransaction != null)
               {
                  this.CompList.Add(ftFeeTransaction, m_FeeTransaction);
               }
            }
            if (this.CompList.GetByID(m_Fee) == null)
            {
               IFee fFee = (IFee)ServerApplication.NewComponent("Welririx.CDR.Fee", null, this.CurrentUser);
               if (fFee != null)
               {
                  this.CompList.Add(fFee, m_Fee);
               }
            }
            if (this.CompList.GetByID(m_SupervisorApproval) == null)
            {
               // The supervisor approval component is later handed the loaded license in
               // OnFeeRefund before the refund runs.
               ISupervisorApproval saSupervisorApproval = (ISupervisorApproval)ServerApplication.NewComponent("Welririx.CDR.TradeLicense.SupervisorApproval", null, this.CurrentUser);
               if (saSupervisorApproval != null)
               {
                  this.CompList.Add(saSupervisorApproval, m_SupervisorApproval);
               }
            }
         }
         catch (System.Exception exc)
         {
            // Any exception during setup is shown in the error box and swallowed, so the method
            // still returns whatever rResult held at that point.
            this.OpenErrorBox(exc);
         }

         return rResult;
      }

      /// <summary>
      /// Performs initial control state processing after the applet is first loaded.
      /// </summary>
      protected override Result InitialLoad()
      {
         Result rResult = Result.Success;

         // The base load result is combined with Success through the + operator, and nothing below
         // runs unless that combined result is a success.
         rResult += base.InitialLoad();

         if (rResult.IsSuccess)
         {
            // The top of the page stack tells which page is loading: InitView pushes the selection
            // page and OnFeeRefund pushes the receipt page.
            string sCurrentPage = this.GetCurrentPage();
            if (sCurrentPage.CompareTo("TradeFeeRefundDeposits.aspx") == 0)
            {

               // For non-Billing customers, allow selection of any applicant type to allow enter any contact for refund
               if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
               {
                  // The license is only checked for null here; the payee view is then bound by
                  // path to the licensee contact key.
                  ITradeLicense tlTradeLicense = (ITradeLicense)CompList.GetByID("TradeLicense");
                  if (tlTradeLicense != null)
                  {
                     // Set the default value for ddbContactType as Licensee.
                     DropDownBox ddbContactType = (DropDownBox)this.FindControl("ddbContactType");
                     if (ddbContactType != null)
                     {
                        string sPath = "";
                        string sKey = "";
                        // The dropdown default and the ContactType state value are set together so
                        // that OnFeeRefund and LoadPrintReceiptPage see the same payee type the
                        // page shows.
                        ddbContactType.DefaultValue = "Licensee";
                        this.SaveStateValue(m_ContactType, "Licensee");
                        sPath = "Welririx.Resources.ContactReadOnlyApplet";
                        sKey = "TradeLicense.Licensee.ContactKey";
                        // Replaces the payee container child with the read-only contact applet
                        // bound to TradeLicense.Licensee.ContactKey; its result becomes the method
                        // result.
                        rResult = base.ChangeContainerChild("uccPayeeSwap", null, sPath, sKey, false, new object[] { false, false });
                     }
                  }
               }
               // If using Billing module, then fee must be applied to responsible account holder only.
               else
               {
                  // With CDR Billing, the payee is fixed to the license's responsible account
                  // holder, so the dropdown default follows that contact.
                  ICommonApplication appTradeLicense = CompList.GetById<ICommonApplication>("TradeLicense");

                  if (appTradeLicense != null)
                  {
                     ICommonApplicant respAccountHolder = null;

                     // A failed lookup or a null holder leaves the dropdown without a default and
                     // returns the lookup result.
                     rResult = appTradeLicense.GetRespAccountHolder(ref respAccountHolder);

                     if (rResult.IsSuccess && respAccountHolder != null)
                     {
                        DropDownBox ddbContactType = (DropDownBox)this.FindControl("ddbContactType");

                        if (ddbContactType != null)
                        {
                           // A primary holder is shown through the licensee view, with the same
                           // steps as the non-Billing branch.
                           if (respAccountHolder.IsPrimary)
                           {
                              string sPath = "";
                              string sKey = "";
                              ddbContactType.DefaultValue = "Licensee";
                              this.SaveStateValue(m_ContactType, "Licensee");
                              sPath = "Welririx.Resources.ContactReadOnlyApplet";
                              sKey = "TradeLicense.Licensee.ContactKey";
                              rResult = base.ChangeContainerChild("uccPayeeSwap", null, sPath, sKey, false, new object[] { false, false });
                           }
                           else
                           {
                              // Set the default value for ddbContactType as AdditionalContacts.
                              ddbContactType.DefaultValue = "AdditionalContacts";
                              // Any other holder is an additional contact, so the view swaps to
                              // the additional contacts control and the grid row for that holder
                              // is selected in it.
                              this.SaveStateValue(m_ContactType, "AdditionalContacts");
                              this.SwapView("uccPayeeSwap", this.PagePath + "/TradeFeeAdditionalContacts.ascx");

                              // Select responsible account holder
                              Grid gridLicenseContact = this.FindControl<Grid>("gApplicants");

                              if (gridLicenseContact != null)
                              {
                                 respAccountHolder = null;
                                 // The holder variable is cleared first because the helper returns
                                 // it through an out parameter; it selects the matching row in the
                                 // gApplicants grid.
                                 rResult = SelectAndGetResponsibleAccountHolder(appTradeLicense, gridLicenseContact, out respAccountHolder);
                                 if (rResult.IsSuccess)
                                 {
                                    // Only after the row is selected is the responsible account
                                    // holder column shown or hidden for the application type.
                                    rResult = ShowHideRespAccountHolderGridColumn(gridLicenseContact, appTradeLicense.CommonApplicationType, null, "gcRespAccountHolder");
                                 }
                              }
                           }
                        }
                     }

                  }
               }
            }
            else if (sCurrentPage.CompareTo("TradeFeeRefundDepositsReceipt.aspx") == 0)
            {
               // The receipt page is filled from state written during OnFeeRefund: ApplicantKey,
               // ContactType and, without Billing, RefundTransactions.
               rResult = this.LoadPrintReceiptPage();
            }
         }
         // Page names other than the two handled above leave the controls unchanged and return the
         // base load result.
         return rResult;
      }

      /// <summary>
      /// This method is the InitView object method that is associated with the sending window of the applet.
      /// </summary>
      /// <param name="objKey"></param>
      public override Result InitView(Object objKey)
      {
         Result rResult = Result.Success;

         try
         {
            // objKey must be a boxed int; any other type throws InvalidCastException, which the
            // catch below sends to the error box.
            int iTradeLicKey = (int)objKey;
            // The license component comes from SetDefaultValues, so that method must have run
            // before this one.
            ITradeLicense tlTradeLicense = (ITradeLicense)this.CompList.GetByID(m_Lic);
            tlTradeLicense.TradeLicenseKey = iTradeLicKey;
            // The page opens only when the license loads; otherwise the load result is returned
            // and no page is pushed.
            rResult = tlTradeLicense.LoadByKey();

            if (rResult.IsSuccess)
            {
               // Opens the selection page in an 800 by 636 window.
               rResult = this.OpenWindow(this.PagePath + "/TradeFeeRefundDeposits.aspx", 800, 636);
               // The page name is pushed after the window call, whatever its result, so that
               // InitialLoad finds it on top of the stack.
               AddCurrentPage("TradeFeeRefundDeposits.aspx");
            }
         }
         catch (System.Exception exc)
         {
            this.OpenErrorBox(exc);
         }
         return rResult;
      }

      #endregion

      #region Gui Event Handler

      /// <summary>
      /// This is an event handler method called prior to returning licensee/contact information 
      /// from grid that contains list of applicants.
      /// </summary>
      /// <returns>Result object</returns>
      #region OngApplicantsSelect
      public Result OngApplicantsSelect()
      {
         // Returns Success and changes no state or control.
         Result rResult = Result.Success;

         return rResult;
      }
      #endregion

      /// <summary>
      /// This is an event handler method called when the selections 
      /// are changed in the payee radio button
      /// </summary>
      /// <returns>Result object</returns>   
      public Result OnPayeeOptionSelect()
      {
         Result rResult = Result.Success;
         // The dropdown value decides which payee view is shown; the check below compares it in
         // upper case, so "Licensee" and "licensee" behave the same.
         String sInput = (String)this.GetControlValue("ddbContactType");

         if (sInput != null)
         {
            if (sInput.ToUpper() == "LICENSEE")
            {
               string sPath = "";
               string sKey = "";
               sPath = "Welririx.Resources.ContactReadOnlyApplet";
               sKey = "TradeLicense.Licensee.ContactKey";
               // The licensee payee is shown through the read-only contact applet bound to the
               // licensee contact key, as in InitialLoad.
               rResult = base.ChangeContainerChild("uccPayeeSwap", null, sPath, sKey, false, new object[] { false, false });
            }
            else
            {
               // Any other value, not only AdditionalContacts, swaps in the additional contacts
               // control holding the gApplicants grid.
               this.SwapView("uccPayeeSwap", this.PagePath + "/TradeFeeAdditionalContacts.ascx");
               if (rResult.IsSuccess)
               {
                  ICommonApplication appTradeLicense = CompList.GetById<ICommonApplication>("TradeLicense");
                  Grid gridLicenseContact = this.FindControl<Grid>("gApplicants");

                  if (appTradeLicense != null)
                  {
                     // Once the grid is in the view, the responsible account holder column is
                     // shown or hidden for the license's application type.
                     rResult = base.ShowHideRespAccountHolderGridColumn(gridLicenseContact, appTradeLicense.CommonApplicationType, null, "gcRespAccountHolder");
                  }
               }
            }
         }

         return rResult;
      }


      /// <summary>
      /// Checks each edited deposit row: the refund amount must not exceed the deposit amount and
      /// must be above NullDefault.DecimalDefault, and SaveGridData runs for each row that passes;
      /// for example a deposit of 50 with a refund of 60 gets the "Invalid Amount" validation
      /// message on gcRefundAmt.
      /// </summary>
      protected override Result UpdateGridRows(GridState gs)
      {
         Result rResult = Result.Success;

         System.Collections.IEnumerator iterator = gs.UpdatedRows.GetEnumerator();
         // The loop stops at the first row whose handling returns a failure, so later edited rows
         // are not checked.
         while (rResult.IsSuccess && iterator.MoveNext())
         {
            decimal decRefundAmount = NullDefault.DecimalDefault;
            decimal decDepositAmount = NullDefault.DecimalDefault;

            GridState.GridRow aRow = (GridState.GridRow)iterator.Current;
            GridState.GridCell gcRefundAmount = aRow.Cells["gcRefundAmt"];

            // decimal.Parse throws FormatException on a non-numeric cell and there is no catch
            // here, so such input leaves the method by exception.
            decRefundAmount = decimal.Parse(gcRefundAmount.Value.ToString());
            GridState.GridCell gcDepositAmount = aRow.Cells["gcAmount"];
            decDepositAmount = decimal.Parse(gcDepositAmount.Value.ToString());

            // The deposit limit is tested first, so a refund above the deposit gets the validation
            // message even when it is positive.
            if (decRefundAmount > decDepositAmount)
            {
               rResult = this.SetValidationMessage("gDepositAccts!gcRefundAmt", "Invalid Amount");
            }
            else if (decRefundAmount > NullDefault.DecimalDefault)
            {
               // A refund that fits within the deposit and is above the default value is saved
               // through SaveGridData for this row.
               rResult = this.SaveGridData();
            }
            else
            {
               // A refund at or below NullDefault.DecimalDefault gets the localized
               // RefundDepositAmtNotGreaterThanZero message instead of being saved.
               string message = ServerApplication.Strings.LoadLocalString("RefundDepositAmtNotGreaterThanZero", this);
               rResult = this.OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.Information);
            }

         }

         return rResult;
      }
      /// <summary>
      /// This is an event handler method called when the Refund Fee button is clicked.
      /// </summary>
      /// <returns>Result object</returns>   
      public Result OnFeeRefund()
      {
         Result rResult = Result.Success;
         bool bProceed = true;
         // Filled by RefundDeposits through its ref parameter with the numbers of the refund
         // transactions it creates.
         ArrayList aRefundTransacton = new ArrayList();


         // Nothing runs when page validation fails, and the method then returns Success.
         if (this.ValidatePageControls() && aRefundTransacton != null)
         {
            // GetSelectedApplicant stores ContactType and ApplicantKey in state; when it returns
            // NoDataFound the deposit grid is not read, and the test below also skips the refund.
            rResult = this.GetSelectedApplicant();
            if (rResult.Code != Result.NoDataFound.Code)
            {
               // Rebuilds SelectedDepositAccounts from the checked rows of gDepositAccts.
               rResult = this.GetSelectedDeposits();
            }

            if (rResult.Code != Result.NoDataFound.Code)
            {
               ITradeLicense tlTradeLicense = (ITradeLicense)CompList.GetByID(m_Lic);
               IFeeTransaction fTransaction = (IFeeTransaction)CompList.GetByID(m_FeeTransaction);
               IFee fFee = (IFee)CompList.GetByID(m_Fee);
               ISupervisorApproval saSupervisorApproval = (ISupervisorApproval)CompList.GetByID(m_SupervisorApproval);
               // Fresh contact components carry the payee identity into RefundDeposits; only one
               // of them gets a key, depending on the payee type.
               ILicenseContact licContact = (ILicenseContact)ServerApplication.NewComponent("Welririx.CDR.TradeLicense.LicenseContact", null, CurrentUser);
               IContact iConcact = (IContact)ServerApplication.NewComponent("Welririx.Resources.Contact", null, CurrentUser);

               // The supervisor approval component is not part of this check, although it is used
               // inside the block.
               if (tlTradeLicense != null && fTransaction != null && fFee != null
                  && licContact != null && iConcact != null)
               {
                  // ContactType was just saved by GetSelectedApplicant from the dropdown, so it
                  // matches the payee chosen on the page.
                  string sContactType = (string)this.GetStateValue(m_ContactType);
                  if (sContactType != null)
                  {
                     // Figure out if applicant type is a licensee or an additional contact.
                     if (sContactType.ToUpper() == "LICENSEE")
                     {
                        // For a licensee the stored applicant key is the licensee's contact key,
                        // so it goes onto the contact component.
                        iConcact.ContactKey = (int)this.GetStateValue(m_ApplicantKey);
                     }
                     else
                     {
                        // For an additional contact the stored key is the applicant key read from
                        // the gApplicants grid row.
                        licContact.ApplicantKey = (int)this.GetStateValue(m_ApplicantKey);
                     }
                  }

                  if (rResult.IsSuccess)
                  {
                     if (bProceed)
                     {
                        Welririx.CDR.IRefundTransaction rTransaction = (Welririx.CDR.IRefundTransaction)ServerApplication.NewComponent("Welririx.CDR.RefundTransaction", null, CurrentUser);
                        // The fee transaction is tied to the license's application before the
                        // refund so that the refund is recorded against it.
                        fTransaction.Application.ApplicationKey = tlTradeLicense.Application.ApplicationKey;
                        saSupervisorApproval.TradeLicense = tlTradeLicense;
                        licContact.ApplicantKey = (int)this.GetStateValue(m_ApplicantKey);
                        // The license refunds every fee in SelectedDepositAccounts and returns the
                        // new transaction numbers in aRefundTransacton.
                        rResult = tlTradeLicense.RefundDeposits(this.SelectedDepositAccounts, ref aRefundTransacton, iConcact, licContact, fTransaction, saSupervisorApproval);

                        if (rResult.IsSuccess)
                        {
                           // Only without CDR Billing are the numbers kept in state; with Billing
                           // the receipt reads RefundKeysBilling from the license's application
                           // instead.
                           if (!CurrentUser.HasPurchasedServerLicense("CDR Billing"))
                           {
                              this.RefundTransactions = aRefundTransacton;
                           }

                           // The receipt page is shown and pushed onto the stack so that the next
                           // InitialLoad pass calls LoadPrintReceiptPage.
                           this.SetViewPage(this.PagePath + "/TradeFeeRefundDepositsReceipt.aspx");
                           AddCurrentPage("TradeFeeRefundDepositsReceipt.aspx");
                        }
                        else if (rResult.Code == 2290993L)
                        {
                           string message = ServerApplication.Strings.LoadLocalString("RefundDepositAmtNotGreaterThanZero", this);
                           rResult = this.OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.Information);
                           // Overwrites the message box result so that the caller sees Success.
                           rResult = Result.Success;
                        }

                     }
                  }
               }
            }
         }
         return rResult;
      }
      #endregion

      /// <summary>
      /// The applicant is saved into the temp variable to be used in feetransaction.
      /// </summary>
      /// <returns></returns>
      private Result GetSelectedApplicant()
      {
         Result rResult = Result.Success;
         // A null dropdown value leaves both the state and the result untouched, and the method
         // returns Success.
         String sInput = (String)this.GetControlValue("ddbContactType");
         if (sInput != null)
         {

            // Saving the raw dropdown value here is what OnFeeRefund and LoadPrintReceiptPage
            // later read as ContactType.
            this.SaveStateValue(m_ContactType, sInput);
            // Figure out if applicant type is a licensee or an additional contact.
            if (sInput.ToUpper() == "LICENSEE")
            {
               // For a licensee no grid is read; the license component's licensee contact key
               // becomes the applicant key.
               ITradeLicense tlTradeLicense = (ITradeLicense)CompList.GetByID(m_Lic);
               if (tlTradeLicense != null)
               {
                  //This is a licensee so save its Contact key directly for applicant key.
                  this.SaveStateValue(m_ApplicantKey, tlTradeLicense.Licensee.ContactKey);
               }
               else
               {
                  // Without a license component the key is reset to 1 and NoDataFound stops
                  // OnFeeRefund before any deposit is read.
                  this.SaveStateValue(m_ApplicantKey, 1);
                  rResult = Result.NoDataFound;
               }
            }
            else
            {
               //This is an additional contact so get the applicant key from the selected
               //row in the gApplicant grid.
               String sControlName = "gApplicants";
               if (sControlName != null)
               {
                  // The grid state is fetched with GetControlValueContaining, while
                  // GetSelectedDeposits uses GetControlValue for its grid.
                  GridState gridApplicants = this.GetControlValueContaining(sControlName) as GridState;
                  if (gridApplicants != null)
                  {
                     // An additional contact needs at least one checked applicant row; with none,
                     // the user gets a message and the key is reset.
                     if (gridApplicants.SelectedRows.Count > 0)
                     {
                        //Get the selected row.
                        System.Collections.IEnumerator enumerator = gridApplicants.SelectedRows.GetEnumerator();
                        // Every selected row is scanned and each match overwrites the stored key,
                        // so with several rows checked the last one read wins.
                        while (enumerator.MoveNext())
                        {
                           GridState.GridRow row = (GridState.GridRow)enumerator.Current;
                           foreach (GridState.GridCell cell in row.Cells)
                           {
                              //Get the licensee contact key and if it exists in the database
                              //store it into a temp variable.
                              if (cell.Column.ID != null)
                              {
                                 // The key is found by the cell's column binding equal to
                                 // "ApplicantKey", not by column position, so grid column order
                                 // does not matter.
                                 if (cell.Column.Bind.CompareTo(m_ApplicantKey) == 0)
                                 {
                                    // Int32.Parse throws on a non-numeric cell value.
                                    int iContactKey = Int32.Parse(cell.Value.ToString());
                                    this.SaveStateValue(m_ApplicantKey, iContactKey);
                                 }
                              }
                           }
                        }
                     }
                     else
                     {
                        string sMsg = "";
                        // The localized text is loaded by reference into sMsg; its result is
                        // replaced by NoDataFound below.
                        rResult = ServerApplication.Strings.LoadLocalString(ref sMsg, this, "NoSelectedLicenseContact", new string[0]);
                        this.OpenMessageBox(sMsg);
                        this.SaveStateValue(m_ApplicantKey, 1);
                        // NoDataFound tells OnFeeRefund to skip reading deposits and the refund.
                        rResult = Result.NoDataFound;
                     }
                  }
               }
            }
         }

         return rResult;
      }
      /// <summary>
      /// Turns each checked row of gDepositAccts into a new Fee component and appends it to
      /// SelectedDepositAccounts, the list RefundDeposits receives; with no rows checked the user
      /// gets a message and NoDataFound.
      /// </summary>
      private Result GetSelectedDeposits()
      {
         Result rResult = Result.Success;           
         string sControlName;
         sControlName = "gDepositAccts";

         if (sControlName != null)
         {
            GridState gridDepositAccts = this.GetControlValue(sControlName) as GridState;
            if (gridDepositAccts != null)
            {
               // The list is cleared before filling, so a second refund attempt does not resend
               // fees from an earlier selection.
               this.SelectedDepositAccounts.Clear();
               if (gridDepositAccts.SelectedRows.Count > 0)
               {
                  System.Collections.IEnumerator enumerator;
                  enumerator = gridDepositAccts.SelectedRows.GetEnumerator();
                  while (enumerator.MoveNext())
                  {
                     GridState.GridRow row = (GridState.GridRow)enumerator.Current;
                     // A factory call that returns null skips that row, so the list can hold fewer
                     // fees than there are checked rows.
                     IFee fFee = (IFee)ServerApplication.NewComponent("Welririx.CDR.Fee", null, CurrentUser);
                     if (fFee != null)
                     {
                        foreach (GridState.GridCell cell in row.Cells)
                        {
                           if (cell.Column.ID != null)
                           {
                              // Values are matched by column binding; columns bound to other names
                              // are ignored.
                              if (cell.Column.Bind.CompareTo("ApplicationFeeKey") == 0)
                              {
                                 int iValue;
                                 iValue = Int32.Parse(cell.Value.ToString());
                                 // Only a key above 1 is set on the fee; a smaller value leaves
                                 // the fee's key as the factory created it.
                                 if (iValue > 1)
                                    fFee.ApplicationFeeKey = iValue;
                              }
                              else if (cell.Column.Bind.CompareTo("TotalDepositAmount") == 0)
                              {
                                 // Both amounts use decimal.Parse, which throws on a non-numeric
                                 // cell.
                                 fFee.TotalDepositAmount = decimal.Parse(cell.Value.ToString());
                              }
                              else if (cell.Column.Bind.CompareTo("RefundDepositAmount") == 0)
                              {
                                 fFee.RefundDepositAmount = decimal.Parse(cell.Value.ToString());
                              }
                           }

                        }
                        // The fee is appended after all cells of its row are read, so each fee
                        // carries one row's key, deposit total and refund amount.
                        this.SelectedDepositAccounts.Add(fFee);

                     }
                  }
               }
               else
               {
                  // This message is a literal, not a localized string like the others in this
                  // class.
                  this.OpenMessageBox("There is no selected deposit accounts");
                  rResult = Result.NoDataFound;
               }
            }
         }

         return rResult;
      }



      /// <summary>
      /// Display fee transaction information in receipt page 
      /// </summary>
      private Result LoadPrintReceiptPage()
      {
         Result rResult = Result.Success;
         // The license contact is only used when the payee is an additional contact.
         ILicenseContact lContact = (ILicenseContact)ServerApplication.NewComponent("Welririx.CDR.TradeLicense.LicenseContact", null, CurrentUser);
         IContact iContact = (IContact)ServerApplication.NewComponent("Welririx.Resources.Contact", null, CurrentUser);
         // The applicant key is set as the contact key in both cases, but the contact is loaded
         // only for a licensee, since only a licensee's applicant key is a contact key.
         iContact.ContactKey = (int)this.GetStateValue(m_ApplicantKey);
         // A null ContactType skips the contact load and leaves name and address empty.
         string sContactType = (string)this.GetStateValue(m_ContactType);
         // Only a licensee's applicant key is its contact key
         if (sContactType != null && sContactType.ToUpper() == "LICENSEE")
            rResult = iContact.LoadByKey();
         if (rResult.IsSuccess)
         {
            string sName = "";
            string sAddress = "";
            if (sContactType != null)
            {
               if (sContactType.ToUpper() == "LICENSEE")
               {
                  if (iContact != null && rResult.IsSuccess)
                  {
                     // The name is built as first name, a space, the middle name with ". " when it
                     // is not empty, then the last name; first A, middle B and last C give "A B.
                     // C".
                     sName = iContact.Identity.FirstName.ToString() + " ";
                     if (iContact.Identity.MiddleName.Length > 0)
                        sName += iContact.Identity.MiddleName.ToString() + ". ";
                     sName += iContact.Identity.LastName.ToString();
                     // Each address line is followed by a newline only when it is not empty, then
                     // come the city and a space, the state with ",  " when present, and the
                     // postal code; city X, state Y and postal code Z give "X Y,  Z".
                     sAddress += iContact.AddressLine1.ToString();
                     if (iContact.AddressLine1.Length > 0)
                        sAddress += "\n";
                     sAddress += iContact.AddressLine2.ToString();
                     if (iContact.AddressLine2.Length > 0)
                        sAddress += "\n";
                     sAddress += iContact.City.ToString() + " ";
                     if (iContact.State.Length > 0)
                        sAddress += iContact.State.ToString() + ",  ";
                     sAddress += iContact.PostalCode.ToString();
                  }

               }
               else if (lContact != null)
               {
                  // For an additional contact the stored key is an applicant key, so the license
                  // contact is loaded first and its contact is reached through it.
                  lContact.ApplicantKey = (int)this.GetStateValue(m_ApplicantKey);
                  rResult = lContact.LoadByKey();

                  // The linked contact is loaded only when its key is above 1; otherwise name and
                  // address stay empty.
                  if (rResult.IsSuccess && lContact.Contact != null && lContact.Contact.ContactKey > 1)
                  {
                     // A failed load here sets rResult, which then stops the transaction rows
                     // below in the non-Billing branch.
                     rResult = lContact.Contact.LoadByKey();

                     if (rResult.IsSuccess)
                     {
                        sName = lContact.Contact.Identity.FirstName.ToString() + " ";
                        if (lContact.Contact.Identity.MiddleName.Length > 0)
                           sName += lContact.Contact.Identity.MiddleName.ToString() + ". ";
                        sName += lContact.Contact.Identity.LastName.ToString();
                        sAddress += lContact.Contact.AddressLine1.ToString();
                        if (lContact.Contact.AddressLine1.Length > 0)
                           sAddress += "\n";
                        sAddress += lContact.Contact.AddressLine2.ToString();
                        if (lContact.Contact.AddressLine2.Length > 0)
                           sAddress += "\n";
                        sAddress += lContact.Contact.City.ToString() + " ";
                        if (lContact.Contact.State.Length > 0)
                           sAddress += lContact.Contact.State.ToString() + ",  ";
                        sAddress += lContact.Contact.PostalCode.ToString();
                     }
                  }
               }
            }


            Label lbCust = (Label)this.FindControl("lbCustomer");
            // The customer label keeps its current text when no name was built, while the address
            // label below is always overwritten, possibly with an empty string.
            if (lbCust != null && sName.Length > 0)
            {
               lbCust.Text = sName + "\n";
            }
            Label lbAddr = (Label)this.FindControl("lbAddr");
            if (lbAddr != null)
            {
               lbAddr.Text = sAddress;
            }
         }

         // Without CDR Billing the receipt lists the transaction numbers saved in
         // RefundTransactions; with Billing it lists the deposit transactions named in
         // RefundKeysBilling.
         if (this.CurrentUser.HasPurchasedServerLicense("CDR Billing") == false)

         {

            // No rows are drawn when the list is missing or empty or when the contact step failed.
            if (RefundTransactions != null && RefundTransactions.Count > 0 && rResult.IsSuccess)
            {
               GroupBox gbReceipt = (GroupBox)this.FindControl("gbInfo");

               if (gbReceipt != null)
               {
                  int iComponentCnt = 1;
                  // iComponentCnt counts receipt rows; this line puts the first row at top 128 +
                  // (1 - 1) * 16 = 128 and moves the counter to 2.
                  int iITop = m_iFirstRowTop + (iComponentCnt++ - 1) * m_iRowSpacing;

                  foreach (object o in RefundTransactions)
                  {
                     // A new fee transaction component is created for each stored number and
                     // loaded by it.
                     IFeeTransaction ftFeeTransaction = ServerApplication.NewComponent<IFeeTransaction>(this.CurrentUser);

                     if (ftFeeTransaction != null)
                     {
                        ftFeeTransaction.TransactionNumber = (int)o;
                        Result rLoad = ftFeeTransaction.LoadByKey();
                        // A transaction that fails to load or has no data is skipped without a row
                        // and without moving the counter.
                        if (!rLoad.IsSuccess || rLoad.IsNoDataFound)
                           continue;
                        
                        // Number and date share one row; the first transaction puts them at top
                        // 128 with ID suffix _2, the number at left 16 and the date at left 240.
                        Label lTransNo = CreateLabel("Transaction #: " + ftFeeTransaction.TransactionNumber.ToString(), "lblRefundTransNo_" + iComponentCnt.ToString(),
                           m_iFirstColOffset, iITop, EditBox.TextFormats.Default, 0, 300, false);
                        gbReceipt.Controls.Add(lTransNo);

                        Label lTransDate = CreateLabel("Transaction Date: " + ftFeeTransaction.TransactionDateTime.ToString(), "lblRefundTransDate_" + iComponentCnt.ToString(),
                           m_iSecondColOffset, iITop, EditBox.TextFormats.Default, 0, 300, false);
                        gbReceipt.Controls.Add(lTransDate);


                        // Next row: 128 + (2 - 1) * 16 = 144 for the amount, with ID suffix _3 on
                        // both of its labels.
                        iITop = m_iFirstRowTop + (iComponentCnt++ - 1) * m_iRowSpacing;

                        Label lTransAmtLabel = CreateLabel("Transaction Amount: ", "lblRefundTransAmtTxt_" + iComponentCnt.ToString(),
                           m_iFirstColOffset, iITop, EditBox.TextFormats.Default, 0, 300, false);
                        gbReceipt.Controls.Add(lTransAmtLabel);

                        // The amount label is currency formatted with 2 decimal places and is 200
                        // pixels wide at left 26.
                        Label lTransAmt = CreateLabel(ftFeeTransaction.Amount.ToString(), "lblRefundTransAmt_" + iComponentCnt.ToString(),
                           m_iFirstXtraColOffset, iITop, EditBox.TextFormats.Currency, 2, m_iTotalChangeOffset, false);
                        gbReceipt.Controls.Add(lTransAmt);

                        

                        // The separator line takes top 128 + (3 - 1) * 16 = 160 and the counter
                        // leaves at 4, so each transaction advances three rows and the next number
                        // and date row is placed at the line's top.
                        iITop = m_iFirstRowTop + (iComponentCnt++ - 1) * m_iRowSpacing;
                        HtmlGenericControl hrControl = CreateHorizontalLine(m_iFirstColOffset, iITop, 290);
                        gbReceipt.Controls.Add(hrControl);

                     }
                  }//foreach loop

               }

            }
            // The non-Billing branch returns here; the label creation inside the loop does not
            // change rResult.
            return rResult;
         }
         else
         {
            ITradeLicense tlTradeLicense = (ITradeLicense)CompList.GetByID("TradeLicense");
            // RefundKeysBilling is a comma-separated list of deposit transaction numbers; each
            // item goes through Convert.ToInt64, which throws on an empty or non-numeric item.
            String sDepTransNos = tlTradeLicense.Application.RefundKeysBilling;
            GroupBox gbReceipt = (GroupBox)this.FindControl("gbInfo");

            if (gbReceipt != null)
            {
               int iComponentCnt = 1;
               int iITop = m_iFirstRowTop + (iComponentCnt++ - 1) * m_iRowSpacing;
               // Each key is loaded as a deposit transaction and drawn with the same three-row
               // layout and ID suffixes as the non-Billing branch.
               foreach (string sDepTransNo in sDepTransNos.Split(','))
               {
                  long lDepTransNumber = Convert.ToInt64(sDepTransNo); 
                  Welririx.Billing.IDepositTransaction bTransaction; bTransaction = ServerApplication.NewComponent("Welririx.Billing.DepositTransaction", null, CurrentUser.UserInfo) as Welririx.Billing.IDepositTransaction;
                  bTransaction.DepositTransactionNumber = lDepTransNumber;
                  // rResult is overwritten for each key, so the method returns the load result of
                  // the last key in the list.
                  rResult = bTransaction.Load();
               // A key that fails to load or has no data draws no rows and leaves the counter and
               // top position unchanged.
               if (rResult.IsSuccess && !rResult.IsNoDataFound)

                 {
                     Label lTransNo = CreateLabel("Transaction #: " + bTransaction.DepositTransactionNumber.ToString(), "lblRefundTransNo_" + iComponentCnt.ToString(),
                        m_iFirstColOffset, iITop, EditBox.TextFormats.Default, 0, 300, false);
                     gbReceipt.Controls.Add(lTransNo);

                     Label lTransDate = CreateLabel("Transaction Date: " + bTransaction.TransactionDateTime.ToString(), "lblRefundTransDate_" + iComponentCnt.ToString(),
                        m_iSecondColOffset, iITop, EditBox.TextFormats.Default, 0, 300, false);
                     gbReceipt.Controls.Add(lTransDate);


                     // Row arithmetic matches the non-Billing branch: the amount goes one row
                     // below the number and date.
                     iITop = m_iFirstRowTop + (iComponentCnt++ - 1) * m_iRowSpacing;

                     Label lTransAmtLabel = CreateLabel("Transaction Amount: ", "lblRefundTransAmtTxt_" + iComponentCnt.ToString(),
                        m_iFirstColOffset, iITop, EditBox.TextFormats.Default, 0, 300, false);
                     gbReceipt.Controls.Add(lTransAmtLabel);

                     Label lTransAmt = CreateLabel(bTransaction.TransactionAmount.ToString(), "lblRefundTransAmt_" + iComponentCnt.ToString(),
                        m_iFirstXtraColOffset, iITop, EditBox.TextFormats.Currency, 2, m_iTotalChangeOffset, false);
                     gbReceipt.Controls.Add(lTransAmt);

                     

                     // The separator line ends this transaction's block; the counter has moved
                     // three steps since the block began.
                     iITop = m_iFirstRowTop + (iComponentCnt++ - 1) * m_iRowSpacing;
                     HtmlGenericControl hrControl = CreateHorizontalLine(m_iFirstColOffset, iITop, 290);
                     gbReceipt.Controls.Add(hrControl);
                  }
               }
            }
         }
         return rResult;
      }

      /// <summary>
      /// Builds an absolutely positioned label from pixel offsets; format and decimal places let
      /// one helper draw both plain text and currency amounts, and the ID must be unique within the
      /// group box it is added to.
      /// </summary>
      private Label CreateLabel(String text, String ID, int leftOffset, int topOffset, EditBox.TextFormats format,
         short decimalPlaces, int width, bool multiLine)
      {
         Label lbl = new Label();
         lbl.Text = text;
         lbl.Style["POSITION"] = "absolute";
         lbl.FormatType = format;
         lbl.DecimalPlaces = decimalPlaces;
         lbl.Width = Unit.Pixel(width);
         lbl.Style["TOP"] = topOffset.ToString() + "px";
         lbl.ID = ID;
         lbl.Style["LEFT"] = leftOffset.ToString() + "px";
         lbl.AllowInternalLineBreak = multiLine;
         return lbl;
      }
      /// <summary>
      /// Builds an absolutely positioned hr element, one pixel thick, as the separator between
      /// receipt transactions, with its width set through the width attribute rather than through
      /// style.
      /// </summary>
      private HtmlGenericControl CreateHorizontalLine(int leftOffset, int topOffset, int width)
      {
         HtmlGenericControl hrControl = new HtmlGenericControl("hr");
         hrControl.Style["TOP"] = topOffset.ToString() + "px";
         hrControl.Style["LEFT"] = leftOffset.ToString() + "px";
         hrControl.Style["POSITION"] = "absolute";
         hrControl.Attributes["width"] = width.ToString() + "px";
         hrControl.Attributes["SIZE"] = "1";
         return hrControl;
      }

   }

}
