namespace HeliumExcelAddin
{
    partial class MergeWorksheetDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MergeWorksheetDialog));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelMergedKeyColumn = new System.Windows.Forms.Label();
            this.labelMergedSheet = new System.Windows.Forms.Label();
            this.labelSourceKeycolumn = new System.Windows.Forms.Label();
            this.labelSourceSheet = new System.Windows.Forms.Label();
            this.cbMergedKeyColumn = new System.Windows.Forms.ComboBox();
            this.cbMergedSheet = new System.Windows.Forms.ComboBox();
            this.cbSourceKeyColumn = new System.Windows.Forms.ComboBox();
            this.txtSourceSheet = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOk.Location = new System.Drawing.Point(105, 253);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.Location = new System.Drawing.Point(235, 253);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.labelMergedKeyColumn);
            this.groupBox1.Controls.Add(this.labelMergedSheet);
            this.groupBox1.Controls.Add(this.labelSourceKeycolumn);
            this.groupBox1.Controls.Add(this.labelSourceSheet);
            this.groupBox1.Controls.Add(this.cbMergedKeyColumn);
            this.groupBox1.Controls.Add(this.cbMergedSheet);
            this.groupBox1.Controls.Add(this.cbSourceKeyColumn);
            this.groupBox1.Controls.Add(this.txtSourceSheet);
            this.groupBox1.Location = new System.Drawing.Point(12, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(385, 225);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Select data to merge";
            // 
            // labelMergedKeyColumn
            // 
            this.labelMergedKeyColumn.AutoSize = true;
            this.labelMergedKeyColumn.Location = new System.Drawing.Point(13, 163);
            this.labelMergedKeyColumn.Name = "labelMergedKeyColumn";
            this.labelMergedKeyColumn.Size = new System.Drawing.Size(66, 13);
            this.labelMergedKeyColumn.TabIndex = 7;
            this.labelMergedKeyColumn.Text = "Key Column:";
            // 
            // labelMergedSheet
            // 
            this.labelMergedSheet.AutoSize = true;
            this.labelMergedSheet.Location = new System.Drawing.Point(10, 135);
            this.labelMergedSheet.Name = "labelMergedSheet";
            this.labelMergedSheet.Size = new System.Drawing.Size(77, 13);
            this.labelMergedSheet.TabIndex = 6;
            this.labelMergedSheet.Text = "Merged Sheet:";
            // 
            // labelSourceKeycolumn
            // 
            this.labelSourceKeycolumn.AutoSize = true;
            this.labelSourceKeycolumn.Location = new System.Drawing.Point(10, 79);
            this.labelSourceKeycolumn.Name = "labelSourceKeycolumn";
            this.labelSourceKeycolumn.Size = new System.Drawing.Size(66, 13);
            this.labelSourceKeycolumn.TabIndex = 5;
            this.labelSourceKeycolumn.Text = "Key Column:";
            // 
            // labelSourceSheet
            // 
            this.labelSourceSheet.AutoSize = true;
            this.labelSourceSheet.Location = new System.Drawing.Point(7, 51);
            this.labelSourceSheet.Name = "labelSourceSheet";
            this.labelSourceSheet.Size = new System.Drawing.Size(75, 13);
            this.labelSourceSheet.TabIndex = 4;
            this.labelSourceSheet.Text = "Source Sheet:";
            // 
            // cbMergedKeyColumn
            // 
            this.cbMergedKeyColumn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbMergedKeyColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMergedKeyColumn.FormattingEnabled = true;
            this.cbMergedKeyColumn.Location = new System.Drawing.Point(121, 159);
            this.cbMergedKeyColumn.Name = "cbMergedKeyColumn";
            this.cbMergedKeyColumn.Size = new System.Drawing.Size(243, 21);
            this.cbMergedKeyColumn.TabIndex = 3;
            this.cbMergedKeyColumn.SelectedIndexChanged += new System.EventHandler(this.cbMergedKeyColumn_SelectedIndexChanged);
            // 
            // cbMergedSheet
            // 
            this.cbMergedSheet.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbMergedSheet.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMergedSheet.FormattingEnabled = true;
            this.cbMergedSheet.Location = new System.Drawing.Point(121, 131);
            this.cbMergedSheet.Name = "cbMergedSheet";
            this.cbMergedSheet.Size = new System.Drawing.Size(243, 21);
            this.cbMergedSheet.TabIndex = 2;
            this.cbMergedSheet.SelectedIndexChanged += new System.EventHandler(this.cbMergedSheet_SelectedIndexChanged);
            // 
            // cbSourceKeyColumn
            // 
            this.cbSourceKeyColumn.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbSourceKeyColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSourceKeyColumn.FormattingEnabled = true;
            this.cbSourceKeyColumn.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cbSourceKeyColumn.Location = new System.Drawing.Point(121, 75);
            this.cbSourceKeyColumn.Name = "cbSourceKeyColumn";
            this.cbSourceKeyColumn.Size = new System.Drawing.Size(243, 21);
            this.cbSourceKeyColumn.TabIndex = 1;
            this.cbSourceKeyColumn.SelectedIndexChanged += new System.EventHandler(this.cbSourceKeyColumn_SelectedIndexChanged);
            // 
            // txtSourceSheet
            // 
            this.txtSourceSheet.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSourceSheet.Location = new System.Drawing.Point(121, 47);
            this.txtSourceSheet.Name = "txtSourceSheet";
            this.txtSourceSheet.ReadOnly = true;
            this.txtSourceSheet.Size = new System.Drawing.Size(243, 20);
            this.txtSourceSheet.TabIndex = 0;
            // 
            // MergeWorksheetDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(409, 288);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(100, 100);
            this.MinimumSize = new System.Drawing.Size(417, 322);
            this.Name = "MergeWorksheetDialog";
            this.Text = "Merge Dialog";
            this.Load += new System.EventHandler(this.MergeWorksheetDialog_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cbSourceKeyColumn;
        private System.Windows.Forms.TextBox txtSourceSheet;
        private System.Windows.Forms.ComboBox cbMergedKeyColumn;
        private System.Windows.Forms.ComboBox cbMergedSheet;
        private System.Windows.Forms.Label labelSourceKeycolumn;
        private System.Windows.Forms.Label labelSourceSheet;
        private System.Windows.Forms.Label labelMergedKeyColumn;
        private System.Windows.Forms.Label labelMergedSheet;
    }
}
