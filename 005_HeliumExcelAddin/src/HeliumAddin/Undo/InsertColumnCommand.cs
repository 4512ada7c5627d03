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
            _operationListToUndo = undoObjList;
        }

        public override void Execute()
        {
        }

        /// <summary>
        /// Activating every recorded sheet checks that the workbook and sheets still exist. Any
        /// failure clears all undo state and disables the button.
        /// </summary>
        public override bool UndoRangeExists()
        {
            try
            {
                foreach (UndoItem eachOperation in _operationListToUndo)
                {
                    Microsoft.Office.Interop.Excel.Workbook eachWorkBook = HeliumExcelAddin.Globals.ThisAddIn.Application.Workbooks[eachOperation.WorkbookName];
                    eachWorkBook.Sheets[eachOperation.CreatedSheetName].Activate();
                    // An empty WorksheetName means there is no prior sheet to go back to.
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
