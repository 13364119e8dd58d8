// Stand-in for DevExpress.XtraBars (not served by any registry): bars are tool strips, bar items their buttons.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public class Bar : ToolStrip
    {
    }

    public class BarItem : ToolStripButton
    {
        public event ItemClickEventHandler ItemClick;

        public string Caption
        {
            get { return Text; }
            set { Text = value; }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; }
    }

    public class PopupMenu : ContextMenuStrip, ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
