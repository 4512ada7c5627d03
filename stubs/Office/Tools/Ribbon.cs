// Stands in for VSTO's ribbon (Visual Designer) classes (Microsoft.Office.Tools.Ribbon): ribbons,
// tabs, groups and controls as objects, with no Office UI. A host clicks a control by name with
// RibbonBase.FindControl(name).PerformClick(), as a user clicks it in Office.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
        internal RibbonControlEventArgs(RibbonControl control)
        {
            Control = control;
        }

        public RibbonControl Control { get; }
    }

    public class RibbonUIEventArgs : EventArgs
    {
    }

    /// <summary>What an add-in's CreateRibbonObjects returns.</summary>
    public interface IRibbonExtension
    {
    }

    public class RibbonFactory
    {
        internal readonly List<RibbonBase> Ribbons = new List<RibbonBase>();

        internal RibbonFactory()
        {
        }

        public RibbonTab CreateRibbonTab() => new RibbonTab();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
        public RibbonButton CreateRibbonButton() => new RibbonButton();
        public RibbonToggleButton CreateRibbonToggleButton() => new RibbonToggleButton();
        public RibbonMenu CreateRibbonMenu() => new RibbonMenu();
    }

    public class RibbonBase : Component, IRibbonExtension
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
        }

        public event RibbonUIEventHandler Load;

        public RibbonFactory Factory { get; }
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();

        /// <summary>Stand-in only: the control of that name on the ribbon's tabs (menu items included), or null.</summary>
        public RibbonControl FindControl(string name)
        {
            Func<IEnumerable<RibbonControl>, IEnumerable<RibbonControl>> all = null;
            all = items => items.SelectMany(c => new[] { c }.Concat(c is RibbonMenu m ? all(m.Items) : Enumerable.Empty<RibbonControl>()));
            return all(Tabs.SelectMany(t => t.Groups).SelectMany(g => g.Items)).FirstOrDefault(c => c.Name == name);
        }

        internal void OnLoad()
        {
            Load?.Invoke(this, new RibbonUIEventArgs());
        }
    }

    /// <summary>The ribbons an add-in hands over, by type.</summary>
    public abstract class RibbonCollectionBase
    {
        private readonly RibbonFactory factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            this.factory = factory;
        }

        protected T GetRibbon<T>() where T : RibbonBase => factory.Ribbons.OfType<T>().FirstOrDefault();
    }

    public abstract class RibbonComponent
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public object Tag { get; set; }
        public bool Visible { get; set; } = true;

        // Layout only matters to Office's drawing of the ribbon, which the stand-in does not do.
        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLayout()
        {
        }
    }

    public class RibbonTab : RibbonComponent
    {
        internal RibbonTab()
        {
        }

        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup : RibbonComponent
    {
        internal RibbonGroup()
        {
        }

        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public abstract class RibbonControl : RibbonComponent
    {
        public event RibbonControlEventHandler Click;

        public bool Enabled { get; set; } = true;
        public Image Image { get; set; }
        public bool ShowImage { get; set; }
        public RibbonControlSize ControlSize { get; set; }
        public string ScreenTip { get; set; }
        public string OfficeImageId { get; set; }

        /// <summary>Stand-in only: a user's click; does nothing (false) when the control is disabled.</summary>
        public virtual bool PerformClick()
        {
            if (!Enabled)
            {
                return false;
            }
            Click?.Invoke(this, new RibbonControlEventArgs(this));
            return true;
        }
    }

    public class RibbonButton : RibbonControl
    {
        internal RibbonButton()
        {
        }
    }

    public class RibbonToggleButton : RibbonControl
    {
        internal RibbonToggleButton()
        {
        }

        public bool Checked { get; set; }

        /// <summary>As in Office, the click flips Checked before the Click handlers run.</summary>
        public override bool PerformClick()
        {
            if (Enabled)
            {
                Checked = !Checked;
            }
            return base.PerformClick();
        }
    }

    public class RibbonMenu : RibbonControl
    {
        internal RibbonMenu()
        {
        }

        public bool Dynamic { get; set; }
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
    }
}
