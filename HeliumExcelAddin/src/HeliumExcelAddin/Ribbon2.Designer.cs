namespace HeliumExcelAddin
{
    partial class Ribbon2 : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public Ribbon2()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Ribbon2));
            this.tabHeliumR2 = this.Factory.CreateRibbonTab();
            this.groupHelium = this.Factory.CreateRibbonGroup();
            this.toggleButton1 = this.Factory.CreateRibbonToggleButton();
            this.menuChangeType = this.Factory.CreateRibbonMenu();
            this.butBackground = this.Factory.CreateRibbonButton();
            this.buttonUndo = this.Factory.CreateRibbonButton();
            this.groupDataTools = this.Factory.CreateRibbonGroup();
            this.buttonMerge = this.Factory.CreateRibbonButton();
            this.groupImageTools = this.Factory.CreateRibbonGroup();
            this.toggleButton2 = this.Factory.CreateRibbonToggleButton();
            this.butShowImage = this.Factory.CreateRibbonButton();
            this.butHideImage = this.Factory.CreateRibbonButton();
            this.butResizeImage = this.Factory.CreateRibbonButton();
            this.butEdit = this.Factory.CreateRibbonButton();
            this.groupInfo = this.Factory.CreateRibbonGroup();
            this.buttonAbout = this.Factory.CreateRibbonButton();
            this.btnHelp = this.Factory.CreateRibbonButton();
            this.buttonPreference = this.Factory.CreateRibbonButton();
            this.buttonUpdateAvailable = this.Factory.CreateRibbonButton();
            this.groupWorkflow = this.Factory.CreateRibbonGroup();
            this.togButRecordWorkflow = this.Factory.CreateRibbonToggleButton();
            this.tabHeliumR2.SuspendLayout();
            this.groupHelium.SuspendLayout();
            this.groupDataTools.SuspendLayout();
            this.groupImageTools.SuspendLayout();
            this.groupInfo.SuspendLayout();
            this.groupWorkflow.SuspendLayout();
            // 
            // tabHeliumR2
            // 
            this.tabHeliumR2.Groups.Add(this.groupHelium);
            this.tabHeliumR2.Groups.Add(this.groupDataTools);
            this.tabHeliumR2.Groups.Add(this.groupImageTools);
            this.tabHeliumR2.Groups.Add(this.groupInfo);
            this.tabHeliumR2.Groups.Add(this.groupWorkflow);
            this.tabHeliumR2.Label = "Helium";
            this.tabHeliumR2.Name = "tabHeliumR2";
            // 
            // groupHelium
            // 
            this.groupHelium.Items.Add(this.toggleButton1);
            this.groupHelium.Items.Add(this.menuChangeType);
            this.groupHelium.Items.Add(this.butBackground);
            this.groupHelium.Items.Add(this.buttonUndo);
            this.groupHelium.Label = "Helium";
            this.groupHelium.Name = "groupHelium";
            // 
            // toggleButton1
            // 
            this.toggleButton1.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.toggleButton1.Image = ((System.Drawing.Image)(resources.GetObject("toggleButton1.Image")));
            this.toggleButton1.Label = "Helium Panel";
            this.toggleButton1.Name = "toggleButton1";
            this.toggleButton1.ShowImage = true;
            this.toggleButton1.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.toggleButton1_Click);
            // 
            // menuChangeType
            // 
            this.menuChangeType.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.menuChangeType.Dynamic = true;
            this.menuChangeType.Image = ((System.Drawing.Image)(resources.GetObject("menuChangeType.Image")));
            this.menuChangeType.Label = "Change Type";
            this.menuChangeType.Name = "menuChangeType";
            this.menuChangeType.ShowImage = true;
            // 
            // butBackground
            // 
            this.butBackground.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.butBackground.Image = ((System.Drawing.Image)(resources.GetObject("butBackground.Image")));
            this.butBackground.Label = "Job Control";
            this.butBackground.Name = "butBackground";
            this.butBackground.ShowImage = true;
            this.butBackground.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.butBackground_Click);
            // 
            // buttonUndo
            // 
            this.buttonUndo.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonUndo.Enabled = false;
            this.buttonUndo.Image = ((System.Drawing.Image)(resources.GetObject("buttonUndo.Image")));
            this.buttonUndo.Label = "Undo Last";
            this.buttonUndo.Name = "buttonUndo";
            this.buttonUndo.ScreenTip = "Undo the last Helium Function result. Undo becomes disabled when a standard Excel" +
    " action is performed. ";
            this.buttonUndo.ShowImage = true;
            this.buttonUndo.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonUndo_Click);
            // 
            // groupDataTools
            // 
            this.groupDataTools.Items.Add(this.buttonMerge);
            this.groupDataTools.Label = "Data Tools";
            this.groupDataTools.Name = "groupDataTools";
            this.groupDataTools.Visible = false;
            // 
            // buttonMerge
            // 
            this.buttonMerge.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonMerge.Image = ((System.Drawing.Image)(resources.GetObject("buttonMerge.Image")));
            this.buttonMerge.Label = "Merge Worksheets";
            this.buttonMerge.Name = "buttonMerge";
            this.buttonMerge.ShowImage = true;
            this.buttonMerge.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonMerge_Click);
            // 
            // groupImageTools
            // 
            this.groupImageTools.Items.Add(this.toggleButton2);
            this.groupImageTools.Items.Add(this.butShowImage);
            this.groupImageTools.Items.Add(this.butHideImage);
            this.groupImageTools.Items.Add(this.butResizeImage);
            this.groupImageTools.Items.Add(this.butEdit);
            this.groupImageTools.Label = "Image Tools";
            this.groupImageTools.Name = "groupImageTools";
            this.groupImageTools.Visible = false;
            // 
            // toggleButton2
            // 
            this.toggleButton2.Label = "Image Visualiser";
            this.toggleButton2.Name = "toggleButton2";
            this.toggleButton2.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.toggleButton2_Click);
            // 
            // butShowImage
            // 
            this.butShowImage.Label = "Show Image";
            this.butShowImage.Name = "butShowImage";
            this.butShowImage.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.butShowImage_Click);
            // 
            // butHideImage
            // 
            this.butHideImage.Label = "Hide Image";
            this.butHideImage.Name = "butHideImage";
            this.butHideImage.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.butHideImage_Click);
            // 
            // butResizeImage
            // 
            this.butResizeImage.Label = "Fit Image To Cell";
            this.butResizeImage.Name = "butResizeImage";
            this.butResizeImage.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.butResizeImage_Click);
            // 
            // butEdit
            // 
            this.butEdit.Label = "Edit";
            this.butEdit.Name = "butEdit";
            this.butEdit.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.butEdit_Click);
            // 
            // groupInfo
            // 
            this.groupInfo.Items.Add(this.buttonAbout);
            this.groupInfo.Items.Add(this.btnHelp);
            this.groupInfo.Items.Add(this.buttonPreference);
            this.groupInfo.Items.Add(this.buttonUpdateAvailable);
            this.groupInfo.Label = "Helium Information";
            this.groupInfo.Name = "groupInfo";
            // 
            // buttonAbout
            // 
            this.buttonAbout.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonAbout.Image = ((System.Drawing.Image)(resources.GetObject("buttonAbout.Image")));
            this.buttonAbout.Label = "About";
            this.buttonAbout.Name = "buttonAbout";
            this.buttonAbout.ShowImage = true;
            this.buttonAbout.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonAbout_Click);
            // 
            // btnHelp
            // 
            this.btnHelp.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnHelp.Image = ((System.Drawing.Image)(resources.GetObject("btnHelp.Image")));
            this.btnHelp.Label = "Help";
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.ShowImage = true;
            this.btnHelp.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnHelp_Click);
            // 
            // buttonPreference
            // 
            this.buttonPreference.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonPreference.Image = ((System.Drawing.Image)(resources.GetObject("buttonPreference.Image")));
            this.buttonPreference.Label = "Preferences";
            this.buttonPreference.Name = "buttonPreference";
            this.buttonPreference.ShowImage = true;
            this.buttonPreference.Visible = false;
            this.buttonPreference.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonPreference_Click);
            // 
            // buttonUpdateAvailable
            // 
            this.buttonUpdateAvailable.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.buttonUpdateAvailable.Image = ((System.Drawing.Image)(resources.GetObject("buttonUpdateAvailable.Image")));
            this.buttonUpdateAvailable.Label = "Download Update";
            this.buttonUpdateAvailable.Name = "buttonUpdateAvailable";
            this.buttonUpdateAvailable.ShowImage = true;
            this.buttonUpdateAvailable.Visible = false;
            this.buttonUpdateAvailable.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.buttonUpdateAvailable_Click);
            // 
            // groupWorkflow
            // 
            this.groupWorkflow.Items.Add(this.togButRecordWorkflow);
            this.groupWorkflow.Label = "Workflow";
            this.groupWorkflow.Name = "groupWorkflow";
            this.groupWorkflow.Visible = false;
            // 
            // togButRecordWorkflow
            // 
            this.togButRecordWorkflow.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.togButRecordWorkflow.Image = ((System.Drawing.Image)(resources.GetObject("togButRecordWorkflow.Image")));
            this.togButRecordWorkflow.Label = "Record";
            this.togButRecordWorkflow.Name = "togButRecordWorkflow";
            this.togButRecordWorkflow.ShowImage = true;
            this.togButRecordWorkflow.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.togButRecordWorkflow_Click);
            // 
            // Ribbon2
            // 
            this.Name = "Ribbon2";
            this.RibbonType = "Microsoft.Excel.Workbook";
            this.Tabs.Add(this.tabHeliumR2);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.Ribbon2_Load);
            this.tabHeliumR2.ResumeLayout(false);
            this.tabHeliumR2.PerformLayout();
            this.groupHelium.ResumeLayout(false);
            this.groupHelium.PerformLayout();
            this.groupDataTools.ResumeLayout(false);
            this.groupDataTools.PerformLayout();
            this.groupImageTools.ResumeLayout(false);
            this.groupImageTools.PerformLayout();
            this.groupInfo.ResumeLayout(false);
            this.groupInfo.PerformLayout();
            this.groupWorkflow.ResumeLayout(false);
            this.groupWorkflow.PerformLayout();

        }

        #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonTab tabHeliumR2;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupHelium;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton toggleButton1;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton toggleButton2;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuChangeType;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton butShowImage;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton butHideImage;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton butResizeImage;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton butEdit;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton butBackground;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupDataTools;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonMerge;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonUndo;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupImageTools;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupInfo;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonAbout;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonPreference;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnHelp;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup groupWorkflow;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton togButRecordWorkflow;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton buttonUpdateAvailable;

    }

    partial class ThisRibbonCollection
    {
        internal Ribbon2 Ribbon2
        {
            get { return this.GetRibbon<Ribbon2>(); }
        }
    }
}
