// Stand-in for the Welririx platform: the applet launcher (GET /Applet.aspx?name=..&arg=..&user=..) and the sign-in stand-in's choice of user. Not the real product.
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
	public class AppletLauncher : IHttpHandler, IRequiresSessionState
	{
		public bool IsReusable
		{
			get { return true; }
		}

		public void ProcessRequest(HttpContext context)
		{
			HttpRequest request = context.Request;
			string name = request.QueryString["name"] ?? request.Form["name"];
			string userName;
			IAccessUser user = ChooseUser(context, out userName);
			if (user == null)
			{
				Text(context, 403, "Unknown user '" + userName + "'.");
				return;
			}
			Type type = AppletRuntime.FindAppletType(name);
			if (type == null)
			{
				Text(context, 404, "Unknown applet '" + name + "'.");
				return;
			}
			object[] args = (request.QueryString.GetValues("arg") ?? request.Form.GetValues("arg") ?? new string[0]).Cast<object>().ToArray();
			AppletState state = new AppletState(type.FullName, user.UserName);
			Result outcome = AppletRuntime.Launch(state, null, args);
			string view = state.CurrentView;
			if (view != null && outcome.IsSuccess)
			{
				if (Page.IsShown(outcome))
				{
					state.PendingResults.Add(outcome);
				}
				state.Store();
				int q = view.IndexOf('?');
				string path = q >= 0 ? view.Substring(0, q) : view;
				string url = VirtualPathUtility.ToAbsolute("~" + path) + (q >= 0 ? view.Substring(q) : "");
				context.Response.Redirect(VisualApplet.WithApplet(url, state.InstanceId), false);
				context.ApplicationInstance.CompleteRequest();
				return;
			}
			StringBuilder text = new StringBuilder();
			text.Append("Applet ").Append(type.FullName).Append(" instance ").Append(state.InstanceId).Append(" user ").Append(user.UserName).Append('\n');
			text.Append("Result: ").Append(outcome.Severity).Append(' ').Append(outcome.Message).Append('\n');
			if (view == null)
			{
				text.Append("No page was opened.\n");
			}
			foreach (Command command in state.PendingCommands)
			{
				text.Append(command.Describe(user)).Append('\n');
			}
			state.PendingCommands.Clear();
			Text(context, outcome.IsSuccess ? 200 : 500, text.ToString());
		}

		// The sign-in stand-in: the request's user=, else the session's user, else the setting DefaultUser; kept in the session.
		internal static IAccessUser ChooseUser(HttpContext context, out string userName)
		{
			userName = context.Request.QueryString["user"] ?? context.Request.Form["user"];
			if (string.IsNullOrWhiteSpace(userName))
			{
				userName = context.Session[ServerApplication.UserSessionKey] as string;
			}
			if (string.IsNullOrWhiteSpace(userName))
			{
				userName = ConfigurationManager.AppSettings["DefaultUser"];
			}
			IAccessUser user = AccessUser.Load(userName);
			if (user != null)
			{
				context.Session[ServerApplication.UserSessionKey] = user.UserName;
			}
			return user;
		}

		private static void Text(HttpContext context, int status, string text)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/plain";
			context.Response.Write(text);
		}
	}
}
