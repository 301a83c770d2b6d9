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
	/// Summary description for TradeFeeConfirmDetail.
	/// </summary>
	public class TradeFeeConfirmDetail : Welririx.UI.Web.Controls.Page
	{
		#region Declarations...

		// UCC objects
		protected Welririx.UI.Web.Controls.NavigationBar nbFeePaymentConfirm;
		/// <summary>
		/// ASP.NET fills each protected field from the markup control with the same ID. If a field
		/// is renamed without changing its markup ID, the field stays null.
		/// </summary>
		protected Welririx.UI.Web.Controls.GroupBox gbPayment;
		protected Welririx.UI.Web.Controls.EditBox ebPaymentMethod;
		protected Welririx.UI.Web.Controls.EditBox ebPaymentRecdDate;
		protected Welririx.UI.Web.Controls.UserControlContainer uccFeePaymentSwap; //Swappable User Control Container object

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
			// InitializeComponent runs before base.OnInit, so HeaderTitle is set and Page_Load is
			// attached before the base class raises Init.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor or bad guys will happen!!
		/// </summary>
		private void InitializeComponent()
		{    
			#region UCC

			HeaderTitle = "Payment Confirm";
			this.Load += new System.EventHandler(this.Page_Load);
			#endregion

		}
		#endregion Page
	}
}
