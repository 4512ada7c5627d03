/*
 * Merges two sheets' contents, read as 0-based object matrices from MergeSheetHelper with headers
 * in row 0, by matching values in a key column chosen for each sheet. MergeMatrix builds one table
 * per sheet keyed on that column, merges them into a wide table sorted by key, and returns it as a
 * matrix with a header row. GetOutput instead flattens every cell of both sheets into
 * key/column/value rows and returns them as three parallel lists. Both paths read the same static
 * helper state, so the matrices and key column numbers must be set before either call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Lanvinia.Helium.Common;

namespace HeliumExcelAddin {
    public class MergeDataHandler {
        /// <summary>
        /// Long-format table reused by GetOutput: one row per cell, plus integer columns that fix
        /// output order.
        /// </summary>
        private DataTable _keyDataTable;
        /// <summary>
        /// Maps each key value to the order in which it was first seen, starting at 1; it is never
        /// cleared, so numbering carries over between GetOutput calls.
        /// </summary>
        private IDictionary<string,int> _kColumnOrderIndex = new Dictionary<string,int>();
        public MergeDataHandler() {
            BuildKeyDataTable();
        }

        /// <summary>
        /// Returns a dictionary with keys "k_column", "column_id" and "column_value", each holding
        /// one list; entry i of the three lists describes the same cell.
        /// </summary>
        public Dictionary<string, List<string>> GetOutput() {
            Dictionary<string, List<string>> outputDictionary = new Dictionary<string,List<string>>();
            string kColumn = "k_column";
            string columnId = "column_id";
            string columnvalue = "column_value";
            List<string> kColumnList = new List<string>();            
            List<string> columnIdList = new List<string>();
            List<string> columnValueList = new List<string>();
                                    
            // The table is filled afresh from both sheets on each call.
            Clear();
            PopulateKeyDataTable();
            // Rows are grouped by column position, then by first-seen key order; source columns
            // sort before merge columns because merge positions are offset past them.
            DataRow[] rowIdFilteredRows = _keyDataTable.Select("", "column_id_progr asc, row_id_progr asc");
            
            foreach (DataRow dr in rowIdFilteredRows) {
                kColumnList.Add(dr[kColumn].ToString());                
                columnIdList.Add(dr[columnId].ToString());
                columnValueList.Add(dr[columnvalue].ToString());
            }
            outputDictionary.Add(kColumn, kColumnList);
            outputDictionary.Add(columnId, columnIdList);
            outputDictionary.Add(columnvalue, columnValueList);
            return outputDictionary;
        }

        public object[,] MergeMatrix() {
         
            // The helper's key column numbers count from 1, while the matrices are indexed from 0.
            int sourceKcolIndex = MergeSheetHelper.KeyColumnNumSourceSheet - 1;
            int mergeKColIndex = MergeSheetHelper.KeyColumnNumMergeSheet - 1;
            object[,] outputArray = null;
            object[,] mergeSheetMatrix = MergeSheetHelper.MergeSheetMatrix;
            object[,] sourceSheetMatrix = MergeSheetHelper.SourceSheetMatrix;
            try {
                // The merge sheet's header wins when both are non-empty; the same name is used in
                // both tables so DataTable.Merge can match rows by primary key.
                string keyColumnName = "Key Column";
                if (!String.IsNullOrEmpty(sourceSheetMatrix[0, sourceKcolIndex].ToString()))
                {
                    keyColumnName = sourceSheetMatrix[0, sourceKcolIndex].ToString();
                }
                if (!String.IsNullOrEmpty(mergeSheetMatrix[0, mergeKColIndex].ToString()))
                {
                    keyColumnName = mergeSheetMatrix[0, mergeKColIndex].ToString();
                }
                DataTable sourceSheetTable = ConvertToDatatable(sourceSheetMatrix, sourceKcolIndex, MergeSheetHelper.SourceWorkSheetName, keyColumnName);
                DataTable mergeSheetTable = ConvertToDatatable(mergeSheetMatrix,mergeKColIndex,MergeSheetHelper.MergeWorkSheetName, keyColumnName );
                DataTable mergedTable = new DataTable();
                // Rows with the same key value are combined into one row; columns are kept apart
                // because each carries its sheet name as prefix.
                mergedTable.Merge(sourceSheetTable);
                mergedTable.Merge(mergeSheetTable);
                DataView dataView = mergedTable.DefaultView;
                // Sorting by the key column name orders the merged rows by key value.
                dataView.Sort = mergeSheetMatrix[0,mergeKColIndex].ToString();
                DataTable outputTable = dataView.ToTable();
                int columnCounter = 0;
                // One extra row holds the column names at index 0; data rows follow from index 1
                // in sorted order.
                outputArray = new object[(outputTable.Rows.Count) + 1, (outputTable.Columns.Count)];
                foreach (DataColumn dc in outputTable.Columns)
                {
                    outputArray[0, columnCounter] = dc.ColumnName;
                    columnCounter++;
                }
                int rowcounter = 1;
                foreach (DataRow dr in outputTable.Rows)
                {
                    int colCounter = 0;
                    foreach (DataColumn dc in outputTable.Columns)
                    {

                        outputArray[rowcounter, colCounter] = dr[dc.ColumnName];
                        colCounter++;
                    }
                    rowcounter += 1;
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or merging, such as two headers producing the same
                // column name, surfaces as a HeliumException.
                throw new HeliumException("Error occurred during merging.", ex.InnerException); ;
                
            }
            return outputArray;
           
    }

        public void Clear() {
            _keyDataTable.Clear();
        }

        private void BuildKeyDataTable() {
            _keyDataTable = new DataTable();
            _keyDataTable.Columns.Add("k_column",typeof(string));
            _keyDataTable.Columns.Add("column_id", typeof(string));
            _keyDataTable.Columns.Add("column_value", typeof(string));
            _keyDataTable.Columns.Add("column_id_progr", typeof(int));
            _keyDataTable.Columns.Add("row_id_progr", typeof(int));
        }
        /// <summary>
        /// Builds a table whose first column is the key, holding every distinct key once, followed
        /// by the other columns named "sheet.header".
        /// </summary>
        private DataTable ConvertToDatatable(object[,] arraySource, int keyCol,  string sheetname, string keyColumnName)
        {
            DataColumn nameKeyColumn;
            DataTable keyTable = new DataTable();
            // Making the key column the primary key enables Rows.Contains and Rows.Find below and
            // lets DataTable.Merge match rows across sheets.
            keyTable.PrimaryKey = new System.Data.DataColumn[] { nameKeyColumn = keyTable.Columns.Add(keyColumnName) };

            nameKeyColumn.DataType = typeof(object);
            nameKeyColumn.Unique = true;
            for (int i = 0; i < arraySource.GetLength(1); i++)
            {
                if (i != keyCol)
                {
                    // A sheet named "Data" with header "Price" gives the column "Data.Price".
                    nameKeyColumn = keyTable.Columns.Add(sheetname + "." + ((string.IsNullOrEmpty(arraySource[0, i].ToString())) ? "" : arraySource[0, i].ToString()));

                }
            }
            // Row 0 holds headers, so data starts at row 1; each row's values are laid out key
            // first, then the other columns in sheet order, matching the table's columns.
            for (int j = 1; j < arraySource.GetLength(0); j++)
            {
                List<object> tempColumns = new List<object>();
                tempColumns.Add(arraySource[j, keyCol]);
                for (int i = 0; i < arraySource.GetLength(1); i++)
                {
                    if (i != keyCol)
                    {

                        tempColumns.Add(arraySource[j, i]);

                    }
                }
                // A repeated key does not add a row; its non-empty values are appended to the
                // existing row's cells instead.
                if (!keyTable.Rows.Contains(arraySource[j, keyCol]))
                {
                    keyTable.Rows.Add(tempColumns.ToArray());
                }
                else
                {
                    try {
                        DataRow targetRow = keyTable.Rows.Find(arraySource[j, keyCol]);
                        for (int k = 0; k < tempColumns.Count; k++) {
                            if (k != 0 && !string.IsNullOrEmpty(Convert.ToString(tempColumns[k]))) {
                                // Values are joined with a comma only while the combined text plus
                                // separator stays under 8200 characters; otherwise the new value
                                // is not added. Example: existing "a" and new "b" give "a,b", an
                                // empty existing cell gives "b".
                                int length = (targetRow.ItemArray[k].ToString().Length + tempColumns[k].ToString().Length + 1);
                                if (length < 8200) {
                                    StringBuilder sb = new StringBuilder();
                                    if (string.IsNullOrEmpty(targetRow.ItemArray[k].ToString())) {
                                        sb.Append(tempColumns[k].ToString());
                                    }
                                    else {
                                        sb.Append(targetRow.ItemArray[k].ToString() + "," + tempColumns[k].ToString());
                                    }

                                    keyTable.Rows.Find(arraySource[j, keyCol]).SetField<string>(k, sb.ToString().Trim());
                                }
                        }
                    }
                }
                    catch (Exception){
                        
                    }
            }
        }

            return keyTable;
        }



        /// <summary>
        /// Adds one long-format row for every cell of both sheets below the header, tagging each
        /// with its key value, a "sheet.header" column id, a column position and the key's
        /// first-seen order.
        /// </summary>
        private void PopulateKeyDataTable()
        {
            int sourceKcolIndex = MergeSheetHelper.KeyColumnNumSourceSheet - 1;
            int mergeKColIndex = MergeSheetHelper.KeyColumnNumMergeSheet - 1;
            int columnIdProgr = 0;
            int colSeed = 0;
            int mergeColProgresive = 0;
            // The source sheet's key header is stored back on the helper for later use.
            MergeSheetHelper.KeyColumnHeader = MergeSheetHelper.SourceSheetMatrix[0, sourceKcolIndex].ToString();        
                           
            for (int r = 1; r < MergeSheetHelper.SourceSheetMatrix.GetLength(0); r++)
            {
                colSeed = 0;
                for (; colSeed < MergeSheetHelper.SourceSheetMatrix.GetLength(1); colSeed++)
                {
                    if (colSeed != sourceKcolIndex)
                    {
                        _keyDataTable.Rows.Add(MergeSheetHelper.SourceSheetMatrix[r, sourceKcolIndex], MergeSheetHelper.SourceWorkSheetName + "." + MergeSheetHelper.SourceSheetMatrix[0, colSeed], MergeSheetHelper.SourceSheetMatrix[r, colSeed].ToString(), colSeed, this.GetKColumnOrderIndex(MergeSheetHelper.SourceSheetMatrix[r, sourceKcolIndex].ToString()));
                    }
                    else
                    {
                        // The key column's own cells are stored too, under the column id "Temp
                        // Column".
                        _keyDataTable.Rows.Add(MergeSheetHelper.SourceSheetMatrix[r, sourceKcolIndex], "Temp Column", MergeSheetHelper.SourceSheetMatrix[r, colSeed].ToString(), colSeed, this.GetKColumnOrderIndex(MergeSheetHelper.SourceSheetMatrix[r, sourceKcolIndex].ToString()));
                    }
                }
            }                           
                // After the source loop colSeed equals the source column count, so with three
                // source columns the positions are 0 to 2 and merge columns start at 4; with no
                // source data rows it stays 0 and merge columns start at 1.
                int mergeColumnSeed = colSeed + 1;
                for (int r = 1; r < MergeSheetHelper.MergeSheetMatrix.GetLength(0); r++)
                {
                    columnIdProgr = mergeColumnSeed;
                    mergeColProgresive = 0;
                    for (; mergeColProgresive < MergeSheetHelper.MergeSheetMatrix.GetLength(1); mergeColProgresive++)
                    {
                        if (mergeColProgresive != mergeKColIndex)
                        {
                            _keyDataTable.Rows.Add(MergeSheetHelper.MergeSheetMatrix[r, mergeKColIndex], MergeSheetHelper.MergeWorkSheetName + "." + MergeSheetHelper.MergeSheetMatrix[0, mergeColProgresive], MergeSheetHelper.MergeSheetMatrix[r, mergeColProgresive].ToString(), columnIdProgr, this.GetKColumnOrderIndex(MergeSheetHelper.MergeSheetMatrix[r, mergeKColIndex].ToString()));
                        }
                        else
                        {
                            _keyDataTable.Rows.Add(MergeSheetHelper.MergeSheetMatrix[r, mergeKColIndex], "Temp Column", MergeSheetHelper.MergeSheetMatrix[r, mergeColProgresive].ToString(), columnIdProgr, this.GetKColumnOrderIndex(MergeSheetHelper.MergeSheetMatrix[r, mergeKColIndex].ToString()));
                        }
                        columnIdProgr += 1;
                    }
                }
            }

        /// <summary>
        /// Returns the stored order for a known key, otherwise assigns the next number. Example:
        /// keys "x", "y", "x" get 1, 2, 1.
        /// </summary>
        private int GetKColumnOrderIndex(string kColumn)
        {
            int index = 1;
            if (_kColumnOrderIndex.TryGetValue(kColumn, out index))
            {
                return index;
            }
            int indexToAdd = _kColumnOrderIndex.Count + 1;
            _kColumnOrderIndex.Add(kColumn,indexToAdd);
            return indexToAdd;
        }
    }
}
