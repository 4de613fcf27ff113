using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Reporting
{
	/// <summary>
	/// An ad hoc report (table ADHOCREPORT): a query on one business table (TableMoniker "Owner.Family.CommonID") with
	/// output columns and filters. Private reports belong to AddedBy and sit at the top level; public ones in a category.
	/// </summary>
	public class AdhocReport : Component, IAdhocReport
	{
		private const string Source = "Ad Hoc Reporting";
		private static readonly ComponentMap _map = CreateMap();

		private IAdhocReportCategory _category;
		private AdhocReportFilterCollection _filters;
		private AdhocOutputColCollection _columns;
		private string _tableMoniker;
		private TableComponent _table;
		private string _tableName;

		protected override ComponentMap Map
		{
			get { return _map; }
		}

		public int ReportKey
		{
			get { return Get<int>("ReportKey"); }
			set { Set("ReportKey", value); }
		}

		public string ReportName
		{
			get { return Get<string>("ReportName"); }
			set { Set("ReportName", value); }
		}

		public string Description
		{
			get { return Get<string>("Description"); }
			set { Set("Description", value); }
		}

		/// <summary>SELECT DISTINCT when true.</summary>
		public bool Distinct
		{
			get { return Get<bool>("Distinct"); }
			set { Set("Distinct", value); }
		}

		public ReportScope ReportScope
		{
			get { return Get<ReportScope>("ReportScope"); }
			set { Set("ReportScope", value); }
		}

		/// <summary>The business table, "Owner.Family.CommonID".</summary>
		public string TableMoniker
		{
			get { return Get<string>("TableMoniker"); }
			set { Set("TableMoniker", value); }
		}

		/// <summary>The user who saved the report first (set on insert).</summary>
		public string AddedBy
		{
			get { return Get<string>("AddedBy"); }
		}

		/// <summary>"Name (CommonID)" of the report table; its CommonID when the metadata does not know it; "" without a table.</summary>
		public string ShortMoniker
		{
			get
			{
				string moniker = (TableMoniker ?? "").Trim();
				// Table is read first because it refreshes _tableName; when Table is null the
				// check stops there and _tableName is not read.
				if (Table != null && _tableName.Length > 0)
				{
					return _tableName + " (" + _table.ComponentMap.CommonID + ")";
				}
				// Without a metadata name, "A.B.C" gives "C"; a moniker with no dot is returned
				// whole (LastIndexOf gives -1, so the cut starts at 0).
				return moniker.Substring(moniker.LastIndexOf('.') + 1);
			}
		}

		/// <summary>The category (never null: null sets the top level, key 1).</summary>
		public IAdhocReportCategory ReportCategory
		{
			get
			{
				if (_category == null)
				{
					AdhocReportCategory category = new AdhocReportCategory();
					category.CurrentUser = CurrentUser;
					// Stored keys of 0 or below mean the top level, so the category always has a
					// key of at least 1.
					category.ReportCategoryKey = Math.Max(1, Get<int>("ReportCategory"));
					_category = category;
				}
				return _category;
			}
			set
			{
				_category = value;
				Set("ReportCategory", value != null ? Math.Max(1, value.ReportCategoryKey) : 1);
			}
		}

		public IAdhocReportFilterCollection ReportFilters
		{
			get { return Filters; }
		}

		public IAdhocOutputColCollection ReportColumns
		{
			get { return Columns; }
		}

		/// <summary>The SQL of RunReport with the values written in; the reason when it cannot be built.</summary>
		public string ReportQuery
		{
			get
			{
				string sql;
				List<object> args;
				List<ColumnInfo> columns;
				Result outcome = BuildQuery(out sql, out args, out columns);
				if (outcome != Result.Success)
				{
					return outcome.Message;
				}
				// Each "@pN" is replaced by the literal of args[N]; \d+ takes all the digits, so
				// "@p12" uses args[12] and not args[1] followed by "2".
				return Regex.Replace(sql, @"@p(\d+)", m => Literal(args[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)]));
			}
		}

		internal AdhocReportFilterCollection Filters
		{
			get { return Children(ref _filters); }
		}

		internal AdhocOutputColCollection Columns
		{
			get { return Children(ref _columns); }
		}

		/// <summary>A child collection of the report, made and (for a saved report) loaded when first asked for.</summary>
		private T Children<T>(ref T children) where T : class, IReportChildren, new()
		{
			// Made once per cached field; Attach loads the rows only for a report that is already
			// saved.
			if (children == null)
			{
				children = new T();
				children.Attach(this);
			}
			return children;
		}

		/// <summary>The generic component of the report table (its map and columns); null without a known table.</summary>
		internal TableComponent Table
		{
			get
			{
				string moniker = (TableMoniker ?? "").Trim();
				// The lookup is cached by trimmed moniker. The field starts null, so even an empty
				// moniker sets _table on the first read.
				if (moniker != _tableMoniker)
				{
					_tableMoniker = moniker;
					_table = moniker.Length > 0 ? TableComponent.FromMoniker(moniker, CurrentUser) : null;
					// A null or DBNull scalar becomes "", which ShortMoniker treats as an unknown
					// name.
					_tableName = _table == null ? null : Convert.ToString(Db.Scalar("SELECT t.NAME FROM MDTABLE t JOIN PRODUCTFAMILY f ON f.PRODUCTFAMILYKEY = t.PRODUCTFAMILYKEY"
						+ " WHERE f.NAME = @p0 COLLATE NOCASE AND t.COMMONID = @p1 COLLATE NOCASE", _table.ComponentMap.Product, _table.ComponentMap.CommonID), CultureInfo.InvariantCulture);
				}
				return _table;
			}
		}

		/// <summary>
		/// The report of ReportName in the category of ReportCategory (case-insensitive); at the top level, the current user's
		/// private report of that name.
		/// </summary>
		public override Result Load()
		{
			List<object> args = new List<object>();
			// A category key above 1 means a public report in that category; the top level holds
			// only private reports.
			string where = SameName(CategoryKey > 1 ? ReportScope.Public : ReportScope.Private, args);
			return LoadWhere(where, args.ToArray());
		}

		public override Result Clear()
		{
			Forget();
			return base.Clear();
		}

		/// <summary>Inserts the report (AddedBy = the current user) with its columns and filters.</summary>
		public override Result Add(SqliteConnection c, SqliteTransaction t)
		{
			// Set before base.Add so the owner is written with the insert.
			Set("AddedBy", UserName);
			Result outcome = base.Add(c, t);
			// Children are saved only after the insert, because they take the new ReportKey.
			return outcome.IsSuccess ? outcome + SaveChildren(c, t) : outcome;
		}

		/// <summary>Updates (or inserts) the report with its columns and filters.</summary>
		public override Result Update(SqliteConnection c, SqliteTransaction t)
		{
			// Key 1 is the dummy row, so a report with key 1 or below has never been saved and is
			// inserted.
			if (IsNew || ReportKey <= 1)
			{
				return Add(c, t);
			}
			Result outcome = base.Update(c, t);
			// No row updated means the report was deleted after it was loaded.
			if (outcome.IsNoDataFound)
			{
				return new Result(Source, -1, ResultSeverity.Error, "The report " + ReportName + " no longer exists.");
			}
			return outcome.IsSuccess ? outcome + SaveChildren(c, t) : outcome;
		}

		/// <summary>Deletes the report with its columns and filters.</summary>
		public override Result Delete(SqliteConnection c, SqliteTransaction t)
		{
			if (!IsNew)
			{
				// Children go before the report row; keys above 1 leave the dummy rows in place.
				Db.Execute(c, t, "DELETE FROM ADHOCREPORTFILTER WHERE RPTKEY = @p0 AND FLTKEY > 1", ReportKey);
				Db.Execute(c, t, "DELETE FROM ADHOCOUTPUTCOL WHERE RPTKEY = @p0 AND COLKEY > 1", ReportKey);
			}
			Result outcome = base.Delete(c, t);
			// Dropped so the next read makes empty collections instead of showing deleted rows.
			_filters = null;
			_columns = null;
			return outcome;
		}

		/// <summary>
		/// In one transaction: inserts or updates the report, its columns and filters, and deletes the listed filters and
		/// columns of this report that were saved before. Refused (Error) while the report cannot be run or its name is
		/// missing or taken. On failure the transaction is rolled back and the report stays as it was.
		/// </summary>
		public Result SaveReportInternal(List<IComponent> deletedComponents)
		{
			Result outcome = CheckSave();
			if (outcome != Result.Success)
			{
				return new Result(Source, -1, ResultSeverity.Error, outcome.Message);
			}
			// Read before Update, because Add assigns the real key.
			bool wasNew = IsNew || ReportKey <= 1;
			// Dummy keys of new children are recorded now, since saving gives them real keys that
			// the rollback removes.
			Dictionary<Component, int> newChildren = new Dictionary<Component, int>();
			foreach (Component child in Filters.Cast<Component>().Concat(Columns))
			{
				if (child.IsNew)
				{
					newChildren[child] = child.PrimaryKey;
				}
			}
			using (SqliteConnection c = Db.Open())
			{
				SqliteTransaction t = c.BeginTransaction();
				try
				{
					outcome = Update(c, t);
					if (outcome.IsSuccess)
					{
						outcome = outcome + DeleteChildren(c, t, deletedComponents);
					}
					if (outcome.IsSuccess)
					{
						t.Commit();
						// Marked clean only after the commit succeeds.
						SetClean();
						return outcome;
					}
				}
				catch (Exception e)
				{
					outcome = new Result(Source, -1, ResultSeverity.Error, e);
				}
				// Reached on a failed result or an exception; success returns inside the try.
				t.Rollback();
			}
			// the rows written are gone: make the report and its new children new again (with their dummy keys)
			if (wasNew)
			{
				// Back to the dummy key, so the next save inserts again.
				ReportKey = 1;
			}
			// The fields are passed, not Filters or Columns, so a collection that was never read
			// is not created.
			Renew(_filters, newChildren);
			Renew(_columns, newChildren);
			return outcome;
		}

		/// <summary>
		/// Warnings unless the report can run: a table is chosen, it has an output column, every column and filter names a
		/// property of the table, every filter has a condition, a value when the condition needs one, a value that fits the
		/// property's type, and the brackets match.
		/// </summary>
		public Result ValidateReportRun()
		{
			if (string.IsNullOrWhiteSpace(TableMoniker))
			{
				return Warning("Select the Business Item the report is based on.");
			}
			if (Table == null)
			{
				return Warning("The Business Item " + TableMoniker + " is not known.");
			}
			Result outcome = Result.Success;
			if (Columns.Count == 0)
			{
				outcome += Warning("Add at least one output column to the report.");
			}
			foreach (AdhocOutputCol col in Columns)
			{
				if (FindColumn(col.PropertyName) == null)
				{
					outcome += Warning(Unknown("Output column", col.DisplayOrder, col.PropertyName));
				}
			}
			// Grouping1 and 2 each open a bracket, Grouping3 and 4 each close one. Filters (")"),
			// ("(") give depth -1 then 0: the total balances, but the ")" comes first, so they are
			// reported.
			int depth = 0;
			bool unbalanced = false;
			foreach (AdhocReportFilter filter in OrderedFilters())
			{
				ColumnInfo column = FindColumn(filter.PropertyName);
				if (column == null)
				{
					outcome += Warning(Unknown("Filter", filter.FilterOrder, filter.PropertyName));
				}
				else if (filter.Condition == AdhocCondition.None)
				{
					outcome += Warning("Filter on " + filter.PropertyName + ": select a condition.");
				}
				else if (filter.NeedsValue && string.IsNullOrWhiteSpace(filter.PropertyValue))
				{
					outcome += Warning("Filter on " + filter.PropertyName + ": enter a value.");
				}
				else
				{
					Result check = filter.CheckType(column.ColumnType);
					// The value is checked only when the filter fits the column type.
					outcome += check != Result.Success ? check : filter.CheckValue(column.ColumnType);
				}
				depth += (filter.Grouping1 ? 1 : 0) + (filter.Grouping2 ? 1 : 0);
				depth -= (filter.Grouping3 ? 1 : 0) + (filter.Grouping4 ? 1 : 0);
				unbalanced = unbalanced || depth < 0;
			}
			if (unbalanced || depth != 0)
			{
				outcome += Warning("The brackets of the filters do not match: every '(' needs a ')' in the same or a later filter.");
			}
			return outcome;
		}

		/// <summary>
		/// Runs the report when ValidateReportRun has nothing to say: one table whose columns are named by their database
		/// column and captioned by their bind "CommonID.Property"; the table's key column comes first when its ID column is
		/// an output column and the key column is not.
		/// </summary>
		public Result RunReport(ref DataSetPager result)
		{
			Result outcome = ValidateReportRun();
			if (outcome != Result.Success)
			{
				return outcome;
			}
			try
			{
				string sql;
				List<object> args;
				List<ColumnInfo> columns;
				outcome = BuildQuery(out sql, out args, out columns);
				if (outcome != Result.Success)
				{
					return outcome;
				}
				DataTable rows = Db.Query(sql, args.ToArray());
				DataTablePager table = new DataTablePager(Table.ComponentMap.CommonID);
				foreach (ColumnInfo info in columns)
				{
					string name = info.Column;
					// Repeated database names get a number: a second NAME becomes NAME2, a third
					// NAME3.
					for (int n = 2; table.Columns.Contains(name); n++)
					{
						name = info.Column + n.ToString(CultureInfo.InvariantCulture);
					}
					table.Columns.Add(name, AdhocTypes.TypeOf(info.ColumnType)).Caption = Table.ComponentMap.CommonID + "." + info.Property;
				}
				foreach (DataRow row in rows.Rows)
				{
					object[] values = new object[columns.Count];
					for (int i = 0; i < values.Length; i++)
					{
						// Cells are matched by position; the SELECT lists the columns in the same
						// order as the table.
						values[i] = TypedValue(row[i], table.Columns[i].DataType);
					}
					table.Rows.Add(values);
				}
				// Marks the filled rows as unchanged.
				table.AcceptChanges();
				result = new DataSetPager(table);
			}
			catch (Exception e)
			{
				outcome = new Result(Source, -1, ResultSeverity.Error, e);
			}
			return outcome;
		}

		/// <summary>What the result zooms to: the table's moniker when it has an ID and a key column, else null.</summary>
		public object AssociatedData()
		{
			TableComponent table = Table;
			// Zooming needs both a key column and an ID property.
			if (table == null || table.ComponentMap.Key == null || table.ComponentMap.Properties.Find(p => p.IsId) == null)
			{
				return null;
			}
			return TableMoniker.Trim();
		}

		/// <summary>Whether an output column is the table's key column (key) or its ID column (!key).</summary>
		internal bool ColumnSelected(bool key)
		{
			TableComponent table = Table;
			// The ID column is the first property with IsId.
			PropertyMap wanted = table == null ? null : key ? table.ComponentMap.Key : table.ComponentMap.Properties.Find(p => p.IsId);
			if (wanted == null)
			{
				return false;
			}
			foreach (AdhocOutputCol col in Columns)
			{
				ColumnInfo info = FindColumn(col.PropertyName);
				// Compared by database column, ignoring case, because different binds can name the
				// same column.
				if (info != null && string.Equals(info.Column, wanted.Column, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		protected override void SyncReferences()
		{
			if (_category != null)
			{
				// Writes the key of the category object back to the field, at least 1.
				Set("ReportCategory", Math.Max(1, _category.ReportCategoryKey));
			}
		}

		protected override void OnLoaded(DataRow row)
		{
			// Cached category and children belong to the previous row, so they are rebuilt on the
			// next read.
			Forget();
		}

		/// <summary>SELECT [DISTINCT] columns FROM table WHERE (not the dummy row) AND (filters) ORDER BY sorted columns.</summary>
		private Result BuildQuery(out string sql, out List<object> args, out List<ColumnInfo> columns)
		{
			sql = "";
			args = new List<object>();
			columns = new List<ColumnInfo>();
			TableComponent table = Table;
			if (table == null)
			{
				return Warning(string.IsNullOrWhiteSpace(TableMoniker) ? "Select the Business Item the report is based on." : "The Business Item " + TableMoniker + " is not known.");
			}
			List<string> sort = new List<string>();
			// ORDER BY follows display order; there is no separate sort order.
			foreach (AdhocOutputCol col in Columns.OrderBy(c => c.DisplayOrder))
			{
				ColumnInfo info = FindColumn(col.PropertyName);
				if (info == null)
				{
					return Warning(Unknown("Output column", col.DisplayOrder, col.PropertyName));
				}
				columns.Add(info);
				// Only an exact "Y" sorts.
				if (col.SortColumn == "Y")
				{
					sort.Add(info.Column);
				}
			}
			if (columns.Count == 0)
			{
				return Warning("Add at least one output column to the report.");
			}
			ColumnInfo key = table.ComponentMap.Key == null ? null : table.Columns.Find(c => c.Column == table.ComponentMap.Key.Column);
			// The key is added so rows can be zoomed by key; this also adds a column to the
			// output.
			if (key != null && ColumnSelected(false) && !ColumnSelected(true))
			{
				columns.Insert(0, key);
			}
			StringBuilder text = new StringBuilder("SELECT ");
			text.Append(Distinct ? "DISTINCT " : "").Append(string.Join(", ", columns.Select(c => c.Column))).Append(" FROM ").Append(table.ComponentMap.Table);
			List<AdhocReportFilter> filters = OrderedFilters();
			StringBuilder where = new StringBuilder();
			for (int i = 0; i < filters.Count; i++)
			{
				AdhocReportFilter filter = filters[i];
				ColumnInfo info = FindColumn(filter.PropertyName);
				if (info == null)
				{
					return Warning(Unknown("Filter", filter.FilterOrder, filter.PropertyName));
				}
				where.Append(filter.Grouping1 ? "(" : "").Append(filter.Grouping2 ? "(" : "");
				where.Append(filter.ToSql(info.Column, info.ColumnType, args));
				where.Append(filter.Grouping3 ? ")" : "").Append(filter.Grouping4 ? ")" : "");
				// The connector of a filter joins it to the next one; the last filter's connector
				// is ignored.
				if (i < filters.Count - 1)
				{
					where.Append(filter.Concatinator == Concatinator.Or ? " OR " : " AND ");
				}
			}
			// The filters stay in brackets so an OR cannot escape the dummy-row test: "A OR B"
			// becomes "KEY > 1 AND (A OR B)".
			if (key != null)
			{
				// row 1 of a business table is its dummy row
				text.Append(" WHERE ").Append(key.Column).Append(" > 1");
				if (where.Length > 0)
				{
					text.Append(" AND (").Append(where).Append(")");
				}
			}
			else if (where.Length > 0)
			{
				text.Append(" WHERE ").Append(where);
			}
			if (sort.Count > 0)
			{
				text.Append(" ORDER BY ").Append(string.Join(", ", sort));
			}
			sql = text.ToString();
			return Result.Success;
		}

		/// <summary>The column of the report table named by a bind "CommonID.Property" (or just "Property").</summary>
		private ColumnInfo FindColumn(string property)
		{
			TableComponent table = Table;
			string name = (property ?? "").Trim();
			if (table == null || name.Length == 0)
			{
				return null;
			}
			string prefix = table.ComponentMap.CommonID + ".";
			// With CommonID "Emp", "emp.Name" and "Name" both look up "Name".
			if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
			{
				name = name.Substring(prefix.Length);
			}
			return table.Columns.Find(c => string.Equals(c.Property, name, StringComparison.OrdinalIgnoreCase));
		}

		private List<AdhocReportFilter> OrderedFilters()
		{
			return Filters.OrderBy(f => f.FilterOrder).ToList();
		}

		/// <summary>Why a report cannot be saved (Result.Success when it can).</summary>
		private Result CheckSave()
		{
			Result outcome = ValidateReportRun();
			string name = (ReportName ?? "").Trim();
			if (name.Length == 0)
			{
				outcome += Warning("Enter a name for the report.");
			}
			else
			{
				List<object> args = new List<object>();
				// The number comes after the parameters of SameName, so it is @p2. The report is
				// excluded so it does not clash with itself.
				string where = SameName(ReportScope, args) + " AND RPTKEY <> @p" + args.Count.ToString(CultureInfo.InvariantCulture);
				// A new report passes the dummy key 1, which the select already excludes.
				args.Add(IsNew ? 1 : ReportKey);
				// Counted through Map.SelectSql, so the dummy row never counts as a taken name.
				if (Convert.ToInt64(Db.Scalar("SELECT COUNT(*) FROM (" + Map.SelectSql + ") WHERE " + where, args.ToArray())) > 0)
				{
					outcome += Warning("Report " + name + " already exists.");
				}
			}
			// A public report needs a real category; key 1 is the top level.
			if (ReportScope == ReportScope.Public && CategoryKey <= 1)
			{
				outcome += Warning("Choose a category for the public report.");
			}
			return outcome;
		}

		/// <summary>Reports of the same name: public ones in the same category, or private ones of the same owner.</summary>
		private string SameName(ReportScope scope, List<object> args)
		{
			args.Add((ReportName ?? "").Trim());
			if (scope == ReportScope.Public)
			{
				args.Add(CategoryKey);
				return "RPTNAME = @p0 COLLATE NOCASE AND RPTPUBLIC = 1 AND RPTCATKEY = @p1";
			}
			// The owner stays the one who added the report, even when another user saves it. A new
			// report, or one with no owner, takes the current user.
			args.Add(IsNew || string.IsNullOrEmpty(AddedBy) ? UserName : AddedBy);
			return "RPTNAME = @p0 COLLATE NOCASE AND RPTPUBLIC = 0 AND RPTADDEDBY = @p1 COLLATE NOCASE";
		}

		private Result SaveChildren(SqliteConnection c, SqliteTransaction t)
		{
			Result outcome = Result.Success;
			// Uses the fields, so children that were never read are neither loaded nor saved.
			IEnumerable<Component> children = (_filters ?? Enumerable.Empty<Component>()).Concat(_columns ?? Enumerable.Empty<Component>());
			foreach (Component child in children)
			{
				// Every child gets the report key before its update, including new children of a
				// report just inserted.
				child.SetProperty("AdHocReport", ReportKey);
				outcome += child.Update(c, t);
			}
			return outcome;
		}

		/// <summary>Deletes the listed filters and columns that belong to this report and were saved before.</summary>
		private Result DeleteChildren(SqliteConnection c, SqliteTransaction t, List<IComponent> deleted)
		{
			foreach (IComponent item in deleted ?? new List<IComponent>())
			{
				Component child = item as Component;
				// Only saved children of this report with real keys are deleted; anything else in
				// the list is ignored, and the result is always Success.
				bool mine = (child is AdhocReportFilter || child is AdhocOutputCol) && !child.IsNew && child.PrimaryKey > 1
					&& Converter.CastToInt(child.GetProperty("AdHocReport")) == ReportKey;
				if (mine)
				{
					Db.Execute(c, t, "DELETE FROM " + child.ComponentMap.Table + " WHERE " + child.ComponentMap.Key.Column + " = @p0", child.PrimaryKey);
				}
			}
			return Result.Success;
		}

		/// <summary>Replaces the children that were new before a failed save by new copies with their dummy keys.</summary>
		private static void Renew<T>(ComponentCollection<T> items, Dictionary<Component, int> wereNew) where T : Component
		{
			if (items == null)
			{
				return;
			}
			// The list is rebuilt in its old order. Each child that was new is replaced by a clone
			// that takes the key it had before the save.
			List<T> all = items.ToList();
			items.Clear();
			foreach (T item in all)
			{
				int key;
				if (wereNew.TryGetValue(item, out key))
				{
					IComponent copy = null;
					item.Clone(null, ref copy, false);
					((T)copy).PrimaryKey = key;
					items.Add((T)copy);
				}
				else
				{
					items.Add(item);
				}
			}
		}

		private int CategoryKey
		{
			// The category object wins over the stored field; the result is always at least 1.
			get { return _category != null ? Math.Max(1, _category.ReportCategoryKey) : Math.Max(1, Get<int>("ReportCategory")); }
		}

		private string UserName
		{
			get
			{
				// Falls back to the server's user; "" when there is none.
				IAccessUser user = CurrentUser ?? ServerApplication.CurrentUser;
				return user != null ? user.UserName : "";
			}
		}

		private void Forget()
		{
			_category = null;
			_filters = null;
			_columns = null;
		}

		private static string Unknown(string what, int order, string property)
		{
			if (string.IsNullOrWhiteSpace(property))
			{
				return what + " " + order.ToString(CultureInfo.InvariantCulture) + ": select a property.";
			}
			return what + " " + order.ToString(CultureInfo.InvariantCulture) + ": " + property.Trim() + " is not a property of the Business Item.";
		}

		private static Result Warning(string message)
		{
			return new Result(Source, -1, ResultSeverity.Warning, message);
		}

		private static object TypedValue(object value, Type type)
		{
			try
			{
				// A value that cannot be converted becomes an empty cell rather than failing the
				// run.
				return value == null || value is DBNull ? DBNull.Value : ValueConverter.To(value, type);
			}
			catch (Exception)
			{
				return DBNull.Value;
			}
		}

		/// <summary>A value as SQL text: strings quoted, dates as 'yyyy-MM-dd HH:mm:ss', numbers invariant.</summary>
		private static string Literal(object value)
		{
			object v = SqlBuilder.DbValue(value);
			if (v is DBNull)
			{
				return "NULL";
			}
			if (v is string)
			{
				// Quotes are doubled: it's becomes 'it''s'.
				return "'" + ((string)v).Replace("'", "''") + "'";
			}
			if (v is double)
			{
				// "R" keeps the double's full precision.
				return ((double)v).ToString("R", CultureInfo.InvariantCulture);
			}
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		private static ComponentMap CreateMap()
		{
			ComponentMap map = new ComponentMap("Core.Reporting", "AdhocReport", "ADHOCREPORT")
				.Add("ReportKey", "RPTKEY", typeof(int), true)
				.Add("ReportName", "RPTNAME", typeof(string), false, true)
				.Add("Description", "RPTDESC", typeof(string))
				.Add("Distinct", "RPTDISTINCT", typeof(bool))
				.Add("ReportScope", "RPTPUBLIC", typeof(ReportScope))
				.Add("TableMoniker", "RPTMONIKER", typeof(string))
				.Add("ReportCategory", "RPTCATKEY", typeof(int))
				.Add("AddedBy", "RPTADDEDBY", typeof(string));
			// the report search gives RPTPUBLIC and the category name CATNAME; row 1 is the dummy row
			map.SelectSql = "SELECT r.*, c.CATNAME FROM ADHOCREPORT r LEFT JOIN ADHOCREPORTCATEGORY c ON c.CATKEY = r.RPTCATKEY WHERE r.RPTKEY > 1";
			return map;
		}
	}

	/// <summary>Reports by name: of one category (ReportCategory), or a user's private / a category's public ones (LoadMyReports).</summary>
	public class AdhocReportCollection : ComponentCollection<AdhocReport>, IAdhocReportCollection
	{
		private int _category;

		public AdhocReportCollection()
		{
			SetOrderBy("ReportName", OrderByDirection.Ascending);
		}

		/// <summary>The category key that Load uses; 0 = every report.</summary>
		public int ReportCategory
		{
			get { return _category; }
			set { _category = value; }
		}

		public Result Load()
		{
			// Category 0 or below loads every report.
			return _category > 0 ? LoadWhere("RPTCATKEY = @p0", _category) : LoadWhere(null);
		}

		/// <summary>Private: the current user's private reports. Public: the public reports of the category (1 = the top level).</summary>
		public Result LoadMyReports(ReportScope scope, int categoryKey)
		{
			if (scope == ReportScope.Public)
			{
				return LoadWhere("RPTPUBLIC = @p0 AND RPTCATKEY = @p1", (int)ReportScope.Public, categoryKey);
			}
			IAccessUser user = CurrentUser ?? ServerApplication.CurrentUser;
			return LoadWhere("RPTPUBLIC = @p0 AND RPTADDEDBY = @p1 COLLATE NOCASE", (int)ReportScope.Private, user != null ? user.UserName : "");
		}
	}

	/// <summary>The filters or output columns of one report (rows of RPTKEY), in their order property.</summary>
	internal interface IReportChildren
	{
		void Attach(AdhocReport report);
	}

	public abstract class ReportChildren<T> : ComponentCollection<T>, IReportChildren where T : Component
	{
		protected ReportChildren(string orderProperty)
		{
			SetOrderBy(orderProperty, OrderByDirection.Ascending);
		}

		internal AdhocReport Report { get; private set; }

		void IReportChildren.Attach(AdhocReport report)
		{
			CurrentUser = report.CurrentUser;
			Report = report;
			// Reports that are new or have a key of 1 or below start with empty children.
			if (!report.IsNew && report.ReportKey > 1)
			{
				Load();
			}
		}

		/// <summary>The saved rows of the report.</summary>
		public Result Load()
		{
			return LoadWhere("RPTKEY = @p0", Report != null ? Report.ReportKey : 0);
		}
	}
}
