// Stand-in for the Welririx platform: the tree control, its nodes and its selection state. Not the real product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core.AccessControl;
using Welririx.UI.Web.Commands;

namespace Welririx.UI.Web.Controls
{
	public class TreeSelectionState
	{
		public TreeSelectionState()
		{
			ActionNodeId = "";
			CheckedNodeIds = new List<string>();
		}

		public string ActionNodeId { get; set; }

		public List<string> CheckedNodeIds { get; private set; }
	}

	public class TreeNodeCollection : IEnumerable<TreeNodeWeb>
	{
		private readonly List<TreeNodeWeb> _nodes = new List<TreeNodeWeb>();

		public int Count
		{
			get { return _nodes.Count; }
		}

		public TreeNodeWeb this[int index]
		{
			get { return _nodes[index]; }
		}

		public void Add(TreeNodeWeb node)
		{
			_nodes.Add(node);
		}

		public void Clear()
		{
			_nodes.Clear();
		}

		public IEnumerator<TreeNodeWeb> GetEnumerator()
		{
			return _nodes.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _nodes.GetEnumerator();
		}
	}

	public class TreeNodeWeb
	{
		public TreeNodeWeb(string id, string text)
		{
			ID = id ?? "";
			DisplayText = text ?? "";
			Children = new TreeNodeCollection();
			ContextMenu = new MenuCommandCollection();
			MightHaveChildren = true;
		}

		public string ID { get; private set; }

		public string DisplayText { get; set; }

		public TreeNodeCollection Children { get; private set; }

		public MenuCommandCollection ContextMenu { get; private set; }

		public bool IsInitiallyExpanded { get; set; }

		public string IconUrl { get; set; }

		public bool IsSortedByText { get; set; }

		public bool MightHaveChildren { get; set; }

		internal IEnumerable<TreeNodeWeb> OrderedChildren
		{
			get
			{
				return IsSortedByText ? Children.OrderBy(n => n.DisplayText, StringComparer.CurrentCultureIgnoreCase) : (IEnumerable<TreeNodeWeb>)Children;
			}
		}
	}

	public class Tree : WebControl
	{
		public Tree()
		{
			RootNode = new TreeNodeWeb("Root", "");
		}

		public TreeNodeWeb RootNode { get; internal set; }

		internal TreeSelectionState Selection { get; set; }

		public string ExpandRule { get; set; }

		public string SelectRule { get; set; }

		public bool CheckBoxes { get; set; }

		public bool IsSorted
		{
			get { return RootNode.IsSortedByText; }
			set { RootNode.IsSortedByText = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div class=\"tree\" id=\"" + Html.Attr(ClientID) + "\">");
			if (CheckBoxes)
			{
				writer.Write("<input type=\"hidden\" name=\"" + Html.Attr(ClientID) + ".checked\" value=\"\" />");
			}
			if (!string.IsNullOrEmpty(ExpandRule) && RootNode.Children.Count == 0)
			{
				Html.RuleButton(writer, this, "+ Root", ExpandRule, ClientID, null, Html.Pair(ClientID, RootNode.ID));
			}
			else
			{
				writer.Write("<ul>");
				RenderNodes(writer, RootNode.OrderedChildren, UserOf(this));
				writer.Write("</ul>");
			}
			writer.Write("</div>");
		}

		internal void RenderNodes(HtmlTextWriter writer, IEnumerable<TreeNodeWeb> nodes, IAccessUser user)
		{
			TreeSelectionState ts = Selection ?? new TreeSelectionState();
			foreach (TreeNodeWeb node in nodes)
			{
				KeyValuePair<string, string> value = Html.Pair(ClientID, node.ID);
				writer.Write("<li>");
				if (CheckBoxes)
				{
					writer.Write("<input type=\"checkbox\" name=\"" + Html.Attr(ClientID) + ".checked\" value=\"" + Html.Attr(node.ID) + "\"" + (ts.CheckedNodeIds.Contains(node.ID) ? " checked=\"checked\"" : "") + " /> ");
				}
				writer.Write("<span class=\"node" + (ts.ActionNodeId == node.ID ? " active" : "") + "\">" + Html.Enc(node.DisplayText) + "</span> <code>" + Html.Enc(node.ID) + "</code> ");
				if (node.MightHaveChildren && !string.IsNullOrEmpty(ExpandRule))
				{
					Html.RuleButton(writer, this, "+", ExpandRule, ClientID, null, value);
				}
				Html.RuleButton(writer, this, "select", SelectRule ?? "", ClientID, null, value);
				RenderMenu(writer, this, ClientID, node.ID, node.ContextMenu, user);
				if (node.Children.Count > 0)
				{
					writer.Write("<ul>");
					RenderNodes(writer, node.OrderedChildren, user);
					writer.Write("</ul>");
				}
				writer.Write("</li>");
			}
		}

		internal static void RenderMenu(HtmlTextWriter writer, Control owner, string treeId, string nodeId, MenuCommandCollection menu, IAccessUser user)
		{
			if (menu == null)
			{
				return;
			}
			foreach (MenuCommand item in menu)
			{
				if (item.IsVisibleTo(user))
				{
					Html.RuleButton(writer, owner, item.Text, item.RuleName, treeId, null, Html.Pair(treeId, nodeId));
					writer.Write(" ");
				}
			}
		}

		internal static IAccessUser UserOf(Control control)
		{
			Page page = control.Page as Page;
			return page != null && page.Applet != null ? page.Applet.CurrentUser : null;
		}
	}
}
