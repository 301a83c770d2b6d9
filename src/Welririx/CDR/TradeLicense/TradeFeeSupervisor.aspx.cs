using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Welririx.CDR;

namespace Welririx.CDR.TradeLicense
{
	public class TradeFeeSupervisor : Welririx.UI.Web.Controls.Page
	{
		/// <summary>
		/// Fields stay protected so the generated page class can bind them to the markup controls
		/// with the same IDs.
		/// </summary>
		protected Welririx.UI.Web.Controls.NavigationBar nbFeeSupervisor;
		protected Welririx.UI.Web.Controls.EditBox ebUserName;
		protected Welririx.UI.Web.Controls.HTMLComments HTMLSupervisorComments;
		protected Welririx.UI.Web.Controls.GroupBox gbComments;
		protected Welririx.UI.Web.Controls.EditBox ebPassword;
		/// <summary>
		/// This page has the same control names as TradeFeeRefundSupervisor, plus gEscrowAccount.
		/// </summary>
		protected Welririx.UI.Web.Controls.Grid gEscrowAccount;
		protected Welririx.UI.Web.Controls.GroupBox gbFeeSupervisor;

		private void Page_Load(object sender, System.EventArgs e)
		{

		}

		#region Web Form Designer generated code
		
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// HeaderTitle is assigned in InitializeComponent, before this call.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			base.HeaderTitle = "Supervisor Approval";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
