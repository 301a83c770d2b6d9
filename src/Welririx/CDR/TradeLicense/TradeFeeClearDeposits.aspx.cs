/*
 * Code-behind for the Clear Deposit window that TradeFeeClearDepositsApplet opens. It declares the
 * license fields, the adjustment entry boxes and the gDepositAccts grid whose selected rows the
 * applet reads. It sets the header title to a fixed string rather than a resource.
 */
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using Welririx.Core.Security;
using Welririx.Core.Server;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Welririx.CDR;
using static Welririx.Core.ServerApplication;
using Welririx.CDR.TradeLicense;

namespace Welririx.CDR.TradeLicense
{
	public class TradeFeeClearDeposits : Welririx.UI.Web.Controls.Page
	{
    #region Controls

    protected EditBox ebApNumber;
    protected EditBox ebLicenseType;
    protected EditBox ebApplTypeDesc;
    protected GroupBox GroupBox1;
    protected EditBox ebBudgetNo;
    protected EditBox ebAdjReason;
    protected EditBox ebAuth;
    protected EditBox ebComments;
    protected GroupBox Groupbox2;
    /// <summary>
    /// TradeFeeClearDepositsApplet.GetSelectedFees looks this grid up by the ID gDepositAccts, so
    /// the ID must stay unchanged.
    /// </summary>
    protected Grid gDepositAccts;
    protected NavigationBar NBTradeFeeClearDeposits;
    #endregion

    private void Page_Load(object sender, System.EventArgs e)
    {
      // The title is assigned in InitializeComponent and again here on every load, including
      // postbacks.
      base.HeaderTitle = "Clear Deposit";
    }

    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      base.OnInit(e);
    }

    /// <summary>
    ///		Designer support - do not modify
    ///		the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.HeaderTitle = "Clear Deposit";

      this.Load += new System.EventHandler(this.Page_Load);
    }
    #endregion
	}
}
