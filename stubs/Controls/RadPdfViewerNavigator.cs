// Stand-in for the UI library's navigator toolbar, not the library itself: a Windows Forms tool
// strip, which lays the items that don't fit into its overflow by itself.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public enum ElementVisibility { Visible, Hidden, Collapsed }

    public class RadPropertyChangedEventArgs : EventArgs
    {
        public RadPropertyChangedEventArgs(object oProperty, object oNewValue)
        {
            this.Property = oProperty;
            this.NewValue = oNewValue;
        }

        public object Property { get; private set; }
        public object NewValue { get; private set; }
    }

    public class RadItem
    {
        public static readonly object VisualStateProperty = new object();

        public ElementVisibility Visibility { get; set; }
    }
}

namespace Telerik.WinControls.UI
{
    public class RadPdfViewerNavigator : ToolStrip
    {
        public RadPdfViewerNavigator()
        {
            this.DefaultStrip = new CommandBarStripElement(this);
            this.CommandBarElement.Rows.Add(new CommandBarRowElement());
            this.CommandBarElement.Rows[0].Strips.Add(this.DefaultStrip);
        }

        public RadPdfViewer AssociatedViewer { get; set; }
        public bool EnableTheming { get; set; }
        public RadCommandBarElement CommandBarElement { get; } = new RadCommandBarElement();
        public CommandBarStripElement DefaultStrip { get; private set; }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            this.DefaultStrip.OverflowButton.OnStripLayout();
        }
    }

    public class RadCommandBarElement
    {
        public List<CommandBarRowElement> Rows { get; } = new List<CommandBarRowElement>();
    }

    public class CommandBarRowElement
    {
        public List<CommandBarStripElement> Strips { get; } = new List<CommandBarStripElement>();
    }

    public class CommandBarStripElement
    {
        public CommandBarStripElement(ToolStrip oStrip)
        {
            this.Items = oStrip.Items;
            this.OverflowButton = new CommandBarOverflowButton(oStrip);
        }

        public ToolStripItemCollection Items { get; private set; }
        public CommandBarOverflowButton OverflowButton { get; private set; }
    }

    public class CommandBarButton : ToolStripButton
    {
    }

    public class CommandBarOverflowButton : RadItem
    {
        private readonly ToolStrip oStrip;
        private string sVisualState = "CommandBarOverflowButton";

        public CommandBarOverflowButton(ToolStrip oStrip)
        {
            this.oStrip = oStrip;
        }

        public RadItem AddRemoveButtonsMenuItem { get; } = new RadItem();
        public RadItem CustomizeButtonMenuItem { get; } = new RadItem();

        public event EventHandler<RadPropertyChangedEventArgs> RadPropertyChanged;

        /// <summary>
        /// After each layout of the strip, the visual state tells whether items overflowed, and the
        /// strip's own overflow button is hidden unless this one is visible.
        /// </summary>
        internal void OnStripLayout()
        {
            bool bOverflow = false;
            foreach (ToolStripItem oItem in this.oStrip.Items) bOverflow |= oItem.IsOnOverflow;
            string sState = bOverflow ? "CommandBarOverflowButton.HasOverflowedItems" : "CommandBarOverflowButton";
            if (sState != this.sVisualState)
            {
                this.sVisualState = sState;
                if (RadPropertyChanged != null) RadPropertyChanged(this, new RadPropertyChangedEventArgs(VisualStateProperty, sState));
            }
            if (this.Visibility != ElementVisibility.Visible) this.oStrip.OverflowButton.Visible = false;
        }
    }
}
