using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web;
using Welririx.Core.Logging;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR
{
	public class TradeFeeRefundConfirmMessage : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.TextButton tbFeeRefundConfirm;
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
        
		/// <summary>
		/// Runs on every request, postbacks included, so the title is set again after Init.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			base.HeaderTitle = "Confirm Refund";
		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit, so the header title and the Load handler
		/// are in place before the base page's Init work runs.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			base.HeaderTitle = "Confirm Refund";
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
