/*
 * Reverses a recorded insertion in Excel from a stack of UndoItem records. Undo pops each record,
 * activates its workbook and sheet, and then deletes either the inserted header row or the
 * inserted columns, restoring the earlier selection after a column delete. UndoRangeExists walks
 * the same records without popping them to confirm each workbook and sheet can still be reached.
 * On any failure it clears the undo stacks and disables the ribbon's undo button.
 */
using System;
using System.Collections.Generic;
using Lanvinia.Helium.Common;
using System.Collections;


namespace HeliumAddin.Undo
{
    public class InsertColumnCommand: UndoableCommand
    {
        Stack<UndoItem> _operationListToUndo = new Stack<UndoItem>();

        public InsertColumnCommand(Stack<UndoItem> undoObjList)
        {
            // The caller's stack object itself is stored, not a copy, so popping in Undo empties
            // it for the caller as well.
            _operationListToUndo = undoObjList;
        }

        public override void Execute()
        {
        }

        /// <summary>
        /// Items are popped, so an inserted header row is removed before the inserted columns,
        /// which then sit where they were recorded.
        /// </summary>
        public override void Undo()
        {
            while (_operationListToUndo.Count > 0)
            {
                UndoItem undoItem = _operationListToUndo.Pop();
                Microsoft.Office.Interop.Excel.Workbook workbook = HeliumExcelAddin.Globals.ThisAddIn.Application.Workbooks[undoItem.WorkbookName];
                workbook.Activate();
                Microsoft.Office.Interop.Excel.Worksheet worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Sheets[undoItem.WorksheetName];
                worksheet.Activate();
                // A row record only acts when HeaderValues.Key holds a cell address, and then the
                // whole row through that address is deleted; an empty key leaves the sheet
                // unchanged.
                if (undoItem.RowInsert)
                {
                    if (!string.IsNullOrEmpty(undoItem.HeaderValues.Key))
                    {
                        worksheet.Range[undoItem.HeaderValues.Key].EntireRow.Delete();
                    }
                }
                else
                {
                    // the right-most column goes first, so the numbers of the others still hold
                    for (int i = undoItem.Subitems.Count - 1; i >= 0; i--)
                    {
                        ((Microsoft.Office.Interop.Excel.Range)worksheet.Cells[1, undoItem.Subitems[i].ColumnNumber]).EntireColumn.Delete();
                    }
                    // The selection recorded before the insert is restored only for column
                    // records.
                    if (undoItem.SelectedRange != null)
                    {
                        worksheet.Range[undoItem.SelectedRange].Select();
                    }
                }
            }
        }

        public override bool UndoRangeExists()
        {
            try
            {
                foreach (UndoItem eachOperation in _operationListToUndo)
                {
                    Microsoft.Office.Interop.Excel.Workbook eachWorkBook = HeliumExcelAddin.Globals.ThisAddIn.Application.Workbooks[eachOperation.WorkbookName];
                    // Activating each recorded sheet is the existence check: an unknown workbook
                    // or sheet name makes the lookup throw, which lands in the catch below.
                    eachWorkBook.Sheets[eachOperation.CreatedSheetName].Activate();
                    if (!eachOperation.WorksheetName.Equals(""))
                    {
                        eachWorkBook.Sheets[eachOperation.WorksheetName].Activate();
                    }
                }
            }
            catch(System.Exception err)
            {
                UndoManager.ClearUndoStacks();
                HeliumExcelAddin.Globals.Ribbons.Ribbon2.buttonUndo.Enabled = false;
                return false;
            }
            return true;
        }
    }
}
