/*
 * Reverses a batch of recorded Excel edits by popping UndoItem entries from a shared stack and
 * writing saved state back into the named workbook and worksheet. For items marked as row inserts,
 * the row at the header reference is deleted. For other items, cell sizes, values, formulas and
 * header text are restored, and a Helium name over a comma-separated range is removed.
 * UndoRangeExists can be run first as a guard: it probes each recorded sheet, and if any lookup
 * fails it clears all undo state and disables the ribbon's undo button.
 */
using HeliumExcelAddin;
using HeliumAddin.Undo;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace HeliumAddin.Undo
{
    public class OverwriteColumnCommand : UndoableCommand
    {
        /// <summary>
        /// Holds the recorded edits. The constructor replaces this empty initial stack with the
        /// caller's own stack, not a copy, so Undo empties the caller's stack as well.
        /// </summary>
        private Stack<HeliumAddin.Undo.UndoItem> _operationListToUndo = new Stack<HeliumAddin.Undo.UndoItem>();

        public OverwriteColumnCommand(Stack<HeliumAddin.Undo.UndoItem> undoObjList)
        {
            _operationListToUndo = undoObjList;
        }

        public override void Execute()
        {

        }

        public override void Undo()
        {
            Workbook workbook = null;
            Worksheet worksheet = null;
            // Popping drains the stack newest first, so later edits are reversed before earlier
            // ones, and a second call to Undo finds nothing left.
            while (_operationListToUndo.Count > 0)
            {
                HeliumAddin.Undo.UndoItem undoItemToBeUndone = _operationListToUndo.Pop();
                if (undoItemToBeUndone.RowInsert)
                {
                    // The workbook and then the sheet are activated, so the ActiveWorkbook lookup
                    // on the next line and the final Select act on the recorded location.
                    workbook = Globals.ThisAddIn.Application.Workbooks[undoItemToBeUndone.WorkbookName];
                    workbook.Activate();
                    worksheet = (Worksheet)Globals.ThisAddIn.Application.ActiveWorkbook.Sheets[undoItemToBeUndone.WorksheetName];
                    worksheet.Activate();

                    if (!(string.IsNullOrEmpty(undoItemToBeUndone.HeaderValues.Key)))
                    {
                        worksheet.Range[undoItemToBeUndone.HeaderValues.Key].EntireRow.Delete();
                    }
                }
                else
                {
                    workbook = Globals.ThisAddIn.Application.Workbooks[undoItemToBeUndone.WorkbookName];
                    workbook.Activate();
                    worksheet = (Worksheet)Globals.ThisAddIn.Application.ActiveWorkbook.Sheets[undoItemToBeUndone.WorksheetName];
                    worksheet.Activate();

                    foreach (UndoSubItem undoSubItemToBeUndone in undoItemToBeUndone.Subitems)
                    {
                        string ColumnLetter = UndoManager.GetExcelColumnName(undoSubItemToBeUndone.ColumnNumber);

                        if (!(string.IsNullOrEmpty(undoSubItemToBeUndone.PreviousValues.Key)))
                        {
                            worksheet.Range[undoSubItemToBeUndone.PreviousValues.Key].ColumnWidth = undoSubItemToBeUndone.ColumnWidth;
                            worksheet.Range[undoSubItemToBeUndone.PreviousValues.Key].RowHeight = undoSubItemToBeUndone.RowHeight;

                            if (undoSubItemToBeUndone.PreviousValues.Value != null)
                                ((dynamic)worksheet.Range[undoSubItemToBeUndone.PreviousValues.Key]).Value2 = undoSubItemToBeUndone.PreviousValues.Value;

                            // This runs after the Value2 write, so when both a value and a formula
                            // were saved, the cell ends up holding the formula.
                            if (undoSubItemToBeUndone.PreviousFormulas.Value != null)
                                ((dynamic)worksheet.Range[undoSubItemToBeUndone.PreviousValues.Key]).Formula = undoSubItemToBeUndone.PreviousFormulas.Value;

                            //delete name if exists
                            string[] refs = undoSubItemToBeUndone.PreviousValues.Key.Split(',');
                            // Only a comma-separated key has more than one reference. The first
                            // reference is used to find the Helium name that overlaps it, and that
                            // name is deleted from the application.
                            if (refs.Length > 1)
                            {
                                HeliumExcelName name = HeliumExcelName.HeliumNameIntersectingRange(worksheet.Range[refs[0]]);
                                if (name != null)
                                    Globals.ThisAddIn.Application.Names.Item(name.Name).Delete();
                            }
                        }


                    }

                    // The header is rewritten after every column has been restored, and its row is
                    // autofitted to the restored text.
                    if (!(string.IsNullOrEmpty(undoItemToBeUndone.HeaderValues.Key)))
                    {
                        ((dynamic)worksheet.Range[undoItemToBeUndone.HeaderValues.Key]).Value2 = undoItemToBeUndone.HeaderValues.Value;
                        worksheet.Range[undoItemToBeUndone.HeaderValues.Key].EntireRow.AutoFit();
                    }

                    if (undoItemToBeUndone.SelectedRange != null)
                        ((dynamic)worksheet.Range[undoItemToBeUndone.SelectedRange]).Select();
                }

            }

        }

        public override bool UndoRangeExists()
        {
            Workbook workbook;
            try
            {
                foreach (HeliumAddin.Undo.UndoItem undoItem in _operationListToUndo)
                {
                    // Selecting a sheet that no longer exists throws, so one missing workbook or
                    // sheet fails the whole check. As a side effect, the last recorded sheet is
                    // left selected.
                    workbook = Globals.ThisAddIn.Application.Workbooks[undoItem.WorkbookName];
                    ((dynamic)workbook.Sheets[undoItem.CreatedSheetName]).Select();    //throws if the sheet no longer exists, which sends us to the catch
                    if (!(undoItem.WorksheetName.Equals("")))
                        ((dynamic)workbook.Sheets[undoItem.WorksheetName]).Select();
                }
            }
            catch (Exception)
            {
                // Once any recorded location is gone, every pending undo is dropped, not only this
                // command.
                UndoManager.ClearUndoStacks();
                Globals.Ribbons.Ribbon2.buttonUndo.Enabled = false;
                return false;
            }

            return true;
        }
    }
}
