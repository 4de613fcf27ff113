// Stand-in for the Welririx platform: enumeration display texts. Not the real product.
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;

namespace Welririx.Core.Configuration
{
    public class EnumerationUtil : IEnumerable
    {
        private readonly Type enumType;

        public EnumerationUtil(Type enumType)
        {
            if (enumType == null || !enumType.IsEnum)
            {
                throw new ArgumentException("Not an enum type.", "enumType");
            }
            this.enumType = enumType;
        }

        public Type EnumType
        {
            get { return enumType; }
        }

        public IEnumerator GetEnumerator()
        {
            // fields come back in declared order; aliases (same value) are yielded once
            ArrayList values = new ArrayList();
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                object value = field.GetValue(null);
                if (!values.Contains(value))
                {
                    values.Add(value);
                }
            }
            return values.GetEnumerator();
        }

        public string GetDisplayText(Enum value)
        {
            if (value == null)
            {
                return "";
            }
            string name = Enum.GetName(value.GetType(), value);
            if (name == null)
            {
                return value.ToString();
            }
            FieldInfo field = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
            DescriptionAttribute description = field == null ? null
                : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description != null ? description.Description : name;
        }
    }
}
