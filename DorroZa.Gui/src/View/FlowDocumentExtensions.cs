/*
 * Fluent helpers for building FlowDocument tables and lists. Each returns the row or list it was
 * given, so calls can be chained.
 */
using System.Windows.Documents;

namespace DorroZa.Gui.View
{
    public static class FlowDocumentExtensions
    {
        public static TableRow AddCell(this TableRow row, Block blockItem = null)
        {
            // Passing a null block adds an empty cell.
            row.Cells.Add(blockItem == null ? new TableCell() : new TableCell(blockItem));
            return row;
        }
        public static TableRow AddCell(this TableRow row, string text)
        {
            return row.AddCell(new Paragraph(new Run(text)));
        }

        /// <summary>
        /// Dispatches on the runtime type of each argument. A string becomes a paragraph cell, a
        /// Block is wrapped in a new cell, and a TableCell is added as it is. Any other value, null
        /// included, is skipped without error.
        /// </summary>
        public static TableRow AddCells(this TableRow row, params object[] cells)
        {
            foreach (object cell in cells)
            {
                if (cell is string)
                    row.AddCell((string)cell);
                else if (cell is Block)
                    row.AddCell((Block)cell);
                else if (cell is TableCell)
                    row.Cells.Add((TableCell)cell);
            }
            return row;
        }

        /// <summary>
        /// Adds one item holding the text as a paragraph; returns the list so calls can chain.
        /// </summary>
        public static List AddListItemText(this List list, string text)
        {
            list.ListItems.Add(new ListItem(new Paragraph(new Run(text))));
            return list;
        }

        /// <summary>
        /// Returns an empty string for null, so callers can format optional values without checking
        /// them first.
        /// </summary>
        public static string SafeToString(this object @object)
        {
            if (@object == null)
                return "";
            return @object.ToString();
        }
    }
}
