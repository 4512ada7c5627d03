/*
 * Keeps a single-level undo record for column insertions in Excel, held in static lists shared
 * across the add-in. AddToUndoList replaces whatever record exists with a new ExcelUndoRangeMap.
 * For an overwrite placement, it first reads the text of the columns that will be written over so
 * they can be put back. ClearUndoStacks empties both lists and disables the ribbon's undo button,
 * and GetExcelColumnName turns a 1-based column number into its letter name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanvinia.Helium.Common;
using System.Collections;
using Lanvinia.Helium.Client;

namespace HeliumExcelAddin.ExcelFrontEnd
{
    partial class ExcelUndoHandler
    {
        /// <summary>
        /// With a limit of 1, undoList holds one entry: the first record is added with index 1, and
        /// each later one replaces it with index 0.
        /// </summary>
        private const int undoLimit = 1;
        [Microsoft.VisualStudio.Tools.Applications.Runtime.Cached()]
        public static List<ExcelUndoRangeMap> undoList = new List<ExcelUndoRangeMap>();
        public static List<OverWriteUndoMap> overWriteList = new List<OverWriteUndoMap>();
        public static bool undoAction=false;
        public static string SelectedSheetName=string.Empty;
        public static IDictionary<int, IDictionary<int, List<string>>> overWriteMap = new Dictionary<int, IDictionary<int, List<string>>>();
        
        public static void AddToUndoList(string workbookName, string previousSheetName,string selectedColNumber, int numberOfCols, string sheetName,string locationOption, int numberOfRows)
        {
            try
            {
                AddUndoListImpl(workbookName, previousSheetName, selectedColNumber, numberOfCols, sheetName,locationOption, numberOfRows);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static void AddUndoListImpl(string workbookName, string previousSheetName, string selectedColNumber, int numberOfCols, string sheetName, string locationOption, int numberOfRows)
        {
            try
            {    
                ExcelUndoRangeMap eachRangeToUndo = new ExcelUndoRangeMap();
            
                OverWriteUndoMap eachOverWriteMap=new OverWriteUndoMap();
                IDictionary<Int32, List<string>> discardOverWriteMap = new Dictionary<Int32, List<string>>();
                
                bool overWriteExists=false;
                // Example: selectedColNumber "3" and numberOfCols 2 read columns 4 and 5 of the
                // active sheet, down to numberOfRows rows, stored under keys 1 and 2. A
                // non-numeric selectedColNumber makes Int32.Parse throw, and the exception is
                // rethrown to the caller.
                if (locationOption.Equals("OverwriteAfterSelection"))
                {
                    int[] tempCols = new int[numberOfCols];
                    int selectedValue = Int32.Parse(selectedColNumber);
                    List<string> columnValues = new List<string>();
                    for (int i = 0; i < tempCols.Length; i++)
                    {
                        selectedValue++;
                        int insertColsCount = tempCols.Length;
                        columnValues = getValuesInStrings(selectedValue, insertColsCount, numberOfRows);
                        int colIndex=i+1;
                        discardOverWriteMap.Add(colIndex, columnValues);
                    }
                    overWriteExists=true;
                }
                //Add only one undo doable item to the Undo list
                if (undoList.Count == 0)
                {
                    if(overWriteExists)
                        overWriteList.Add(new OverWriteUndoMap(undoLimit, discardOverWriteMap));

                    undoList.Add(new ExcelUndoRangeMap(workbookName, previousSheetName, undoLimit, selectedColNumber, numberOfCols, sheetName,locationOption, numberOfRows));
                }
                else if (undoList.Count <= undoLimit)
                {
                    // The last record is dropped before the new one is added, so the list does not
                    // grow; when the new call has no overwrite, an entry already in overWriteList
                    // stays in place.
                    eachRangeToUndo = undoList[undoList.Count - 1];
                    undoList.Remove(eachRangeToUndo);
                    if (overWriteExists)
                    {
                        if (overWriteList.Count > 0)
                        {
                            // Only the first overwrite entry is removed, and the new one takes
                            // index undoList.Count, which is 0 here because the last record was
                            // just removed.
                            eachOverWriteMap = overWriteList[0];
                            overWriteList.Remove(eachOverWriteMap);
                        }
                        overWriteList.Add(new OverWriteUndoMap(undoList.Count, discardOverWriteMap));
                    }
                    undoList.Add(new ExcelUndoRangeMap(workbookName, previousSheetName, undoList.Count, selectedColNumber, numberOfCols, sheetName,locationOption, numberOfRows));
                }
                undoAction = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs even when an exception propagates, so the undo button is enabled after a
                // failed call as well.
                Globals.Ribbons.Ribbon2.buttonUndo.Enabled = true;
            }
        }

        /// <summary>
        /// Reads the text of the first numberOfRows cells of a column of the active sheet, so an
        /// overwrite can put them back.
        /// </summary>
        private static List<string> getValuesInStrings(int columnNumber, int insertColsCount, int numberOfRows)
        {
            Microsoft.Office.Interop.Excel.Worksheet sheet = (Microsoft.Office.Interop.Excel.Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
            List<string> values = new List<string>();
            for (int row = 1; row <= numberOfRows; row++)
            {
                // An empty cell's Value2 is null and Convert.ToString turns it into an empty
                // string, so each column list gets one entry per row.
                values.Add(Convert.ToString(((Microsoft.Office.Interop.Excel.Range)sheet.Cells[row, columnNumber]).Value2));
            }
            return values;
        }

        public static void ClearUndoStacks()
        {
            ClearUndoStacksImpl();
        }

        private static void ClearUndoStacksImpl()
        {
            undoList.Clear();
            overWriteList.Clear();
            Globals.Ribbons.Ribbon2.buttonUndo.Enabled = false;
        }

        public static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            String columnName = String.Empty;
            int modulo;

            // Works as base 26 with digits 1 to 26 rather than 0 to 25: 28 gives modulo 1 and "B",
            // then dividend 1 gives "A", so "AB". For 26, modulo is 25, giving "Z", and the
            // dividend becomes 0. Zero or a negative number returns an empty string.
            while (dividend > 0)
            {
                modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }
            return columnName;
        }
    }
}
