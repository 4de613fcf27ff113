// Stand-in for Crystal Reports: CrystalDecisions.CrystalReports.Engine (report document). Not the real product.
using System;
using System.Data;
using System.IO;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument : IDisposable
    {
        private readonly PrintOptions printOptions = new PrintOptions();
        private ParameterFields parameterFields = new ParameterFields();
        private DataTable dataSource = null;

        public PrintOptions PrintOptions
        {
            get { return printOptions; }
        }

        public ParameterFields ParameterFields
        {
            get { return parameterFields; }
        }

        public DataTable DataSource
        {
            get { return dataSource; }
        }

        /// <summary>
        /// Unlike Crystal Reports, which loads a binary .rpt report file, this stub reads a text
        /// file in which every line that is not blank or a # comment must be 'parameter: Name'. It
        /// keeps only those parameter fields.
        /// </summary>
        public void Load(string path)
        {
            ParameterFields fields = new ParameterFields();
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                int colon = line.IndexOf(':');
                string name = colon > 0 ? line.Substring(colon + 1).Trim() : "";
                if (colon < 0 || line.Substring(0, colon).Trim() != "parameter" || name.Length == 0
                    || fields.Find(name, "") != null)
                {
                    throw new FormatException(string.Format("Invalid report definition {0}, line {1}: {2}", path, i + 1, line));
                }
                fields.Add(new ParameterField(name));
            }
            parameterFields = fields;
        }

        public void SetDataSource(DataTable dataTable)
        {
            dataSource = dataTable.Copy();
        }

        public void SetParameterValue(string name, object value)
        {
            ParameterField field = parameterFields.Find(name, "");
            if (field == null)
            {
                throw new ArgumentException("Invalid parameter field name: " + name, "name");
            }
            field.CurrentValues.Clear();
            field.CurrentValues.Add(value);
        }

        public void Close()
        {
            parameterFields = new ParameterFields();
            dataSource = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class PrintOptions
    {
        public PaperSize PaperSize { get; set; }

        public PaperOrientation PaperOrientation { get; set; }
    }
}
