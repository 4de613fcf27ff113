// Stand-in for the Welririx platform: search applets (a grid "sGrid" of a component's search rows) and the system popup search. Not the real product.
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Search
{
	public abstract class SearchApplet : VisualApplet
	{
		public const string SearchGridId = "sGrid";

		internal override void Start()
		{
			Result r = SetDefaultValues();
			if (r != null && Welririx.UI.Web.Controls.Page.IsShown(r))
			{
				State.PendingResults.Add(r);
			}
		}

		protected virtual Result SetDefaultValues()
		{
			return Result.Success;
		}

		public virtual Result PerformSearch()
		{
			return PerformSearch(new DBOperativeCollection(), false);
		}

		public Result PerformSearch(DBOperativeCollection ops, bool flag)
		{
			Component comp = SearchComponent as Component;
			if (comp == null)
			{
				return new Result("Welririx.Search", -1, ResultSeverity.Error, "The search has no component to search.");
			}
			DataTablePager table;
			try
			{
				table = comp.Search(ops ?? new DBOperativeCollection());
			}
			catch (Exception ex)
			{
				return new Result("Welririx.Search", -1, ResultSeverity.Error, ex);
			}
			return LoadGridData(table, SearchGridState());
		}

		protected virtual Result LoadGridData(DataTablePager table, GridState gridState)
		{
			if (gridState == null)
			{
				return new Result("Welririx.Search", -1, ResultSeverity.Error, "No search grid.");
			}
			gridState.ClearColumns();
			if (table != null)
			{
				foreach (DataColumn dc in table.Columns)
				{
					string caption = string.IsNullOrEmpty(dc.Caption) ? dc.ColumnName : dc.Caption;
					gridState.Columns.Add(new GridColumn { ID = dc.ColumnName, Bind = caption, DisplayName = caption });
				}
			}
			IComponent comp = SearchComponent;
			if (comp != null && comp.KeyColumns != null && comp.KeyColumns.Count > 0)
			{
				gridState.KeyColumn = comp.KeyColumns[0].Column;
			}
			gridState.SelectedKeyText = null;
			return gridState.AddData(table, false);
		}

		protected IComponent SearchComponent
		{
			get
			{
				IDictionaryEnumerator e = (IDictionaryEnumerator)CompList.GetEnumerator();
				return e.MoveNext() ? e.Value as IComponent : null;
			}
		}

		protected GridState SearchGridState()
		{
			GridState gs = GetControlValueContaining(SearchGridId) as GridState;
			if (gs == null)
			{
				Grid grid = FindControl(SearchGridId) as Grid;
				gs = grid != null ? grid.State : null;
			}
			if (gs == null)
			{
				gs = new GridState();
				SetControlValue(SearchGridId, gs);
			}
			return gs;
		}
	}

	public class SystemPopupSearchApplet : SearchApplet
	{
		private const string BindStateId = "SystemPopupSearch.Bind";

		protected override string PageUrl
		{
			get { return PagePath + "/SystemPopupSearch.aspx"; }
		}

		public Result InitView(string componentClass, string bind)
		{
			IComponent comp = ServerApplication.NewComponent(componentClass, CurrentUser);
			if (comp == null)
			{
				return new Result("Welririx.Search", -1, ResultSeverity.Error, "Unknown component '" + componentClass + "'.");
			}
			comp.CollectionAutoPage = false;
			comp.CollectionMaxRecords = 0;
			CompList.Add("Search", comp);
			SaveStateValue(BindStateId, bind);
			return OpenModalWindow(PageUrl, 600, 500, "Search");
		}

		protected internal override Result InitialLoad()
		{
			return PerformSearch();
		}

		public Result OnSelect(params object[] args)
		{
			GridState gs = GetControlValueContaining(SearchGridId) as GridState;
			if (gs == null || gs.SelectedRows.Count == 0)
			{
				return new Result("Welririx.Search", -1, ResultSeverity.Warning, "Select a row.");
			}
			string bind = (string)GetStateValue(BindStateId);
			GridCell cell = gs.SelectedRows[0].Cells[bind ?? ""];
			object value = cell != null ? cell.Value : gs.SelectedKey;
			string target = State.ParentSourceId;
			return CloseToParent(parent => string.IsNullOrEmpty(target) ? Result.Success : parent.SetControlValue(target, value), new[] { value });
		}

		public Result OnCancel(params object[] args)
		{
			return CloseModalView(false);
		}
	}
}
