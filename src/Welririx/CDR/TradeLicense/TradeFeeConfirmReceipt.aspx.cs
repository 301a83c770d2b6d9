using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.CDR.TradeLicense;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.TradeLicense
{
	/// <summary>
	/// Summary description for TradeFeeConfirmReceipt.
	/// </summary>
	public class TradeFeeConfirmReceipt : Welririx.UI.Web.Controls.Page
	{
		#region Declarations...
		/// <summary>
		/// uccFeePaymentSwap and gbPayment share their names with fields on TradeFeeConfirmDetail.
		/// Each page still binds its own instances from its own markup.
		/// </summary>
		protected Welririx.UI.Web.Controls.UserControlContainer uccFeePaymentSwap;
		protected Welririx.UI.Web.Controls.GroupBox gbPayment;
		protected Welririx.UI.Web.Controls.Grid gFeesPaid;
		//UCC Controls
		protected Welririx.UI.Web.Controls.Label lbCustomer;
		/// <summary>
		/// Each Title label pairs with a value label of the same stem, such as lbCustomerTitle and
		/// lbCustomer. Both IDs must exist in the markup for both fields to be set.
		/// </summary>
		protected Welririx.UI.Web.Controls.Label lbCustomerTitle;
		protected Welririx.UI.Web.Controls.Label lbAPTitle;
		protected Welririx.UI.Web.Controls.Label lbAPNo;
		protected Welririx.UI.Web.Controls.Label lbAPTypeTitle;
		protected Welririx.UI.Web.Controls.Label lbAPType;
		protected Welririx.UI.Web.Controls.Label lbAPTypeDesc;
		protected Welririx.UI.Web.Controls.Label lbPaymentNoTitle;
		protected Welririx.UI.Web.Controls.Label lbPaymentNo;
		protected Welririx.UI.Web.Controls.Label lbPaymentDateTitle;
		protected Welririx.UI.Web.Controls.Label lbPaymentDate;
		protected Welririx.UI.Web.Controls.Label lbPaymentMethodTitle;
		protected Welririx.UI.Web.Controls.Label lbPaymentMethod;
		protected Welririx.UI.Web.Controls.Label lbAddrTitle;
		protected Welririx.UI.Web.Controls.Label lbAddr;
		/// <summary>
		/// The navigation bar is bound by its ID like the labels. Its ID differs from the one on
		/// the detail page, so markup copied between the pages needs renaming.
		/// </summary>
		protected Welririx.UI.Web.Controls.NavigationBar nbTradeFeeConfirmReceipt;		
		#endregion

		#region Page

		/// <summary>
		/// This method is called when the page loads.  Typically, page initialization is 
		/// handled in here.
		/// </summary>
		/// <param name="sender">Sending object</param>
		/// <param name="e">Incoming arguments</param>
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// This method is called when the page is loading with its child components.  Components
		/// are not yet to be considered "loaded" at this phase, but you can do pre-load activity
		/// here, if you need to.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// HeaderTitle is assigned inside InitializeComponent, so it is set before base.OnInit
			// and before any Load handling.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor or bad guys will happen!!
		/// </summary>
		private void InitializeComponent()
		{    
			#region Receipt UCC

			HeaderTitle = "Payment Receipt";

			this.Load += new System.EventHandler(this.Page_Load);
			#endregion

		}
		#endregion Page
	}
}
