/*
 * Shows a recorded workflow string in a read-only, multi-line text box where it can be selected
 * and copied. A Close button ends the dialog with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Lanvinia.Helium.Client
{
    /// <summary>
    /// Shows the steps of a recorded workflow in a read-only text box, so the user can copy them.
    /// </summary>
    public class WorkflowInfoDialog : Form
    {
        private IContainer components;

        private Label lblInfo;
        private TextBox txtWorkflow;
        private Button butClose;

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
            this.lblInfo = new System.Windows.Forms.Label();
            this.txtWorkflow = new System.Windows.Forms.TextBox();
            this.butClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lblInfo
            //
            this.lblInfo.AutoSize = true;
            this.lblInfo.Location = new System.Drawing.Point(12, 12);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(250, 13);
            this.lblInfo.TabIndex = 0;
            this.lblInfo.Text = "The recorded workflow (function names separated by |):";
            //
            // txtWorkflow
            //
            this.txtWorkflow.Location = new System.Drawing.Point(12, 32);
            this.txtWorkflow.Multiline = true;
            this.txtWorkflow.Name = "txtWorkflow";
            this.txtWorkflow.ReadOnly = true;
            this.txtWorkflow.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtWorkflow.Size = new System.Drawing.Size(400, 80);
            this.txtWorkflow.TabIndex = 1;
            //
            // butClose
            //
            this.butClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butClose.Location = new System.Drawing.Point(337, 122);
            this.butClose.Name = "butClose";
            this.butClose.Size = new System.Drawing.Size(75, 23);
            this.butClose.TabIndex = 2;
            this.butClose.Text = "Close";
            this.butClose.UseVisualStyleBackColor = true;
            //
            // WorkflowInfoDialog
            //
            this.AcceptButton = this.butClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(424, 157);
            this.Controls.Add(this.butClose);
            this.Controls.Add(this.txtWorkflow);
            this.Controls.Add(this.lblInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WorkflowInfoDialog";
            this.Text = "Workflow";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public WorkflowInfoDialog(string workflowInfo)
        {
            InitializeComponent();

            // The text is set once the controls exist. Long strings wrap and scroll vertically.
            txtWorkflow.Text = workflowInfo;
        }
    }
}
