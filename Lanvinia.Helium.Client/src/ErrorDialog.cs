/*
 * Shows an error window with the system error icon, a read-only summary and a details box that a
 * toggle button hides or shows. The constructor builds the controls, collapses the details, fills
 * in both texts and traces the pair at Error level. Close returns DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Lanvinia.Helium.Common;
using System.Diagnostics;
using Lanvinia.Helium.Client.Properties;

namespace Lanvinia.Helium.Client
{
    public class ErrorDialog : Form
    {
        private IContainer components;

        private TextBox txtDetails;
        private Button butClose;
        private PictureBox pictureBox1;
        private Button butDetailsHide;
        private bool showingDetails = true;
        private RichTextBox rtbSummary;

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
            this.txtDetails = new System.Windows.Forms.TextBox();
            this.butClose = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.butDetailsHide = new System.Windows.Forms.Button();
            this.rtbSummary = new System.Windows.Forms.RichTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            //
            // txtDetails
            //
            this.txtDetails.Location = new System.Drawing.Point(12, 140);
            this.txtDetails.Multiline = true;
            this.txtDetails.Name = "txtDetails";
            this.txtDetails.ReadOnly = true;
            this.txtDetails.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtDetails.Size = new System.Drawing.Size(547, 202);
            this.txtDetails.TabIndex = 1;
            //
            // butClose
            //
            this.butClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butClose.Location = new System.Drawing.Point(484, 12);
            this.butClose.Name = "butClose";
            this.butClose.Size = new System.Drawing.Size(75, 23);
            this.butClose.TabIndex = 3;
            this.butClose.Text = "Close";
            this.butClose.UseVisualStyleBackColor = true;
            //
            // pictureBox1
            //
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(55, 50);
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            //
            // butDetailsHide
            //
            this.butDetailsHide.Location = new System.Drawing.Point(484, 95);
            this.butDetailsHide.Margin = new System.Windows.Forms.Padding(3, 3, 6, 12);
            this.butDetailsHide.Name = "butDetailsHide";
            this.butDetailsHide.Size = new System.Drawing.Size(75, 23);
            this.butDetailsHide.TabIndex = 5;
            this.butDetailsHide.Text = "Details >>";
            this.butDetailsHide.UseVisualStyleBackColor = true;
            this.butDetailsHide.Click += new System.EventHandler(this.butDetailsHide_Click);
            //
            // rtbSummary
            //
            this.rtbSummary.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtbSummary.Location = new System.Drawing.Point(73, 13);
            this.rtbSummary.Name = "rtbSummary";
            this.rtbSummary.ReadOnly = true;
            this.rtbSummary.Size = new System.Drawing.Size(396, 105);
            this.rtbSummary.TabIndex = 7;
            this.rtbSummary.Text = "";
            //
            // ErrorDialog
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(571, 354);
            this.Controls.Add(this.rtbSummary);
            this.Controls.Add(this.butDetailsHide);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.butClose);
            this.Controls.Add(this.txtDetails);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ErrorDialog";
            this.Text = "Error";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public ErrorDialog(string errorSummary, string errorDetails)
        {
            InitializeComponent();

            // showingDetails starts as true, so this single call flips it and hides the details.
            // If that initial value changes, the dialog would open with the details showing.
            butDetailsHide_Click(null, null);

            pictureBox1.Image = SystemIcons.Error.ToBitmap();

            StartPosition = FormStartPosition.CenterParent;
            rtbSummary.Text = errorSummary;
            txtDetails.Text = errorDetails;

            // Writes one trace line of the form "summary: details".
            trace.TraceEvent(TraceEventType.Error, 0, errorSummary + ": " +  errorDetails);
        }

        /// <summary>
        /// Each click swaps the details box's visibility and the button caption, with
        /// showingDetails holding the current state.
        /// </summary>
        private void butDetailsHide_Click(object sender, EventArgs e)
        {
            if (showingDetails)
            {
                txtDetails.Visible = false;
                butDetailsHide.Text = "Details >>";
                showingDetails = false;
            }
            else
            {
                txtDetails.Visible = true;
                butDetailsHide.Text = "<< Hide";
                showingDetails = true;
            }

        }

        /// <summary>
        /// Trace source specific to this class.
        /// </summary>
        static TraceSource trace = Logger.GetTraceSource("HeliumClient", SourceLevels.Verbose);
    }
}
