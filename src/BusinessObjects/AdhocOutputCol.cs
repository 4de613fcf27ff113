using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.Reporting
{
	/// <summary>An output column of a report (table ADHOCOUTPUTCOL), shown in DisplayOrder; SortColumn "Y" sorts the result by it.</summary>
	public class AdhocOutputCol : Component, IAdhocOutputCol
	{
		private static readonly ComponentMap _map = CreateMap();

		protected override ComponentMap Map
		{
			get { return _map; }
		}

		public int ReportOutputColKey
		{
			get { return Get<int>("ReportOutputColKey"); }
			set { Set("ReportOutputColKey", value); }
		}

		/// <summary>The bind "CommonID.Property" of the report table's property.</summary>
		public string PropertyName
		{
			get { return Get<string>("PropertyName"); }
			set { Set("PropertyName", value); }
		}

		public string DisplayName
		{
			get { return Get<string>("DisplayName"); }
			set { Set("DisplayName", value); }
		}

		public int DisplayOrder
		{
			get { return Get<int>("DisplayOrder"); }
			set { Set("DisplayOrder", value); }
		}

		/// <summary>"Y" or "N" (a posted "on", "true" or "1" counts as "Y").</summary>
		public string SortColumn
		{
			get { return (bool)ValueConverter.To(Get<string>("SortColumn"), typeof(bool)) ? "Y" : "N"; }
			set { Set("SortColumn", (bool)ValueConverter.To(value ?? "", typeof(bool)) ? "Y" : "N"); }
		}

		protected override void SyncReferences()
		{
			Set("SortColumn", SortColumn);
		}

		private static ComponentMap CreateMap()
		{
			ComponentMap map = new ComponentMap("Core.Reporting", "AdhocOutputCol", "ADHOCOUTPUTCOL")
				.Add("ReportOutputColKey", "COLKEY", typeof(int), true)
				.Add("AdHocReport", "RPTKEY", typeof(int))
				.Add("PropertyName", "COLPROPERTY", typeof(string), false, true)
				.Add("DisplayName", "COLDISPLAYNAME", typeof(string))
				.Add("DisplayOrder", "COLORDER", typeof(int))
				.Add("SortColumn", "COLSORT", typeof(string));
			map.SelectSql = "SELECT * FROM ADHOCOUTPUTCOL WHERE COLKEY > 1";
			return map;
		}
	}

	/// <summary>The output columns of a report, in DisplayOrder.</summary>
	public class AdhocOutputColCollection : ReportChildren<AdhocOutputCol>, IAdhocOutputColCollection
	{
		public AdhocOutputColCollection() : base("DisplayOrder")
		{
		}

		IAdhocOutputCol IAdhocOutputColCollection.this[int index]
		{
			get { return this[index]; }
		}

		Result IAdhocOutputColCollection.Add(IAdhocOutputCol column)
		{
			return Add((AdhocOutputCol)column);
		}

		/// <summary>Whether the report table's ID column (MDCOLUMN.ISID) is one of the columns.</summary>
		public bool IdColumnSelected()
		{
			return Report != null && Report.ColumnSelected(false);
		}

		/// <summary>Whether the report table's key column (MDCOLUMN.ISKEY) is one of the columns.</summary>
		public bool KeyColumnSelected()
		{
			return Report != null && Report.ColumnSelected(true);
		}
	}
}
