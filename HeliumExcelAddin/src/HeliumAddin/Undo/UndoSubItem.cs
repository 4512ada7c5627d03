/*
 * Plain settable properties grouping a column number, width and row-height objects, formula and
 * value key-value pairs, and a clear-formatting flag.
 */
using System.Collections.Generic;

namespace HeliumAddin.Undo
{
    public class UndoSubItem
    {
        public bool ClearFormatting { get; set; }
        public int ColumnNumber { get; set; }
        public object ColumnWidth { get; set; }
        public object RowHeight { get; set; }
        public KeyValuePair<string, object> PreviousFormulas { get; set; }
        public KeyValuePair<string, object> PreviousValues { get; set; }
    }
}
