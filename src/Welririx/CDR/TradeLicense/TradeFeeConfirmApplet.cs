using System;
using System.Collections;
using System.Data;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data.Paging;
using Welririx.CDR;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Util;

namespace Welririx.CDR.TradeLicense
{
  /// <summary>
  /// Summary description for TradeFeeConfirmApplet.
  /// </summary>
  public class TradeFeeConfirmApplet : Welririx.UI.Web.ChildVisualApplet
	{
		// Component names
		private const string m_Trade = "TradeLicense";
		/// <summary>
		/// Key of the fee payment component in CompList.
		/// </summary>
		private const string m_FeePayment = "FeePayment";
		//Other objects
		private const string m_PageNav = "PageNav";
		//Other variables to store in AppletState
		private const string m_PaymentKey = "PaymentKey";
		/// <summary>
		/// State key holding the client ID of the confirm-amount edit box, saved by SetPaymentData.
		/// </summary>
		private const string m_ConfirmAmtID = "ConfirmAmtID";

    /// <summary>
    /// TradeFeeConfirmApplet Constructor
    /// </summary>
    public TradeFeeConfirmApplet()
    {
      
    }

    /// <summary>
    /// This method should load all the settings needed for the applet
    /// </summary>
    /// <returns>Result</returns>
    protected override Welririx.Core.Result RetrieveStateSettings()
    {
      return base.RetrieveStateSettings();
    }

    /// <summary>
    /// Save all the current settings we have for applet state
    /// </summary>
    protected override void SaveStateSettings(bool final)
    {
      base.SaveStateSettings(final);
    }

    /// <summary>
    /// This is called when there is a page navigation or page close
    /// </summary>
    /// <remarks>
    /// If a user presses a submit button the data will be saved and cleanupstate will NEVER 
    /// be called unless called by the developer when the flow is complete.  If a user presses 
    /// close button this code will never be called, only Dispose code will be called to save 
    /// stuff to App State for internal cache.  Key thing to remember THIS WILL ALWAYS BE CALLED.
    /// If a breakpoint is set in this method and it is ever hit then there is most likely an 
    /// issue with how the UCC flow / page(s) flow is working because a submit button was never 
    /// hit by the client and therefore the client sever is attempting to reset the stack but 
    /// should never actually handle it because if flow is working it stops all execution and 
    /// this code NEVER gets hit.  At this point the only way you step to this code it thru an 
    /// on page method as some type of check on success or calling close which is often used if 
    /// the user hits a back button to close out the cache.
    /// </remarks>
    protected override void CleanUpStateSettings()
    {
      base.CleanUpStateSettings();

      // Remove all saved vars in state
      ClearStateValue(m_PageNav);
      // Removing these keeps a later run from reading a stale payment key or control ID.
      ClearStateValue(m_PaymentKey);
      ClearStateValue(m_ConfirmAmtID);
    }

    /// <summary>
    /// Create new components, reset page path, etc
    /// </summary>
    protected override Welririx.Core.Result SetDefaultValues()
    {
      Result _result = Result.Success;

      try
      {
        // The navigation stack is saved before anything else. Its top is the current page; for
        // example [Grid, Detail, Receipt].
        Stack stcPageNav = new Stack();
        if (stcPageNav != null)
        {
          SaveStateValue(m_PageNav, stcPageNav);
        }

        _result = base.SetDefaultValues();

        if (CompList != null)
        {
          CompList.Clear();
        }

        CompList.Add(NewComponent("Welririx.CDR.TradeLicense.TradeLicense", Context.CurrentUser), m_Trade);

        // The fee payment component is added only when none is registered under m_FeePayment.
        if (CompList.GetByID(m_FeePayment) == null)
        {
          IFeePayment feePayment = (IFeePayment)Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.FeePayment", null, CurrentUser);
          if (feePayment != null)
          {
            CompList.Add(feePayment, m_FeePayment);
          }
        }
      }
      catch (Exception ex)
      {
        OpenErrorBox(ex);
        // On an exception the failure carries the exception message.
        _result = Result.Failure(ex.Message);
      }

      return _result;
    }

    /// <summary>
    /// Loads the data of the current page
    /// </summary>
    protected override Result InitialLoad()
    {
      Result _result = Result.Success;
      _result += base.InitialLoad();

      if (_result.IsSuccess)
      {
        // Dispatch uses the exact page name on top of the navigation stack. Any other name loads
        // nothing.
        string _page = GetCurrentPage();

        if (_page.CompareTo("TradeFeeConfirmGrid.aspx") == 0)
        {
          _result = LoadFeePayments();
        }
        else if (_page.CompareTo("TradeFeeConfirmDetail.aspx") == 0)
        {
          _result = SetPaymentData(_page);
        }
        else if (_page.CompareTo("TradeFeeConfirmReceipt.aspx") == 0)
        {
          _result = SetPaymentData(_page);
        }
      }
      return _result;
    }

    /// <summary>
    /// Inits view with objKey (trade license key)
    /// </summary>
    /// <param name="objKey">TradeLicenseKey</param>
    public override Result InitView(object objKey)
    {
      Result _result = Result.Success;
      try
      {
        int keyID = (int)objKey;
        ITradeLicense trade = (ITradeLicense)CompList.GetByID(m_Trade);

        trade.TradeLicenseKey = keyID;
        _result = trade.LoadByKey();

        if (_result.IsSuccess)
        {
          _result = OpenWindow(PagePath + "/TradeFeeConfirmGrid.aspx", 800, 636);
          // The stack now holds only the grid page.
          AddCurrentPage("TradeFeeConfirmGrid.aspx");
        }
      }
      catch (Exception ex)
      {
        OpenErrorBox(ex);
      }
      return _result;
    }

    /// <summary>
    /// Adds url to the page Stack so user can go back to previous page
    /// </summary>
    /// <param name="sCurrentPageUrl">current page url</param>
    private void AddCurrentPage(string sCurrentPageUrl)
    {
      //Adds current page to the stack
      Stack stcPageNav = (Stack)GetStateValue(m_PageNav);

      if (stcPageNav != null)
      {
        stcPageNav.Push(sCurrentPageUrl);
      }
    }

    /// <summary>
    /// Gets the previous page from the page stack
    /// </summary>
    /// <returns>page url string</returns>
    private string GetPreviousPage()
    {
      string _data = "";

      //Gets previous page from the Stack
      Stack stcPageNav = (Stack)GetStateValue(m_PageNav);
      if (stcPageNav != null)
      {
        // The current page is popped and the new top is returned. [Grid, Detail, Receipt] yields
        // Detail. With fewer than two entries, Peek throws on the empty stack.
        stcPageNav.Pop();
        _data = (string)stcPageNav.Peek(); //top of the Stack is the previous page
      }
      return _data;
    }

    /// <summary>
    /// Returns current page from the page stack
    /// </summary>
    /// <returns>current page url</returns>
    private string GetCurrentPage()
    {
      string _data = "";

      //The page url on the Top of the stack
      Stack stcPageNav = (Stack)GetStateValue(m_PageNav);
      if (stcPageNav != null)
      {
        // Peek throws if the stack is empty. A page must have been pushed before InitialLoad runs.
        _data = (string)stcPageNav.Peek();
      }

      return _data;
    }

    /// <summary>
    /// Closes the view and clears all component states
    /// </summary>
    public Result OnFeeConfirmClose()
    {
      // Components are cleared so that the next open starts from fresh components.
      CompList.Clear();
      return CloseView(true);
    }

		/// <summary>
		/// Goes back to the previous page
		/// </summary>
		public void OnFeeConfirmPrevious()
		{
			string sPreviousPage = "";
			string sPageUrl = "";

			sPreviousPage = GetPreviousPage();

			// An empty string, returned when no stack is stored, leaves the view where it is.
			if (sPreviousPage.Length > 0)
			{
				sPageUrl = PagePath + "/" + sPreviousPage;
				// No push here, because the previous page is already on top after the pop.
				SetViewPage(sPageUrl);
			}
		}

		/// <summary>
		/// Sets query criteria for fee payment and then navigates user to the next page
		/// </summary>
		public Result OnFeeConfirmGridNext()
		{
      Result _result = Result.Success;

      _result = GetSelectedFeePayment();
      // GetSelectedFeePayment returns only Success or NoDataFound. Any selection therefore moves
      // to the detail page.
      if (_result.Code != Result.NoDataFound.Code)
      {
        SetViewPage(PagePath + "/TradeFeeConfirmDetail.aspx");
        AddCurrentPage("TradeFeeConfirmDetail.aspx");
      }

      return _result;
		}

		/// <summary>
		/// Calculates total amount to be confirmed
		/// </summary>
		public bool CalculateAmountConfirmed()
		{
			bool bValid = true;

			//Calculate total amount
			IFeePayment feePayment = (IFeePayment)CompList.GetByID(m_FeePayment);
			if (feePayment != null)
			{
				decimal ConfirmAmt = 0.0M;
				decimal TotalAmt = 0.0M;
				string sConfirmAmtID = (string)GetStateValue(m_ConfirmAmtID);
				// With no stored ID, the lookup uses an empty decorated ID.
				string sDecoratedID = sConfirmAmtID == null ? "" : GetDecoratedID(sConfirmAmtID);
				object vConfirmAmt = GetControlValue(sDecoratedID);
				if (vConfirmAmt != null)
				{
					// The posted value must unbox as decimal.
					ConfirmAmt = (decimal)vConfirmAmt;
				}
				// Example: payment 100, already confirmed 60. Entering 30 gives 90, which is
				// accepted and stored. Entering 50 gives 110, which is rejected and leaves
				// AmountConfirmed unchanged.
				TotalAmt = feePayment.AmountConfirmed + ConfirmAmt;
				if (TotalAmt <= feePayment.PaymentAmount)
				{
					// The component itself is changed, so each call adds the entered amount again.
					feePayment.AmountConfirmed += ConfirmAmt;
				}
				else
				{
					bValid = false;
					OpenMessageBox("Invalid Confirmed Amount - The total confirmed amount is greater than the payment amount");
				}
			}
			return bValid;
		}

		/// <summary>
		/// Confirms fee payment
		/// </summary>
		public Result OnFeePaymentConfirm()
		{
			bool bValid = true;
      Result _result = Result.Success;

			ITradeLicense trade = (ITradeLicense)CompList.GetByID(m_Trade);
			IFeePayment feePayment = (IFeePayment)CompList.GetByID(m_FeePayment);
			if (trade != null && feePayment != null)
			{
				// Reloading by the PaymentKey set on the detail page resets AmountConfirmed to the
				// stored value before the entered amount is added.
				_result = feePayment.LoadByKey();
				if (_result.IsSuccess)
				{
					bValid = CalculateAmountConfirmed();
					if (bValid && feePayment.AmountConfirmed <= feePayment.PaymentAmount)
					{
						_result = trade.ConfirmPayment(feePayment);
						if (_result.IsSuccess)
						{
							SetViewPage(PagePath + "/TradeFeeConfirmReceipt.aspx");
							AddCurrentPage("TradeFeeConfirmReceipt.aspx");
						}
					}
					else if (bValid)
					{
						// Only reached when CalculateAmountConfirmed passed. When it failed it had
						// already shown its own message, so that message is not repeated.
						OpenMessageBox("Invalid Confirmed Amount - The total confirmed amount is greater than the payment amount");
					}
				}
			}
			return _result;
		}

		/// <summary>
		/// Returns decorated id given a label
		/// </summary>
		/// <param name="sID">control id</param>
		/// <returns>decorated id string</returns>
		/// <remarks>don't call ClientID since see list like a composite control and the decorated id is not what we need</remarks>
		private string GetDecoratedID(string sID)
		{
			string sDecID = "";
			string sKey = "";

			System.Collections.IDictionaryEnumerator ControlValueEnumerator = VContext.ControlValues.GetEnumerator();

			if (ControlValueEnumerator != null) 
			{
				while (ControlValueEnumerator.MoveNext()) 
				{
					sKey = ControlValueEnumerator.Key.ToString();
					// The first key met that ends with sID is used. An empty string is returned
					// when none matches.
					if (sKey.EndsWith(sID))
					{
						sDecID = sKey;
						break;
					}
				}
			}
			return sDecID;
		}

		/// <summary>
		/// Gets user-selected fee payment from the grid
		/// </summary>
		private Result GetSelectedFeePayment()
		{
      Result _result = Result.Success;

      //Get key from grid
      string sGridID = "gFeeConfirmGrid";
      if (sGridID != null)
      {
        GridState gFeePayment = GetControlValue(sGridID) as GridState;      
        if (gFeePayment != null)
        {
          if (gFeePayment.SelectedRows.Count > 0)
          {
            foreach (GridState.GridRow row in gFeePayment.SelectedRows)
            {
              foreach (GridState.GridCell cell in row.Cells)
              {
                if (cell.Column.ID != null && cell.Column.Bind.CompareTo("FeePayment.PaymentKey") == 0)
                {
                  int nPaymentKey = Int32.Parse(cell.Value.ToString());
                  // Each matching cell overwrites the saved key. With several rows selected, the
                  // last one wins.
                  SaveStateValue(m_PaymentKey, nPaymentKey);
                }
              }
            }
          }
          else
          {
            OpenMessageBox("There is no selected payment");
						// store an invalid value so that no payment info will be shown in the next page
						SaveStateValue(m_PaymentKey, 1);
            _result = Result.NoDataFound;
          }
        }
      }
		  return _result;
		}

    /// <summary>
    /// Loads all the fee payments into the grid
    /// </summary>
    /// <param name="dsFeePaymentData"></param>
    private Result LoadFeePaymentData(DataSetPager dsFeePaymentData)
    {
      Result _result = Result.Success;

      string sGridID = "gFeeConfirmGrid";
      Grid gFeePayment = (Grid)FindControl(sGridID);
      if (gFeePayment != null)
      {
        // Only the first table of the pager is shown.
        if (dsFeePaymentData.Tables.Count > 0)
        {
          DataTablePager _dataTable = dsFeePaymentData.Tables[0];
          gFeePayment.AddData(_dataTable);
        }
      }
      else
      { //for vu+ clients (.NET 1.1)
        // When the grid is not a server control on this page, the data goes to its posted grid
        // state instead.
        GridState gFeePayment2 = (GridState)GetControlValue(sGridID);
        if (gFeePayment2 != null && dsFeePaymentData.Tables.Count > 0)
        {
          DataTablePager _dataTable = dsFeePaymentData.Tables[0];
          gFeePayment2.AddData(_dataTable);          
        }
      }
      
  		return _result;
    }


  /// <summary>
	/// Loads all fee payments
	/// </summary>
  /// <returns>Success or All/SqlFailureDAL errors</returns>
	private Result LoadFeePayments()
	{
		Result _result = Result.Success;
  
    DataSetPager dsFeePaymentData;

    ITradeLicense trade = (ITradeLicense)CompList.GetByID(m_Trade);
		// Application keys of 1 or less are treated as no application, so no payments are loaded.
		if (trade != null && trade.Application.ApplicationKey > 1)
		{
      _result = trade.Application.GetAwaitingFeePayments(out dsFeePaymentData, CDRProductFamily.TradeLicense);
      if (_result.IsSuccess)
      {
        _result = LoadFeePaymentData(dsFeePaymentData);
      }
		}

		return _result;
	}

	/// <summary>
	/// Gets complete info of the user-requiested fee payment
	/// </summary>
	private Result SetPaymentData(string sCurPage)
	{
		Result _result = Result.Success;
		IFeePayment feePayment = (IFeePayment)CompList.GetByID(m_FeePayment);
		if (feePayment != null)
		{
			// Clearing first stops fields from a previously viewed payment carrying over when the
			// stored key is rejected.
			feePayment.Clear();
			// A payment key must be in state before the detail or receipt page loads. Unboxing a
			// missing value throws.
			int paymentKey = (int)GetStateValue(m_PaymentKey);
			if (paymentKey > 1) // SmartExpert now saves 1 as a stateValue for paymentKey 
			{
				feePayment.PaymentKey = paymentKey;
				_result = feePayment.LoadByKey();
				if (_result.IsSuccess)
				{
					if (sCurPage.CompareTo("TradeFeeConfirmDetail.aspx") == 0)
					{
						if (feePayment.PaymentMethod == ApplicationPaymentMethod.Cash)
						{
							// Each payment method swaps in its own detail control. Other methods
							// leave the swap area unchanged and PerformToWindow unset.
							SwapView("uccFeePaymentSwap", PagePath + "/TradeFeeConfirmDetailCash.ascx");
							PerformToWindow = true;
						}
						else if (feePayment.PaymentMethod == ApplicationPaymentMethod.Check)
						{
							SwapView("uccFeePaymentSwap", PagePath + "/TradeFeeConfirmDetailCheck.ascx");
							PerformToWindow = true;
						}
						else if (feePayment.PaymentMethod == ApplicationPaymentMethod.CreditCard ||
							feePayment.PaymentMethod == ApplicationPaymentMethod.DebitCard)
						{
							SwapView("uccFeePaymentSwap", PagePath + "/TradeFeeConfirmDetailCreditDebit.ascx");
							PerformToWindow = true;
						}
						else if (feePayment.PaymentMethod == ApplicationPaymentMethod.Miscellaneous)
						{
							SwapView("uccFeePaymentSwap", PagePath + "/TradeFeeConfirmDetailMisc.ascx");
							PerformToWindow = true;
						}

						// Example: payment 100, confirmed 60, so 40 is prefilled. With a balance
						// of 0 the box is left empty and no control ID is saved.
						decimal dmBal = feePayment.PaymentAmount - feePayment.AmountConfirmed;
						if (dmBal != 0.0M)
						{
							string sConfirmAmtID = "ebConfirmAmt";
							EditBox ebConfirmAmt = (EditBox)FindControl(sConfirmAmtID);
							if (ebConfirmAmt != null)
							{
								ebConfirmAmt.Text = dmBal.ToString();
								// The client ID is saved because CalculateAmountConfirmed finds
								// the posted value by matching this ID as a key suffix.
								SaveStateValue(m_ConfirmAmtID, ebConfirmAmt.ClientID.ToString());
							}
						}
					}
					else
					{
						string sCustomer = "";
						string sAddr = "";

						if (feePayment.PaymentMethod == ApplicationPaymentMethod.Cash)
						{
							SwapView("uccFeePaymentSwap", PagePath + "/TradeFeeConfirmReceiptCash.ascx");
							PerformToWindow = true;
						}
						else if (feePayment.PaymentMethod == ApplicationPaymentMethod.Check)
						{
							SwapView("uccFeePaymentSwap", PagePath + "/TradeFeeConfirmReceiptCheck.ascx");
							PerformToWindow = true;
						}
						else if (feePayment.PaymentMethod == ApplicationPaymentMethod.CreditCard ||
							feePayment.PaymentMethod == ApplicationPaymentMethod.DebitCard)
						{
							SwapView("uccFeePaymentSwap", PagePath + "/TradeFeeConfirmReceiptCreditDebit.ascx");
							PerformToWindow = true;
						}
						else if (feePayment.PaymentMethod == ApplicationPaymentMethod.Miscellaneous)
						{
							SwapView("uccFeePaymentSwap", PagePath + "/TradeFeeConfirmReceiptMisc.ascx");
							PerformToWindow = true;
						}

						// If the contact fails to load, customer and address stay empty. The
						// result is then replaced by the result of LoadFeesGrid.
						_result = feePayment.Contact.LoadByKey();
						if (_result.IsSuccess)
						{
							sCustomer = feePayment.Contact.Identity.FirstName.ToString() + " ";
							// Example: Ann, B, Lee gives "Ann B. Lee". With no middle name the
							// result is "Ann Lee".
							if (feePayment.Contact.Identity.MiddleName.Length > 0)
							{
								sCustomer = sCustomer + feePayment.Contact.Identity.MiddleName.ToString() + ". ";
							}
							sCustomer += feePayment.Contact.Identity.LastName.ToString();

							sAddr += feePayment.Contact.AddressLine1.ToString();
							// A line break follows only non-empty address lines. City is always
							// added with a trailing space, and a non-empty state is followed by a
							// comma and two spaces.
							if (feePayment.Contact.AddressLine1.Length > 0)
							{
								sAddr += "\n";
							}
							sAddr += feePayment.Contact.AddressLine2.ToString();
							if (feePayment.Contact.AddressLine2.Length > 0)
							{
								sAddr += "\n";
							}
							sAddr = sAddr + feePayment.Contact.City.ToString() + " ";	
							if (feePayment.Contact.State.Length > 0)
							{
								sAddr = sAddr + feePayment.Contact.State.ToString() + ",  ";	
							}
							sAddr += feePayment.Contact.PostalCode.ToString();
						}
            
            EditBox ebConfirmAmt = (EditBox)FindControl("ebConfirmAmt");
            if (ebConfirmAmt != null)
            {
              // The receipt page shows no editable confirm amount.
              ebConfirmAmt.Visible = false;
            }

						Label lbCustomer = (Label)FindControl("lbCustomer");
            if (lbCustomer != null && sCustomer.Length > 0)
            {
              // The label is left unchanged when no customer name was built.
              lbCustomer.Text = sCustomer + "\n";
            }

						Label lbAddr = (Label)FindControl("lbAddr");
            if (lbAddr != null)
            {
              lbAddr.Text = sAddr;
            }

						_result = LoadFeesGrid();
					}
				}
			}
		}
		return _result;
	}
  
  /// <summary>
  /// Loads fees included in the selected payment
  /// </summary>
  /// <returns>Success or All/SqlFailureDAL error</returns>
	private Result LoadFeesGrid()
	{
		Result _result = Result.Success;
		
		string sGridID = "gFeesPaid";
		if (sGridID != null)
		{
			IFeePayment feePayment = (IFeePayment)CompList.GetByID(m_FeePayment); //We have to get payment object here to call GetProvider
			if (feePayment != null)
			{
				DataSet feesPaidData;

				feePayment.GetFeesPaidByPaymentKey(out feesPaidData);

        GridState gFee = (Welririx.UI.Web.Controls.GridState)GetControlValue(sGridID);
			
				//Load fees included in the selected fee payment
				if (feesPaidData.Tables.Count > 0)
				{
					DataTable FeeTable = new DataTable();
					SetupFeesGridData(FeeTable);

					// Columns are read by position: 0 fee key, 1 description, 2 budget number, 3
					// amount. DBNull gives 0, "", "" and 0.
					foreach (DataRow FeePaidRow in feesPaidData.Tables[0].Rows)
					{
              int nFeeKey = 0;
              string sFeeDesc = "";
              string sBgtNo = "";
              decimal dmAmt = 0.0M;

              if (FeePaidRow[0] != System.DBNull.Value)
              {
                nFeeKey = feePayment.GetProvider().GetInt(FeePaidRow[0]);
              }
              if (FeePaidRow[1] != System.DBNull.Value)
              {
                sFeeDesc = (string)FeePaidRow[1];
              }
              if (FeePaidRow[2] != System.DBNull.Value)
              {
                sBgtNo = (string)FeePaidRow[2];
              }
              if (FeePaidRow[3] != System.DBNull.Value)
              {
                dmAmt = (decimal)FeePaidRow[3];
              }
              
			        FillFeesData(nFeeKey, sFeeDesc, sBgtNo, dmAmt, FeeTable);
					}

          if (gFee != null)
          {
            gFee.AddData(FeeTable, false);
          } 
          else if (gFee == null)
          { //for backwards compatibility
            // When no grid state was posted, the grid server control is used if the page has one.
            Grid gFee1 = (Grid)FindControl(sGridID);
            if (gFee1 != null)
            {
              gFee1.AddData(FeeTable, false);
            }
          }
				}
			}
		}
		return _result;
	}

	/// <summary>
	/// Creates structure for the Fees grid
	/// </summary>
	private void SetupFeesGridData(DataTable TempTable)
	{
		// The column order must match the value order in FillFeesData.
		TempTable.Columns.Add("gcFeeKey", typeof(Int32));
		TempTable.Columns.Add("gcFeeDesc", typeof(String));
		TempTable.Columns.Add("gcBudgetNo", typeof(String));
		TempTable.Columns.Add("gcPaymentAmt", typeof(Decimal));
	}

	/// <summary>
	/// Inserts fee data to the Fees grid
	/// </summary>
	private void FillFeesData(int nFeeKey, string sFeeDesc, string sBgtNo, decimal dmAmt, DataTable TempTable)
	{
		// Amounts are shown unsigned, so -25.00 is listed as 25.00.
		TempTable.Rows.Add(new object[] {nFeeKey, sFeeDesc, sBgtNo, Math.Abs(dmAmt)});
	}
  }
}
