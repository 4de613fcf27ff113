// Stand-in for the Welririx platform: the generic component of a business table described by MDTABLE/MDCOLUMN (Welririx.Core.Business). Not the real product.
using System;
using System.Data;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    public class TableComponent : Component
    {
        private readonly ComponentMap _map;
        private readonly ColumnInfoList _columns;

        public TableComponent(string moniker, ComponentMap map, ColumnInfoList columns)
        {
            Moniker = moniker;
            _map = map;
            _columns = columns;
        }

        protected override ComponentMap Map
        {
            get { return _map; }
        }

        public string Moniker { get; private set; }

        public ColumnInfoList Columns
        {
            get { return _columns; }
        }

        protected override Component NewInstance()
        {
            return new TableComponent(Moniker, _map, _columns);
        }

        public static TableComponent FromMoniker(string moniker, IAccessUser user)
        {
            int first = moniker.IndexOf('.');
            int last = moniker.LastIndexOf('.');
            if (first <= 0 || last <= first + 1 || last == moniker.Length - 1)
            {
                return null;
            }
            try
            {
                DataTable t = Db.Query("SELECT t.TABLEKEY, t.COMMONID, t.DBTABLE, f.NAME AS FAMILYNAME FROM MDTABLE t JOIN PRODUCTFAMILY f ON f.PRODUCTFAMILYKEY = t.PRODUCTFAMILYKEY"
                    + " WHERE f.OWNER = @p0 COLLATE NOCASE AND f.NAME = @p1 COLLATE NOCASE AND t.COMMONID = @p2 COLLATE NOCASE",
                    moniker.Substring(0, first), moniker.Substring(first + 1, last - first - 1), moniker.Substring(last + 1));
                if (t.Rows.Count == 0)
                {
                    return null;
                }
                DataRow table = t.Rows[0];
                ComponentMap map = new ComponentMap(Convert.ToString(table["FAMILYNAME"]), Convert.ToString(table["COMMONID"]), Convert.ToString(table["DBTABLE"]));
                ColumnInfoList columns = new ColumnInfoList();
                DataTable cols = Db.Query("SELECT * FROM MDCOLUMN WHERE TABLEKEY = @p0 ORDER BY COLUMNKEY", table["TABLEKEY"]);
                foreach (DataRow c in cols.Rows)
                {
                    string type = Convert.ToString(c["COLUMNTYPE"]).Trim().ToUpperInvariant();
                    ColumnInfo info = new ColumnInfo { Column = Convert.ToString(c["DBCOLUMN"]), Property = Convert.ToString(c["PROPERTY"]), ColumnType = type, Type = ColumnInfo.TypeOf(type) };
                    columns.Add(info);
                    map.Add(info.Property, info.Column, info.Type, Flag(c["ISKEY"]), Flag(c["ISID"]));
                }
                if (map.Key == null)
                {
                    return null;
                }
                return new TableComponent(moniker, map, columns) { CurrentUser = user };
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool Flag(object v)
        {
            return (bool)ValueConverter.To(v, typeof(bool));
        }
    }
}
