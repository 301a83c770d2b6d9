/*
 * Code-behind for the fee creation page. It declares the group boxes, edit boxes, check boxes,
 * comments box and navigation bar that the page markup binds by field name. During initialization
 * it sets the header title and attaches an empty load handler, then lets the base page run its own
 * initialization.
 */
using System;

using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;

using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;
using CheckBox = Welririx.UI.Web.Controls.CheckBox;

using Welririx.Core;
using Welririx.Core.Data;

using Welririx.CDR;
using Welririx.CDR.TradeLicense;

namespace Welririx.CDR.TradeLicense
{
    public class TradeFeeCreate : Welririx.UI.Web.Controls.Page
    {
        #region Web Form Controls
        protected GroupBox Groupbox3;
        protected GroupBox Groupbox2;
        protected EditBox ebFeeDescription;
        protected EditBox ebFeeGroup;
        protected EditBox ebQtyDecVal;
        protected CheckBox cbLien;
        protected EditBox ebValueDecVal;
        protected CheckBox cbWaived;
        protected EditBox ebFeeAmount;
        protected HTMLComments hcComments;
        protected NavigationBar NavigationBar1;
        #endregion

        #region Page Events
        private void Page_Load(object sender, EventArgs e)
        {
        }

        override protected void OnInit(EventArgs e)
        {
            // InitializeComponent runs before base.OnInit, so the title is set and the Load
            // handler attached before the base initialization and before Load is raised.
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            HeaderTitle = "TradeLicense License Fee";
            this.Load += new EventHandler(this.Page_Load);
        }
        #endregion
    }
}
