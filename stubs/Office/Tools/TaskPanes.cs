// Stands in for VSTO's Factory, CustomTaskPaneCollection, CustomTaskPane and SmartTagCollection
// (Microsoft.Office.Tools). A visible task pane shows its control in a window of its own; closing
// that window hides the pane, as closing a task pane does in Office.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    /// <summary>Created by the host and handed to the add-in's constructor.</summary>
    public class Factory
    {
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();
        private readonly List<CustomTaskPaneCollection> collections = new List<CustomTaskPaneCollection>();

        public RibbonFactory GetRibbonFactory()
        {
            return ribbonFactory;
        }

        /// <summary>
        /// The service provider, host item, cookie, identifier and container arguments are ignored
        /// in this stub. The collection is only recorded so that TaskPanes can list its panes.
        /// </summary>
        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
        {
            var collection = new CustomTaskPaneCollection();
            collections.Add(collection);
            return collection;
        }

        public SmartTagCollection CreateSmartTagCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
        {
            return new SmartTagCollection();
        }

        /// <summary>Stand-in only: the task panes the add-in has added, for the host to reach.</summary>
        public IEnumerable<CustomTaskPane> TaskPanes => collections.SelectMany(c => c);
    }

    public sealed class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>, IDisposable
    {
        private readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();

        internal CustomTaskPaneCollection()
        {
        }

        public int Count => panes.Count;

        public CustomTaskPane this[int index] => panes[index];

        public CustomTaskPane Add(UserControl control, string title)
        {
            var pane = new CustomTaskPane(control, title);
            panes.Add(pane);
            return pane;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
            panes.ForEach(p => p.Dispose());
            panes.Clear();
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => panes.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class CustomTaskPane : IDisposable
    {
        private Form window;
        private bool visible;
        private int width, height;

        internal CustomTaskPane(UserControl control, string title)
        {
            Control = control;
            Title = title;
            width = control.Width;
            height = control.Height;
        }

        public event EventHandler VisibleChanged;

        public UserControl Control { get; }
        public string Title { get; }
        /// <summary>
        /// In this stub the position is only stored. A visible pane is always a free-standing
        /// window, wherever it is set. In Office, the position docks the pane to that side of the
        /// application window.
        /// </summary>
        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;

        public int Width
        {
            get { return width; }
            set { width = value; Fit(); }
        }

        public int Height
        {
            get { return height; }
            set { height = value; Fit(); }
        }

        /// <summary>Shows or hides the pane's window; raises VisibleChanged when the value changes.</summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value)
                {
                    return;
                }
                visible = value;
                if (visible)
                {
                    Window().Show();
                }
                else
                {
                    window?.Hide();
                }
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            window?.Dispose();
            window = null;
        }

        private Form Window()
        {
            if (window == null)
            {
                window = new Form { Text = Title };
                Control.Dock = DockStyle.Fill;
                window.Controls.Add(Control);
                window.FormClosing += (sender, e) =>
                {
                    if (e.CloseReason == CloseReason.UserClosing)
                    {
                        e.Cancel = true;
                        Visible = false;
                    }
                };
                Fit();
            }
            return window;
        }

        private void Fit()
        {
            if (window != null)
            {
                window.ClientSize = new Size(width, height);
            }
        }
    }

    /// <summary>An add-in's smart tags (this one has none).</summary>
    public sealed class SmartTagCollection : IDisposable
    {
        internal SmartTagCollection()
        {
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
        }
    }
}
