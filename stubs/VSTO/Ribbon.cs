// Stand-in for VSTO's ribbon designer classes (Microsoft.Office.Tools.Ribbon): the ribbon base,
// the factory creating the controls, tabs, groups, buttons, toggle buttons and menus. There is no
// Office to show them; a host raises a ribbon's Load with PerformLoad and a control's Click with
// PerformClick.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public interface IRibbonExtension
    {
    }

    public class RibbonUIEventArgs : EventArgs
    {
        public RibbonUIEventArgs(IRibbonUI ribbonUI) { RibbonUI = ribbonUI; }

        public IRibbonUI RibbonUI { get; }
    }

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control) { Control = control; }

        public RibbonControl Control { get; }
    }

    public class RibbonFactory
    {
        internal readonly List<RibbonBase> Ribbons = new List<RibbonBase>();

        public RibbonTab CreateRibbonTab() => new RibbonTab();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
        public RibbonButton CreateRibbonButton() => new RibbonButton();
        public RibbonToggleButton CreateRibbonToggleButton() => new RibbonToggleButton();
        public RibbonMenu CreateRibbonMenu() => new RibbonMenu();
    }

    public abstract class RibbonCollectionBase
    {
        private readonly RibbonFactory _factory;

        protected RibbonCollectionBase(RibbonFactory factory) { _factory = factory; }

        /// <summary>The ribbon of that class made with this collection's factory.</summary>
        protected T GetRibbon<T>() where T : RibbonBase => _factory.Ribbons.OfType<T>().FirstOrDefault();
    }

    public class RibbonComponent : Component
    {
        public string Name { get; set; }

        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }
    }

    public class RibbonBase : RibbonComponent, IRibbonExtension
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            factory.Ribbons.Add(this);
        }

        public event RibbonUIEventHandler Load;

        public RibbonFactory Factory { get; }
        public IRibbonUI RibbonUI { get; private set; }
        public string RibbonType { get; set; }
        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();

        /// <summary>What Office does once it has shown the ribbon: sets RibbonUI and raises Load.</summary>
        public void PerformLoad()
        {
            RibbonUI = new LoadedRibbonUI();
            Load?.Invoke(this, new RibbonUIEventArgs(RibbonUI));
        }

        private class LoadedRibbonUI : IRibbonUI
        {
            public void ActivateTab(string ControlID) { }
        }
    }

    public class RibbonTab : RibbonComponent
    {
        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
        public string KeyTip { get; set; }
        public string Label { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class RibbonGroup : RibbonComponent
    {
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
        public string Label { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class RibbonControl : RibbonComponent
    {
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string Label { get; set; }
        public string KeyTip { get; set; }
        public Image Image { get; set; }
        public bool ShowImage { get; set; }
        public RibbonControlSize ControlSize { get; set; }
    }

    public class RibbonButton : RibbonControl
    {
        public event RibbonControlEventHandler Click;

        /// <summary>What a user's click does: raises Click, unless the button is disabled.</summary>
        public void PerformClick()
        {
            if (Enabled) Click?.Invoke(this, new RibbonControlEventArgs(this));
        }
    }

    public class RibbonToggleButton : RibbonControl
    {
        public event RibbonControlEventHandler Click;

        public bool Checked { get; set; }

        /// <summary>What a user's click does: flips Checked, then raises Click; nothing when disabled.</summary>
        public void PerformClick()
        {
            if (!Enabled) return;
            Checked = !Checked;
            Click?.Invoke(this, new RibbonControlEventArgs(this));
        }
    }

    public class RibbonMenu : RibbonControl
    {
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
        public bool Dynamic { get; set; }
    }
}
