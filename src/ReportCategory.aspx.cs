using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Reporting
{
    public partial class ReportCategory : Welririx.UI.Web.Controls.Page
    {
        #region Events

        /// <summary>
        /// Method to Load the Report Page.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Method to Initialize the Ad hoc report control.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // Attaches Page_Load to the Load event before base.OnInit raises Init, so the handler
            // is in place for every request.
            InitializeComponent();
            // Raises the Init event for other handlers; leaving this call out would stop them
            // running.
            base.OnInit(e);
        }

        /// <summary>
        /// Initialize the Page
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        #endregion
    }
}
