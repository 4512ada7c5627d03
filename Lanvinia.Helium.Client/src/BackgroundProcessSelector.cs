/*
 * Shows one list row per ProcessDto given through Processes and reports the selected row through
 * Process; Get Results and Cancel close the form with an OK or Cancel result. The Processes setter
 * rebuilds the list and selects the first row, so a caller that sets it and then shows the dialog
 * gets the first job chosen unless the user picks another.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Lanvinia.Helium.Common;

namespace Lanvinia.Helium.Client
{
    /// <summary>
    /// Lists the processes that finished in the background; the user picks one and gets its results.
    /// </summary>
    public class BackgroundProcessSelector : Form
    {
        private IContainer components;

        private ListView lvProcesses;
        private ColumnHeader colPid;
        private ColumnHeader colFunction;
        private ColumnHeader colState;
        private Button butGetResults;
        private Button butCancel;

        private ProcessDto[] processes = new ProcessDto[0];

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
            this.lvProcesses = new System.Windows.Forms.ListView();
            this.colPid = new System.Windows.Forms.ColumnHeader();
            this.colFunction = new System.Windows.Forms.ColumnHeader();
            this.colState = new System.Windows.Forms.ColumnHeader();
            this.butGetResults = new System.Windows.Forms.Button();
            this.butCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // lvProcesses
            //
            this.lvProcesses.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colPid,
            this.colFunction,
            this.colState});
            this.lvProcesses.FullRowSelect = true;
            this.lvProcesses.HideSelection = false;
            this.lvProcesses.Location = new System.Drawing.Point(12, 12);
            this.lvProcesses.MultiSelect = false;
            this.lvProcesses.Name = "lvProcesses";
            this.lvProcesses.Size = new System.Drawing.Size(400, 200);
            this.lvProcesses.TabIndex = 0;
            this.lvProcesses.UseCompatibleStateImageBehavior = false;
            this.lvProcesses.View = System.Windows.Forms.View.Details;
            //
            // colPid
            //
            this.colPid.Text = "Job";
            this.colPid.Width = 60;
            //
            // colFunction
            //
            this.colFunction.Text = "Function";
            this.colFunction.Width = 240;
            //
            // colState
            //
            this.colState.Text = "State";
            this.colState.Width = 90;
            //
            // butGetResults
            //
            this.butGetResults.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.butGetResults.Location = new System.Drawing.Point(256, 222);
            this.butGetResults.Name = "butGetResults";
            this.butGetResults.Size = new System.Drawing.Size(75, 23);
            this.butGetResults.TabIndex = 1;
            this.butGetResults.Text = "Get Results";
            this.butGetResults.UseVisualStyleBackColor = true;
            //
            // butCancel
            //
            this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.butCancel.Location = new System.Drawing.Point(337, 222);
            this.butCancel.Name = "butCancel";
            this.butCancel.Size = new System.Drawing.Size(75, 23);
            this.butCancel.TabIndex = 2;
            this.butCancel.Text = "Cancel";
            this.butCancel.UseVisualStyleBackColor = true;
            //
            // BackgroundProcessSelector
            //
            this.AcceptButton = this.butGetResults;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.butCancel;
            this.ClientSize = new System.Drawing.Size(424, 257);
            this.Controls.Add(this.butCancel);
            this.Controls.Add(this.butGetResults);
            this.Controls.Add(this.lvProcesses);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BackgroundProcessSelector";
            this.Text = "Helium Job Control";
            this.ResumeLayout(false);
        }

        public BackgroundProcessSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The processes to choose from, one row each.
        /// </summary>
        public ProcessDto[] Processes
        {
            get { return processes; }
            set
            {
                processes = value;
                // Clearing first means each assignment replaces the rows rather than adding to
                // them.
                lvProcesses.Items.Clear();
                foreach (ProcessDto process in processes)
                {
                    // Each row shows the job's Pid, display name and state as text; the ProcessDto
                    // itself is kept in Tag so Process can return that same object.
                    ListViewItem item = new ListViewItem(new string[] { process.Pid.ToString(), process.FunctionDisplayName, process.State.ToString() });
                    item.Tag = process;
                    lvProcesses.Items.Add(item);
                }
                if (lvProcesses.Items.Count > 0)
                {
                    lvProcesses.Items[0].Selected = true;
                }
            }
        }

        /// <summary>
        /// The chosen process; one with Pid 0 when none is chosen.
        /// </summary>
        public ProcessDto Process
        {
            get
            {
                return lvProcesses.SelectedItems.Count == 0 ? new ProcessDto() : (ProcessDto)lvProcesses.SelectedItems[0].Tag;
            }
        }
    }
}
