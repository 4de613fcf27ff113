using Welririx.Core.Data;
using Welririx.Core.Serializable;
using Welririx.Search;
using Welririx.UI.Web.Controls;
using Converter = Welririx.Core.Converter;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.AppletSupport;
using static Welririx.Core.ServerApplication;

namespace Welririx.Core.Reporting
{
	/// <summary>
	/// Search popup that lists the filters of one ad hoc report and hands the key of the chosen
	/// filter back to the caller when it closes.
	/// </summary>
	public class AdHocReportFilterPopupApplet : SearchApplet
	{
		#region Constants
		private const string _adhocReportFilter = "AdhocReportFilter";
		#endregion

		#region properties
		/// <summary>
		/// PageUrl - Url to the page that this Applet uses. 
		/// </summary>
		protected override string PageUrl
		{
			get
			{
				return PagePath + "/AdHocReportFilterPopup.aspx";
			}
		}
		#endregion

		#region Local Variables
		private int _adhocReportKey = 1;
		#endregion

		#region Constructors
		public AdHocReportFilterPopupApplet()
		{ }
		#endregion

		#region Overridden Events
		/// <summary>
		/// SaveStateSettings - Save the contents of control to the session. 
		/// </summary>
		protected override void SaveStateSettings(bool final)
		{
			base.SaveStateSettings(final);
			// The "adhocReportKey" state name must stay identical here, in RetrieveStateSettings
			// and in CleanUpStateSettings.
			SaveStateValue("adhocReportKey", _adhocReportKey);
		}

		/// <summary>
		/// RetrieveStateSettings - Reset the form from state settings.
		/// </summary>
		protected override Result RetrieveStateSettings()
		{
			_adhocReportKey = GetStateValue<int>("adhocReportKey");
			return base.RetrieveStateSettings();
		}

		/// <summary>
		/// CleanUpStateSettings - Clean all the state setting for the search form. 
		/// </summary>
		protected override void CleanUpStateSettings()
		{
            base.CleanUpStateSettings();
            ClearStateValue("adhocReportKey");
		}

		/// <summary>
		/// SetDefaultValues - Sets all the default values for a applet.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;

			result += base.SetDefaultValues();
            
            // Registered under "AdhocReportFilter", the same prefix the search and OnSelectFilter
            // use for column names.
            CompList.Add(NewComponent<IAdhocReportFilter>(), _adhocReportFilter);
			return result;
		}
		#endregion

		#region Applet Control Events
		public override Result InitView()
		{
			Result result = Result.Success;
			string windowTitle = Strings.LoadLocalString("AdHocReportPopupFilterTitle", this);//"Adhoc Report Filter";
			// Opens an 800 by 636 modal window whose title comes from the
			// "AdHocReportPopupFilterTitle" local string.
			result += OpenModalWindow(PageUrl, 800, 636, windowTitle);//OpenModalwindow(URL, width, height, Title)
			return result;
		}

        /// <summary>
        /// Open up the Ad hoc report filter window for adding the parameters need to run the report
        /// </summary>
        /// <param name="adhocReportKey"></param>
        /// <returns>Result</returns>
        public Result InitView(int adhocReportKey)
        {
            // Assigned before InitView opens the window, because the popup's InitialLoad searches
            // with this key.
            _adhocReportKey = adhocReportKey;
            return InitView();
        }

        protected override Result InitialLoad()
        {
            Result result = Result.Success;        
            result += PerformSearch();
            return result;
        }

        /// <summary>
        /// Perform a search on the filter table
        /// </summary>
        /// <returns></returns>
        public override Result PerformSearch()
        {
            Result result = Result.Success;
            DBOperativeCollection operativeCollection = new DBOperativeCollection();
            // Only filters of the report in _adhocReportKey are listed. Until InitView(int)
            // assigns a key, that key is 1.
            operativeCollection.Add(new IDOperativeByCommonID("Core.Reporting", "AdhocReportFilter.AdHocReport.ReportKey", ComparisonOperator.EqualTo, _adhocReportKey));
            result = PerformSearch(operativeCollection, false);
            return result;
        }

		public Result OnSelectFilter()
		{
			Result result = Result.Success;
			GridState resultsGrid = (GridState)GetControlValueContaining("sGrid");
			// Only a single selected row closes the popup. With no selection, or with several rows
			// selected, it returns Success and stays open.
			if (resultsGrid != null && resultsGrid.SelectedRows.Count == 1)
			{
				int reportFilterKey = Converter.CastToInt(resultsGrid.SelectedRows[0].Cells["AdhocReportFilter.ReportFilterKey"].Value);
				// Passes true and the selected filter key to the caller's close handler.
				result += CloseModalView(true, reportFilterKey);
			}
            return result;
        }


		#endregion
	}
}
