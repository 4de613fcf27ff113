// Stand-in for the Welririx platform: the applet page (joins a request to its applet, applies posted values and rules, lists the commands). Not the real product.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.UI.Web.Commands;

namespace Welririx.UI.Web.Controls
{
	public class Page : System.Web.UI.Page
	{
		private static readonly string[] Reserved = { "applet", "rule", "source", "arg", "user" };
		private readonly List<Command> _commands = new List<Command>();
		private readonly Stack<List<Command>> _targets = new Stack<List<Command>>();
		private readonly List<Result> _results = new List<Result>();
		private VisualApplet _applet;
		private string _redirect, _notice;
		private AppletState _redirectState;
		private object[] _closedValues;

		public string HeaderTitle { get; set; }

		internal VisualApplet Applet
		{
			get { return _applet; }
		}

		public Result AddCommand(Command command)
		{
			if (command != null)
			{
				command.AppletInstanceId = command.AppletInstanceId ?? (_applet != null ? _applet.InstanceId : null);
				(_targets.Count > 0 ? _targets.Peek() : _commands).Add(command);
			}
			return Result.Success;
		}

		internal void PushCommandTarget(List<Command> target)
		{
			_targets.Push(target);
		}

		internal void PopCommandTarget()
		{
			_targets.Pop();
		}

		internal void Report(Result r)
		{
			Collect(r);
		}

		internal void RedirectTo(string url, AppletState target)
		{
			_redirect = url;
			_redirectState = target;
		}

		internal void Closed(object[] values)
		{
			_closedValues = values ?? new object[0];
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			string id = Request.QueryString["applet"];
			AppletState state = AppletState.Get(id);
			if (string.IsNullOrEmpty(id))
			{
				return;
			}
			if (state == null)
			{
				_notice = "No applet '" + id + "' is open in this session.";
				Response.StatusCode = 404;
				return;
			}
			try
			{
				_applet = AppletRuntime.Open(state, this);
				BuildContainers(this);
				BindControls(this);
				string view = ViewKey(Request.AppRelativeCurrentExecutionFilePath);
				if (state.InitializedViews.Add(view))
				{
					Initialize();
				}
				if (Request.HttpMethod == "POST")
				{
					ProcessPost();
				}
			}
			catch (Exception ex)
			{
				Collect(AppletRuntime.Error(ex));
			}
			if (_applet == null)
			{
				return;
			}
			Collect(Guard(() =>
			{
				_applet.DoSave();
				return Result.Success;
			}));
			if (_redirect != null)
			{
				if (_redirectState != null)
				{
					_redirectState.PendingCommands.AddRange(_commands);
					_redirectState.PendingResults.AddRange(_results);
				}
				Response.Redirect(Absolute(_redirect), false);
				Context.ApplicationInstance.CompleteRequest();
			}
		}

		// First request of a view: InitialLoad(), the first tab's rule of each unfilled tab pane, then InitialLoad(ID) of each pane and container.
		private void Initialize()
		{
			Collect(Guard(() => _applet.InitialLoad()));
			foreach (TabPane pane in Descendants(this).OfType<TabPane>().ToList())
			{
				TabPage first = pane.Tabs.FirstOrDefault();
				if (first != null && !string.IsNullOrEmpty(first.Rule) && !pane.Tabs.Any(t => _applet.State.Containers.ContainsKey(t.ClientID)))
				{
					_applet.VContext.SourceID = pane.ClientID;
					Collect(Guard(() => AppletRuntime.InvokeRule(_applet, first.Rule, new object[] { first.ID }, false)));
				}
			}
			foreach (Control c in Descendants(this).Where(c => c is TabPane || c is UserControlContainer).ToList())
			{
				Collect(Guard(() => _applet.InitialLoad(c.ID)));
			}
		}

		private void ProcessPost()
		{
			NameValueCollection posted = new NameValueCollection(Request.Form);
			foreach (string key in Request.QueryString.AllKeys.Where(k => k != null && !Reserved.Contains(k)))
			{
				posted.Remove(key);
				posted.Add(key, Request.QueryString[key]);
			}
			AppletState state = _applet.State;
			foreach (Control c in Descendants(this).Where(c => c is IValueControl).ToList())
			{
				IValueControl v = (IValueControl)c;
				if (v.ApplyPost(posted))
				{
					if (c is TabPane && ((TabPane)c).SelectedTab != null)
					{
						state.SelectedTabs[c.ClientID] = ((TabPane)c).SelectedTabId;
					}
					if (!string.IsNullOrEmpty(v.Bind) && !v.IsReadOnly)
					{
						WriteBound(c, v);
					}
					state.ControlValues.Set(c.ClientID, v.GetValue());
				}
			}
			foreach (Tree tree in Descendants(this).OfType<Tree>().ToList())
			{
				string action = ValueFormat.Last(posted, tree.ClientID);
				string[] checkedIds = posted.GetValues(tree.ClientID + ".checked");
				tree.Selection.ActionNodeId = action ?? tree.Selection.ActionNodeId;
				if (checkedIds != null)
				{
					tree.Selection.CheckedNodeIds.Clear();
					tree.Selection.CheckedNodeIds.AddRange(checkedIds.SelectMany(v => v.Split(',')).Where(v => v.Length > 0).Distinct());
				}
			}
			bool gridsOk = true;
			foreach (Grid grid in Descendants(this).OfType<Grid>().ToList())
			{
				gridsOk &= ApplyGrid(grid, posted);
			}
			string rule = Request.Form["rule"] ?? Request.QueryString["rule"];
			if (!string.IsNullOrEmpty(rule) && gridsOk)
			{
				string[] args = Request.Form.GetValues("arg") ?? Request.QueryString.GetValues("arg") ?? new string[0];
				_applet.VContext.SourceID = Request.Form["source"] ?? Request.QueryString["source"] ?? "";
				state.MessageBoxCallback = rule == state.MessageBoxCallback ? null : state.MessageBoxCallback;
				Collect(Guard(() => AppletRuntime.InvokeRule(_applet, rule, args.Cast<object>().ToArray(), true)));
			}
		}

		private void WriteBound(Control c, IValueControl v)
		{
			try
			{
				if (ValueFormat.Format(_applet.GetComponentProperty(v.Bind)) != ValueFormat.Format(v.GetValue()))
				{
					_applet.SetComponentProperty(v.Bind, v.GetValue());
				}
			}
			catch (Exception ex)
			{
				Collect(AppletRuntime.Error(c.ID + ": " + (ex.InnerException ?? ex).Message));
			}
		}

		// Selection, then the updated, deleted and added rows through the applet's grid hooks (false when one failed). A cell that
		// is not posted takes the value a rule set for its editor ("grid!column!key"; new row "grid!column"), if any.
		private bool ApplyGrid(Grid grid, NameValueCollection posted)
		{
			string id = grid.ClientID;
			GridState gs = grid.State;
			ControlValueStore values = _applet.State.ControlValues;
			gs.SelectedKeyText = ValueFormat.Last(posted, id + ".selected") ?? gs.SelectedKeyText;
			if (!grid.IsEditable(_applet.CurrentUser))
			{
				return true;
			}
			Func<string, string, string> cell = (name, editor) => ValueFormat.Last(posted, name) ?? (values.Contains(editor) ? ValueFormat.Format(values.Get(editor)) : null);
			List<GridColumn> columns = gs.AllColumns;
			List<GridRow> current = gs.CurrentRows();
			foreach (GridRow row in current)
			{
				string key = ValueFormat.Format(row.Key);
				GridRow updated = new GridRow(row.Key);
				foreach (GridColumn c in columns)
				{
					GridCell now = row.Cells[c.ID];
					string v = c.IsEditable ? cell(id + "." + key + "." + c.ID, id + "!" + c.ID + "!" + key) : null;
					updated.Cells.Add(new GridCell(c.ID, c.Bind, v ?? (now != null ? now.Value : null)) { Posted = v != null && v != ValueFormat.Format(now != null ? now.Value : null) });
				}
				if (updated.Cells.Any(x => x.Posted))
				{
					gs.UpdatedRows.Add(updated);
				}
			}
			foreach (string key in (posted.GetValues(id + ".delete") ?? new string[0]).SelectMany(v => v.Split(',')).Where(v => v.Length > 0).Distinct())
			{
				GridRow row = current.FirstOrDefault(r => ValueFormat.Format(r.Key) == key);
				gs.DeletedKeys.Add(row != null ? row.Key : key);
			}
			Dictionary<string, string> added = columns.ToDictionary(c => c.ID, c => cell(id + ".new." + c.ID, id + "!" + c.ID));
			if (columns.Any(c => c.IsEditable && c.IsTextEditor && !string.IsNullOrEmpty(added[c.ID])))
			{
				GridRow row = new GridRow(null);
				foreach (GridColumn c in columns)
				{
					row.Cells.Add(new GridCell(c.ID, c.Bind, added[c.ID] ?? (c.IsCheckBox ? "N" : "")) { Posted = true });
				}
				gs.AddedRows.Add(row);
			}
			bool ok = true;
			if (gs.UpdatedRows.Count > 0)
			{
				Result r = RunHook(gs, _applet.BindUpdatedGridRows, _applet.UpdateGridRows);
				ok &= r.IsSuccess;
				foreach (string key in r.IsSuccess ? gs.UpdatedRows.Select(u => ValueFormat.Format(u.Key)).ToList() : new List<string>())
				{
					columns.ForEach(c => values.Remove(id + "!" + c.ID + "!" + key));
				}
			}
			if (gs.DeletedKeys.Count > 0)
			{
				gs.EditsAccepted = false;
				Result r = Guard(() => _applet.BindDeletedGridRows(gs));
				Collect(r);
				ok &= r.IsSuccess;
			}
			if (gs.AddedRows.Count > 0)
			{
				Result r = RunHook(gs, _applet.BindAddedGridRows, _applet.AddGridRows);
				ok &= r.IsSuccess;
				foreach (GridColumn c in columns)
				{
					values.Remove(id + "!" + c.ID);
					if (!r.IsSuccess && added[c.ID] != null)
					{
						values.Set(id + "!" + c.ID, added[c.ID]);
					}
				}
			}
			gs.ClearEdits();
			return ok;
		}

		private delegate Result BindHook(GridState gs, out bool bContinue);

		private Result RunHook(GridState gs, BindHook bind, Func<GridState, Result> then)
		{
			bool more = false;
			gs.EditsAccepted = false;
			Result r = Guard(() => bind(gs, out more));
			if (r.IsSuccess && more && !gs.EditsAccepted)
			{
				r += Guard(() => then(gs));
			}
			Collect(r);
			return r;
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (_applet != null && _redirect == null)
			{
				Collect(Guard(Harvest));
				if (Form != null)
				{
					Form.Action = ActionUrl(null, null);
				}
			}
			if ((_applet != null || _notice != null || _results.Count > 0) && _redirect == null)
			{
				((Control)Form ?? this).Controls.Add(new StatusBlock(this));
			}
			if (!string.IsNullOrEmpty(HeaderTitle) && Header != null)
			{
				Title = HeaderTitle;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (_redirect == null)
			{
				base.Render(writer);
			}
		}

		private Result Harvest()
		{
			AppletState state = _applet.State;
			foreach (Control c in Descendants(this).ToList())
			{
				string tabId;
				if (c is TabPane && state.SelectedTabs.TryGetValue(c.ClientID, out tabId))
				{
					((TabPane)c).SelectedTabId = tabId;
				}
				IValueControl v = c as IValueControl;
				if (v != null)
				{
					if (!string.IsNullOrEmpty(v.Bind))
					{
						Show(v);
					}
					if (v.GetValue() != null)
					{
						state.ControlValues.Set(c.ClientID, v.GetValue());
					}
				}
			}
			return Result.Success;
		}

		private void Show(IValueControl v)
		{
			try
			{
				v.SetValue(_applet.GetComponentProperty(v.Bind));
			}
			catch (Exception)
			{
			}
		}

		private void BuildContainers(Control root)
		{
			Dictionary<string, string> containers = _applet.State.Containers;
			for (bool loaded = true; loaded;)
			{
				loaded = false;
				foreach (Control c in Descendants(root).Where(c => (c is TabPage || c is UserControlContainer) && Content(c) == null).ToList())
				{
					string url;
					if (!containers.TryGetValue(c.ClientID, out url) && c.ID != null && containers.TryGetValue(c.ID, out url))
					{
						containers.Remove(c.ID);
						containers[c.ClientID] = url;
					}
					try
					{
						loaded |= url != null && Load(c, url) != null;
					}
					catch (Exception ex)
					{
						containers.Remove(c.ClientID);
						Collect(AppletRuntime.Error(ex));
					}
				}
			}
		}

		internal Result FillContainer(Control container, string url)
		{
			try
			{
				Control old = Content(container);
				if (old != null)
				{
					container.Controls.Remove(old);
				}
				Control uc = Load(container, url);
				_applet.State.Purge(uc.ClientID + "_");
				BuildContainers(uc);
				BindControls(uc);
				return Result.Success;
			}
			catch (Exception ex)
			{
				return AppletRuntime.Error(ex);
			}
		}

		private static Control Content(Control container)
		{
			return container.Controls.Cast<Control>().FirstOrDefault(x => x.ID == container.ID + "_uc");
		}

		private Control Load(Control container, string url)
		{
			Control uc = LoadControl(url.StartsWith("/", StringComparison.Ordinal) ? "~" + url : url);
			uc.ID = container.ID + "_uc";
			container.Controls.Add(uc);
			return uc;
		}

		private void BindControls(Control root)
		{
			AppletState state = _applet.State;
			foreach (Control c in Descendants(root).ToList())
			{
				string id = c.ClientID, tabId;
				Grid grid = c as Grid;
				Tree tree = c as Tree;
				IValueControl v = c as IValueControl;
				if (grid != null)
				{
					GridState gs = state.ControlValues.Get(id) as GridState ?? new GridState();
					state.ControlValues.Set(id, gs);
					gs.ID = id;
					gs.Bind = grid.Bind ?? "";
					gs.Owner = _applet;
					gs.KeyColumn = string.IsNullOrEmpty(grid.KeyColumn) ? gs.KeyColumn : grid.KeyColumn;
					gs.DesignColumns = grid.MarkupColumns.Select(x => x.Copy()).ToList();
					gs.Refresh(true);
					grid.State = gs;
				}
				else if (tree != null)
				{
					tree.Selection = state.ControlValues.Get(id) as TreeSelectionState ?? new TreeSelectionState();
					state.ControlValues.Set(id, tree.Selection);
					TreeNodeWeb rootNode;
					if (state.TreeRoots.TryGetValue(id, out rootNode))
					{
						tree.RootNode = rootNode;
					}
					state.TreeRoots[id] = tree.RootNode;
				}
				else if (c is TabPane && state.SelectedTabs.TryGetValue(id, out tabId))
				{
					((TabPane)c).SelectedTabId = tabId;
				}
				else if (v != null && !string.IsNullOrEmpty(v.Bind))
				{
					Show(v);
				}
				else if (v != null && state.ControlValues.Contains(id))
				{
					v.SetValue(state.ControlValues.Get(id));
				}
			}
		}

		internal static IEnumerable<Control> Descendants(Control root)
		{
			foreach (Control c in root.Controls.Cast<Control>().ToList())
			{
				yield return c;
				foreach (Control d in Descendants(c))
				{
					yield return d;
				}
			}
		}

		internal static Control Find(Control root, string id)
		{
			List<Control> all = Descendants(root).ToList();
			return all.FirstOrDefault(c => c.ID == id) ?? all.FirstOrDefault(c => c.ID != null && c.ClientID == id);
		}

		internal static string ViewKey(string url)
		{
			return (url ?? "").Split('?')[0].TrimStart('~').ToLowerInvariant();
		}

		internal static bool IsShown(Result r)
		{
			return r != null && (r.Severity >= ResultSeverity.Warning || r.Exception != null);
		}

		private static Result Guard(Func<Result> action)
		{
			try
			{
				return action() ?? Result.Success;
			}
			catch (Exception ex)
			{
				return AppletRuntime.Error(ex);
			}
		}

		private void Collect(Result r)
		{
			if (IsShown(r))
			{
				_results.Add(r);
				if (r.Exception != null)
				{
					ServerApplication.LogEntry(r.Source ?? "Welririx.UI.Web", r);
				}
			}
		}

		internal string Absolute(string url)
		{
			if (string.IsNullOrEmpty(url) || !url.StartsWith("/", StringComparison.Ordinal))
			{
				return url;
			}
			int q = url.IndexOf('?');
			return VirtualPathUtility.ToAbsolute("~" + (q >= 0 ? url.Substring(0, q) : url)) + (q >= 0 ? url.Substring(q) : "");
		}

		internal string ActionUrl(string source, IEnumerable<string> args, params KeyValuePair<string, string>[] values)
		{
			List<string> query = new List<string>();
			if (_applet != null)
			{
				query.Add("applet=" + HttpUtility.UrlEncode(_applet.InstanceId));
			}
			if (source != null)
			{
				query.Add("source=" + HttpUtility.UrlEncode(source));
			}
			query.AddRange((args ?? new string[0]).Select(a => "arg=" + HttpUtility.UrlEncode(a ?? "")));
			query.AddRange(values.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value ?? "")));
			return Request.Path + (query.Count > 0 ? "?" + string.Join("&", query) : "");
		}

		private void RenderStatus(HtmlTextWriter w)
		{
			List<Result> results = new List<Result>();
			List<Command> commands = new List<Command>();
			if (_applet != null)
			{
				results.AddRange(_applet.State.PendingResults);
				commands.AddRange(_applet.State.PendingCommands);
				_applet.State.PendingResults.Clear();
				_applet.State.PendingCommands.Clear();
			}
			results.AddRange(_results);
			commands.AddRange(_commands);
			IAccessUser user = _applet != null ? _applet.CurrentUser : null;
			if (_notice != null)
			{
				results.Insert(0, AppletRuntime.Error(_notice));
			}
			if (results.Count > 0)
			{
				w.Write("<div class=\"result\">");
				foreach (Result r in results)
				{
					foreach (string line in (string.IsNullOrEmpty(r.Message) && r.Exception != null ? r.Exception.Message : r.Message ?? "").Split('\n'))
					{
						w.Write("<p class=\"" + r.Severity + "\">" + r.Severity + ": " + Html.Enc(line) + "</p>");
					}
				}
				w.Write("</div>");
			}
			if (_closedValues != null)
			{
				w.Write("<div class=\"closed\">The applet closed." + (_closedValues.Length > 0 ? " Values: <code>" + Html.Enc(string.Join(" ", _closedValues.Select(ValueFormat.Format))) + "</code>" : "") + "</div>");
			}
			foreach (CmdShowMessageBox box in commands.OfType<CmdShowMessageBox>())
			{
				w.Write("<div class=\"messagebox\">" + (box.Title.Length > 0 ? "<p class=\"title\">" + Html.Enc(box.Title) + "</p>" : "") + "<pre class=\"message\">" + Html.Enc(box.Message) + "</pre>");
				foreach (string answer in string.IsNullOrEmpty(box.CallbackRule) || _closedValues != null ? new string[0] : box.Answers)
				{
					Html.RuleButton(w, this, answer, box.CallbackRule, "messagebox", new[] { answer });
				}
				w.Write("</div>");
			}
			if (commands.Count == 0)
			{
				return;
			}
			w.Write("<pre class=\"commands\">" + string.Concat(commands.Select(c => Html.Enc(c.Describe(user)) + "\n")) + "</pre><div class=\"command-actions\">");
			foreach (Command command in commands)
			{
				CmdOpenModalWindow modal = command as CmdOpenModalWindow;
				CmdOpenChildBrowser browser = command as CmdOpenChildBrowser;
				CmdAddTreeNode node = command as CmdAddTreeNode;
				CmdAddTreeContextMenuCommands menu = command as CmdAddTreeContextMenuCommands;
				Tree tree = Descendants(this).OfType<Tree>().FirstOrDefault(t => node != null && t.ClientID == node.TreeClientId || menu != null && t.ClientID == menu.TreeClientId);
				if (modal != null || browser != null)
				{
					string url = modal != null ? modal.Url : browser.Url;
					w.Write("<p><a class=\"" + (modal != null ? "modal" : "browser") + "\" href=\"" + Html.Attr(Absolute(url)) + "\">" + Html.Enc(modal != null && !string.IsNullOrEmpty(modal.Title) ? modal.Title : url) + "</a></p>");
				}
				else if (tree != null && node != null && node.Node != null)
				{
					w.Write("<ul class=\"added-nodes\">");
					tree.RenderNodes(w, new[] { node.Node }, user);
					w.Write("</ul>");
				}
				else if (tree != null && menu != null)
				{
					w.Write("<p class=\"menu\"><code>" + Html.Enc(menu.NodeId) + "</code>: ");
					Tree.RenderMenu(w, tree, tree.ClientID, menu.NodeId, menu.Commands, user);
					w.Write("</p>");
				}
			}
			w.Write("</div>");
		}

		private class StatusBlock : Control
		{
			private readonly Page _owner;

			public StatusBlock(Page owner)
			{
				_owner = owner;
			}

			protected override void Render(HtmlTextWriter writer)
			{
				writer.Write("<div class=\"status\">");
				_owner.RenderStatus(writer);
				writer.Write("</div>");
			}
		}
	}
}
