/*
 * Maps one ADHOCVALUE row to a component through a ComponentMap built once for the type. Code and
 * Description read and write through the base Get and Set by property name, which the map ties to
 * the CODE and DESCRIPTION columns.
 */
using Welririx.Core.Business;

namespace Welririx.Core.Reporting
{
	/// <summary>A value offered by the filter value popup (table ADHOCVALUE): Code is the value, Description its meaning.</summary>
	public class AdhocValue : Component
	{
		private static readonly ComponentMap _map = CreateMap();

		protected override ComponentMap Map
		{
			get { return _map; }
		}

		public string Code
		{
			get { return Get<string>("Code"); }
			set { Set("Code", value); }
		}

		public string Description
		{
			get { return Get<string>("Description"); }
			set { Set("Description", value); }
		}

		private static ComponentMap CreateMap()
		{
			ComponentMap map = new ComponentMap("Core.Reporting", "AdhocValue", "ADHOCVALUE")
				.Add("AdhocValueKey", "ADHOCVALUEKEY", typeof(int), true)
				.Add("Code", "CODE", typeof(string), false, true)
				.Add("Description", "DESCRIPTION", typeof(string));
			// Rows whose ADHOCVALUEKEY is 0 or 1 are left out by this query.
			map.SelectSql = "SELECT * FROM ADHOCVALUE WHERE ADHOCVALUEKEY > 1";
			return map;
		}
	}
}
