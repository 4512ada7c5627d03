using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Lanvinia.Helium.Common;
using System.IO;
using Lanvinia.Helium.Client.Properties;

namespace Lanvinia.Helium.Client
{
    /// <summary>
    /// Lists the server functions that match the current data descriptors, one panel per function.
    /// Each basic function or workflow is followed by the part functions based on it.
    /// </summary>
    public class FunctionSelectorControl : UserControl
    {
        private System.ComponentModel.IContainer components;

        private ToolTip toolTip1;
        private ContextMenuStrip contextMenu1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // the helper outlives this control: it stops laying it out on each change
                ClientHelper.Instance.FunctionsChanged -= new EventHandler(Instance_FunctionsChanged);
                clickMenu?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.contextMenu1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SuspendLayout();
            //
            // toolTip1
            //
            this.toolTip1.ShowAlways = true;
            //
            // contextMenu1
            //
            this.contextMenu1.Name = "contextMenu1";
            this.contextMenu1.Size = new System.Drawing.Size(61, 4);
            //
            // FunctionSelectorControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Name = "FunctionSelectorControl";
            this.Size = new System.Drawing.Size(303, 478);
            this.ResumeLayout(false);
        }

        #region Variables
        /// <summary>
        /// Tool Tip shown when the mouse is over a Label associated with
        /// a matching function.
        /// </summary>
        private ToolTip toolTip = new ToolTip();
        /// <summary>
        /// The panel associated with a perticular function.
        /// </summary>
        private Dictionary<string, Panel> panels = new Dictionary<string, Panel>();
        /// <summary>
        /// The descriptors of the current data.
        /// </summary>
        private DataDescriptorDto[] dataDescriptors;
        /// <summary>
        /// The menu shown last by a right click on a function.
        /// </summary>
        private ContextMenu clickMenu;
        #endregion

        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        public FunctionSelectorControl()
        {
            InitializeComponent();

            // Initial value of Expand.
            Expand = true;

            // Initial value of DisplayDataType.
            DisplayDataType = true;
            
            // Lays the list out again whenever the helper reports a change. LayoutPanel moves
            // itself onto the UI thread if needed.
            ClientHelper.Instance.FunctionsChanged +=new EventHandler(Instance_FunctionsChanged);
        }
        #endregion
        
        #region PictureBox Creation
        /// <summary>
        /// resource is a manifest resource name. A name that is not embedded gives a null stream,
        /// and the Bitmap constructor throws.
        /// </summary>
        private PictureBox MakePictureBox(string resource)
        {
            // Take the stream from theexecuting assembly.
            Bitmap image = new Bitmap(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resource));
            PictureBox pictureBox = new PictureBox();
            pictureBox.Image = image;
            pictureBox.Height = pictureBox.Image.Height;
            pictureBox.Width = pictureBox.Image.Width;
            pictureBox.Top = 0;
            pictureBox.Left = 0;
            return pictureBox;
        }
        #endregion

        void Instance_FunctionsChanged(object sender, EventArgs e)
        {
            LayoutPanel();
        }

        /// <summary>
        /// Expand.
        /// </summary>
        public bool Expand { get; set; }

        /// <summary>
        /// DisplayDataType.
        /// </summary>
        public bool DisplayDataType { get; set; }

        /// <summary>
        /// Event handler for the context menu item click events.
        /// </summary>
        /// <param name="sender">Invoking object reference.</param>
        /// <param name="e">Event Argument object.</param>
        void contextMenuClick(object sender, EventArgs e)
        {
            // Get a reference to the menu and find the uri name.
            ContextMenu sourceMenu = (ContextMenu)((MenuItem)sender).Parent;
            // The help path is the base help URI, then "Functions", then the function's HelpUri
            // taken from the menu Tag. Process.Start opens it with the shell's default handler.
            string baseUri = ClientHelper.Instance.Preferences.GetBaseHelpUri();
            string path = Path.Combine(baseUri, "Functions");
            string page = sourceMenu.Tag.ToString();
            // The page is kept inside the "Functions" folder: a rooted path or a step up leaves it.
            if (Path.IsPathRooted(page) || page.Split('/', '\\').Contains(".."))
            {
                return;
            }
            path = Path.Combine(path, page);

            // Open the help page.
            System.Diagnostics.Process.Start(path);
        }

        /// <summary>
        /// Get the panel associated with a function.
        /// </summary>
        /// <param name="function">The function to get the panel.</param>
        /// <param name="y">The y location for the panel.</param>
        /// <returns>The panel associated with the function.</returns>
        private Panel GetPanel(FunctionDto function, int y)
        {
            // If the panel doesn't exit, create a new one.
            if (!panels.ContainsKey(function.Name))
            {
                // Panels are cached by function name and reused on every layout, so later changes
                // to the display name or tooltip under the same name are not picked up.
                panels.Add(function.Name, CreatePanel(function, y));
                return panels[function.Name];
            }
            else
            {
                // Get the old panel using the function name.
                Panel panel = panels[function.Name];
                // Set the top.
                panel.Top = y;
                // Only the vertical position changes on reuse.
                return panel;
            }
        }

        /// <summary>
        /// Method to create a panel.
        /// </summary>
        /// <param name="function">The function whose name needs to be displayed on the panel.</param>
        /// <param name="y">y location.</param>
        /// <returns>The created panel.</returns>
        private Panel CreatePanel(FunctionDto function, int y)
        {
            // Create a size with width to accomodate the text and height max.
            Size size = new Size(ClientSize.Width, int.MaxValue);

            // Measure the text size.
            size = TextRenderer.MeasureText(function.DisplayName, this.Font);

            // Decide on the panel width.
            int panelWidth = ClientSize.Width > size.Width ? ClientSize.Width : (size.Width + 30);

            // Create a panel.
            Panel panel = new Panel();
            // Width is at least the control width, or the text width plus 30 when the name is
            // wider. For example, a 303-wide control with 350 px of text gives 380.
            panel.Top = y;
            panel.Left = 0;
            panel.Height = 17;
            panel.Width = panelWidth;
            panel.MaximumSize = new Size(panelWidth, int.MaxValue);
            panel.AutoSize = true;
            panel.Tag = function;


            // Create a new context menu.
            ContextMenu menu = new ContextMenu();

            // Bind the Uri to the tag.
            menu.Tag = function.HelpUri;

            // Build and add the menu items.
            // NOTE: The behavior of the click event is set in the contextMenuClick event listener.
            var menuItem = new MenuItem("Help for " + function.DisplayName);
            menuItem.Click += new EventHandler(contextMenuClick);
            menu.MenuItems.Add(menuItem);
            

            // Create a label to display the name of the function.
            LinkLabel label = new LinkLabel();
            label.Text = function.DisplayName;
            label.Tag = function;
            label.Top = 0;
            // Part functions are indented to 30 so they sit under their base function. Others
            // start at 18, to the right of the multiplicity icon placed at x 0.
            label.Left = function.FunctionType == FunctionType.Partial ? 30 : 18;
            label.Height = 15;
            label.Width = panelWidth;
            label.MaximumSize = new Size(panelWidth, int.MaxValue);
            label.AutoSize = true;
            label.LinkBehavior = LinkBehavior.HoverUnderline;
            label.ForeColor = System.Drawing.Color.Blue;

            // Attach the context menu to the label.
            if (menu.Tag != null)
                label.ContextMenu = menu;

            // Add a tool tip associated with the mouse going over the label.
            toolTip.SetToolTip(label, function.FunctionType == FunctionType.Partial ? function.DisplayName : function.ToolTip);
            // AutomaticDelay applies to the shared tooltip, so every label gets the same delay.
            toolTip.AutomaticDelay = 1000;

            // Add a link label click event handler.
            label.LinkClicked += new LinkLabelLinkClickedEventHandler(label_LinkClicked);

            // Add a picture indicating whether it is one to one or one to many.
            if (function.FunctionType != FunctionType.Partial)
            {
                // Only basic functions and workflows get the one-to-one or one-to-many icon.
                panel.Controls.Add(
                    function.Multiplicity == FunctionMultiplicity.OneToMany ? MakePictureBox("Lanvinia.Helium.Client.one2many.png")
                                        : MakePictureBox("Lanvinia.Helium.Client.one2one.png")
                );
            }

            // Add the label to the panel.
            panel.Controls.Add(label);
            return panel;
        }

        /// <summary>
        /// Handles Left clicks and Right Clicks on a function
        /// </summary>
        private void label_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Extract entire information from the sender.
            FunctionDto clickedFunction = ((LinkLabel)sender).Tag as FunctionDto;
            // A left click raises FunctionClicked with the current descriptors. Any other button
            // shows a menu that has Edit and Delete only for workflows and part functions, and is
            // otherwise empty.
            if (e.Button == MouseButtons.Left)
            {
                OnFunctionClicked(this, new FunctionClickedArgs(clickedFunction, dataDescriptors));
            }
            else
            {
                // The menu shown before is done with.
                clickMenu?.Dispose();
                clickMenu = new ContextMenu();
                if (clickedFunction.FunctionType == FunctionType.Workflow || clickedFunction.FunctionType == FunctionType.Partial)
                {
                    // The Tag carries the function so that menu_Edit and menu_Delete know their
                    // target.
                    clickMenu.MenuItems.Add(new MenuItem("Edit", new EventHandler(menu_Edit)) { Tag = clickedFunction });
                    clickMenu.MenuItems.Add(new MenuItem("Delete", new EventHandler(menu_Delete)) { Tag = clickedFunction });
                }
                // MousePosition is in screen coordinates and is converted to client coordinates
                // for Show.
                clickMenu.Show(this, PointToClient(new Point(MousePosition.X, MousePosition.Y)));
            }
        }

        /// <summary>
        /// Handles the edit menu clicks.
        /// </summary>
        private void menu_Edit(object sender, EventArgs e)
        {
            // Check whether the sender is weakly referenceing a menu item.
            MenuItem sendingMenuItem = sender as MenuItem;
            if (sendingMenuItem == null)
            {
                return;
            }

            // Extract the function embedded within the menu item.
            FunctionDto clickedFunction = sendingMenuItem.Tag as FunctionDto;
            if (clickedFunction == null)
            {
                return;
            }

            // Play to the functions edit method.
            if (clickedFunction.FunctionType == FunctionType.Workflow)
            {
                // Launch the workflow display editing box
                ClientHelper.Instance.EditWorkflow(clickedFunction);
            }
            else
            {
                // Part functions are edited by the host through EditFunctionClicked, while
                // workflows go straight to the helper.
                OnEditFunctionClicked(this, new FunctionClickedArgs(clickedFunction, dataDescriptors));
            }
        }

        /// <summary>
        /// Handles the delete menu clicks.
        /// </summary>
        private void menu_Delete(object sender, EventArgs e)
        {
            // Check whether the sender is weakly referenceing a menu item.
            MenuItem sendingMenuItem = sender as MenuItem;
            if (sendingMenuItem == null)
            {
                return;
            }

            // Extract the function embedded within the menu item.
            FunctionDto clickedFunction = sendingMenuItem.Tag as FunctionDto;
            if (clickedFunction == null)
            {
                return;
            }

            // Play to the functions delete method.
            if (clickedFunction.FunctionType == FunctionType.Partial)
            {
                // Anything that is not a part function is deleted as a workflow. The Delete item
                // is offered only for those two types.
                ClientHelper.Instance.DeletePartialFunction(clickedFunction.Name);
            }
            else
            {
                // Delete the workflow.
                ClientHelper.Instance.DeleteWorkflow(clickedFunction.Name);
            }

            // Layout the panels
            LayoutPanel();
        }
        
        #region Layout

        /// <summary>
        /// Property to get/set the DataDescriptors.
        /// </summary>
        public DataDescriptorDto[] DataDescriptors
        {
            get
            {
                return dataDescriptors;
            }
            set
            {
                // Check whether the current input differes from the new input.
                // If they are the same, we don't have to do anything.
                bool isDifferent = DescriptorsDiffer(dataDescriptors, value);

                // The list is laid out again only when the type names or lengths change. Null on
                // either side always counts as a change.
                if (isDifferent)
                {
                    dataDescriptors = value;
                    LayoutPanel();
                }
            }
        }


        /// <summary>
        /// Method to check whether two set of input descriptors differ.
        /// </summary>
        /// <param name="first">First input.</param>
        /// <param name="second">Second input.</param>
        /// <returns>True if they differ. False if they are same.</returns>
        private bool DescriptorsDiffer(DataDescriptorDto[] first, DataDescriptorDto[] second)
        {
            // If any one of them are null, then the answer is trivial.
            if (first == null || second == null)
            {
                // Null on either side counts as different, so the first assignment always triggers
                // a layout, and so does assigning null twice.
                return true;
            }

            // Check for the lengths.
            if (first.Length != second.Length)
            {
                return true;
            }

            // Check the contents.
            for (int i = 0; i < first.Length; i++)
            {
                // Check the data types.
                if (first[i].DataType.TypeName != second[i].DataType.TypeName)
                {
                    // Descriptors are compared by position, so the same types in another order
                    // count as different.
                    return true;
                }

                // Check the lengths.
                if (first[i].DataLength != second[i].DataLength)
                {
                    return true;
                }
            }

            // We are here only because all of them matched.
            return false;
        }

        /// <summary>
        /// This method forces a re-layout of all the panels.
        /// </summary>
        private void LayoutPanel()
        {
            // Check whether we need to call this method in the main thread.
            if (InvokeRequired)
            {
                // When called off the UI thread, the layout is queued asynchronously and this call
                // returns without doing it.
                BeginInvoke(new MethodInvoker(LayoutPanel));
            }
            else
            {
                // This method call forces the renderer to go on a hiatus during layout.
                // Also, event processing will not intervene till all the code on the stack
                // executes. This hides any display anomaly that may arise.
                this.SuspendLayout();
                // Clear only detaches the controls. Cached panels survive in panels and are added
                // back below; the type label or connection problem is made anew, so the old one goes.
                foreach (Control old in Controls.Cast<Control>().Where(c => !(c is Panel)).ToList())
                {
                    old.Dispose();
                }
                Controls.Clear();
                int y = 0;

                if (dataDescriptors != null)
                {
                    // Get the functions matching the data descriptors.
                    FunctionDto[] functions = ClientHelper.Instance.GetMatchingFunctions(dataDescriptors);

                    // A null result is shown as a connection problem. An empty array shows just
                    // the type label.
                    if (functions == null)
                    {
                        // Height is set from ClientSize.Width, which makes the box square.
                        RichTextBox richtext = new RichTextBox 
                        { 
                            BorderStyle = BorderStyle.None,
                            ReadOnly = true, 
                            Width = this.ClientSize.Width,  
                            Height = this.ClientSize.Width, 
                            BackColor = this.BackColor,
                            Text = "Problem connecting to Helium server"
                        };

                        Controls.Add(richtext);
                        y += (richtext.Height + 5);
                    }
                    else
                    {
                        if (DisplayDataType)
                        {
                            Label label = new Label();
                            // Add two angle brackets (cap it).
                            string cap1 = dataDescriptors.Length > 1 ? "[" : "";
                            string cap2 = dataDescriptors.Length > 1 ? "]" : "";
                            label.Text = "Data type: " + (
                                dataDescriptors.Length == 0 ? "Null" :
                                cap1 +
                                string.Join(",", dataDescriptors.Select( dto => dto.DataType.DisplayName).ToArray()) +
                                cap2);
                            label.Width = this.ClientSize.Width;
                            Controls.Add(label);
                            // Each row advances y by its height plus a 5 px gap.
                            y += (label.Height + 5);
                        }

                        // Sort the obtained set of functions.
                        functions = SortFunctions(functions);

                        foreach (FunctionDto function in functions)
                        {
                            Panel panel = GetPanel(function, y);
                            Controls.Add(panel);
                            y += (panel.Height + 5);
                        }
                    }

                    // With Expand set, the control height follows the content, including the 5 px
                    // gap after the last row.
                    if (Expand)
                        Height = y;
                }

                this.ResumeLayout(true);

                // Invalidate display proper.
                this.Invalidate();
            }
        }

        /// <summary>
        /// Sorts the functions so that each basic function or workflow is followed by the functions based on it.
        /// </summary>
        /// <param name="functions">Functions to sort.</param>
        /// <returns>The sorted functions.</returns>
        private FunctionDto[] SortFunctions(FunctionDto[] functions)
        {
            // Keys are the names of basic functions and workflows. Each value pairs that function
            // with the part functions derived from it.
            Dictionary<string, KeyValuePair<FunctionDto, List<FunctionDto>>> result = new Dictionary<string, KeyValuePair<FunctionDto, List<FunctionDto>>>();

            // Sort the input so that the basic functions appear first.
            Array.Sort(functions, delegate(FunctionDto f1, FunctionDto f2) {
                // Basic functions and workflows are moved first so their entries exist before part
                // functions look up their BaseName. Functions on the same side compare equal, and
                // Array.Sort does not keep their order.
                return (f1.FunctionType == FunctionType.Partial).CompareTo(f2.FunctionType == FunctionType.Partial);
            });

            foreach (FunctionDto function in functions)
            {
                // Check whether the given function is a basic function or a workflow
                bool basicFunction = (function.FunctionType == FunctionType.Normal)
                        || (function.FunctionType == FunctionType.Workflow);

                if (basicFunction)
                {
                    // When names are duplicated, the first function with that name is kept.
                    if (!result.ContainsKey(function.Name))
                    {
                        result.Add(function.Name, new KeyValuePair<FunctionDto, List<FunctionDto>>(function, new List<FunctionDto>()));
                    }
                }
                else
                {
                    // A function with this BaseName must already be in result, or this throws
                    // KeyNotFoundException.
                    result[function.BaseName].Value.Add(function);
                }
            }

            {
                // Sort the dictionary on the display name of the original specification.
                List<KeyValuePair<FunctionDto, List<FunctionDto>>> sortedList = new List<KeyValuePair<FunctionDto, List<FunctionDto>>>(result.Values);

                sortedList.Sort(delegate(KeyValuePair<FunctionDto, List<FunctionDto>> f1, KeyValuePair<FunctionDto, List<FunctionDto>> f2) {
                    // CompareTo orders display names by the current culture.
                    return f1.Key.DisplayName.CompareTo(f2.Key.DisplayName);
                });

                {
                    List<FunctionDto> resultArray = new List<FunctionDto>();
                    foreach (KeyValuePair<FunctionDto, List<FunctionDto>> kvp in sortedList)
                    {
                        resultArray.Add(kvp.Key);

                        kvp.Value.Sort(delegate(FunctionDto f1, FunctionDto f2) {
                            return f1.DisplayName.CompareTo(f2.DisplayName);
                        });

                        resultArray.AddRange(kvp.Value);
                    }
                    return resultArray.ToArray();
                }
            }

        }
        #endregion

        #region Events
        /// <summary>
        /// Delegate type for the function clicked event.
        /// </summary>
        /// <param name="sender">The object invoking the function.</param>
        /// <param name="functionInformation">Information available from the function object.</param>
        public delegate void FunctionClickedHandler(object sender, FunctionClickedArgs functionInformation);

        /// <summary>
        /// Event fired when the user clicks a function.
        /// </summary>
        public event FunctionClickedHandler FunctionClicked;

        /// <summary>
        /// Delegate type for the edit function clicked event.
        /// </summary>
        /// <param name="sender">The object invoking the function.</param>
        /// <param name="functionInformation">Information available from the function object.</param>
        public delegate void EditFunctionClickedHandler(object sender, FunctionClickedArgs functionInformation);
        /// <summary>
        /// Event fired when the user chooses to edit a function.
        /// </summary>
        public event EditFunctionClickedHandler EditFunctionClicked;

        /// <summary>
        /// Method called within the class to invoke the event ane notify outside 
        /// listeners.
        /// </summary>
        protected void OnFunctionClicked(object sender, FunctionClickedArgs functionInformation)
        {
            // With no subscribers the click is ignored.
            if (FunctionClicked != null)
            {
                FunctionClicked(sender, functionInformation);
            }
        }

        /// <summary>
        /// Method called within the class to invoke the event and notify outside 
        /// listeners.
        /// </summary>
        protected void OnEditFunctionClicked(object sender, FunctionClickedArgs functionInformation)
        {
            if (EditFunctionClicked != null)
            {
                EditFunctionClicked(sender, functionInformation);
            }
        }
        #endregion
    }
}
