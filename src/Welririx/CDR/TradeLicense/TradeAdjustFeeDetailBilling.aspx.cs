/*
 * Code-behind for the billing form of the fee adjustment page, with the same controls and setup.
 * The header title comes from the EditFeeTitle resource, and Page_Load, which has an empty body,
 * is attached to Load.
 */
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using Welririx.Core.Security;
using Welririx.Core.Server;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Welririx.CDR;
using Welririx.Core.Server.Exceptions;
using Welririx.Core.Server.Locking;
using Welririx.Core.SearchFramework;
using static Welririx.Core.ServerApplication;
namespace Welririx.CDR.TradeLicense
{
	public class TradeAdjustFeeDetailBilling : Welririx.UI.Web.Controls.Page
	{
		#region Controls

		/// <summary>
		/// Each protected field is bound to the markup control whose ID matches its name, so a
		/// rename has to be made in both places.
		/// </summary>
		protected GroupBox gbFeeRefund;
		protected EditBox ebFeeDescription;
		protected NavigationBar nbAdjustFee;
		protected EditBox ebQtyDecVal;
		protected EditBox ebValueDecVal;
		protected EditBox ebFeeAmount;
		protected EditBox ebDestBudgetNo;
		protected HTMLComments ebComments;
    

		#endregion
    	
		#region Web Form Designer generated code
		/// <summary>
		/// The title and the Load handler are set up before base.OnInit runs.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();	 
			base.OnInit(e);
		}
		
		/// <summary>
		///		Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// Set Title
			string strTitle = "";
			ServerApplication.Strings.LoadStringFromResourceFile(ref strTitle, "EditFeeTitle", "Welririx.CDR", new string[0]);
			base.HeaderTitle = strTitle;

			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion



		#region Event Handlers

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#endregion Event Handlers
	}
}
