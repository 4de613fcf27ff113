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
    /// <summary>A command for the browser client. The stand-in applies none: it lists each one as a text line.</summary>
    public abstract class Command
    {
        /// <summary>The instance id of the applet that queued the command (set by the platform).</summary>
        public string AppletInstanceId { get; internal set; }

        /// <summary>The arguments of the text line, after the type name; already quoted where needed.</summary>
        protected abstract IEnumerable<string> Arguments(IAccessUser user);

        /// <summary>"TypeName arg arg ...": ids bare, display texts quoted.</summary>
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

        /// <summary>An id or url: bare, quoted only when empty or containing blanks or quotes.</summary>
        protected static string Id(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '\n', '\r', '"' }) >= 0)
            {
                return Text(value);
            }
            return value;
        }

        /// <summary>A display text: always quoted, with \" \\ \n escapes.</summary>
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

    /// <summary>Adds a node (and its children) under a parent node of a tree.</summary>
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
            Flag = select;
        }

        public string TreeClientId { get; private set; }
        public string ParentNodeId { get; private set; }
        public TreeNodeWeb Node { get; private set; }
        public bool Flag { get; private set; }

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

        /// <summary>Children as "{parent>child "text"}" groups, depth first.</summary>
        private static IEnumerable<string> Descendants(TreeNodeWeb node)
        {
            for (int i = 0; i < node.Children.Count; i++)
            {
                TreeNodeWeb child = node.Children[i];
                yield return "{" + Id(node.ID) + ">" + Id(child.ID) + " " + Text(child.DisplayText) + "}";
                foreach (string grandChild in Descendants(child))
                {
                    yield return grandChild;
                }
            }
        }
    }

    /// <summary>Removes the children of a tree node (before they are added again).</summary>
    public class CmdResetNode : Command
    {
        public CmdResetNode(string treeClientId, string nodeId)
        {
            TreeClientId = treeClientId;
            NodeId = nodeId;
        }

        public string TreeClientId { get; private set; }
        public string NodeId { get; private set; }

        protected override IEnumerable<string> Arguments(IAccessUser user)
        {
            yield return Id(TreeClientId);
            yield return Id(NodeId);
        }
    }
}

namespace Welririx.UI.Web.Commands
{
    /// <summary>An item of a context menu: a text and the rule it posts.</summary>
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

        /// <summary>The right needed to see the item (&lt;= 1: none).</summary>
        public int ViewAccessId { get; set; }

        /// <summary>Whether the user may see the item (no user: every item).</summary>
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

        /// <summary>The items the user may see, as "Text"=Rule pairs.</summary>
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

    /// <summary>A message box; when it has a callback, the answer ("Yes", "No", "Cancel") is posted to that rule.</summary>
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
            DefaultButton = defaultButton;
        }

        public string Message { get; private set; }
        public MessageBoxType Type { get; private set; }
        public string Title { get; private set; }
        public string CallbackRule { get; private set; }
        public MessageBoxButton DefaultButton { get; private set; }

        /// <summary>The answers the box offers.</summary>
        public string[] Answers
        {
            get
            {
                switch (Type)
                {
                    case MessageBoxType.YesNo:
                        return new[] { "Yes", "No" };
                    case MessageBoxType.YesNoCancel:
                        return new[] { "Yes", "No", "Cancel" };
                    default:
                        return new[] { "OK" };
                }
            }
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
        {
            TreeClientId = treeClientId;
            NodeId = nodeId;
        }

        public string TreeClientId { get; private set; }
        public string NodeId { get; private set; }

        protected override IEnumerable<string> Arguments(IAccessUser user)
        {
            yield return Id(TreeClientId);
            yield return Id(NodeId);
        }
    }

    public class CmdSetCurrentTab : Command
    {
        public CmdSetCurrentTab(string tabPaneId, string tabId)
        {
            TabPaneId = tabPaneId;
            TabId = tabId;
        }

        public string TabPaneId { get; private set; }
        public string TabId { get; private set; }

        protected override IEnumerable<string> Arguments(IAccessUser user)
        {
            yield return Id(TabPaneId);
            yield return Id(TabId);
        }
    }

    public class CmdSetInternalButtonDisabled : Command
    {
        public CmdSetInternalButtonDisabled(string buttonId, bool disabled)
        {
            ButtonId = buttonId;
            Disabled = disabled;
        }

        public string ButtonId { get; private set; }
        public bool Disabled { get; private set; }

        protected override IEnumerable<string> Arguments(IAccessUser user)
        {
            yield return Id(ButtonId);
            yield return Value(Disabled);
        }
    }

    /// <summary>Opens a page in a modal window; the stand-in shows its url as a link.</summary>
    public class CmdOpenModalWindow : Command
    {
        public CmdOpenModalWindow(string url, string monikerName, string instanceId, int width, int height, string title)
        {
            Url = url;
            MonikerName = monikerName;
            InstanceId = instanceId;
            Width = width;
            Height = height;
            Title = title;
        }

        public string Url { get; private set; }
        public string MonikerName { get; private set; }
        public string InstanceId { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public string Title { get; private set; }

        protected override IEnumerable<string> Arguments(IAccessUser user)
        {
            yield return Id(Url);
            yield return Value(Width);
            yield return Value(Height);
            yield return Text(Title);
        }
    }

    /// <summary>Opens a url in a new browser window; the stand-in shows it as a link.</summary>
    public class CmdOpenChildBrowser : Command
    {
        public CmdOpenChildBrowser(string url, int width, int height, bool flag)
        {
            Url = url;
            Width = width;
            Height = height;
            Flag = flag;
        }

        public string Url { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool Flag { get; private set; }

        protected override IEnumerable<string> Arguments(IAccessUser user)
        {
            yield return Id(Url);
            yield return Value(Width);
            yield return Value(Height);
        }
    }

    public class CmdSetControlAttribute : Command
    {
        public CmdSetControlAttribute(string controlClientId, string attribute, object value)
        {
            ControlClientId = controlClientId;
            Attribute = attribute;
            AttributeValue = value;
        }

        public string ControlClientId { get; private set; }
        public string Attribute { get; private set; }
        public object AttributeValue { get; private set; }

        protected override IEnumerable<string> Arguments(IAccessUser user)
        {
            yield return Id(ControlClientId);
            yield return Id(Attribute);
            yield return Value(AttributeValue);
        }
    }

    /// <summary>The context menu of a tree node; listed as "Text"=Rule pairs of the items the user may see.</summary>
    public class CmdAddTreeContextMenuCommands : Command
    {
        public CmdAddTreeContextMenuCommands(string treeClientId, string nodeId, bool flag, MenuCommandCollection commands)
        {
            TreeClientId = treeClientId;
            NodeId = nodeId;
            Flag = flag;
            Commands = commands ?? new MenuCommandCollection();
        }

        public string TreeClientId { get; private set; }
        public string NodeId { get; private set; }
        public bool Flag { get; private set; }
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
        {
            TreeClientId = treeClientId;
            NodeId = nodeId;
        }

        public string TreeClientId { get; private set; }
        public string NodeId { get; private set; }

        protected override IEnumerable<string> Arguments(IAccessUser user)
        {
            yield return Id(TreeClientId);
            yield return Id(NodeId);
        }
    }

    public class CmdClearDropDownBox : Command
    {
        public CmdClearDropDownBox(string controlId)
        {
            ControlId = controlId;
        }

        public string ControlId { get; private set; }

        protected override IEnumerable<string> Arguments(IAccessUser user)
        {
            yield return Id(ControlId);
        }
    }

    public class CmdAddDropDownSelection : Command
    {
        public CmdAddDropDownSelection(string controlId, string text, string value)
        {
            ControlId = controlId;
            DisplayText = text;
            SelectionValue = value;
        }

        public string ControlId { get; private set; }
        public string DisplayText { get; private set; }
        public string SelectionValue { get; private set; }

        protected override IEnumerable<string> Arguments(IAccessUser user)
        {
            yield return Id(ControlId);
            yield return Text(DisplayText);
            yield return Id(SelectionValue);
        }
    }

    public class CmdSetDropDownBoxSelectedValue : Command
    {
        public CmdSetDropDownBoxSelectedValue(string controlId, string value)
        {
            ControlId = controlId;
            SelectedValue = value;
        }

        public string ControlId { get; private set; }
        public string SelectedValue { get; private set; }

        protected override IEnumerable<string> Arguments(IAccessUser user)
        {
            yield return Id(ControlId);
            yield return Id(SelectedValue);
        }
    }
}
