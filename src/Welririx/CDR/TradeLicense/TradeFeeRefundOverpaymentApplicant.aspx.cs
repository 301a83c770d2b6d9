using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Welririx.UI.Web.Controls;

namespace Welririx.CDR.TradeLicense {
	/// <summary>
	/// Page for selecting the payee of an overpayment refund.
	/// </summary>
	public class TradeFeeRefundOverpaymentApplicant : Welririx.UI.Web.Controls.Page
	{
		/// <summary>
		/// These controls are bound by ID from the page markup. The applet finds ddbContactType and
		/// uccPayeeSwap by those names.
		/// </summary>
		protected NavigationBar nbTradeRefundOverpayment;
		protected EditBox ebApNumber;
		protected EditBox ebLicenseType;
		protected EditBox ebApplTypeDesc;
		protected DropDownBox ddbContactType;

        protected UserControlContainer uccPayeeSwap;
        protected GroupBox GroupBox1;
	
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			// The Load handler is attached before base.OnInit runs, so it is in place before Load
			// fires.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
