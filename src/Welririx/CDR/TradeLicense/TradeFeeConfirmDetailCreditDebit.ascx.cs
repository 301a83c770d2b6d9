using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.CDR.TradeLicense;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.TradeLicense
{
	/// <summary>
	/// Summary description for TradeFeeConfirmDetailCreditDebit.
	/// </summary>
	public abstract class TradeFeeConfirmDetailCreditDebit : System.Web.UI.UserControl
	{
		#region Declarations...
	
		//UCC Object
		protected Welririx.UI.Web.Controls.EditBox ebPaymentAmt;
		/// <summary>
		/// The same IDs, such as ebAmtConfirmed and ebComments, also appear in the cash and check
		/// controls. Each UserControl is its own naming container, so these IDs do not clash on one
		/// page.
		/// </summary>
		protected Welririx.UI.Web.Controls.EditBox ebCardType;
		protected Welririx.UI.Web.Controls.EditBox ebCardAuth;
		protected Welririx.UI.Web.Controls.EditBox ebCardBank;
		protected Welririx.UI.Web.Controls.EditBox ebCardName;
		protected Welririx.UI.Web.Controls.EditBox ebExpireDate;
		protected Welririx.UI.Web.Controls.EditBox ebAmtConfirmed;
		protected Welririx.UI.Web.Controls.EditBox ebConfirmAmt;
		protected Welririx.UI.Web.Controls.EditBox ebComments;

		#endregion
		//-- Page Events Begins... --//
		#region Page

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// Handlers attached in InitializeComponent are wired before base.OnInit, so they are
			// in place for every later event of this control.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion
		//-- Page Events Ends... --//
	}
}
