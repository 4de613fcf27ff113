// Stand-in for Crystal Reports: CrystalDecisions.Web report viewer, renders plain HTML. Not the real product.
using System;
using System.Data;
using System.Web.UI;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace CrystalDecisions.Web
{
    public class CrystalReportViewer : Control
    {
        public object ReportSource { get; set; }

        public ParameterFields ParameterFieldInfo { get; set; }

        /// <summary>
        /// The Crystal Reports viewer draws the report's designed layout with its own toolbar. This
        /// stub writes only a div holding the ReportName and ReportBy parameters and a bordered
        /// table of the data's Column1, Column2 and so on, headed by parameters col1, col2 and so
        /// on.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            ReportDocument report = ReportSource as ReportDocument;
            if (report == null)
            {
                return;
            }
            ParameterFields fields = ParameterFieldInfo ?? report.ParameterFields;
            DataTable data = report.DataSource;

            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "crystal-report");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            if (report.PrintOptions.PaperOrientation != PaperOrientation.DefaultPaperOrientation)
            {
                writer.Write("<style>@page { size: " + report.PrintOptions.PaperOrientation.ToString().ToLowerInvariant() + "; }</style>");
            }
            RenderElement(writer, "h1", ValueOf(fields, "ReportName"));
            RenderElement(writer, "p", "Report by: " + ValueOf(fields, "ReportBy"));

            writer.AddAttribute(HtmlTextWriterAttribute.Border, "1");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            int columns = 0;
            while (data != null && data.Columns.Contains("Column" + (columns + 1)))
            {
                columns++;
                RenderElement(writer, "th", ValueOf(fields, "col" + columns));
            }
            writer.RenderEndTag();
            if (data != null)
            {
                foreach (DataRow row in data.Rows)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    for (int i = 1; i <= columns; i++)
                    {
                        RenderElement(writer, "td", Convert.ToString(row["Column" + i]));
                    }
                    writer.RenderEndTag();
                }
            }
            writer.RenderEndTag();
            writer.RenderEndTag();
        }

        private static string ValueOf(ParameterFields fields, string name)
        {
            ParameterField field = fields == null ? null : fields.Find(name, "");
            return field == null || field.CurrentValues.Count == 0 ? "" : Convert.ToString(field.CurrentValues[0]);
        }

        private static void RenderElement(HtmlTextWriter writer, string tag, string text)
        {
            writer.WriteFullBeginTag(tag);
            writer.WriteEncodedText(text);
            writer.WriteEndTag(tag);
        }
    }
}
