// Stand-in for the Welririx platform: the "Reporting" settings section (tables offered per family). Not the real product.
using System.Configuration;

namespace Welririx.Core.ConfigurationNew.Derived.Reporting
{
    public class ReportingConfig
    {
        public ReportingConfig(ReportingSection section)
        {
            Config = section ?? new ReportingSection();
        }

        public ReportingSection Config { get; private set; }
    }

    public class ReportingSection : ConfigurationSection
    {
        [ConfigurationProperty("Families", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(FamilyConfigElementCollection), AddItemName = "Family")]
        public FamilyConfigElementCollection Families
        {
            get { return (FamilyConfigElementCollection)base["Families"]; }
        }
    }

    public class FamilyConfigElementCollection : ConfigurationElementCollection
    {
        public FamilyConfigElementCollection()
        {
            AddElementName = "Family";
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new FamilyConfigElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((FamilyConfigElement)element).FamilyName;
        }
    }

    public class FamilyConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("FamilyName", IsRequired = true, IsKey = true)]
        public string FamilyName
        {
            get { return (string)base["FamilyName"]; }
        }

        [ConfigurationProperty("FamilyScreenName", DefaultValue = "")]
        public string FamilyScreenName
        {
            get { return (string)base["FamilyScreenName"]; }
        }

        [ConfigurationProperty("Tables", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(TableConfigElementCollection), AddItemName = "Table")]
        public TableConfigElementCollection Tables
        {
            get { return (TableConfigElementCollection)base["Tables"]; }
        }
    }

    public class TableConfigElementCollection : ConfigurationElementCollection
    {
        public TableConfigElementCollection()
        {
            AddElementName = "Table";
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new TableConfigElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((TableConfigElement)element).Moniker;
        }
    }

    public class TableConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("Moniker", IsRequired = true, IsKey = true)]
        public string Moniker
        {
            get { return (string)base["Moniker"]; }
        }

        [ConfigurationProperty("TableName", DefaultValue = "")]
        public string TableName
        {
            get { return (string)base["TableName"]; }
        }

        [ConfigurationProperty("ScreenName", DefaultValue = "")]
        public string ScreenName
        {
            get { return (string)base["ScreenName"]; }
        }

        [ConfigurationProperty("AccessId", DefaultValue = "")]
        public string AccessId
        {
            get { return (string)base["AccessId"]; }
        }
    }
}
