using System;
using Welririx.Core.Prefs;
using Welririx.UI.Criteria;
using Welririx.UI.Web.Controls;

namespace Welririx.Core.Reporting
{
    /// <summary>
    /// Preferences UserControl for MyWelririx_OpenAdhocReport
    /// </summary>
    public abstract class MyWelririx_MyAdhocReportPrefs : System.Web.UI.UserControl
    {
        /// <summary>
        /// Field names must match control IDs in the markup for ASP.NET to assign them.
        /// </summary>
        protected EditBox eb_DashboardTitle;
		
		/// <summary>
		///		Control BkColor
		/// </summary>
		protected global::Welririx.UI.Web.Controls.ColorSelector BkColor;
        
		/// <summary>
		///		Control BkColorLabel
		/// </summary>
		protected global::Welririx.UI.Web.Controls.Label BkColorLabel;
               
		/// <summary>
		///		Control eb_DashboardRefresh
		/// </summary>
		protected EditBox eb_DashboardRefresh;
        protected EditBox eb_AdHocReportName, eb_AdHocReportKey;

		/// <summary>
		///		Control lblDetails
		/// </summary>
		protected global::Welririx.UI.Web.Controls.Label lblDetails;

		private void Page_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// InitializeComponent attaches Page_Load before base.OnInit runs.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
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
		
        /// <summary>
        /// Protected constructor on an abstract class: only a derived class, such as the one
        /// generated from the markup, creates instances.
        /// </summary>
        protected MyWelririx_MyAdhocReportPrefs()
		{
		}
    }
}
