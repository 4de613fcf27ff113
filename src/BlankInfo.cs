/*
 * User control holding only the noInfoGroup group box; its Page_Load does nothing.
 */
using Welririx.UI.Web.Controls;
using System;

namespace Welririx.Core.Reporting
{
	public class BlankInfo : System.Web.UI.UserControl
    {
        protected GroupBox noInfoGroup;
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
