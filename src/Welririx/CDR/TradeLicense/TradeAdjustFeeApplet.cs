#region		Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;

using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Search;
using Welririx.UI.Web.Reporting;
using Welririx.UI.Web;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Reporting;


using Welririx.CDR;

using Welririx.CDR.TradeLicense;
using Welririx.CDR.TradeLicense.Search;
using Welririx.CDR.Building;

using Welririx.Billing;

#endregion

namespace Welririx.CDR.TradeLicense {
	//	-------------------------------------------------------------------------
	//	class TradeAdjustFeeApplet
	/// <summary>
	///		TradeAdjustFeeApplet class for Trade License requirement.
	///		Trade Adjust Fee provides ability to view unpaid fees and to adjust each fee 
	/// to waive, hide, or update value and quantity.  It also provide information regarding
	/// license that each fee is associated with.
	/// </summary>
	public class TradeAdjustFeeApplet : Welririx.UI.Web.ChildVisualApplet
	{

		public struct ResultCodesApplet 
		{
			public static long ComponentIsNull = 0;
			public static long NOTFOUNDControl = 1;
			public static long FAILEDOperation = 2;
		}


		#region Constants for use with component list
		private const string m_Trade			= "TradeLicense";
		private const string m_UnpaindFees	= "UnpaidFees";
		/// <summary>
		/// The value "Fee" is also a segment of the privilege paths built in LoadUnPaidFees and
		/// EnableEditableFields, so changing it changes which privileges are checked.
		/// </summary>
		private const string m_Fee				= "Fee";
		private const string m_OldFee			= "OldFee";
		private const string m_PageNav			= "PageNav";
		#endregion


		/// <summary>
		/// Constructor
		/// </summary>
		public TradeAdjustFeeApplet()
		{
		}

		/// <summary>
		/// The default control ID is used only when no child delegate is bound to the source
		/// budget; if one is bound but its property is not a string, the result is null.
		/// </summary>
		private string SourceBudgetId
		{
			get
			{
				// set default
				string sSourceBudgetId = "uccSourceBudgetNo";

				// retrieve original delegate
				VisualDelegate del = ChildDelegates.Cast<VisualDelegate>().FirstOrDefault(x => x.Bind == "Fee.SourceBudgetNumber.BudgetNumberKey");

				if (del != null)
				{
					sSourceBudgetId = GetDelegateProperty( del, "BudgetNumberEditBoxId" ) as string;
				}


				// return matching ID
				return sSourceBudgetId;
			}
		}

		/// <summary>
		/// The destination budget uses the same lookup and fallback.
		/// </summary>
		private string BudgetId
		{
			get
			{
				// set default
				string sBudgetId = "uccDestBudgetNo";

				// retrieve original delegate
				VisualDelegate del = ChildDelegates.Cast<VisualDelegate>().FirstOrDefault(x => x.Bind == "Fee.BudgetNumber.BudgetNumberKey") ;

				if (del != null)
				{
					sBudgetId = GetDelegateProperty( del, "BudgetNumberEditBoxId" ) as string;
				}

				// return matching ID
				return sBudgetId;
			}
		}

		/// <summary>
		/// Retrieve state settings from the Applet Value holder collection which was
		/// automatically filled with values from the hidden field named Applet.Value.holder
		/// </summary>
		/// <returns>Result of Retrieval</returns>
		protected override Result RetrieveStateSettings()
		{
			return base.RetrieveStateSettings();
		}


		/// <summary>
		/// Save each of the stored settings into the Applet Value holder,
		///		then call the base to fill the hidden field with serialized settings.
		/// </summary
		/// <param name="final" type="bool">
		///   <para>
		/// Final flag passed directly to the base
		///   </para>
		/// </param>
		protected override void SaveStateSettings(bool final)
		{
			base.SaveStateSettings(final);
		}


		/// <summary>
		/// Cleanup stored settings in the Applet Value holder collection
		/// </summary
		protected override void CleanUpStateSettings()
		{

			base.CleanUpStateSettings();
			// The page stack is dropped so the next opening starts with no page history.
			ClearStateValue(m_PageNav);
		}


		/// <summary>
		/// Set up the Initial values for the applet
		/// </summary>
		/// <returns>Result of Loading</returns>
		protected override Result SetDefaultValues()
		{

			Result result = Result.Success;
	
			try
			{

				// A new stack is created on every default load, so page history never carries over
				// from an earlier use of the applet.
				Stack PageNav = new Stack();
				if ( PageNav != null)
				{
					SaveStateValue(m_PageNav, PageNav );
				}
		
				result = base.SetDefaultValues();

				if(CompList != null)
					CompList.Clear();
		
				//Create trade license component for this applet and add it into collection
				CompList.Add(NewComponent("Welririx.CDR.TradeLicense.TradeLicense", Context.CurrentUser), m_Trade);

				// Fee is the copy the user edits and OldFee the snapshot taken when it was opened;
				// ModifyFee compares the two, so both must exist before a detail page is saved.
				if(CompList.GetByID(m_Fee) == null)
				{
					IFee fee = (IFee) ServerApplication.NewComponent("Welririx.CDR.Fee", null, this.CurrentUser);
					if(fee != null) 
						this.CompList.Add(fee,m_Fee);
				}

				if(CompList.GetByID(m_OldFee) == null)
				{
					IFee fee = (IFee) ServerApplication.NewComponent("Welririx.CDR.Fee", null, this.CurrentUser);
					if(fee != null) 
						CompList.Add( fee , m_OldFee);
				}

				if(CompList.GetByID(m_UnpaindFees) == null)
				{
					IFeeCollection unpaidFees = (IFeeCollection) ServerApplication.NewComponent("Welririx.CDR.FeeCollection", null, this.CurrentUser);
					if(unpaidFees != null) 
						CompList.Add(unpaidFees, m_UnpaindFees);
				}


			}
			catch(Exception e)
			{
				// The error box takes the exception, but result keeps its value, so a caller can
				// still see Success.
				OpenErrorBox(e);
			}
	
			return result;
		}


		/// <summary>
		/// Initializes the applet based on filters set
		/// </summary>
		/// <returns></returns>
		protected override Result InitialLoad()
		{

			Result result = Result.Success;
			result += base.InitialLoad();
			if( result.IsSuccess )
			{
				// Routing reads the top of the page stack, so these names must match the strings
				// pushed by AddCurrentPage; Peek throws on an empty Stack.
				string sCurrentPage = GetCurrentPage();
				if( sCurrentPage.CompareTo("TradeAdjustFeeGrid.aspx") == 0 )
				{
					result = LoadUnPaidFees();
				}
				else if( ( sCurrentPage.CompareTo("TradeAdjustFeeDetailBilling.aspx") == 0 ) 
					|| ( sCurrentPage.CompareTo("TradeAdjustFeeDetail.aspx") == 0 ) )
				{	
					result = EnableEditableFields();
					if( result.IsSuccess )
					{
						// Populate the drop down box.
						IFee theOriginalFee = this.CompList.GetById<IFee>(m_Fee);
					
						if(theOriginalFee != null)
						{
							DropDownBox WaiveDropDown = FindControl<DropDownBox>(GetDecoratedName("ddbWaive"));
							if (WaiveDropDown != null)
							{
								string theValue = "None";
								// Waived status alone also selects Waive; a fee that is hidden but
								// not waived shows None.
								if( theOriginalFee.IsWaived || theOriginalFee.FeeStatus == FeeStatus.Waived )
								{
									if(theOriginalFee.IsHiddenInApplication)
									{
										theValue = "WaiveHide";
									}
									else
									{
										theValue = "Waive";
									}
								}

								result += this.Page.AddCommand(new CmdSetDropDownBoxSelectedValue(GetDecoratedName("ddbWaive"), theValue));
							}
						}								
					}
				}
			}
			return result;
		}

        /// <summary>
        ///		Initializes the view to display the appropriate result grid.
        /// </summary>
        /// <param name="objKey"></param>
        /// <returns></returns>
        public override Result InitView(object objKey)
        {
            Result result = Result.Success;

            try
            {
                // Ensure new application is loaded.
                int applicationKey = (int)objKey;
                ITradeLicense tradeLicense = (ITradeLicense)this.CompList.GetByID(m_Trade);
                tradeLicense.TradeLicenseKey = applicationKey;

                result = tradeLicense.LoadByKey();
                if (result.IsSuccess)
                {

                    // Open page
                    result = OpenWindow(this.PagePath + "/TradeAdjustFeeGrid.aspx", 800, 636);
                    AddCurrentPage("TradeAdjustFeeGrid.aspx");

                }
            }
            catch (Exception e)
            {
                // Log the exception.
                OpenErrorBox(e);
            }
            return result;
        }


		/// <summary>
		/// Loads the given license and fee and opens the fee detail page.
		/// </summary>
		/// <param name="feeKey">Fee Key passed from a Search result</param>
		/// <param name="applicationKey">Application Key passed from a search result</param>
		/// <returns>Result</returns>
		public Result InitView(int feeKey, int applicationKey)
		{
			Result result = Result.Success;
			
			try
			{
				// Ensure new application is loaded.  this is APPLICATION TRACKING
				ITradeLicense tradeLicense = (ITradeLicense) this.CompList.GetByID(m_Trade);
				tradeLicense.TradeLicenseKey = applicationKey;
				result = tradeLicense.LoadByKey();
				if(result.IsSuccess)
				{
		
					//Load Fee associated to Application and FeeKey.  This is FEE DETAIL TRACKING
					IFee theFee = (IFee) this.CompList.GetByID(m_Fee);
					theFee.ApplicationFeeKey = feeKey;			
					result = theFee.LoadByKey();
					if(result.IsSuccess)
					{

						//Make a copy so original fee remains original.
						IFee theOldFee = (IFee) this.CompList.GetByID(m_OldFee);
						if(theOldFee != null)
						{
							// The copy keeps the key, which ModifyFee requires when it compares
							// this snapshot with the edited fee.
							theOldFee.CopyFrom(theFee);
						}

						// open page
						string sCurrentPageUrl = CurrentUser.HasPurchasedServerLicense("CDR Billing") ? "TradeAdjustFeeDetailBilling.aspx" : "TradeAdjustFeeDetail.aspx";

						result = OpenWindow(this.PagePath + "/" + sCurrentPageUrl, 800, 650);
						AddCurrentPage(sCurrentPageUrl);

					}

				}

			}
			catch(Exception e)
			{
				OpenErrorBox(e);
			}
			
			return result;
		}


		private void AddCurrentPage(string sCurrentPageUrl)
		{
			Stack PageNav = (Stack)GetStateValue(m_PageNav);
			if( PageNav != null )
			{
				PageNav.Push(sCurrentPageUrl);
			}
		}

		private string GetPreviousPage()
		{
			string CurrentPage = "";
			Stack PageNav = (Stack)GetStateValue(m_PageNav);
			if( PageNav != null )
			{
				// Pop removes the current page and Peek reads the one before it, so the stack
				// needs at least two entries.
				PageNav.Pop();
				CurrentPage = (string)PageNav.Peek();
			}
			return CurrentPage;
		}

		private string GetCurrentPage()
		{
			string CurrentPage = "";
			Stack PageNav = (Stack)GetStateValue(m_PageNav);
			if( PageNav != null )
			{
				CurrentPage = (string)PageNav.Peek();
			}

			return CurrentPage;
		}

		//-------------------------------------------------------
		/// <summary>
		/// Goes to actual adjust fee page.
		/// </summary>
		/// <returns></returns>
		public Result OnAdjustFeeGridNext()
		{
			Result result = Result.Success;
			result = GetSelectedFee();
			// Only a NoDataFound result stops the move to the detail page.
			if(result.Code != Result.NoDataFound.Code)
			{
				IFee fee = (IFee)this.CompList.GetByID(m_Fee);
				//Single Select, the first record in the collection is the only record

				if(!CurrentUser.HasPurchasedServerLicense("CDR Billing") )
				{
					this.SetViewPage(this.PagePath + "/TradeAdjustFeeDetail.aspx");
					AddCurrentPage("TradeAdjustFeeDetail.aspx");
				}
				else
				{
					this.SetViewPage(this.PagePath + "/TradeAdjustFeeDetailBilling.aspx");
					AddCurrentPage("TradeAdjustFeeDetailBilling.aspx");
				}
			}

			return result;
		}

		//-------------------------------------------------------
		/// <summary>
		///  This method is called when quantity changes.
		/// </summary>
		/// <returns>result</returns>
		public Result OnQtyChange()
		{
			Result result = Result.Success;

			// ModifyFee recomputes the total from the fee type when one is known, so this total
			// serves the display and fees without a type.
			CalculateTotalAmount();

			return result;
		}

		//-------------------------------------------------------
		/// <summary>
		///  This method is called when unit value changes.
		/// </summary>
		/// <returns>result</returns>
		public Result OnValueChange()
		{
			Result result = Result.Success;

			CalculateTotalAmount();

			return result;
		}

		//-------------------------------------------------------
		/// <summary>
		///  Opens the account information of the fee's application.
		/// </summary>
		/// <returns>result</returns>
		public Result OnManageAccount()
		{
			Result result = Result.Success;
			IFee theFee = (IFee)this.CompList.GetByID(m_Fee);
			if(theFee != null)
			{
				// An account key of 1 or less means there is no account.
				if( theFee.Application.Account > 1 )
				{
					result = base.CallChildApplet("Welririx.Billing.AccountInformationViewerApplet", null, theFee.Application.Account);
				}
				else 

				{
					this.OpenMessageBox("No Account Available", CmdShowMessageBox.MessageBoxType.Default);
				}
			}
			return result;

		}


		//-----------------------------------------------------------------
		// This method is called when Bill key icon is clicked
		//
		public Result OnOpenBillInfoViewer()
		{
			Result result = Result.Success;

			// Get the selected fee.
			IFee fee = (IFee)this.CompList.GetByID(m_Fee);
			if(fee != null)
			{
				// A bill key of 1 or less means the fee is not billed.
				if(fee.BillingBill.BillKey > 1)
				{
					result = CallChildApplet( "Welririx.Billing.BillInfoViewerApplet", null, fee.BillingBill.BillKey );
				}
				else 
				{
					this.OpenMessageBox("The fee is not billed.");
				}
			}
			return result;
		}

		//-----------------------------------------------------------------
		// This method is called when BillRun# icon is clicked
		//
		public Result OnOpenBillRunInfoViewer()
		{
			Result result = Result.Success;

			// Get the selected fee.
			IFee fee = (IFee)this.CompList.GetByID(m_Fee);
			if(fee != null)
			{
				if(fee.BillingBill.BillRun.BillRunKey > 1)
				{
					result = CallChildApplet("Welririx.Billing.BillRunInfoviewerApplet", null, fee.BillingBill.BillRun.BillRunKey );
				}
				else 
				{
					this.OpenMessageBox("No Bill Run # is available for this fee.");
				}
			}
			return result;
		}

		//-------------------------------------------------------
		/// <summary>
		/// Called when save button is clicked.
		/// </summary>
		/// <returns></returns>
		public Result OnSave()
		{
			Result result = Result.Success;

			result = base.ValidateChildApplets();

			// A warning also stops the save, even though the result counts as success.
			if( result.IsSuccess && result.Severity != ResultSeverity.Warning )
			{
				if( ValidatePageControls() )
				{
					// Validate fee.

					IFee theOriginalFee = (IFee) this.CompList.GetByID(m_Fee);
					IFee theOldFee = (IFee) this.CompList.GetByID(m_OldFee);

					// If operation succeeds, and Finally if the fee got changed.
					result = OnValueChange();

					// This runs after the total is recalculated from the quantity and value on
					// screen and before the waive flags are read; it may open the line item popup
					// through the 2016 path in OnAdjustmentTypeChange.
					if( result.IsSuccess && CurrentUser.HasPurchasedServerLicense("CDR Billing") )
					{
						result = OnAdjustmentTypeChange();
					}

					if( result.IsSuccess )
					{
						// This copies the waive and hide choice onto the fee, so ModifyFee sees
						// it.
						result += OnWaivedDropDownSelectionChanged();
					}

					// If operation succeeds and we have the original and old fee. then ok to save
					if( (theOldFee != null) && (theOriginalFee != null) && result.IsSuccess)
					{
						string theAdjustmentReason = (string) GetControlValue("ebAdjustmentReason");
						if(theAdjustmentReason != null)
						{
							result = theOriginalFee.ModifyFee(theOldFee, theAdjustmentReason);
						}
						if(result.IsSuccess)
						{
							//Succesful Save, close window
							this.CloseView(true);
						}
					}
				}
			}
			return result;
		}


		//-------------------------------------------------------
		/// <summary>
		/// Called when a popup select is clicked for Adjustment Type
		/// </summary>
		/// <returns></returns>
		public Result OnAdjustmentTypePopupSelect()
		{
			Result result = Result.Success;
			// Get original fee.
			IFee theOriginalFee = (IFee) this.CompList.GetByID(m_Fee);
			int theBillTypeKey = theOriginalFee.Application.BillTypeKey;
			string adjustmentType = GetControlValue( GetDecoratedName("ebAdjustmentType") ).ToString();
			if(theOriginalFee != null)
			{
				// Refund and credit memo fee classes look up refund and credit memo line items;
				// all others use adjustment line items.
				LineItemSetupTypeIndicator theTypeIndicator = LineItemSetupTypeIndicator.AdjustmentFunctionalArea;
				if( theOriginalFee.FeeTypeVersion.FeeType.FeeClass == ApplicationFeeType.Refund ||
					theOriginalFee.FeeTypeVersion.FeeType.FeeClass == ApplicationFeeType.CreditMemo )
				{
					theTypeIndicator = LineItemSetupTypeIndicator.Refund_CreditMemoArea;
				}
		
				// With a bill type key of 1 or less nothing is offered and the result stays
				// Success.
				if(theBillTypeKey > 1)
				{
					IBillType theBillType = NewComponent( "Welririx.Billing.BillType", CurrentUser ) as IBillType;
					theBillType.BillTypeKey = theBillTypeKey;
					result += theBillType.LoadByKey();
					if(result.IsSuccess)
					{
						// Create a valid Line Item Setup array list.
						try
						{
							// First create a valid Line Item Setup array list.
							ArrayList validLineItemSetupKeyList = new ArrayList();
							// Only the bill type's setups with the chosen type indicator may be
							// picked.
							foreach(IBillTypeLineItemSetup line in theBillType.BillTypeLineItemSetups)
							{
								if(line.LineItemSetup.TypeIndicator == theTypeIndicator)
								{
									validLineItemSetupKeyList.Add( line.LineItemSetup.LineItemSetupKey );
								}
							}
							// If operation succeeds, then populate the search popup.
							if(validLineItemSetupKeyList.Count > 0)
							{
								// The pick comes back through OnAdjustmentTypePopupClose.
								result += this.CallChildApplet("Welririx.Billing.LineItemSearchApplet", new EventDelegate( OnAdjustmentTypePopupClose ), 
									theTypeIndicator, adjustmentType, true, BillingFamily.CDR, validLineItemSetupKeyList, true );
							}
							else
							{
								result += SetLocalValidationMessage( "ebAdjustmentType","NoAdjustmentTypeSetupAssociated" );
							}
						}
						catch
						{
							result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Operation Failed to create ArrayList in OnAdjustmentTypePopupSelect().");	
						}
					}
					else
					{
						result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "Bill type is null");	
					}
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "NULL Adjustment object in OnAdjustmentTypePopupSelect().");	
			}
			return result;
		}


		//-------------------------------------------------------
		/// <summary>
		/// Called when a popup returns from Adjustment Type
		/// </summary>
		/// <returns>Result</returns>
		public Result OnAdjustmentTypePopupClose(params object[] arrInfo)
		{
			Result result = Result.Success;
			if( arrInfo != null && arrInfo.Length > 0 )
			{
				GridState gridState = (GridState)arrInfo[0];
				// Only the first selected row is used, read by its bound cell names.
				if(gridState.SelectedRows.Count > 0)
				{
					string theLineItemSetupCode = Converter.CastToString( gridState.SelectedRows[0].Cells["LineItemSetup.Code"].Value );
					string theLineItemSetupDesc = Converter.CastToString( gridState.SelectedRows[0].Cells["LineItemSetup.Description"].Value );
					int theLineItemSetupKey = Converter.CastToInt( gridState.SelectedRows[0].Cells["LineItemSetup.LineItemSetupKey"].Value );
			
					result += SetControlValue("ebAdjustmentType", theLineItemSetupCode);
					if(result.IsSuccess)
					{
						result += SetControlValue("ebAdjustmentDesc", theLineItemSetupDesc);
					}

					IFee theOriginalFee = (IFee) this.CompList.GetByID(m_Fee);
					// The key is stored only when both fields were set, so a failed description
					// leaves the earlier key on the fee.
					if( result.IsSuccess && theOriginalFee != null )
					{
						theOriginalFee.AdjLineItemSetupKey = theLineItemSetupKey;
					}
				}
			}
			return result;
		}


		//-------------------------------------------------------
		/// <summary>
		/// Called when the Adjustment Type value changes
		/// </summary>
		/// <returns></returns>
		public Result OnAdjustmentTypeChange()
		{
			Result result = Result.Success;

			// Get original fee.
			IFee theOriginalFee = (IFee) this.CompList.GetByID(m_Fee);
			int theBillTypeKey = theOriginalFee.Application.BillTypeKey;
			if(theOriginalFee != null)
			{
				LineItemSetupTypeIndicator theTypeIndicator = LineItemSetupTypeIndicator.AdjustmentFunctionalArea;
				if( 
					theOriginalFee.FeeTypeVersion.FeeType.FeeClass == ApplicationFeeType.Refund ||
					theOriginalFee.FeeTypeVersion.FeeType.FeeClass == ApplicationFeeType.CreditMemo
					)
				{
					theTypeIndicator = LineItemSetupTypeIndicator.Refund_CreditMemoArea;
				}
		
				if(theBillTypeKey > 1)
				{
                    string theAdjustmentType = GetControlValue(GetDecoratedName("ebAdjustmentType")).ToString();

                    if (theAdjustmentType.Length > 0)
					{

						// Look up Line Item Setup.
						ILineItemSetupCollection theLineItemSetupCollection = (ILineItemSetupCollection)this.NewComponent("Welririx.Billing.LineItemSetupCollection", this.CurrentUser);
						if( theLineItemSetupCollection != null )
						{
							DBOperativeCollection ors;
							ors = new DBOperativeCollection();			
							// Setups are matched by code, by type indicator, and by an effective
							// date that is either empty or no later than today.
							ors.Add(new IDOperativeByCommonID("Billing","LineItemSetup.Code", ComparisonOperator.Like, theAdjustmentType));
							ors.Add(new IDOperativeByCommonID("Billing","LineItemSetup.TypeIndicator",ComparisonOperator.Equal, theTypeIndicator));

							DBOperativeCollection ors2 = new DBOperativeCollection();			
							ors2.Add(new IDOperativeByCommonID("Billing","LineItemSetup.EffectiveDate", ComparisonOperator.LessThanOrEqualTo, DateTime.Now.Date));
							ors2.Add(new IDOperativeByCommonID("Billing","LineItemSetup.EffectiveDate", ComparisonOperator.IsNullOrEmpty, "null"));

							ors.Add(new IDOpNestCollection(ors2, Concatinator.AND, Concatinator.OR));

							DBOperativeCollection ordering = new DBOperativeCollection();			
							// Results are ordered by highest key first, so the first entry taken
							// below is the matching setup with the highest key.
							ordering.Add(new IDOperativeByCommonID("Billing","LineItemSetup.LineItemSetupKey", OrderByDirection.Descending));

							result += theLineItemSetupCollection.Load(ors, ordering);
						}
						else
						{
							result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "LineItemSetup component is nul in OnAdjustmentTypeChange");	
						}
				
				
						//Confirm if it exists
						if(result.IsSuccess)
						{
							if(theLineItemSetupCollection.Count > 0)
							{
								ILineItemSetup theLookUpLineItemSetup = (ILineItemSetup)theLineItemSetupCollection[0];
                                result += SetControlValue(GetDecoratedName("ebAdjustmentType"), theLookUpLineItemSetup.Code);
								result += SetControlValue(GetDecoratedName("ebAdjustmentDesc"), theLookUpLineItemSetup.Description);
								theOriginalFee.AdjLineItemSetupKey = theLookUpLineItemSetup.LineItemSetupKey;
							}
							else
							{
                                // Put in a validation message 
                                result += SetControlValue(GetDecoratedName("ebAdjustmentDesc"), NullDefault.StringDefault);
								if( result.IsSuccess )
								{
									result += SetLocalValidationMessage( "ebAdjustmentType","InvalidAdjustmentType" );
								}
							}
						}
						else
						{
                            result += SetControlValue(GetDecoratedName("ebAdjustmentDesc"), NullDefault.StringDefault);
						}
					}
					else
					{
                        result += SetControlValue(GetDecoratedName("ebAdjustmentDesc"), NullDefault.StringDefault);
						// A blank type clears the adjustment line item back to key 1.
						theOriginalFee.AdjLineItemSetupKey = 1;
					}

					// A result with code 2016 is logged and replaced by the popup's result, so the
					// user chooses from the list instead.
					if( result.Code == 2016 )
					{
						ServerApplication.LogEntry("OnAdjustTypeChange", result);
						result = Result.Success; // Reset result
						result += OnAdjustmentTypePopupSelect();
					}
				}
				else
				{
					result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "Bill type is null");	
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.ComponentIsNull, ResultSeverity.Error, "Adjustment component is nul in OnAdjustmentTypeChange().");	
			}
				
			return result;
		}
		
		//-------------------------------------------------------
		/// <summary>
		/// Sets validation message
		/// </summary>
		/// <param name="sControlID"></param>
		/// <param name="sMessageID">Message ID.</param>
		/// <returns></returns>
		private Result SetLocalValidationMessage( string sControlID, string sMessageID )
		{
			Result result = Result.Success;
			string theErrorMessage = NullDefault.StringDefault;
			// Look up error message.
			result += ServerApplication.Strings.LoadLocalString( ref theErrorMessage, this, sMessageID );
			// The message is set only if the string loaded and the focus command succeeded.
			if( result.IsSuccess )
			{
				// Set focus.
				result += this.Page.AddCommand( new CmdSetFocus( sControlID ) );
			}
			if( result.IsSuccess )
			{
				// then add validation message
				result += this.Page.AddCommand( new CmdSetValidationMsg( sControlID, theErrorMessage ) );
			}
			return result;
		}


		//-------------------------------------------------------
		/// <summary>
		/// Get Selected adjustable fee.
		/// </summary>
		/// <returns></returns>
		private Result GetSelectedFee()
		{
			Result result = Result.Success;
			string sControlID = "gAdjustFeeGrid";
			if (sControlID != null)
			{

				GridState adjustFeeGridState = GetControlValue( sControlID ) as GridState;
				if(adjustFeeGridState != null)
				{
					if( adjustFeeGridState.SelectedRows.Count > 0 )
					{
						// Every selected row is loaded in turn, so with more than one row the last
						// one wins in both Fee and OldFee.
						foreach ( GridState.GridRow SelectedRow in adjustFeeGridState.SelectedRows) 
						{
							foreach ( GridState.GridCell gc in SelectedRow.Cells ) 
							{
								if( gc.Column.ID != null && gc.Column.Bind.CompareTo("Fee.ApplicationFeeKey") == 0 )
								{
									// int.Parse throws on a value that is not an integer.
									int applicationFeeKey = int.Parse(gc.Value.ToString());
									// Keys of 1 or less are refused.
									if( applicationFeeKey > 1 )
									{				
										IFee selectedFee = (IFee) this.CompList.GetByID(m_Fee);
										if(selectedFee != null)
										{
											// Is needed to clean the company list fee so it will have an empty fee, otherwise in the history List if 
											// one of pre existing child objects match the current key for a fee we want to load we can cause bugs. 
											selectedFee.Clear();
											selectedFee.ApplicationFeeKey = applicationFeeKey;
											// load the object into a fee component.
											result = selectedFee.LoadByKey();
											selectedFee.TotalAmount = selectedFee.TotalCharged;
										}
										IFee originalFee = (IFee) this.CompList.GetByID(m_OldFee);
										if(originalFee != null)
										{
											// The snapshot is taken after the load, for the
											// comparison in ModifyFee.
											originalFee.CopyFrom(selectedFee);
										}
									}
									else
									{
										this.OpenMessageBox("Invalid Application Fee Key");
										result = Result.NoDataFound;							
									}
								}
							}
						}
					}
					else
					{
						this.OpenMessageBox("There is no fee selected");
						result = Result.NoDataFound;
					}
				}
			}
			return result;
		}

		//-----------------------------------------------------------------
		// Called On Initial load
		// Load Fee
		//
		private Result LoadUnPaidFees()
		{
			Result result = Result.Success;

			ITradeLicense aTradeLicense = (ITradeLicense)this.CompList.GetByID(m_Trade);
			IFeeCollection unpaidFees = (IFeeCollection) this.CompList.GetByID(m_UnpaindFees);
			// No fees are loaded unless the license has an application key above 1, and nothing
			// here clears the list before adding to it.
			if(aTradeLicense != null && aTradeLicense.Application.ApplicationKey > 1)
			{
				// CDR Trade licence return all fees regardless of whether they are hidden.
				IFeeCollection allUnpaidFees;
				result = aTradeLicense.Application.GetUnpaidFees(out allUnpaidFees, CDRProductFamily.TradeLicense);

				// Loading Fees
				if(allUnpaidFees != null)
				{
					bool hasViewAdjustFeePrivilege;
					foreach( IFee eachFee in allUnpaidFees )
					{
						// Construct the dynamic path to this specific fee type.
						string sDesc = string.Format( "{0} - {1}", eachFee.FeeTypeVersion.FeeType.FeeCode, eachFee.FeeTypeVersion.FeeType.FeeDescription );
									
						// String array for testing the fee level.
						string[] feeLevelReq = { "CDR", "Trade License", "License Types", aTradeLicense.LicenseType.LicenseType,
												m_Fee, sDesc, "Adjust Fees" };

						// String array for test status level.
						string[] statusReq = { "CDR", "Trade License",  "Status Codes", m_Fee, "Adjust Fees",  
												"Status", aTradeLicense.TradeStatus.Code };
									
						// User Trade Status as key to Test Status.
						hasViewAdjustFeePrivilege = this.CurrentUser.HasAccess(feeLevelReq) && this.CurrentUser.HasAccess(statusReq);

						// Only add the fee if the user has the privilege to watch it in ctm12.
						if(hasViewAdjustFeePrivilege)
						{
							// A fee is listed only when both the fee type path and the status path
							// are granted.
							unpaidFees.Add(eachFee);
						}
					}
				}

			}

			return result;
		}
			
		// Called when quantity or unit value has been modified
		private void CalculateTotalAmount()
		{
			IFee theFee = (IFee) this.CompList.GetByID(m_Fee);
			if(theFee != null)
			{
				// Either factor at zero gives 0. Math.Round to two places rounds halves to even:
				// 0.005 × 5 = 0.025 becomes 0.02, not 0.03.
				if( theFee.Value != 0 && theFee.Quantity != 0 )
				{
					theFee.TotalAmount = theFee.Value * theFee.Quantity;				
					theFee.TotalAmount = Math.Round( theFee.TotalAmount, 2 ) ;
				}
				else
				{
					theFee.TotalAmount = 0;
				}
			}
		}		
			
		private Result ResetFeeAdjustmentArea( IFee fee )
		{
			Result result = Result.Success;
			// Lien, comments and the dropdown choice survive the reload; everything else goes back
			// to the stored row. The dropdown is put back so that on save the waive flags follow
			// the user's choice again.
			bool theLienStatus = fee.IsBillLiened;
			string theComment = fee.Comments;
			string waiveDropDownValue = base.GetControlValueContaining<String>("ddbWaive");
					
			// Restore original value.
			result = fee.LoadByKey();
			fee.Comments = theComment;
			fee.IsBillLiened = theLienStatus;

			// Reload the budget applets.
			VisualDelegate destBudget = this.ChildDelegates.Cast<VisualDelegate>().FirstOrDefault( x => x.Bind == "Fee.BudgetNumber.BudgetNumberKey" );
			if (destBudget != null)
			{
				// The budget child applets are reloaded so they show the restored budget keys.
				result += base.CallChildApplet( destBudget, "LoadBudget", fee.BudgetNumber.BudgetNumberKey );
			}

			VisualDelegate sourceBudget = this.ChildDelegates.Cast<VisualDelegate>().FirstOrDefault( x => x.Bind == "Fee.SourceBudgetNumber.BudgetNumberKey" );
			if (sourceBudget != null)
			{
				result += base.CallChildApplet( sourceBudget, "LoadBudget", fee.SourceBudgetNumber.BudgetNumberKey );
			}

			result += base.SetControlValueContaining("ddbWaive", waiveDropDownValue);
			result += base.SetControlValueContaining("cbLien", theLienStatus);
			if( this.CurrentUser.HasPurchasedServerLicense("CDR Billing"))
			{
				// The adjustment type fields are cleared only with the CDR Billing license, the
				// only case in which they are enabled.
				result += this.SetControlValueContaining("ebAdjustmentType", "");
				result += this.SetControlValueContaining("ebAdjustmentDesc", "");
			}
			result += this.SetControlValueContaining("ebAdjustmentReason", "");

			return result;			
		}
		//-----------------------------------------------------------------
		// This method is to enable/disable the editable fields based on 
	 	// the current user's privilege.
		//
		public Result EnableEditableFields()
		{

			Result result = Result.Success;		

			// Adjust fee area.
			bool theAjustFeeCheckBox = base.GetControlValueContaining<bool>("cbAjustFee");

			// Save Button
			bool hasSavePrivilege = false;

			// Privilege to adjust fees of this fee type and status
			bool hasAdjustFeePrivilege = false;
						
			// Checkbox for waiving
			bool hasWaivePrivilege = false;
			
			// Hide the fee from view.
			bool hasHidePrivilege = true;

			ITradeLicense aTradeLicense = (ITradeLicense)this.CompList.GetByID(m_Trade);
			IFee theFee = (IFee) this.CompList.GetByID(m_Fee);

			// If the Adjust Fee checkbox is unchecked, total amount field should be disabled.
			if(!theAjustFeeCheckBox)
			{
				// With the box unchecked, the fee is reverted before any control is set; a failed
				// reload returns without enabling or disabling anything.
				result = this.ResetFeeAdjustmentArea(theFee);
				if( !result.IsSuccess )
				{
					return result;
				}				
			}

			// Confirm to see if the user has privilege to the fee type level
			string sDesc = string.Format( "{0} - {1}", theFee.FeeTypeVersion.FeeType.FeeCode, theFee.FeeTypeVersion.FeeType.FeeDescription );
									
			// String array for testing the fee level.
			string[] feeLevelReq = { "CDR", "Trade License", "License Types", aTradeLicense.LicenseType.LicenseType,
										m_Fee, sDesc, "Adjust Fees" };

			// String array for test status level.
			string[] statusReq = { "CDR", "Trade License", "Status Codes", m_Fee, "Adjust Fees",  
									"Status", aTradeLicense.TradeStatus.Code };
									
			// User Trade Status as key to Test Status.
			hasAdjustFeePrivilege = this.CurrentUser.HasAccess(feeLevelReq) && this.CurrentUser.HasAccess(statusReq);
			
			string[] feeLevelHideWaiveReq = { "CDR", "Trade License", "License Types", aTradeLicense.LicenseType.LicenseType, "License", "View License", "View Fees", "Waive Fee"  };
									
			string[] statusHideWaiveReq = { "CDR", "Trade License", "Status Codes", "License", "View License", "View Fees", "Waive Fee", "Status", aTradeLicense.TradeStatus.Code };
									
			// Waiving needs a waivable fee type, both waive paths, and a fee that is unpaid or
			// waived.
			hasWaivePrivilege = theFee.IsWaivable && this.CurrentUser.HasAccess(feeLevelHideWaiveReq) && this.CurrentUser.HasAccess(statusHideWaiveReq) && (theFee.FeeStatus == FeeStatus.Unpaid || FeeStatus.Waived == theFee.FeeStatus || theFee.IsWaived);

			string[] feeLevelReqHide = { "CDR", "Trade License", "License Types", aTradeLicense.LicenseType.LicenseType, "License", "View License", "View Fees", "Hide Fees" };
									
			string[] statusReqHide = { "CDR", "Trade License", "Status Codes", "License", "View License", "View Fees", "Hide Fees", "Status", aTradeLicense.TradeStatus.Code };

			hasHidePrivilege = this.CurrentUser.HasAccess(feeLevelReqHide) && this.CurrentUser.HasAccess(statusReqHide);

			if(hasAdjustFeePrivilege)
			{			
				// Saving needs the adjust privilege and the same status condition as waiving.
				if(theFee.FeeStatus == FeeStatus.Unpaid || FeeStatus.Waived == theFee.FeeStatus || theFee.IsWaived)
				{
					hasSavePrivilege = true;
				}
			}

			// Either saving or waiving alone enables the Save button.
			result += this.Page.AddCommand(new CmdSetInternalButtonDisabled("nbbtnSave", (!hasSavePrivilege) && (!hasWaivePrivilege)));
			// Quantity, value and budgets need both the save privilege and the checked box; lien
			// and comments need only the save privilege; the reason follows the box alone.
			result += base.EnableControl("ebQtyDecVal", hasSavePrivilege? theAjustFeeCheckBox : false );
			result += base.EnableControl("ebValueDecVal", hasSavePrivilege? theAjustFeeCheckBox : false );
			result += base.EnableControl(this.BudgetId, hasSavePrivilege? theAjustFeeCheckBox : false );
			result += base.EnableControl(this.SourceBudgetId, hasSavePrivilege? theAjustFeeCheckBox : false );
			result += base.EnableControl("cbLien", hasSavePrivilege );
			result += base.EnableControl("ebComments", hasSavePrivilege );
			result += base.EnableControl("ebAdjustmentReason", theAjustFeeCheckBox );
			if(CurrentUser.HasPurchasedServerLicense("CDR Billing"))
			{
				result += base.EnableControl("ebAdjustmentType", hasSavePrivilege? theAjustFeeCheckBox : false );
			}
			result += base.EnableControl("ddbWaive", hasWaivePrivilege );
			// hasSavePrivilege already implies hasAdjustFeePrivilege, so this box is enabled
			// exactly when saving is allowed.
			result += base.EnableControl("cbAjustFee", hasAdjustFeePrivilege? hasSavePrivilege : false );

			// Disable the WaiveHide dropdown item.
			if(!hasHidePrivilege)
			{
				// Without the hide privilege the WaiveHide item is removed; the command takes the
				// item's text, so the text is looked up from its value.
				DropDownBox theBox = this.FindControl<DropDownBox>(GetDecoratedName("ddbWaive"));
				if(theBox != null)
				{
					string waiveHideItemName = "";
					foreach(DropDownItem eachItem in theBox.Items)
					{
						if(eachItem.Value == "WaiveHide")
						{
							waiveHideItemName = eachItem.Text;
						}
					}

					if(waiveHideItemName.Length > 0)
					{
						this.Page.AddCommand( new CmdRemoveDropDownSelection( GetDecoratedName("ddbWaive"), waiveHideItemName ) );
					}
				}
			}

			return result;
			
		}

		//-------------------------------------------------------
		/// <summary>
		///  This method is called when the drop down is selected with a different value.
		/// </summary>
		/// <returns>result</returns>
		public Result OnWaivedDropDownSelectionChanged()
		{
			Result result = Result.Success;

			IFee theFee = (IFee) this.CompList.GetByID(m_Fee);
			if(theFee != null)
			{
				string waiveDropDownSelectionValue = GetControlValue("ddbWaive").ToString();
				switch(waiveDropDownSelectionValue)
				{
					case "Waive":
						theFee.IsWaived = true;
						theFee.IsHiddenInApplication = false;
						break;
					case "WaiveHide":
						theFee.IsWaived = true;
						theFee.IsHiddenInApplication = true;
						break;
					// Any other value, None included, clears both flags, so unwaiving also unhides
					// the fee.
					default:
						theFee.IsWaived = false;
						theFee.IsHiddenInApplication = false;
						break;
				}
			}

			return result;
		}
	}
}
