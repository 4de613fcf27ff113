using Welririx.Core;
using Welririx.Core.AppletSupport;
using Welririx.UI.Web.Controls;
using Converter = Welririx.Core.Converter;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.Core.Reporting
{
    public partial class AdhocReporting : Welririx.UI.Web.Controls.Page
    {
        #region Event Handlers

        /*
        This section is part of the .Net Framework. If any changes need to be made to the InitialiseComponent function then the
        contents must be moved outside this section.

        ------------------- START -------------------
        */
        protected void Page_Load(object sender, EventArgs e)
        {
            
        }

        public AdhocReporting()
        {
            // The header title is a fixed literal and is not loaded from local strings.
            HeaderTitle = "Ad Hoc Reporting";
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
            InitializeComponent();
            // InitializeComponent runs before base.OnInit so that designer wiring exists before
            // the Init event reaches its handlers.
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
           
        }
        /*
        -------------------- END --------------------
        */
        #endregion
    }
}
