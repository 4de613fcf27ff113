// Stand-in for the Welririx platform: turns query operatives into SQLite SQL (Welririx.Core.Data). Not the real product.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Welririx.Core.Business;

namespace Welririx.Core.Data
{
    public static class SqlBuilder
    {
        public static string Where(ComponentMap map, DBOperativeCollection ops, List<object> args)
        {
            return ops == null ? "" : Join(map, ops, Concatinator.And, args);
        }

        // the condition of "where" and the sort of "orderBy" followed by the order-by operatives among "where"
        public static string Clauses(ComponentMap map, DBOperativeCollection where, DBOperativeCollection orderBy, List<object> args, out string order)
        {
            string cond = Where(map, where, args);
            order = OrderBy(map, orderBy);
            string extra = OrderBy(map, where);
            order = order.Length > 0 && extra.Length > 0 ? order + ", " + extra : order + extra;
            return cond;
        }

        public static string OrderBy(ComponentMap map, DBOperativeCollection ops)
        {
            List<string> parts = new List<string>();
            if (ops != null)
            {
                foreach (DBOperative op in ops)
                {
                    IDOperativeByCommonID o = op as IDOperativeByCommonID;
                    if (o != null && o.Direction.HasValue)
                    {
                        parts.Add(Column(map, o.BindPath) + (o.Direction.Value == OrderByDirection.Descending ? " DESC" : " ASC"));
                    }
                }
            }
            return string.Join(", ", parts);
        }

        public static string Select(ComponentMap map, string where, string orderBy, int limit)
        {
            StringBuilder sql = new StringBuilder("SELECT * FROM (" + map.SelectSql + ")");
            if (!string.IsNullOrEmpty(where))
            {
                sql.Append(" WHERE ").Append(where);
            }
            if (!string.IsNullOrEmpty(orderBy))
            {
                sql.Append(" ORDER BY ").Append(orderBy);
            }
            if (limit > 0)
            {
                sql.Append(" LIMIT ").Append(limit);
            }
            return sql.ToString();
        }

        public static string Column(ComponentMap map, string bindPath)
        {
            string[] parts = (bindPath ?? "").Split('.');
            int start = parts.Length > 1 && string.Equals(parts[0], map.CommonID, StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            PropertyMap p = map.Find(parts[start]);
            if (p == null && parts.Length - start == 1)
            {
                p = map.FindColumn(parts[start]);
            }
            if (p == null)
            {
                throw new ArgumentException("Unknown bind path '" + bindPath + "' for " + map.CommonID);
            }
            return p.Column;
        }

        public static object DbValue(object v)
        {
            if (v == null)
            {
                return DBNull.Value;
            }
            if (v is bool)
            {
                return (bool)v ? "Y" : "N";
            }
            if (v is Enum)
            {
                return Convert.ToInt32(v, CultureInfo.InvariantCulture);
            }
            if (v is char)
            {
                return v.ToString();
            }
            if (v is DateTime)
            {
                return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return v;
        }

        public static List<object> DbArgs(object[] args)
        {
            List<object> list = new List<object>();
            foreach (object a in args ?? new object[0])
            {
                list.Add(DbValue(a));
            }
            return list;
        }

        private static string Join(ComponentMap map, DBOperativeCollection ops, Concatinator join, List<object> args)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DBOperative op in ops)
            {
                string part = null;
                Concatinator with = join;
                IDOperativeByCommonID o = op as IDOperativeByCommonID;
                IDOpNestCollection nest = op as IDOpNestCollection;
                if (o != null && !o.Direction.HasValue)
                {
                    part = Condition(map, o, args);
                }
                else if (nest != null)
                {
                    string inner = Join(map, nest.Operatives, nest.Inner, args);
                    part = inner.Length > 0 ? "(" + inner + ")" : null;
                    with = nest.Outer;
                }
                if (string.IsNullOrEmpty(part))
                {
                    continue;
                }
                if (sb.Length > 0)
                {
                    sb.Append(with == Concatinator.Or ? " OR " : " AND ");
                }
                sb.Append(part);
            }
            return sb.ToString();
        }

        private static string Condition(ComponentMap map, IDOperativeByCommonID o, List<object> args)
        {
            string col = Column(map, o.BindPath);
            object v = DbValue(o.Value);
            bool isNull = v == DBNull.Value;
            if (o.Operator == ComparisonOperator.IsNot && (isNull || "".Equals(v)))
            {
                return "(" + col + " IS NOT NULL AND " + col + " <> '')";
            }
            if (isNull)
            {
                return col + (o.Operator == ComparisonOperator.Equal ? " IS NULL" : " IS NOT NULL");
            }
            string p = "@p" + args.Count;
            args.Add(v);
            switch (o.Operator)
            {
                case ComparisonOperator.NotEqual:
                    return col + " <> " + p;
                case ComparisonOperator.IsNot:
                    return "(" + col + " IS NULL OR " + col + " <> " + p + ")";
                case ComparisonOperator.Like:
                    return col + " LIKE " + p;
                case ComparisonOperator.LessThan:
                    return col + " < " + p;
                case ComparisonOperator.GreaterThan:
                    return col + " > " + p;
                case ComparisonOperator.LessOrEqual:
                    return col + " <= " + p;
                case ComparisonOperator.GreaterOrEqual:
                    return col + " >= " + p;
                default:
                    return col + " = " + p;
            }
        }
    }
}
