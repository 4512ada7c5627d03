/*
 * Shows a fixed-size modal message with the system information icon beside the text. Its OK button
 * closes the dialog with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Lanvinia.Helium.Client
{
    /// <summary>
    /// Message box with the information icon and an OK button.
    /// </summary>
    public class InfoDialog : Form
    {
        private IContainer components;

        private Label lblMessage;
        private PictureBox pictureBox1;
        private Button butOK;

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
            this.lblMessage = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.butOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            //
            // lblMessage
            //
            this.lblMessage.Location = new System.Drawing.Point(73, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(340, 80);
            this.lblMessage.TabIndex = 0;
            //
            // pictureBox1
            //
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(55, 50);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            //
            // butOK
            //
            this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butOK.Location = new System.Drawing.Point(338, 100);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(75, 23);
            this.butOK.TabIndex = 2;
            this.butOK.Text = "OK";
            this.butOK.UseVisualStyleBackColor = true;
            //
            // InfoDialog
            //
            this.AcceptButton = this.butOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(425, 135);
            this.Controls.Add(this.butOK);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InfoDialog";
            this.Text = "Information";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        public InfoDialog(string message)
        {
            InitializeComponent();

            // The icon is converted to a bitmap because a PictureBox shows an Image, not an Icon.
            pictureBox1.Image = System.Drawing.SystemIcons.Information.ToBitmap();
            // The label does not auto-size, so long text wraps inside its 340 by 80 area and is
            // cut off beyond it.
            lblMessage.Text = message;
        }
    }
}
