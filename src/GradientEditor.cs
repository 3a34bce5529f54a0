/*
 * Draws a gradient bar with a row of stop handles under it and edits the assigned GradientEntry in
 * place. A press on the bar adds a stop sampled from the gradient at that point, or grabs a nearby
 * handle. Dragging moves the stop's position. Release either removes it, when it was dragged far
 * enough up or down, or re-sorts the stops through Settle. Keys nudge, delete or recolour the
 * selected stop. X and T convert between 0–1 positions and pixel columns inside Bar. Changed fires
 * after stops change; SelectionChanged fires when the selected stop changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Jalvolix {
  // A gradient bar with its stops as handles under it. Click the bar to add a stop, drag a stop
  // sideways to move it or well away from the bar to remove it, double-click to pick its colour.
  sealed class GradientEditor : Control {
    GradientEntry gradient;
    GradientStop selected;
    GradientStop dragging;
    bool removing;
    /// <summary>
    /// Half the width of a handle, in pixels.
    /// </summary>
    const int Marker = 7;
    internal event Action Changed;
    internal event Action SelectionChanged;

    internal GradientEditor() {
      SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
      TabStop = true;
      AccessibleName = "Gradient editor";
      BackColor = Ui.Paper;
    }

    internal GradientEntry Gradient {
      get { return gradient; }
      set {
        gradient = value;
        // Assigning a gradient selects its first stop and drops any drag in progress.
        selected = gradient != null && gradient.Stops.Count > 0 ? gradient.Stops[0] : null;
        dragging = null;
        Invalidate();
        if (SelectionChanged != null) SelectionChanged();
      }
    }
    internal GradientStop SelectedStop { get { return selected; } }

    /// <summary>
    /// The bar starts 9 pixels in and leaves 24 pixels below for handles. For a 200-pixel-wide
    /// control it is 200 − 14 − 5 = 181 wide, and it is never narrower or shorter than 10.
    /// </summary>
    Rectangle Bar { get { return new Rectangle(9, 2, Math.Max(10, Width - 2 * Marker - 5), Math.Max(10, Height - 26)); } }
    /// <summary>
    /// Maps 0 to the bar's first pixel column and 1 to its last: with a 181-wide bar, X(1) = 9 +
    /// 180.
    /// </summary>
    int X(double t) { var b = Bar; return b.X + (int)Math.Round(t * (b.Width - 1)); }
    /// <summary>
    /// The inverse of X, clamped to 0–1 so drags past either end pin the stop there.
    /// </summary>
    double T(int x) { var b = Bar; return Math.Max(0, Math.Min(1, (double)(x - b.X) / Math.Max(1, b.Width - 1))); }

    protected override void OnPaint(PaintEventArgs e) {
      e.Graphics.Clear(BackColor);
      if (gradient == null) return;
      var bar = Bar;
      ColourImages.Draw(e.Graphics, gradient, bar);
      e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
      foreach (var stop in gradient.Stops) {
        int x = X(stop.Position), y = bar.Bottom + 3;
        // A pentagon whose tip points up at the stop's position, 3 pixels below the bar.
        var mark = new[] { new Point(x, y), new Point(x + Marker, y + Marker), new Point(x + Marker, y + Marker * 2 + 4), new Point(x - Marker, y + Marker * 2 + 4), new Point(x - Marker, y + Marker) };
        // A stop about to be removed is drawn faded at alpha 70.
        using (var brush = new SolidBrush(removing && stop == dragging ? Color.FromArgb(70, stop.Colour) : Color.FromArgb(255, stop.Colour)))
          e.Graphics.FillPolygon(brush, mark);
        using (var pen = new Pen(stop == selected ? Brand.Coral : Brand.Ink, stop == selected ? 2.5f : 1.2f)) e.Graphics.DrawPolygon(pen, mark);
      }
      if (Focused && selected != null)
        ControlPaint.DrawFocusRectangle(e.Graphics, new Rectangle(X(selected.Position) - Marker - 2, bar.Bottom + 1, Marker * 2 + 5, Marker * 2 + 8));
    }

    /// <summary>
    /// Only points below the bar count. The nearest stop within 10 pixels wins, and on a tie the
    /// later stop wins because of the &lt;=.
    /// </summary>
    GradientStop Hit(Point p) {
      if (gradient == null || p.Y < Bar.Bottom) return null;
      GradientStop stop = null;
      int nearest = 10;
      foreach (var s in gradient.Stops) { int d = Math.Abs(X(s.Position) - p.X); if (d <= nearest) { nearest = d; stop = s; } }
      return stop;
    }

    protected override void OnMouseDown(MouseEventArgs e) {
      base.OnMouseDown(e);
      Focus();
      if (gradient == null || e.Button != MouseButtons.Left) return;
      var stop = Hit(e.Location);
      // On the bar itself, a press within 2 pixels of a stop grabs that stop instead of adding a
      // new one.
      if (stop == null && Bar.Contains(e.Location)) stop = gradient.Stops.FirstOrDefault(s => Math.Abs(X(s.Position) - e.X) <= 2);
      // Only the first click adds a stop, so a double-click's second press doesn't add another.
      // The new stop takes the colour sampled there, so the gradient looks unchanged.
      if (stop == null && Bar.Contains(e.Location) && e.Clicks == 1) {
        double t = T(e.X);
        stop = new GradientStop { Position = t, Argb = GradientMath.Sample(gradient, t).ToArgb() };
        gradient.Stops.Add(stop);
        GradientMath.Sort(gradient);
        if (Changed != null) Changed();
      }
      if (stop == null) return;
      selected = dragging = stop;
      removing = false;
      // Captures the mouse so moves far outside the control still arrive, which the remove gesture
      // relies on.
      Capture = true;
      if (SelectionChanged != null) SelectionChanged();
      Invalidate();
    }

    protected override void OnMouseMove(MouseEventArgs e) {
      base.OnMouseMove(e);
      if (dragging == null) return;
      // Stops are not re-sorted during the drag, so they may pass each other; Settle restores the
      // order on release.
      dragging.Position = T(e.X);
      // Removal needs more than two stops and the pointer more than 30 pixels beyond the top or
      // bottom edge. Coming back inside that range cancels it.
      removing = gradient.Stops.Count > 2 && (e.Y > Height + 30 || e.Y < -30);  // well below and above
      Cursor = removing ? Cursors.No : Cursors.SizeWE;
      Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e) {
      base.OnMouseUp(e);
      if (dragging == null) return;
      // If the removed stop was selected, selection falls back to the first stop.
      if (removing) { gradient.Stops.Remove(dragging); if (selected == dragging) { selected = gradient.Stops.FirstOrDefault(); if (SelectionChanged != null) SelectionChanged(); } }
      dragging = null;
      removing = false;
      Capture = false;
      Cursor = Cursors.Default;
      Settle();
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e) {
      base.OnMouseDoubleClick(e);
      // Hit ignores the bar itself, so double-clicking the bar opens no colour dialog.
      var stop = Hit(e.Location);
      if (stop != null) { selected = stop; PickColour(); }
    }

    /// <summary>
    /// Called after each stop edit to sort the stops, repaint and notify listeners.
    /// </summary>
    internal void Settle() {
      if (gradient == null) return;
      GradientMath.Sort(gradient);
      Invalidate();
      if (Changed != null) Changed();
    }

    internal void PickColour() {
      if (selected == null) return;
      using (var dialog = new ColorDialog { Color = Color.FromArgb(255, selected.Colour), FullOpen = true, AnyColor = true }) {
        if (dialog.ShowDialog(FindForm()) != DialogResult.OK) return;
        selected.Colour = Color.FromArgb(selected.Colour.A, dialog.Color);  // keep its own opacity
        Settle();
      }
    }

    protected override bool IsInputKey(Keys keyData) {
      // Claims Left and Right as input keys so they reach OnKeyDown instead of moving focus.
      switch (keyData & Keys.KeyCode) { case Keys.Left: case Keys.Right: return true; }
      return base.IsInputKey(keyData);
    }

    protected override void OnKeyDown(KeyEventArgs e) {
      base.OnKeyDown(e);
      if (gradient == null || selected == null) return;
      if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right) {
        // Steps 1% of the bar, or 0.1% with Shift.
        double step = (e.Shift ? 0.001 : 0.01) * (e.KeyCode == Keys.Left ? -1 : 1);
        selected.Position = Math.Max(0, Math.Min(1, selected.Position + step));
        Settle();
        e.Handled = true;
      } else if (e.KeyCode == Keys.Delete && gradient.Stops.Count > 2) {
        int index = gradient.Stops.IndexOf(selected);
        gradient.Stops.Remove(selected);
        selected = gradient.Stops[Math.Min(index, gradient.Stops.Count - 1)];
        Settle();
        if (SelectionChanged != null) SelectionChanged();
        e.Handled = true;
      } else if (e.KeyCode == Keys.Return) {
        PickColour();
        e.Handled = true;
      }
    }

    /// <summary>
    /// Repaints so the focus rectangle appears or disappears.
    /// </summary>
    protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Invalidate(); }
    protected override void OnLostFocus(EventArgs e) { base.OnLostFocus(e); Invalidate(); }
  }
}
