// Stand-in for the Welririx platform: component interfaces, column info and the property-to-column map (Welririx.Core.Business). Not the real product.
using System;
using System.Collections;
using System.Collections.Generic;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    public interface IComponent
    {
        bool CollectionAutoPage { set; }
        int CollectionMaxRecords { set; }
        ColumnInfoList KeyColumns { get; }
        ColumnInfoList IDColumns { get; }
        void SetDirty();
        Result Load(DBOperativeCollection where);
        Result Load(object parent, DBOperativeCollection where, DBOperativeCollection orderBy);
        object GetProperty(string name);
        void SetProperty(string name, object value);
        Result Delete();
    }

    public interface IStateManager
    {
        bool IsDirty();
    }

    public interface IComponentCollection : IEnumerable
    {
        int Count { get; }
        IComponent this[int i] { get; }
        void Remove(IComponent c);
        Result Update();
    }

    public static class NullDefault
    {
        public static string StringDefault = "";
        public static int IntDefault = 1;
    }

    public class ColumnInfo
    {
        public string Column;
        public string Property;
        public string ColumnType;
        public Type Type;

        public static string ColumnTypeOf(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (t == typeof(DateTime))
            {
                return "TIMESTAMP";
            }
            if (t == typeof(decimal) || t == typeof(double) || t == typeof(float))
            {
                return "DECIMAL";
            }
            if (t.IsEnum || t == typeof(int) || t == typeof(long) || t == typeof(short))
            {
                return "INTEGER";
            }
            return "VARCHAR";
        }

        public static Type TypeOf(string columnType)
        {
            switch ((columnType ?? "").Trim().ToUpperInvariant())
            {
                case "INTEGER":
                    return typeof(int);
                case "DECIMAL":
                    return typeof(decimal);
                case "TIMESTAMP":
                    return typeof(DateTime);
                default:
                    return typeof(string);
            }
        }
    }

    public class ColumnInfoList : List<ColumnInfo>
    {
    }

    public class PropertyMap
    {
        public string Property;
        public string Column;
        public Type Type;
        public bool IsKey;
        public bool IsId;
        public bool ReadOnly;
    }

    public class ComponentMap
    {
        public string Product;
        public string CommonID;
        public string Table;
        public List<PropertyMap> Properties = new List<PropertyMap>();
        private string _selectSql;

        public ComponentMap()
        {
        }

        public ComponentMap(string product, string commonId, string table)
        {
            Product = product;
            CommonID = commonId;
            Table = table;
        }

        public ComponentMap Add(string property, string column, Type type, bool isKey = false, bool isId = false)
        {
            Properties.Add(new PropertyMap { Property = property, Column = column, Type = type, IsKey = isKey, IsId = isId });
            return this;
        }

        public ComponentMap AddReadOnly(string property, string column, Type type)
        {
            Properties.Add(new PropertyMap { Property = property, Column = column, Type = type, ReadOnly = true });
            return this;
        }

        public PropertyMap Key
        {
            get { return Properties.Find(p => p.IsKey); }
        }

        public PropertyMap Find(string property)
        {
            return Properties.Find(p => string.Equals(p.Property, property, StringComparison.OrdinalIgnoreCase));
        }

        public PropertyMap FindColumn(string column)
        {
            return Properties.Find(p => string.Equals(p.Column, column, StringComparison.OrdinalIgnoreCase));
        }

        public virtual string SelectSql
        {
            get { return _selectSql ?? "SELECT * FROM " + Table; }
            set { _selectSql = value; }
        }

        public ColumnInfoList Columns(Predicate<PropertyMap> which)
        {
            ColumnInfoList list = new ColumnInfoList();
            foreach (PropertyMap p in Properties)
            {
                if (which(p))
                {
                    list.Add(new ColumnInfo { Column = p.Column, Property = p.Property, Type = p.Type, ColumnType = ColumnInfo.ColumnTypeOf(p.Type) });
                }
            }
            return list;
        }
    }

    public class CloningRule
    {
        public string Name;
        public List<CloningRule> Children = new List<CloningRule>();

        public CloningRule(string name)
        {
            Name = name;
        }

        public void AddChildCloningRule(CloningRule r)
        {
            Children.Add(r);
        }
    }
}
