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
	/// Summary description for TradeConfirmReceiptCreditDebit.
	/// </summary>
	public abstract class TradeFeeConfirmReceiptCreditDebit : System.Web.UI.UserControl
	{
		#region Declarations...
	
		//UCC Object
		protected Welririx.UI.Web.Controls.Label lbCheckAmtTitle;
		/// <summary>
		/// These protected fields are matched by ID to the controls declared in the control's
		/// markup. Renaming one without renaming the markup ID leaves the field unbound.
		/// </summary>
		protected Welririx.UI.Web.Controls.Label lbCheckAmt;
		protected Welririx.UI.Web.Controls.Label lbAmtConfirmedTitle;
		protected Welririx.UI.Web.Controls.Label lbCardTypeTitle;
		protected Welririx.UI.Web.Controls.Label lbCardType;
		protected Welririx.UI.Web.Controls.Label lbCardAuthTitle;
		protected Welririx.UI.Web.Controls.Label lbCardAuth;
		protected Welririx.UI.Web.Controls.Label lbCardBankTitle;
		protected Welririx.UI.Web.Controls.Label lbCardBank;
		protected Welririx.UI.Web.Controls.Label lbCardNameTitle;
		protected Welririx.UI.Web.Controls.Label lbCardName;
		protected Welririx.UI.Web.Controls.Label lbExpireTitle;
		protected Welririx.UI.Web.Controls.Label lbExpire;
		protected Welririx.UI.Web.Controls.Label lbAmtConfirmed;
		#endregion

		#region Page

		/// <summary>
		/// Left empty on purpose. The labels get their values from outside this class.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit so the Load handler is attached before the
		/// control's lifecycle reaches Load.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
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
	}
}
