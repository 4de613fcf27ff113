namespace Welririx.Core.Reporting
{
    using System;
    using Welririx.UI.Web.Controls;

    /// <summary>
    /// Popup page that lists the filters of an ad hoc report.
    /// </summary> 
    public class AdHocReportFilterPopup : Page
    {
        #region Event Handlers

        /*
        This section is part of the .Net Framework. If any changes need to be made to the InitialiseComponent function then the
        contents must be moved outside this section.

        ------------------- START -------------------
        */
        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Allows you to override the On Init method of the page.
        /// </summary>
        /// <param name="e">Standard event arguments.</param>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            this.InitializeComponent();
            // base.OnInit raises the page's Init event, so removing this call stops any Init
            // handlers from running. InitializeComponent runs first, so Page_Load is already
            // attached to Load when those Init handlers run.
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
        /*
        -------------------- END --------------------
        */
        #endregion
    }
}
