using System.Runtime.InteropServices;

namespace HeliumExcelAddin
{
    /// <summary>
    /// The automation interface the add-in hands out to Excel through
    /// RequestComAddInAutomationService, for scripts and tests that drive Helium.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAddinUtilities
    {
        bool WaitHeliumReady();
        void SetRangeValues(string rangeString, object[,] values);
        void SetRangeValue(string rangeString, string value);
        object[,] GetRangeValues(string rangeString);
        void OpenTaskPane();
        void SetSelection(string range);
        string[] GetAvailableFunctions();
        void TestFunctionClickEvent(string functionName, string dataPlacement);
        void LaunchDebugger();
        bool IsHeliumEnabled();
        void InvokeAboutButton();
        void InvokeMergeButton();
        void InvokeUndoButton();
        void InvokeChangeTypeButton(string dataTypeName);
        string GetTabs();
    }
}
