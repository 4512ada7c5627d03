namespace HeliumExcelAddin
{
    partial class HeliumTaskPaneControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.functionSelectorControl1 = new Lanvinia.Helium.Client.FunctionSelectorControl();
            this.SuspendLayout();
            // 
            // functionSelectorControl1
            // 
            this.functionSelectorControl1.AutoScroll = true;
            this.functionSelectorControl1.DataDescriptors = null;
            this.functionSelectorControl1.DisplayDataType = true;
            this.functionSelectorControl1.Expand = true;
            this.functionSelectorControl1.Location = new System.Drawing.Point(3, 3);
            this.functionSelectorControl1.Name = "functionSelectorControl1";
            this.functionSelectorControl1.Size = new System.Drawing.Size(234, 0);
            this.functionSelectorControl1.TabIndex = 1;
            // 
            // HeliumTaskPaneControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.functionSelectorControl1);
            this.Name = "HeliumTaskPaneControl";
            this.Size = new System.Drawing.Size(240, 324);
            this.ResumeLayout(false);
        }

        #endregion

        private Lanvinia.Helium.Client.FunctionSelectorControl functionSelectorControl1;
    }
}
