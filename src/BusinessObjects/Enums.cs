using System.ComponentModel;

namespace Welririx.Core.Reporting
{
	/// <summary>
	/// Who sees a report (stored in ADHOCREPORT.RPTPUBLIC): a private report only its owner, a public one everybody
	/// with the rights of its category. Personal is another name for Private.
	/// </summary>
	public enum ReportScope
	{
		[Description("Private")]
		Private = 0,
		/// <summary>
		/// Shares 0 with Private, so a stored 0 cannot tell the two names apart.
		/// </summary>
		[Description("Private")]
		Personal = 0,
		[Description("Public")]
		Public = 1
	}

	/// <summary>
	/// The condition of a report filter (stored as its number). The order is the one FilterConditionType relies on:
	/// text columns get the values before IsMultipleOf but DaysBeyond, numeric and TIMESTAMP columns the values up to
	/// IsBetween and from DaysBeyond; None (no condition chosen) is offered to both.
	/// Values: IsBetween takes two values separated by a comma ("a,b"); DaysBeyond and IsMultipleOf a whole number;
	/// IsEmpty, IsNotEmpty and None no value.
	/// </summary>
	public enum AdhocCondition
	{
		// text and numbers
		[Description("is equal to")]
		EqualTo,
		[Description("is not equal to")]
		NotEqualTo,

		/// <summary>
		/// The last value offered to every column type; Allows relies on IsBetween, DaysBeyond and
		/// IsMultipleOf keeping their positions.
		/// </summary>
		[Description("is between (a,b)")]
		IsBetween,

		// text only
		[Description("starts with")]
		StartsWith,
		[Description("contains")]
		Contains,
		[Description("ends with")]
		EndsWith,

		// numbers and dates
		[Description("is more than N days after today")]
		DaysBeyond,

		// text and numbers
		[Description("is less than")]
		LessThan,
		[Description("is greater than")]
		GreaterThan,
		[Description("is less than or equal to")]
		LessThanOrEqualTo,
		[Description("is greater than or equal to")]
		GreaterThanOrEqualTo,
		[Description("is empty")]
		IsEmpty,
		[Description("is not empty")]
		IsNotEmpty,

		// numbers only
		[Description("is a multiple of")]
		IsMultipleOf,

		/// <summary>
		/// Stored as a number, so new values must not be inserted above this one without updating
		/// saved filters.
		/// </summary>
		[Description("(no condition)")]
		None
	}
}
