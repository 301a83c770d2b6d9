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
	/// Summary description for TradeFeeConfirmGrid.
	/// </summary>
	public class TradeFeeConfirmGrid : Welririx.UI.Web.Controls.Page
	{
		/// <summary>
		/// NavigationBar1 and GroupBox1 are bound by these exact IDs. Their names must match the
		/// page markup, or ASP.NET leaves the fields null.
		/// </summary>
		protected Welririx.UI.Web.Controls.NavigationBar NavigationBar1;
		protected Welririx.UI.Web.Controls.EditBox ebApNumber;
		protected Welririx.UI.Web.Controls.EditBox ebLicenseType;
		protected Welririx.UI.Web.Controls.EditBox ebApplTypeDesc;
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.Grid gFeeConfirmGrid;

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
			// Anything attached inside InitializeComponent is wired before base.OnInit raises
			// Init. This includes Page_Load and any handler for gFeeConfirmGrid.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor or bad guys will happen!!
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion Page
	}
}
