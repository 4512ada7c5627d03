/*
 * Exposes add-in operations to COM clients through IAddinUtilities, acting on the first worksheet
 * of Excel's active workbook, the add-in's Helium task pane and its ribbon. The range methods
 * first block on the Helium client's readiness check and do nothing, or return null, when it
 * reports false. The other methods act directly on add-in state, raising the same handlers a
 * user's selection, link or button click would.
 */
using Lanvinia.Helium.Client;
using Microsoft.Office.Interop.Excel;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Threading;

namespace HeliumExcelAddin
{
    /// <summary>
    /// With no class interface, COM clients reach these members only through IAddinUtilities;
    /// deriving from StandardOleMarshalObject makes cross-apartment calls go through standard OLE
    /// marshaling.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class AddinUtilities : StandardOleMarshalObject, IAddinUtilities
    {
        public int threadId = 0;

        #region IAddinUtilities Members
        public bool WaitHeliumReady()
        {
            return ClientHelper.Instance.WaitHeliumReady();
            
        }

        
        /// <summary>
        /// rangeString is an address such as "A1:C3" resolved on the first worksheet; the whole
        /// array is assigned to Value2 in one interop call.
        /// </summary>
        public void SetRangeValues(string rangeString, object[,] values )
        {            
            if(ClientHelper.Instance.WaitHeliumReady())
            {                
                var sheet = (Worksheet)Globals.ThisAddIn.Application.Worksheets[1];
                Microsoft.Office.Interop.Excel.Range excelRange = sheet.get_Range(rangeString);
                excelRange.Value2 = values;                
            }            
        }

        /// <summary>
        /// The string is written through Value2 as it is, so Excel stores it as that raw value.
        /// </summary>
        public void SetRangeValue(string rangeString, string value)
        {
            if (ClientHelper.Instance.WaitHeliumReady())
            {                
                var sheet = (Worksheet)Globals.ThisAddIn.Application.Worksheets[1];
                Microsoft.Office.Interop.Excel.Range excelRange = sheet.get_Range(rangeString);
                excelRange.Value2 = value;
            }
        }

       
        /// <summary>
        /// For a multi-cell range Excel's own 1-based array is returned unchanged, so callers
        /// should index from 1 in both cases.
        /// </summary>
        public object[,] GetRangeValues(string rangeString)
        {
            if (ClientHelper.Instance.WaitHeliumReady())
            {                
                var sheet = (Worksheet)Globals.ThisAddIn.Application.Worksheets[1];
                Microsoft.Office.Interop.Excel.Range excelRange = sheet.get_Range(rangeString);
                // Value2 of a single cell is a scalar, not an array, so it is wrapped in a 1x1
                // array, 1-based as Excel's arrays are.
                object value2 = excelRange.Value2;
                object[,] value = value2 as object[,];
                if (value == null)
                {
                    value = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
                    value[1, 1] = value2;
                }
                return value;
            }
            // Null here means the readiness wait returned false, not that the range was empty.
            return null;
        }

        public void OpenTaskPane()
        {
            Globals.ThisAddIn.HeliumTaskPane.Visible = true; 
        }


        /// <summary>
        /// Unlike the range methods, this does not wait for readiness; the one-second pauses around
        /// raising the add-in's selection handling make each call take at least two seconds.
        /// </summary>
        public void SetSelection(string range)
        {
            
            var sheet = (Worksheet)Globals.ThisAddIn.Application.Worksheets[1];
            Microsoft.Office.Interop.Excel.Range excelRange = sheet.get_Range(range);
            excelRange.Select();
            System.Threading.Thread.Sleep(1000);
            Globals.ThisAddIn.triggerApplicationSelectionEvent();
            System.Threading.Thread.Sleep(1000);
        }

      
        /// <summary>
        /// The candidates come from the data descriptors the task pane currently holds, so the list
        /// reflects the last selection the pane has processed.
        /// </summary>
        public string[] GetAvailableFunctions()
        {
            return ClientHelper.Instance.GetMatchingFunctions(((HeliumTaskPaneControl)(Globals.ThisAddIn.HeliumTaskPane.Control)).DataDescriptors).Select(f=>f.DisplayName).ToArray();
        }


        /// <summary>
        /// Runs the function of that name or display name, among those the task pane offers for
        /// the selection, the way a click on its link does.
        /// </summary>
        public void TestFunctionClickEvent(string functionName,string dataPlacement)
        {
            // First throws InvalidOperationException when neither a display name nor a name
            // matches.
            Lanvinia.Helium.Common.FunctionDto function = ClientHelper.Instance.GetMatchingFunctions(((HeliumTaskPaneControl)(Globals.ThisAddIn.HeliumTaskPane.Control)).DataDescriptors)
                .First(f => f.DisplayName == functionName || f.Name == functionName);
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a DataPlacement member.
            Globals.ThisAddIn.TestFunctionClickEvent(function, (ThisAddIn.DataPlacement)Enum.Parse(typeof(ThisAddIn.DataPlacement), dataPlacement));
        }

        public void LaunchDebugger()
        { 
            Debugger.Launch();
        }
      
        public bool IsHeliumEnabled()
        {

            // Reports whether the ribbon's toggle button is enabled, not whether it is pressed.
            return Globals.Ribbons.Ribbon2.toggleButton1.Enabled;
        }

        public void InvokeAboutButton()
        {
            Globals.Ribbons.Ribbon2.TriggerButtonAboutClick();
        }
    
        public void InvokeMergeButton()
        {
            Globals.Ribbons.Ribbon2.TriggerButtonMergeClick();
        }
       
        public void InvokeUndoButton()
        {
            Globals.Ribbons.Ribbon2.TriggerButtonUndoClick() ;
        }
      
        public void InvokeChangeTypeButton(string dataTypeName)
        {
            Globals.ThisAddIn.triggerChangeTypeButtonClick(dataTypeName);
        }
      
        /// <summary>
        /// Returns the ribbon's tab names joined by "|", such as "TabA|TabB" for two tabs, or an
        /// empty string when there are none.
        /// </summary>
        public string GetTabs()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Microsoft.Office.Tools.Ribbon.RibbonTab tab in Globals.Ribbons.Ribbon2.Tabs)
            {
                if (sb.Length == 0)
                    sb.Append(tab.Name);
                else
                {
                    sb.Append("|");
                    sb.Append(tab.Name);
                }

            }
            return sb.ToString();                   

}

        #endregion
    }
}
