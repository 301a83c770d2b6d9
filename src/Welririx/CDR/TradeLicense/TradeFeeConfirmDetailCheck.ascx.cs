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
	/// Summary description for TradeFeeConfirmDetailCheck.
	/// </summary>
	public abstract class TradeFeeConfirmDetailCheck : System.Web.UI.UserControl
	{
		#region Declarations...
		
		/// <summary>
		/// Labels and edit boxes share the stems Bank, ID, Name and Number. The lb and eb prefixes
		/// are what keep each markup ID unique within this control.
		/// </summary>
		protected Welririx.UI.Web.Controls.Label lbCheckBankTitle;
		protected Welririx.UI.Web.Controls.Label lbCheckBank;
		protected Welririx.UI.Web.Controls.Label lbCheckIDTitle;
		protected Welririx.UI.Web.Controls.Label lbCheckID;
		protected Welririx.UI.Web.Controls.Label lbCheckNameTitle;
		protected Welririx.UI.Web.Controls.Label lbCheckName;
		protected Welririx.UI.Web.Controls.Label lbCheckNumberTitle;
		protected Welririx.UI.Web.Controls.Label lbCheckNumber;
		protected Welririx.UI.Web.Controls.Label lbCheckAmtTitle;
		protected Welririx.UI.Web.Controls.Label lbCheckAmt;
		protected Welririx.UI.Web.Controls.Label lbAmtConfirmedTitle;
		protected Welririx.UI.Web.Controls.EditBox ebCheckBank;
		protected Welririx.UI.Web.Controls.EditBox ebCheckID;
		protected Welririx.UI.Web.Controls.EditBox ebCheckName;
		protected Welririx.UI.Web.Controls.EditBox ebCheckNumber;
		protected Welririx.UI.Web.Controls.EditBox ebComments;
		protected Welririx.UI.Web.Controls.EditBox ebPaymentAmt;
		protected Welririx.UI.Web.Controls.EditBox ebAmtConfirmed;
		protected Welririx.UI.Web.Controls.EditBox ebConfirmAmt;
		/// <summary>
		/// lbAmtConfirmed and ebAmtConfirmed are distinct controls, and each is bound from its own
		/// markup ID. Renaming either one means changing the markup as well.
		/// </summary>
		protected Welririx.UI.Web.Controls.Label lbAmtConfirmed;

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
			// InitializeComponent must stay ahead of base.OnInit so the Load handler is in place
			// before Init completes.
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
