/*
 * Child applet that voids a trade license fee payment still awaiting processing. SetDefaultValues
 * puts only the trade license into CompList. InitView loads the license by key and opens the void
 * grid page. InitialLoad fills the grid with the application's awaiting fee payments.
 * OnFeeVoidPayment reads the payment key from the selected grid row, voids that payment through
 * the license, and on success clears the components and closes the view.
 */
using System;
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
	public class TradeFeeVoidApplet : Welririx.UI.Web.ChildVisualApplet
	{				
		const string m_Trade = "TradeLicense";
		
		public TradeFeeVoidApplet()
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
		}

		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;
			try 
			{
				result = base.SetDefaultValues();
				if ( CompList != null )
				{
					CompList.Clear();
				}

				// Load the Component
				CompList.Add (NewComponent("Welririx.CDR.TradeLicense.TradeLicense", Context.CurrentUser), m_Trade);
				
			}
			catch (Exception ex)
			{
				OpenErrorBox (ex);
			}

			return result;
		}
	
		/// <summary>
		/// Unlike a multi-page flow, there is only one page here, so the awaiting payments are
		/// loaded on every successful initial load.
		/// </summary>
		protected override Result InitialLoad()
		{
			Result result = Result.Success;
			result += base.InitialLoad ();

			if (result.IsSuccess)
			{
				result = LoadFeePayments ();
			}

			return result;
		}
	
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
					result = OpenWindow  (PagePath + "/TradeFeeVoidGrid.aspx", 800, 636);
				}
			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}

			return result;
		}

		public Result OnFeeVoidClose()
		{	
			CompList.Clear();
			return CloseView (true);
		}

		/// <summary>
		/// PaymentKey starts at 0, so a payment is voided only when a selected row supplies a key
		/// above 1. The result of closing after a successful void is not merged into the returned
		/// result.
		/// </summary>
		public Result OnFeeVoidPayment()
		{
					
			Result result = Result.Success;
			int PaymentKey = 0;
			if (ValidatePageControls())
			{
				result = GetSelectedFeePayment(out PaymentKey);
				if (result.Code != Result.NoDataFound.Code && PaymentKey > 1)
				{
					ITradeLicense trade = (ITradeLicense)CompList.GetByID(m_Trade);
					IFeePayment fp = (IFeePayment)ServerApplication.NewComponent ("Welririx.CDR.FeePayment", null, CurrentUser);
					if ( trade != null && fp != null )
					{
						fp.PaymentKey = PaymentKey;
						if ( fp.PaymentKey > 1 )
						{
							result = trade.VoidPayment(fp);
							if ( result.IsSuccess )
							{
								OnFeeVoidClose();
							}
						}
					}
				}
			}
				
			return result;
		}

		/// <summary>
		/// Scans every cell of every selected row. Each cell bound to FeePayment.PaymentKey
		/// overwrites the key, so with several rows the last match wins, and with no bound cell the
		/// key stays 0. No selection shows a message, sets key 1 and returns NoDataFound. A missing
		/// grid state returns Success with key 0.
		/// </summary>
		private Result GetSelectedFeePayment(out int nPaymentKey)
		{
			Result result = Result.Success;

			string sName = "gFeeVoidGrid";
			nPaymentKey = 0;
			if (sName != null)
			{			
				GridState gs = GetControlValue(sName) as GridState;
				if (gs != null)
				{
					if (gs.SelectedRows.Count > 0)
					{
						foreach (GridState.GridRow theRow in gs.SelectedRows)
						{	
							foreach (GridState.GridCell theCell in theRow.Cells)
							{								
								if (theCell.Column.ID != null)
								{	
									if (theCell.Column.Bind.CompareTo ("FeePayment.PaymentKey") == 0)
									{
										// int.Parse throws if the cell value is not an integer
										// string; nothing in this method catches it.
										nPaymentKey = int.Parse(theCell.Value.ToString());
									}
								}
							}
						}
					}
					else
					{						
						OpenMessageBox ("There is no selected payment");
						nPaymentKey = 1;
						result = Result.NoDataFound;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Fills the live Grid when FindControl finds it, else the stored GridState. Only the first
		/// table is used, and an empty data set adds nothing.
		/// </summary>
		private Result LoadFeePaymentData (DataSetPager dsFeePaymentData)
		{		
			Result result = Result.Success;
			
			string sName = "gFeeVoidGrid";
			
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

			// Payments are fetched only for a loaded application with key above 1. Otherwise the
			// method returns Success and the grid stays empty.
			if (trade != null && trade.Application.ApplicationKey > 1)
			{												
				DataSetPager dsFeePayment;

				result = trade.Application.GetAwaitingFeePayments (out dsFeePayment, CDRProductFamily.TradeLicense);				
 
				if (result.IsSuccess)
				{
					result = LoadFeePaymentData (dsFeePayment);					
				}
			}
						
			return result;
		}
	}
}
