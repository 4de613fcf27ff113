// Stand-in for the Welririx platform: value conversion helpers and string extensions. Not the real product.
using System;
using System.Globalization;

namespace Welririx.Core
{
    public static class Converter
    {
        public static int CastToInt(object value)
        {
            if (value == null || value is DBNull)
            {
                return 0;
            }
            if (value is int)
            {
                return (int)value;
            }
            if (value is Enum)
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            if (value is string)
            {
                decimal d;
                string s = ((string)value).Trim();
                if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                {
                    return (int)d;
                }
                return 0;
            }
            try
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            catch (System.Exception)
            {
                return 0;
            }
        }

        public static string CastToString(object value)
        {
            if (value == null || value is DBNull)
            {
                return "";
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public static class StringExtensions
    {
        public static bool IsNullOrWhitespace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
