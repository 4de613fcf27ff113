// Stand-in for the Welririx platform: client commands (what the real browser client executes), listed as text lines by the stand-in. Not the real product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Welririx.Core.AccessControl;
using Welririx.UI.Web.Commands;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
	public abstract class Command
	{
		private readonly string[] _arguments;

		protected Command(params string[] arguments)
		{
			_arguments = arguments;
		}

		public string AppletInstanceId { get; internal set; }

		protected virtual IEnumerable<string> Arguments(IAccessUser user)
		{
			return _arguments;
		}

		public string Describe(IAccessUser user)
		{
			StringBuilder line = new StringBuilder(GetType().Name);
			foreach (string arg in Arguments(user))
			{
				line.Append(' ').Append(arg);
			}
			return line.ToString();
		}

		public override string ToString()
		{
			return Describe(null);
		}

		protected static string Id(string value)
		{
			if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '\n', '\r', '"' }) >= 0)
			{
				return Text(value);
			}
			return value;
		}

		protected static string Text(string value)
		{
			string v = (value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "").Replace("\n", "\\n");
			return "\"" + v + "\"";
		}

		protected static string Value(object value)
		{
			if (value == null)
			{
				return "null";
			}
			if (value is bool)
			{
				return (bool)value ? "true" : "false";
			}
			if (value is string)
			{
				return Text((string)value);
			}
			return Id(Convert.ToString(value, CultureInfo.InvariantCulture));
		}
	}

	public class CmdAddTreeNode : Command
	{
		public CmdAddTreeNode(string treeClientId, string parentNodeId, TreeNodeWeb node)
			: this(treeClientId, parentNodeId, node, false)
		{
		}

		public CmdAddTreeNode(string treeClientId, string parentNodeId, TreeNodeWeb node, bool select)
		{
			TreeClientId = treeClientId;
			ParentNodeId = parentNodeId;
			Node = node;
		}

		public string TreeClientId { get; private set; }
		public string ParentNodeId { get; private set; }
		public TreeNodeWeb Node { get; private set; }

		protected override IEnumerable<string> Arguments(IAccessUser user)
		{
			yield return Id(TreeClientId);
			yield return Id(ParentNodeId);
			yield return Id(Node != null ? Node.ID : "");
			yield return Text(Node != null ? Node.DisplayText : "");
			if (Node != null)
			{
				foreach (string child in Descendants(Node))
				{
					yield return child;
				}
			}
		}

		private static IEnumerable<string> Descendants(TreeNodeWeb node)
		{
			for (int i = 0; i < node.Children.Count; i++)
			{
				TreeNodeWeb child = node.Children[i];
				yield return "{" + Id(node.ID) + " " + Id(child.ID) + " " + Text(child.DisplayText) + "}";
				foreach (string grandChild in Descendants(child))
				{
					yield return grandChild;
				}
			}
		}
	}

	public class CmdResetNode : Command
	{
		public CmdResetNode(string treeClientId, string nodeId)
			: base(Id(treeClientId), Id(nodeId))
		{
		}
	}
}

namespace Welririx.UI.Web.Commands
{
	public class MenuCommand
	{
		public MenuCommand(string text, string ruleName)
		{
			Text = text;
			RuleName = ruleName;
			ViewAccessId = Welririx.Core.Business.NullDefault.IntDefault;
		}

		public string Text { get; set; }
		public string RuleName { get; set; }

		public int ViewAccessId { get; set; }

		public bool IsVisibleTo(IAccessUser user)
		{
			return user == null || user.HasAccess(ViewAccessId);
		}
	}

	public class MenuCommandCollection : IEnumerable<MenuCommand>
	{
		private readonly List<MenuCommand> _items = new List<MenuCommand>();

		public int Count
		{
			get { return _items.Count; }
		}

		public MenuCommand this[int index]
		{
			get { return _items[index]; }
		}

		public void Add(MenuCommand command)
		{
			_items.Add(command);
		}

		internal IEnumerable<string> Describe(IAccessUser user)
		{
			foreach (MenuCommand item in _items)
			{
				if (item.IsVisibleTo(user))
				{
					yield return "\"" + (item.Text ?? "").Replace("\"", "\\\"") + "\"=" + item.RuleName;
				}
			}
		}

		public IEnumerator<MenuCommand> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}

	public class CmdShowMessageBox : Command
	{
		public enum MessageBoxType
		{
			OK,
			YesNo,
			YesNoCancel
		}

		public enum MessageBoxButton
		{
			Yes,
			No,
			Cancel,
			OK
		}

		public CmdShowMessageBox(string message, MessageBoxType type, string title, string callbackRule, MessageBoxButton defaultButton)
		{
			Message = message ?? "";
			Type = type;
			Title = title ?? "";
			CallbackRule = callbackRule;
		}

		public string Message { get; private set; }
		public MessageBoxType Type { get; private set; }
		public string Title { get; private set; }
		public string CallbackRule { get; private set; }

		public string[] Answers
		{
			get { return Type == MessageBoxType.OK ? new[] { "OK" } : Type == MessageBoxType.YesNo ? new[] { "Yes", "No" } : new[] { "Yes", "No", "Cancel" }; }
		}

		protected override IEnumerable<string> Arguments(IAccessUser user)
		{
			yield return Type.ToString();
			yield return Text(Message);
			if (Title.Length > 0)
			{
				yield return "title=" + Text(Title);
			}
			if (!string.IsNullOrEmpty(CallbackRule))
			{
				yield return "callback=" + CallbackRule;
			}
		}
	}

	public class CmdTreeSelectNode : Command
	{
		public CmdTreeSelectNode(string treeClientId, string nodeId)
			: base(Id(treeClientId), Id(nodeId))
		{
		}
	}

	public class CmdSetCurrentTab : Command
	{
		public CmdSetCurrentTab(string tabPaneId, string tabId)
			: base(Id(tabPaneId), Id(tabId))
		{
		}
	}

	public class CmdSetInternalButtonDisabled : Command
	{
		public CmdSetInternalButtonDisabled(string buttonId, bool disabled)
			: base(Id(buttonId), Value(disabled))
		{
		}
	}

	public class CmdOpenModalWindow : Command
	{
		public CmdOpenModalWindow(string url, string monikerName, string instanceId, int width, int height, string title)
			: base(Id(url), Value(width), Value(height), Text(title))
		{
			Url = url;
			Title = title;
		}

		public string Url { get; private set; }
		public string Title { get; private set; }
	}

	public class CmdOpenChildBrowser : Command
	{
		public CmdOpenChildBrowser(string url, int width, int height, bool flag)
			: base(Id(url), Value(width), Value(height))
		{
			Url = url;
		}

		public string Url { get; private set; }
	}

	public class CmdSetControlAttribute : Command
	{
		public CmdSetControlAttribute(string controlClientId, string attribute, object value)
			: base(Id(controlClientId), Id(attribute), Value(value))
		{
		}
	}

	public class CmdAddTreeContextMenuCommands : Command
	{
		public CmdAddTreeContextMenuCommands(string treeClientId, string nodeId, bool flag, MenuCommandCollection commands)
		{
			TreeClientId = treeClientId;
			NodeId = nodeId;
			Commands = commands ?? new MenuCommandCollection();
		}

		public string TreeClientId { get; private set; }
		public string NodeId { get; private set; }
		public MenuCommandCollection Commands { get; private set; }

		protected override IEnumerable<string> Arguments(IAccessUser user)
		{
			yield return Id(TreeClientId);
			yield return Id(NodeId);
			foreach (string pair in Commands.Describe(user))
			{
				yield return pair;
			}
		}
	}

	public class CmdNoMoreTreeNodes : Command
	{
		public CmdNoMoreTreeNodes(string treeClientId, string nodeId)
			: base(Id(treeClientId), Id(nodeId))
		{
		}
	}

	public class CmdClearDropDownBox : Command
	{
		public CmdClearDropDownBox(string controlId)
			: base(Id(controlId))
		{
		}
	}

	public class CmdAddDropDownSelection : Command
	{
		public CmdAddDropDownSelection(string controlId, string text, string value)
			: base(Id(controlId), Text(text), Id(value))
		{
		}
	}

	public class CmdSetDropDownBoxSelectedValue : Command
	{
		public CmdSetDropDownBoxSelectedValue(string controlId, string value)
			: base(Id(controlId), Id(value))
		{
		}
	}
}
