// Stands in for the Excel enumerations (Microsoft.Office.Interop.Excel) the add-in names, with
// Excel's values.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }

    /// <summary>
    /// Several of these enums lack members that Excel defines, such as xlCalculationSemiautomatic.
    /// </summary>
    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135 }

    public enum XlInsertShiftDirection { xlShiftDown = -4121 }

    public enum XlCellType { xlCellTypeLastCell = 11 }

    public enum XlFindLookIn { xlFormulas = -4123, xlValues = -4163 }

    public enum XlLookAt { xlWhole = 1, xlPart = 2 }

    public enum XlSearchOrder { xlByRows = 1, xlByColumns = 2 }

    public enum XlSearchDirection { xlNext = 1, xlPrevious = 2 }

    public enum XlHAlign { xlHAlignGeneral = 1, xlHAlignCenter = -4108 }

    public enum XlPlacement { xlMoveAndSize = 1 }

    public enum XlEnableCancelKey { xlInterrupt = 1 }

    public enum XlRangeValueDataType { xlRangeValueDefault = 10 }
}
