using System;
using System.Collections.Generic;
using System.Globalization;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.Reporting
{
	/// <summary>
	/// A filter of a report (table ADHOCREPORTFILTER): "PropertyName Condition PropertyValue", joined to the next filter by
	/// Concatinator; Grouping1/Grouping2 open a bracket before it, Grouping3/Grouping4 close one after it.
	/// Values: IsBetween takes two values separated by a comma ("10,20"); DaysBeyond and IsMultipleOf a whole number;
	/// dates as yyyy-MM-dd (or yyyy-MM-dd HH:mm), numbers with a point as decimal separator.
	/// </summary>
	public class AdhocReportFilter : Component, IAdhocReportFilter
	{
		/// <summary>
		/// Built once per type and shared by every filter instance.
		/// </summary>
		private static readonly ComponentMap _map = CreateMap();

		protected override ComponentMap Map
		{
			get { return _map; }
		}

		public int ReportFilterKey
		{
			get { return Get<int>("ReportFilterKey"); }
			set { Set("ReportFilterKey", value); }
		}

		/// <summary>The bind "CommonID.Property" of the report table's property.</summary>
		public string PropertyName
		{
			get { return Get<string>("PropertyName"); }
			set { Set("PropertyName", value); }
		}

		public AdhocCondition Condition
		{
			get { return Get<AdhocCondition>("Condition"); }
			set { Set("Condition", value); }
		}

		public string PropertyValue
		{
			get { return Get<string>("PropertyValue"); }
			set { Set("PropertyValue", value); }
		}

		public Concatinator Concatinator
		{
			get { return Get<Concatinator>("Concatinator"); }
			set { Set("Concatinator", value); }
		}

		public bool Grouping1
		{
			get { return Get<bool>("Grouping1"); }
			set { Set("Grouping1", value); }
		}

		public bool Grouping2
		{
			get { return Get<bool>("Grouping2"); }
			set { Set("Grouping2", value); }
		}

		public bool Grouping3
		{
			get { return Get<bool>("Grouping3"); }
			set { Set("Grouping3", value); }
		}

		public bool Grouping4
		{
			get { return Get<bool>("Grouping4"); }
			set { Set("Grouping4", value); }
		}

		/// <summary>The metadata type of the property: VARCHAR, LONGVARCHAR, LONGVARCHARSRCH, SHORT, CURRENCY, DECIMAL, FLOAT8, INTEGER or TIMESTAMP.</summary>
		public string ColumnType
		{
			get { return Get<string>("ColumnType"); }
			set { Set("ColumnType", value); }
		}

		public int FilterOrder
		{
			get { return Get<int>("FilterOrder"); }
			set { Set("FilterOrder", value); }
		}

		/// <summary>Warning when the property's ColumnType cannot be queried or the condition does not fit it.</summary>
		public Result CheckColumnType()
		{
			return CheckType(ColumnType);
		}

		/// <summary>Warning when the value does not fit the ColumnType and the condition (an empty value is not checked here).</summary>
		public Result ValidatePropertyValue()
		{
			return CheckValue(ColumnType);
		}

		/// <summary>
		/// Normalises the type first, so "varchar " and "VARCHAR" are treated the same; a null or
		/// blank type never passes the first test.
		/// </summary>
		internal Result CheckType(string columnType)
		{
			string type = AdhocTypes.Normal(columnType);
			if (!AdhocTypes.IsText(type) && !AdhocTypes.IsNumber(type) && type != AdhocTypes.Timestamp)
			{
				// An empty type gives the bare "cannot be queried." with no type named.
				return Warning("the property cannot be queried" + (type.Length > 0 ? " (type " + type + ")." : "."));
			}
			AdhocCondition cond = Condition;
			// Allows treats numbers and TIMESTAMP alike and lets IsMultipleOf through for both, so
			// a date column is refused it separately here.
			if (!AdhocTypes.Allows(AdhocTypes.IsText(type), cond) || (type == AdhocTypes.Timestamp && cond == AdhocCondition.IsMultipleOf))
			{
				string text = ServerApplication.EnumerationsConfig.GetEnumerationUtil(typeof(AdhocCondition)).GetDisplayText(cond);
				return Warning("the condition '" + text + "' cannot be used with a property of type " + type + ".");
			}
			return Result.Success;
		}

		internal Result CheckValue(string columnType)
		{
			// Conditions without a value, and blank values, always pass; whether a blank value is
			// acceptable is not decided here.
			if (!NeedsValue || string.IsNullOrWhiteSpace(PropertyValue))
			{
				return Result.Success;
			}
			object[] values;
			if (TryValues(AdhocTypes.Normal(columnType), out values))
			{
				return Result.Success;
			}
			// Reached only when TryValues fails; the wording depends on the condition, not on
			// which part was wrong.
			switch (Condition)
			{
				case AdhocCondition.IsBetween:
					return Warning("'is between' needs two " + AdhocTypes.Kind(columnType, true) + " separated by a comma, e.g. " + AdhocTypes.Example(columnType, true) + ".");
				case AdhocCondition.DaysBeyond:
					return Warning("enter a whole number of days.");
				case AdhocCondition.IsMultipleOf:
					return Warning("enter a whole number other than 0.");
				default:
					return Warning("'" + PropertyValue.Trim() + "' is not " + AdhocTypes.Kind(columnType, false) + ", e.g. " + AdhocTypes.Example(columnType, false) + ".");
			}
		}

		/// <summary>Whether the condition compares with a value (IsEmpty, IsNotEmpty and None do not).</summary>
		internal bool NeedsValue
		{
			get
			{
				AdhocCondition cond = Condition;
				return cond != AdhocCondition.IsEmpty && cond != AdhocCondition.IsNotEmpty && cond != AdhocCondition.None;
			}
		}

		/// <summary>The filter as SQL on column (of metadata type columnType); its values are added to args as @p0, @p1 ...</summary>
		internal string ToSql(string column, string columnType, List<object> args)
		{
			object[] v;
			string type = AdhocTypes.Normal(columnType);
			// The result is not checked: v always holds one element, or two for IsBetween, so the
			// indexing below stays in range.
			TryValues(type, out v);
			string c = column;
			// Only when every value is a DateTime at midnight: "2020-01-31" compares the column's
			// day, while "2020-01-31 08:00" compares the full column value.
			if (type == AdhocTypes.Timestamp && Array.TrueForAll(v, x => x is DateTime && ((DateTime)x).TimeOfDay == TimeSpan.Zero))
			{
				// a date without a time compares with the day of the column
				c = "date(" + column + ")";
				// date() yields yyyy-MM-dd text, so the values are turned back into text of the
				// same form for the comparison.
				v = Array.ConvertAll(v, x => (object)((DateTime)x).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			}
			switch (Condition)
			{
				case AdhocCondition.EqualTo:
					return c + " = " + Param(args, v[0]);
				case AdhocCondition.NotEqualTo:
					return c + " <> " + Param(args, v[0]);
				case AdhocCondition.IsBetween:
					return c + " BETWEEN " + Param(args, v[0]) + " AND " + Param(args, v[1]);
				case AdhocCondition.StartsWith:
					// Like escapes with a backslash, and ESCAPE names that same character;
					// changing one requires changing the other.
					return c + " LIKE " + Param(args, Like(v[0]) + "%") + " ESCAPE '\\'";
				case AdhocCondition.Contains:
					return c + " LIKE " + Param(args, "%" + Like(v[0]) + "%") + " ESCAPE '\\'";
				case AdhocCondition.EndsWith:
					return c + " LIKE " + Param(args, "%" + Like(v[0])) + " ESCAPE '\\'";
				case AdhocCondition.DaysBeyond:
					// Both sides are cut to whole days in local time, so with 7 a row matches when
					// its day is 8 or more days after today; 0 and negative counts are accepted.
					return "julianday(date(" + column + ")) - julianday(date('now', 'localtime')) > " + Param(args, v[0]);
				case AdhocCondition.LessThan:
					return c + " < " + Param(args, v[0]);
				case AdhocCondition.GreaterThan:
					return c + " > " + Param(args, v[0]);
				case AdhocCondition.LessThanOrEqualTo:
					return c + " <= " + Param(args, v[0]);
				case AdhocCondition.GreaterThanOrEqualTo:
					return c + " >= " + Param(args, v[0]);
				case AdhocCondition.IsEmpty:
					// Uses the column as is and adds no parameter, so args is left unchanged.
					return "(" + column + " IS NULL OR " + column + " = '')";
				case AdhocCondition.IsNotEmpty:
					return "(" + column + " IS NOT NULL AND " + column + " <> '')";
				case AdhocCondition.IsMultipleOf:
					return column + " % " + Param(args, v[0]) + " = 0";
				default:
					// None, and any other value, becomes an always-true clause, so the filter
					// still fits between its neighbours' brackets and concatenators.
					return "1 = 1";
			}
		}

		/// <summary>The value(s) typed for the condition: two for IsBetween, one otherwise; the raw text where they do not parse.</summary>
		private bool TryValues(string type, out object[] values)
		{
			// A null value is handled as an empty one.
			string text = (PropertyValue ?? "").Trim();
			AdhocCondition cond = Condition;
			if (cond == AdhocCondition.IsBetween)
			{
				string[] parts = text.Split(',');
				// Always two elements: "10" gives "10" and "", and "10,20,30" keeps only the first
				// two parts; both cases return false.
				values = new object[] { parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : "" };
				// && binds looser than &, so once the count and the first part pass, both TryParse
				// calls run and each part that parses is typed even when the other does not.
				return parts.Length == 2 && parts[0].Trim().Length > 0 && parts[1].Trim().Length > 0
					& AdhocTypes.TryParse(type, (string)values[0], out values[0]) & AdhocTypes.TryParse(type, (string)values[1], out values[1]);
			}
			values = new object[] { text };
			if (cond == AdhocCondition.DaysBeyond || cond == AdhocCondition.IsMultipleOf)
			{
				long n;
				bool whole = long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out n);
				if (whole)
				{
					values[0] = n;
				}
				// 0 is a valid day count but not a divisor.
				return whole && (n != 0 || cond == AdhocCondition.DaysBeyond);
			}
			// Pattern conditions keep the raw text for any column type.
			if (cond == AdhocCondition.StartsWith || cond == AdhocCondition.Contains || cond == AdhocCondition.EndsWith)
			{
				return true;
			}
			return AdhocTypes.TryParse(type, text, out values[0]);
		}

		private Result Warning(string message)
		{
			// A blank property name is reported as "the filter".
			string name = string.IsNullOrWhiteSpace(PropertyName) ? "the filter" : PropertyName.Trim();
			return new Result("Ad Hoc Reporting", -1, ResultSeverity.Warning, "Filter on " + name + ": " + message);
		}

		private static string Param(List<object> args, object value)
		{
			args.Add(value);
			// The name is the value's position in args, which is shared across filters: with two
			// values already present the next is "@p2".
			return "@p" + (args.Count - 1).ToString(CultureInfo.InvariantCulture);
		}

		private static string Like(object value)
		{
			// The backslash must be doubled first, or the backslashes added before % and _ would
			// be doubled as well: "5%_a\b" becomes "5\%\_a\\b".
			return Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
		}

		private static ComponentMap CreateMap()
		{
			ComponentMap map = new ComponentMap("Core.Reporting", "AdhocReportFilter", "ADHOCREPORTFILTER")
				.Add("ReportFilterKey", "FLTKEY", typeof(int), true)
				.Add("AdHocReport", "RPTKEY", typeof(int))
				.Add("PropertyName", "FLTPROPERTY", typeof(string), false, true)
				.Add("Condition", "FLTCONDITION", typeof(AdhocCondition))
				.Add("PropertyValue", "FLTVALUE", typeof(string))
				.Add("Concatinator", "FLTCONCAT", typeof(Concatinator))
				.Add("Grouping1", "FLTGROUP1", typeof(bool))
				.Add("Grouping2", "FLTGROUP2", typeof(bool))
				.Add("Grouping3", "FLTGROUP3", typeof(bool))
				.Add("Grouping4", "FLTGROUP4", typeof(bool))
				.Add("ColumnType", "FLTCOLTYPE", typeof(string))
				.Add("FilterOrder", "FLTORDER", typeof(int));
			map.SelectSql = "SELECT * FROM ADHOCREPORTFILTER WHERE FLTKEY > 1";
			return map;
		}
	}

	/// <summary>The filters of a report, in FilterOrder.</summary>
	public class AdhocReportFilterCollection : ReportChildren<AdhocReportFilter>, IAdhocReportFilterCollection
	{
		public AdhocReportFilterCollection() : base("FilterOrder")
		{
		}

		IAdhocReportFilter IAdhocReportFilterCollection.this[int index]
		{
			get { return this[index]; }
		}

		Result IAdhocReportFilterCollection.Add(IAdhocReportFilter filter)
		{
			// Any other implementation of the interface throws InvalidCastException here.
			return Add((AdhocReportFilter)filter);
		}
	}

	/// <summary>The column types a report can query, and their values.</summary>
	internal static class AdhocTypes
	{
		public const string Timestamp = "TIMESTAMP";

		public static string Normal(string columnType)
		{
			// Callers compare the result with upper-case names; null becomes "".
			return (columnType ?? "").Trim().ToUpperInvariant();
		}

		public static bool IsText(string type)
		{
			return type == "VARCHAR" || type == "LONGVARCHAR" || type == "LONGVARCHARSRCH";
		}

		/// <summary>Whether a condition is offered for a text column, or else for a number or date column (see AdhocCondition).</summary>
		public static bool Allows(bool text, AdhocCondition cond)
		{
			// && binds tighter than ||, so None is allowed for both kinds; the ranges depend on
			// the declaration order of AdhocCondition.
			return text
				? cond < AdhocCondition.IsMultipleOf && cond != AdhocCondition.DaysBeyond || cond == AdhocCondition.None
				: cond <= AdhocCondition.IsBetween || cond >= AdhocCondition.DaysBeyond || cond == AdhocCondition.None;
		}

		public static bool IsNumber(string type)
		{
			return IsWhole(type) || type == "CURRENCY" || type == "DECIMAL" || type == "FLOAT8";
		}

		public static bool IsWhole(string type)
		{
			return type == "SHORT" || type == "INTEGER";
		}

		/// <summary>The .NET type of a result column.</summary>
		public static Type TypeOf(string columnType)
		{
			string type = Normal(columnType);
			if (IsWhole(type))
			{
				// These are result column types; filter values are typed by TryParse as long or
				// double instead.
				return typeof(int);
			}
			if (IsNumber(type))
			{
				return typeof(decimal);
			}
			return type == Timestamp ? typeof(DateTime) : typeof(string);
		}

		/// <summary>Parses text as a value of the type: whole numbers as long, other numbers as double, TIMESTAMP as DateTime, else the text.</summary>
		public static bool TryParse(string type, string text, out object value)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			value = text;
			if (IsWhole(type))
			{
				long n;
				bool ok = long.TryParse(text, NumberStyles.Integer, inv, out n);
				value = ok ? (object)n : text;
				return ok;
			}
			if (IsNumber(type))
			{
				double d;
				bool ok = double.TryParse(text, NumberStyles.Float, inv, out d);
				value = ok ? (object)d : text;
				return ok;
			}
			if (type == Timestamp)
			{
				DateTime t;
				// The invariant culture is tried first, so yyyy-MM-dd always parses; other forms
				// such as "31/01/2020" depend on the server's current culture.
				bool ok = DateTime.TryParse(text, inv, DateTimeStyles.None, out t) || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out t);
				value = ok ? (object)t : text;
				return ok;
			}
			// Text columns accept any text unchanged.
			return true;
		}

		public static string Kind(string columnType, bool plural)
		{
			string type = Normal(columnType);
			string kind = IsWhole(type) ? "whole number" : IsNumber(type) ? "number" : type == Timestamp ? "date" : "value";
			// "INTEGER" with plural gives "whole numbers"; "DECIMAL" without gives "a number".
			return plural ? kind + "s" : "a " + kind;
		}

		public static string Example(string columnType, bool two)
		{
			string type = Normal(columnType);
			if (IsNumber(type))
			{
				return two ? "10,20" : IsWhole(type) ? "10" : "10.5";
			}
			if (type == Timestamp)
			{
				return two ? "2020-01-01,2020-12-31" : "2020-01-31";
			}
			return two ? "A,M" : "A";
		}
	}
}
