// Stand-in for the DevExpress XtraReports engine (DevExpress.XtraReports.v*, DevExpress.DataAccess.v*), which
// NuGet does not serve. Only the members this program calls: a report holds a data source, CreateDocument lays
// the bound data out as text lines (property name and value, nested objects and lists indented), and
// ExportToPdf writes those lines as a plain PDF. It draws no designer bands; the preview and the designer
// layouts are not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace DevExpress.XtraReports
{
    /// <summary>
    /// A report document as the preview takes it.
    /// </summary>
    public interface IReport
    {
    }
}

namespace DevExpress.XtraReports.UI
{
    public class XtraReport : IReport
    {
        private const int MaxDepth = 12;
        private const int LinesPerPage = 60;
        private List<string> m_lines;

        public object DataSource { get; set; }

        /// <summary>
        /// Lays out the bound data as text lines; a later ExportToPdf writes these lines.
        /// </summary>
        public void CreateDocument()
        {
            var lines = new List<string>();
            var data = DataSource is DataAccess.ObjectBinding.ObjectDataSource ods ? ods.DataSource : DataSource;
            if (data != null)
            {
                AddLines(lines, null, data, 0, new List<object>());
            }
            m_lines = lines;
        }

        public void ExportToPdf(string path)
        {
            if (m_lines == null)
            {
                CreateDocument();
            }
            File.WriteAllBytes(path, MakePdf(m_lines));
        }

        private static void AddLines(List<string> lines, string name, object value, int depth, List<object> path)
        {
            var indent = new string(' ', depth * 2);
            var label = name == null ? "" : name + ": ";
            if (value == null || IsLeaf(value))
            {
                lines.Add(indent + label + (value == null ? "" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
                return;
            }
            // An object already being written further up (a cycle) prints as one value.
            if (depth >= MaxDepth || path.Any(p => ReferenceEquals(p, value)))
            {
                lines.Add(indent + label + value);
                return;
            }
            if (name != null)
            {
                lines.Add(indent + name + ":");
                depth++;
            }
            path.Add(value);
            if (value is IEnumerable items)
            {
                var index = 0;
                foreach (var item in items)
                {
                    AddLines(lines, "[" + index++ + "]", item, depth, path);
                }
            }
            else
            {
                AddProperties(lines, value, depth, path);
            }
            path.RemoveAt(path.Count - 1);
        }

        private static void AddProperties(List<string> lines, object value, int depth, List<object> path)
        {
            foreach (var property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                         .Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                object propertyValue;
                try
                {
                    propertyValue = property.GetValue(value, null);
                }
                catch (TargetInvocationException ex)
                {
                    propertyValue = "<" + ex.InnerException?.Message + ">";
                }
                AddLines(lines, property.Name, propertyValue, depth, path);
            }
        }

        /// <summary>
        /// Strings, numbers, enums and any type that formats itself (or belongs to the framework) print as one value.
        /// </summary>
        private static bool IsLeaf(object value)
        {
            var type = value.GetType();
            if (value is string || type.IsPrimitive || type.IsEnum || value is decimal)
            {
                return true;
            }
            if (value is IEnumerable)
            {
                return false;
            }
            return type.GetMethod("ToString", Type.EmptyTypes)?.DeclaringType != typeof(object)
                   || (type.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
        }

        private static byte[] MakePdf(IList<string> lines)
        {
            var pages = new List<IList<string>>();
            for (var i = 0; i < lines.Count; i += LinesPerPage)
            {
                pages.Add(lines.Skip(i).Take(LinesPerPage).ToList());
            }
            if (pages.Count == 0)
            {
                pages.Add(new List<string>());
            }

            // Objects: 1 catalog, 2 page tree, 3 font, then a page and its content stream per page.
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Courier >>"
            };
            foreach (var page in pages)
            {
                var content = new StringBuilder("BT /F1 10 Tf 12 TL 40 800 Td\n");
                foreach (var line in page)
                {
                    content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                }
                content.Append("ET");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (objects.Count + 2) + " 0 R >>");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// Keeps the text ASCII (the PDF is written byte for character) and escapes the string delimiters.
        /// </summary>
        private static string Escape(string line)
        {
            var result = new StringBuilder();
            foreach (var c in line)
            {
                if (c == '(' || c == ')' || c == '\\')
                {
                    result.Append('\\').Append(c);
                }
                else
                {
                    result.Append(c >= 32 && c < 127 ? c : '?');
                }
            }
            return result.ToString();
        }
    }
}

namespace DevExpress.DataAccess.ObjectBinding
{
    /// <summary>
    /// Wraps the object graph a report binds to.
    /// </summary>
    public class ObjectDataSource
    {
        public object DataSource { get; set; }
    }
}
