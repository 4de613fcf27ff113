// Stand-in for the Welririx platform: value conversion for component properties (Welririx.Core.Business). Not the real product.
using System;
using System.Globalization;

namespace Welririx.Core.Business
{
    public static class ValueConverter
    {
        public static object DefaultOf(Type t)
        {
            if (t == null)
            {
                return null;
            }
            if (t == typeof(string))
            {
                return NullDefault.StringDefault;
            }
            return t.IsValueType && Nullable.GetUnderlyingType(t) == null ? Activator.CreateInstance(t) : null;
        }

        public static object To(object v, Type t)
        {
            if (t == null || t == typeof(object))
            {
                return v is DBNull ? null : v;
            }
            if (v == null || v is DBNull)
            {
                return DefaultOf(t);
            }
            Type u = Nullable.GetUnderlyingType(t);
            if (u != null)
            {
                t = u;
            }
            if (t.IsInstanceOfType(v))
            {
                return v;
            }
            CultureInfo inv = CultureInfo.InvariantCulture;
            string s = v as string;
            if (t == typeof(string))
            {
                if (v is bool)
                {
                    return (bool)v ? "Y" : "N";
                }
                if (v is DateTime)
                {
                    return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", inv);
                }
                return Convert.ToString(v, inv);
            }
            if (t == typeof(bool))
            {
                if (s != null || v is char)
                {
                    string b = v.ToString().Trim().ToUpperInvariant();
                    return b == "Y" || b == "YES" || b == "TRUE" || b == "ON" || b == "1" || b == "T";
                }
                return Convert.ToDecimal(v, inv) != 0;
            }
            if (t.IsEnum)
            {
                if (s != null)
                {
                    s = s.Trim();
                    long n;
                    if (s.Length == 0)
                    {
                        return DefaultOf(t);
                    }
                    return long.TryParse(s, NumberStyles.Integer, inv, out n) ? Enum.ToObject(t, n) : Enum.Parse(t, s, true);
                }
                if (v is char)
                {
                    return Enum.ToObject(t, (long)(char)v);
                }
                return Enum.ToObject(t, Convert.ToInt64(v, inv));
            }
            if (t == typeof(char))
            {
                if (s != null)
                {
                    return s.Length > 0 ? s[0] : '\0';
                }
                return Convert.ToChar(v, inv);
            }
            if (t == typeof(DateTime))
            {
                if (s != null)
                {
                    return s.Trim().Length == 0 ? DateTime.MinValue : DateTime.Parse(s, inv);
                }
                return Convert.ToDateTime(v, inv);
            }
            if (s != null)
            {
                s = s.Trim();
                if (s.Length == 0)
                {
                    return DefaultOf(t);
                }
                decimal d;
                if (!decimal.TryParse(s, NumberStyles.Number | NumberStyles.AllowExponent, inv, out d))
                {
                    string b = s.ToUpperInvariant();
                    if (b != "Y" && b != "N" && b != "TRUE" && b != "FALSE" && b != "ON" && b != "OFF")
                    {
                        throw new FormatException("'" + s + "' is not a number.");
                    }
                    d = (bool)To(s, typeof(bool)) ? 1 : 0;
                }
                return Convert.ChangeType(d, t, inv);
            }
            if (v is bool)
            {
                return Convert.ChangeType((bool)v ? 1 : 0, t, inv);
            }
            if (v is Enum)
            {
                return Convert.ChangeType(Convert.ToInt64(v, inv), t, inv);
            }
            return Convert.ChangeType(v, t, inv);
        }
    }
}
