using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using HeliumExcelAddin;

namespace HeliumAddin.Undo
{
    /// <summary>
    /// Undo for results placed in a new sheet: the sheet is deleted and the sheet the data came
    /// from is shown again.
    /// </summary>
    public class NewSheetCommand : UndoableCommand
    {
        private Stack<UndoItem> _operationListToUndo = new Stack<UndoItem>();

        public NewSheetCommand(Stack<UndoItem> undoObjList)
        {
            _operationListToUndo = undoObjList;
        }

        public override void Execute()
        {
        }

        public override void Undo()
        {
            while (_operationListToUndo.Count > 0)
            {
                UndoItem undoItem = _operationListToUndo.Pop();
                Workbook workbook = Globals.ThisAddIn.Application.Workbooks[undoItem.WorkbookName];
                workbook.Activate();
                Globals.ThisAddIn.Application.DisplayAlerts = false;
                ((Worksheet)workbook.Sheets[undoItem.CreatedSheetName]).Delete();
                Globals.ThisAddIn.Application.DisplayAlerts = true;
                ((Worksheet)workbook.Sheets[undoItem.WorksheetName]).Activate();
            }
        }

        /// <summary>
        /// Looks the recorded workbook and sheets up by name without activating them. Any that
        /// is gone clears all undo state and disables the button.
        /// </summary>
        public override bool UndoRangeExists()
        {
            try
            {
                foreach (UndoItem undoItem in _operationListToUndo)
                {
                    Workbook workbook = Globals.ThisAddIn.Application.Workbooks[undoItem.WorkbookName];
                    Worksheet created = (Worksheet)workbook.Sheets[undoItem.CreatedSheetName];
                    Worksheet previous = (Worksheet)workbook.Sheets[undoItem.WorksheetName];
                }
            }
            catch (System.Exception)
            {
                UndoManager.ClearUndoStacks();
                return false;
            }
            return true;
        }
    }
}
