/*
 * Code-behind for the trade fee payment page. The page holds grids for fees, payments and at-cost
 * fees, along with boxes for totals, overpayments, amount owed and balance. Initialisation
 * attaches two handlers: Load, and TextChanged on the selected-fees total. Both handler bodies are
 * empty, so the page adds no behaviour beyond what its controls and base page supply.
 */
namespace Welririx.CDR.TradeLicense
{
	using System;

	using Welririx.Core;
	using Welririx.CDR;
	using Welririx.Utility;
	using Welririx.UI;
	using Welririx.UI.Web;
	using Welririx.UI.Web.Controls;
	using Welririx.UI.Web.View;

	public class TradeFeePayment : Welririx.UI.Web.Controls.Page 
	{
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.EditBox ebTotalSelectedFees;
		protected Welririx.UI.Web.Controls.EditBox ebOverPayments;
		protected Welririx.UI.Web.Controls.EditBox ebAmountOwed;
		protected Welririx.UI.Web.Controls.EditBox ebTotalPayments;
		protected Welririx.UI.Web.Controls.EditBox ebBalance;
		protected Welririx.UI.Web.Controls.Grid gFeePayments;
		protected Welririx.UI.Web.Controls.DropDownBox ddbContactType;
		protected Welririx.UI.Web.Controls.UserControlContainer uccPayeeSwap;
		protected Welririx.UI.Web.Controls.EditBox ebLicenseType;
		protected Welririx.UI.Web.Controls.GroupBox Groupbox2;
		protected Welririx.UI.Web.Controls.Grid gFeePayGrid;
		protected Welririx.UI.Web.Controls.EditBox ebApNumber;
		protected Welririx.UI.Web.Controls.EditBox ebApplTypeDesc;
		protected Welririx.UI.Web.Controls.Grid gAtCostFees;
		protected Welririx.UI.Web.Controls.EditBox ebTotalAtCostSelected;
		protected Welririx.UI.Web.Controls.EditBox ebDepositBalance;
		protected Welririx.UI.Web.Controls.GroupBox Groupbox3;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		
		private void Page_Load(object sender, System.EventArgs e)
		{	
		}

		protected override void OnInit(System.EventArgs e)
		{
			InitializeComponent();			
			base.OnInit(e);
		}
		
		/// <summary>
		/// Unlike the two pages above, no header title is set here. This method only attaches event
		/// handlers, and OnInit calls it before base.OnInit.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ebTotalSelectedFees.TextChanged += new System.EventHandler(this.ebTotalSelectedFees_TextChanged);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#region "Implementation"
		private void ebTotalSelectedFees_TextChanged(object sender, System.EventArgs e)
		{		
		}
		#endregion
	}
}
