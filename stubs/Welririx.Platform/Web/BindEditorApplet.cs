// Stand-in for the Welririx platform: the bind editor (pick properties of a business table) that applets open as a child. Not the real product.
using System;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Content.Editor
{
	public class BindEditorApplet : VisualApplet
	{
		public const string Decorator = "-_-";
		private const string TreeId = "trProperties";
		private const string ToFiltersId = "cbToFilters";
		private const string ToOutputId = "cbToOutput";
		private const string SingleRule = "UpdateBindAndType";

		private string _title;
		private string _moniker;
		private bool _multiple;

		protected override string PageUrl
		{
			get { return PagePath + "/BindEditor.aspx"; }
		}

		public Result InitView(string title, string tableMoniker, string s3, string parentInstanceId, string parentMoniker, string type, string s7,
			bool b8, string s9, string s10, string s11, bool b12, bool b13, bool b14, bool b15)
		{
			return Open(title, tableMoniker);
		}

		public Result InitView(string title, string tableMoniker, string s3, string parentInstanceId, string parentMoniker, string type, string s7,
			bool b8, string s9, string s10, string s11, bool b12, bool b13, bool b14, bool b15, bool b16)
		{
			return Open(title, tableMoniker);
		}

		private Result Open(string title, string tableMoniker)
		{
			_title = string.IsNullOrEmpty(title) ? "Select Properties" : title;
			_moniker = tableMoniker;
			_multiple = !string.IsNullOrEmpty(State.ParentCallback);
			if (!_multiple)
			{
				State.ParentCallback = SingleRule;
			}
			return OpenModalWindow(PageUrl, 500, 600, _title);
		}

		protected internal override Result RetrieveStateSettings()
		{
			_title = (string)GetStateValue("Title");
			_moniker = (string)GetStateValue("Moniker");
			_multiple = GetStateValue<bool>("Multiple");
			return base.RetrieveStateSettings();
		}

		protected internal override void SaveStateSettings(bool final)
		{
			SaveStateValue("Title", _title);
			SaveStateValue("Moniker", _moniker);
			SaveStateValue("Multiple", _multiple);
			base.SaveStateSettings(final);
		}

		protected internal override Result InitialLoad()
		{
			Tree tree = FindControl(TreeId) as Tree;
			if (tree == null)
			{
				return Result.Success;
			}
			TableComponent table = ServerApplication.NewComponent(_moniker, CurrentUser) as TableComponent;
			if (table == null)
			{
				return new Result("Welririx.Content.Editor", -1, ResultSeverity.Error, "Unknown business item '" + _moniker + "'.");
			}
			tree.RootNode.Children.Clear();
			string commonId = table.ComponentMap.CommonID;
			int columnKey = 0;
			foreach (ColumnInfo column in table.Columns)
			{
				columnKey++;
				string bind = commonId + "." + column.Property;
				string id = string.Join(Decorator, new[] { "P", _moniker, column.Property, column.Column, columnKey.ToString(), "1", column.ColumnType, bind });
				TreeNodeWeb node = new TreeNodeWeb(id, column.Property + " (" + column.ColumnType + ")");
				node.MightHaveChildren = false;
				tree.RootNode.Children.Add(node);
			}
			Label label = FindControl("lblMode") as Label;
			if (label != null)
			{
				label.Text = _multiple ? "Check the properties, choose where to add them, then OK." : "Check (or select) one property, then OK.";
			}
			return Result.Success;
		}

		public Result OnOk(params object[] args)
		{
			TreeSelectionState ts = GetControlValueContaining(TreeId) as TreeSelectionState;
			if (ts == null)
			{
				return new Result("Welririx.Content.Editor", -1, ResultSeverity.Error, "No property tree.");
			}
			if (_multiple)
			{
				if (ts.CheckedNodeIds.Count == 0)
				{
					return new Result("Welririx.Content.Editor", -1, ResultSeverity.Warning, "Check at least one property.");
				}
				bool toFilters = IsYes(GetControlValueContaining(ToFiltersId));
				bool toOutput = IsYes(GetControlValueContaining(ToOutputId));
				if (!toFilters && !toOutput)
				{
					return new Result("Welririx.Content.Editor", -1, ResultSeverity.Warning, "Choose to add the properties to the filters, the output columns or both.");
				}
				return CloseModalView(true, toFilters, toOutput, ts);
			}
			string nodeId = ts.CheckedNodeIds.FirstOrDefault() ?? ts.ActionNodeId;
			string[] parts = string.IsNullOrEmpty(nodeId) ? new string[0] : nodeId.Split(new[] { Decorator }, StringSplitOptions.None);
			if (parts.Length < 8)
			{
				return new Result("Welririx.Content.Editor", -1, ResultSeverity.Warning, "Select a property.");
			}
			return CloseModalView(true, State.ParentSourceId ?? "", nodeId, parts[parts.Length - 1], _moniker, "P", "", "", parts[6]);
		}

		public Result OnCancel(params object[] args)
		{
			return CloseModalView(false);
		}

		private static bool IsYes(object value)
		{
			string v = ValueFormat.Format(value).Trim().ToUpperInvariant();
			return v == "Y" || v == "TRUE" || v == "ON" || v == "YES";
		}
	}
}
