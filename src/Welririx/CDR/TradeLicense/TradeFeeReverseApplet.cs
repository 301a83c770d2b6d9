/*
 * Child applet that reverses a paid fee payment on a trade license. SetDefaultValues puts a fresh
 * navigation stack in applet state and fills CompList with the trade license, a fee transaction
 * and a billing payment. InitView loads the license and opens a grid page, choosing the billing
 * variant when the user has the "CDR Billing" server license. It then pushes that page's name so
 * InitialLoad and the previous/next handlers know where the view is. OnFeeReverseGridNext stores
 * the selected payment key, and OnFeePaymentReverse reverses the payment through the license
 * before closing the view.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.CDR;
using Welririx.Billing;

namespace Welririx.CDR.TradeLicense
{
	public class TradeFeeReverseApplet : Welririx.UI.Web.ChildVisualApplet
	{
		/// <summary>
		/// Names under which components are kept in CompList (m_Trade, m_FeeTransaction, m_Payment)
		/// or values are kept in applet state (m_PageNav, m_PaymentKey).
		/// </summary>
		const string m_Trade = "TradeLicense";  // parent
		const string m_FeeTransaction = "FeeTransaction";
		const string m_PageNav = "PageNav";
		const string m_PaymentKey = "PaymentKey";
		const string m_Payment = "Payment";

		public TradeFeeReverseApplet()
		{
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
			// Beyond the base cleanup, drops the two values this applet keeps in state: the page
			// stack and the selected payment key.
			ClearStateValue(m_PageNav);
			ClearStateValue(m_PaymentKey);
		}

		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;
			try 
			{
				// Create a stack for page navigation

				Stack StackPages = new Stack ();
				if (StackPages != null)
				{
					SaveStateValue(m_PageNav, StackPages);
				}

				result = base.SetDefaultValues();
				if ( CompList != null )
				{
					CompList.Clear();
				}

				// Load the Component
				CompList.Add (NewComponent("Welririx.CDR.TradeLicense.TradeLicense", Context.CurrentUser), m_Trade);
				
				// CompList was cleared just above, so these lookups find nothing and new
				// components are created. A null from the factory leaves the slot empty, and later
				// GetByID calls for that name return null.
				if ( CompList.GetByID (m_FeeTransaction) == null )
				{
					IFeeTransaction updComp = null;			
					updComp = (IFeeTransaction)ServerApplication.NewComponent ("Welririx.CDR.FeeTransaction", null, CurrentUser);
			
					if (updComp != null) 
					{																										
						CompList.Add (updComp, m_FeeTransaction);
					}									
				}

				if ( CompList.GetByID (m_Payment) == null )
				{				
					IPayment pay = ServerApplication.NewComponent("Welririx.Billing.Payment", null, CurrentUser) as IPayment;				
					if (pay != null) 
					{											
						CompList.Add (pay, m_Payment);
					}			
				}
				
			}
			catch (Exception ex)
			{
				OpenErrorBox (ex);
			}

			return result;
		}
	
		/// <summary>
		/// The grid is filled here only when the top of the page stack is
		/// "TradeFeeReverseGrid.aspx". GetCurrentPage peeks the stack, so InitView must already
		/// have pushed a page; Peek on an empty Stack throws.
		/// </summary>
		protected override Result InitialLoad()
		{
			Result result = Result.Success;
			result += base.InitialLoad ();

			if (result.IsSuccess)
			{
				string CurrentPage = GetCurrentPage ();

				if (CurrentPage.CompareTo ("TradeFeeReverseGrid.aspx") == 0)
				{
					result = LoadFeePayments ();
				}
			}

			return result;
		}
	
		/// <summary>
		/// objKey must be a boxed int license key; any cast or load exception goes to the error
		/// box, and the current result is returned. The grid window opens at 800 by 636 only after
		/// the license loads.
		/// </summary>
		public override Result InitView(object objKey)
		{	
			Result result = Result.Success;
		
			try
			{
				int nTradeLicenseKey = (int) objKey;

				ITradeLicense trade = (ITradeLicense)CompList.GetByID(m_Trade);
				trade.TradeLicenseKey = nTradeLicenseKey;
		
				result = trade.LoadByKey();				
			
				if (result.IsSuccess)
				{
					if ( CurrentUser.HasPurchasedServerLicense ("CDR Billing") )
					{
						result = OpenWindow  (PagePath + "/TradeFeeReverseGridBilling.aspx", 800, 636);
						AddCurrentPage("TradeFeeReverseGridBilling.aspx");
					}
					else
					{
						result = OpenWindow  (PagePath + "/TradeFeeReverseGrid.aspx", 800, 636);
						AddCurrentPage("TradeFeeReverseGrid.aspx");
					}
				
				}
			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}

			return result;
		}
		
		private void AddCurrentPage (string sCurrentPageUrl)
		{
			Stack stackPages = (Stack) GetStateValue(m_PageNav);
			if (stackPages != null)
			{
				// Add current page Url to navigation stack
				//
				stackPages.Push(sCurrentPageUrl);
			}
		}

		/// <summary>
		/// Pops the current page and returns the new top without removing it. For example, a stack
		/// of Grid then Detail (Detail on top) returns Grid and leaves only Grid. Returns "" when
		/// no stack is stored.
		/// </summary>
		private string GetPreviousPage()
		{
			string sPreviousPage = "";
			Stack stackPages = (Stack) GetStateValue(m_PageNav);
			if (stackPages != null)
			{
				// Remove current page Url from stack
				//
				stackPages.Pop();
				// Get previous page Url, store it but leave it on the stack
				//
				sPreviousPage = (string) stackPages.Peek();
			}
			return sPreviousPage;
		}

		private string GetCurrentPage()
		{
			string sCurrentPage = "";
			Stack stackPages = (Stack) GetStateValue(m_PageNav);
			if (stackPages != null)
			{
				// Get current page Url
				//
				sCurrentPage = (string) stackPages.Peek();
			}
			return sCurrentPage;
		}

		public Result OnFeeReverseClose()
		{
			CompList.Clear();
			// Components are cleared before closing, so nothing loaded here survives into a later
			// run of the applet.
			return CloseView (true);
		}

		public void OnFeeReversePrevious()
		{
			string sPreviousPage = "";
			string sPreviousPageUrl = "";

			sPreviousPage = GetPreviousPage();
			if (sPreviousPage.Length > 0)
			{
				sPreviousPageUrl = PagePath + "/" + sPreviousPage;
				SetViewPage (sPreviousPageUrl);
				AddCurrentPage (sPreviousPage);
			}
		}

		public Result OnFeeReverseGridNext()
		{			
			Result result = Result.Success;

			result = GetSelectedFeePayment();
			// Only the NoDataFound code, set when no row is selected, keeps the view on the grid;
			// the detail page chosen then matches the grid variant.
			if (result.Code != Result.NoDataFound.Code)
			{
				if ( CurrentUser.HasPurchasedServerLicense ("CDR Billing") )
				{
					SetViewPage(PagePath + "/TradeFeeReverseDetailBilling.aspx");
					AddCurrentPage("TradeFeeReverseDetailBilling.aspx");
				}
				else
				{
					SetViewPage(PagePath + "/TradeFeeReverseDetail.aspx");
					AddCurrentPage("TradeFeeReverseDetail.aspx");
				}
			}

			return result;
		}

		/// <summary>
		/// Does nothing unless page validation passes. Without the billing license, a new
		/// FeePayment takes the stored key and is reversed only when the key is above 1. A key of 1
		/// is what GetSelectedFeePayment stores when nothing is selected. With the license, the
		/// Payment loaded at selection time is reversed. On success, the view closes.
		/// </summary>
		public Result OnFeePaymentReverse()
		{
					
			Result result = Result.Success;

			if (ValidatePageControls())
			{
				ITradeLicense trade = (ITradeLicense)CompList.GetByID(m_Trade);
				if (! CurrentUser.HasPurchasedServerLicense ("CDR Billing") )
				{
					IFeeTransaction transaction = (IFeeTransaction)CompList.GetByID(m_FeeTransaction);
					IFeePayment updComp = (IFeePayment)ServerApplication.NewComponent ("Welririx.CDR.FeePayment", null, CurrentUser);

					if (trade != null && transaction != null && updComp != null)
					{
						updComp.PaymentKey = (int)GetStateValue(m_PaymentKey);

						if (updComp.PaymentKey > 1)
						{								
							result = trade.ReversePayment (updComp, transaction);
						}
					}
				}

				// below is the billingtype, however it fires when CDRBilling is purchased

				else
				{										
					IPayment pay = (IPayment)CompList.GetByID(m_Payment);	
					
					result += trade.ReversePaymentBilling (pay);
				}

				if (result.IsSuccess)
				{
					result += OnFeeReverseClose();
				}
			}

			return result;
		}

		/// <summary>
		/// Reads the grid state of "gFeeReverseGrid" and takes its SelectedKey as the payment key.
		/// With the billing license, it also loads that Payment by key and adds the load result.
		/// With no selection, it shows a message, stores key 1 and returns NoDataFound. If there is
		/// no grid state, it returns Success and stores nothing.
		/// </summary>
		private Result GetSelectedFeePayment()
		{
			Result result = Result.Success;

			string sName = "gFeeReverseGrid";

			if (sName != null)
			{				
				GridState gs = GetControlValue(sName) as GridState;

				if (gs != null)				
				{
					if (gs.SelectedRows.Count > 0)
					{
						int nPaymentKey = (int)gs.SelectedKey;

						SaveStateValue(m_PaymentKey, nPaymentKey);

						if ( CurrentUser.HasPurchasedServerLicense ("CDR Billing") )
						{
							IPayment pay = (IPayment)CompList.GetByID(m_Payment);	

							if (pay != null)
							{
								pay.PaymentKey = nPaymentKey;				
								result += pay.LoadByKey();								
							}
						}
					}
					else
					{						
						OpenMessageBox ("There is no selected payment");
						SaveStateValue(m_PaymentKey, 1);
						result = Result.NoDataFound;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Prefers the live Grid control. When FindControl returns null, it adds the rows to the
		/// stored GridState instead. Only the first table is used, and an empty data set adds
		/// nothing.
		/// </summary>
		private Result LoadFeePaymentData (DataSetPager dsFeePaymentData)
		{		
			Result result = Result.Success;
			
			string sName = "gFeeReverseGrid";
			
			Grid grid = (Grid)FindControl (sName);	
			if (grid != null)
			{			
				if ( dsFeePaymentData.Tables.Count > 0 )
				{
					DataTablePager dtPayment = dsFeePaymentData.Tables[0];					
					
					grid.AddData (dtPayment);
				}
			}
			else
			{
				GridState gsState = (GridState)GetControlValue(sName);
				if (gsState != null)
				{
					if (dsFeePaymentData.Tables.Count > 0)
					{
						DataTablePager dtPayment = dsFeePaymentData.Tables[0];
						gsState.AddData(dtPayment);
					}
				}				
			}

			return result;
		}

		private Result LoadFeePayments () 
		{			
			Result result = Result.Success;			

			ITradeLicense trade = (ITradeLicense)CompList.GetByID(m_Trade);

			// Payments are fetched only for a license whose application key is above 1. Otherwise
			// the method returns Success and the grid gets no rows.
			if (trade != null && trade.Application.ApplicationKey > 1)
			{												
				DataSetPager dsFeePayment;

				result = trade.Application.GetPaidFeePayments (out dsFeePayment, CDRProductFamily.TradeLicense);				

				if (result.IsSuccess)
				{
					result = LoadFeePaymentData (dsFeePayment);					
				}
			}
						
			return result;
		}
	}
}
