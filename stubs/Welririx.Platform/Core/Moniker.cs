// Stand-in for the Welririx platform: table monikers "Owner.Family.CommonID". Not the real product.
using System;

namespace Welririx.Core
{
    [Serializable]
    public class Moniker
    {
        public Moniker()
        {
        }

        public Moniker(string monikerName)
        {
            MonikerName = monikerName;
        }

        public string MonikerName { get; set; }

        public string Owner { get; set; }

        public string FamilyName { get; set; }

        public string CommonID { get; set; }

        public string TableName { get; set; }

        public string DbTable { get; set; }

        public int TableKey { get; set; }

        public static string GetFamilyName(string moniker)
        {
            if (string.IsNullOrEmpty(moniker))
            {
                return "";
            }
            int first = moniker.IndexOf('.');
            int last = moniker.LastIndexOf('.');
            if (first < 0 || last <= first)
            {
                return "";
            }
            return moniker.Substring(first + 1, last - first - 1);
        }

        public static string GetOwner(string moniker)
        {
            int first = string.IsNullOrEmpty(moniker) ? -1 : moniker.IndexOf('.');
            return first < 0 ? "" : moniker.Substring(0, first);
        }

        public static string GetCommonID(string moniker)
        {
            int last = string.IsNullOrEmpty(moniker) ? -1 : moniker.LastIndexOf('.');
            return last < 0 ? (moniker ?? "") : moniker.Substring(last + 1);
        }

        public override string ToString()
        {
            return MonikerName ?? "";
        }
    }
}
