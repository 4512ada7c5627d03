/*
 * Shows a percentage bar for a running process in a dialog with no control box, so only its
 * buttons or code can end it. Either button sets a flag and disables both buttons, so the choice
 * is made once, but the form stays open. Code watching the process must read Cancelled or
 * Background, set ProgressPercentage, and close the form itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Lanvinia.Helium.Client
{
    /// <summary>
    /// Shows the progress of a running process. Cancel and Background only record the user's
    /// choice; whoever watches the process reads it and closes the dialog.
    /// </summary>
    public class ProgressDialog : Form
    {
        private IContainer components;

        private Label lblProgress;
        private ProgressBar progressBar1;
        private Button butBackground;
        private Button butCancel;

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
            this.lblProgress = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.butBackground = new System.Windows.Forms.Button();
            this.butCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lblProgress
            //
            this.lblProgress.AutoSize = true;
            this.lblProgress.Location = new System.Drawing.Point(12, 12);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(100, 13);
            this.lblProgress.TabIndex = 0;
            this.lblProgress.Text = "Running...";
            //
            // progressBar1
            //
            this.progressBar1.Location = new System.Drawing.Point(12, 32);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(360, 23);
            this.progressBar1.TabIndex = 1;
            //
            // butBackground
            //
            this.butBackground.Location = new System.Drawing.Point(186, 66);
            this.butBackground.Name = "butBackground";
            this.butBackground.Size = new System.Drawing.Size(105, 23);
            this.butBackground.TabIndex = 2;
            this.butBackground.Text = "Run in Background";
            this.butBackground.UseVisualStyleBackColor = true;
            this.butBackground.Click += new System.EventHandler(this.butBackground_Click);
            //
            // butCancel
            //
            this.butCancel.Location = new System.Drawing.Point(297, 66);
            this.butCancel.Name = "butCancel";
            this.butCancel.Size = new System.Drawing.Size(75, 23);
            this.butCancel.TabIndex = 3;
            this.butCancel.Text = "Cancel";
            this.butCancel.UseVisualStyleBackColor = true;
            this.butCancel.Click += new System.EventHandler(this.butCancel_Click);
            //
            // ProgressDialog
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 101);
            this.ControlBox = false;
            this.Controls.Add(this.butCancel);
            this.Controls.Add(this.butBackground);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lblProgress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ProgressDialog";
            this.Text = "Helium";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public ProgressDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Percentage shown by the bar, 0 to 100.
        /// </summary>
        public int ProgressPercentage
        {
            get { return progressBar1.Value; }
            set
            {
                // The bar keeps its default range of 0 to 100, so a value outside it throws before
                // the label changes.
                progressBar1.Value = value;
                // For example, 42 shows "Running... 42%". An update after Cancel overwrites the
                // "Cancelling..." text.
                lblProgress.Text = string.Format("Running... {0}%", value);
            }
        }

        /// <summary>
        /// True once the user has asked to cancel the process.
        /// </summary>
        public bool Cancelled { get; private set; }

        /// <summary>
        /// True once the user has asked to leave the process running in the background.
        /// </summary>
        public bool Background { get; private set; }

        private void butBackground_Click(object sender, EventArgs e)
        {
            Background = true;
            butBackground.Enabled = false;
            butCancel.Enabled = false;
        }

        private void butCancel_Click(object sender, EventArgs e)
        {
            Cancelled = true;
            butBackground.Enabled = false;
            butCancel.Enabled = false;
            lblProgress.Text = "Cancelling...";
        }
    }
}
