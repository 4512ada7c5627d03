// Stand-in for the Helium service's structure editor plug-in: edits a Smiles value as text.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Lanvinia.Helium.Common;

namespace Lanvinia.HeliumDialogs
{
    /// <summary>
    /// Edits the first value of Smiles data in a small form with a text box
    /// </summary>
    public class SmilesEditor : IDataEditor
    {
        public string[] EditTypes
        {
            get { return new[] { "Smiles" }; }
        }

        /// <summary>
        /// Shows the value; true when the user changed it and chose OK (the data then holds the new value)
        /// </summary>
        public bool Edit(HeliumDataDto data)
        {
            string old = data.Data != null && data.Data.Count > 0 ? data.Data[0] : string.Empty;
            using (Form form = new Form { Text = "Edit Smiles", FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false,
                ClientSize = new Size(360, 80), StartPosition = FormStartPosition.CenterParent })
            {
                TextBox text = new TextBox { Text = old, Left = 12, Top = 12, Width = 336 };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 192, Top = 44, Width = 75 };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 273, Top = 44, Width = 75 };
                form.Controls.AddRange(new Control[] { text, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() != DialogResult.OK || text.Text == old)
                {
                    return false;
                }
                if (data.Data == null || data.Data.Count == 0)
                {
                    data.Data = new List<string> { text.Text };
                }
                else
                {
                    data.Data[0] = text.Text;
                }
                return true;
            }
        }
    }
}
