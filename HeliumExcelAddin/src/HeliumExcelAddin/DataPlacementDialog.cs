/*
 * Fixed-size dialog where the user picks where data goes: inserted after the selection,
 * overwriting after the selection, or on a new sheet. The three radio buttons share one group box,
 * so checking one unchecks the others, and the Placement property maps them to and from
 * ThisAddIn.DataPlacement. OK and Cancel set the dialog result and are also the accept and cancel
 * buttons, so Enter and Escape close the dialog the same way.
 */
using System.Windows.Forms;
namespace HeliumExcelAddin
{
    public class DataPlacementDialog: Form 
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button butOK;
        private System.Windows.Forms.Button butCancel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbNewSheet;
        private System.Windows.Forms.RadioButton rbInsert;
        private System.Windows.Forms.RadioButton rbOverwrite;

        public DataPlacementDialog()
        {
            InitializeComponent();
        }

        public ThisAddIn.DataPlacement Placement
        {
            get {
                // Insert is tested first, then Overwrite; when neither is checked, including when
                // no button is checked at all, the result is NewSheet.
                if (rbInsert.Checked) return ThisAddIn.DataPlacement.InsertAfterSelection;
                else if (rbOverwrite.Checked) return ThisAddIn.DataPlacement.OverwriteAfterSelection;
                else return ThisAddIn.DataPlacement.NewSheet;
            }
            set {
                switch (value)
                {
                    case ThisAddIn.DataPlacement.InsertAfterSelection:
                        rbInsert.Checked = true;
                        break;

                    case ThisAddIn.DataPlacement.OverwriteAfterSelection:
                        rbOverwrite.Checked = true;
                        break;

                    // NewSheet and any other value check the new-sheet button.
                    default:
                        rbNewSheet.Checked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.butOK = new System.Windows.Forms.Button();
            this.butCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbNewSheet = new System.Windows.Forms.RadioButton();
            this.rbInsert = new System.Windows.Forms.RadioButton();
            this.rbOverwrite = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // butOK
            // 
            this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butOK.Location = new System.Drawing.Point(48, 229);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(75, 23);
            this.butOK.TabIndex = 0;
            this.butOK.Text = "OK";
            this.butOK.UseVisualStyleBackColor = true;
            // 
            // butCancel
            // 
            this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.butCancel.Location = new System.Drawing.Point(189, 229);
            this.butCancel.Name = "butCancel";
            this.butCancel.Size = new System.Drawing.Size(75, 23);
            this.butCancel.TabIndex = 1;
            this.butCancel.Text = "Cancel";
            this.butCancel.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rbNewSheet);
            this.groupBox1.Controls.Add(this.rbInsert);
            this.groupBox1.Controls.Add(this.rbOverwrite);
            this.groupBox1.Location = new System.Drawing.Point(38, 25);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(213, 165);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Please select:";
            // 
            // rbNewSheet
            // 
            this.rbNewSheet.AutoSize = true;
            this.rbNewSheet.Location = new System.Drawing.Point(28, 111);
            this.rbNewSheet.Name = "rbNewSheet";
            this.rbNewSheet.Size = new System.Drawing.Size(76, 17);
            this.rbNewSheet.TabIndex = 2;
            this.rbNewSheet.TabStop = true;
            this.rbNewSheet.Text = "New sheet";
            this.rbNewSheet.UseVisualStyleBackColor = true;
            // 
            // rbInsert
            // 
            this.rbInsert.AutoSize = true;
            this.rbInsert.Location = new System.Drawing.Point(28, 28);
            this.rbInsert.Name = "rbInsert";
            this.rbInsert.Size = new System.Drawing.Size(120, 17);
            this.rbInsert.TabIndex = 1;
            this.rbInsert.TabStop = true;
            this.rbInsert.Text = "Insert after selection";
            this.rbInsert.UseVisualStyleBackColor = true;
            // 
            // rbOverwrite
            // 
            this.rbOverwrite.AutoSize = true;
            this.rbOverwrite.Location = new System.Drawing.Point(28, 68);
            this.rbOverwrite.Name = "rbOverwrite";
            this.rbOverwrite.Size = new System.Drawing.Size(139, 17);
            this.rbOverwrite.TabIndex = 0;
            this.rbOverwrite.TabStop = true;
            this.rbOverwrite.Text = "Overwrite after selection";
            this.rbOverwrite.UseVisualStyleBackColor = true;
            // 
            // DataPlacementDialog
            // 
            this.AcceptButton = this.butOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.butCancel;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.butCancel);
            this.Controls.Add(this.butOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "DataPlacementDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "DataPlacementDialog";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
