using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

// A listbox that lets you grab an item by the body and carry it where it should go. It can carry
// several at once - everything selected comes along - and puts them down together, in the order
// they were in.
namespace Jalvolix {
  // The drag belongs to the list rather than to the dialog: the mouse stays captured while a
  // listbox is dragged, so moves and releases reach the list itself and have to be answered there.
  sealed class DragList : ListBox {
    // The WM_LBUTTONDOWN message is seen here before MouseDown fires, so the selection can still
    // be read as it was before being collapsed down to the item under the cursor. That is what
    // decides whether one item or the whole selection is carried.
    internal ListDrag Drag;
    protected override void WndProc(ref Message m) {
      // Fires before the base handler changes the selection, so this is the selection as it was
      // before the click.
      if (m.Msg == 0x201 && Drag != null) Drag.BeforePress = SelectedIndices.Cast<int>().ToList();
      // While carrying, mouse moves are answered here and never passed on, so the listbox's own
      // drag-select can't change the selection under the carried items.
      if (m.Msg == 0x200 && Drag != null && Drag.Dragging) {
        int xy = (int)m.LParam.ToInt64();
        // Coordinates are signed 16-bit halves of the message data, so positions above or left of
        // the list come through negative. Bit 1 of the message flags is the left button still
        // being held.
        Drag.Track(new Point(unchecked((short)(xy & 0xffff)), unchecked((short)((xy >> 16) & 0xffff))), (m.WParam.ToInt64() & 1) != 0);
        return;
      }
      base.WndProc(ref m);
    }
  }

  sealed class ListDrag {
    readonly DragList list;
    readonly Action<List<int>, int> drop;
    Point down;
    bool pressing;
    internal bool Dragging { get { return dragging; } }
    bool dragging;
    // A thin line across whichever seam the items would fall into, placed inside the list.
    readonly Panel marker = new Panel { Height = 2, BackColor = Ui.Accent, Visible = false, Enabled = false };
    List<int> carried = new List<int>();
    internal List<int> BeforePress = new List<int>();
    int insert = -1;

    internal ListDrag(DragList list, Action<List<int>, int> drop) {
      this.list = list;
      this.drop = drop;
      list.Drag = this;
      list.Controls.Add(marker);

      list.MouseDown += delegate(object sender, MouseEventArgs e) {
        pressing = false;
        // A click with Ctrl or Shift is left to the listbox for extending the selection and never
        // starts a carry.
        if (e.Button != MouseButtons.Left || Control.ModifierKeys != Keys.None) return;
        int hit = list.IndexFromPoint(e.Location);
        if (hit < 0) return;
        pressing = true;
        down = e.Location;
        // A multiple selection is carried only when the grabbed item was part of it; otherwise
        // just the grabbed item goes.
        carried = BeforePress.Count > 1 && BeforePress.Contains(hit) ? new List<int>(BeforePress) : new List<int> { hit };
      };

      list.MouseMove += delegate(object sender, MouseEventArgs e) {
        if (!pressing || dragging || (e.Button & MouseButtons.Left) == 0) return;
        // A jitter of a couple of pixels while clicking shouldn't count as a drag.
        var threshold = SystemInformation.DragSize;
        if (Math.Abs(e.X - down.X) <= threshold.Width && Math.Abs(e.Y - down.Y) <= threshold.Height) return;
        dragging = true;
        // Carry everything that was selected before the press when the grabbed item was among it.
        list.BeginUpdate();
        list.ClearSelected();
        // Indices are checked against the count in case the list shrank after the press.
        foreach (int i in carried) if (i < list.Items.Count) list.SetSelected(i, true);
        list.EndUpdate();
        list.Cursor = Cursors.SizeNS;
        Show(e.Location);
      };

      list.MouseUp += delegate(object sender, MouseEventArgs e) {
        bool wasDragging = dragging;
        int where = insert;
        var items = carried;
        // Values are read before Cancel clears them, and the drop callback runs only after the
        // drag state is reset.
        Cancel();
        if (wasDragging && where >= 0) drop(items, where);
      };

      list.KeyDown += delegate(object sender, KeyEventArgs e) {
        if (dragging && e.KeyCode == Keys.Escape) { Cancel(); e.Handled = true; e.SuppressKeyPress = true; }
      };
    }

    // Scrolls when the item is carried past the top or bottom edge of the list, so a long list
    // can be moved around within its own box.
    internal void Track(Point at, bool held) {
      // A move without the left button means the release happened elsewhere, so the carry is
      // dropped without moving anything.
      if (!held) { Cancel(); return; }
      if (at.Y < list.ItemHeight / 2 && list.TopIndex > 0) list.TopIndex--;
      else if (at.Y > list.ClientSize.Height - list.ItemHeight / 2) list.TopIndex++;
      Show(at);
    }

    void Show(Point at) {
      int n = list.Items.Count;
      // An empty list takes everything at position 0.
      if (n == 0) { insert = 0; marker.Visible = false; return; }
      int over = list.IndexFromPoint(at);
      // Points outside every row snap to the top visible row when above the list, or to the last
      // row otherwise.
      if (over < 0) over = at.Y < 0 ? list.TopIndex : n - 1;
      var row = list.GetItemRectangle(over);
      bool below = at.Y > row.Top + row.Height / 2;
      // The insert index counts seams between rows: the lower half of row 3 gives 4, the upper
      // half gives 3.
      insert = below ? over + 1 : over;
      int seam = below ? row.Bottom : row.Top;
      // Clamped so the line stays visible at the very top and bottom of the list.
      marker.SetBounds(0, Math.Max(0, Math.Min(list.ClientSize.Height - 2, seam - 1)), list.ClientSize.Width, 2);
      marker.Visible = true;
      marker.BringToFront();
    }

    // The carried rows of the list behind it keep their order and land at the seam they were
    // dropped on. The seam was counted with them still in place, so it moves up by those that
    // were above it; the row the first one lands on is returned.
    internal static int Carry<T>(List<T> items, List<int> moved, int at) {
      var carried = moved.OrderBy(i => i).Select(i => items[i]).ToList();
      at -= moved.Count(i => i < at);
      foreach (int i in moved.OrderByDescending(i => i)) items.RemoveAt(i);
      items.InsertRange(at, carried);
      return at;
    }

    void Cancel() {
      pressing = false;
      dragging = false;
      insert = -1;
      marker.Visible = false;
      list.Cursor = Cursors.Default;
    }
  }
}
