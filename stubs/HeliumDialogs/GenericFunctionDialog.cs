// Stand-in for the Helium service's generic function dialog plug-in: the dialog the client shows
// when a function's inputs are not all in the selection (or a partial function is edited).
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lanvinia.Helium.Client;

namespace Lanvinia.HeliumDialogs
{
    /// <summary>
    /// One labelled field per entry of Data: a drop-down of the service's values for an enumerated
    /// type, else a text box; entries the user does not enter are shown read-only. OK writes the
    /// changed fields back into Data.
    /// </summary>
    public class GenericFunctionDialog : BaseFunctionDialog
    {
        private readonly List<Control> fields = new List<Control>();

        public GenericFunctionDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
        }

        protected override void OnDataSet()
        {
            Controls.Clear();
            fields.Clear();
            Text = Function.DisplayName;
            int y = 12;
            for (int i = 0; i < Data.Length; i++)
            {
                string value = string.Join("; ", Data[i].Data.Take(IsSupplied(i) ? 5 : int.MaxValue));
                Controls.Add(new Label { Text = Data[i].Name + " (" + Data[i].DataType.DisplayName + ")", Left = 12, Top = y + 3, Width = 180 });
                Control field;
                if (IsSupplied(i))
                {
                    // a selection's column may hold many values: the count and the first few
                    field = new TextBox { Text = Data[i].Data.Count > 5 ? Data[i].Data.Count + " values: " + value + "; ..." : value, ReadOnly = true };
                }
                else if (Data[i].DataType.IsEnumeratedType)
                {
                    ComboBox list = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                    list.Items.AddRange(ClientHelper.Instance.GetEnumeration(Data[i].DataType.TypeName).ToArray<object>());
                    list.SelectedItem = Data[i].Data.FirstOrDefault();
                    field = list;
                }
                else
                {
                    field = new TextBox { Text = value };
                }
                field.Left = 200;
                field.Top = y;
                field.Width = 220;
                field.Tag = value;
                Controls.Add(field);
                fields.Add(field);
                y += 30;
            }

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 264, Top = y + 8, Width = 75 };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 345, Top = y + 8, Width = 75 };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(432, y + 44);
        }

        /// <summary>
        /// On OK, writes each field the user changed into its entry (a text box holding several values separates them with ';'),
        /// before the base keeps them as the last used data
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            for (int i = 0; DialogResult == DialogResult.OK && i < fields.Count; i++)
            {
                string text = fields[i] is ComboBox ? (string)((ComboBox)fields[i]).SelectedItem ?? string.Empty : fields[i].Text;
                if (!IsSupplied(i) && text != (string)fields[i].Tag)
                {
                    Data[i].Data = text.Split(';').Select(s => s.Trim()).ToList();
                }
            }
            base.OnFormClosing(e);
        }
    }
}
