using System;
using System.Collections;
using HeliumExcelAddin;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Lanvinia.Helium.Client;
using Lanvinia.Helium.Common;
using Lanvinia.Helium.Common.Utilities;
using HeliumAddin;
using HeliumAddinInterfaces;
using HeliumAddin.Undo;
using Microsoft.Office.Tools;
using Microsoft.Vbe.Interop;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using Excel = Microsoft.Office.Interop.Excel;
using Microsoft.CSharp;

namespace HeliumExcelAddin
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObject(0)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase
    {

        public enum DataPlacement
        {
            NewSheet,
            InsertAfterSelection,
            OverwriteAfterSelection,
            Cancelled,
            None
        }

        private static System.Diagnostics.TraceSource trace = Logger.GetTraceSource("HeliumExcel", System.Diagnostics.SourceLevels.Verbose);
        private const string namespaceUri = "http://bradebex.com/helium/";
        private ClientHelper helper;
        private CustomTaskPane heliumTaskPane;
        private CustomTaskPane imageTaskPane;
        private Hashtable m_resourcePictures = null;
        private Office.CustomXMLPart m_customXmlPart;
        private string namespacePrefix;
        private DataTypeDto[] allVisibleDataTypes;
        private int maxSelection;
        private int dataTypingSampleSize;
        private bool heliumRibbonEnabled = false;
        private IHeliumExcelAddinPlugin plugin;
        private AddinUtilities addinUtilities;
        private string lastSelectionAddress = "";
        private int placementOffset = 0;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern short GetAsyncKeyState(int keyCode);

        // This method is called when an Excel add-in is loaded.
        // It is used to return an instance of the Active X containing the add-in for Excel
        // In this sample the instance of the addiutilities class which contains all methods used by the
        // Automation add-in is returned.
        protected override object RequestComAddInAutomationService()
        {
            if (this.addinUtilities == null)
            {
                this.addinUtilities = new AddinUtilities();
                //set this thread as the UI therad for this add-in. the methods called by the add-in
                // will be called using this UI thread
                this.addinUtilities.threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            }
            return this.addinUtilities;


        }

        public void triggerApplicationSelectionEvent()
        {
            this.heliumTaskPane_VisibleChanged(null, new System.EventArgs());
        }

        public void TestFunctionClickEvent(FunctionDto function, DataPlacement dataPlacement)
        {
            FunctionClickedArgs functionClickedArgs = new FunctionClickedArgs(function, ((HeliumTaskPaneControl)this.HeliumTaskPane.Control).DataDescriptors);
            this.heliumTaskPaneControl_FunctionClicked(null, functionClickedArgs);

        }

        public void triggerChangeTypeButtonClick(string dataTypeName){
            var ribbon = Globals.Ribbons.Ribbon2;
            var factory = ribbon.Factory;
            RibbonButton but = factory.CreateRibbonButton();
            
            but.Tag = helper.GetDataTypeByName(dataTypeName);
            this.but_Click(but, null);

        }

   
        
        private static void CheckForServerUpdate()
        {
            
            Cursor original=Cursor.Current;
            try
            {
                ServerStatusDto serverStatusResponse = ClientHelper.Instance.ServerUpdate("status");
                
                if (serverStatusResponse.Status)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    Cursor.Current = original;
                    if (MessageBox.Show(serverStatusResponse.Message, "UpdateCheckInfo Found", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        Cursor.Current = Cursors.WaitCursor; 
                        ServerStatusDto serverUpdateResponse = ClientHelper.Instance.ServerUpdate("server");
                        if (serverUpdateResponse.Status)
                        {
                            Cursor.Current = original;
                            System.Threading.Thread.Sleep(10000);
                            ClientHelper.Instance.ServerRestart("restart");
                            MessageBox.Show(serverUpdateResponse.Message, "Server Update Status");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error checking the status of the Helium Server.  error: " + ex.Message);
            }
            finally
            {
                Cursor.Current = original;
            }
        }

        private void NewInstallCheck()
        {
            try
            {
                string excelPluginPath = Path.Combine(Preferences.UserPreferencesDirectory, "excelplugin");

                if (!Directory.Exists(excelPluginPath))
                {
                    Directory.CreateDirectory(excelPluginPath);
                }
                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    var deployment = System.Deployment.Application.ApplicationDeployment.CurrentDeployment;
                    ApplicationInfo.Instance.Version = GetVersion();
                    if (deployment.IsFirstRun)
                    {
                        Uri uriBase = new Uri(Assembly.GetExecutingAssembly().CodeBase);
                        string startupPath = Path.GetDirectoryName(uriBase.LocalPath.ToString());
                        string deploymentPath = Path.Combine(startupPath, "excelplugin");

                        trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Click once application deploying from: '{0}'", deploymentPath);
                        if (Directory.Exists(deploymentPath))
                        {
                            foreach (FileInfo d in new DirectoryInfo(deploymentPath).GetFiles())
                            {
                                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Deploying: '{0}'", d.Name);
                                d.CopyTo(Path.Combine(excelPluginPath, d.Name), true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "NewInstallCheck error : {0}", ex.ToString());
            }

        }

        #region Helium Task Panel

        internal void CreateHeliumTaskPane()
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Creating Task Pane");
            var htp = new HeliumTaskPaneControl();
            htp.FunctionClicked += new HeliumTaskPaneControl.FunctionClickedHandler(this.heliumTaskPaneControl_FunctionClicked);
            htp.EditFunctionClicked += new HeliumTaskPaneControl.EditFunctionClickedHandler(this.heliumTaskPaneControl_EditFunctionClicked);
            htp.DataDescriptors = null;
            heliumTaskPane = this.CustomTaskPanes.Add(htp, "Helium");
            heliumTaskPane.VisibleChanged += new EventHandler(this.heliumTaskPane_VisibleChanged);
        }
        internal void CreateImageTaskPane()
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Creating Image Pane");
            var itp = new ImageTaskPaneControl();
            imageTaskPane = this.CustomTaskPanes.Add(itp, "Image Visualiser");
            imageTaskPane.VisibleChanged += new EventHandler(this.imageTaskPane_VisibleChanged);
            imageTaskPane.DockPosition = Office.MsoCTPDockPosition.msoCTPDockPositionFloating;
            imageTaskPane.Width = 300;
            imageTaskPane.Height = 225;
        }
        private void Application_SheetActivate(object Sh)
        {

            lastSelectionAddress = "";
            Application_SheetSelectionChange(Sh, Application.Selection as Excel.Range);
            CheckUndoRangeExists();

        }

        private void Application_SheetSelectionChange(object Sh, Excel.Range Target) 
        {

            if (!heliumRibbonEnabled)
                return;
            if (!HeliumTaskPane.Visible)
                return;
            Excel.Range r = Globals.ThisAddIn.Application.Selection as Excel.Range;
            if (r != null)
            {
                if (r.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing] == lastSelectionAddress)
                {
                    return;
                }
                lastSelectionAddress = r.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing];
            }
            try
            {
                List<DataDescriptorDto> descriptors = new List<DataDescriptorDto>();
                List<KeyValuePair<int, int>> ranges = new List<KeyValuePair<int, int>>();
                Excel.Range usedRange = Globals.ThisAddIn.Application.Intersect(((Excel.Worksheet)Globals.ThisAddIn.Application.ActiveSheet).UsedRange, r);
                Target = usedRange ?? r;

                if (Target != null)
                {
                    if (Target.Areas.Count > -1)
                    {
                        List<string> dataTypeNames = new List<string>();
                        List<int> skipCols = new List<int>();
                        int current = 1;

                        foreach (Excel.Range column in Target.Columns)
                        {
                            if (!skipCols.Contains(column.Column))
                            {
                                skipCols.Add(column.Column);
                                //merge the areas
                                Excel.Range mergedAreas = null;
                                int length = 0;
                                for (int i = 1; i <= Target.Areas.Count; i++)
                                {
                                    Object nothing = Type.Missing;
                                    if (Target.Areas[i].Column == column.Column)
                                    {
                                        if (mergedAreas == null)
                                        {
                                            mergedAreas = Target.Areas[i];
                                            length += Target.Areas[i].Rows.Count;
                                        }
                                        else
                                        {
                                            mergedAreas = Globals.ThisAddIn.Application.Union(mergedAreas, Target.Areas[i],
                                                nothing, nothing, nothing, nothing, nothing, nothing, nothing,
                                                nothing, nothing, nothing, nothing, nothing, nothing, nothing,
                                                nothing, nothing, nothing, nothing, nothing, nothing, nothing,
                                                nothing, nothing, nothing, nothing, nothing, nothing, nothing);
                                            length += Target.Areas[i].Rows.Count;
                                        }
                                    }
                                }

                                if (mergedAreas != null)
                                {



                                    List<DataDescriptorDto> guesses = this.GuessTypeArray(mergedAreas);
                                    foreach (DataDescriptorDto guess in guesses)
                                    {

                                        if (length > 1)
                                            guess.DataLength = length;
                                        descriptors.Add(guess);
                                        dataTypeNames.Add(guess.DataType.DisplayName);
                                    }
                                    for (int j = 0; j < guesses.Count; j++)
                                    {
                                        KeyValuePair<int, int> range = new KeyValuePair<int, int>(current, j + 1);
                                        ranges.Add(range);
                                    }
                                }
                                current++;
                            }
                        }

                        if (descriptors.Count > 0 && descriptors[0].DataType == null)
                        {
                            return;
                        }
                        
                        MergeSheetHelper.DataTypeRecognized = descriptors[0].DataType.TypeName;

                        Globals.Ribbons.Ribbon2.menuChangeType.Enabled = descriptors.Count < 2;
                        Globals.Ribbons.Ribbon2.butEdit.Enabled = descriptors.Count == 1  && 
                            (descriptors[0].DataType.TypeName == "Smiles" || descriptors[0].DataType.TypeName == "Molfile") && Target.Rows.Count == 1;

                        if (descriptors.Count == 1)
                        {
                            MarkTypeInChangetypeMenu(descriptors[0]);
                        }

                        ((HeliumTaskPaneControl)this.HeliumTaskPane.Control).DataDescriptors = descriptors.ToArray();
                        ((HeliumTaskPaneControl)this.HeliumTaskPane.Control).Update();
                        ExcelDataManager[] resources = new ExcelDataManager[descriptors.Count];

                        for (int j = 0; j < resources.Length; j++)
                        {
                            var range = ranges[j];
                            int sheetNum = range.Key;
                            int columnNum = ranges[j].Value;
                            int cols, rows;
                            GetCroppedSize((Target.Areas[sheetNum].Columns[columnNum, Type.Missing] as Excel.Range), out rows, out cols);
                            resources[j] = new ExcelDataManager(Target.Areas[sheetNum].Columns[columnNum, Type.Missing] as Excel.Range, rows, helper.CreateHeliumData(descriptors[j].DataType.TypeName, descriptors[j].DataType.TypeName));
                        }
                        if (ImageVisualiserTaskPane.Visible)
                        {
                            ((ImageTaskPaneControl)this.ImageVisualiserTaskPane.Control).SetResources(resources, helper);
                        }
                    }
                }
                else
                {
                    descriptors.Add(new DataDescriptorDto { DataType = helper.GetDataTypeByName("Null") });
                    ((HeliumTaskPaneControl)this.HeliumTaskPane.Control).DataDescriptors = descriptors.ToArray();
                    ((HeliumTaskPaneControl)this.HeliumTaskPane.Control).Update();

                    if (descriptors.Count > 0 && descriptors[0].DataType == null)
                    {
                        return;
                    }

                    Globals.Ribbons.Ribbon2.menuChangeType.Enabled = descriptors.Count < 2;
                    Globals.Ribbons.Ribbon2.butEdit.Enabled = descriptors.Count == 1 &&
                        (descriptors[0].DataType.TypeName == "Smiles" || descriptors[0].DataType.TypeName == "Molfile") && Target.Rows.Count == 1;

                    if (descriptors.Count == 1)
                    {
                        MarkTypeInChangetypeMenu(descriptors[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
            
        }

        private void Application_SheetChange(object Sh, Excel.Range target)
        {
            UndoManager.ClearUndoStacks();
        }

        private void EnableHeliumRibbon(bool enable)
        {
            foreach (RibbonControl control in Globals.Ribbons.Ribbon2.tabHeliumR2.Groups[0].Items)
            {
                control.Enabled = enable;
            }
            heliumRibbonEnabled = enable;
        }

        private void contextMenuClick(object sender, EventArgs e)
        {
        }

        private bool SetupChangeTypeMenu()
        {
            RibbonButton button = null;
            allVisibleDataTypes = helper.GetAllDataTypes();
            if (allVisibleDataTypes == null)
            {
                return false;
            }
            Array.Sort(allVisibleDataTypes, new Comparison<DataTypeDto>((first, second) => first.DisplayName.CompareTo(second.DisplayName)));
            foreach (DataTypeDto dataType in allVisibleDataTypes)
            {
                button = Globals.Factory.GetRibbonFactory().CreateRibbonButton();
                button.Label = dataType.DisplayName;
                button.Tag = dataType;
                button.Click += new RibbonControlEventHandler(this.but_Click);
                Globals.Ribbons.Ribbon2.menuChangeType.Items.Add(button);
            }
            return true;
        }

        private void Application_WorkbookActivate(Excel.Workbook Wb)
        {
            this.m_customXmlPart = null;
            foreach (Office.CustomXMLPart part in Wb.CustomXMLParts)
            {
                if (part.NamespaceURI == namespaceUri)
                {
                    this.m_customXmlPart = part;
                    break;
                }
            }
            if (this.m_customXmlPart == null)
            {
                string xml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><keyvalues xmlns=\"http://bradebex.com/helium/\"><keyvalue><key>mykey</key><value>myvalue</value></keyvalue></keyvalues>";
                this.m_customXmlPart = Wb.CustomXMLParts.Add(xml, Type.Missing);
            }
            CheckUndoRangeExists();
            this.namespacePrefix = this.m_customXmlPart.NamespaceManager.LookupPrefix(namespaceUri);
            if (HeliumTaskPane.Visible)
            {
                Globals.Ribbons.Ribbon2.toggleButton2.Enabled = true;
                Globals.Ribbons.Ribbon2.butEdit.Enabled = true;
                Globals.Ribbons.Ribbon2.butHideImage.Enabled = true;
                Globals.Ribbons.Ribbon2.butResizeImage.Enabled = true;
                Globals.Ribbons.Ribbon2.butShowImage.Enabled = true;
                Globals.Ribbons.Ribbon2.buttonMerge.Enabled = true;
            }
        }

        private void Application_WorkbookDeactivate(Excel.Workbook Wb)
        {
            if (Globals.ThisAddIn.Application.Workbooks.Count == 1)
            {
                Globals.Ribbons.Ribbon2.toggleButton2.Enabled = false;
                Globals.Ribbons.Ribbon2.butEdit.Enabled = false;
                Globals.Ribbons.Ribbon2.butHideImage.Enabled = false;
                Globals.Ribbons.Ribbon2.butResizeImage.Enabled = false;
                Globals.Ribbons.Ribbon2.butShowImage.Enabled = false;
                Globals.Ribbons.Ribbon2.buttonMerge.Enabled = false;
                Globals.Ribbons.Ribbon2.buttonUndo.Enabled = false;
                Globals.Ribbons.Ribbon2.menuChangeType.Enabled = false;
                DataDescriptorDto[] descriptors = new DataDescriptorDto[]
                {
                    new DataDescriptorDto { DataType = ClientHelper.Instance.GetDataTypeByName("Null") }
                };
                ((HeliumTaskPaneControl)this.HeliumTaskPane.Control).DataDescriptors = descriptors;
                ((HeliumTaskPaneControl)this.HeliumTaskPane.Control).Update();
            }
        }

        private void Workbook_BeforeSave(Excel.Workbook Wb, bool SaveAsUI, ref bool Cancel)
        {
            UndoManager.ClearUndoStacks();
        }

        public void RenderInExcel(object[,] inputs)
        {
            try
            {
                Excel.Range range = Globals.ThisAddIn.Application.Selection as Excel.Range;
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.Calculation= Excel.XlCalculation.xlCalculationManual;
                Globals.ThisAddIn.Application.EnableEvents = false;

                Excel.Workbook workBook = Globals.ThisAddIn.Application.ActiveWorkbook;
                Excel.Worksheet originalSheet = Globals.ThisAddIn.Application.ActiveSheet as Excel.Worksheet;
                Excel.Worksheet newSheet = Globals.ThisAddIn.Application.Worksheets.Add() as Excel.Worksheet;
                string newSheetName = newSheet.Name;
                List<string> sheetnames = MergeSheetHelper.GetWorksheetListForWorkbook(workBook).Where(s => s.StartsWith("Merge Sheet")).ToList();
                sheetnames = (from s in sheetnames select s.Replace("Merge Sheet", "")).ToList();
                for (int i = 1; i <= (sheetnames.Count + 1); i = i + 1)
                {
                    if (!sheetnames.Contains(i.ToString()))
                    {
                        newSheetName = "Merge Sheet" + i.ToString();
                        newSheet.Name = newSheetName;
                        break;
                    }
                }
                ((Excel.Worksheet)Globals.ThisAddIn.Application.Worksheets[newSheetName]).Move(Type.Missing, Globals.ThisAddIn.Application.Worksheets[Globals.ThisAddIn.Application.Worksheets.Count]);

                int numRows = inputs.GetLength(0);
                int numPropertyColumns = inputs.GetLength(1);
                Excel.Range firstCell = newSheet.Cells[1, 1] as Excel.Range;
                Excel.Range lastCell = newSheet.Cells[numRows, numPropertyColumns] as Excel.Range;
                Excel.Range topLeft = newSheet.Cells[1, 1] as Excel.Range;
                Excel.Range bottomRight = newSheet.Cells[1, numPropertyColumns] as Excel.Range;
                Excel.Range headerRange = newSheet.Range[topLeft, bottomRight];
                headerRange.Font.Bold = true;

                Excel.Range dataRange = newSheet.Range[firstCell, lastCell];
                dataRange.Value2 = inputs;

                newSheet.Columns.AutoFit();
                int fieldindex = 0;

                foreach (Excel.Range column in dataRange.Columns)
                {
                    DataTypeDto dataType = null;
                    if (MergeSheetHelper.DatatypesDict.ContainsKey(inputs[0, fieldindex].ToString()))
                    {
                        dataType = MergeSheetHelper.DatatypesDict[inputs[0, fieldindex].ToString()];
                    }

                    if (dataType != null)
                    {
                        if (dataType.TypeName.ToLower().Equals("molfile"))
                        {
                            foreach (Excel.Range cell in column.Cells)
                            {
                                if (cell.Value2 != null && !string.IsNullOrEmpty((string)cell.Formula))
                                {
                                    cell.RowHeight = 85;
                                    cell.ColumnWidth = 30.00;
                                }
                            }
                        }
                        HeliumExcelName.AddHeliumName(dataType.TypeName, string.Empty, column);
                    }
                    fieldindex++;
                }
                
                headerRange.RowHeight = 15.00;
                

                Stack<UndoItem> undoOperations = new Stack<UndoItem>();
                undoOperations.Push(PopulateUndoProperties(range, numPropertyColumns, newSheet.Name, originalSheet.Name, false, false));
                UndoManager.ExecuteCommand(new NewSheetCommand(undoOperations));

                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                Globals.ThisAddIn.Application.EnableEvents = true;
                Globals.ThisAddIn.Application.StatusBar = "";
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());

                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                Globals.ThisAddIn.Application.EnableEvents = true;
                Globals.ThisAddIn.Application.StatusBar = "";
            }

        }

        public List<DataDescriptorDto> GuessTypeArrayAcc(Excel.Range Target)
        {
            return this.GuessTypeArray(Target);
        }

        private void heliumTaskPane_VisibleChanged(object sender, EventArgs e)
        {
            Globals.Ribbons.Ribbon2.toggleButton1.Checked = heliumTaskPane.Visible;

            if (this.HeliumTaskPane.Visible)
            {
                Globals.Ribbons.Ribbon2.groupDataTools.Visible = true;
                //preprocess the range 
                Application_SheetSelectionChange(null, Application.Selection as Excel.Range);
            }
        }
        private void imageTaskPane_VisibleChanged(object sender, EventArgs e)
        {
            Globals.Ribbons.Ribbon2.toggleButton2.Checked = ImageVisualiserTaskPane.Visible;
        }
        public CustomTaskPane HeliumTaskPane
        {
            get
            {
                if (this.heliumTaskPane == null)
                {
                    this.CreateHeliumTaskPane();
                }

                return this.heliumTaskPane;
            }
        }
        public CustomTaskPane ImageVisualiserTaskPane
        {
            get
            {
                if (this.imageTaskPane == null)
                {
                    this.CreateImageTaskPane();
                }

                return this.imageTaskPane;
            }
        }

        private List<HeliumDataDto> GetInput(Excel.Range rangeSelection, FunctionClickedArgs functionInformation)
        {
            List<HeliumDataDto> inputs = new List<HeliumDataDto>();

            Excel.Worksheet worksheet = Globals.ThisAddIn.Application.ActiveSheet as Excel.Worksheet;
            if (worksheet != null)
            {
                inputs.AddRange(this.GetDataFromMultipleExcelRange(rangeSelection));

                if (inputs.Count == 0)
                {
                    inputs.Add(helper.CreateHeliumData("Null", "Name", ""));
                }
            }
            return inputs;
        }

        private void heliumTaskPaneControl_EditFunctionClicked(object sender, FunctionClickedArgs functionInformation)
        {
            Excel.Range rangeSelection = Globals.ThisAddIn.Application.Selection as Excel.Range;
            if (rangeSelection == null)
            {
                return;
            }
            List<HeliumDataDto> inputs = GetInput(rangeSelection, functionInformation);

            FunctionClickedArgs partialFunction = ClientHelper.Instance.EditPartialFunction(functionInformation, inputs);
            if (partialFunction != null)
            {
                try
                {
                    this.heliumTaskPaneControl_FunctionClicked(this, partialFunction);
                }
                catch (Exception ex)
                {
                    throw new HeliumException(partialFunction.Function.DisplayName + " experienced an error.", ex);
                }
                finally
                {
                    ClientHelper.Instance.DeletePartialFunction(partialFunction.Function.Name);

                    // Since this was a partial function, it may have lead to a change in functions, Update the TaskPane
                    ClientHelper.Instance.OnFunctionsChanged(null, null);
                }
            }


        }

        private void heliumTaskPaneControl_FunctionClicked(object sender, FunctionClickedArgs functionInformation)
        {
            Excel.Range rangeSelection = Globals.ThisAddIn.Application.Selection as Excel.Range;


            List<HeliumDataDto> inputs = GetInput(rangeSelection, functionInformation);

            ProcessDto process = helper.StartInitializedProcess(functionInformation.Function, inputs.ToArray());
            if (process == null)
            {
                return;
            }

            DataPlacement dataPlacement = GetDataPlacement(functionInformation.Function);
            if (dataPlacement == DataPlacement.Cancelled)
            {
                helper.DeleteProcess(process.Pid);
                return;
            }
            helper.WaitForCompletionWithProgressDialog(process, new ClientHelper.ResultsCallback(
                delegate(IList<HeliumDataDto> outputs)
                {
                    List<HeliumDataDto> allData = new List<HeliumDataDto>();

                    if (dataPlacement == DataPlacement.NewSheet && functionInformation.Function.Multiplicity != FunctionMultiplicity.OneToOne)
                    {
                        allData.AddRange(inputs);
                    }
                    if (outputs != null)
                    {
                        allData.AddRange(outputs);

                        bool insertHeaderRow = false;
                        //see if we have a header row on the input
                        if (helper.IsHeaderRowInsertsEnabled() && dataPlacement != DataPlacement.NewSheet)
                        {
                            string address = GetCellAddresses((Excel.Range)rangeSelection.Cells[1, 1])[0];
                            Excel.Range firstColumn = rangeSelection.EntireColumn.Cells[1, 1];
                            string headerText = GetCellText(firstColumn);
                            DataTypeDto dataType = helper.GuessTypeFromHeader(headerText);
                            if (dataType.TypeName == functionInformation.DataDescriptors[0].DataType.TypeName)
                            {
                                insertHeaderRow = true;
                            }
                            else
                            {
                                dataType = helper.GuessDataTypeForData(new List<string> { headerText });
                                if (dataType.TypeName != functionInformation.DataDescriptors[0].DataType.TypeName)
                                {
                                    bool hasHeaderRows = (outputs.Count > 0 && outputs[0].Data.Count > 0) && address.EndsWith("$1");
                                    insertHeaderRow = hasHeaderRows ? string.IsNullOrEmpty(outputs[0].Data[0]) : true;
                                }
                            }
                        }


                        
                        if (!IsOutputEmpty(outputs))
                        {
                            try
                            {
                                using (new MemoryFailPoint(GetMBRange(outputs)))
                                {
                                    PlaceInExcel(allData, dataPlacement, process, insertHeaderRow);
                                }
                            }
                            catch (InsufficientMemoryException)
                            {
                                // if we get an insufficient memory error, allow the user to retry with the background job selector
                                process.PlaceInBackground = true;
                                InfoDialog infoDialog = new InfoDialog(String.Format("Insufficient memory available to download the results from the {0} function into Excel. Please free up memory and Select job {0}(pid={1}) from Helium Job Control and click 'Get Results'.", process.FunctionDisplayName, process.Pid));
                                infoDialog.StartPosition = FormStartPosition.CenterParent;
                                infoDialog.ShowDialog();
                            }


                            //assume output dataTypes are same in same order as inputs but stop after 1 column
                            if (inputs.Count > 0 && allData[0].DataType == inputs[0].DataType)
                            {
                                DataDescriptorDto dd = inputs[0].ToDataDescriptorDto();
                                this.UpdateHeliumTaskPanel(new DataDescriptorDto[1] { dd });
                            }
                        
                        }
                        else
                        {
                            ShowInfoDialog(process.FunctionDisplayName);
                        }
                    }
                    else
                    {
                        EnableCell();
                    }
                }));

        }

        private int GetMBRange(IList<HeliumDataDto> data)
        {
            var range = 1 + (((data.Count * (data[0].Data.Count) * 20) >> 20));

            if (range == 0)
                range = 1;
            return range;
        }

        #endregion

        #region Misc Methods

        void UpdateHeliumTaskPanel(DataDescriptorDto[] dataDescriptor)
        {
            if (((HeliumTaskPaneControl)this.HeliumTaskPane.Control).InvokeRequired)
            {
                ((HeliumTaskPaneControl)this.HeliumTaskPane.Control).Invoke((MethodInvoker)delegate()
                {
                    this.UpdateHeliumTaskPanel(dataDescriptor);
                });
            }
            else
            {
                ((HeliumTaskPaneControl)this.HeliumTaskPane.Control).DataDescriptors = dataDescriptor;
                ((HeliumTaskPaneControl)this.HeliumTaskPane.Control).Update();
            }
        }


        private DataPlacement GetDataPlacement(FunctionDto function)  
        {

            if (!string.IsNullOrEmpty(function.OutputDialogName))
            {
                return DataPlacement.None;
            }

            if (function.Multiplicity == FunctionMultiplicity.OneToOne && !ControlKeyDown())
            {
                return DataPlacement.NewSheet;
            }

            // prompt for a decision
            DataPlacementDialog decision = new DataPlacementDialog();
            decision.Placement = function.Multiplicity == FunctionMultiplicity.OneToOne ? DataPlacement.NewSheet : DataPlacement.InsertAfterSelection;
            decision.StartPosition = FormStartPosition.CenterParent;
            if (decision.ShowDialog() == DialogResult.OK)
            {
                return decision.Placement;
            }

            return DataPlacement.Cancelled;
        }

        private void InsertHeaderRowIfNeeded(Excel.Worksheet sheet)
        {
            Excel.Range firstRow = sheet.Range["A1", "A1"].EntireRow;
            firstRow.Insert(Excel.XlInsertShiftDirection.xlShiftDown, System.Reflection.Missing.Value);
        }
        private void PlaceInExcel(IList<HeliumDataDto> inputs, DataPlacement dataPlacement, ProcessDto process, bool headerExists)
        {


            Excel.Worksheet sheet = Globals.ThisAddIn.Application.ActiveSheet as Excel.Worksheet;
            if (sheet == null)
            {
                Globals.ThisAddIn.Application.Workbooks.Add(Type.Missing);
                sheet = Globals.ThisAddIn.Application.ActiveSheet as Excel.Worksheet;
            }


            try
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Inserting data into Excel");

                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.Calculation= Excel.XlCalculation.xlCalculationManual;
                Globals.ThisAddIn.Application.EnableEvents = false;

                Excel.Worksheet originalSheet = GetActiveWorkBook().ActiveSheet as Excel.Worksheet;
                Excel.Range selection = GetSelectedCells();
                Stack<UndoItem> undoOperations = new Stack<UndoItem>();

                Excel.Areas selectedAreas = selection.Areas;
                
                int maxSelection = 100000;
                Excel.Range[] refRanges = new Excel.Range[selection.Areas.Count];
                Excel.Range totalRange = null;
                //Setting the rowCount and columnCount value based on the Range
                int numPropertyRows, numPropertyColumns;
                GetCroppedSize(selection, out numPropertyRows, out numPropertyColumns);
              




                if (dataPlacement == DataPlacement.NewSheet)
                {
                    sheet = GetNewWorksheet(process.FunctionDisplayName);
                    

                    // when placing into a new sheet, leave room for the header row
                    totalRange = sheet.Range["A2", "A2"];

                    undoOperations.Push(PopulateUndoProperties(selection, inputs.Count, sheet.Name, originalSheet.Name, headerExists, false));
                }
                else
                {
                    undoOperations.Push(PopulateUndoProperties(selection, inputs.Count, String.Empty, originalSheet.Name, headerExists, false));

                    // placing back into current sheet. Insert empty columns where needed
                    bool hasInserted = false;

                    if (selectedAreas != null && selectedAreas.Count > 0)
                    {
                        //Sorting out placement so data will sit right on selections

                        int i = 0;
                        foreach (Excel.Range area in selectedAreas)
                        {
                            if (dataPlacement == DataPlacement.InsertAfterSelection && !hasInserted)
                            {
                                area.Offset[0, area.Columns.Count].Resize[Type.Missing, inputs.Count].EntireColumn.Insert();
                                hasInserted = true;
                            }
                            if (totalRange == null)
                            {
                                totalRange = area.Resize[numPropertyRows, area.Columns.Count].Offset[placementOffset, area.Columns.Count];
                                
                            }

                            else if (totalRange.Row > area.Row)
                            {
                                totalRange = area.Resize[numPropertyRows, area.Columns.Count].Offset[placementOffset, area.Columns.Count];

                            }

                            refRanges[i] = area.Resize[numPropertyRows, area.Columns.Count].Offset[placementOffset, area.Columns.Count];
                            i++;
                        }
                    }
                    else
                    {
                        if (dataPlacement == DataPlacement.InsertAfterSelection)
                        {
                            //inser new columns at selection.
                            selection.Offset[0, selection.Columns.Count].Resize[Type.Missing, inputs.Count].EntireColumn.Insert();
                        }
                        totalRange = selection.Resize[numPropertyRows, selection.Columns.Count].Offset[placementOffset, selection.Columns.Count];
                    }


                }


                List<Tuple<string, string, Excel.Range>> heliumNames = new List<Tuple<string,string,Excel.Range>>();

                Excel.Range[] usedRanges = new Excel.Range[selection.Areas.Count];
                for (int i = 0; i < inputs.Count; i++)
                {
                    HeliumDataDto data = inputs[i];
                    DataTypeDto dt = data.DataType;
                    string dtname = dt.TypeName;
                    bool setCellValuesByBlock = true;
                    

                    int j = 0;
                    if (dataPlacement != DataPlacement.NewSheet)
                    {
                        foreach (Excel.Range area in selection.Areas)
                        {
                            usedRanges[j] = sheet.Cells[refRanges[j].Row, refRanges[j].Column + i];
                            j++;
                        }
                    }

                    //Selecting the cells
                    Excel.Range dataRange = sheet.Cells[totalRange.Row, totalRange.Column + i];
                    if (!headerExists && helper.IsHeaderRowInsertsEnabled() && dataPlacement != DataPlacement.NewSheet && i < 1)
                    {
                        Excel.Range headerCell = InsertHeaderCell(totalRange);
                        headerExists = true;
                        undoOperations.Push(PopulateUndoProperties(headerCell, inputs.Count, sheet.Name, originalSheet.Name, headerExists, true));
                        if (dataPlacement != DataPlacement.NewSheet)
                            originalSheet.Range[GetRangeString(selection), System.Reflection.Missing.Value].Select();
                    }

                    int propertyCount = data.Data.Count;


                    if (propertyCount >= 1)
                    {
                        try
                        {

                            dataRange = dataRange.Resize[propertyCount, 1];
                            if (dataPlacement != DataPlacement.NewSheet)
                            {
                                j = 0;
                                foreach (Excel.Range selectedRange in selection.Areas)
                                {



                                    int rowCount = selectedRange.Rows.Count;


                                    if (rowCount > maxSelection)
                                    {
                                        rowCount = propertyCount;
                                    }
                                    usedRanges[j] = usedRanges[j].Resize[rowCount, 1];
                                    j++;
                                }


                            }
                        }
                        catch
                        {
                            MessageBox.Show("Too many rows for Excel to handle!");
                        }


                        // not strings
                        if (dtname != "String")
                            heliumNames.Add(new Tuple<string, string, Excel.Range>(dtname, totalRange.Row>1? (data.Name!=null?data.Name:data.DataType.TypeName):String.Empty, dataRange.EntireColumn.Resize[propertyCount + totalRange.Row - 1, 1]));
                        


                        if ( plugin!=null && plugin.HandlesType(dt.TypeName))
                        {
                            SetDataValues(dataPlacement, data, selection, usedRanges, dataRange, propertyCount, "Plugin");
                            setCellValuesByBlock = false;
                        }
                        else if (dt.TypeName == "Image" || dt.HasImageRepresentation)
                        {
                            if (propertyCount < 100)
                            {
                                for (int z = 0; z < propertyCount; z++)
                                {
                                    dataRange = sheet.Cells[totalRange.Row + z, totalRange.Column + i];
                                    InsertPicture(dataRange, dt, this.CreateUniqueKey(), data.Data[z], true);
                                    if (z % 5 == 0)
                                    {
                                        Globals.ThisAddIn.Application.StatusBar = "...Loading image " + z;
                                    }
                                }
                                Globals.ThisAddIn.Application.StatusBar = "";
                                setCellValuesByBlock = false;
                            }
                            else
                            {
                                SetDataValues(dataPlacement, data, selection, usedRanges, dataRange, propertyCount, dt.TypeName);
                            }
                        }
                        else
                        {
                            SetDataValues(dataPlacement, data, selection, usedRanges, dataRange, propertyCount, dt.TypeName);
                        }

                        if (headerExists || dataPlacement == DataPlacement.NewSheet)
                        {
                            Excel.Range headerCell = dataRange.EntireColumn.Cells[1, 1];
                            string headerText = data.Name;
                            if ((string.IsNullOrEmpty(headerText) | headerText == System.String.Empty) & dataPlacement == DataPlacement.NewSheet)
                                headerText = data.DataType.DisplayName;
                            SetHeaderCellValue(headerCell, headerText);
                        }

                        if (setCellValuesByBlock)
                        {
                            dataRange.EntireColumn.AutoFit();
                        }
                    }
                    
                }
               

                if (dataPlacement == DataPlacement.InsertAfterSelection)
                {
                    UndoManager.ExecuteCommand(new InsertColumnCommand(undoOperations));

                }
                else if (dataPlacement == DataPlacement.OverwriteAfterSelection)
                {
                    UndoManager.ExecuteCommand(new OverwriteColumnCommand(undoOperations));
                }
                else
                {
                    UndoManager.ExecuteCommand(new NewSheetCommand(undoOperations));
                }
                HeliumExcelName.AddHeliumNames(heliumNames);


            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Unhandled exception in PlaceInExcel: {0}", ex.ToString());
                MessageBox.Show("Error placing the results of " + process.FunctionDisplayName + " into Excel.  error: " + ex.Message);
            }
            finally
            {
                Globals.ThisAddIn.Application.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
                Globals.ThisAddIn.Application.StatusBar = "";

                if (dataPlacement == DataPlacement.NewSheet)
                {
                    Excel.Range selCells = sheet.Cells.SpecialCells(Excel.XlCellType.xlCellTypeLastCell, Type.Missing);
                    Excel.Range rangeToSelectAfter = sheet.Range["A2", "A" + selCells.Row.ToString()];
                    rangeToSelectAfter.Activate();
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Finished inserting data into Excel");
                }

                if (dataPlacement != DataPlacement.NewSheet)
                {
                    EnableCell();
                }
            }
        }

        private UndoItem PopulateUndoProperties(Excel.Range range, int columnCount, string newWorksheetName, string previousWorksheet, bool headerExists, bool rowInsert)
        {
            //Collecting properties for Undo
            UndoItem undoProperties = new UndoItem();
            List<UndoSubItem> subitems = new List<UndoSubItem>();
            Excel.Worksheet usedSheet = Globals.ThisAddIn.Application.ActiveWorkbook.Sheets[previousWorksheet] as Excel.Worksheet;
            if (range.Rows.Count > 1000000)
            {
                undoProperties.EntireColumnSelected = true;
            }
            else if (range.Columns.Count == 16384)
            {
                undoProperties.EntireRowSelected = true;
            }

            undoProperties.SelectedRange = GetRangeString(range);
            undoProperties.WorkbookName = Globals.ThisAddIn.Application.ActiveWorkbook.Name;
            undoProperties.CreatedSheetName = newWorksheetName;
            undoProperties.WorksheetName =  previousWorksheet;
            undoProperties.RowInsert = rowInsert;
            Excel.Range usedRange =Globals.ThisAddIn.Application.Intersect(usedSheet.UsedRange, range);
            if (usedRange != null)
            {
                range = usedRange;
            }
            Excel.Range unionColumns = null;
            if (range.Columns.Count > 1)
                range = range.Offset[Type.Missing, (range.Columns.Count - 1)];

            for (int i = 1; i <= columnCount; i++)
            {
                Excel.Range dataRange = range.Offset[Type.Missing, i];
                UndoSubItem usi = new UndoSubItem();
                usi.ColumnNumber = dataRange.Column;
                usi.RowHeight = dataRange.RowHeight;
                usi.ColumnWidth = dataRange.ColumnWidth;
                string address = GetRangeString(dataRange);
                usi.PreviousFormulas = new KeyValuePair<string, object>(address, dataRange.Formula);
                usi.PreviousValues = new KeyValuePair<string, object>(address, dataRange.Value2);

                subitems.Add((usi));
                object missing = System.Type.Missing;
                unionColumns = unionColumns != null ? Globals.ThisAddIn.Application.Union(unionColumns, dataRange.EntireColumn.Cells[1, 1],
                    missing, missing, missing, missing, missing, missing, missing,
                    missing, missing, missing, missing, missing, missing, missing,
                    missing, missing, missing, missing, missing, missing, missing,
                    missing, missing, missing, missing, missing, missing, missing) : dataRange.EntireColumn.Cells[1, 1];



            }
            if (headerExists)
            {
                Excel.Range header = unionColumns.Resize[1, columnCount];
                undoProperties.HeaderValues = new KeyValuePair<string, object>(GetRangeString(header), header.Value2);
            }
            undoProperties.Subitems = subitems;
            return undoProperties;
        }

        private Excel.Workbook GetActiveWorkBook()
        {
            Excel.Workbook activeWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            if (activeWorkbook == null)
            {
                activeWorkbook = Globals.ThisAddIn.Application.Workbooks.Add(System.Reflection.Missing.Value);
                activeWorkbook.Activate();
            }
            return activeWorkbook;
        }

        private Excel.Range GetSelectedCells()
        {
            Excel.Range selection = Globals.ThisAddIn.Application.Selection as Excel.Range;
            if (selection == null)
            {
                selection = GetActiveWorkBook().ActiveSheet.Cells[1, 1];
            }
            return selection;
        }

        private Excel.Worksheet GetNewWorksheet(string name)
        {
            Excel.Worksheet sheet = Globals.ThisAddIn.Application.Worksheets.Add() as Excel.Worksheet;
            sheet.Move(Type.Missing, Globals.ThisAddIn.Application.Worksheets[Globals.ThisAddIn.Application.Worksheets.Count]);

            this.SetUniqueSheetName(sheet, name);
            return sheet;
        }

        private Excel.Range InsertHeaderCell(Excel.Range range)
        {
            Excel.Range headerCell = range.EntireColumn.Cells[1, 1];
            Excel.Range headerRow = headerCell.EntireRow;
            headerRow.Insert(Excel.XlInsertShiftDirection.xlShiftDown, missing);
            return headerCell;
        }

        private void SetHeaderCellValue(Excel.Range header, string headerText)
        {
            if (header != null)
            {
                header.Value2 = headerText;
                header.Font.Bold = true;
                header.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;     
            }
        }

        private void SetCellValues(Excel.Range r, object[,] saRet)
        {
            try
            {
                r.Value2 = saRet;
            }
            catch
            {
                int i = 0;
                foreach (Excel.Range c in r.Cells)
                {
                    string cellVal = saRet[i, 0].ToString();
                    if (cellVal.StartsWith("="))
                    {
                        c.Value2 = string.Format("'{0}", cellVal);
                    }
                    else
                    {
                        c.Value2 = cellVal;
                    }
                    i++;
                }
            }
        }

        private void SetDataValues(DataPlacement dataPlacement, HeliumDataDto data, Excel.Range selection, Excel.Range[] usedRanges, Excel.Range dataRange, int propertyCount, string typeName)
        {
            // a new sheet takes the whole column at once; otherwise each selected area takes the
            // next of the values, beside it
            if (dataPlacement == DataPlacement.NewSheet)
            {
                SetCellValues(dataRange, GetCellValues(data, 0, propertyCount, typeName));
                return;
            }
            int offset = 0;
            foreach (Excel.Range usedRange in usedRanges)
            {
                int count = Math.Min(usedRange.Rows.Count, propertyCount - offset);
                if (count <= 0)
                {
                    break;
                }
                SetCellValues(usedRange.Resize[count, 1], GetCellValues(data, offset, count, typeName));
                offset += count;
            }
        }

        private object[,] GetCellValues(HeliumDataDto data, int offset, int count, string typeName)
        {
            // numbers and booleans go in as such, so that Excel can calculate with them
            object[,] values = new object[count, 1];
            for (int i = 0; i < count; i++)
            {
                string text = data.Data[offset + i];
                double? number = (typeName == TypeNames.Integer || typeName == TypeNames.Decimal) ? NumberValidator.GetDouble(text) : null;
                bool booleanValue;
                if (number != null)
                {
                    values[i, 0] = number.Value;
                }
                else if (typeName == TypeNames.Boolean && bool.TryParse(text, out booleanValue))
                {
                    values[i, 0] = booleanValue;
                }
                else
                {
                    values[i, 0] = text;
                }
            }
            return values;
        }

        private bool IsOutputEmpty(IList<HeliumDataDto> outputs)
        {
            //WORKAROUND - check if any outputs were all surpressed, if so show information dialog with function display name
            if (outputs != null)
            {
                int outputCount = outputs.Count;
                int emptyCount = 0;
                int totalCount = 0;
                for (int i = 0; i < outputCount; i++)
                {
                    HeliumDataDto dto = outputs[i];
                    totalCount += dto.Data.Count;
                    for (int j = 0; j < dto.Data.Count; j++)
                    {
                        string s = dto.Data[j];
                        if (s == string.Empty)
                        {
                            emptyCount++;
                        }
                    }
                }
                if (totalCount == emptyCount)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        private void ShowInfoDialog(string functionName)
        {
            Lanvinia.Helium.Client.InfoDialog info = new Lanvinia.Helium.Client.InfoDialog(String.Format("{0} returned no data.", functionName));
            info.StartPosition = FormStartPosition.CenterParent;
            info.ShowDialog();
        }

        private List<string> GetCellAddresses(Excel.Range range)
        {
            List<string> cellAddresses = new List<string>();
            if (range != null)
            {
                foreach (Excel.Range cell in range.Cells)
                {
                    cellAddresses.Add(cell.Address[Type.Missing, Type.Missing, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]);
                }
            }
            return cellAddresses;
        }

        private string GetRangeString(Excel.Range range)
        {
            string rangeString = String.Empty;
            foreach (Excel.Range area in range.Areas)
            {
                string topLeft = UndoManager.GetExcelColumnName(area.Column);
                string bottomRight = UndoManager.GetExcelColumnName(area.Column + area.Columns.Count - 1);
                if (rangeString.Equals(String.Empty))
                    rangeString = topLeft + range.Row + ":" + bottomRight + (area.Rows.Count + area.Row - 1);
                else
                    rangeString = rangeString + "," + topLeft + area.Row + ":" + bottomRight + ((area.Rows.Count + area.Row - 1));
            }
            return rangeString;
        }

        private void GetRangeValuesAndFormulas(Excel.Range range, out object[,] value2, out object[,] formula) {


            int cols, rows;
            GetCroppedSize(range, out rows, out cols);
            

            value2 = new object[rows, cols];
            formula = new object[rows, cols];

            for (int i = 1; i <= cols; i++)
            {
                for (int j = 1; j <= rows; j++)
                {
                    value2[j - 1, i - 1] = range.Cells[j, i].Value2;
                    formula[j - 1, i - 1] = range.Cells[j, i].Formula;
                }
            }

        }


        private void SetUniqueSheetName(Excel.Worksheet sheet, string name)
        {
            int count = 1;
            bool isSheetNameSet = false;
            string append = "";
            string valueToSet = name.Replace(":", "").Replace("\\", "").Replace("/", "").Replace("?", "").Replace("*", "").Replace("[", "").Replace("]", "");
            if (valueToSet.Length > 28)
            {
                valueToSet = valueToSet.Substring(0, 28);
            }
            do
            {
                try
                {
                    sheet.Name = valueToSet + append;
                    isSheetNameSet = true;
                }
                catch
                {
                    // Do nothing
                }
                append = String.Format(" {0}", count++);
            }
            while ((!isSheetNameSet) && (count < 100));
        }



        private void GetCroppedSize(Excel.Range data, out int rows, out int cols, out int offset)
        {
            
            rows = 0;
            cols = 0;
            offset = 0;
            if (data != null)
            {

                Excel.Range usedRange = data.Worksheet.UsedRange;


                bool selectionOnSingleCell = (usedRange.Columns.Count == 1) && (usedRange.Rows.Count == 1) && (usedRange.Text == "" && usedRange.Formula == "");
                if (!selectionOnSingleCell)
                {
                    cols = data.Columns.Count == 16384 ? usedRange.Columns.Count : data.Columns.Count;
                    rows = data.Rows.Count == 1048576 ? usedRange.Rows.Count : data.Rows.Count;
                    offset = usedRange.Row;
                }
            }
        }

        private void GetCroppedSize(Excel.Range data, out int rows, out int cols)
        {
            int offset;
            GetCroppedSize(data, out rows, out cols, out offset);
        }

        private List<DataDescriptorDto> GuessTypeArray(Excel.Range data)
        {


            int columns, rows;
            GetCroppedSize(data, out rows, out columns);
            List<DataDescriptorDto> retList = new List<DataDescriptorDto>();
            int maxColumnsToGuess = 6;

            for (int i = 1; i <= Math.Min(maxColumnsToGuess, columns); i++)
            {

                HeliumExcelName nm = HeliumExcelName.HeliumNameIntersectingRange(data.Columns[i, System.Type.Missing] as Excel.Range);
                if (nm != null)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Col:{0} typed as '{1}' from named range:'{2}'", i, nm.TypeName, nm.Name);
                    retList.Add(new DataDescriptorDto {
                        DataType = helper.GetDataTypeByName(nm.TypeName),
                        DataLength = rows,
                        Header = nm.Header,
                        HasHeader = nm.HasHeader
                    });

                }
                else
                {

                    Excel.Range column = data.EntireColumn;
                    Excel.Range cell = column.Cells[1, i] as Excel.Range;
                    string cellHeader = cell.Text as string;
                    if (!string.IsNullOrEmpty(cellHeader))
                    {
                        DataTypeDto dataTypeFromHeader = helper.GuessTypeFromHeader(cellHeader);
                        if (dataTypeFromHeader != null && dataTypeFromHeader.TypeName != "String")
                        {
                            trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Col:{0} typed as '{1}' from header:'{2}'", i, dataTypeFromHeader.TypeName, cellHeader);
                            retList.Add(new DataDescriptorDto { DataType = dataTypeFromHeader, DataLength = rows, HasHeader = data.Row == 1});
                            continue;
                        }
                    }
                    //set size of sample
                    List<string> texts = new List<string>();
                    for (int j = 1; j <= Math.Min(dataTypingSampleSize, rows); j++)
                    {
                        Excel.Range cells = data[j, i];
                        texts.Add(this.GetCellText(cells));
                    }

                    DataTypeDto dataType = helper.GuessDataTypeForData(texts.ToArray());
                    if (dataType != null)
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Col:{0} typed as '{1}' from data", i, dataType.TypeName);
                        retList.Add(new DataDescriptorDto { DataType = dataType, DataLength = rows });
                    }
                }
            }
            if (retList.Count == 0)
                retList.Add(new DataDescriptorDto { DataType = helper.GetDataTypeByName("Null"), DataLength = Int32.MaxValue });


            return retList;
        }


        public string GetCellText(Excel.Range cell)
        {
            // a cell that shows an image holds the key of its data in a HELIUMDATA formula
            string cellKey = this.GetHeliumKey(cell);
            if (!string.IsNullOrEmpty(cellKey))
            {
                return this.GetHeliumDataForKey(cellKey);
            }
            return cell.Text as string;
        }

        private void EnableCell()
        {
            // hands the selection, and with it the keyboard, back to the sheet after a run
            Excel.Range selection = Application.Selection as Excel.Range;
            if (selection != null)
            {
                selection.Select();
            }
        }

        public void SetCellText(Excel.Range cell, string text)
        {


            string cellKey = this.GetHeliumKey(cell);
            if (!string.IsNullOrEmpty(cellKey))
            {
                this.SetHeliumDataForKey(cellKey, text);
                this.DisplayImageClicked(false);
                this.DisplayImageClicked(true);
                return;
            }
            cell.Value2 = text;
        }
        private string GetCellFormula(Excel.Range cell)
        {
            if (cell.HasFormula)
            {
                return cell.Formula as string;
            }
            return string.Empty;
        }
        private void DumpRange(Excel.Range r)
        {
            //for debugging 
        }
        private HeliumDataDto[] GetDataFromMultipleExcelRange(Excel.Range data)
        {
            List<HeliumDataDto> inputs = new List<HeliumDataDto>();
            Dictionary<int, HeliumDataDto> columnData = new Dictionary<int, HeliumDataDto>();
            int columns,rows;
            try
            {
                object missing = System.Type.Missing;
                List<DataDescriptorDto> guesses = new List<DataDescriptorDto>();


                DataDescriptorDto guess = null;
                int firstRowOffset;

                foreach (Excel.Range range in data.Areas)
                {
                    placementOffset = 0;
                    guesses = this.GuessTypeArray(range);

                    GetCroppedSize(range, out rows, out columns, out firstRowOffset);

                    if (guesses != null)
                    {
                        for (int c = 1; c <= columns; c++)
                        {
                            List<string> texts = new List<string>();
                            // the guesses stop at six columns; a column past them is guessed alone
                            guess = c <= guesses.Count ? guesses[c - 1] : this.GuessTypeArray(range.Columns[c, missing] as Excel.Range)[0];
                            if (guess.HasHeader && range.Row==1)
                            {
                                placementOffset = 1;
                            }

                            for (int row = ((guess.HasHeader && range.Row==1) ? 2 : 1); row < rows + 1; row++)
                            {
                                texts.Add(GetCellText(range.Cells[row, c] as Excel.Range));
                            }

                            // the areas of one column are one input, as the panel types them
                            HeliumDataDto sameColumn;
                            if (columnData.TryGetValue(range.Column + c - 1, out sameColumn))
                            {
                                sameColumn.Data.AddRange(texts);
                                continue;
                            }
                            HeliumDataDto dat = helper.CreateHeliumData(guess.DataType.TypeName, guess.Header, texts.ToArray());
                            columnData[range.Column + c - 1] = dat;


                            inputs.Add(dat);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, ex.ToString());
            }
            return inputs.ToArray();
        }

        private void but_Click(object sender, RibbonControlEventArgs e)
        {

            RibbonButton button = sender as RibbonButton;
            DataTypeDto dataType = button.Tag as DataTypeDto;

            Excel.Range rangeSelection = Application.Selection as Excel.Range;
            if (rangeSelection != null)
            {
                this.DisplayImageClicked(false);
                HeliumExcelName.AddHeliumName(dataType.TypeName, string.Empty, rangeSelection);
                DataDescriptorDto[] descriptor = new DataDescriptorDto[]
                {
                    new DataDescriptorDto{
                       DataType=dataType
                    }
                };
                ((HeliumTaskPaneControl)this.HeliumTaskPane.Control).DataDescriptors = descriptor;

                Globals.Ribbons.Ribbon2.butEdit.Enabled = dataType.TypeName == "Smiles" || dataType.TypeName == "Molfile";

                if (!Globals.ThisAddIn.HeliumTaskPane.Visible) Globals.ThisAddIn.HeliumTaskPane.Visible = true;

                MarkTypeInChangetypeMenu(descriptor[0]);

            }
        }

        private void MarkTypeInChangetypeMenu(DataDescriptorDto descriptor)
        {
            foreach (var rb in Globals.Ribbons.Ribbon2.menuChangeType.Items)
            {
                (rb as RibbonButton).OfficeImageId = (rb.Tag as DataTypeDto).TypeName.Equals(descriptor.DataType.TypeName) ? "AcceptInvitation" : "";
            }
        }

        public void EditMolfileCell()
        {
            try {
            Excel.Range rangeSelection = Application.Selection as Excel.Range;
            Excel.Range mainCell = rangeSelection.Cells[1, 1] as Excel.Range;
            string val = null;

            List<DataDescriptorDto> guesses = GuessTypeArray(mainCell);
            string[] editorNames = helper.GetEditorNamesForType(guesses[0].DataType);
            if (editorNames != null && editorNames.Length > 0)
            {
                val = GetCellText(mainCell);
            }
            else
            {
                return;
            }
            HeliumDataDto data = helper.CreateHeliumData(guesses[0].DataType.TypeName, "Name", val);
            if (helper.EditData(data, editorNames[0]))
            {
                val = data.Data[0];
                this.SetCellText(mainCell, val);
            }
            } catch (Exception exc)
            {
                trace.TraceEvent(TraceEventType.Error, 0, exc.ToString());
           
            }
        }

        public void ResizeImagesToCells()
        {
            Excel.Range rangeSelection = Application.Selection as Excel.Range;
            if (rangeSelection != null)
            {


                int rowCount, columnCount;

                GetCroppedSize(rangeSelection, out rowCount, out columnCount);
                List<DataDescriptorDto> typeDescriptors = GuessTypeArray(rangeSelection);

                if (typeDescriptors.Count < 1)
                    return;

                Globals.ThisAddIn.Application.EnableCancelKey = Excel.XlEnableCancelKey.xlInterrupt;

                for (int i = 0; i < typeDescriptors.Count; i++)
                {
                    DataTypeDto dataType = typeDescriptors[i].DataType;
                    if (dataType.HasImageRepresentation)
                    {
                        Globals.ThisAddIn.Application.ScreenUpdating = false;
                        Globals.ThisAddIn.Application.EnableEvents = false;

                        for (int j = 0; j < rowCount; j++)
                        {

                            if (this.EscapeKeyDown())
                            {
                                Globals.ThisAddIn.Application.ScreenUpdating = true;
                                Globals.ThisAddIn.Application.EnableEvents = true;
                                Globals.ThisAddIn.Application.StatusBar = "";
                                return;
                            }
                            Excel.Range currentExcelRange = rangeSelection.Cells[j + 1, i + 1] as Excel.Range;



                            string key = GetHeliumKey(currentExcelRange);
                            if (!string.IsNullOrEmpty(key))
                            {
                                try
                                {
                                    Excel.Shape s = currentExcelRange.Worksheet.Shapes.Item("Helium" + key);
                                    this.FitShapeToCell(s, currentExcelRange);
                                }
                                catch
                                {
                                }
                            }
                            if (j % 5 == 0)
                            {
                                Globals.ThisAddIn.Application.StatusBar = "Updating image " + j;
                            }
                        }
                        Globals.ThisAddIn.Application.ScreenUpdating = true;
                        Globals.ThisAddIn.Application.EnableEvents = true;

                    }
                }
                Globals.ThisAddIn.Application.StatusBar = "";
            }
        }

        private string CreateUniqueKey()
        {

            int MaxSize = 8;
            char[] chars = { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L',
            'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U','V', 'W', 'X', 'Y', 'Z', '1', '2', '3', '4', '5', '6', '7','8', '9', '0' };
            string result = "";
            do
            {
                int size = MaxSize;
                byte[] data = new byte[1];
                RNGCryptoServiceProvider crypto = new RNGCryptoServiceProvider();
                crypto.GetNonZeroBytes(data);
                size = MaxSize;
                data = new byte[size];
                crypto.GetNonZeroBytes(data);
                StringBuilder builder = new StringBuilder(size);
                foreach (byte b in data)
                { builder.Append(chars[b % (chars.Length - 1)]); }
                result=builder.ToString();
            }
            while (result.StartsWith("XL"));
            return result;

        }

        public void DisplayImageClicked(bool isChecked)
        {
            Excel.Range rangeSelection = Application.Selection as Excel.Range;
            if (rangeSelection != null)
            {


                int rowCount, columnCount;

                GetCroppedSize(rangeSelection, out rowCount, out columnCount);
                List<DataDescriptorDto> typeDescriptors = GuessTypeArray(rangeSelection);

                if (typeDescriptors.Count < 1)
                    return;

                Globals.ThisAddIn.Application.EnableCancelKey = Excel.XlEnableCancelKey.xlInterrupt;

                for (int i = 0; i < typeDescriptors.Count; i++)
                {
                    DataTypeDto dataType = typeDescriptors[i].DataType;
                    if (dataType.HasImageRepresentation)
                    {
                        Globals.ThisAddIn.Application.ScreenUpdating = false;
                        Globals.ThisAddIn.Application.EnableEvents = false;

                        for (int j = 0; j < rowCount; j++)
                        {

                            if (this.EscapeKeyDown())
                            {
                                Globals.ThisAddIn.Application.ScreenUpdating = true;
                                Globals.ThisAddIn.Application.EnableEvents = true;
                                Globals.ThisAddIn.Application.StatusBar = "";
                                return;
                            }
                            Excel.Range currentExcelRange = rangeSelection.Cells[j + 1, i + 1] as Excel.Range;

                            if (isChecked)
                            {
                                SetCellImage(currentExcelRange, dataType);
                            }
                            else
                            {
                                SetCellNative(currentExcelRange);
                            }
                            if (j % 5 == 0)
                            {
                                Globals.ThisAddIn.Application.StatusBar = "Updating image " + j;
                            }
                        }
                        Globals.ThisAddIn.Application.ScreenUpdating = true;
                        Globals.ThisAddIn.Application.EnableEvents = true;
                        
                    }
                }
                Globals.ThisAddIn.Application.StatusBar = "";
            }
        }

        private string GetHeliumKey(Excel.Range cell)
        {
            try
            {
                if (cell.HasFormula)
                {
                    string formula = cell.Formula as string;
                    if (formula.StartsWith("=HELIUMDATA(\""))
                    {
                        return formula.Substring(13, (formula.Length - 15));
                    }
                }
            }
            catch
            {
            }
            return "";
        }


        private void SetHeliumKey(Excel.Range cell, string key)
        {


            cell.Formula = "=HELIUMDATA(\"" + key + "\")";

        }

        private void SetCellImage(Excel.Range cell, DataTypeDto rt)
        {
            string key = this.GetHeliumKey(cell);
            bool keyExists = !string.IsNullOrEmpty(key);
            string data = "";
            if (!keyExists)
            {
                data = cell.Text as string;

                if (string.IsNullOrEmpty(data))
                    return;

                key = this.CreateUniqueKey();
                SetHeliumKey(cell, key);
                this.SetHeliumDataForKey(key, data);
            }

            try
            {
                Excel.Shape s = cell.Worksheet.Shapes.Item("Helium" + key);
                this.FitShapeToCell(s, cell);
            }
            catch (ArgumentException)
            {
                if (keyExists)
                {
                    data = this.GetHeliumDataForKey(key);
                }
                InsertPicture(cell, rt, key, data,false);
            }
        }

        private string GetHeliumDataForKey(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {

                Office.CustomXMLNode n = this.m_customXmlPart.SelectSingleNode(string.Format("//{0}:keyvalue[{0}:key='{1}']/{0}:value", this.namespacePrefix, key));
                if (n == null)
                {
                    return string.Empty;
                }
                return n.Text;
            }
            return string.Empty;
        }
        private void SetCellNative(Excel.Range cell)
        {
            string key = this.GetHeliumKey(cell);
            if (!string.IsNullOrEmpty(key))
            {
                cell.Value2 = this.GetHeliumDataForKey(key);
                this.DeleteKeyData(key);
                try
                {
                    Excel.Shape shp = cell.Worksheet.Shapes.Item("Helium" + key);
                    shp.Delete();
                }
                catch (ArgumentException)
                {
                }
            }
        }

        private void DeleteKeyData(string key)
        {
            if (this.m_customXmlPart == null)
            {
                return;
            }
            Office.CustomXMLNode n = this.m_customXmlPart.SelectSingleNode(string.Format("//{0}:keyvalue[{0}:key='{1}']", this.namespacePrefix, key));
            if (n != null)
            {
                n.Delete();
            }
        }

        private void SetHeliumDataForKey(string key, string data)
        {
            if (this.m_customXmlPart == null)
            {
                this.Application_WorkbookActivate(this.Application.ActiveWorkbook);
            }
            Office.CustomXMLNode nKV = this.m_customXmlPart.SelectSingleNode(string.Format("//{0}:keyvalue[{0}:key='{1}']", this.namespacePrefix, key));
            Office.CustomXMLNode n = this.m_customXmlPart.SelectSingleNode(string.Format("//{0}:keyvalues", this.namespacePrefix));
            if(nKV != null)
            {
                n.RemoveChild(nKV);
            }
            n.AppendChildSubtree("<keyvalue xmlns=\"http://bradebex.com/helium/\"><key>" + key + "</key><value>" + System.Security.SecurityElement.Escape(data) + "</value></keyvalue>");
        }

        void FitShapeToCell(Excel.Shape shape, Excel.Range cell)
        {
            float shapeCellRatio = 1.5f;
            shape.Width=3f;
            shape.Height=2f;
            float area = (float)cell.Width / (float)cell.Height;
            bool cellAreaIsGreater = area > shapeCellRatio;
            float scale;
            if (!cellAreaIsGreater)
            {
                scale = (float)cell.Width / shape.Width;
            }
            else
            {
                scale = (float)cell.Height / shape.Height;
            }
            shape.Width = cellAreaIsGreater ? shape.Width * scale - 2f : (float)cell.Width - 2f;
            shape.Height = cellAreaIsGreater ? (float)cell.Height - 2f : shape.Height * scale - 2f;
            shape.Left = (float)cell.Left + 1f + (((float)cell.Width - shape.Width - 2) * 0.5f);
            shape.Top = (float)cell.Top + 1f + (((float)cell.Height - shape.Height - 2) * 0.5f);

        }


        private void InsertPicture(Excel.Range cell, DataTypeDto rt, string key, string data, bool addFormula)
        {

            float shapeSizeX = 2300f;//image resolution, not the displayed size
            float shapeSizeY = 1000f;

            byte[] image = helper.GetImageBytes(rt.TypeName, data, shapeSizeX, shapeSizeY);

            if (image == null)
                return;

            MemoryStream stream = new MemoryStream(image, 0, image.Length);
            stream.Write(image, 0, image.Length);
            cell.RowHeight = 115;
            cell.ColumnWidth = 30.71;

            string tempFile = System.IO.Path.GetTempFileName();
            File.WriteAllBytes(tempFile, image);
            int retryCount = 5;
            Excel.Worksheet sheet = cell.Worksheet;
            while (retryCount-- > 0)
            {
                try
                {
                    Excel.Shape shp = sheet.Shapes.AddPicture(tempFile, Office.MsoTriState.msoFalse, Office.MsoTriState.msoTrue, (float)cell.Left, (float)cell.Top, shapeSizeX, shapeSizeY);

                    this.FitShapeToCell(shp, cell);
                    shp.Placement = Excel.XlPlacement.xlMoveAndSize;
                    shp.Name = "Helium" + key;
                    this.SetActionMacro();
                    shp.OnAction = "HeliumPictureClick";
                    if (addFormula)
                    {
                        SetHeliumKey(cell, key);
                        this.SetHeliumDataForKey(key, data);
                    }
                }
                catch (Exception)
                {
                    System.Threading.Thread.Sleep(100);
                    continue;//most common exception is Exception from HRESULT: 0x800AC472 when a spreadsheet edit request comes in during a returning dialog
                }
                break;
            }
            File.Delete(tempFile);
        }

        //We have to run a macro to transfer excel action to Helium for multiple reasons.
        // First, the control capabilities of Excel are limited and 
        // second, because the data is encoded in the images, the excel Application object does not get any events.

        private void SetActionMacro()
        {

            try
            {
                foreach (Microsoft.Vbe.Interop.VBComponent component in this.Application.ActiveWorkbook.VBProject.VBComponents)
                {
                    if (component.Name == "Helium")
                        return;
                }
                Microsoft.Vbe.Interop.VBComponent module = this.Application.ActiveWorkbook.VBProject
                                                            .VBComponents.Add(Microsoft.Vbe.Interop.vbext_ComponentType.vbext_ct_StdModule);
                module.Name = "Helium";
                string code = @"Sub HeliumPictureClick()
            Dim s As Shape
            Set s = ActiveSheet.Shapes(Application.Caller)
            s.TopLeftCell.Select
            End Sub";
                module.CodeModule.AddFromString(code);
            }
            catch (Exception)
            {//most likely to fail due to security settings

                System.Windows.Forms.MessageBox.Show(@"Can't create required macro. Try the following:

1.Click the Microsoft Office Button, and then click Excel Options.
2.Click Trust Center.
3.Click Trust Center Settings.
4.Click Macro Settings.
5.Click to select the Trust access to the VBA project object model check box.
6.Click OK to close the Excel Options dialog box.

", "Macro Exception");
            }

        }
        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            helper = ClientHelper.Instance;
            bool ready = helper.WaitHeliumReady();
            NewInstallCheck();
            plugin = LoadExcelPlugins();
            maxSelection = helper.Preferences.GetIntProperty("Helium.Excel.MaxSelection", 100000);
            dataTypingSampleSize = helper.Preferences.GetIntProperty("Helium.Excel.DataTypingSampleSize", 50);
            EnableHeliumRibbon(ready && SetupChangeTypeMenu());

            Application.SheetSelectionChange += Application_SheetSelectionChange;
            Application.SheetActivate += Application_SheetActivate;
            Application.SheetChange += Application_SheetChange;
            Application.WorkbookActivate += Application_WorkbookActivate;
            Application.WorkbookDeactivate += Application_WorkbookDeactivate;
            Application.WorkbookBeforeSave += Workbook_BeforeSave;

            CheckForServerUpdate();
            Globals.Ribbons.Ribbon2.buttonUpdateAvailable.Visible = HeliumUpdateInstaller.GetCommunityEditionUpdateAvailability();
        }

        private void InternalStartup()
        {
            Startup += new EventHandler(ThisAddIn_Startup);
            Shutdown += new EventHandler(ThisAddIn_Shutdown);
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {


        }

        internal void BackgroundProcesses()
        {
            Lanvinia.Helium.Client.BackgroundProcessSelector backgroundProcessSelector = new Lanvinia.Helium.Client.BackgroundProcessSelector();
            backgroundProcessSelector.Processes = helper.GetFinishedBackgroundProcesses();
            backgroundProcessSelector.StartPosition = FormStartPosition.CenterParent;
            if (backgroundProcessSelector.ShowDialog() == DialogResult.OK)
            {
                if (backgroundProcessSelector.Process.Pid > 0)
                {
                    if (backgroundProcessSelector.Process.State == ProcessState.Finished)
                    {
                        IList<HeliumDataDto> outputs = helper.GetProcessOutputs(backgroundProcessSelector.Process);
                        List<HeliumDataDto> allDataInclInput = new List<HeliumDataDto>();
                        List<HeliumDataDto> onlyDataOutput = new List<HeliumDataDto>();
                        IList<HeliumDataDto> inputs = helper.GetProcessInputs(backgroundProcessSelector.Process);
                        bool showAllInputs = true;
                        foreach (HeliumDataDto input in inputs)
                        {
                            bool exists = false;
                            foreach (HeliumDataDto output in outputs)
                            {
                                if (output.Data[0].Length > 0)
                                {
                                    showAllInputs = false;
                                }
                                exists = (output.DataType.TypeName == input.DataType.TypeName);
                                if (exists)
                                {
                                    break;
                                }
                            }
                            if ((!exists) && (input.DataType.IsVisible) && (input.Data.Count > 0) && (input.DataType.TypeName.ToLower() != "null"))
                            {
                                input.Name = String.Empty;
                                onlyDataOutput.Add(input);
                            }
                        }
                        if (showAllInputs)
                        {
                            foreach (HeliumDataDto output in outputs)
                            {
                                output.Data.RemoveAt(0);
                            }
                            if (onlyDataOutput.Count > 0)
                            {
                                onlyDataOutput[0].Data.RemoveAt(0);
                            }
                        }
                        allDataInclInput.AddRange(onlyDataOutput);
                        allDataInclInput.AddRange(outputs);
                        if (!IsOutputEmpty(outputs))
                        {
                            try
                            {
                                using (new MemoryFailPoint(GetMBRange(allDataInclInput)))
                                {
                                    PlaceInExcel(allDataInclInput, DataPlacement.NewSheet, backgroundProcessSelector.Process, false);
                                    helper.DeleteProcess(backgroundProcessSelector.Process.Pid);
                                }
                            }
                            catch (InsufficientMemoryException)
                            {
                                InfoDialog infoDialog = new InfoDialog(String.Format("Insufficient memory available to download the results from the {0} function into Excel. Please free up memory and Select job {0}(pid={1}) from Helium Job Control and click 'Get Results'.", backgroundProcessSelector.Process.FunctionDisplayName, backgroundProcessSelector.Process.Pid));
                                infoDialog.StartPosition = FormStartPosition.CenterParent;
                                infoDialog.ShowDialog();
                            }
                        }
                        else
                        {
                            helper.DeleteProcess(backgroundProcessSelector.Process.Pid);
                            ShowInfoDialog(backgroundProcessSelector.Process.FunctionDisplayName);
                        }
                    }
                }
            }

        }


        private static IHeliumExcelAddinPlugin LoadExcelPlugins()
        {
            string pluginDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Lanvinia\Helium\excelplugin");
            trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Loading excel plugins from excelplugin directory");
            if (!Directory.Exists(pluginDirectory))
            {
                return null;
            }

            string[] assemblies = Directory.GetFileSystemEntries(pluginDirectory, "*.dll");
            for (int i = 0; i < assemblies.Length; i++)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Examining assembly '{0}'", assemblies[i]);
                List<AssemblyDescriptor> candidates = AssemblyDescriptor.GetMatchingAssemblies(assemblies[i], typeof(IHeliumExcelAddinPlugin).FullName);
                foreach (AssemblyDescriptor match in candidates)
                {
                    try
                    {
                        return (IHeliumExcelAddinPlugin)match.CreateInstance();
                    }
                    catch (Exception)
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to load excelplugin {0}", match.ClassFullName);
                    }
                }
            }
            return null;
        }
        private static string GetVersion()
        {
            string version;
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                version = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            }
            else
            {
                version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            return version;
        }

        private void CheckUndoRangeExists()
        {
            try
            {
                Globals.ThisAddIn.Application.DisplayAlerts = false;
                foreach (UndoableCommand command in HeliumAddin.Undo.UndoManager.commandStack)
                {
                    command.UndoRangeExists();
                }
            }
            catch (Exception)
            {
                //Not creating a debug trace for an expected exception that is handled
                HeliumAddin.Undo.UndoManager.ClearUndoStacks();
                Globals.Ribbons.Ribbon2.buttonUndo.Enabled = false;
            }
            finally
            {
                try
                {
                    Globals.ThisAddIn.Application.DisplayAlerts = true;
                }
                catch
                {
                }
            }
        }

        public void DoUndo()
        {
            System.Collections.Stack undoStack = UndoManager.commandStack;
            try
            {
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.Calculation = Excel.XlCalculation.xlCalculationManual;
                Globals.ThisAddIn.Application.EnableEvents = false;
                if (undoStack.Count == 0)
                {
                    string msgText = "You Have To Perfom A Helium Action";
                    string caption = "Error";
                    MessageBox.Show(msgText, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    UndoManager.Undo();
                }
            }
            finally
            {
                lastSelectionAddress = "";
                if (UndoManager.commandStack.Count == 0)
                {
                    Globals.Ribbons.Ribbon2.buttonUndo.Enabled = false;
                }
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.Calculation = Excel.XlCalculation.xlCalculationAutomatic;
                Globals.ThisAddIn.Application.EnableEvents = true;
                Globals.ThisAddIn.Application.StatusBar = "";
            }
            this.Application_SheetSelectionChange(Globals.ThisAddIn.Application.ActiveSheet, Globals.ThisAddIn.Application.Selection as Excel.Range);
        }

        public void SetPreferences()
        {
            HeliumAddin.PreferencesDialog.Show("Preferences", helper.GetUserPreferenceFileName());
        }

        internal void StartWorkflowRecording()
        {
            ClientHelper.Instance.StartWorkflowRecording();
        }
        internal void StopWorkflowRecording()
        {
            ClientHelper.Instance.StopWorkflowRecording();
        }
        private bool EscapeKeyDown()
        {

            return (GetAsyncKeyState((int)Keys.Escape) & 0x8000) != 0;


        }

        private bool ControlKeyDown()
        {

            return (GetAsyncKeyState((int)Keys.ControlKey) & 0x8000) != 0;


        }

        #endregion

        #region VSTO generated code

        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;
        internal Microsoft.Office.Tools.SmartTagCollection VstoSmartTags;

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
        internal Microsoft.Office.Interop.Excel.Application Application;

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
        private object missing = System.Type.Missing;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        /// 

        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
        [DebuggerNonUserCode]
        protected override void Initialize() {
            base.Initialize();
            this.Application = base.GetHostItem<Microsoft.Office.Interop.Excel.Application>(typeof(Microsoft.Office.Interop.Excel.Application), "Application");
            Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
        protected override void FinishInitialization() {
            this.InternalStartup();
            this.OnStartup();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void InitializeDataBindings() {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode]
        private void InitializeCachedData() {
            if ((DataHost == null)) {
                return;
            }
            if (DataHost.IsCacheInitialized) {
                DataHost.FillCachedData(this);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
        [DebuggerNonUserCode]
        private void InitializeData() {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
        [DebuggerNonUserCode]
        private void BindToData() {
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName) {
            DataHost.StartCaching(this, MemberName);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName) {
            DataHost.StopCaching(this, MemberName);
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName) {
            return DataHost.IsCached(this, MemberName);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
        [DebuggerNonUserCode]
        private void BeginInitialization() {
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
            this.VstoSmartTags.BeginInit();
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
        private void EndInitialization() {
            this.VstoSmartTags.EndInit();
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeControls() {
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
            this.VstoSmartTags = Globals.Factory.CreateSmartTagCollection(null, null, "VstoSmartTags", "VstoSmartTags", this);
        }

        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        private void InitializeComponents() {
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName) {
            return DataHost.NeedsFill(this, MemberName);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void OnShutdown() {
            this.VstoSmartTags.Dispose();
            this.CustomTaskPanes.Dispose();
            base.OnShutdown();
        }

        #endregion
    }
}
