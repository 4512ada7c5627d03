/*
 * Shows a dialog for picking a second worksheet and a key column in each sheet, then reads both
 * sheets into matrices, has MergeDataHandler merge them and renders the result through the add-in.
 * Load fills the source key-column list from the active sheet and lists the other sheets. Picking
 * a merge sheet refills its key-column list, and picking a key column stores only its letter. On
 * OK the guessed types of the two key columns must match. Then the sheet names, matrices, key
 * column numbers and a per-column type map are stored in MergeSheetHelper's static members, and
 * only after that is MergeMatrix called.
 */
using Lanvinia.Helium.Common;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace HeliumExcelAddin
{
    public partial class MergeWorksheetDialog : Form
    {
        /// <summary>
        /// The sheet that was active when the dialog loaded. It is the source side of the merge and
        /// is activated again after a failed type check.
        /// </summary>
        private Worksheet _currentWorksheet;
        /// <summary>
        /// Set each time a sheet is picked in cbMergedSheet, and null until then.
        /// </summary>
        private Worksheet _selectedForMergeWorksheet;
        private Workbook _spreadsheetWorkbook;

        /// <summary>
        /// Letter of the last column listed for the source sheet at load. btnOk uses it as the
        /// right edge of the area it reads, so later columns are left out.
        /// </summary>
        private string _lastSourceColumn;
        /// <summary>
        /// Same as _lastSourceColumn, but for the merge sheet, and refreshed each time a merge
        /// sheet is picked.
        /// </summary>
        private string _lastMergeColumn;
        /// <summary>
        /// Letters cut from the key-column combo text by ExtractColumnLetter, so "C - Id" gives
        /// "C". They stay null until a key column is picked.
        /// </summary>
        private string _sourceKeyColumnLetter;
        private string _mergeKeyColumnLetter;
        /// <summary>
        /// The type name both key columns shared when the last check passed.
        /// </summary>
        private string _selectedDatatype;

        public MergeWorksheetDialog()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Sets Cancel before hiding, so a caller reading DialogResult can tell the dialog was
            // dismissed.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Hide();
        }

        /// <summary>
        /// The dialog closes with OK only when errorMessage is still empty. A failed type check or
        /// merge sets a message and leaves the dialog open for another choice.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            bool showErrorcancel = false;
            string errorMessage = string.Empty;
            try
            {
                // The combos are drop-down lists, so each Text stays empty until an item is
                // chosen. Any empty field sets errorMessage, which keeps the dialog open.
                if (txtSourceSheet.Text == string.Empty || cbSourceKeyColumn.Text == string.Empty || cbMergedSheet.Text == string.Empty || cbMergedKeyColumn.Text == string.Empty)
                {
                    errorMessage = "Please insert all the manadatory info for merging";
                    string strTitle = "Error";
                    MessageBox.Show(errorMessage,
                                            strTitle,
                                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    Cursor.Current = Cursors.WaitCursor;
                    //-> checks datatypes

                    if (!IsValidDataForSheetMerge())
                    {
                        // IsValidDataForSheetMerge has already shown its own message, so this text
                        // only serves to keep errorMessage non-empty and the dialog open.
                        errorMessage = "invalid check";                        
                        _currentWorksheet.Activate();
                    }
                    else
                    {
                        // SetAllColumnDatatypes below reads these names and the key column
                        // numbers, so all of them must be set before it runs.
                        MergeSheetHelper.SourceWorkSheetName = _currentWorksheet.Name;
                        MergeSheetHelper.MergeWorkSheetName = _selectedForMergeWorksheet.Name;

                        //Find SourceWorksheet column index
                        int sourceColIndex = ExcelColumnNameToNumber(_sourceKeyColumnLetter);
                        // The area read starts at row 1, column 1. It stops at the key column's
                        // last non-empty row and at the last listed column, so rows below the
                        // key's last value are not read.
                        Range rangeLeft = MergeSheetHelper.GetRange(_currentWorksheet, 1, sourceColIndex, 1, sourceColIndex);    //Get first cell; based on Coordinate
                        Range entireSourceCol = rangeLeft.EntireColumn;
                        Range usedRange = MergeSheetHelper.GetRange(_currentWorksheet, 1, 1, MergeSheetHelper.FindLastNotEmptyRow(entireSourceCol), ExcelColumnNameToNumber(this._lastSourceColumn));
                       
                        MergeSheetHelper.SourceSheetMatrix = ReadWorksheet(usedRange, sourceColIndex);                        
                        MergeSheetHelper.KeyColumnNumSourceSheet = sourceColIndex;

                        //Find MergeWorksheet column index  
                        int mergeColIndex = ExcelColumnNameToNumber(_mergeKeyColumnLetter);
                        // The merge sheet is bounded the same way, by its own key column and
                        // _lastMergeColumn.
                        Range rangeRight = MergeSheetHelper.GetRange(_selectedForMergeWorksheet, 1, mergeColIndex, 1, mergeColIndex);    //Get first cell; based on Coordinate
                        Range entireMergeCol = rangeRight.EntireColumn;
                        Range rangeMergeWS = MergeSheetHelper.GetRange(_selectedForMergeWorksheet, 1, 1, MergeSheetHelper.FindLastNotEmptyRow(entireMergeCol), ExcelColumnNameToNumber(this._lastMergeColumn));

                        MergeSheetHelper.MergeSheetMatrix = ReadWorksheet(rangeMergeWS, mergeColIndex);
                        MergeSheetHelper.KeyColumnNumMergeSheet = mergeColIndex;

                        // Moves the selection to the source sheet's first cell before the merged
                        // matrix is rendered.
                        Range firstCellSelection = MergeSheetHelper.GetRange(this._currentWorksheet, 1, 1, 1, 1);
                        firstCellSelection.Select();

                        SetAllColumnDatatypes();
                        MergeDataHandler mergeDataHlpr = new MergeDataHandler();
                        object[,] mergeMatrix = mergeDataHlpr.MergeMatrix();                        
                        Globals.ThisAddIn.RenderInExcel(mergeMatrix);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from reading, typing, merging or rendering is shown here. It leaves
                // errorMessage non-empty, so the dialog stays open for another try.
                errorMessage = ex.Message;
                MessageBox.Show(errorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Cursor.Current = Cursors.Default;
            if (showErrorcancel)
            {
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.Hide();
            }
            else if (errorMessage == string.Empty)
            {
                // Reached only when the fields were filled, the type check passed and nothing
                // threw.
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Hide();
            }
        }


     

        /// <summary>
        /// Reads the range into a matrix whose row 0 is the header. For each column, data rows are
        /// scanned from the top, and cells that DateTimeValidation accepts are rewritten as
        /// dd-MMM-yyyy text. The scan of a column ends at its first non-empty cell that is numeric
        /// or not a date. Columns with no non-empty data cell at all have their whole contents,
        /// header included, replaced by the range's formulas.
        /// </summary>
        private object[,] ReadWorksheet(Range range, int keyCol)
        {

            object[,] data = MergeSheetHelper.Read(range);

            List<int> colWithSingleValues = new List<int>();
            // Despite its name, this becomes true as soon as any non-empty data cell is seen in
            // the current column.
            bool containsOnlyNoneType = false;
            for (int j = 0; j < data.GetLength(1); j++)
            {
                // Starts at row 1, so the header in row 0 is neither converted nor counted.
                for (int i = 1; i < data.GetLength(0); i++)
                {
                    if (!String.IsNullOrEmpty(data[i, j].ToString()))
                    {
                                               
                        containsOnlyNoneType = true;

                        // Numeric
                        object numVal = Lanvinia.Helium.Common.NumberValidator.GetDouble(data[i, j].ToString());
                        // A numeric cell ends the scan of this column, so no cell after it is
                        // turned into date text.
                        if (numVal != null)
                        {
                            break;
                        }

                        // DateTime
                        var date = Lanvinia.Helium.Common.DateAlg.DateTimeValidation(data[i, j].ToString());
                        // A non-empty cell that fails date validation also ends the scan. For
                        // example, two dates followed by "n/a" gets the two dates rewritten and
                        // nothing after them.
                        if (date.CompareTo(DateTime.MinValue) == 0)
                        {
                            break;
                        }
                        data[i, j] = date.ToString("dd-MMM-yyyy");
                    }
                }

                // Only columns whose data rows are all empty are collected here.
                if (!containsOnlyNoneType)
                {
                    colWithSingleValues.Add(j);
                }

                // Reset so that each column is judged on its own cells.
                containsOnlyNoneType = false;
            }

            // -------------------------------------
            // FORMULAS

            if (colWithSingleValues.Count == 0)
            {
                // No column needs formulas, so the formula read is skipped.
                return data;
            }

            // The replacement covers row 0 as well, so the headers of these columns come from the
            // formula read too.
            object[,] formulas = MergeSheetHelper.ReadFormula(range);
            foreach (int j in colWithSingleValues)
            {
                for (int i = 0; i < data.GetLength(0); i++)
                {
                    data[i, j] = formulas[i, j];
                }
            }

            return data;
        }

        /// <summary>
        /// Cancels when no workbook is open, or when the active sheet is not a Worksheet, because
        /// the "as" cast then gives null.
        /// </summary>
        private void MergeWorksheetDialog_Load(object sender, EventArgs e)
        {
            this._spreadsheetWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;

            if (this._spreadsheetWorkbook == null)
            {
                this.DialogResult = DialogResult.Cancel;
                this.Hide();
                return;
            }

            this._currentWorksheet = this._spreadsheetWorkbook.ActiveSheet as Worksheet;

            if (this._currentWorksheet == null)
            {
                this.DialogResult = DialogResult.Cancel;
                this.Hide();
                return;
            }
            this.txtSourceSheet.Text = this._currentWorksheet.Name;
            if (this.txtSourceSheet.Text != string.Empty)
            {
                // Each combo entry is "letter - header" when row 1 of that column reads as
                // non-null, and the bare letter otherwise.
                var leftWorksheetColumns = MergeSheetHelper.GetColumnsListForWorksheet(this._currentWorksheet);
                foreach (int item in leftWorksheetColumns)
                {
                    // ExcelColumnLetter treats item as zero-based, while ExcelColumnNameToNumber
                    // returns a one-based number. So item 0 gives "A" and then column 1.
                    string MergeColumnName = ExcelColumnLetter(item);
                    int colnum = ExcelColumnNameToNumber(MergeColumnName);
                    Range range = MergeSheetHelper.GetRange(_currentWorksheet, 1, colnum, 1, colnum);
                    object[,] cellVal = MergeSheetHelper.Read(range);
                    // Overwritten on each pass, so it ends as the letter of the last listed
                    // column.
                    _lastSourceColumn = MergeColumnName;
                    if (cellVal != null)
                    {
                        MergeColumnName = MergeColumnName + " - " + cellVal[0, 0];
                    }
                    this.cbSourceKeyColumn.Items.Add(MergeColumnName);
                }
            }

            IList<string> rigthWorksheets = MergeSheetHelper.GetWorksheetListForWorkbook(this._spreadsheetWorkbook);
            foreach (string worksheet in rigthWorksheets)
            {
                // Neither the source sheet nor any sheet whose name contains "JChemStructure" is
                // offered as a merge target.
                if (worksheet != this.txtSourceSheet.Text && !worksheet.Contains("JChemStructure"))
                {
                    this.cbMergedSheet.Items.Add(worksheet);
                }
            }
        }

        /// <summary>
        /// Base 26 with A=1, so "AB" gives 1*26 + 2 = 28. Lower case is upper-cased first, and a
        /// null or empty name throws ArgumentNullException.
        /// </summary>
        private int ExcelColumnNameToNumber(string columnName)
        {
            if (string.IsNullOrEmpty(columnName)) throw new ArgumentNullException("columnName");

            columnName = columnName.ToUpperInvariant();

            int sum = 0;

            for (int i = 0; i < columnName.Length; i++)
            {
                sum *= 26;
                sum += (columnName[i] - 'A' + 1);
            }

            return sum;
        }

        /// <summary>
        /// Builds at most two letters from a zero-based index. For 27, the first letter is 27/26 +
        /// 64 = 65 ("A") and the second is 27%26 + 65 = 66 ("B"), giving "AB". Below 26 the first
        /// letter is a space that Trim removes, so 0 gives "A".
        /// </summary>
        private string ExcelColumnLetter(int intCol)
        {
            var intFirstLetter = ((intCol) / 26) + 64;
            var intSecondLetter = ((intCol) % 26) + 65;
            char FirstLetter = (intFirstLetter > 64) ? (char)intFirstLetter : ' ';
            char SecondLetter = (char)intSecondLetter;
            return string.Concat(FirstLetter, SecondLetter).Trim();
        }

        /// <summary>
        /// Returns the text before the first hyphen, trimmed, so "C - Id" gives "C". Text with no
        /// hyphen is returned whole, trimmed.
        /// </summary>
        private string ExtractColumnLetter(string comboText)
        {
            string columnLetter = comboText.Contains("-") ? comboText.Substring(0, comboText.IndexOf("-")) : comboText;
            return columnLetter.Trim();
        }

        /// <summary>
        /// Picking a merge sheet rebuilds the key-column list and _lastMergeColumn from that sheet,
        /// using the same "letter - header" form as Load.
        /// </summary>
        private void cbMergedSheet_SelectedIndexChanged(object sender, EventArgs e)
        {
           
            if (this.cbMergedSheet.Text != string.Empty)
            {
                
                this._selectedForMergeWorksheet = MergeSheetHelper.GetSelectedWorksheet(this._spreadsheetWorkbook, this.cbMergedSheet.Text);
                this.cbMergedKeyColumn.Items.Clear();
                var mergedWorksheetColumns = MergeSheetHelper.GetColumnsListForWorksheet(this._selectedForMergeWorksheet);
                foreach (int item in mergedWorksheetColumns)
                {
                    string MergeColumnName = ExcelColumnLetter(item);
                    int colnum = ExcelColumnNameToNumber(MergeColumnName);
                    Range range = MergeSheetHelper.GetRange(_selectedForMergeWorksheet, 1, colnum, 1, colnum);
                    object[,] cellVal = MergeSheetHelper.Read(range);
                    _lastMergeColumn = MergeColumnName;
                    if (cellVal != null)
                    {
                        MergeColumnName = MergeColumnName + " - " + cellVal[0, 0];
                    }
                    this.cbMergedKeyColumn.Items.Add(MergeColumnName);
                }
            }
            
        }

        /// <summary>
        /// Guesses the type of each key column from row 1, header included, through the used
        /// range's row count, and compares the type names of the first descriptors. A mismatch
        /// shows its own message and returns false.
        /// </summary>
        private bool IsValidDataForSheetMerge()
        {
            bool isValid = true;
            //Find SourceWorksheet column index
            int sourceColIndex = ExcelColumnNameToNumber(this._sourceKeyColumnLetter);

            Range leftRange = MergeSheetHelper.GetRange(this._currentWorksheet, 1, sourceColIndex, this._currentWorksheet.UsedRange.Rows.Count, sourceColIndex);
            string sourceDatatype = this.GuessTypeArray(leftRange)[0].DataType.TypeName;
            
            //Find MergeWorksheet column index                           

            int mergeColIndex = ExcelColumnNameToNumber(this._mergeKeyColumnLetter);
            Range rightRange = MergeSheetHelper.GetRange(this._selectedForMergeWorksheet, 1, mergeColIndex, this._selectedForMergeWorksheet.UsedRange.Rows.Count, mergeColIndex);
            string mergeDatatype = this.GuessTypeArray(rightRange)[0].DataType.TypeName;

            if (sourceDatatype != mergeDatatype)
            {
                string strTitle = "Error";
                MessageBox.Show("The selected Columns DataTypes are not similar. Please try again selecting the correct columns",
                                        strTitle,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                isValid = false;
            }
            else
            {
                // Stored only when both key columns match.
                this._selectedDatatype = sourceDatatype;
            }
            return isValid;
        }

        /// <summary>
        /// Maps each used column of both sheets to its guessed type, taken from row 2 down, with
        /// the merge sheet first. Key columns keep their bare header, and other columns get the
        /// sheet name as a prefix, so a non-key "Cost" column on sheet "Prices" becomes
        /// "Prices.Cost". A name already in the map is skipped, so the merge sheet wins on a clash,
        /// such as both key columns sharing one header.
        /// </summary>
        private void SetAllColumnDatatypes()
        {
            // Sheets are looked up by the names stored in btnOk, through the application's
            // Worksheets collection.
            var mergeWs = Globals.ThisAddIn.Application.Worksheets[MergeSheetHelper.MergeWorkSheetName] as Worksheet;
            Dictionary <string, DataTypeDto> allCols = new Dictionary<string, DataTypeDto>();
            foreach (Microsoft.Office.Interop.Excel.Range col in mergeWs.UsedRange.Columns)
            {
                // Runs from row 2, skipping the header, down to the used range's row count.
                Range range = MergeSheetHelper.GetRange(mergeWs, 2, col.Column, col.Rows.Count, col.Column);
                object cellVal = ((Range)col.Cells[1, 1]).Value2;
                string colname = cellVal != null ? cellVal.ToString() : string.Empty;
                if (col.Column != MergeSheetHelper.KeyColumnNumMergeSheet)
                {
                    colname = MergeSheetHelper.MergeWorkSheetName + "." + colname;
                }
                if (!allCols.ContainsKey(colname))
                {
                    allCols.Add(colname, GuessTypeArray(range)[0].DataType);
                }
            }

            var sourceWs = Globals.ThisAddIn.Application.Worksheets[MergeSheetHelper.SourceWorkSheetName] as Worksheet;
            foreach (Microsoft.Office.Interop.Excel.Range col in sourceWs.UsedRange.Columns)
            {
                Range range = MergeSheetHelper.GetRange(sourceWs, 2, col.Column, col.Rows.Count, col.Column);
                object cellVal = ((Range)col.Cells[1, 1]).Value2;
                string colname = cellVal != null ? cellVal.ToString() : string.Empty;
                if (col.Column != MergeSheetHelper.KeyColumnNumSourceSheet)
                {
                    colname = MergeSheetHelper.SourceWorkSheetName + "." + colname;
                }
                if (!allCols.ContainsKey(colname))
                {
                    allCols.Add(colname, GuessTypeArray(range)[0].DataType);
                }
            }
            MergeSheetHelper.DatatypesDict = allCols;
        }
        /// <summary>
        /// Appends the descriptors from GuessTypeArrayAcc for each area in order, since Areas is
        /// one-based. Callers take element 0, which is the first descriptor of the first area.
        /// </summary>
        private List<DataDescriptorDto> GuessTypeArray(Microsoft.Office.Interop.Excel.Range range)
        {           
            List <DataDescriptorDto> list = new List<DataDescriptorDto>();
            for (int i = 1; i <= range.Areas.Count; i++)
            {
                list.AddRange(Globals.ThisAddIn.GuessTypeArrayAcc(range.Areas[i]));
            }
            return list;
        }

        private void cbSourceKeyColumn_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Keeps only the letter, which btnOk and IsValidDataForSheetMerge turn back into a
            // column number.
            this._sourceKeyColumnLetter = this.ExtractColumnLetter(this.cbSourceKeyColumn.Text);
        }

        private void cbMergedKeyColumn_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this._mergeKeyColumnLetter = this.ExtractColumnLetter(this.cbMergedKeyColumn.Text);
        }
    }
}
