/*
 * Shows an HTML page that arrives as raw bytes. It is displayed in a browser control that fills
 * the form above a bottom panel holding OK and Cancel. The DialogResult on each button closes a
 * modal dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Lanvinia.Helium.Client
{
    /// <summary>
    /// A function dialog whose page comes from the server as HTML, shown in a web browser control
    /// above OK and Cancel.
    /// </summary>
    public class HtmlDialogWrapper : BaseFunctionDialog
    {
        private System.ComponentModel.IContainer components;

        private WebBrowser webBrowser1;
        private Panel panelButtons;
        private Button butOK;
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
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.butOK = new System.Windows.Forms.Button();
            this.butCancel = new System.Windows.Forms.Button();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();
            //
            // webBrowser1
            //
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.TabIndex = 0;
            //
            // panelButtons
            //
            this.panelButtons.Controls.Add(this.butOK);
            this.panelButtons.Controls.Add(this.butCancel);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(584, 40);
            this.panelButtons.TabIndex = 1;
            //
            // butOK
            //
            this.butOK.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butOK.Location = new System.Drawing.Point(416, 8);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(75, 23);
            this.butOK.TabIndex = 0;
            this.butOK.Text = "OK";
            this.butOK.UseVisualStyleBackColor = true;
            //
            // butCancel
            //
            this.butCancel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.butCancel.Location = new System.Drawing.Point(497, 8);
            this.butCancel.Name = "butCancel";
            this.butCancel.Size = new System.Drawing.Size(75, 23);
            this.butCancel.TabIndex = 1;
            this.butCancel.Text = "Cancel";
            this.butCancel.UseVisualStyleBackColor = true;
            //
            // HtmlDialogWrapper
            //
            this.AcceptButton = this.butOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.butCancel;
            this.ClientSize = new System.Drawing.Size(584, 441);
            this.Controls.Add(this.webBrowser1);
            this.Controls.Add(this.panelButtons);
            this.Name = "HtmlDialogWrapper";
            this.Text = "Helium";
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public HtmlDialogWrapper(byte[] page)
        {
            InitializeComponent();

            // This runs after InitializeComponent, which creates the browser. The bytes are
            // wrapped as the document stream, so a null page throws here.
            webBrowser1.DocumentStream = new MemoryStream(page);
        }
    }
}
