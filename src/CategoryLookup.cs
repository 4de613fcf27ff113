/*
 * Code-behind for the CategoryLookup page: declares the form, navigation bar, category group box
 * and category tree control used by its markup, and its Page_Load adds no behaviour.
 */
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.Core.Reporting;
using Welririx.Core.AccessControl;
using Welririx.UI.Web.Controls;
using System;

namespace Welririx.Core.Reporting
{
    /// <summary>
    ///  CategoryLookup.aspx code behind
    /// </summary>
    public class CategoryLookup : Welririx.UI.Web.Controls.Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm RequestTypeSearch;
        protected NavigationBar nbNavigationBar;
        protected GroupBox gbCategory;
        protected global::Welririx.UI.Web.Controls.Tree trCategoryTree;

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
