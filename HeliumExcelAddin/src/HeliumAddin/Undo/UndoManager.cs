
using System;
using System.Collections;
using System.Collections.Generic;


using Microsoft.VisualStudio.Tools.Applications.Runtime;
using HeliumExcelAddin;

namespace HeliumAddin.Undo
{
    public class UndoManager
    {
        /// <summary>
        /// Holds UndoableCommand objects; Undo casts each one it pops without checking.
        /// </summary>
        public static Stack commandStack = new Stack();
        [Cached]    //this gets deleted on workbook.Close, and since undoStack is not stored in a workbook variable it needs to be cached
        public static Stack<List<UndoItem>> undoStack = new Stack<List<UndoItem>>();

        public static bool undoAction = false;

        /// <summary>
        /// Only the most recent change can be undone; each new entry pushed once the limit is
        /// reached drops the oldest.
        /// </summary>
        private const int undoLimit = 1;

        public static string SelectedSheetName = String.Empty;

        public static void AddToUndoStack(List<UndoItem> undoOperation) //adds a batch of excel tasks to undo
        {
            try
            {
                // Keeps the newest undoLimit-1 entries, drops the rest, then pushes the new one.
                // With undoLimit 1 the first pop discards the only entry right away and the new
                // entry replaces it.
                if (undoStack.Count == undoLimit)
                {
                    Stack<List<UndoItem>> undoTempStack = new Stack<List<UndoItem>>();//temp stack to push existing items in undo stack and remove the oldest undo action

                    //pop items from the undo stack until the oldest one is reached; it is discarded.
                    while (undoStack.Count > 0)
                    {
                        List<UndoItem> Items = undoStack.Pop();
                        if (undoTempStack.Count + 1 == undoLimit)
                            break;

                        undoTempStack.Push(Items);
                    }

                    //push the items popped above back onto the undo stack, which keeps it within the undo limit
                    while (undoTempStack.Count > 0)
                    {
                        List<UndoItem> Items = undoTempStack.Pop();
                        undoStack.Push(Items);
                    }

                    undoStack.Push(undoOperation);
                }
                else
                {
                    undoStack.Push(undoOperation);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs even when the push throws, so the Undo button is enabled after any attempt.
                Globals.Ribbons.Ribbon2.buttonUndo.Enabled = true;
            }
        }

        public static void ExecuteCommand(Command cmd)   //cmd contains one operation such as RowInsert or ColumnOverwrite
        {
            try
            {
                // Commands that cannot be undone are ignored and are not executed here, but the
                // Undo button is still enabled.
                if (cmd is UndoableCommand)
                {
                    if (commandStack.Count == undoLimit)
                    {
                        Stack undoTempStack = new Stack();

                        while (commandStack.Count > 0)
                        {
                            UndoableCommand items = (UndoableCommand)commandStack.Pop();
                            if (undoTempStack.Count + 1 == undoLimit)
                                break;

                            undoTempStack.Push(items);
                        }

                        while (undoTempStack.Count > 0)
                        {
                            commandStack.Push(undoTempStack.Pop());
                        }

                        commandStack.Push(cmd);
                    }
                    else
                    {
                        commandStack.Push(cmd);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                Globals.Ribbons.Ribbon2.buttonUndo.Enabled = true;
            }
        }

        public static void Undo()
        {
            // Does nothing when there is no command; the button is disabled only after the last
            // command has been undone.
            if (commandStack.Count > 0)
            {
                UndoableCommand commandToUndo = (UndoableCommand)commandStack.Pop();
                commandToUndo.Undo();

                //if the undo stack is empty, then there are no more undoable operations
                if (commandStack.Count == 0) Globals.Ribbons.Ribbon2.buttonUndo.Enabled = false;
            }
        }

        public static void ClearUndoStacks()
        {
            undoStack.Clear();
            commandStack.Clear();
            Globals.Ribbons.Ribbon2.buttonUndo.Enabled = false;
        }

        /// <summary>
        /// Converts a 1-based column number to Excel letters, e.g. 28 gives "AB" (modulo 1 gives B,
        /// then 27/26=1 gives A). Zero or negative numbers give an empty string.
        /// </summary>
        public static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;

            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }
    }
}
