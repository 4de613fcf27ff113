// Stand-in for the Welririx platform: the state of an applet instance, kept in the session between requests. Not the real product.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
	internal class AppletState
	{
		public const string SessionPrefix = "Welririx.Applet.";

		public AppletState(string className, string userName)
		{
			InstanceId = Guid.NewGuid().ToString("N").Substring(0, 12);
			ClassName = className;
			UserName = userName;
		}

		public readonly string InstanceId, ClassName, UserName;
		public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
		public ComponentList CompList;
		public readonly ControlValueStore ControlValues = new ControlValueStore();
		public string MainView;
		public readonly List<string> ModalViews = new List<string>();
		public readonly Dictionary<string, string> Containers = new Dictionary<string, string>();
		public readonly Dictionary<string, string> SelectedTabs = new Dictionary<string, string>();
		public readonly HashSet<string> InitializedViews = new HashSet<string>();
		public readonly List<Command> PendingCommands = new List<Command>();
		public readonly List<Result> PendingResults = new List<Result>();
		public readonly Dictionary<string, TreeNodeWeb> TreeRoots = new Dictionary<string, TreeNodeWeb>();
		public string ParentId, ParentCallback, ParentSourceId;
		public string MessageBoxCallback;

		public string CurrentView
		{
			get { return ModalViews.Count > 0 ? ModalViews[ModalViews.Count - 1] : MainView; }
		}

		public void Purge(string prefix)
		{
			ControlValues.RemovePrefix(prefix);
			foreach (IDictionary<string, string> d in new[] { Containers, SelectedTabs })
			{
				foreach (string key in d.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
				{
					d.Remove(key);
				}
			}
			foreach (string key in TreeRoots.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
			{
				TreeRoots.Remove(key);
			}
		}

		public static AppletState Get(string instanceId)
		{
			HttpContext context = HttpContext.Current;
			return context == null || context.Session == null || instanceId == null ? null : context.Session[SessionPrefix + instanceId] as AppletState;
		}

		public void Store()
		{
			HttpContext.Current.Session[SessionPrefix + InstanceId] = this;
		}

		public void Remove()
		{
			HttpContext.Current.Session.Remove(SessionPrefix + InstanceId);
		}
	}

	internal class ControlValueStore
	{
		private readonly List<string> _keys = new List<string>();
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public IEnumerable<object> Values
		{
			get { return _keys.Select(k => _values[k]).ToList(); }
		}

		public bool Contains(string key)
		{
			return key != null && _values.ContainsKey(key);
		}

		public object Get(string key)
		{
			object v;
			return key != null && _values.TryGetValue(key, out v) ? v : null;
		}

		public void Set(string key, object value)
		{
			if (key != null && !_values.ContainsKey(key))
			{
				_keys.Add(key);
			}
			if (key != null)
			{
				_values[key] = value;
			}
		}

		public void Remove(string key)
		{
			if (key != null && _values.Remove(key))
			{
				_keys.Remove(key);
			}
		}

		public void RemovePrefix(string prefix)
		{
			foreach (string key in _keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
			{
				Remove(key);
			}
		}

		public string FindContaining(string part)
		{
			if (string.IsNullOrEmpty(part))
			{
				return null;
			}
			return _keys.FirstOrDefault(k => k.IndexOf('!') < 0 && k.Contains(part)) ?? _keys.FirstOrDefault(k => k.Contains(part));
		}

		public string FindById(string id)
		{
			return string.IsNullOrEmpty(id) ? null : _keys.FirstOrDefault(k => k.EndsWith("_" + id, StringComparison.Ordinal));
		}
	}
}
