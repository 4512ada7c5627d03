/*
 * Shows the data of a set of ExcelDataManager objects in a read-only, virtual-mode grid, one
 * column per manager. SetResources builds the columns and the row count. The grid then asks for
 * each visible cell through CellValueNeeded, and CellFormatting turns empty strings into blanks.
 * For types with an image form, it swaps the string for a picture fetched from the ClientHelper at
 * the cell's size. Row heights and column widths changed by the user or by formatting are
 * remembered in shared fields and reused for image cells.
 */
using Lanvinia.Helium.Client;
using Lanvinia.Helium.Common;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
namespace HeliumExcelAddin
{
    public class HeliumGridControl : UserControl
    {
        private ClientHelper _service;
        private ExcelDataManager[] _dataManagers;

        private int _rowHeight;
        private int _columnWidth;

        private System.ComponentModel.IContainer components;

        public HeliumGridControl()
        {
            InitializeComponent();

            dataGridView1.ColumnHeadersVisible = true;
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.AllowUserToAddRows = false;

            dataGridView1.EditMode = DataGridViewEditMode.EditProgrammatically;

            dataGridView1.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;

            dataGridView1.ScrollBars = ScrollBars.Both;

            dataGridView1.CellFormatting += new DataGridViewCellFormattingEventHandler(dataGridView1_CellFormatting);
            dataGridView1.RowHeightChanged += new DataGridViewRowEventHandler(dataGridView1_RowHeightChanged);
            dataGridView1.ColumnWidthChanged += new DataGridViewColumnEventHandler(dataGridView1_ColumnWidthChanged);

            dataGridView1.DataError += new DataGridViewDataErrorEventHandler(dataGridView1_DataError);

            dataGridView1.CellValueNeeded += new DataGridViewCellValueEventHandler(dataGridView1_CellValueNeeded);

            // In virtual mode the grid stores no values; each displayed cell is requested from the
            // data managers on demand.
            dataGridView1.VirtualMode = true;

            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;

            dataGridView1.CellPainting += new DataGridViewCellPaintingEventHandler(dataGridView1_CellPainting);
            dataGridView1.SelectionChanged += new EventHandler(dataGridView1_SelectionChanged);

            dataGridView1.ClearSelection();
        }

        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            // Clearing the selection on every change keeps the grid from ever showing one.
            dataGridView1.ClearSelection();
        }

        public void SetResources(ExcelDataManager[] dataManagers, ClientHelper helper)
        {
            _service = helper;
            _dataManagers = dataManagers;

            dataGridView1.SuspendLayout();
            dataGridView1.Rows.Clear();
            dataGridView1.Columns.Clear();

            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;

            bool hasImages = false;
            int validRowCount = 0;

            int col;
            foreach (ExcelDataManager manager in dataManagers)
            {
                // The row count is the longest manager's DataLength, so with lengths 3 and 5 the
                // grid shows 5 rows.
                validRowCount = Math.Max(validRowCount, manager.DataLength);

                if (manager.DataType.HasImageRepresentation)
                {
                    DataGridViewImageColumn imageColumn = new DataGridViewImageColumn();
                    imageColumn.FillWeight = 1;
                    imageColumn.DefaultCellStyle.NullValue = null;
                    imageColumn.ImageLayout = DataGridViewImageCellLayout.Zoom;
                    col = dataGridView1.Columns.Add(imageColumn);
                    hasImages = true;
                }
                else
                {
                    DataGridViewTextBoxColumn textColumn = new DataGridViewTextBoxColumn();
                    textColumn.FillWeight = 1;

                    col = dataGridView1.Columns.Add(textColumn);
                }

                // Columns are added in the same order as the managers, which lets the cell
                // handlers use the column index as the index into _dataManagers.
                dataGridView1.Columns[col].Name = manager.Name;
                dataGridView1.Columns[col].HeaderText = manager.Name;
            }

            if (hasImages)
            {
                // This is set before RowCount so the rows created next start at the remembered
                // height, or at 150 pixels when none has been recorded.
                dataGridView1.RowTemplate.Height = _rowHeight == 0 ? 150 : _rowHeight;
            }

            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;

            dataGridView1.RowCount = validRowCount;

            dataGridView1.ResumeLayout(true);
        }

        private void dataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            try
            {
                // Any exception from GetData yields an empty string, which CellFormatting then
                // shows as a blank cell.
                e.Value = _dataManagers[e.ColumnIndex].GetData(e.RowIndex);
            }
            catch (Exception)
            {
                e.Value = "";
            }

        }

        private void dataGridView1_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            string cellValue = e.Value as string;

            if (string.IsNullOrEmpty(cellValue))
            {
                e.Value = null;
                return;
            }

            DataTypeDto dataType = _dataManagers[e.ColumnIndex].DataType;

            if (dataType.TypeName == "Smiles")
            {
                var cell = dataGridView1[e.ColumnIndex, e.RowIndex];
                cell.ToolTipText = cellValue;
            }

            if (dataType.HasImageRepresentation)
            {
                // Assigning these sizes can raise the height and width change handlers, which then
                // store the values as the remembered sizes. With nothing remembered, an image cell
                // is 200 wide and 150 high.
                dataGridView1.Rows[e.RowIndex].Height = _rowHeight == 0 ? 150 : _rowHeight;
                dataGridView1.Columns[e.ColumnIndex].Width = _columnWidth == 0 ? 200 : _columnWidth;

                // The image is requested at the current cell size, so a resized row or column gets
                // a newly sized picture the next time the cell is formatted.
                byte[] bytes = _service.GetImageBytes(dataType.TypeName, cellValue, dataGridView1.Columns[e.ColumnIndex].Width, dataGridView1.Rows[e.RowIndex].Height);

                var memoryStream = new MemoryStream(bytes);

                e.Value = Image.FromStream(memoryStream);
            }
        }


        #region column header stuff

        private void dataGridView1_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Row index -1 is the header row. Its background is painted here, and since Handled
            // stays false the grid still draws the header content itself.
            if (e.RowIndex == -1)
            {
                e.PaintBackground(e.ClipBounds, false);
            }
        }

        #endregion

        /// <summary>
        /// Handling the event, even with an empty body, keeps the grid from showing its default
        /// error dialog for data errors.
        /// </summary>
        private void dataGridView1_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        private void dataGridView1_RowHeightChanged(object sender, DataGridViewRowEventArgs e)
        {
            _rowHeight = e.Row.Height;
        }

        private void dataGridView1_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            // All columns share one width field, so resizing any column, text or image, sets the
            // width later used for image columns.
            _columnWidth = e.Column.Width;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();

            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(3, 3);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(409, 345);
            this.dataGridView1.TabIndex = 0;
            // 
            // HeliumGridControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView1);
            this.Name = "HeliumGridControl";
            this.Size = new System.Drawing.Size(412, 348);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DataGridView dataGridView1;

    }
}
