/*
 * Builds a fixed-size dialog whose single label lists version and licence details, read once from
 * ApplicationInfo.Instance when the form is constructed; the OK button closes it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Lanvinia.Helium.Client;
using Lanvinia.Helium.Common.Utilities;

namespace HeliumAddin
{
    /// <summary>
    /// Shows the version of the add-in and of the Helium server, and the licence information the
    /// application holds.
    /// </summary>
    public class AboutDialog : Form
    {
        private Label lblInfo;
        private Button butOK;

        public AboutDialog()
        {
            InitializeComponent();

            ApplicationInfo info = ApplicationInfo.Instance;
            // Only a null Version or ServerVersion falls back, to the running assembly's version
            // or the server's published version; the licence fields are joined as they are, so a
            // null one gives an empty value.
            lblInfo.Text = string.Join(Environment.NewLine, new string[]
            {
                "Helium for Excel",
                "Version: " + (info.Version ?? Assembly.GetExecutingAssembly().GetName().Version.ToString()),
                "Server version: " + (info.ServerVersion ?? ClientHelper.Instance.GetPublishedVersion()),
                "Licensee: " + info.Licensee,
                "Licence: " + info.LicenseTerm,
                "Users: " + info.NumUsers,
                "Expires: " + info.ExpireDate,
                "Support expires: " + info.SupportExpireDate
            });
        }

        private void InitializeComponent()
        {
            this.lblInfo = new System.Windows.Forms.Label();
            this.butOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lblInfo
            //
            this.lblInfo.Location = new System.Drawing.Point(12, 12);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(300, 130);
            //
            // butOK
            //
            this.butOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butOK.Location = new System.Drawing.Point(237, 150);
            this.butOK.Name = "butOK";
            this.butOK.Size = new System.Drawing.Size(75, 23);
            this.butOK.Text = "OK";
            this.butOK.Click += new System.EventHandler(this.butOK_Click);
            //
            // AboutDialog
            //
            this.AcceptButton = this.butOK;
            this.ClientSize = new System.Drawing.Size(324, 185);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.butOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About Helium";
            this.ResumeLayout(false);
        }

        private void butOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
