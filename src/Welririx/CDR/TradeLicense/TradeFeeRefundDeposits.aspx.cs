/*
 * Code-behind for the refund-deposit page: it declares the page's controls as protected fields,
 * which ASP.NET binds to markup controls with matching IDs, and sets the header title to "Refund
 * Deposit".
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.CDR;


namespace Welririx.CDR.TradeLicense
{
	public class TradeFeeRefundDeposits : Welririx.UI.Web.Controls.Page
	{
		protected Welririx.UI.Web.Controls.EditBox ebApNumber;
		protected Welririx.UI.Web.Controls.EditBox ebLicenseType;
		protected Welririx.UI.Web.Controls.EditBox ebApplTypeDesc;
		protected Welririx.UI.Web.Controls.DropDownBox ddbContactType;
		protected Welririx.UI.Web.Controls.UserControlContainer uccPayeeSwap;
		protected Welririx.UI.Web.Controls.GroupBox Groupbox2;
		protected Welririx.UI.Web.Controls.EditBox ebAdjReason;
		protected Welririx.UI.Web.Controls.EditBox ebAuth;
		protected Welririx.UI.Web.Controls.EditBox ebComments;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.Grid gDepositAccts;
		protected Welririx.UI.Web.Controls.NavigationBar NBTradeFeeRefundDeposits;

		protected override void OnInit(EventArgs e)
		{
			// InitializeComponent must run before base.OnInit so that Page_Load is subscribed
			// before the Load event is raised.
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			base.HeaderTitle = "Refund Deposit";
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Runs on every request, postbacks included, and writes the same title that
		/// InitializeComponent already set.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			base.HeaderTitle = "Refund Deposit";
		}
	}
}
