/*
 * Wraps a worksheet range, a valid-row count and a HeliumDataDto. DataLength returns that count,
 * DataType and Name come from the DTO, and GetData reads a cell's text through the add-in.
 */
using Lanvinia.Helium.Client;
using Lanvinia.Helium.Common;
using Microsoft.Office.Interop.Excel;
using System;

namespace HeliumExcelAddin
{
    public class ExcelDataManager
    {
        private HeliumDataDto _data;
        private Range _range;
        private int _rows;

        public ExcelDataManager(Range range, int validRows, HeliumDataDto data)
        {
            _data = data;
            _range = range;
            _rows = validRows;
        }

        public string GetData(int index)
        {
            // The index is zero-based: 0 reads row 1, column 1 of the range, since Cells counts
            // from 1 relative to the range.
            return Globals.ThisAddIn.GetCellText(_range.Cells[index + 1, 1] as Range);
        }
        
        public int DataLength
        {
            get
            {
                return _rows;
            }
        }

        public DataTypeDto DataType
        {
            get
            {
                return _data.DataType;
            }
        }

        public string Name
        {
            get
            {
                return _data.Name;
            }
        }
    }
}
