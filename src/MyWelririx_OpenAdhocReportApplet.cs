/*
 * Edits the preferences of an ad hoc report dashboard item: the report it shows, plus the title
 * and refresh rate from the item's configuration. InitView stores the item configuration and a
 * temporary preference dictionary, then swaps the preference control into UserControlContainer1.
 * InitialLoad fills the controls, preferring temporary values over the user's saved preferences.
 * Selecting a report opens AdHocReportPopupApplet, whose close callback writes the chosen name and
 * key into the edit boxes. StorePreferences copies them into the caller's dictionary, and
 * OnRunAdHocReport launches the chosen report.
 */
using System;
using System.Collections.Generic;
using Welririx.Core.Prefs;
using Welririx.UI.Criteria;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core.AccessControl;
using Welririx.Core;
using Welririx.Core.Reporting;

namespace Welririx.Core.Reporting
{
    /// <summary>
    /// Preferences applet for the ad hoc report dashboard item. The user can select
    /// an ad hoc report, store it with the item's preferences and run it.
    /// </summary>
    public class MyWelririx_OpenAdhocReportApplet : ContainedVisualApplet, IMyWelririxPreferenceApplet
    {
        private const string _curComp = "AdhocReport";
        /// <summary>
        /// OpenAdHocReport and ReportKey hold preference keys, not values; they stay empty until
        /// InitialLoad or RetrieveStateSettings builds them from configName.
        /// </summary>
        public string OpenAdHocReport = "";
        public string configName = "";
        public string ReportKey = "";

        private const string MyAdHocReport = "eb_AdHocReportName";
        private const string AdHocReportKey = "eb_AdHocReportKey";

        /// <summary>
        /// Set by InitView and kept across requests only through the dashboardConfig and temppref
        /// state values.
        /// </summary>
        private MyWelririxItemUserConfig _config;
        private Dictionary<string, object> _tempPreferences;
        
        #region Methods

        protected override string PageUrl
        {
            get { return this.PagePath + "/MyWelririx_MyAdhocReportPrefs.ascx"; }
        }

        protected override Result InitialLoad()
        {
            // prepare to load 'ui'
            (FindControl("eb_DashboardTitle") as TextBox).Text = _config.Title;
            (FindControl("eb_DashboardRefresh") as TextBox).Text = _config.RefreshRate.ToString();

            // build the preference keys for this configuration
            OpenAdHocReport = "AdHocReportName:" + configName;
            // Example: config name Sales gives the keys AdHocReportName:Sales and ReportKey:Sales.
            ReportKey = "ReportKey:" + configName;

            // load 'ui'
            EditBox myAdHocReport = FindControl<EditBox>(MyAdHocReport);
            EditBox adHocReportKey = FindControl<EditBox>(AdHocReportKey);

            if (myAdHocReport != null)
            {
                // A value in the temporary dictionary wins over the saved user preference; with
                // neither, the box keeps its current value.
                if (_tempPreferences.ContainsKey(OpenAdHocReport))
                    myAdHocReport.Value = _tempPreferences[OpenAdHocReport].ToString();
                else if (CurrentUser.Preferences.Get(new string[] { (OpenAdHocReport) }) != null)
                    myAdHocReport.Value = CurrentUser.Preferences.Get(new string[] { (OpenAdHocReport) }).ToString();
            }

            if (adHocReportKey != null)
            {
                // A temporary key is assigned as stored, while a saved preference is converted to
                // int first.
                if (_tempPreferences.ContainsKey(ReportKey))
                    adHocReportKey.Value = _tempPreferences[ReportKey];
                else if (CurrentUser.Preferences.Get(new string[] { (ReportKey) }) != null)
                    adHocReportKey.Value = Converter.CastToInt(CurrentUser.Preferences.Get(new string[] { (ReportKey) }));

            }
            return base.InitialLoad();
        }

        public Result InitView(MyWelririxItemUserConfig config, Dictionary<string, object> tempPreferences)
        {
            _config = config;
            _tempPreferences = tempPreferences;
            configName = config.ConfigName;
            // Loads the preference control into the container; InitialLoad later relies on _config
            // and _tempPreferences set here or restored from state.
            return base.SwapView("UserControlContainer1", this.PagePath + "/MyWelririx_MyAdhocReportPrefs.ascx");
        }

        protected override void SaveStateSettings()
        {
            this.SaveStateValue("dashboardConfig", _config);
            this.SaveStateValue("temppref", _tempPreferences);
            base.SaveStateSettings();
        }

        protected override Result RetrieveStateSettings()
        {
            _config = (MyWelririxItemUserConfig)GetStateValue("dashboardConfig");
            if (_config != null)
            {
                // The keys are rebuilt here because only the config and dictionary are saved, and
                // later requests such as StorePreferences need them.
                configName = _config.ConfigName;
                OpenAdHocReport = "AdHocReportName:" + configName;
                ReportKey = "ReportKey:" + configName;
            }
            _tempPreferences = GetStateValue<Dictionary<string, object>>("temppref");
            return base.RetrieveStateSettings();
        }

        protected override void CleanUpStateSettings()
        {
            this.ClearStateValue("dashboardConfig");
            this.ClearStateValue("temppref");
            base.CleanUpStateSettings();
        }

        #endregion Methods

        #region Button Methods

        public Result StorePreferences(Dictionary<string, object> prefs)
        {
            // Both values are read by control names containing the edit-box names; a null value
            // leaves the matching entry in prefs as it was.
            string tempPrefValue = base.GetControlValContaining<string>(MyAdHocReport);
            string tempRptKey = base.GetControlValContaining<string>(AdHocReportKey);

            if (tempPrefValue != null)
            {
                if (prefs.ContainsKey(OpenAdHocReport))
                    prefs[OpenAdHocReport] = tempPrefValue;
                else
                    prefs.Add(OpenAdHocReport, tempPrefValue);
            }

            // The report key is stored as an int through Converter.CastToInt, while the name is
            // stored as text.
            if (tempRptKey != null)
            {
                if (prefs.ContainsKey(ReportKey))
                    prefs[ReportKey] = Converter.CastToInt(tempRptKey);
                else
                    prefs.Add(ReportKey, Converter.CastToInt(tempRptKey));
            }

            return Result.Success;        
        }

        /// <summary>
        /// Opens the report popup with true as its argument; OnSelectAdHocReportPopupClosed runs
        /// when it closes.
        /// </summary>
        public Result OnSelectAdHocReport()
        {
            Result result = Result.Success;          
            // call applet 
            result += CallChildApplet("Welririx.Core.Reporting.AdHocReportPopupApplet",
                new EventDelegate(OnSelectAdHocReportPopupClosed), new object[] { true });

            return result;
        }

        public Result OnSelectAdHocReportPopupClosed(params object[] parameters)
        {
            Result result = Result.Success;
            // With no parameters nothing changes; otherwise the first parameter is taken as the
            // selected report key.
            if (parameters.Length > 0)
            {
                IAdhocReport rep = base.NewComponent<IAdhocReport>();
                rep.ReportKey = Converter.CastToInt(parameters[0]);
                result += rep.LoadByKey();
                // The edit boxes change only when the report loads and the result is not
                // NoDataFound.
                if (result.IsSuccess && result != Result.NoDataFound)
                {
                    string decoratedOpenAdHocReport = GetDecoratedName(MyAdHocReport);
                    string decoratedRptKey = GetDecoratedName(AdHocReportKey);                    
                    result += base.SetControlValueContaining(decoratedOpenAdHocReport, rep.ReportName);
                    result += base.SetControlValueContaining(decoratedRptKey, rep.ReportKey);
                }
            }

            return result;
        }

        public Result OnRunAdHocReport()
        {
            Result result = Result.Success;
            // Stays 0 when the key control has no value, and the load below then looks for report
            // key 0.
            int rptKey = 0;
            string decoratedRptKey = GetDecoratedName(AdHocReportKey);
            if (this.ControlValues[decoratedRptKey] != null)
            {
                rptKey = Converter.CastToInt(this.ControlValues[decoratedRptKey]);
                            
            }
           
            IAdhocReport rep = base.NewComponent<IAdhocReport>();            
            result = rep.Load<IAdhocReport>(x => x.ReportKey == rptKey); 

            // The reporting applet is launched with the report key and true only after the report
            // has loaded.
            if (result.IsSuccess && result != Result.NoDataFound)
                result += CallChildApplet("Welririx.Core.Reporting.AdhocReportingApplet", null, new object[] { rep.ReportKey, true});

            return result;
        }
        #endregion
    }
}
