// Stands in for the Office enumerations (Microsoft.Office.Core) the add-in names, with Office's values.
namespace Microsoft.Office.Core
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }

    public enum MsoCTPDockPosition { msoCTPDockPositionRight = 2, msoCTPDockPositionFloating = 4 }

    public enum RibbonControlSize { RibbonControlSizeRegular = 0, RibbonControlSizeLarge = 1 }
}
