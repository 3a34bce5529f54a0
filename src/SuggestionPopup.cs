/*
 * Shows a list of command matches in a borderless popup below or above an anchor control without
 * taking focus from it. Each row is drawn by hand, with the matched part of the name in bold and
 * an optional right-aligned detail. Present stores the list, sizes and places the window, and
 * shows it. Follow keeps it beside a moving anchor, Step moves the keyboard selection and Conceal
 * hides it. Mouse movement tracks a hover row, and a left click raises Chosen with that row's
 * index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvolix
{
  // A self-drawn suggestion panel in a borderless window.
  internal sealed class SuggestionPopup : Form
  {
    /// <summary>
    /// The popup is shown without activation, so the anchor's window keeps keyboard focus while the
    /// list is visible.
    /// </summary>
    protected override bool ShowWithoutActivation { get { return true; } }

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowPos")]
    private static extern bool SetWindowPos(IntPtr hwnd, IntPtr after,
      int x, int y, int w, int h, uint flags);

    private const int WS_EX_NOACTIVATE = 0x08000000;
    private const int WS_EX_TOOLWINDOW = 0x00000080;
    private const int CS_DROPSHADOW = 0x00020000;
    private const int WM_MOUSEACTIVATE = 0x0021;
    private const int MA_NOACTIVATE = 3;
    private const uint SWP_NOSIZE = 0x0001;
    private const uint SWP_NOMOVE = 0x0002;
    private const uint SWP_NOACTIVATE = 0x0010;

    private Func<CommandMatch, string> detail;
    private readonly Font bold;
    private const TextFormatFlags Flags = TextFormatFlags.NoPrefix
      | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter
      | TextFormatFlags.NoPadding;

    private static Color Edge { get { return Ui.Line; } }
    private static Color Pick { get { return Ui.Selection; } }
    private static Color Over { get { return Ui.Hover; } }

    /// <summary>
    /// Starts empty so that Count, Step and painting work before the first Present; row is the row
    /// height in pixels and is recomputed by Present.
    /// </summary>
    private IList<CommandMatch> items = new CommandMatch[0];
    private int selected = -1, hover = -1, row = 22;
    internal event Action<int> Chosen;

    internal SuggestionPopup()
    {
      FormBorderStyle = FormBorderStyle.None;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.Manual;
      BackColor = Ui.Surface;
      ForeColor = Ui.Ink;
      Font = new Font("Segoe UI", 9F);
      bold = new Font(Font, FontStyle.Bold);
      DoubleBuffered = true;
      AccessibleName = "Command suggestions";
      AccessibleRole = AccessibleRole.List;
    }

    protected override CreateParams CreateParams
    {
      get
      {
        var p = base.CreateParams;
        // No-activate keeps showing and clicking from taking focus, the tool-window style keeps
        // the popup out of Alt+Tab, and the class style adds a drop shadow.
        p.ExStyle |= WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW;
        p.ClassStyle |= CS_DROPSHADOW;
        return p;
      }
    }

    protected override void WndProc(ref Message m)
    {
      // A click would normally activate the window. Answering MA_NOACTIVATE refuses activation but
      // still delivers the click, so OnMouseDown can raise Chosen.
      if (m.Msg == WM_MOUSEACTIVATE)
      {
        m.Result = (IntPtr)MA_NOACTIVATE;
        return;
      }
      base.WndProc(ref m);
    }

    internal int Selected { get { return selected; } }
    internal int Count { get { return items.Count; } }
    internal IList<CommandMatch> Items { get { return items; } }

    internal void Present(Control anchor, IList<CommandMatch> list, int select,
      Func<CommandMatch, string> describe)
    {
      items = list;
      detail = describe;
      // A selection index past the end of the list becomes -1. The list and the describe callback
      // are kept even when the popup is hidden just below.
      selected = select < list.Count ? select : -1;
      hover = -1;
      if (list.Count == 0 || anchor == null || !anchor.IsHandleCreated) { Conceal(); return; }

      // Row height is the font height plus 7, with a minimum of 18.
      row = Math.Max(18, Font.Height + 7);
      int content = 0;
      foreach (CommandMatch m in list)
      {
        string d = describe == null ? null : describe(m);
        // Each row needs its bold name width plus, when it has a detail, a 24 px gap and the
        // detail's width; content ends up as the widest row.
        int w = TextRenderer.MeasureText(m.Name, bold, Size.Empty, Flags).Width
          + (string.IsNullOrEmpty(d) ? 0 : 24
             + TextRenderer.MeasureText(d, Font, Size.Empty, Flags).Width);
        if (w > content) content = w;
      }

      Rectangle target = anchor.RectangleToScreen(anchor.ClientRectangle);
      Rectangle work = Screen.FromControl(anchor).WorkingArea;
      // Width is at least the anchor's width and grows to content plus 20, but not past 520 unless
      // the anchor is wider; an anchor of 300 with content of 600 gives min(620, 520) = 520.
      int width = Math.Min(Math.Max(target.Width, content + 20), Math.Max(target.Width, 520));
      // The extra 2 pixels leave room for the one-pixel border above and below the rows.
      int h = list.Count * row + 2;
      // The left edge follows the anchor but is pulled left to keep the right edge on screen, and
      // never goes past the left of the working area.
      int x = Math.Max(work.Left, Math.Min(target.Left, work.Right - width));
      int y = target.Bottom + 1;
      // When there is no room below, the popup opens above the anchor with a one-pixel gap,
      // clamped to the top of the working area.
      if (y + h > work.Bottom) y = Math.Max(work.Top, target.Top - 1 - h);
      Form parent = anchor.FindForm();
      // Owned by the anchor's form so that it stays in front of that form.
      if (parent != null && !ReferenceEquals(Owner, parent)) Owner = parent;
      Bounds = new Rectangle(x, y, width, h);
      if (!Visible) Show();
      // IntPtr.Zero is HWND_TOP, so this raises the popup in z-order without moving, sizing or
      // activating it.
      SetWindowPos(Handle, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
      Invalidate();
    }

    internal void Follow(Control anchor)
    {
      if (!Visible || anchor == null || !anchor.IsHandleCreated) return;
      Rectangle target = anchor.RectangleToScreen(anchor.ClientRectangle);
      Rectangle work = Screen.FromControl(anchor).WorkingArea;
      // Keeps the side chosen in Present: a popup above the anchor stays above, otherwise it sits
      // below; it stays inside the working area as Present placed it.
      int below = Top < target.Top ? target.Top - 1 - Height : target.Bottom + 1;
      int x = Math.Max(work.Left, Math.Min(target.Left, work.Right - Width));
      // The window is moved only when its position has actually changed.
      if (Left != x || Top != below) Location = new Point(x, below);
    }

    internal void Conceal()
    {
      hover = -1;
      if (Visible) Hide();
    }

    internal void Step(int delta)
    {
      if (items.Count == 0) return;
      // With no selection, a forward step picks the first row and a backward step the last.
      // Otherwise the index wraps, and the double modulo keeps it non-negative: 5 items, index 0
      // and delta -1 give 4.
      selected = selected < 0
        ? (delta > 0 ? 0 : items.Count - 1)
        : (((selected + delta) % items.Count) + items.Count) % items.Count;
      Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      Graphics g = e.Graphics;
      using (var border = new Pen(Edge))
        g.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
      for (int i = 0; i < items.Count; i++)
      {
        var at = new Rectangle(1, 1 + i * row, Width - 2, row);
        // When one row is both selected and hovered, the selection fill wins.
        if (i == selected || i == hover)
          using (var fill = new SolidBrush(i == selected ? Pick : Over))
            g.FillRectangle(fill, at);
        var m = items[i];
        string name = m.Name;
        // Start and Length are clamped into the name, so a match running past its end is bold only
        // up to the end; a four-letter name with Start 2 and Length 10 gives offset 2 and length
        // 2.
        int offset = Math.Max(0, Math.Min(m.Start, name.Length));
        int len = Math.Max(0, Math.Min(m.Length, name.Length - offset));
        int x = at.X + 8;
        x = Run(g, name.Substring(0, offset), Font, x, at);
        x = Run(g, name.Substring(offset, len), bold, x, at);
        x = Run(g, name.Substring(offset + len), Font, x, at);
        string d = detail == null ? null : detail(m);
        // The detail is drawn right-aligned with an ellipsis in the space after the name, keeping
        // a 16 px gap and an 8 px right margin, and only when more than 20 px remain.
        if (!string.IsNullOrEmpty(d) && at.Right - 8 - x - 16 > 20)
          TextRenderer.DrawText(g, d, Font, new Rectangle(x + 16, at.Y,
            at.Right - 8 - x - 16, at.Height), Ui.Muted, TextFormatFlags.EndEllipsis
            | TextFormatFlags.NoPrefix | TextFormatFlags.Right | TextFormatFlags.SingleLine
            | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
      }
    }

    private int Run(Graphics g, string text, Font font, int x, Rectangle r)
    {
      // Draws one piece at x and returns the x after it, so the three pieces of a name sit side by
      // side; an empty piece draws nothing.
      if (text.Length == 0) return x;
      int w = TextRenderer.MeasureText(g, text, font, new Size(int.MaxValue, r.Height),
        Flags).Width;
      TextRenderer.DrawText(g, text, font, new Rectangle(x, r.Y, w + 1, r.Height),
        Ui.Ink, Flags);
      return x + w;
    }

    private int RowAt(int y)
    {
      // The 1 px top border is subtracted first. A y below 1 is rejected because integer division
      // would map y = 0 to row 0. With a row height of 22, y = 23 gives row 1.
      int i = (y - 1) / row;
      return y < 1 || i >= items.Count ? -1 : i;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      int i = RowAt(e.Y);
      // Repaints only when the hovered row changes.
      if (i != hover)
      {
        hover = i;
        Invalidate();
      }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
      base.OnMouseLeave(e);
      if (hover >= 0)
      {
        hover = -1;
        Invalidate();
      }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if (e.Button != MouseButtons.Left) return;
      int i = RowAt(e.Y);
      // A click reports the row but leaves the keyboard selection as it is.
      if (i >= 0 && Chosen != null) Chosen(i);
    }

    protected override void Dispose(bool disposing)
    {
      // A font given to a form is not disposed with it, so the regular one goes here as well.
      if (disposing) { bold.Dispose(); Font.Dispose(); }
      base.Dispose(disposing);
    }
  }
}
