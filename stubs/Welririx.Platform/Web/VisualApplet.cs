// Stand-in for the Welririx platform: the applet bases (server-side controllers bound to pages), their state, views and child applets. Not the real product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.UI.Web.Commands;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Events
{
	public delegate Result EventDelegate(params object[] args);
}

namespace Welririx.UI.Web
{
	public class VContext
	{
		internal VContext(string instanceId, string className)
		{
			InstanceId = instanceId;
			Moniker = new Moniker(className);
			SourceID = "";
		}

		public string SourceID { get; set; }

		public string InstanceId { get; private set; }

		public Moniker Moniker { get; private set; }
	}

	public abstract class VisualApplet
	{
		private AppletState _state;
		private Controls.Page _page;
		private VContext _context;
		private IAccessUser _user;

		#region platform side

		internal AppletState State
		{
			get { return _state; }
		}

		internal bool IsClosed { get; private set; }

		internal string InstanceId
		{
			get { return _state.InstanceId; }
		}

		internal void Attach(AppletState state, Controls.Page page)
		{
			_state = state;
			_page = page;
			_context = new VContext(state.InstanceId, state.ClassName);
			if (state.CompList == null)
			{
				state.CompList = new ComponentList(CurrentUser);
			}
			foreach (GridState gs in state.ControlValues.Values.OfType<GridState>())
			{
				gs.Owner = this;
			}
		}

		internal bool HasLivePage
		{
			get { return _page != null && _page.Applet == this; }
		}

		internal void DoSave()
		{
			if (!IsClosed)
			{
				SaveStateSettings(false);
				_state.Store();
			}
		}

		internal virtual void Start()
		{
		}

		internal void Queue(Command command)
		{
			command.AppletInstanceId = command.AppletInstanceId ?? InstanceId;
			if (_page != null)
			{
				_page.AddCommand(command);
			}
			else
			{
				_state.PendingCommands.Add(command);
			}
		}

		internal static string WithApplet(string url, string instanceId)
		{
			return url + (url.IndexOf('?') >= 0 ? "&" : "?") + "applet=" + instanceId;
		}

		#endregion

		#region overridables

		protected abstract string PageUrl { get; }

		public virtual Result InitView()
		{
			return Result.Success;
		}

		protected internal virtual Result InitialLoad()
		{
			return Result.Success;
		}

		protected internal virtual Result InitialLoad(string id)
		{
			return Result.Success;
		}

		protected internal virtual void SaveStateSettings(bool final)
		{
		}

		protected internal virtual Result RetrieveStateSettings()
		{
			return Result.Success;
		}

		protected internal virtual void CleanUpStateSettings()
		{
		}

		public virtual Result GridRearrangeClosed(params object[] args)
		{
			return Result.Success;
		}

		protected internal virtual Result BindAddedGridRows(GridState gs, out bool bContinue)
		{
			bContinue = false;
			return BindRows(gs, true, false);
		}

		protected internal virtual Result AddGridRows(GridState gs)
		{
			return BindRows(gs, true, true);
		}

		protected internal virtual Result BindUpdatedGridRows(GridState gs, out bool bContinue)
		{
			bContinue = false;
			return BindRows(gs, false, false);
		}

		protected internal virtual Result UpdateGridRows(GridState gs)
		{
			return BindRows(gs, false, true);
		}

		protected internal virtual Result BindDeletedGridRows(GridState gs)
		{
			return RemoveRows(gs, false);
		}

		protected internal virtual Result DeleteGridRows(GridState gs)
		{
			return RemoveRows(gs, true);
		}

		#endregion

		#region state and components

		public string PagePath
		{
			get
			{
				string path = ConfigurationManager.AppSettings["PagePath"];
				return string.IsNullOrEmpty(path) ? "/Reporting" : path.TrimEnd('/');
			}
		}

		public void SaveStateValue(string key, object value)
		{
			_state.Values[key] = value;
		}

		public object GetStateValue(string key)
		{
			object v;
			return key != null && _state.Values.TryGetValue(key, out v) ? v : null;
		}

		public T GetStateValue<T>(string key)
		{
			return AppletRuntime.As<T>(GetStateValue(key));
		}

		public void ClearStateValue(string key)
		{
			if (key != null)
			{
				_state.Values.Remove(key);
			}
		}

		public ComponentList CompList
		{
			get { return _state.CompList; }
		}

		public IAccessUser CurrentUser
		{
			get
			{
				if (_user == null)
				{
					_user = AccessUser.Load(_state.UserName) ?? ServerApplication.CurrentUser;
				}
				return _user;
			}
		}

		public T NewComponent<T>()
		{
			return ComponentFactory.Create<T>(CurrentUser);
		}

		public object NewComponent(string className)
		{
			return ServerApplication.NewComponent(className, CurrentUser);
		}

		public object GetComponentProperty(string bind)
		{
			if (string.IsNullOrEmpty(bind))
			{
				return null;
			}
			int dot = bind.IndexOf('.');
			IComponent comp = CompList[dot < 0 ? bind : bind.Substring(0, dot)];
			if (comp == null || dot < 0)
			{
				return comp;
			}
			return comp.GetProperty(bind.Substring(dot + 1));
		}

		internal void SetComponentProperty(string bind, object value)
		{
			int dot = bind == null ? -1 : bind.IndexOf('.');
			IComponent comp = dot < 0 ? null : CompList[bind.Substring(0, dot)];
			if (comp != null)
			{
				comp.SetProperty(bind.Substring(dot + 1), value);
			}
		}

		public string MakeIDString(string prefix)
		{
			return prefix + "_" + InstanceId;
		}

		public string LoadLocalString(string key)
		{
			return ServerApplication.Strings.LoadLocalString(key, this);
		}

		#endregion

		#region page, context and controls

		public Controls.Page Page
		{
			get { return _page; }
		}

		public VContext VContext
		{
			get { return _context; }
		}

		public ControlValueAccessor ControlValues
		{
			get { return new ControlValueAccessor(this); }
		}

		public Control FindControl(string id)
		{
			if (!HasLivePage || string.IsNullOrEmpty(id))
			{
				return null;
			}
			return Controls.Page.Find(_page, id);
		}

		public T FindControl<T>(string id) where T : class
		{
			return FindControl(id) as T;
		}

		public string GetDecoratedName(string id)
		{
			Control c = FindControl(id);
			if (c != null)
			{
				return c.ClientID;
			}
			return _state.ControlValues.FindById(id) ?? id;
		}

		internal string ResolveKey(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}
			if (_state.ControlValues.Contains(id))
			{
				return id;
			}
			Control c = FindControl(id);
			if (c != null)
			{
				return c.ClientID;
			}
			return _state.ControlValues.FindById(id);
		}

		public object GetControlValue(string id)
		{
			return _state.ControlValues.Get(ResolveKey(id));
		}

		public object GetControlValueContaining(string idPart)
		{
			return _state.ControlValues.Get(_state.ControlValues.FindContaining(idPart));
		}

		public object GetControlValContaining(string idPart)
		{
			return GetControlValueContaining(idPart);
		}

		public T GetControlValContaining<T>(string idPart)
		{
			return AppletRuntime.As<T>(GetControlValueContaining(idPart));
		}

		public T GetControlValueContaining<T>(string idPart)
		{
			return GetControlValContaining<T>(idPart);
		}

		public Result SetControlValue(string id, object value)
		{
			if (string.IsNullOrEmpty(id))
			{
				return AppletRuntime.Error("No control id given.");
			}
			Control c = FindControl(id);
			string key = c != null ? c.ClientID : (ResolveKey(id) ?? id);
			_state.ControlValues.Set(key, value);
			IValueControl vc = c as IValueControl;
			if (vc != null)
			{
				vc.SetValue(value);
			}
			return Result.Success;
		}

		public Result SetControlValueContaining(string idPart, object value)
		{
			string key = _state.ControlValues.FindContaining(idPart) ?? idPart;
			return SetControlValue(key, value);
		}

		public bool ValidatePageControls()
		{
			return !HasLivePage || !Controls.Page.Descendants(_page).OfType<EditBox>().Any(eb => eb.Required && eb.Visible && string.IsNullOrWhiteSpace(eb.Text));
		}

		#endregion

		#region windows and views

		public Result SetViewPage(string url)
		{
			_state.MainView = url;
			_state.InitializedViews.Remove(Controls.Page.ViewKey(url));
			return Result.Success;
		}

		public Result OpenModalWindow(string url, int width, int height, string title)
		{
			_state.ModalViews.Remove(url);
			_state.ModalViews.Add(url);
			_state.InitializedViews.Remove(Controls.Page.ViewKey(url));
			Queue(new CmdOpenModalWindow(WithApplet(url, InstanceId), _context.Moniker.MonikerName, InstanceId, width, height, title));
			return Result.Success;
		}

		public Result FillTab(string tabPaneId, string tabId, string url)
		{
			Control pane = FindControl(tabPaneId);
			TabPage tab = pane == null ? null : Controls.Page.Descendants(pane).OfType<TabPage>().FirstOrDefault(t => t.ID == tabId || t.ClientID == tabId);
			string paneKey = pane != null ? pane.ClientID : tabPaneId;
			string tabKey = tab != null ? tab.ClientID : tabId;
			if (string.IsNullOrEmpty(paneKey) || string.IsNullOrEmpty(tabKey))
			{
				return AppletRuntime.Error("FillTab: no tab pane or tab page given.");
			}
			string filled;
			bool same = tab != null && _context.SourceID == paneKey && _state.Containers.TryGetValue(tabKey, out filled) && filled == url;
			_state.Containers[tabKey] = url;
			_state.SelectedTabs[paneKey] = tab != null ? tab.ID : tabId;
			_state.ControlValues.Set(paneKey, tab != null ? tab.Text : tabId);
			// a tab shown again by its own tab keeps its content (and what its containers hold); a rule's fill starts anew
			return same ? Result.Success : Fill(tab, url);
		}

		public Result SwapView(string containerId, string url)
		{
			if (string.IsNullOrEmpty(containerId))
			{
				return AppletRuntime.Error("SwapView: no container given.");
			}
			Control container = FindControl(containerId);
			string key = container != null ? container.ClientID : containerId;
			_state.Containers[key] = url;
			return Fill(container, url);
		}

		private Result Fill(Control container, string url)
		{
			if (container == null)
			{
				return Result.Success;
			}
			Result loaded = _page.FillContainer(container, url);
			return loaded.HasFailed ? loaded : InitialLoad(container.ID);
		}

		public Result CloseModalView(bool ok, params object[] values)
		{
			values = values ?? new object[0];
			string callback = _state.ParentCallback;
			if (!ok || string.IsNullOrEmpty(callback))
			{
				return CloseToParent(null, ok ? values : new object[0]);
			}
			return CloseToParent(parent => AppletRuntime.InvokeRule(parent, callback, values, false), values);
		}

		public Result CloseModalView(string parentRule, params object[] values)
		{
			if (_state.ModalViews.Count > 0)
			{
				_state.ModalViews.RemoveAt(_state.ModalViews.Count - 1);
			}
			Result outcome = AppletRuntime.InvokeRule(this, parentRule, values ?? new object[0], false);
			string view = _state.CurrentView;
			if (_page != null && view != null)
			{
				_page.RedirectTo(WithApplet(view, InstanceId), _state);
			}
			return outcome;
		}

		internal Result CloseToParent(Func<VisualApplet, Result> onParent, object[] values)
		{
			Result outcome = Result.Success;
			AppletState parentState = AppletState.Get(_state.ParentId);
			if (parentState != null && onParent != null)
			{
				outcome += RunOnParent(parentState, onParent);
			}
			CleanUpStateSettings();
			_state.ModalViews.Clear();
			_state.Remove();
			IsClosed = true;
			if (_page != null)
			{
				if (parentState != null && parentState.CurrentView != null)
				{
					_page.RedirectTo(WithApplet(parentState.CurrentView, parentState.InstanceId), parentState);
				}
				else
				{
					_page.Closed(values);
				}
			}
			return outcome;
		}

		private Result RunOnParent(AppletState parentState, Func<VisualApplet, Result> onParent)
		{
			Result outcome;
			VisualApplet parent;
			try
			{
				parent = AppletRuntime.Open(parentState, _page);
			}
			catch (Exception ex)
			{
				return AppletRuntime.Error(ex);
			}
			parent.VContext.SourceID = _state.ParentSourceId ?? "";
			if (_page != null)
			{
				_page.PushCommandTarget(parentState.PendingCommands);
			}
			try
			{
				outcome = onParent(parent) ?? Result.Success;
			}
			catch (Exception ex)
			{
				outcome = AppletRuntime.Error(ex);
			}
			finally
			{
				if (_page != null)
				{
					_page.PopCommandTarget();
				}
			}
			parent.DoSave();
			if (Controls.Page.IsShown(outcome))
			{
				parentState.PendingResults.Add(outcome);
			}
			return Result.Success;
		}

		public Result CallChildApplet(string appletClass, EventDelegate onClose, params object[] args)
		{
			args = args ?? new object[0];
			Type t = AppletRuntime.FindAppletType(appletClass);
			if (t == null)
			{
				return AppletRuntime.Error("Unknown applet '" + appletClass + "'.");
			}
			AppletState child = new AppletState(t.FullName, _state.UserName);
			child.ParentId = InstanceId;
			child.ParentCallback = onClose != null ? onClose.Method.Name : null;
			child.ParentSourceId = _context.SourceID;
			return AppletRuntime.Launch(child, _page, args);
		}

		public Result SystemPopupSearch(string componentClass, string bind)
		{
			return CallChildApplet(typeof(Welririx.Search.SystemPopupSearchApplet).FullName, null, componentClass, bind);
		}

		#endregion

		#region message boxes

		public Result OpenMessageBox(string message)
		{
			return OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.OK, 0, 0, false, "", "");
		}

		public Result OpenMessageBox(string message, CmdShowMessageBox.MessageBoxType type, EventDelegate onClose, CmdShowMessageBox.MessageBoxButton defaultButton)
		{
			_state.MessageBoxCallback = onClose != null ? onClose.Method.Name : null;
			Queue(new CmdShowMessageBox(message, type, "", _state.MessageBoxCallback, defaultButton));
			return Result.Success;
		}

		public Result OpenMessageBox(string message, CmdShowMessageBox.MessageBoxType type, int width, int height, bool flag, string title, string s)
		{
			Queue(new CmdShowMessageBox(message, type, title, null, CmdShowMessageBox.MessageBoxButton.OK));
			return Result.Success;
		}

		#endregion

		#region grids

		public Result BindGridData(GridState gs, IComponentCollection collection, IEnumerator rows, bool isAdd, ComponentList changedRows, out bool nothingChanged)
		{
			Result outcome = Result.Success;
			nothingChanged = true;
			if (gs == null || collection == null || rows == null)
			{
				return AppletRuntime.Error("BindGridData: no grid, collection or rows.");
			}
			Dictionary<string, int> names = new Dictionary<string, int>(StringComparer.Ordinal);
			while (rows.MoveNext())
			{
				GridRow row = rows.Current as GridRow;
				if (row == null)
				{
					continue;
				}
				IComponent comp = null;
				if (isAdd)
				{
					comp = GridState.NewItemOf(collection, CurrentUser);
					if (comp == null)
					{
						outcome += AppletRuntime.Error("Cannot make a new row for " + collection.GetType().Name + ".");
						break;
					}
				}
				else
				{
					gs.FindSelectedComponent(row.Key, collection, out comp);
					if (comp == null)
					{
						continue;
					}
				}
				foreach (GridCell cell in row.Cells)
				{
					GridColumn column = gs.FindColumn(cell.ColumnId);
					if (!cell.Posted || column == null || string.IsNullOrEmpty(column.Bind) || column.ReadOnly || column.HideAlways)
					{
						continue;
					}
					string text = ValueFormat.Format(cell.Value);
					object current = null;
					try
					{
						current = comp.GetProperty(column.Bind);
					}
					catch (Exception)
					{
					}
					if (isAdd ? text.Length == 0 : text == ValueFormat.Format(current))
					{
						continue;
					}
					if (text.Length == 0 && current != null && current.GetType().IsValueType && !(current is bool))
					{
						continue;
					}
					try
					{
						comp.SetProperty(column.Bind, cell.Value);
					}
					catch (Exception ex)
					{
						Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
						outcome += AppletRuntime.Error((column.DisplayName ?? column.ID) + ": " + inner.Message);
					}
				}
				if (isAdd)
				{
					outcome += GridState.AddItemTo(collection, comp);
				}
				string name = comp.GetType().FullName;
				int count;
				names.TryGetValue(name, out count);
				names[name] = ++count;
				changedRows.Add(count == 1 ? name : name + "#" + count, comp);
				nothingChanged = false;
			}
			return outcome;
		}

		private Result BindRows(GridState gs, bool isAdd, bool save)
		{
			IComponentCollection collection = (GetComponentProperty(gs.Bind) ?? gs.DataSource) as IComponentCollection;
			if (collection == null)
			{
				gs.AcceptEdits();
				return Result.Success;
			}
			bool nothingChanged;
			IEnumerator rows = isAdd ? gs.AddedRows.GetEnumerator() : gs.UpdatedRows.GetEnumerator();
			Result outcome = BindGridData(gs, collection, rows, isAdd, new ComponentList(CurrentUser), out nothingChanged);
			if (outcome.IsSuccess && save && !nothingChanged)
			{
				outcome += collection.Update();
			}
			if (outcome.IsSuccess)
			{
				gs.AcceptEdits();
				gs.Refresh(true);
			}
			return outcome;
		}

		private Result RemoveRows(GridState gs, bool delete)
		{
			Result outcome = Result.Success;
			IComponentCollection collection = (GetComponentProperty(gs.Bind) ?? gs.DataSource) as IComponentCollection;
			if (collection != null)
			{
				foreach (object key in gs.DeletedKeys.ToList())
				{
					IComponent comp;
					gs.FindSelectedComponent(key, collection, out comp);
					if (comp != null)
					{
						if (delete)
						{
							outcome += comp.Delete();
						}
						collection.Remove(comp);
					}
				}
			}
			gs.AcceptEdits();
			gs.Refresh(true);
			return outcome;
		}

		#endregion
	}

	public abstract class ChildVisualApplet : VisualApplet
	{
	}

	public abstract class ContainedVisualApplet : VisualApplet
	{
		protected internal override void SaveStateSettings(bool final)
		{
			SaveStateSettings();
			base.SaveStateSettings(final);
		}

		protected virtual void SaveStateSettings()
		{
		}
	}

	public class ControlValueAccessor
	{
		private readonly VisualApplet _applet;

		internal ControlValueAccessor(VisualApplet applet)
		{
			_applet = applet;
		}

		public object this[string controlId]
		{
			get { return _applet.GetControlValue(controlId); }
			set { _applet.SetControlValue(controlId, value); }
		}
	}
}
