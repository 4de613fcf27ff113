/*
 * Code-behind for a user control with report name, table, category and description boxes, a
 * distinct check box, and filter and output grids; its load handler is empty.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;
using Welririx.Core;


namespace Welririx.Core.Reporting
{
    public partial class ReportCriteria : System.Web.UI.UserControl
    {
        #region Event

        protected void Page_Load(object sender, EventArgs e)
        {

        }

        #endregion
    }
}
