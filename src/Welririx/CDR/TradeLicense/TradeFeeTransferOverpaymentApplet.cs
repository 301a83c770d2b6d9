/*
 * Child applet that moves a trade license application's overpayment to another trade license.
 * CompList holds the source license, the target license and a fee transaction whose Amount is the
 * sum to move. InitView loads the source by key and opens the transfer page. InitialLoad prefills
 * the amount with the source's total overpayments. TradeLicensesPopup and PopupClosed let the user
 * pick the target, and OnFeeTransferOverpayment checks the amount, loads the target and performs
 * the transfer.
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
using Welririx.CDR;
using System.Collections.Generic;

namespace Welririx.CDR.TradeLicense
{
	public class TradeFeeTransferOverpaymentApplet : Welririx.UI.Web.ChildVisualApplet
	{				
		const string m_Trade = "TradeLicense";
		const string m_TradeTo = "TransTo";
		const string m_FeeTransaction = "FeeTransaction";
		
		public TradeFeeTransferOverpaymentApplet()
		{
		}
			
		/// <summary>
		/// Session key unique to this applet instance. It holds the ID of the control that opened
		/// the popup, from TradeLicensesPopup until PopupClosed reads and removes it.
		/// </summary>
		protected string SessionPopupSource
		{
			get { return VContext.InstanceId + "_SOURCE"; }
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
				if ( CompList.GetByID (m_TradeTo) == null )
				{				
					ITradeLicense updComp = null;			
					updComp = (ITradeLicense)ServerApplication.NewComponent ("Welririx.CDR.TradeLicense.TradeLicense", null, CurrentUser);
			
					if (updComp != null) 
					{																										
						CompList.Add (updComp, m_TradeTo);
					}									
				}

				if ( CompList.GetByID (m_FeeTransaction) == null )
				{
					IFeeTransaction updComp = null;			
					updComp = (IFeeTransaction)ServerApplication.NewComponent ("Welririx.CDR.FeeTransaction", null, CurrentUser);
			
					if (updComp != null) 
					{																										
						CompList.Add (updComp, m_FeeTransaction);
					}									
				}

			}
			catch (Exception ex)
			{
				OpenErrorBox (ex);
			}

			return result;
		}
	
		protected override Result InitialLoad()
		{
			Result result = Result.Success;
			result += base.InitialLoad ();
			
			if (result.IsSuccess)
			{
				ITradeLicense trade = (ITradeLicense)CompList.GetByID(m_Trade);
				IFeeTransaction feeTransaction = (IFeeTransaction)CompList.GetByID (m_FeeTransaction);
				if ( trade != null && feeTransaction != null )
				{
					// Defaults the transfer to the whole overpayment; for example, a total of
					// 150.00 prefills 150.00.
					feeTransaction.Amount = trade.Application.TotalOverpayments;					
				}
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
					result = OpenWindow  (PagePath + "/TradeFeeTransferOverpayment.aspx", 800, 636);									
				}
			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}

			return result;
		}
		
		public Result OnFeeTransferOverpayment( )
		{
					
			Result result = Result.Success;

			if (ValidatePageControls())
			{
				ITradeLicense trade = (ITradeLicense)CompList.GetByID(m_Trade);
				IFeeTransaction feeTransaction = (IFeeTransaction)CompList.GetByID(m_FeeTransaction);
				ITradeLicense tradeTo = (ITradeLicense)CompList.GetByID(m_TradeTo);

				if (trade != null && feeTransaction != null && tradeTo != null)
				{ 					
					// Accepted amounts run from 0.001 up to the total overpayments. With a total
					// of 150.00, 0 and 150.01 are rejected while 75.00 passes. A rejection only
					// sets a message on ebTransferAmt and returns Success.
					if ( feeTransaction.Amount > trade.Application.TotalOverpayments || feeTransaction.Amount < .001M )
					{
						SetValidationMessage ("ebTransferAmt", "Invalid transfer amount");
					}
					else
					{
						feeTransaction.Application = trade.Application;
						// The target is loaded by ID only when a license number has been entered;
						// otherwise it is used as it stands, for example with the key set by
						// PopupClosed.
						if ( tradeTo.LicenseNumber.Length > 0 )
						{
							result = tradeTo.LoadByID();
						}
						
						if (result.IsSuccess)
							result = trade.TransferOverPayments (tradeTo, feeTransaction);
							
						// The view closes only after a successful transfer; CloseView's result is
						// not added to the returned result.
						if (result.IsSuccess)
							CloseView (true);
					}
				}
			}
				
			return result;
		}

		public Result TradeLicensesPopup()
		{	
			Result result = Result.Success;
			
			object[] stateInfo = new object[1];
			stateInfo[0] = true;
			// The caller's ID is kept in session because PopupClosed receives only the popup's
			// grid state and needs to know which control to update.
			VContext.Session[SessionPopupSource] = VContext.SourceID;
			result = CallChildApplet("Welririx.CDR.TradeLicense.TradeLicensesPopupApplet", new EventDelegate(PopupClosed), stateInfo);

			return result;
		}

		/// <summary>
		/// Acts only when the first info item is a GridState. Each selected row's cell bound to
		/// TradeLicense.TradeLicenseKey sets the target's key when the value is above 1. The break
		/// ends only that row's cell loop, so with several rows the last valid key wins. The
		/// popup's SelectedKey is then written, as a string, to the control whose ID was saved in
		/// session.
		/// </summary>
		public Result PopupClosed(params object[] info)
		{		
			if ( info != null && info.Length > 0 && info[0] is GridState )
			{
				string sSourceId = (string)VContext.Session[SessionPopupSource];
				VContext.Session.Remove(SessionPopupSource);
				GridState gsRet = info[0] as GridState;				
				if (gsRet != null)
				{					
					if (gsRet.SelectedRows.Count > 0)
					{				
						foreach (GridState.GridRow theRow in gsRet.SelectedRows)
						{	
							foreach (GridState.GridCell theCell in theRow.Cells)
							{								
								if (theCell.Column.ID != null)
								{	
									if (theCell.Column.Bind.CompareTo ("TradeLicense.TradeLicenseKey") == 0)
									{
										int TradeLicenseKey = int.Parse(theCell.Value.ToString()); if (TradeLicenseKey <= 1) break;

										ITradeLicense trade = (ITradeLicense)CompList.GetByID(m_TradeTo);
										if (trade == null) break;
								
										trade.TradeLicenseKey = TradeLicenseKey;
										break;
									}
								}
							}		
						}
					}								
					return SetControlValue(sSourceId, Converter.CastToString(gsRet.SelectedKey));
				}									
			}
			return Result.Success;
		}
	}
}
