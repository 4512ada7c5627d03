// Stand-in for an output dialog plug-in of the Helium service: shows a function's outputs, for
// the functions that name it as their OutputDialogName.
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lanvinia.Helium.Client;

namespace Lanvinia.HeliumDialogs
{
    /// <summary>
    /// Shows the data it is given in a read-only grid, a column per data
    /// </summary>
    public class OutputDialog : BaseFunctionDialog
    {
        private readonly DataGridView grid = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, RowHeadersVisible = false
        };

        public OutputDialog()
        {
            Text = "Results";
            ClientSize = new Size(420, 260);
            Button close = new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(grid);
            Controls.Add(close);
            AcceptButton = close;
            CancelButton = close;
        }

        protected override void OnDataSet()
        {
            grid.Rows.Clear();
            grid.Columns.Clear();
            foreach (var data in Data)
            {
                grid.Columns.Add(data.Name, data.Name);
            }
            int rows = Data.Select(d => d.Data.Count).DefaultIfEmpty().Max();
            for (int row = 0; row < rows; row++)
            {
                grid.Rows.Add(Data.Select(d => row < d.Data.Count ? d.Data[row] : string.Empty).ToArray<object>());
            }
        }
    }
}
