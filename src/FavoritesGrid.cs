/*
 * Shows library sections and their shelf items as flat buttons in a scrolling panel, with each
 * section as a full-width heading followed by its items in two to four columns. Rebuild reuses
 * buttons from a pool keyed by the section or item object, disposes buttons whose object left the
 * library, hides the ones the query filters out, and then Arrange lays out the shown cells in list
 * order. Selection is one current value plus a picked group; Press, Toggle, Extend and SelectCell
 * change them, Relight recolors only the cells whose state changed, and SelectionChanged follows.
 * A left press that moves past the system drag size starts a drag, which shows a marker bar and
 * raises ItemsDropped on release without moving anything itself.
 */
namespace Jalvolix {

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Linq;

sealed class FavoritesGrid : Panel {

  readonly Panel content = new Panel();
  /// <summary>
  /// Holds every cell ever created and not yet removed, hidden ones included; cells below holds
  /// only the shown ones in display order, and that order drives layout, tab order, arrow keys and
  /// range selection.
  /// </summary>
  readonly Dictionary<object, CellButton> pool = new Dictionary<object, CellButton>();
  readonly List<CellButton> cells = new List<CellButton>();
  readonly ToolTip tips = new ToolTip();
  /// <summary>
  /// The multi-selection group, in the order items were added; Selection may or may not be in it.
  /// </summary>
  readonly List<ShelfItem> picked = new List<ShelfItem>();
  /// <summary>
  /// The cells currently tinted as selected, so Relight repaints only the ones that change.
  /// </summary>
  readonly HashSet<CellButton> lit = new HashSet<CellButton>();
  readonly Panel marker = new Panel { BackColor = Ui.Accent, Visible = false, Enabled = false };
  /// <summary>
  /// Fixed end of a Shift range; SelectCell and Toggle move it, Extend keeps it.
  /// </summary>
  object anchor;
  object pressed;
  object dropTarget;
  Point press;
  /// <summary>
  /// collapse is set when a plain press lands on a member of a group, so a release with no drag
  /// reduces the selection to that item.
  /// </summary>
  bool pressing, dragging, collapse;
  bool dropAfter;
  List<ShelfItem> dragged;
  CellButton selected;
  /// <summary>
  /// Guards against re-entry, because Arrange resizes the content and scrolls, which can start
  /// another layout pass and call OnLayout again.
  /// </summary>
  bool arranging;
  /// <summary>
  /// wParam 0 stops repainting of the window and 1 turns it back on.
  /// </summary>
  const int WM_SETREDRAW = 0x000B;

  [DllImport("user32.dll", EntryPoint = "SendMessage")]
  static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

  internal object Selection { get; private set; }
  /// <summary>
  /// Returns the picked group plus the current item, sorted by display position; items without a
  /// shown cell sort last with int.MaxValue, and the stable OrderBy keeps their picked order.
  /// </summary>
  internal List<ShelfItem> SelectedItems {
    get {
      var all = new List<ShelfItem>(picked);
      var current = Selection as ShelfItem;
      if (current != null && !all.Contains(current)) all.Add(current);
      return all
        .OrderBy(i => { var c = CellFor(i) as CellButton; int at = c == null ? -1 : cells.IndexOf(c); return at < 0 ? int.MaxValue : at; })
        .ToList();
    }
  }
  /// <summary>
  /// Receives the dragged items, the target section or item, and whether the drop falls after the
  /// target rather than before it.
  /// </summary>
  internal event Action<List<ShelfItem>, object, bool> ItemsDropped;
  internal bool Dragging { get { return dragging; } }
  /// <summary>
  /// Set by Arrange; the Up and Down keys move by this many cells.
  /// </summary>
  internal int Columns { get; private set; }
  internal int ShownCount { get { return cells.Count; } }
  internal event EventHandler SelectionChanged;
  internal event EventHandler ItemActivated;
  internal event KeyEventHandler CellKeyDown;

  internal FavoritesGrid() {
    AutoScroll = true;
    BorderStyle = BorderStyle.FixedSingle;
    content.TabStop = false;
    Controls.Add(content);
    content.Controls.Add(marker);
    AccessibleName = "Sections and favorites, in display order";
  }

  /// <summary>
  /// Returns null for a null or unknown value; the cell may be hidden, so callers check Shown.
  /// </summary>
  internal Control CellFor(object value) {
    return value != null && pool.TryGetValue(value, out var cell) ? cell : null;
  }

  internal void Rebuild(ShelfLibrary library, string query, object selection, Func<ShelfItem, Image> icon) {
    Rebuild(library, query, selection, null, icon);
  }

  /// <summary>
  /// Every section and item goes into present even when filtered out, so only objects gone from the
  /// library lose their cells, while filtered ones are just hidden. A heading is kept only if the
  /// query is empty or one of its items matches; for example, query "tea" in a section with no
  /// matching item removes the heading added at index at.
  /// </summary>
  internal void Rebuild(ShelfLibrary library, string query, object selection, IEnumerable<ShelfItem> together, Func<ShelfItem, Image> icon) {
    string needle = query.Trim();
    var present = new HashSet<object>();
    var wanted = new List<CellButton>();
    foreach (var section in library.Sections) {
      present.Add(section);
      int at = wanted.Count;
      wanted.Add(Cell(section, section.Title, null, icon));
      int kept = 0;
      foreach (var item in section.Items) {
        present.Add(item);
        if (needle.Length == 0 || Matches(item, section, needle)) {
          wanted.Add(Cell(item, Caption(item), item, icon));
          kept++;
        }
      }
      if (needle.Length > 0 && kept == 0) wanted.RemoveAt(at);
    }

    // AutoScrollPosition reads back negative and is set positive, so the offset is stored as a
    // positive number and restored after the rebuild.
    int scroll = -AutoScrollPosition.Y;
    bool focus = ContainsFocus;
    // Repainting stays off while cells change, and the finally block turns it back on even if a
    // step throws.
    Freeze(true);
    try {
      content.SuspendLayout();
      // The keys are copied with ToArray first, because removing from the dictionary while
      // enumerating it would throw.
      foreach (object key in pool.Keys.Where(k => !present.Contains(k)).ToArray()) {
        var gone = pool[key];
        pool.Remove(key);
        if (gone == selected) selected = null;
        lit.Remove(gone);
        var item = key as ShelfItem;
        if (item != null) picked.Remove(item);
        tips.SetToolTip(gone, null);
        content.Controls.Remove(gone);
        gone.Dispose();
      }
      var keep = new HashSet<CellButton>(wanted);
      foreach (var cell in pool.Values) {
        bool show = keep.Contains(cell);
        // Shown keeps the intended state, because Visible reads false whenever an ancestor is
        // hidden; both change only when the state differs.
        if (cell.Shown != show) { cell.Shown = show; cell.Visible = show; }
      }
      cells.Clear();
      cells.AddRange(wanted);
      for (int i = 0; i < cells.Count; i++) {
        if (cells[i].TabIndex != i) cells[i].TabIndex = i;
      }
      content.ResumeLayout(false);
      Selection = selection;
      // Falls back to the first shown cell, which may be a section heading, or to null when
      // nothing is shown.
      if (CellFor(Selection) == null || !((CellButton)CellFor(Selection)).Shown) {
        Selection = cells.Count == 0 ? null : cells[0].Tag;
      }
      Arrange();
      // SelectCell clears the picked group, and so does focusing a cell, whose Enter selects it; so
      // the together items that are shown are added after both and lit again with a second
      // SelectionChanged.
      SelectCell(Selection);
      // Moves the focus to the selected cell only if the grid had the focus before the rebuild.
      if (focus && selected != null && !selected.Focused) selected.Focus();
      if (together != null) {
        foreach (var item in together) {
          if (CellFor(item) is CellButton cell && cell.Shown && !picked.Contains(item)) picked.Add(item);
        }
        Relight();
        if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
      }
      AutoScrollPosition = new Point(0, scroll);
    } finally {
      Freeze(false);
    }
  }

  /// <summary>
  /// Reuses the pooled button and changes its text, accessible name and tooltip only when the
  /// caption changed. The icon delegate runs only for new item cells, and section headings get no
  /// image.
  /// </summary>
  CellButton Cell(object value, string text, ShelfItem item, Func<ShelfItem, Image> icon) {
    if (pool.TryGetValue(value, out var cell)) {
      if (cell.Text != text) {
        cell.Text = text;
        cell.AccessibleName = text;
        tips.SetToolTip(cell, text);
      }
      return cell;
    }
    cell = Create(value, text, item == null ? null : icon(item));
    pool[value] = cell;
    return cell;
  }

  static string Caption(ShelfItem item) {
    return item.Name;
  }

  /// <summary>
  /// Drops one cell at once without a Rebuild; Selection and the picked group keep the value.
  /// </summary>
  internal void Forget(object value) {
    if (value == null || !pool.TryGetValue(value, out var cell)) return;
    pool.Remove(value);
    cells.Remove(cell);
    if (cell == selected) selected = null;
    lit.Remove(cell);
    tips.SetToolTip(cell, null);
    content.Controls.Remove(cell);
    cell.Dispose();
  }

  /// <summary>
  /// Case-insensitive substring search over the name, the notes and the section title, so query
  /// "kit" matches every item in a section titled "Kitchen". The query is trimmed here too, so
  /// callers can pass raw text.
  /// </summary>
  internal static bool Matches(ShelfItem item, ShelfSection section, string query) {
    return (item.Name + " " + item.Notes + " " + section.Title).IndexOf(query.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0;
  }

  CellButton Create(object value, string text, Image image) {
    var cell = new CellButton {
      Tag = value, Text = text, Image = image,
      TextAlign = ContentAlignment.MiddleLeft, ImageAlign = ContentAlignment.MiddleLeft,
      TextImageRelation = TextImageRelation.ImageBeforeText,
      FlatStyle = FlatStyle.Flat, Padding = new Padding(5, 0, 3, 0),
      AutoEllipsis = true, AccessibleName = text, UseVisualStyleBackColor = false,
    };
    cell.FlatAppearance.BorderSize = 0;
    Tint(cell, false);
    tips.SetToolTip(cell, text);
    cell.DoubleClick += delegate {
      if (value is ShelfItem) { if (ItemActivated != null) ItemActivated(this, EventArgs.Empty); }
    };
    // Only focus that arrives with no mouse button held, such as from Tab or the arrow keys,
    // selects the cell; a click selects it through Press on MouseDown instead.
    cell.Enter += delegate { if (MouseButtons == MouseButtons.None) SelectCell(value); };
    cell.MouseDown += delegate(object sender, MouseEventArgs e) { if (e.Button == MouseButtons.Left) Press(value, e.Location); };
    cell.MouseMove += delegate(object sender, MouseEventArgs e) { if (pressing && e.Button == MouseButtons.Left) Drag(cell, e.Location); };
    cell.MouseUp += delegate(object sender, MouseEventArgs e) { if (e.Button == MouseButtons.Left) Release(cell); };
    // Losing mouse capture mid drag with the button held, for example to another window, ends the
    // drag without a drop; Mono also takes the capture away just before the release.
    cell.MouseCaptureChanged += delegate { if (dragging && !cell.Capture && (MouseButtons & MouseButtons.Left) != 0) Cancel(cell); };
    cell.KeyDown += delegate(object sender, KeyEventArgs e) {
      if (CellKeyDown != null) CellKeyDown(sender, e);
      // A key the outside handler marked as handled skips the grid's own handling.
      if (e.Handled) { e.SuppressKeyPress = true; return; }
      if (e.KeyCode == Keys.Return && value is ShelfItem) {
        if (ItemActivated != null) ItemActivated(this, EventArgs.Empty);
        e.SuppressKeyPress = true;
      }
      // Left and Right move one cell and Up and Down move Columns cells through the list. Headings
      // count as cells, so with 3 columns, Down from index 4 goes to index 7, clamped to the last
      // cell.
      int step = e.KeyCode == Keys.Left ? -1 : e.KeyCode == Keys.Right ? 1 : e.KeyCode == Keys.Up ? -Columns : e.KeyCode == Keys.Down ? Columns : 0;
      if (step != 0 && !e.Alt) {
        int at = Math.Max(0, Math.Min(cells.Count - 1, cells.IndexOf(cell) + step));
        cells[at].Focus();
        e.SuppressKeyPress = true;
      }
    };
    content.Controls.Add(cell);
    return cell;
  }

  /// <summary>
  /// Makes value the only selection and the new anchor; selected stays null when the cell is
  /// missing or hidden.
  /// </summary>
  internal void SelectCell(object value) {
    Selection = value;
    anchor = value;
    picked.Clear();
    var next = CellFor(value) as CellButton;
    selected = next != null && next.Shown ? next : null;
    Relight();
    if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
  }

  /// <summary>
  /// A section falls back to a single selection. The current item joins the group first, so a Ctrl
  /// click after a plain click selects both; removing an item makes the last picked item current,
  /// or null if none is left.
  /// </summary>
  internal void Toggle(object value) {
    var item = value as ShelfItem;
    if (item == null) { SelectCell(value); return; }
    var current = Selection as ShelfItem;
    if (current != null && !picked.Contains(current)) picked.Add(current);
    if (picked.Contains(item)) {
      picked.Remove(item);
      Selection = picked.Count > 0 ? picked[picked.Count - 1] : null;
    } else {
      picked.Add(item);
      Selection = item;
    }
    anchor = item;
    selected = CellFor(Selection) as CellButton;
    Relight();
    if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
  }

  /// <summary>
  /// Picks every item between the anchor and value in display order and skips headings; with the
  /// anchor at index 2, a heading at 4 and a click at 6, it picks 2, 3, 5 and 6. A section target
  /// or a missing or hidden anchor falls back to SelectCell.
  /// </summary>
  internal void Extend(object value) {
    var from = CellFor(anchor) as CellButton;
    var to = CellFor(value) as CellButton;
    if (!(value is ShelfItem) || from == null || to == null || !from.Shown) { SelectCell(value); return; }
    int a = cells.IndexOf(from), b = cells.IndexOf(to);
    picked.Clear();
    for (int i = Math.Min(a, b); i <= Math.Max(a, b); i++) {
      var item = cells[i].Tag as ShelfItem;
      if (item != null) picked.Add(item);
    }
    Selection = value;
    selected = to;
    Relight();
    if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
  }

  /// <summary>
  /// Tints the shown cells of the group and the current selection, untints lit cells that dropped
  /// out, and records the new set.
  /// </summary>
  void Relight() {
    var now = new HashSet<CellButton>();
    foreach (var item in picked) {
      var cell = CellFor(item) as CellButton;
      if (cell != null && cell.Shown) now.Add(cell);
    }
    var current = CellFor(Selection) as CellButton;
    if (current != null && current.Shown) now.Add(current);
    foreach (var cell in lit.Where(c => !now.Contains(c)).ToArray()) Tint(cell, false);
    foreach (var cell in now.Where(c => !lit.Contains(c))) Tint(cell, true);
    lit.Clear();
    lit.UnionWith(now);
  }

  /// <summary>
  /// Control wins over Shift when both are held.
  /// </summary>
  void Press(object value, Point at) {
    pressing = true;
    dragging = false;
    collapse = false;
    pressed = value;
    press = at;
    var keys = ModifierKeys;
    var item = value as ShelfItem;
    if ((keys & Keys.Control) != 0) { Toggle(value); return; }
    if ((keys & Keys.Shift) != 0) { Extend(value); return; }
    if (item != null && picked.Count > 1 && picked.Contains(item)) {
      // A plain press keeps the group, so it can be carried away whole;
      // the click collapses to the item only when no drag follows.
      Selection = item;
      selected = CellFor(item) as CellButton;
      collapse = true;
      Relight();
      return;
    }
    SelectCell(value);
  }

  /// <summary>
  /// Only an item press can start a drag, and only after the pointer leaves the system drag
  /// rectangle. The dragged list is fixed once, and it is only the pressed item if that item is not
  /// in the selection.
  /// </summary>
  void Drag(CellButton cell, Point at) {
    if (!dragging) {
      Size gate = SystemInformation.DragSize;
      if (!(pressed is ShelfItem) || Math.Abs(at.X - press.X) < gate.Width && Math.Abs(at.Y - press.Y) < gate.Height) return;
      dragging = true;
      collapse = false;
      dragged = SelectedItems;
      if (!dragged.Contains((ShelfItem)pressed)) dragged = new List<ShelfItem> { (ShelfItem)pressed };
      cell.Cursor = Cursors.SizeAll;
    }
    // The strips at the top and bottom of the visible area scroll the content
    // while the press is held.
    Point window = PointToClient(cell.PointToScreen(at));
    // Each mouse move inside a 24 pixel strip scrolls by 24 pixels, clamped at the top.
    if (window.Y < 24) AutoScrollPosition = new Point(0, Math.Max(0, -AutoScrollPosition.Y - 24));
    else if (window.Y > ClientSize.Height - 24) AutoScrollPosition = new Point(0, -AutoScrollPosition.Y + 24);
    // The point is taken after scrolling, because the content moved under the pointer.
    Point local = content.PointToClient(cell.PointToScreen(at));
    dropTarget = null;
    foreach (var probe in cells) {
      if (!probe.Bounds.Contains(local)) continue;
      // Pointing at one of the dragged items gives no target.
      if (probe.Tag is ShelfItem && dragged.Contains((ShelfItem)probe.Tag)) break;
      dropTarget = probe.Tag;
      if (probe.Tag is ShelfSection) {
        dropAfter = false;
        // A section heading takes the dragged group as a whole.
        marker.SetBounds(probe.Left, probe.Bottom - 2, probe.Width, 3);
      } else {
        // The right half of an item means after; for a cell with Left 0 and Width 200, X 120 puts
        // the marker at its right edge.
        dropAfter = local.X > probe.Left + probe.Width / 2;
        marker.SetBounds(dropAfter ? probe.Right - 1 : probe.Left - 2, probe.Top, 3, probe.Height);
      }
      break;
    }
    marker.Visible = dropTarget != null;
    if (marker.Visible) marker.BringToFront();
  }

  void Release(CellButton cell) {
    if (!pressing) return;
    pressing = false;
    if (dragging) {
      dragging = false;
      marker.Visible = false;
      cell.Cursor = Cursors.Default;
      var target = dropTarget;
      dropTarget = null;
      // No drop is reported without a target; the handler moves the items and is expected to
      // rebuild the grid.
      if (target != null && ItemsDropped != null) ItemsDropped(dragged, target, dropAfter);
      return;
    }
    // A click on a member of several, without a drag, selects it alone.
    if (collapse) SelectCell(pressed);
  }

  /// <summary>
  /// Ends a drag without a drop and leaves the selection as it is.
  /// </summary>
  void Cancel(CellButton cell) {
    pressing = false;
    dragging = false;
    dropTarget = null;
    marker.Visible = false;
    cell.Cursor = Cursors.Default;
  }

  void Tint(CellButton cell, bool on) {
    if (cell == null || cell.IsDisposed) return;
    cell.BackColor = on ? Ui.Accent : Ui.Surface;
    // An untinted section heading uses accent text, and an untinted item uses the ink color.
    cell.ForeColor = on ? Color.White : cell.Tag is ShelfSection ? Ui.Accent : Ui.Ink;
  }

  /// <summary>
  /// Does nothing before the handle exists; on thaw it invalidates the children too, because their
  /// painting was suppressed.
  /// </summary>
  void Freeze(bool frozen) {
    if (!content.IsHandleCreated) return;
    SendMessage(content.Handle, WM_SETREDRAW, frozen ? IntPtr.Zero : new IntPtr(1), IntPtr.Zero);
    if (!frozen) content.Invalidate(true);
  }

  protected override void OnLayout(LayoutEventArgs e) {
    base.OnLayout(e);
    Arrange();
  }

  /// <summary>
  /// Scale grows with the font height above 15 pixels. The width left after the scroll bar, divided
  /// by 230 times the scale, gives 2 to 4 columns, so 800 pixels wide at scale 1 gives about 779 /
  /// 230 = 3. A heading ends a partly filled row first.
  /// </summary>
  void Arrange() {
    if (arranging || content == null || cells == null) return;
    arranging = true;
    try {
      int scroll = -AutoScrollPosition.Y;
      float scale = Math.Max(1f, Font.Height / 15f);
      int wide = Math.Max(100, ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 4);
      Columns = Math.Max(2, Math.Min(4, (int)(wide / (230f * scale))));
      int row = (int)(36f * scale), heading = (int)(30f * scale);
      int y = 0, column = 0;
      content.SuspendLayout();
      foreach (var cell in cells) {
        if (cell.Tag is ShelfSection) {
          if (column > 0) { y += row; column = 0; }
          Place(cell, 0, y, wide, heading);
          y += heading;
        } else {
          // Each column's edges come from integer division of the full width, so the columns tile
          // without adding up rounding errors; each cell then leaves a 3 pixel gap.
          int x = column * wide / Columns;
          int right = (column + 1) * wide / Columns;
          Place(cell, x, y, right - x - 3, row - 2);
          if (++column == Columns) { column = 0; y += row; }
        }
      }
      content.ResumeLayout(false);
      if (column > 0) y += row;
      // The content stays at least 1 pixel tall even with no cells.
      content.Size = new Size(wide, Math.Max(1, y));
      AutoScrollMinSize = new Size(0, y);
      AdjustFormScrollbars(true);
      AutoScrollPosition = new Point(0, scroll);
    } finally {
      arranging = false;
    }
  }

  /// <summary>
  /// Calls SetBounds only when the bounds change, which avoids needless layout and repainting.
  /// </summary>
  static void Place(Control cell, int x, int y, int w, int h) {
    var at = cell.Bounds;
    if (at.X != x || at.Y != y || at.Width != w || at.Height != h) cell.SetBounds(x, y, w, h);
  }

  // The arrow keys and Return count as input keys here, so they reach the key handler
  // instead of moving the focus by the dialog's own rules or clicking the focused cell as the
  // form's default button.
  sealed class CellButton : Button {
    /// <summary>
    /// The intended visibility set by Rebuild; it stays correct while the form itself is hidden.
    /// </summary>
    internal bool Shown = true;
    internal CellButton() {
      // A Button turns the standard click and double click off, and Control raises DoubleClick
      // only with both on; the DoubleClick handler needs it.
      SetStyle(ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, true);
    }
    protected override bool IsInputKey(Keys keyData) {
      switch (keyData & Keys.KeyCode) {
        case Keys.Left: case Keys.Right: case Keys.Up: case Keys.Down: case Keys.Return:
          return true;
      }
      return base.IsInputKey(keyData);
    }
  }

  protected override void Dispose(bool disposing) {
    // The cells are child controls and are disposed with the panel; the tooltip is not a control,
    // so it is disposed here.
    if (disposing) tips.Dispose();
    base.Dispose(disposing);
  }

}

}
