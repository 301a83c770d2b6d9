using System;
using System.Collections;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business.DAO;
using Welririx.Core.Criteria;
using Welririx.Core.ConfigurationNew.Derived.CDR;
using Welririx.Core.Localization;
using Welririx.Core.Logging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.Search;
using Welririx.CDR;
using Welririx.CDR.TradeLicense;
using System.Data;

namespace Welririx.CDR.TradeLicense
{
	public class TradeFeeRefundApplet : ChildVisualApplet
	{
		//applet variables  
		private const string m_Trade = "TradeLicense";
		private const string m_FeeTransaction = "FeeTransaction";
		private const string m_Fee = "Fee";
		private const string m_SupervisorApproval = "SupervisorApproval";
		private const string m_PageNav = "PageNav";

		public TradeFeeRefundApplet() : base()
		{
		}

		/// <summary>
		/// This function restores state saved into the applet.
		/// </summary>
		/// <remarks>See the User Guide for more information on this method.</remarks>
		protected override Result RetrieveStateSettings()
		{
			return base.RetrieveStateSettings();
		}

		/// <summary>
		/// This function saves state into the applet so it may be restored.
		/// </summary>
		/// <param name="final">True if this is the final execution.  False otherwise.</param>
		/// <remarks>See the User Guide for more information on this method.</remarks>
		protected override void SaveStateSettings(bool final)
		{
			base.SaveStateSettings(final);
		}

		/// <summary>
		/// This function cleans up any state settings not required after this applet is finished running.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue(m_PageNav);
			// AvailRefundAmt is cleared along with the navigation stack so a later run cannot
			// reuse an old balance.
			ClearStateValue("AvailRefundAmt");
		}

		/// <summary>
		/// This function sets up any default settings for the applet on new applet run.
		/// </summary>
		/// <remarks>See the User Guide for more information on this method.</remarks>
		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;

			try
			{
				// Starts a fresh navigation stack each run, so pages pushed by an earlier run are
				// not seen.
				Stack PageNav = new Stack();
				if (PageNav != null)
				{
					SaveStateValue(m_PageNav, PageNav);
				}

				result = base.SetDefaultValues();
				// clean up the applet's component list
				if (CompList != null)
				{
					CompList.Clear();
				}

				//add tradelicense component
				CompList.Add(base.NewComponent("Welririx.CDR.TradeLicense.TradeLicense", Context.CurrentUser), m_Trade);
                
				//add fee transaction component
				if (CompList.GetByID(m_FeeTransaction) == null)
				{
					IFeeTransaction feeTransaction = (IFeeTransaction) ServerApplication.NewComponent("Welririx.CDR.FeeTransaction", null, CurrentUser);
					if (feeTransaction != null)
					{
						CompList.Add(feeTransaction, m_FeeTransaction);
					}
				}

				//add fee component
				if (CompList.GetByID(m_Fee) == null)
				{
					IFee feeBase = (IFee) ServerApplication.NewComponent("Welririx.CDR.Fee", null, CurrentUser);
					if (feeBase != null)
					{
						CompList.Add(feeBase, m_Fee);
					}
				}

				//add supervisor approval component
				if (CompList.GetByID(m_SupervisorApproval) == null)
				{
					ISupervisorApproval supervisorApproval = (ISupervisorApproval)ServerApplication.NewComponent("Welririx.CDR.TradeLicense.SupervisorApproval", null, CurrentUser);
					if (supervisorApproval != null)
					{
						CompList.Add(supervisorApproval, m_SupervisorApproval);
					}
				}

			}
			catch (Exception e)
			{
				OpenErrorBox(e);
			}
			return result;
		}

		protected override Result InitialLoad()
		{
			Result result = Result.Success;

			result += base.InitialLoad();
			if (result.IsSuccess)
			{
				//check which page is being loaded
				string currentPage = this.GetCurrentPage();
				// The page on top of PageNav decides what gets loaded, so each SetViewPage must be
				// paired with AddCurrentPage for the same file name.
				if (currentPage.CompareTo("TradeFeeRefundGrid.aspx") == 0)
				{
					result = LoadPaidFees();
				}
				else if (currentPage.CompareTo("TradeFeeRefundDetail.aspx") == 0
					|| currentPage.CompareTo("TradeFeeRefundDetailNext.aspx") == 0)
				{
                       
					//get "refund amount" and total paid amount, display amount if applicable
					IFee fee = (IFee)CompList.GetByID(m_Fee);
					if (fee != null)
					{

						decimal decPaidAmount = fee.TotalPaidAmount;
						// The at-cost paid amount wins whenever it is nonzero: paid 100 and at
						// cost 80 shows 80. TotalAmount starts at that figure.
						if (fee.TotalPaidAtCost != decimal.Round(0.0m, 2))
						{
							decPaidAmount = fee.TotalPaidAtCost;
						}

						fee.TotalAmount = decPaidAmount;
						
						//show original paid amount
						EditBox ebFeeAmount = (EditBox) this.FindControl("ebFeeAmount");
						if (ebFeeAmount != null)
						{
							ebFeeAmount.Text = decPaidAmount.ToString();
						}
					}

				}
				else if (currentPage.CompareTo("TradeFeeRefundConfirmMessage.aspx") == 0)
				{
					//get available balance from state variable
					decimal decRefundAmt = decimal.Round(0.0m, 2);
					// Expects the decimal that GetAvailRefundBalance saved before it opened this
					// popup.
					decRefundAmt = (decimal) GetStateValue("AvailRefundAmt");
                           
					//display msg with refund amt
					TextButton tbConfirmMsg = (TextButton) this.FindControl("tbFeeRefundConfirm");
					if (tbConfirmMsg != null)
					{
						string strMsg = "Discount fee(s) have been applied to this fee.  $" + decRefundAmt +
							" can be refunded.\n" +
							"  Continue?";
						tbConfirmMsg.Text = strMsg;
						tbConfirmMsg.Font.Underline = false;
					}

				}
			}
			return result;
		}

		/// <summary>
		/// Entry Point, view startup function.   TradeLicenseKey must be passed in
		/// </summary>
		/// <param name="objKey">Object of type int being TradeLicenseKey</param>
		/// <returns>Result class object representing success/fail status</returns>
		public override Result InitView(object objKey)
		{
			Result result = Result.Success;
                
			try
			{
				//get TradeLicenseKey from input parm and retrieve TradeLicense
				int iLicenseKey = (int) objKey;
				ITradeLicense trade = (ITradeLicense) CompList.GetByID(m_Trade);
				trade.TradeLicenseKey = iLicenseKey;
				result = trade.LoadByKey();
				if (result.IsSuccess)
				{
					//display appropriate page
					result = this.OpenWindow(this.PagePath + "/TradeFeeRefundGrid.aspx", 800, 636);
					// Seeds PageNav with the grid page; GetCurrentPage and GetPreviousPage read
					// from this stack.
					AddCurrentPage("TradeFeeRefundGrid.aspx");
				} //doLoadkey succeeded

			} //try
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}
			return result;
		}

		//Function	: AddCurrentPage
		//Purpose	: adds currentPage to the PageNav page navigation stack
		private void AddCurrentPage(string sCurrentPageUrl)
		{
			Stack aStack;
                
			aStack = (Stack) GetStateValue(m_PageNav);
			if (aStack != null)
			{
				aStack.Push(sCurrentPageUrl);
			}
		}

		//Function	: GetPreviousPage
		//Purpose	: Returns PageNav Stack Peek item
		private string GetPreviousPage()
		{
			Stack aStack;
			string sPreviousPageUrl = "";

			aStack = (Stack) GetStateValue(m_PageNav);
			if (aStack != null)
			{
				// Pops the current page, then peeks the one under it; with only one page on the
				// stack, Peek throws InvalidOperationException.
				aStack.Pop();
				sPreviousPageUrl = (string) aStack.Peek(); //set sPreviousPageNavURL as peek item;
			}
			return sPreviousPageUrl;
		}

		//Function	: GetCurrentPage
		//Purpose	: Returns PageNav Stack Peek item
		private string GetCurrentPage()
		{
			Stack aStack;
			string sCurrentPageUrl = "";

			aStack = (Stack) GetStateValue(m_PageNav);

			if (aStack != null)
			{
				// Peek throws InvalidOperationException on an empty stack. The name returned must
				// match one pushed by AddCurrentPage, since InitialLoad compares it exactly.
				sCurrentPageUrl = (string) aStack.Peek();
			}
			return sCurrentPageUrl;
		}
                
		/// <summary>
		/// This refund fee confirm.  Calls CloseModalView which calls the CheckValid
		/// function of this applet.
		/// </summary>
		/// <returns>Result class object representing success/fail status</returns>
		public Result OnFeeRefundConfirmOK()
		{
			return CloseModalView("CheckValid", true);
		}

		/// <summary>
		/// This refund fee confirm is canceled.
		/// </summary>
		/// <returns>Result class object representing success/fail status</returns>
		public Result OnFeeRefundConfirmCancel()
		{
			return CloseModalView("CheckValid", false);
		}

		/// <summary>
		/// This function performs a refund.
		/// </summary>
		/// <param name="obj">Refund confirmation to continue with refund</param>
		/// <returns>Result class object representing success/fail status</returns>
		public Result CheckValid(params object[] obj)
		{
			Result result = Result.Success;
                
			// obj[0] is the flag passed by CloseModalView: true performs the refund, false only
			// closes the view, and a null flag does neither.
			if (obj[0] != null)
			{
				if ((bool) obj[0])
				{

					ITradeLicense trade = (ITradeLicense) CompList.GetByID(m_Trade);
					IFeeTransaction feetrans = (IFeeTransaction) CompList.GetByID(m_FeeTransaction);
					IFee fee = (IFee) CompList.GetByID(m_Fee);
					ISupervisorApproval spr = (ISupervisorApproval) CompList.GetByID(m_SupervisorApproval);
					if (trade != null && feetrans != null && fee != null && spr != null)
					{
						//set parent link before running processing
						feetrans.Application.ApplicationKey = trade.Application.ApplicationKey;
						spr.TradeLicense = trade;

						// Confirming refunds the available balance saved by GetAvailRefundBalance,
						// not the amount typed in: asking for 100 with 70 available refunds 70.
						fee.TotalAmount = (decimal) GetStateValue("AvailRefundAmt");

						result = trade.RefundFee(fee, feetrans, spr);
						if (result.IsSuccess)
						{
							CloseView(true);
						}
					} //check object passed in
				} //check bool
				else
				{
					CloseView(true);
				}
			} //check obj[0]
			return result;
		}

		/// <summary>
		/// Performs logic on amount, then sets page back to user's input page.
		/// </summary>
		public void OnFeeRefundPrevious()
		{
			string prevUrl = "";
			string curUrl = "";

			//set previous url from page nav stack
			prevUrl = GetPreviousPage();

			if (prevUrl.Length > 0)
			{
				curUrl = PagePath + @"/" + prevUrl;
				this.SetViewPage(curUrl);
			}
		}

		/// <summary>
		/// Changes to refund detail page based on results of fee grid selection. 
		/// </summary>
		/// <returns>Result class object representing success/fail status</returns>
		public Result OnFeeRefundGridNext()
		{
			Result result = Result.Success;

			result = GetSelectedFee();
			// NoDataFound means nothing usable was selected and a message is already shown, so the
			// page does not change.
			if (result.Code != Result.NoDataFound.Code)
			{
				IFee fee = (IFee)CompList.GetByID(m_Fee);
				if(NeedsApproval(fee))
				{
					this.SetViewPage(this.PagePath + @"/TradeFeeRefundDetailNext.aspx");
					AddCurrentPage("TradeFeeRefundDetailNext.aspx");
				}
				else
				{
					this.SetViewPage(this.PagePath + @"/TradeFeeRefundDetail.aspx");
					AddCurrentPage("TradeFeeRefundDetail.aspx");
				}
			}
			return result;
		}

		private bool NeedsApproval(IFee fee)
		{
			// Refundable fees never need approval. Other fees need it unless the CDR config says
			// their product family does not; with no config, approval is required.
			bool isApprovalNeeded = (!fee.IsRefundable);
			if(isApprovalNeeded)
			{
				CDRConfig cdrCfg = (CDRConfig) ServerApplication.ConfigContext.GetConfig("CDR");
				if (cdrCfg != null)
				{
					if(!cdrCfg.RefundFeeRequiresApproval(fee.Application.CDRProductFamily))
					{
						isApprovalNeeded = false;
					}
				}
			}
			return isApprovalNeeded;	
		}

		/// <summary>
		/// Changes to supervisor approval page based on results of detailNext Input 
		/// validation.  Page advances on success.
		/// </summary>
		/// <returns>Result class object representing success/fail status</returns>
		public Result OnFeeRefundDetailNext()
		{
			Result result = Result.Success;
			//check amount before going to next page
			IFee fee = (IFee) CompList.GetByID(m_Fee);
			bool bValid = true;
			// The refund amount must lie in 0..TotalPaidAtCost when that is nonzero, else in
			// 0..TotalPaidAmount; OnFeeRefund repeats this check.
			if (fee.TotalPaidAtCost != 0.0m)
			{
				if (fee.TotalAmount < 0.0m ||
					fee.TotalAmount > fee.TotalPaidAtCost)
				{
					bValid = false;
					SetValidationMessage("ebRefundAmount", "Invalid Refund Amount");
				}
			}
			else
			{
				if (fee.TotalAmount > fee.TotalPaidAmount ||
					fee.TotalAmount < 0.0m)
				{
					bValid = false;
					SetValidationMessage("ebRefundAmount", "Invalid Refund Amount");
				}
			}
			if (bValid)
			{
				this.SetViewPage(this.PagePath + @"/TradeFeeRefundSupervisor.aspx");
				AddCurrentPage("TradeFeeRefundSupervisor.aspx");
			}
			return result;
		}

		/// <summary>
		/// Validates supervisor and password and the refund amount, then performs the refund.
		/// </summary>
		/// <returns>Result class object representing success/fail status</returns>
		public Result OnFeeRefund()
		{
			Result result = Result.Success;

			bool bValid = true;

			if (ValidatePageControls())
			{
                
				//check supervisor login and pwd
				ITradeLicense trade = (ITradeLicense) CompList.GetByID(m_Trade);
				IFeeTransaction feetrans = (IFeeTransaction) CompList.GetByID(m_FeeTransaction);
				IFee fee = (IFee) CompList.GetByID(m_Fee);
				ISupervisorApproval spr = (ISupervisorApproval) CompList.GetByID(m_SupervisorApproval);
				if (trade != null && feetrans != null && fee != null && spr != null)
				{
					// A blank or single-space user name skips the credential check; that is an
					// error only when the fee needs approval.
					if ((spr.Supervisor.UserName.Length > 0) && (spr.Supervisor.UserName.CompareTo(" ") != 0))
					{
						result = spr.Supervisor.Load();
						if (result.IsSuccess)
						{
							if (!(spr.Supervisor.Employee.IsSupervisor))
							{
								SetValidationMessage("ebUserName", "This user name does not belong to a supervisor");
								bValid = false;
							}
							else
							{
								IAccessUser accessUser = (IAccessUser) ServerApplication.NewComponent("Welririx.Core.AccessControl.AccessUser", null, CurrentUser);
								if (accessUser != null)
								{
									string strPassword = "";
									strPassword = (string) GetControlValue("ebPassword");
									accessUser.UserName = spr.Supervisor.UserName;
									accessUser.Load();
									bool bPassword = false;
									// Added to result so a failed comparison surfaces; the Invalid
									// Password message is set only when the comparison itself ran.
									result += accessUser.ComparePassword(strPassword, ref bPassword); 
									if (result.IsSuccess && !bPassword)
									{
										SetValidationMessage("ebPassword", "Invalid Password");
										bValid = false;
									}
								}
								else
								{
									SetValidationMessage("ebPassword", "Invalid Password");
									bValid = false;
								}
							}
						}
					}
					else if (NeedsApproval(fee))
					{
						SetValidationMessage("ebUserName", "This user name does not belong to a supervisor");
						bValid = false;
					}
					if (result.IsSuccess)
					{
						if (bValid)
						{
							//check amount before calling the refund function
							if (fee.TotalPaidAtCost != 0.0m)
							{
								if (fee.TotalAmount < 0.0m ||
									fee.TotalAmount > fee.TotalPaidAtCost)
								{
									bValid = false;
									SetValidationMessage("ebRefundAmount", "Invalid Refund Amount");
								}
							}
							else
							{
								if (fee.TotalAmount > fee.TotalPaidAmount ||
									fee.TotalAmount < 0.0m)
								{
									bValid = false;
									SetValidationMessage("ebRefundAmount", "Invalid Refund Amount");
								}
							}

							if (bValid)
							{
								// A false here may mean the confirm popup was opened rather than
								// that the amount failed a check.
								bValid = CheckAvailRefundBalance();
							}

						} //else bValid false is already set
					}         
					if (result.IsSuccess)
					{
						if (bValid)
						{
							//set app key from tradelicense app key
							feetrans.Application.ApplicationKey = trade.Application.ApplicationKey;
							spr.TradeLicense = trade;

							result = trade.RefundFee(fee, feetrans, spr);
							if (result.IsSuccess)
							{
								CloseView(true);
							}
						}
					}
				} //if components are loaded successfully
			} //validate controls
			return result;
		}

		//Function	: GetAvailRefundBalance
		//Purpose	: This function calls GetAllBalances on the application.  It returns
		//			  out parm with the Available refund balance = fee total amount plus 
		//			  balance from function
		private Result GetAvailRefundBalance(out decimal dmAvailRefundBal)
		{
			Result result = Result.Success;
			IFee fee = (IFee) CompList.GetByID(m_Fee);

			//initial call to get availbal/total amt field.
			//Available refund balance = fee total amount plus balance from the function below
			dmAvailRefundBal = fee.TotalAmount;
			decimal dmPaidAmt = decimal.Round(0.0m, 2);

			//get balance of AP - Discount fees
			decimal[] dmBalanceAccounts = new decimal[15];
			int[] aiFees = new int[15];

			if (dmBalanceAccounts != null && fee != null && aiFees != null)
			{
				// The fee key goes into slot 1 and its balance is read back from slot 1; every
				// other slot of both arrays stays 0.
				aiFees.SetValue(fee.ApplicationFeeKey, 1); //only add is param w/ something, rest are 0

				result = fee.Application.GetAllBalances(dmBalanceAccounts,
					APFeeBalanceFlags.APFeesOnly | APFeeBalanceFlags.DepositFeesOnly | APFeeBalanceFlags.BalanceFees,
					aiFees, CDRProductFamily.TradeLicense);
				if (result.IsSuccess)
				{
					if (dmBalanceAccounts != null)
					{
						dmPaidAmt = (decimal) dmBalanceAccounts.GetValue(1);
						// Available refund = requested amount plus the returned balance: a
						// TotalAmount of 100 and a balance of -30 give 70. It is stored in state
						// only when the balance call succeeds, for the confirm page and
						// CheckValid.
						dmAvailRefundBal = fee.TotalAmount + dmPaidAmt;
						SaveStateValue("AvailRefundAmt", dmAvailRefundBal);
					}
				}
			}
			return result;
		}

		//Function	: CheckAvailRefundBalance
		//Purpose	: This function calls GetAvailRefundBalance.  The returned
		//			  balance is checked against fee total amt.  If less, display message w/ 
		//			  two buttons for user to confirm, continue or Cancel.
            
		private bool CheckAvailRefundBalance()
		{
			bool bValid = true;
			decimal dmAvailRefundBal = decimal.Round(0.0m, 2);
			IFee fee = (IFee) CompList.GetByID(m_Fee);
			if (fee != null)
			{
				if (!GetAvailRefundBalance(out dmAvailRefundBal).IsSuccess)
				{
					bValid = false;
				}
				else if (dmAvailRefundBal < fee.TotalAmount)
				{
					AddCurrentPage("TradeFeeRefundConfirmMessage.aspx");
					OpenModalPopupWindow(this.PagePath + "/TradeFeeRefundConfirmMessage.aspx"
						, 600
						, 245
						, "Refund Fee Confirm Message");
					bValid = false;
				}
			} //if fee
			return bValid;
		}

		private Result GetSelectedFee()
		{
			Result result = Result.Success;
			string strControlName = "gFeeRefundGrid";
			if(strControlName != null)
			{
				GridState gridState = GetControlValue(strControlName) as GridState;
				if(gridState != null)
				{
					if (gridState.SelectedRows.Count > 0)
					{
						foreach (GridState.GridRow gridRow in gridState.SelectedRows)
						{
							foreach (GridState.GridCell cell in gridRow.Cells)
							{
								if ((cell.Column.ID != null) && (cell.Column.Bind.CompareTo("Fee.ApplicationFeeKey") == 0))
								{
									int iLicenseFeeKey = int.Parse(cell.Value.ToString());
									// Keys of 1 or less are rejected with NoDataFound. With
									// several rows selected, each is loaded in turn into the same
									// Fee component, so the last one wins.
									if (iLicenseFeeKey > 1)
									{
										IFee feeBase = (IFee) CompList.GetByID(m_Fee);
										if (feeBase != null)
										{
											feeBase.Clear();
											feeBase.ApplicationFeeKey = iLicenseFeeKey;
											result = feeBase.LoadByKey();
										}
									}
									else
									{
										//display msg - fee not found
										OpenMessageBox("Invalid License Fee Key");
										result = Result.NoDataFound;
									}
								}
							}
						}
					}
					else
					{
						//display msg - no fee selected
						OpenMessageBox("There is no fee selected");
						result = Result.NoDataFound;
					}
				}
			}
			return result;
		}

		private Result LoadFeeData(DataSet dsFeeData)
		{
			Result result = Result.Success;
			string strDetailControlName = "gFeeRefundGrid";

			Grid gLicFees = (Grid) FindControl(strDetailControlName);
			// Fills the grid control when present, else its saved GridState; only the first table
			// is used.
			if (gLicFees != null)
			{
				if (dsFeeData.Tables.Count > 0)
				{
					gLicFees.AddData(dsFeeData.Tables[0]);
				}
			}
			else
			{
				GridState gdState = (GridState) GetControlValue(strDetailControlName);
				if (gdState != null)
				{
					if (dsFeeData.Tables.Count > 0)
					{
						gdState.AddData(dsFeeData.Tables[0]);
					}
				}
			}
			return result;
		}	
			
		private Result LoadPaidFees()
		{
			Result result = Result.Success;
			DataSet dsFeeData;

			//load license fees for refunds
			ITradeLicense trade = (ITradeLicense) CompList.GetByID(m_Trade);
			if (trade != null)
			{
				// Application keys of 0 or 1 skip the query and return Success with the grid left
				// empty.
				if (trade.Application.ApplicationKey > 1)
				{
					result = trade.Application.GetPaidFees(out dsFeeData, CDRProductFamily.TradeLicense);
					if (result.IsSuccess)
					{
						result = LoadFeeData(dsFeeData);
					}
				}
			}
			return result;
		}            
            
	}
}
