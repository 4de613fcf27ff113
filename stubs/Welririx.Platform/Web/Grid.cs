// Stand-in for the Welririx platform: the grid control, its columns and its state (rows, keys, selection, edits). Not the real product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

namespace Welririx.UI.Web.Controls
{
	public enum DataType
	{
		String,
		Number
	}

	public class GridColumn : Control
	{
		private string _id;

		public GridColumn()
		{
			Editor = "Text";
		}

		public override string ID
		{
			get { return _id ?? base.ID; }
			set
			{
				_id = value;
				if (!string.IsNullOrEmpty(value) && value.All(c => char.IsLetterOrDigit(c) || c == '_') && !char.IsDigit(value[0]))
				{
					base.ID = value;
				}
			}
		}

		public string Bind { get; set; }

		public string DisplayName { get; set; }

		public Unit Width { get; set; }

		public bool HideAlways { get; set; }

		public bool ReadOnly { get; set; }

		public string Editor { get; set; }

		public string PopupRule { get; set; }

		public string ZoomColumn { get; set; }

		public string Zoom { get; set; }

		public bool UseHTMLEditor { get; set; }

		public DataType DataType { get; set; }

		internal bool IsCheckBox
		{
			get { return string.Equals(Editor, "CheckBox", StringComparison.OrdinalIgnoreCase); }
		}

		internal bool IsTextEditor
		{
			get { return !string.Equals(Editor, "CheckBox", StringComparison.OrdinalIgnoreCase) && !string.Equals(Editor, "DropDown", StringComparison.OrdinalIgnoreCase); }
		}

		internal bool IsEditable
		{
			get { return !ReadOnly && !HideAlways && !string.IsNullOrEmpty(Bind); }
		}

		internal GridColumn Copy()
		{
			return new GridColumn
			{
				ID = ID, Bind = Bind, DisplayName = DisplayName, Width = Width, HideAlways = HideAlways, ReadOnly = ReadOnly,
				Editor = Editor, PopupRule = PopupRule, ZoomColumn = ZoomColumn, Zoom = Zoom, UseHTMLEditor = UseHTMLEditor, DataType = DataType
			};
		}

		protected override void Render(HtmlTextWriter writer)
		{
		}
	}

	public class GridColumnCollection : List<GridColumn>
	{
		public new void Add(GridColumn column)
		{
			RemoveAll(c => c.ID != null && c.ID == column.ID);
			base.Add(column);
		}
	}

	public class GridCell
	{
		public GridCell(string columnId, string bind, object value)
		{
			ColumnId = columnId;
			Bind = bind;
			Value = value;
		}

		public string ColumnId { get; private set; }

		public string Bind { get; private set; }

		public object Value { get; set; }

		internal bool Posted { get; set; }
	}

	public class GridCellCollection : List<GridCell>
	{
		public GridCell this[string name]
		{
			get
			{
				return Find(c => string.Equals(c.ColumnId, name, StringComparison.OrdinalIgnoreCase)) ?? Find(c => string.Equals(c.Bind, name, StringComparison.OrdinalIgnoreCase));
			}
		}
	}

	public class GridRow
	{
		public GridRow(object key)
		{
			Key = key;
			Cells = new GridCellCollection();
		}

		public object Key { get; private set; }

		public GridCellCollection Cells { get; private set; }

		internal object Item { get; set; }
	}

	public class GridRowCollection : List<GridRow>
	{
	}

	public class GridState
	{
		public GridState()
		{
			ID = "";
			Columns = new GridColumnCollection();
			DesignColumns = new List<GridColumn>();
			AddedRows = new GridRowCollection();
			UpdatedRows = new GridRowCollection();
			DeletedKeys = new List<object>();
		}

		public string ID { get; internal set; }

		public string Bind { get; internal set; }

		public string KeyColumn { get; set; }

		public GridColumnCollection Columns { get; private set; }

		internal List<GridColumn> DesignColumns { get; set; }

		public object DataSource { get; set; }

		internal VisualApplet Owner { get; set; }

		internal string SelectedKeyText { get; set; }

		public GridRowCollection AddedRows { get; private set; }

		public GridRowCollection UpdatedRows { get; private set; }

		public List<object> DeletedKeys { get; private set; }

		public object SelectedKey
		{
			get
			{
				GridRow row = SelectedRows.FirstOrDefault();
				return row != null ? row.Key : SelectedKeyText;
			}
		}

		public GridRowCollection SelectedRows
		{
			get
			{
				GridRowCollection rows = new GridRowCollection();
				if (SelectedKeyText != null)
				{
					GridRow row = FindRow(SelectedKeyText);
					if (row != null)
					{
						rows.Add(row);
					}
				}
				return rows;
			}
		}

		public Result Refresh(bool rebind)
		{
			if (rebind && !string.IsNullOrEmpty(Bind) && Owner != null)
			{
				try
				{
					DataSource = Owner.GetComponentProperty(Bind);
				}
				catch (Exception ex)
				{
					return AppletRuntime.Error(ex);
				}
			}
			return Result.Success;
		}

		public Result ClearData()
		{
			DataSource = null;
			SelectedKeyText = null;
			return Result.Success;
		}

		public Result ClearColumns()
		{
			Columns.Clear();
			return Result.Success;
		}

		public Result AddData(DataTable table, bool append)
		{
			DataTable current = DataSource as DataTable;
			if (append && current != null && table != null && current != table)
			{
				foreach (DataRow row in table.Rows)
				{
					current.ImportRow(row);
				}
				return Result.Success;
			}
			DataSource = table;
			return Result.Success;
		}

		public Result AddData(DataTable table, bool append, bool flag)
		{
			return AddData(table, append);
		}

		public Result FindSelectedComponent(object key, IComponentCollection collection, out IComponent component)
		{
			component = null;
			if (collection != null && key != null)
			{
				string text = ValueFormat.Format(key);
				foreach (object item in collection)
				{
					IComponent c = item as IComponent;
					if (c != null && ValueFormat.Format(KeyOf(c, KeyColumn)) == text)
					{
						component = c;
						return Result.Success;
					}
				}
			}
			return Result.NoDataFound;
		}

		public Result AcceptEdits()
		{
			EditsAccepted = true;
			return Result.Success;
		}

		internal bool EditsAccepted { get; set; }

		internal void ClearEdits()
		{
			AddedRows.Clear();
			UpdatedRows.Clear();
			DeletedKeys.Clear();
			EditsAccepted = false;
		}

		internal List<GridColumn> AllColumns
		{
			get
			{
				GridColumnCollection all = new GridColumnCollection();
				foreach (GridColumn c in DesignColumns)
				{
					all.Add(c);
				}
				foreach (GridColumn c in Columns)
				{
					all.Add(c);
				}
				DataTable table = DataSource as DataTable;
				if (all.Count == 0 && table != null)
				{
					foreach (DataColumn dc in table.Columns)
					{
						all.Add(new GridColumn { ID = dc.ColumnName, Bind = dc.Caption, DisplayName = dc.Caption });
					}
				}
				return all.ToList();
			}
		}

		internal GridColumn FindColumn(string id)
		{
			List<GridColumn> columns = AllColumns;
			return columns.FirstOrDefault(c => string.Equals(c.ID, id, StringComparison.OrdinalIgnoreCase))
				?? columns.FirstOrDefault(c => string.Equals(c.Bind, id, StringComparison.OrdinalIgnoreCase));
		}

		internal List<GridRow> CurrentRows()
		{
			List<GridRow> rows = new List<GridRow>();
			List<GridColumn> columns = AllColumns;
			DataTable table = DataSource as DataTable;
			if (table != null)
			{
				string keyColumn = !string.IsNullOrEmpty(KeyColumn) && table.Columns.Contains(KeyColumn) ? KeyColumn
					: (table.Columns.Count > 0 ? table.Columns[0].ColumnName : null);
				foreach (DataRow dr in table.Rows)
				{
					if (dr.RowState == DataRowState.Deleted || dr.RowState == DataRowState.Detached)
					{
						continue;
					}
					GridRow row = new GridRow(keyColumn != null ? Plain(dr[keyColumn]) : null) { Item = dr };
					foreach (DataColumn dc in table.Columns)
					{
						row.Cells.Add(new GridCell(dc.ColumnName, dc.Caption, Plain(dr[dc])));
					}
					foreach (GridColumn c in columns.Where(c => c.ID != null && !table.Columns.Contains(c.ID)))
					{
						DataColumn byCaption = table.Columns.Cast<DataColumn>().FirstOrDefault(dc => string.Equals(dc.Caption, c.Bind, StringComparison.OrdinalIgnoreCase));
						row.Cells.Add(new GridCell(c.ID, c.Bind, byCaption != null ? Plain(dr[byCaption]) : null));
					}
					rows.Add(row);
				}
				return rows;
			}
			IEnumerable items = DataSource as IEnumerable;
			if (items != null && !(DataSource is string))
			{
				foreach (object item in items)
				{
					IComponent comp = item as IComponent;
					if (comp == null)
					{
						continue;
					}
					GridRow row = new GridRow(KeyOf(comp, KeyColumn)) { Item = comp };
					foreach (GridColumn c in columns)
					{
						row.Cells.Add(new GridCell(c.ID, c.Bind, PropertyOf(comp, c.Bind)));
					}
					rows.Add(row);
				}
			}
			return rows;
		}

		internal GridRow FindRow(string keyText)
		{
			return CurrentRows().FirstOrDefault(r => ValueFormat.Format(r.Key) == keyText);
		}

		private static object Plain(object value)
		{
			return value is DBNull ? null : value;
		}

		internal static object PropertyOf(IComponent comp, string bind)
		{
			if (string.IsNullOrEmpty(bind))
			{
				return null;
			}
			try
			{
				return comp.GetProperty(bind);
			}
			catch (Exception)
			{
				return null;
			}
		}

		internal static object KeyOf(IComponent comp, string keyProperty)
		{
			if (!string.IsNullOrEmpty(keyProperty))
			{
				object v = PropertyOf(comp, keyProperty);
				if (v != null)
				{
					return v;
				}
			}
			Component c = comp as Component;
			if (c != null)
			{
				return c.PrimaryKey;
			}
			PropertyInfo pi = comp.GetType().GetProperty("PrimaryKey");
			return pi != null ? pi.GetValue(comp, null) : null;
		}

		internal static IComponent NewItemOf(IComponentCollection collection, IAccessUser user)
		{
			MethodInfo newItem = collection.GetType().GetMethod("NewItem", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
			if (newItem != null)
			{
				IComponent item = newItem.Invoke(collection, null) as IComponent;
				if (item != null)
				{
					return item;
				}
			}
			Type itemType = ItemTypeOf(collection.GetType());
			return itemType != null ? ComponentFactory.Create(itemType.FullName, user) : null;
		}

		internal static Result AddItemTo(IComponentCollection collection, IComponent item)
		{
			MethodInfo add = collection.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(item));
			if (add == null)
			{
				return AppletRuntime.Error("Cannot add a row to " + collection.GetType().Name + ".");
			}
			try
			{
				return add.Invoke(collection, new object[] { item }) as Result ?? Result.Success;
			}
			catch (TargetInvocationException ex)
			{
				return AppletRuntime.Error(ex.InnerException ?? ex);
			}
		}

		private static Type ItemTypeOf(Type collectionType)
		{
			for (Type t = collectionType; t != null; t = t.BaseType)
			{
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ComponentCollection<>))
				{
					return t.GetGenericArguments()[0];
				}
			}
			return null;
		}
	}

	[ParseChildren(false)]
	[PersistChildren(true)]
	public class Grid : WebControl
	{
		private GridState _state;

		public Grid()
		{
		}

		public string Bind { get; set; }

		public string KeyColumn { get; set; }

		public string SelectRule { get; set; }

		public string RowChangingRule { get; set; }

		public bool AllowAdd { get; set; }

		public bool AllowDelete { get; set; }

		public bool ReadOnly { get; set; }

		public int EditAccessID { get; set; }

		public int AddAccessID { get; set; }

		public int DeleteAccessID { get; set; }

		public string OrderIndexColumn { get; set; }

		public GridState State
		{
			get
			{
				if (_state == null)
				{
					_state = new GridState();
				}
				return _state;
			}
			internal set { _state = value; }
		}

		public GridColumnCollection Columns
		{
			get { return State.Columns; }
		}

		public Result AddData(DataTable table)
		{
			return State.AddData(table, false);
		}

		internal IEnumerable<GridColumn> MarkupColumns
		{
			get { return Controls.OfType<GridColumn>(); }
		}

		internal bool IsEditable(IAccessUser user)
		{
			return !string.IsNullOrEmpty(Bind) && !ReadOnly && State.DataSource is IComponentCollection
				&& (user == null || user.HasAccess(EditAccessID));
		}

		internal string RowRule
		{
			get { return !string.IsNullOrEmpty(SelectRule) ? SelectRule : RowChangingRule; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			GridState gs = State;
			IAccessUser user = Tree.UserOf(this);
			Page page = Page as Page;
			ControlValueStore overrides = page != null && page.Applet != null ? page.Applet.State.ControlValues : null;
			bool editable = IsEditable(user);
			string id = ClientID;
			List<GridColumn> columns = gs.AllColumns.Where(c => !c.HideAlways).ToList();
			writer.Write("<div class=\"grid\" id=\"" + Html.Attr(id) + "\"><table border=\"1\"><tr><th></th>");
			foreach (GridColumn c in columns)
			{
				writer.Write("<th title=\"" + Html.Attr(c.ID) + "\">" + Html.Enc(c.DisplayName ?? c.ID) + "</th>");
			}
			writer.Write("<th></th></tr>");
			foreach (GridRow row in gs.CurrentRows())
			{
				string key = ValueFormat.Format(row.Key);
				bool selected = gs.SelectedKeyText != null && gs.SelectedKeyText == key;
				writer.Write("<tr" + (selected ? " class=\"selected\"" : "") + " data-key=\"" + Html.Attr(key) + "\"><td>");
				Html.RuleButton(writer, this, selected ? "[selected]" : "select", RowRule ?? "", id, RowRule != null ? new[] { key } : null, Html.Pair(id + ".selected", key));
				writer.Write("</td>");
				foreach (GridColumn c in columns)
				{
					GridCell cell = row.Cells[c.ID];
					object value = cell != null ? cell.Value : null;
					writer.Write("<td>");
					if (editable && c.IsEditable)
					{
						string editorKey = id + "!" + c.ID + "!" + key;
						object over = overrides != null && overrides.Contains(editorKey) ? overrides.Get(editorKey) : null;
						RenderEditor(writer, id + "." + key + "." + c.ID, c, over ?? value, value);
						RenderPopup(writer, c, editorKey);
					}
					else
					{
						writer.Write(Html.Enc(ValueFormat.Format(value)));
					}
					writer.Write("</td>");
				}
				writer.Write("<td>");
				if (editable && AllowDelete && (user == null || user.HasAccess(DeleteAccessID)))
				{
					Html.RuleButton(writer, this, "delete", "", id, null, Html.Pair(id + ".delete", key));
				}
				writer.Write("</td></tr>");
			}
			if (editable && AllowAdd && (user == null || user.HasAccess(AddAccessID)))
			{
				IComponent probe = null;
				try
				{
					probe = GridState.NewItemOf((IComponentCollection)gs.DataSource, user);
				}
				catch (Exception)
				{
				}
				writer.Write("<tr class=\"new\"><td>new</td>");
				foreach (GridColumn c in columns)
				{
					writer.Write("<td>");
					if (c.IsEditable)
					{
						string editorKey = id + "!" + c.ID;
						object sample = probe != null ? GridState.PropertyOf(probe, c.Bind) : null;
						object over = overrides != null && overrides.Contains(editorKey) ? overrides.Get(editorKey) : null;
						object shown = over ?? (c.IsTextEditor ? (object)"" : sample);
						RenderEditor(writer, id + ".new." + c.ID, c, shown, sample);
						RenderPopup(writer, c, editorKey);
					}
					writer.Write("</td>");
				}
				writer.Write("<td>");
				Html.RuleButton(writer, this, "add", "", id, null);
				writer.Write("</td></tr>");
			}
			writer.Write("</table></div>");
		}

		private void RenderPopup(HtmlTextWriter writer, GridColumn c, string source)
		{
			if (!string.IsNullOrEmpty(c.PopupRule))
			{
				writer.Write(" ");
				Html.RuleButton(writer, this, "...", c.PopupRule, source, null);
			}
		}

		private static void RenderEditor(HtmlTextWriter writer, string name, GridColumn c, object value, object sample)
		{
			if (string.Equals(c.Editor, "CheckBox", StringComparison.OrdinalIgnoreCase))
			{
				Html.Check(writer, name, value is bool ? (bool)value : Html.IsYes(ValueFormat.Format(value)), true);
				return;
			}
			Type enumType = value is Enum ? value.GetType() : (sample is Enum ? sample.GetType() : null);
			if (string.Equals(c.Editor, "DropDown", StringComparison.OrdinalIgnoreCase) && enumType != null)
			{
				string current = ValueFormat.Format(value);
				writer.Write("<select name=\"" + Html.Attr(name) + "\">");
				foreach (string n in Enum.GetNames(enumType))
				{
					writer.Write("<option" + (n == current ? " selected=\"selected\"" : "") + ">" + Html.Enc(n) + "</option>");
				}
				writer.Write("</select>");
				return;
			}
			Html.Input(writer, name, ValueFormat.Format(value), false, true);
		}
	}
}
