/*
 * Declares the contracts for ad hoc reports, their categories, filters and output columns, and a
 * collection type for each. Most operations report their outcome through a Result. The report
 * reaches its filters and columns through ReportFilters and ReportColumns, and each collection
 * takes write-only paging settings alongside Load. AdhocOutputColCollection implements its
 * contract through explicit interface members that forward to its concrete ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Reporting
{
	public interface IAdhocReport : IComponent
	{
		int ReportKey { get; set; }
		string ReportName { get; set; }
		string ReportQuery { get; }
		string TableMoniker { get; set; }
		string ShortMoniker { get; }
		ReportScope ReportScope { get; set; }
		IAdhocReportCategory ReportCategory { get; set; }
		IAdhocReportFilterCollection ReportFilters { get; }
		IAdhocOutputColCollection ReportColumns { get; }
		Result Load();
		Result LoadByKey();
		Result Load<T>(Func<T, bool> predicate);
		Result Update();
		Result Clear();
		bool IsDirty();
		void SetClean();
		Result ValidateReportRun();
		/// <summary>
		/// The pager is passed by ref, so the run can hand back a different DataSetPager than the
		/// one the caller supplied.
		/// </summary>
		Result RunReport(ref DataSetPager result);
		object AssociatedData();
		Result SaveReportInternal(List<IComponent> deletedComponents);
		Result Clone(CloningRule rule, ref IComponent copy, bool flag);
	}

	public interface IAdhocReportCollection : IEnumerable
	{
		bool CollectionAutoPage { set; }
		int CollectionMaxRecords { set; }
		int ReportCategory { set; }
		Result Load();
		Result LoadMyReports(ReportScope scope, int categoryKey);
	}

	public interface IAdhocReportCategory : IComponent
	{
		int PrimaryKey { set; }
		int ReportCategoryKey { get; set; }
		string CategoryName { get; set; }
		IAdhocReportCategory Parent { get; }
		Result Load();
		Result LoadByKey();
		Result Add();
		Result Update();
		Result Clear();
		void RollBackTransaction();
		Result GetParentCategory(string categoryName, ref List<string> parents, ref bool isParent);
		string GetAccessPath(string accessName);
	}

	public interface IAdhocReportCategoryCollection : IEnumerable
	{
		bool CollectionAutoPage { set; }
		int CollectionMaxRecords { set; }
		int Parent { set; }
		Result Load();
	}

	public interface IAdhocReportFilter : IComponent
	{
		string PropertyName { get; set; }
		AdhocCondition Condition { get; set; }
		Concatinator Concatinator { get; set; }
		string ColumnType { get; set; }
		int FilterOrder { get; set; }
		int ReportFilterKey { get; set; }
		Result CheckColumnType();
		Result ValidatePropertyValue();
	}

	public interface IAdhocReportFilterCollection : IEnumerable
	{
		int Count { get; }
		IAdhocReportFilter this[int index] { get; }
		Result Add(IAdhocReportFilter filter);
		bool AutoPage { set; }
		void Clear();
		Result Load();
		Result SetOrderBy(string property, OrderByDirection direction);
	}

	public interface IAdhocOutputCol : IComponent
	{
		string PropertyName { get; set; }
		string DisplayName { get; set; }
		int DisplayOrder { get; set; }
		int ReportOutputColKey { get; set; }
		bool IsLoaded { get; }
	}

	public interface IAdhocOutputColCollection : IEnumerable
	{
		int Count { get; }
		IAdhocOutputCol this[int index] { get; }
		/// <summary>
		/// AdhocOutputColCollection casts the argument to AdhocOutputCol, so passing any other
		/// IAdhocOutputCol implementation throws InvalidCastException rather than returning a
		/// failed Result.
		/// </summary>
		Result Add(IAdhocOutputCol column);
		bool AutoPage { set; }
		int MaxRecords { set; }
		void Clear();
		Result Load();
		/// <summary>
		/// In AdhocOutputColCollection, both checks return false when the collection has no Report.
		/// Otherwise they ask the report, passing false for the ID column and true for the key
		/// column.
		/// </summary>
		bool IdColumnSelected();
		bool KeyColumnSelected();
		Result SetOrderBy(string property, OrderByDirection direction);
	}
}
