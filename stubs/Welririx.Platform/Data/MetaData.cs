// Stand-in for the Welririx platform: product families and business tables of the metadata (Welririx.MetaData). Not the real product.
using System.Collections;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.MetaData
{
    public interface IProductFamily
    {
        string Name { get; set; }
        string Owner { get; }
        string SystemLicenseValue { get; }
        bool IsEnhancementFamily { get; }
        int PrimaryKey { get; set; }
        TableCollection Tables { get; }
        Result LoadByKey();
    }

    public interface IProductFamilyCollection : IEnumerable
    {
        Result SetOrderBy(object[] orderBy);
        Result Load();
    }

    public interface ITable
    {
        int PrimaryKey { get; }
        int Key { get; set; }
        string Name { get; set; }
        string CommonID { get; }
        string DBTable { get; }
        IProductFamily ProductFamily { get; }
        Result LoadByName();
        Result LoadByKey();
    }

    public class ProductFamily : Component, IProductFamily
    {
        internal static readonly ComponentMap FamilyMap = new ComponentMap("MetaData", "ProductFamily", "PRODUCTFAMILY")
            .Add("PrimaryKey", "PRODUCTFAMILYKEY", typeof(int), true)
            .Add("Name", "NAME", typeof(string), false, true)
            .Add("Owner", "OWNER", typeof(string))
            .Add("SystemLicenseValue", "SYSTEMLICENSEVALUE", typeof(string))
            .Add("IsEnhancementFamily", "ISENHANCEMENTFAMILY", typeof(bool));

        private TableCollection _tables;
        private int _tablesOf;

        protected override ComponentMap Map
        {
            get { return FamilyMap; }
        }

        public string Name
        {
            get { return Get<string>("Name"); }
            set { Set("Name", value); }
        }

        public string Owner
        {
            get { return Get<string>("Owner"); }
        }

        public string SystemLicenseValue
        {
            get { return Get<string>("SystemLicenseValue"); }
        }

        public bool IsEnhancementFamily
        {
            get { return Get<bool>("IsEnhancementFamily"); }
        }

        public TableCollection Tables
        {
            get
            {
                if (_tables == null || _tablesOf != PrimaryKey)
                {
                    _tables = new TableCollection { CurrentUser = CurrentUser };
                    _tablesOf = PrimaryKey;
                    _tables.LoadWhere("PRODUCTFAMILYKEY = @p0", PrimaryKey);
                }
                return _tables;
            }
        }
    }

    public class ProductFamilyCollection : ComponentCollection<ProductFamily>, IProductFamilyCollection
    {
        public Result Load()
        {
            return Load(new DBOperativeCollection());
        }
    }

    public class Table : Component, ITable
    {
        internal static readonly ComponentMap TableMap = new ComponentMap("MetaData", "Table", "MDTABLE")
        {
            SelectSql = "SELECT t.*, f.NAME AS FAMILYNAME FROM MDTABLE t LEFT JOIN PRODUCTFAMILY f ON f.PRODUCTFAMILYKEY = t.PRODUCTFAMILYKEY"
        }
            .Add("Key", "TABLEKEY", typeof(int), true)
            .Add("Name", "NAME", typeof(string), false, true)
            .Add("CommonID", "COMMONID", typeof(string))
            .Add("DBTable", "DBTABLE", typeof(string))
            .Add("ProductFamily", "PRODUCTFAMILYKEY", typeof(int))
            .AddReadOnly("FamilyName", "FAMILYNAME", typeof(string));

        private ProductFamily _family;

        protected override ComponentMap Map
        {
            get { return TableMap; }
        }

        public int Key
        {
            get { return PrimaryKey; }
            set { PrimaryKey = value; }
        }

        public string Name
        {
            get { return Get<string>("Name"); }
            set { Set("Name", value); }
        }

        public string CommonID
        {
            get { return Get<string>("CommonID"); }
        }

        public string DBTable
        {
            get { return Get<string>("DBTable"); }
        }

        public IProductFamily ProductFamily
        {
            get
            {
                int key = Get<int>("ProductFamily");
                if (_family == null || (IsLoaded && _family.PrimaryKey != key))
                {
                    _family = new ProductFamily { CurrentUser = CurrentUser };
                    if (IsLoaded)
                    {
                        _family.PrimaryKey = key;
                        _family.LoadByKey();
                    }
                }
                return _family;
            }
        }

        public Result LoadByName()
        {
            string family = _family != null ? _family.Name : Get<string>("FamilyName");
            return LoadWhere("FAMILYNAME = @p0 COLLATE NOCASE AND (NAME = @p1 COLLATE NOCASE OR COMMONID = @p1 COLLATE NOCASE)", family, Name);
        }
    }

    public class TableCollection : ComponentCollection<Table>
    {
    }
}
