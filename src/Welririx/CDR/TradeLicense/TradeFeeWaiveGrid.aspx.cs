/*
 * Code-behind for the TradeFeeWaiveGrid.aspx page that the applet's InitView opens.
 * nbTradeFeeWaive, ebTotalSelectedFees and gFeeWaiveGrid carry the IDs the applet looks up or
 * writes to, and OnInit attaches an empty Page_Load handler.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.TradeLicense
{
    public class TradeFeeWaiveGrid : Welririx.UI.Web.Controls.Page
    {
        protected Welririx.UI.Web.Controls.NavigationBar nbTradeFeeWaive;
        protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
        protected Welririx.UI.Web.Controls.EditBox ebTotalSelectedFees;
        protected Welririx.UI.Web.Controls.Grid gFeeWaiveGrid;

        private void Page_Load(object sender, EventArgs e)
        {
            
        }
        protected override void OnInit(EventArgs e)
        {
            // The handler is attached before base.OnInit runs, ahead of the page's Load stage.
            InitializeComponent();
            base.OnInit(e);
        }

        #region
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
