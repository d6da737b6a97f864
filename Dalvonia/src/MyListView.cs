using System.Reflection;
using System.Windows.Forms;

namespace DalvoniaListViewLib
{
    /// <summary>
    /// A ListView of MyListViewItem rows that tells when its list is scrolled.
    /// </summary>
    public class MyListView : ListView
    {
        private const int WM_VSCROLL = 0x115;
        public event ScrollEventHandler Scroll;

        public MyListView()
        {
            // Mono's ListView scrolls through its own scroll bar and gets no WM_VSCROLL
            ScrollBar oVScroll = typeof(ListView).GetField("v_scroll", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(this) as ScrollBar;
            if (oVScroll != null)
                oVScroll.ValueChanged += (s, e) => OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, oVScroll.Value));
        }

        // The first selected item, or null.
        public MyListViewItem SelectedItem
        {
            get { return SelectedItems.Count > 0 ? (MyListViewItem)SelectedItems[0] : null; }
        }

        protected virtual void OnScroll(ScrollEventArgs e)
        {
            if (Scroll != null)
                Scroll(this, e);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_VSCROLL)
                OnScroll(new ScrollEventArgs((ScrollEventType)(m.WParam.ToInt64() & 0xFFFF), 0));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Delta < 0)
                OnScroll(new ScrollEventArgs(ScrollEventType.EndScroll, 0));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // the Down and End keys come as their key codes, as the form's handler expects
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.End)
                OnScroll(new ScrollEventArgs((ScrollEventType)e.KeyCode, 0));
        }
    }

    public class MyListViewItem : ListViewItem
    {
        public string ItemPath;
        public bool IsFolder;
        public bool IsSpecial;
        public bool IsColdStorage;
        public bool IsColdStorageRoot;
    }
}
