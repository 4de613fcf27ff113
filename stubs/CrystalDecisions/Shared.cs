// Stand-in for Crystal Reports: CrystalDecisions.Shared (paper settings, parameter fields). Not the real product.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CrystalDecisions.Shared
{
    public enum PaperSize
    {
        DefaultPaperSize = 0
    }

    public enum PaperOrientation
    {
        DefaultPaperOrientation = 0,
        Portrait = 1,
        Landscape = 2
    }

    public class ParameterFields : IEnumerable<ParameterField>
    {
        private readonly List<ParameterField> fields = new List<ParameterField>();

        public int Count
        {
            get { return fields.Count; }
        }

        public void Add(ParameterField field)
        {
            fields.Add(field);
        }

        public ParameterField Find(string name, string reportName)
        {
            // In this stub any non-empty report name gives null, unlike Crystal Reports, where
            // that name selects the subreport whose parameter is looked up.
            if (!string.IsNullOrEmpty(reportName))
            {
                return null;
            }
            return fields.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<ParameterField> GetEnumerator()
        {
            return fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ParameterField
    {
        private readonly ParameterValues currentValues = new ParameterValues();

        public ParameterField(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public ParameterValues CurrentValues
        {
            get { return currentValues; }
        }
    }

    public class ParameterValues : IEnumerable<object>
    {
        private readonly List<object> values = new List<object>();

        public int Count
        {
            get { return values.Count; }
        }

        public object this[int index]
        {
            get { return values[index]; }
        }

        public void Add(object value)
        {
            values.Add(value);
        }

        public void Clear()
        {
            values.Clear();
        }

        public IEnumerator<object> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
