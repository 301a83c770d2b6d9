/*
 * Code-behind for the fees step of paying a trade fee. It declares the fee grid and edit boxes,
 * sets the header title and attaches a Load handler whose body is empty, the same pattern as the
 * applicants page.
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


	public class TradeFeePayGrid : Welririx.UI.Web.Controls.Page 
	{
		protected Welririx.UI.Web.Controls.EditBox ebApNumber;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.EditBox ebLicenseType;
		protected Welririx.UI.Web.Controls.Grid gFeePayGrid;
		protected Welririx.UI.Web.Controls.GridColumn gcUnpaidAmt;
		protected Welririx.UI.Web.Controls.EditBox ebApplTypeDesc;
		
		/// <summary>
		/// Left empty, so no loading work happens in this class.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{	
		}

		protected override void OnInit(System.EventArgs e)
		{
			InitializeComponent();			
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			base.HeaderTitle = "Pay Fee - Fees";
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
