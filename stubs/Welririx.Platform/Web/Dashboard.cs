// Stand-in for the Welririx platform's dashboard host ("My Welririx"): pages that show one item of the current user's dashboard
// (the grid of an ad hoc report) and the item's preferences, joined to the module's applets as the real host joins them. Not the real product.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Prefs;
using Welririx.UI.Web.Commands;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
	// GET <page>?item=<config name>[&user=<name>] makes the item's applet and redirects to <page>?item=..&applet=<id>; later
	// requests reopen that applet like any applet page, then run the host's part (a form field "dashboard" names the action).
	public abstract class DashboardPage : Welririx.UI.Web.Controls.Page
	{
		private const string ItemKey = "Welririx.Dashboard.Item";
		private bool _launched;

		protected abstract string AppletClass { get; }

		protected abstract object[] InitViewArgs(IAccessUser user, string item);

		protected abstract Result Act(VisualApplet applet, IAccessUser user, string item);

		protected string Action
		{
			get { return Request.Form["dashboard"]; }
		}

		protected static string Pref(IAccessUser user, string name, string item)
		{
			object v = user.Preferences.Get(name + ":" + item);
			return v == null ? null : v.ToString();
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			try
			{
				if (Applet == null && string.IsNullOrEmpty(Request.QueryString["applet"]))
				{
					Report(Launch());
				}
				else if (Applet != null && !Applet.IsClosed)
				{
					Report(Act(Applet, Applet.CurrentUser, Applet.GetStateValue(ItemKey) as string ?? ""));
					Applet.DoSave();
				}
			}
			catch (Exception ex)
			{
				Report(AppletRuntime.Error(ex));
			}
		}

		private Result Launch()
		{
			string item = Request.QueryString["item"], userName;
			IAccessUser user = AppletLauncher.ChooseUser(Context, out userName);
			if (user == null || string.IsNullOrWhiteSpace(item))
			{
				return AppletRuntime.Error(user == null ? "Unknown user '" + userName + "'." : "No dashboard item given (?item=<config name>).");
			}
			AppletState state = new AppletState(AppletClass, user.UserName);
			VisualApplet applet = AppletRuntime.Instantiate(state, null);
			applet.Start();
			Result outcome = AppletRuntime.CallInitView(applet, InitViewArgs(user, item));
			if (outcome.HasFailed)
			{
				return outcome;
			}
			if (IsShown(outcome))
			{
				state.PendingResults.Add(outcome);
			}
			state.Values[ItemKey] = item;
			state.MainView = Request.AppRelativeCurrentExecutionFilePath.TrimStart('~') + "?item=" + HttpUtility.UrlEncode(item);
			applet.DoSave();
			_launched = true;
			Response.Redirect(Absolute(VisualApplet.WithApplet(state.MainView, state.InstanceId)), false);
			Context.ApplicationInstance.CompleteRequest();
			return Result.Success;
		}

		protected void Show(Action<HtmlTextWriter> render, bool first)
		{
			Control parent = (Control)Form ?? this;
			parent.Controls.AddAt(first ? 0 : parent.Controls.Count, new Block(render));
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (!_launched)
			{
				base.Render(writer);
			}
		}

		private sealed class Block : Control
		{
			private readonly Action<HtmlTextWriter> _render;

			public Block(Action<HtmlTextWriter> render)
			{
				_render = render;
			}

			protected override void Render(HtmlTextWriter writer)
			{
				_render(writer);
			}
		}
	}

	// MyWelririx.aspx: the item's grid (grid "gdToDoList"); the first view calls InitializeToDoListGrid, dashboard=refresh UpdateToDoListGrid.
	public class MyWelririxPage : DashboardPage
	{
		private const string ShownKey = "Welririx.Dashboard.Shown";

		protected override string AppletClass
		{
			get { return "Welririx.Core.Reporting.AdhocReportingApplet"; }
		}

		protected override object[] InitViewArgs(IAccessUser user, string item)
		{
			return new object[] { true };
		}

		protected override Result Act(VisualApplet applet, IAccessUser user, string item)
		{
			Grid grid = (Grid)Find(this, "gdToDoList");
			StringDictionary parameters = new StringDictionary { { "ConfigName", item } };
			Result outcome = Result.Success;
			if (applet.GetStateValue(ShownKey) == null)
			{
				applet.SaveStateValue(ShownKey, true);
				outcome += AppletRuntime.InvokeRule(applet, "InitializeToDoListGrid", new object[] { grid, user, item, parameters }, false);
			}
			else if (Action == "refresh")
			{
				outcome += AppletRuntime.InvokeRule(applet, "UpdateToDoListGrid", new object[] { grid.ClientID, grid.State, user, parameters }, false);
			}
			MenuCommandCollection commands = new MenuCommandCollection();
			outcome += AppletRuntime.InvokeRule(applet, "PopulateToDoListActionCommands", new object[] { commands }, false);
			string title = Pref(user, "Title", item);
			Show(w =>
			{
				w.Write("<h2 class=\"item\">" + Html.Enc(string.IsNullOrEmpty(title) ? "Ad Hoc Report" : title) + " <small>(" + Html.Enc(item) + ", " + Html.Enc(user.UserName) + ")</small></h2><div class=\"item-commands\">");
				foreach (MenuCommand c in commands)
				{
					if (c.IsVisibleTo(user))
					{
						Html.RuleButton(w, this, c.Text, c.RuleName, grid.ClientID, null);
					}
				}
				w.Write("</div>");
			}, true);
			return outcome;
		}
	}

	// MyWelririxPrefs.aspx: the item's preferences in "UserControlContainer1"; dashboard=ok stores them into the user's preferences.
	public class MyWelririxPrefsPage : DashboardPage
	{
		protected override string AppletClass
		{
			get { return "Welririx.Core.Reporting.MyWelririx_OpenAdhocReportApplet"; }
		}

		protected override object[] InitViewArgs(IAccessUser user, string item)
		{
			int rate;
			int.TryParse(Pref(user, "RefreshRate", item), out rate);
			string title = Pref(user, "Title", item);
			MyWelririxItemUserConfig config = new MyWelririxItemUserConfig(item, string.IsNullOrEmpty(title) ? "Ad Hoc Report" : title, rate);
			return new object[] { config, new Dictionary<string, object>() };
		}

		protected override Result Act(VisualApplet applet, IAccessUser user, string item)
		{
			if (Action != "ok")
			{
				return Result.Success;
			}
			Dictionary<string, object> prefs = new Dictionary<string, object>();
			Result outcome = AppletRuntime.InvokeRule(applet, "StorePreferences", new object[] { prefs }, false);
			if (outcome.HasFailed)
			{
				return outcome;
			}
			int rate;
			string title = applet.GetControlValContaining<string>("eb_DashboardTitle");
			if (title != null)
			{
				prefs["Title:" + item] = title;
			}
			if (int.TryParse(applet.GetControlValContaining<string>("eb_DashboardRefresh"), out rate))
			{
				prefs["RefreshRate:" + item] = rate;
			}
			foreach (KeyValuePair<string, object> p in prefs)
			{
				user.Preferences.Set(p.Key, p.Value);
			}
			Show(w =>
			{
				w.Write("<div class=\"saved\"><p>Saved preferences of " + Html.Enc(user.UserName) + ":</p><ul>");
				foreach (KeyValuePair<string, object> p in prefs)
				{
					w.Write("<li><code>" + Html.Enc(p.Key) + "</code> = <code>" + Html.Enc(ValueFormat.Format(p.Value)) + "</code></li>");
				}
				w.Write("</ul><p><a href=\"" + Html.Attr(Absolute(applet.PagePath + "/MyWelririx.aspx?item=" + HttpUtility.UrlEncode(item))) + "\">Show the item</a></p></div>");
			}, false);
			return outcome;
		}
	}
}
