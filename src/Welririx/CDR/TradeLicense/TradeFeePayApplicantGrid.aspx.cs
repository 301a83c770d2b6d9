/*
 * Code-behind for the applicants step of paying a trade fee. It declares the page's controls, sets
 * the header title during initialisation and wires a Load handler whose body is empty, so this
 * class runs no per-request logic of its own.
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

	public class TradeFeePayApplicantGrid : Welririx.UI.Web.Controls.Page 
	{
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.EditBox ebApNumber;
		protected Welririx.UI.Web.Controls.EditBox ebLicenseType;
		protected Welririx.UI.Web.Controls.EditBox ebApplTypeDesc;
		protected Welririx.UI.Web.Controls.GridColumn gcTradeApplicantKey;
		protected Welririx.UI.Web.Controls.DropDownBox ddbContactType;
		protected Welririx.UI.Web.Controls.UserControlContainer uccPayeeSwap;
		protected Welririx.UI.Web.Controls.DropDownItem ddiLicensee;
		protected Welririx.UI.Web.Controls.DropDownItem ddiAdditionalContacts;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
				
		private void Page_Load(object sender, System.EventArgs e)
		{	
		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit, so the header title and the Load handler
		/// are in place before the base page's initialisation proceeds.
		/// </summary>
		protected override void OnInit(System.EventArgs e)
		{
			InitializeComponent();			
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			base.HeaderTitle = "Pay Fee - Applicants";
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
