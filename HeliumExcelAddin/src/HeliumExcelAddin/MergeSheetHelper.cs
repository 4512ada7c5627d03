using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace HeliumExcelAddin
{
    /// <summary>
    /// class of commonly used methods for an worksheet
    /// </summary>
    public class MergeSheetHelper
    {
        #region Fields
        // standard base for rows and columns, kept static for better performance
        private static int _baseLength = 0;

        #endregion        

        #region Properties
        /// <summary>
        /// These are static, so every caller in the process shares one copy.
        /// </summary>
        public static object[,] SourceSheetMatrix { get; set; }
        public static int KeyColumnNumSourceSheet { get; set; }//KeyColumnNumber for source sheet
        
        public static object[,] MergeSheetMatrix { get; set; }
        public static int KeyColumnNumMergeSheet { get; set; }//KeyColumnNumber for merge sheet

        public static string SourceWorkSheetName { get; set; }
        public static string MergeWorkSheetName { get; set; }
        public static string KeyColumnHeader { get; set; }
        public static string DataTypeRecognized { get; set; }
        public static Dictionary<string, Lanvinia.Helium.Common.DataTypeDto> DatatypesDict { get; set; }
        #endregion


        #region Public Methods
        /// <summary>
        /// Gets a Range using four parameters for it's boundaries
        /// Default BASE value is 1! 
        /// </summary>
        /// <param name="firstRow">first row</param>
        /// <param name="firstCol">first col</param>
        /// <param name="lastRow">last row</param>
        /// <param name="lastCol">last col</param>
        /// <returns>range between parameters</returns>
        public static Range GetRange(Worksheet currentWorksheet, int firstRow, int firstCol, int lastRow, int lastCol)
        {
            Range firstCell = null;
            Range lastCell = null;
            Range range = null;

            // Row and column numbers are one-based and counted from the worksheet, not from
            // another range.
            firstCell = (Range)currentWorksheet.Cells[firstRow, firstCol];
            lastCell = (Range)currentWorksheet.Cells[lastRow, lastCol];
            range = currentWorksheet.get_Range(firstCell, lastCell);

            return range;
        }


        /// <summary>
        /// Finds the last not empty cell in a worksheet, in Values and Formulas
        /// </summary>
        /// <param name="currentRange">given work range</param>
        /// <returns>last row nr</returns>
        public static int FindLastNotEmptyRow(Range currentRange)
        {
            Range range = null;
            int maxRow = 0;

            // Search the full worksheet.
            Range rangeInValues = currentRange.Find("*", Type.Missing,
                XlFindLookIn.xlValues, XlLookAt.xlWhole,
                XlSearchOrder.xlByRows, XlSearchDirection.xlPrevious,
                Type.Missing, Type.Missing, Type.Missing);


            // A formula whose result is empty is missed by xlValues but found by xlFormulas, so
            // both searches are needed.
            Range rangeInFormula = currentRange.Find("*", Type.Missing,
            XlFindLookIn.xlFormulas, XlLookAt.xlWhole,
            XlSearchOrder.xlByRows, XlSearchDirection.xlPrevious, Type.Missing, Type.Missing, Type.Missing);

            // If found, range indicates cell containing the last value.
            if (rangeInValues != null)
            {
                maxRow = rangeInValues == null ? 0 : rangeInValues.Row;
                range = rangeInValues;
            }

            //if it's in the formula as well that continue
            if (rangeInFormula != null)
            {
                int formulaMaxRow = rangeInFormula == null ? 0 : rangeInFormula.Row;
                // Only a strictly later row replaces the values hit, so on a tie the values cell
                // is kept.
                if (formulaMaxRow > maxRow)//put the bigger value
                {
                    range = rangeInFormula;
                }
            }

            if (range != null)
            {
                // This is the absolute worksheet row, not an offset within currentRange.
                return range.Row;
            }
            else
            {
                // 0 means no non-blank cell; a real row is never 0.
                return 0;
            }
        }



        /// <summary>
        /// Finds the last not empty cell in a worksheet, in Values and Formulas
        /// </summary>
        /// <param name="currentRange">given work range</param>
        /// <returns>last col nr</returns>
        public static int FindLastNotEmptyColumn(Range currentRange)
        {
            Range range = FindLastNotEmptyColumnRange(currentRange);

            // 0 means no non-blank cell was found; otherwise this is the absolute worksheet
            // column.
            int maxCol = range == null ? 0 : range.Column;

            return maxCol;
        }

        /// <summary>
        /// Finds the last not empty cell in a worksheet, in Values and Formulas
        /// </summary>
        /// <param name="currentRange">given work range</param>
        /// <returns>the cell in the last not empty column</returns>
        public static Range FindLastNotEmptyColumnRange(Range currentRange)
        {
            Range range = null;
            int maxCol = 0;

            Range rangeInValues = null;
            // Search the full worksheet.
            rangeInValues = currentRange.Find("*", Type.Missing,
                XlFindLookIn.xlValues, XlLookAt.xlWhole,
                XlSearchOrder.xlByColumns, XlSearchDirection.xlPrevious,
                Type.Missing, Type.Missing, Type.Missing);

            Range rangeInFormula = null;
            rangeInFormula = currentRange.Find("*", Type.Missing,
                XlFindLookIn.xlFormulas, XlLookAt.xlWhole,
                XlSearchOrder.xlByColumns, XlSearchDirection.xlPrevious,
                Type.Missing, Type.Missing, Type.Missing);

            // If found, range indicates cell containing the last value.
            if (rangeInValues != null)
            {
                maxCol = rangeInValues == null ? 0 : rangeInValues.Column;
                range = rangeInValues;
            }

            //if it's in the formula as well that continue
            if (rangeInFormula != null)
            {
                int formulaMaxCol = rangeInFormula == null ? 0 : rangeInFormula.Column;
                // On a tie the values cell is kept, as in FindLastNotEmptyRow.
                if (formulaMaxCol > maxCol)//put the bigger value
                {
                    range = rangeInFormula;
                }
            }

            return range;

        }
        /// <summary>
        /// Read the content of a range
        /// </summary>
        /// <param name="currentRange">given range</param>
        /// <returns>the content in string format</returns>
        public static object[,] Read(Range currentRange)
        {
            object[,] retObject = null;
            try
            {
                // Returns a zero-based string matrix. It returns null for a null range or for a
                // single empty cell, whose Value is null.
                retObject = ReadImpl(currentRange);
            }
            catch
            {
                throw;
            }
            return retObject;
        }

        /// <summary>
        /// Checks the range for the values in Formulas
        /// </summary>
        /// <param name="range">range to search through</param>
        /// <returns>all the values in the given range</returns>
        public static object[,] ReadFormula(Range range)
        {
            object[,] retObject = null;
            try
            {
                // Each cell holds its formula text, or its constant as entered.
                retObject = ReadFormulaImpl(range);
            }
            catch
            {
                throw;
            }
            return retObject;
        }

        /// <summary>
        /// Gets a list with the columns name from a Current Worksheet
        /// </summary>
        /// <returns>List</returns>
        public static IList<int> GetColumnsListForWorksheet(Worksheet currentWorksheet)
        {
            List<int> columnsList = new List<int>();
            try
            {
                Range currentRange = null;
                // Whole-sheet columns start at column 1, so the list runs from 0 to the last used
                // column minus 1. Example: last used column 5 gives 0,1,2,3,4. An empty sheet
                // gives an empty list.
                currentRange = currentWorksheet.Columns;

                // The cast holds because GetColumnsListNameForRange always builds a List<int>.
                columnsList = (List<int>)GetColumnsListNameForRange(currentRange);
            }
            catch
            {
                throw;
            }
            return columnsList;
        }


        /// <summary>
        /// Gets a list with the worksheet names from a Workbook
        /// </summary>
        /// <returns>List</returns>
        public static IList<string> GetWorksheetListForWorkbook(Workbook currentWorkbook)
        {
            List<string> sheetList = new List<string>();
            try
            {            
                // Worksheets leaves out chart sheets.
                foreach (Worksheet ws in currentWorkbook.Worksheets)
                {
                    sheetList.Add(ws.Name);
                }
            }
            catch
            {
                throw;
            }
            return sheetList;
        }

        /// <summary>
        /// Get the Worksheet object with the given name from the workbook
        /// </summary>
        /// <returns>current worksheet</returns>
        public static Worksheet GetSelectedWorksheet(Workbook currentWorkbook, string sheetName)
        {
            Worksheet currentWorksheet = null;
            Sheets sheets = null;
            sheets = currentWorkbook.Worksheets;
            currentWorksheet = sheets[sheetName] as Worksheet;

            return currentWorksheet;
        }

        #endregion

        #region Private methods

        //All the methods below are used NOT by OBJECT-BASED APPROACH, but by PROCEDURAL COMPUTING

        /// <summary>
        /// gets the columns list from selected range's has the value in headers(row 1)
        /// </summary>
        /// <param name="startRange">selection</param>
        /// <returns>a list of columns</returns>
        private static IList<int> GetColumnsListNameForRange(Range startRange)
        {
            int firstCol = startRange == null ? 0 : startRange.Column;
            int lastCol = FindLastNotEmptyColumn(startRange);
            List<int> columnsList = new List<int>();
            for (int nr = firstCol; nr <= lastCol; nr++)
            {
                // Stored zero-based: column 1 becomes 0.
                columnsList.Add(nr - 1);
            }
            return columnsList;
        }

        /// <summary>
        /// Calculate the base of the starting point in case of a row or column is not 1
        /// </summary>
        /// <param name="currentRange">range to search though</param>
        private static void CalculateBaseImpl(Range currentRange)
        {
            Range xlColumns;
            // no -1 because of filtered start range with first value of 1!

            xlColumns = currentRange.Columns;
            _baseLength = xlColumns.Count;
        }



        /// <summary>
        /// Reads the range - implementation
        /// </summary>
        /// <param name="currentRange">given range</param>
        /// <returns>the excel worksheet data</returns>
        private static object[,] ReadImpl(Range currentRange)
        {
            object[,] retObject = null;

            retObject = DirectRead(currentRange);

            return retObject;
        }

        /// <summary>
        /// Checks the range for the values in Formulas implementation
        /// </summary>
        /// <param name="currentRange">range to search through</param>
        /// <returns>values found in Formula</returns>
        private static object[,] ReadFormulaImpl(Range currentRange)
        {
            object[,] retObject = null;

            if (currentRange != null)
            {
                object data = null;
                data = currentRange.Formula;
                if (data != null)
                {
                    object[,] content = data as object[,];
                    if (content == null)
                    {
                        // A single cell gives a scalar, not an array, so it is wrapped in a
                        // zero-based 1x1 array and converted with base 0.
                        content = new object[1, 1];
                        content[0, 0] = data;
                        retObject = ConvertToStrings(content, 0);
                    }
                    else
                    {
                        // A multi-cell range comes back as a one-based array, so it is converted
                        // with base 1.
                        retObject = ConvertToStrings(content, 1);
                    }
                }
            }

            return retObject;
        }

        /// <summary>
        /// Reads a range directly
        /// </summary>
        /// <param name="currentRange">range to be searched through</param>
        /// <returns>the read range</returns>
        private static object[,] DirectRead(Range currentRange)
        {
            object[,] retObject = null;
            if (currentRange != null)
            {
                // A multi-cell range returns an array even when its cells are empty; those cells
                // become "" below.
                object data = currentRange.get_Value(XlRangeValueDataType.xlRangeValueDefault);
                if (data != null)
                {
                    object[,] content = data as object[,];
                    if (content == null)
                    {
                        content = new object[1, 1];
                        content[0, 0] = data;
                        retObject = ConvertToStrings(content, 0);
                    }
                    else
                    {
                        retObject = ConvertToStrings(content, 1);
                    }
                }
            }
            return retObject;
        }

        /// <summary>
        /// Converts a given object matrix into a string matrix
        /// </summary>
        /// <param name="optionBase">Excel cannot guess what is the default first coordinate: 0 or 1, this info is passed in this param!</param>
        /// <returns>string matrix</returns>
        private static object[,] ConvertToStrings(object[,] oldValuesMatrix, int optionBase)
        {
            int firstDim = oldValuesMatrix.GetLength(0);
            int secondDim = oldValuesMatrix.GetLength(1);

            // The result is a string[,] typed as object[,], so storing anything other than a
            // string in it throws ArrayTypeMismatchException.
            object[,] newValuesMatrix = new string[firstDim, secondDim];
            // Example: a one-based 3x2 array with indices 1..3 and 1..2 maps to indices 0..2 and
            // 0..1.
            for (int row = optionBase; row <= firstDim + optionBase - 1; row++)
            {
                for (int col = optionBase; col <= secondDim + optionBase - 1; col++)
                {
                    if (oldValuesMatrix[row, col] == null)
                    {
                        //Nothing or empty space
                        newValuesMatrix[row - optionBase, col - optionBase] = string.Empty;
                    }
                    else
                    {
                        //Excel object convert toString()
                        newValuesMatrix[row - optionBase, col - optionBase] = oldValuesMatrix[row, col].ToString();
                    }
                }
            }
            return newValuesMatrix;
        } 
        #endregion
    }
}
