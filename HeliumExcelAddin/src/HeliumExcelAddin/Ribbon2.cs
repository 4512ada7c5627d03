/*
 * Handles clicks on the Helium ribbon tab, mostly by forwarding each one to the add-in object
 * reached through Globals.ThisAddIn, or else by opening a dialog or the browser directly. Toggle
 * buttons pass on their Checked state, so the matching task pane or recording mode follows the
 * button. The Trigger methods let other code run the About, Undo and Merge actions as if they were
 * clicked. They call the handlers with a null sender and null event args, so those three handlers
 * must not read either argument.
 */
using System;
using Microsoft.Office.Tools.Ribbon;

namespace HeliumExcelAddin
{
    public partial class Ribbon2
    {
        private void Ribbon2_Load(object sender, RibbonUIEventArgs e)
        {

        }


        private void toggleButton1_Click(object sender, RibbonControlEventArgs e)
        {
            // After the click, Checked holds the toggle's new state, so a pressed button shows the
            // pane and a released one hides it.
            Globals.ThisAddIn.HeliumTaskPane.Visible = ((RibbonToggleButton)sender).Checked;
        }

        private void toggleButton2_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.ImageVisualiserTaskPane.Visible = ((RibbonToggleButton)sender).Checked;
        }

        private void butShowImage_Click(object sender, RibbonControlEventArgs e)
        {
            // The Show and Hide buttons share one add-in method, which gets true here and false in
            // butHideImage_Click.
            Globals.ThisAddIn.DisplayImageClicked(true);
        }

        private void butHideImage_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.DisplayImageClicked(false);
        }

        private void butResizeImage_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.ResizeImagesToCells();
        }

        private void butEdit_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.EditMolfileCell();
        }

        private void butBackground_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.BackgroundProcesses();
        }

        private void buttonMerge_Click(object sender, RibbonControlEventArgs e)
        {
            MergeWorksheetDialog dialog = new MergeWorksheetDialog();
            // Each click creates a new dialog instance.
            dialog.Show();
        }

        private void buttonUndo_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.DoUndo();
        }

        private void buttonAbout_Click(object sender, RibbonControlEventArgs e)
        {
            HeliumAddin.AboutDialog dialog = new HeliumAddin.AboutDialog();
            dialog.Show();
        }

        private void buttonPreference_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.SetPreferences();
        }

        private void btnHelp_Click(object sender, RibbonControlEventArgs e)
        {
            string baseUri = Lanvinia.Helium.Client.ClientHelper.Instance.Preferences.GetBaseHelpUri();

            // Path.Combine joins the base and the file name with a separator if one is needed, so
            // a base such as C:\Help gives C:\Help\index.htm.
            string Uri = System.IO.Path.Combine(baseUri,"index.htm");

            System.Diagnostics.Process.Start(Uri);

        }

        private void togButRecordWorkflow_Click(object sender, RibbonControlEventArgs e)
        {
            // Checked already holds the new state, so checked means recording has just started,
            // and the label then offers Stop as the next action.
            if (((RibbonToggleButton)sender).Checked)
            {
                ((RibbonToggleButton)sender).Label = "Stop";
                Globals.ThisAddIn.StartWorkflowRecording();

            }
            else
            {
                ((RibbonToggleButton)sender).Label = "Record";
                Globals.ThisAddIn.StopWorkflowRecording();
            }
        }

        public void TriggerButtonAboutClick()
        {
            this.buttonAbout_Click(null, null);
        }

        public void TriggerButtonUndoClick()
        {
            this.buttonUndo_Click(null, null);
        }

        public void TriggerButtonMergeClick()
        {
            this.buttonMerge_Click(null, null);
        }

        private void buttonUpdateAvailable_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // If the preference is absent, the empty string is the fallback, and that value is
                // still passed to the launcher.
                string downloadUrl = Lanvinia.Helium.Client.ClientHelper.Instance.Preferences.GetStringProperty("Helium.Excel.InstallerDownloadUrl", "");

                // Any exception from the lookup or the launch is shown to the user.
                Lanvinia.Helium.Common.LaunchBrowser.LaunchDefaultBrowser(downloadUrl);

            }
            catch(Exception ex)
            {
                // Only the exception message is shown, not the stack trace.
                System.Windows.Forms.MessageBox.Show(ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

        }
    }
}
