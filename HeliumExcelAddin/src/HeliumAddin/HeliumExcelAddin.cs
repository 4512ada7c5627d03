/*
 * Builds a modal preferences dialog from an XML file and writes the user's edits back to it. Each
 * top-level element becomes a section in a sorted list box. Its attributes, and those of its
 * direct child elements, become label rows with a check box or text box, shown in a group box for
 * the selected section. Each edit goes straight into the loaded XmlDocument through Change_Value,
 * which finds the target from the control's Name and Tag; OK saves the document and asks
 * ClientHelper to reload user preferences. Static fields carry this state between Show and the
 * event handlers, so only one dialog can be open at a time. The namespace also holds a settings
 * singleton, an undo data class and a task pane control.
 */
namespace HeliumAddin {
    using Microsoft.Office.Interop.Excel;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Deployment.Application;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Lanvinia.Helium.Client;
    using Lanvinia.Helium.Common.Utilities;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    using Office = Microsoft.Office.Core;
    using System.Windows.Forms;
    
    /// <summary>
    /// Displays the specified preferenes in a new window and allows you to change them
    /// </summary>
    public class PreferencesDialog
    {
        /// <summary>
        /// Maps each section name to the controls built for it; ListBoxSelectionChanged moves the
        /// selected section's list into the group box.
        /// </summary>
        private static Dictionary<string, System.Collections.Generic.List<Control>> _controlsDict;
        /// <summary>
        /// The preferences document loaded by Show(title, fileName); Change_Value edits it in
        /// memory and buttonOkClick saves it.
        /// </summary>
        private static System.Xml.XmlDocument _preferenceXMLDoc;
        /// <summary>
        /// Path the document is saved back to when OK is clicked.
        /// </summary>
        private static string _preferenceFileName;
        private static Form _preferenceForm;
        private static System.Windows.Forms.GroupBox _groupBox;
        private static System.Windows.Forms.ListBox _listBox;
        private static System.Windows.Forms.Button _buttonOk;
        private static System.Windows.Forms.Button _buttonCancel;
        
        /// <summary>
        /// Lays out one row per dictionary entry, with the key as a label and the value in a check
        /// box or text box, and returns how the dialog was closed.
        /// </summary>
        public static DialogResult Show(string title, System.Collections.Generic.Dictionary<string, string> 
                properties)
        {
            System.Windows.Forms.ListBox listBox = new System.Windows.Forms.ListBox();
            _buttonOk = new System.Windows.Forms.Button();
            _buttonCancel = new System.Windows.Forms.Button();
            _preferenceForm = new Form();
            int y = 30;
            foreach (KeyValuePair<string, string> pair in properties)
            {
                System.Windows.Forms.Label label = new System.Windows.Forms.Label();
                label.SetBounds(212, y, 252, 13);
                label.AutoSize = true;
                label.Text = pair.Key;
                _preferenceForm.Controls.Add(label);
                bool result = false;
                // Boolean.TryParse ignores case and surrounding white space, so "True" and " false
                // " both give a check box and anything else gives a text box.
                if (Boolean.TryParse(pair.Value, out result))
                {
                    System.Windows.Forms.CheckBox checkBox = new System.Windows.Forms.CheckBox();
                    checkBox.SetBounds(474, y, 272, 13);
                    checkBox.Anchor = (checkBox.Anchor | AnchorStyles.Right);
                    if (result) {
                        checkBox.Checked = true;
                    }
                    _preferenceForm.Controls.Add(checkBox);
                }
                else
                {
                    System.Windows.Forms.TextBox textBox = new System.Windows.Forms.TextBox();
                    textBox.SetBounds(474, y, 272, 13);
                    textBox.Text = pair.Value;
                    textBox.Width = 262;
                    _preferenceForm.Controls.Add(textBox);
                }
                // Rows are 30 pixels apart; with three entries they sit at 30, 60 and 90, and the
                // buttons land at y = 120.
                y += 30;
            }
            _preferenceForm.Text = title;
            _buttonOk.Text = "OK";
            _buttonCancel.Text = "Cancel";
            _buttonOk.DialogResult = DialogResult.OK;
            _buttonCancel.DialogResult = DialogResult.Cancel;
            _buttonOk.SetBounds(586, y, 75, 23);
            _buttonCancel.SetBounds(663, y, 75, 23);
            listBox.SetBounds(12, 30, 190, 500);
            _preferenceForm.Controls.Add(listBox);
            _preferenceForm.Controls.Add(_buttonOk);
            _preferenceForm.Controls.Add(_buttonCancel);
            _preferenceForm.ClientSize = new System.Drawing.Size(750, 700);
            _preferenceForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            _preferenceForm.StartPosition = FormStartPosition.CenterScreen;
            _preferenceForm.MinimizeBox = false;
            _preferenceForm.MaximizeBox = false;
            _preferenceForm.AcceptButton = _buttonOk;
            _preferenceForm.CancelButton = _buttonCancel;
            DialogResult dialogResult = _preferenceForm.ShowDialog();
            // ShowDialog hides the form without disposing it, so it is disposed here once the
            // result has been read.
            _preferenceForm.Dispose();
            return dialogResult;
        }
        
        /// <summary>
        /// Loads fileName, builds every section's controls up front, shows the first section in
        /// sorted order, and saves only if OK is clicked.
        /// </summary>
        public static DialogResult Show(string title, string fileName)
        {
            _preferenceForm = new Form();
            _listBox = new System.Windows.Forms.ListBox();
            _groupBox = new System.Windows.Forms.GroupBox();
            _controlsDict = new Dictionary<string, System.Collections.Generic.List<Control>>();
            System.Windows.Forms.Button okButton = new System.Windows.Forms.Button();
            System.Windows.Forms.Button cancelButton = new System.Windows.Forms.Button();
            _preferenceFileName = fileName;
            _preferenceXMLDoc = new System.Xml.XmlDocument();
            // With no resolver, loading does not fetch DTDs or external entities that the file
            // references.
            _preferenceXMLDoc.XmlResolver = null;
            _preferenceXMLDoc.Load(fileName);
            System.Xml.XmlNode documentElement = _preferenceXMLDoc.DocumentElement;
            int y = 30;
            int bottom = 30;
            // The document must contain at least one element section; later on, Items[0] is read
            // without a check.
            foreach (System.Xml.XmlNode section in documentElement.ChildNodes) {
                // Comments and text between the sections are not sections.
                if (section.NodeType != System.Xml.XmlNodeType.Element) {
                    continue;
                }
                System.Windows.Forms.Label label = new System.Windows.Forms.Label();
                label.SetBounds(12, y, 190, 13);
                label.AutoSize = true;
                label.Text = section.Name;
                _listBox.Items.Add(section.Name);
                System.Collections.Generic.List<Control> list = new System.Collections.Generic.List<Control>();
                int left = 12;
                // The group box shows one section at a time, so each section's rows start at its top.
                bottom = 30;
                // bottom tracks the next free row in the group box; a section with two attributes
                // ends at 90.
                for (int i = 0; i < section.Attributes.Count; i++) {
                    System.Windows.Forms.Label label2 = new System.Windows.Forms.Label();
                    label2.SetBounds(left, bottom, 250, 13);
                    label2.AutoSize = true;
                    label2.Text = AddSpacesToString(section.Attributes[i].Name);
                    list.Add(label2);
                    bool result = false;
                    if (Boolean.TryParse(section.Attributes[i].Value, out result))
                    {
                        System.Windows.Forms.CheckBox checkBox = 
                                new System.Windows.Forms.CheckBox();
                        // The handler is attached before Checked is set, so a true value is
                        // written back as "true" at build time; "True" in the file becomes "true"
                        // in the document.
                        checkBox.CheckedChanged += new EventHandler(Change_Value);
                        // Change_Value writes to the element held in Tag, to the attribute named
                        // by the part of this name after the '-'. For an edit to reach the right
                        // attribute, section and attribute names must not contain '-'.
                        checkBox.Name = section.Name + "-" + section.Attributes[i].Name;
                        checkBox.Tag = section;
                        checkBox.SetBounds(left + 220, bottom, 150, 13);
                        checkBox.Anchor = checkBox.Anchor | AnchorStyles.Right;
                        if (result)
                        {
                            checkBox.Checked = true;
                        }
                        list.Add(checkBox);
                    }
                    else
                    {
                        System.Windows.Forms.TextBox textBox = new System.Windows.Forms.TextBox();
                        // TextChanged fires on every keystroke and when Text is first set below,
                        // so the attribute is rewritten each time with the box's current text.
                        textBox.TextChanged += new EventHandler(Change_Value);
                        textBox.Name = section.Name + "-" + section.Attributes[i].Name;
                        textBox.Tag = section;
                        textBox.SetBounds(left + 220, bottom, 250, 13);
                        textBox.Text = section.Attributes[i].Value;
                        textBox.Width = 220;
                        list.Add(textBox);
                    }
                    bottom += 30;
                }
                // Only direct child elements are added; elements nested deeper get no controls.
                foreach (Control control in GetControlsForNode(section)) {
                    // The children's rows go below the section's own.
                    control.Top += bottom - 30;
                    list.Add(control);
                }
                // The whole list is sorted again after each section is added, so once the loop
                // ends the items are in ordinal-free default string order and Items[0] is the
                // first name in that order.
                System.Collections.ArrayList items = new System.Collections.ArrayList();
                foreach (object item in _listBox.Items) {
                    items.Add(item);
                }
                items.Sort();
                _listBox.Items.Clear();
                foreach (object item in items)
                {
                    _listBox.Items.Add(item);
                }
                // Dictionary.Add throws ArgumentException if two sections share a name.
                _controlsDict.Add(section.Name, list);
                y += 30;
            }
            _preferenceForm.Text = title;
            okButton.Text = "OK";
            cancelButton.Text = "Cancel";
            okButton.DialogResult = DialogResult.OK;
            cancelButton.DialogResult = DialogResult.Cancel;
            // This runs in addition to closing the dialog with DialogResult.OK, so the save
            // happens only on OK; Cancel leaves the file untouched.
            okButton.Click += new EventHandler(buttonOkClick);
            okButton.SetBounds(535, 470, 75, 23);
            cancelButton.SetBounds(613, 470, 75, 23);
            _listBox.SetBounds(12, 30, 176, 420);
            _listBox.SelectedValueChanged += new System.EventHandler(ListBoxSelectionChanged);
            _groupBox.SetBounds(212, 30, 475, 420);
            System.Collections.Generic.List<Control> controls = null;
            // Shows the first sorted section's controls before any selection has been made.
            if (_controlsDict.TryGetValue(_listBox.Items[0].ToString(), out controls))
            {
                _groupBox.Controls.AddRange(controls.ToArray());
            }
            _groupBox.Text = _listBox.Items[0].ToString();
            // Selecting index 0 raises SelectedValueChanged, so ListBoxSelectionChanged runs and
            // replaces the group box built just above with a fresh one that holds the same
            // controls.
            _listBox.SelectedIndex = 0;
            _preferenceForm.Controls.Add(_listBox);
            _preferenceForm.Controls.Add(_groupBox);
            _preferenceForm.Controls.Add(okButton);
            _preferenceForm.Controls.Add(cancelButton);
            _preferenceForm.ClientSize = new System.Drawing.Size(700, 500);
            _preferenceForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            _preferenceForm.StartPosition = FormStartPosition.CenterScreen;
            _preferenceForm.MinimizeBox = false;
            _preferenceForm.MaximizeBox = false;
            _preferenceForm.AcceptButton = okButton;
            _preferenceForm.CancelButton = cancelButton;
            DialogResult dialogResult = _preferenceForm.ShowDialog();
            _preferenceForm.Dispose();
            return dialogResult;
        }
        
        /// <summary>
        /// Swaps the group box's contents for the controls of the newly selected section, replacing
        /// the box itself each time.
        /// </summary>
        private static void ListBoxSelectionChanged(object sender, EventArgs e)
        {
            // Remove does nothing if the box is not yet on the form, as on the first selection
            // made during Show.
            _preferenceForm.Controls.Remove(_groupBox);
            // The section's controls are kept for the next time it is shown; only the box goes.
            _groupBox.Controls.Clear();
            _groupBox.Dispose();
            _groupBox = new System.Windows.Forms.GroupBox();
            _groupBox.SetBounds(212, 30, 475, 420);
            System.Collections.Generic.List<Control> controls = null;
            // With nothing selected, an empty, untitled box is shown.
            if (_listBox.SelectedItem != null) {
                if (_controlsDict.TryGetValue(_listBox.SelectedItem.ToString(), 
                        out controls)) {
                    _groupBox.Controls.AddRange(controls.ToArray());
                }
                _groupBox.Text = _listBox.SelectedItem.ToString();
            }
            _preferenceForm.Controls.Add(_groupBox);
        }
        
        /// <summary>
        /// Attached only to text boxes whose starting value parsed as an int.
        /// </summary>
        private static void Number_Validater(object sender, CancelEventArgs e)
        {
            // The exact type is compared, so a class derived from TextBox would skip the check.
            if (sender.GetType() == typeof(System.Windows.Forms.TextBox)) {
                string text = ((System.Windows.Forms.TextBox)(sender)).Text;
                if (text != "") {
                    try {
                        // Rejects anything int cannot hold, such as "12.5" or "2147483648"; an
                        // empty box passes.
                        int.Parse(text);
                    }
                    catch {
                        MessageBox.Show("Invalid Entry, Must be Numeric", "Error");
                        // Cancelling Validating keeps focus in the box until the entry is fixed or
                        // cleared.
                        e.Cancel = true;
                    }
                }
            }
        }
        
        private static void Url_Validater(object sender, CancelEventArgs e)
        {
            if (sender.GetType() == typeof(System.Windows.Forms.TextBox)) {
                string text = ((System.Windows.Forms.TextBox)(sender)).Text;
                if ((text != "") 
                            && (!text.StartsWith("http") 
                            && !text.StartsWith("www"))) {
                    MessageBox.Show("Invalid Entry, Must be a url", "Error");
                    e.Cancel = true;
                }
            }
        }
        
        /// <summary>
        /// Builds label and input rows for every attribute of each child element of section,
        /// stacking them from y = 30, and leaves the final placement to the caller.
        /// </summary>
        private static System.Collections.Generic.List<Control> GetControlsForNode(System.Xml.XmlNode section)
        {
            System.Collections.Generic.List<Control> list = new System.Collections.Generic.List<Control>();
            // y starts at 30 for every node; the caller moves the rows below those it has
            // already placed.
            int y = 30;
            // Each child's attributes follow the previous child's, because y keeps running across
            // children.
            foreach (System.Xml.XmlNode child in section.ChildNodes) {
                if (child.NodeType != System.Xml.XmlNodeType.Element) {
                    continue;
                }
                int left = 12;
                for (int i = 0; i < child.Attributes.Count; i++) {
                    System.Windows.Forms.Label label = new System.Windows.Forms.Label();
                    label.SetBounds(left, y, 50, 13);
                    label.AutoSize = true;
                    // The child's name prefixes the label, since several children can share one
                    // group box.
                    label.Text = child.Name + " " + AddSpacesToString(child.Attributes[i].Name);
                    list.Add(label);
                    bool result = false;
                    if (bool.TryParse(child.Attributes[i].Value, out result)) {
                        System.Windows.Forms.CheckBox checkBox = new System.Windows.Forms.CheckBox();
                        checkBox.CheckedChanged += new EventHandler(Change_Value);
                        checkBox.Name = child.Name + "-" + child.Attributes[i].Name;
                        checkBox.Tag = child;
                        checkBox.SetBounds(left + 100, y, 50, 13);
                        checkBox.Anchor = (checkBox.Anchor | AnchorStyles.Right);
                        if (result) {
                            checkBox.Checked = true;
                        }
                        list.Add(checkBox);
                    }
                    else {
                        System.Windows.Forms.TextBox textBox = new System.Windows.Forms.TextBox();
                        textBox.TextChanged += new EventHandler(Change_Value);
                        int number = 0;
                        if (int.TryParse(child.Attributes[i].Value, out number)) {
                            textBox.Validating += new CancelEventHandler(Number_Validater);
                        }
                        else if (child.Attributes[i].Value.StartsWith("http://") || child.Attributes[i].Value.StartsWith("www.")) {
                            textBox.Validating += new CancelEventHandler(Url_Validater);
                        }
                        textBox.Name = child.Name + "-" + child.Attributes[i].Name;
                        textBox.Tag = child;
                        textBox.SetBounds(left + 100, y, 250, 13);
                        textBox.Text = child.Attributes[i].Value;	
                        textBox.Width = 250;
                        list.Add(textBox);
                    }
                    y += 30;
                }
            }
            return list;
        }
        
        /// <summary>
        /// Writes a control's current value into the attribute named after the '-' in its Name, on
        /// the XmlNode held in its Tag.
        /// </summary>
        private static void Change_Value(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(System.Windows.Forms.TextBox)) {
                string text = ((System.Windows.Forms.TextBox)(sender)).Text;
                // Controls with no Name are ignored.
                if (((System.Windows.Forms.TextBox)(sender)).Name.Length == 0) {
                    return;
                }
                string[] nameParts = ((System.Windows.Forms.TextBox)(sender)).Name.Split(new char[] {
                    '-'});
                System.Xml.XmlNode node = (System.Xml.XmlNode)((System.Windows.Forms.TextBox)(sender)).Tag;
                if (node != null) {
                    // The attribute is looked up by name, so it must still exist on the node; a
                    // name without '-' gives only one part, and index 1 is then out of range.
                    node.Attributes[nameParts[1]].Value = text;
                }
            }
            else if (sender.GetType() == typeof(System.Windows.Forms.CheckBox)) {
                bool isChecked = ((System.Windows.Forms.CheckBox)(sender)).Checked;
                if (((System.Windows.Forms.CheckBox)(sender)).Name.Length == 0) {
                    return;
                }
                string[] nameParts = ((System.Windows.Forms.CheckBox)(sender)).Name.Split(new char[] {
                    '-'});
                System.Xml.XmlNode node = (System.Xml.XmlNode)((System.Windows.Forms.CheckBox)(sender)).Tag;
                if (node != null) {
                    if (isChecked)
                    {
                        // Check boxes always write lowercase "true" or "false", whatever case the
                        // file used.
                        node.Attributes[nameParts[1]].Value = "true";
                    }
                    else
                    {
                        node.Attributes[nameParts[1]].Value = "false";
                    }
                }
            }
        }
        
        /// <summary>
        /// Persists all edits made while the dialog was open, then has the client reload
        /// preferences from the saved file.
        /// </summary>
        private static void buttonOkClick(object sender, EventArgs e)
        {
            _preferenceXMLDoc.Save(_preferenceFileName);
            ClientHelper.Instance.ReloadUserPreferences();
        }
        
        /// <summary>
        /// Puts a space before each uppercase letter that has no space before it, for use as a
        /// label; null, empty or white-space input gives "".
        /// </summary>
        private static string AddSpacesToString(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return "";
            }
            // At most one space is added per character after the first, so twice the length is
            // always enough capacity.
            System.Text.StringBuilder builder = new System.Text.StringBuilder(text.Length * 2);
            builder.Append(text[0]);
            for (int i = 1; i < text.Length; i++)
            {
                // If we found a uppercase letter, check to see if there was a space before it.
                if (Char.IsUpper(text[i]) && text[i - 1] != ' ')
                {
                    builder.Append(' ');
                }
                builder.Append(text[i]);
            }
            // "ServerUrl" gives "Server Url"; runs of capitals are split too, so "HTTPPort" gives
            // "H T T P Port".
            return builder.ToString();
        }
    }
}
namespace HeliumAddin.Properties {
    /// <summary>
    /// Settings class whose single shared instance is exposed through Default.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes to settings from several
        /// threads are serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
namespace HeliumAddin.Undo {
    using System.Collections.Generic;
    using Microsoft.VisualStudio.Tools.Applications.Runtime;
    using Office = Microsoft.Office.Core;
    
    /// <summary>
    /// Plain data holder with no behavior; Subitems and the string properties stay null until
    /// assigned.
    /// </summary>
    public class UndoItem
    {
        public bool BoldFont { get; set; }
        public string WorkbookName { get; set; }
        public string CreatedSheetName { get; set; }
        public string WorksheetName { get; set; }
        public string SelectedRange { get; set; }
        public bool EntireColumnSelected { get; set; }
        public bool EntireRowSelected { get; set; }
        public bool RowInsert { get; set; }
        public KeyValuePair<string, object> HeaderValues { get; set; }
        public List<UndoSubItem> Subitems { get; set; }
    }
}
namespace HeliumExcelAddin {
    using Lanvinia.Helium.Client;
    
    
    /// <summary>
    /// User control whose whole surface is a HeliumGridControl, anchored to all four sides so it
    /// resizes with the pane.
    /// </summary>
    public class ImageTaskPaneControl : System.Windows.Forms.UserControl {
        
        private System.ComponentModel.IContainer components;
        
        private HeliumGridControl heliumGridControl1;
        
        public ImageTaskPaneControl() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Passes the data managers and client helper to the grid control; any exception it throws
        /// is caught and discarded, so the caller gets no failure signal.
        /// </summary>
        public void SetResources(ExcelDataManager[] dataManagers, ClientHelper helper)
        {
            try
            {
              heliumGridControl1.SetResources(dataManagers, helper);
            }
            catch
            { }
        }
        
        /// <summary>
        /// Disposes the designer component container if there is one, then the control and its
        /// children through the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        #region Windows Form Designer generated code
        
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.heliumGridControl1 = new HeliumGridControl();
            this.SuspendLayout();
            // 
            // heliumGridControl1
            // 
            this.heliumGridControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                                | System.Windows.Forms.AnchorStyles.Left)
                                | System.Windows.Forms.AnchorStyles.Right)));
            this.heliumGridControl1.Location = new System.Drawing.Point(0, 0);
            this.heliumGridControl1.Name = "heliumGridControl1";
            this.heliumGridControl1.Size = new System.Drawing.Size(360, 274);
            this.heliumGridControl1.TabIndex = 0;
            // 
            // ImageTaskPaneControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.heliumGridControl1);
            this.Name = "ImageTaskPaneControl";
            this.Size = new System.Drawing.Size(363, 277);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
