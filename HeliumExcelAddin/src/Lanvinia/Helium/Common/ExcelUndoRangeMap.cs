/*
 * Holds public fields naming a workbook, sheets, a column, row and column counts, a location
 * option and an undo number, plus a typed list of such records built on CollectionBase. The
 * indexer casts stored items back to the record type, and Remove checks the index first.
 */
using System.Collections;
using System.Windows.Forms;

namespace Lanvinia.Helium.Common
{
    public class ExcelUndoRangeMap
    {
        public int UndoNumber;
        public string CurrentColNumber;
        public int NumberOfColumns;
        public int NumberOfRows;
        public string ColumnName;
        public string SheetName;
        public string WorkbookName;
        public string PreviousSheetName;
        public string TypeName;
        public string LocationOption;

        public ExcelUndoRangeMap()
        {
        }

        /// <summary>
        /// ColumnName and TypeName are not set here and stay null until assigned.
        /// </summary>
        public ExcelUndoRangeMap(
            string workbookName, string previousSheetName, int undoNumber,
            string currentColNumber, int numberOfCols, string sheetName, string locationOption, int numberOfRows
        )
        {
            this.WorkbookName = workbookName;
            this.PreviousSheetName = previousSheetName;
            this.UndoNumber = undoNumber;
            this.CurrentColNumber = currentColNumber;
            this.NumberOfColumns = numberOfCols;
            this.SheetName = sheetName;
            this.NumberOfRows = numberOfRows;
            this.LocationOption = locationOption;
        }
    }

    public class ExcelUndoRangeMapCollection : CollectionBase
    {
        public ExcelUndoRangeMapCollection()
        {
        }

        public ExcelUndoRangeMap this[int index]
        {
            get { return ((ExcelUndoRangeMap) List[index]); }
            set { List[index] = value; }
        }

        public void Add(ExcelUndoRangeMap sRangeMap)
        {
            List.Add(sRangeMap);
        }

        public void Remove(int index)
        {
            // Check to see if there is an ExcelUndoRangeMap object at the supplied index.
            if (index > Count - 1 || index < 0)
            {
                // An index outside 0 to Count - 1, such as 3 when Count is 3, shows a message box
                // and leaves the list unchanged instead of throwing.
                MessageBox.Show("Index not valid!");
            }
            else
            {
                List.RemoveAt(index);
            }
        }
    }
}
