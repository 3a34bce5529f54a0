/*
 * Builds a scrollable two-column settings window whose rows edit a shared ToolboxSettings object
 * in place and push each edit out to the canvas gesture, shelf and full-name statics. Rebind tears
 * down and rebuilds every row from the current settings. Group and Row append labelled rows to the
 * table, and Number, Toggle and Section create editors whose handlers write a setting and then
 * call Changed. Changed validates and publishes the values, then restarts a 400 ms timer so the
 * save callback runs once after a burst of edits. Flush forces a pending save when the window
 * closes or is disposed.
 */
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;

namespace Jalvolix
{
  internal sealed class SnapOptions : Form
  {
    private readonly ToolboxSettings settings;
    private readonly System.Action save;
    private readonly TableLayoutPanel rows;
    /// <summary>
    /// While true, Changed returns at once, so controls being filled from the settings neither
    /// republish nor schedule a save; the editor handlers still write their value back before
    /// calling Changed.
    /// </summary>
    private bool binding;
    /// <summary>
    /// Kept so ShowCutWires can update the cut-wires box from outside without rebuilding the rows;
    /// it is replaced on every Rebind.
    /// </summary>
    private CheckBox cut;
    private readonly ToolTip tips = new ToolTip();
    /// <summary>
    /// Debounce timer for saving: Changed restarts it, and its tick or Flush stops it and calls
    /// save, so Enabled means an edit is still waiting to be saved.
    /// </summary>
    private readonly Timer flush = new Timer { Interval = 400 };

    internal SnapOptions(ToolboxSettings settings, System.Action save)
    {
      this.settings = settings;
      this.save = save;
      Text = "Jalvolix · Snapping & options";
      ShowInTaskbar = false;
      AutoScaleMode = AutoScaleMode.Dpi;
      AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      StartPosition = FormStartPosition.CenterParent;
      Ui.Look(this, Brand.Options);
      Ui.EscapeCloses(this);
      MinimumSize = new System.Drawing.Size(520, 550);
      ClientSize = new System.Drawing.Size(550, 650);

      var content = new Panel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(18) };
      rows = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
      rows.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 48));
      rows.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 52));
      content.Controls.Add(rows);
      Controls.Add(content);

      // The tick stops the timer before saving so each burst of edits saves once; for example,
      // three clicks 100 ms apart save once, about 400 ms after the last.
      flush.Tick += delegate { flush.Stop(); save(); };
      // Any edit still waiting on the timer is saved before the window goes away.
      FormClosing += delegate { Flush(); };
      // Rows are built only after the table, the timer tick and the closing handler are in place.
      Rebind();
    }

    internal void Flush()
    {
      // With nothing pending there is no save call; stopping the timer first keeps its tick from
      // saving the same edit a second time.
      if (!flush.Enabled) return;
      flush.Stop();
      save();
    }

    internal void ShowCutWires()
    {
      // Setting Checked raises CheckedChanged, and the flag keeps that from reaching Changed, so
      // reflecting an outside change neither republishes nor saves.
      binding = true;
      if (cut != null) cut.Checked = settings.CutWires;
      binding = false;
    }

    private void Changed()
    {
      if (binding) return;
      // Validation runs first so the values pushed to the statics below, and later saved, are
      // already clamped and have no null guide objects.
      settings.Snapping.Validate();
      CanvasGestures.Snapping = settings.Snapping;
      CanvasGestures.SnapEnabled = settings.SnapAlign;
      CanvasGestures.CutEnabled = settings.CutWires;
      ShelfRuntime.Enabled = settings.WireRelease;
      ShelfRuntime.RefreshToolbar();
      FullNames.Spacing = settings.NameSpacing;
      FullNames.Respace = settings.RespaceNames;
      FullNames.Reach = settings.NameReach;
      // Stop then Start restarts the 400 ms interval, pushing the save back after every edit.
      flush.Stop();
      flush.Start();
    }

    private void Group(string text, Control control)
    {
      // A one-pixel rule spanning both columns goes above every group except the first, which
      // starts at row zero.
      if (rows.RowCount > 0)
      {
        int line = rows.RowCount++;
        rows.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        var rule = new Panel { Height = 1,
          BackColor = Ui.Line, Anchor = AnchorStyles.Left | AnchorStyles.Right,
          Margin = new Padding(0, 10, 0, 6) };
        rows.Controls.Add(rule, 0, line);
        rows.SetColumnSpan(rule, 2);
      }
      Row(text, control, true);
    }

    private void Row(string text, Control control)
    {
      Row(text, control, false);
    }

    private void Row(string text, Control control, bool heading)
    {
      // Each call claims the next row index and adds an AutoSize style so the row fits its tallest
      // control, with the caption in column 0 and the editor in column 1.
      int row = rows.RowCount++;
      rows.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      var caption = new Label
      {
        Text = text, AutoSize = true, Anchor = AnchorStyles.Left,
        Margin = new Padding(0, 8, 12, 8)
      };
      if (heading) { caption.Font = Ui.Heading; caption.ForeColor = Ui.Accent; }
      control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
      control.Margin = new Padding(0, 5, 0, 5);
      rows.Controls.Add(caption, 0, row);
      rows.Controls.Add(control, 1, row);
    }

    private NumericUpDown Number(decimal value, decimal min, decimal max, int decimals,
      System.Action<float> update)
    {
      // Minimum and Maximum are assigned before Value in the initializer, and Value is clamped
      // into that range because NumericUpDown rejects an out-of-range value; a stored 12000
      // against a maximum of 10000 shows 10000. Integer entries step by 1 and decimal ones by 0.5.
      var entry = new NumericUpDown
      {
        Minimum = min, Maximum = max, DecimalPlaces = decimals,
        Value = System.Math.Max(min, System.Math.Min(max, value)),
        Increment = decimals == 0 ? 1 : 0.5m, Width = 85
      };
      // The handler is attached after the initial Value is set, so building the entry calls
      // neither update nor Changed; update receives the value as a float before Changed publishes
      // it.
      entry.ValueChanged += delegate { update((float)entry.Value); Changed(); };
      return entry;
    }

    private CheckBox Toggle(string text, bool value, System.Action<bool> update)
    {
      // Checked is set before the handler is attached, so the initial state does not raise it.
      var box = new CheckBox { Text = text, Checked = value, AutoSize = true };
      box.CheckedChanged += delegate { update(box.Checked); Changed(); };
      return box;
    }

    /// <summary>
    /// Lays out one guide as three rows: an Enabled heading, a strength entry limited to 0 through
    /// MaxStrength, and a style row holding color, width and line style. Every handler writes into
    /// the guide object captured here, so the rows must be rebuilt whenever that object is
    /// replaced.
    /// </summary>
    private void Section(string title, SnapGuideSettings guide)
    {
      var enable = Toggle("Enabled", guide.Enabled, v => guide.Enabled = v);
      Group(title, enable);
      var strength = Number((decimal)guide.Strength, 0, (decimal)SnapGuideSettings.MaxStrength, 0,
        v => guide.Strength = v);
      strength.AccessibleName = title + " snap strength (px)";
      enable.AccessibleName = title;
      Row("Snap strength (px)", strength);

      var style = new FlowLayoutPanel { AutoSize = true, WrapContents = true };
      var color = new Button
      {
        BackColor = System.Drawing.Color.FromArgb(guide.Argb),
        Size = new System.Drawing.Size(32, 26), UseVisualStyleBackColor = false,
        FlatStyle = FlatStyle.Flat, AccessibleName = title + " guide color"
      };
      color.FlatAppearance.BorderColor = Ui.Line;
      tips.SetToolTip(color, "Alignment guide color");
      color.Click += delegate
      {
        // The dialog opens on the current color. Only OK writes the new ARGB, repaints the swatch
        // and calls Changed, and the dialog is disposed either way.
        using (var dialog = new ColorDialog
        {
          Color = System.Drawing.Color.FromArgb(guide.Argb), FullOpen = true
        })
        {
          if (dialog.ShowDialog(this) == DialogResult.OK)
          {
            guide.Argb = dialog.Color.ToArgb();
            color.BackColor = dialog.Color;
            Changed();
          }
        }
      };
      var width = Number((decimal)guide.Width, 0.5m, 6, 1, v => guide.Width = v);
      width.Width = 62;
      width.AccessibleName = title + " guide width (px)";
      tips.SetToolTip(width, "Guide width in screen pixels");
      var dash = new ComboBox
      {
        DropDownStyle = ComboBoxStyle.DropDownList, Width = 92,
        AccessibleName = title + " guide line style"
      };
      dash.Items.AddRange(new object[] { "Solid", "Dashed", "Dotted" });
      // The three items map to Style values 0, 1 and 2 by index, so Style has to be in that range
      // here.
      dash.SelectedIndex = guide.Style;
      dash.SelectedIndexChanged += delegate { guide.Style = dash.SelectedIndex; Changed(); };
      style.Controls.AddRange(new Control[] { color, width, dash });
      Row("Guide style", style);

      // Strength and the style row are enabled only while the guide is enabled; the direct call
      // sets the initial state, because the handler fires only on later changes.
      System.Action sync = delegate { strength.Enabled = style.Enabled = enable.Checked; };
      enable.CheckedChanged += delegate { sync(); };
      sync();
    }

    /// <summary>
    /// Removes and disposes every control in the table, then rebuilds all rows from the current
    /// settings. This runs with binding set and layout suspended, so the rebuild neither triggers
    /// Changed nor lays out the table once per row.
    /// </summary>
    private void Rebind()
    {
      binding = true;
      rows.SuspendLayout();
      // Removing index 0 until the collection is empty works because each removal shifts the
      // remaining controls down.
      while (rows.Controls.Count > 0)
      {
        Control control = rows.Controls[0];
        rows.Controls.Remove(control);
        control.Dispose();
      }
      rows.RowStyles.Clear();
      rows.RowCount = 0;
      var defaults = new Button { Text = "Restore defaults", AutoSize = true };
      defaults.Click += delegate
      {
        // Only the snapping values and SnapAlign are reset; the other settings stay as they are.
        // Rebind is needed because the Section handlers still hold the old guide objects, and
        // Changed runs after it because Rebind ends with binding cleared.
        settings.Snapping = new SnapSettings();
        settings.SnapAlign = true;
        Rebind(); Changed();
      };
      Group("Snapping", defaults);
      Group("Snap components", Toggle("Enabled", settings.SnapAlign,
        v => settings.SnapAlign = v));
      // This lambda reads settings.Snapping each time it runs rather than capturing the object
      // once.
      Row("Search radius (px)", Number((decimal)settings.Snapping.Radius, 0,
        (decimal)SnapSettings.MaxRadius, 0, v => settings.Snapping.Radius = v));
      Section("Component edges", settings.Snapping.Edges);
      Section("Component centers", settings.Snapping.Centers);
      Section("Connected wires", settings.Snapping.Wires);
      Group("Snap groups to groups", Toggle("Enabled", settings.Snapping.Groups.Enabled,
        v => settings.Snapping.Groups.Enabled = v));
      Row("Group search radius (px)", Number((decimal)settings.Snapping.Groups.Radius, 0,
        (decimal)SnapSettings.MaxRadius, 0, v => settings.Snapping.Groups.Radius = v));
      Section("Group edges", settings.Snapping.Groups.Edges);
      Section("Group center axes", settings.Snapping.Groups.Centers);
      Group("Favorites", Toggle("Open on wire release", settings.WireRelease,
        v => settings.WireRelease = v));

      // Stored in cut so that ShowCutWires can reach this box.
      cut = Toggle("Ctrl + left drag", settings.CutWires, v => settings.CutWires = v);
      Group("Cut wires", cut);

      var respace = Toggle("Keep the spacing", settings.RespaceNames,
        v => settings.RespaceNames = v);
      tips.SetToolTip(respace, "When Jalvolix's own Draw full names button is switched, preserve "
        + "the original wire order and heights, keep useful gaps and make room for wider "
        + "components. Switching back restores the previous layout if you have not edited it. "
        + "Off, only the names change. Grasshopper's Display / Draw Full Names is left as "
        + "Grasshopper made it: it only renames.");
      Group("Draw Full Names", respace);
      var spacing = Number((decimal)settings.NameSpacing, 0, 400, 0,
        v => settings.NameSpacing = v);
      spacing.AccessibleName = "Spacing between components (px)";
      tips.SetToolTip(spacing, "Minimum horizontal gap between side-by-side wired "
        + "components after resizing, in canvas units. Existing gaps guide the layout "
        + "while avoidable extra space between working sets is reduced. Tidy uses this as "
        + "its target gap.");
      Row("Spacing between components (px)", spacing);
      var reach = Number((decimal)settings.NameReach, 100, 20000, 0,
        v => settings.NameReach = v);
      reach.AccessibleName = "Nearby branch following distance (px)";
      tips.SetToolTip(reach, "Controls which branches are treated as nearby. Neighbouring "
        + "working sets can move together to reduce excess gaps, while all wire directions "
        + "and group outlines remain protected.");
      Row("Nearby branch following distance (px)", reach);

      var tidy = new Button { Text = "Tidy the spacing now", AutoSize = true };
      // Runs the tidy command directly; it changes no setting, so it does not call Changed.
      tidy.Click += delegate { ShelfRuntime.RunCommand("tidy"); };
      tips.SetToolTip(tidy, "Compact wired components to the chosen spacing "
        + "without switching names. Applies to the selection, or everything when fewer than "
        + "two objects are selected. One Ctrl+Z undoes it.");
      Row("Without switching names", tidy);

      var note = new Label
      {
        AutoSize = true, MaximumSize = new System.Drawing.Size(490, 0),
        Margin = new Padding(0, 16, 0, 4), ForeColor = Ui.Muted,
        Text = "Strength and radius use screen pixels at every zoom. Group snapping is "
          + "independent of component snapping and uses only other group outlines and "
          + "center axes. Wire snapping aligns connected ports horizontally and wins over "
          + "edges and centres whenever a wire is within its strength, three times "
          + "theirs by default. Guide colors do not change Grasshopper wire colors. "
          + "Jalvolix's Draw full names button moves objects horizontally, preserving wire "
          + "direction, useful gaps and separate group outlines; Grasshopper's own "
          + "Display / Draw Full Names only renames. Short branches may follow a nearby "
          + "recipient, while every connected input "
          + "remains on its original side. Switching back restores the previous layout "
          + "when its objects, wiring and positions have not been edited. "
          + "Tidy the spacing now is a separate command for compacting a loose layout. "
          + "Changes are saved immediately."
      };
      // The note gets a row of its own after all the groups and spans both columns.
      int notice = rows.RowCount++;
      rows.Controls.Add(note, 0, notice);
      rows.SetColumnSpan(note, 2);
      // Passing true lays out all the added rows in one pass.
      rows.ResumeLayout(true);
      binding = false;
    }

    protected override void Dispose(bool disposing)
    {
      // Flush runs before the timer is disposed, so a pending edit is still saved.
      if (disposing) { Flush(); flush.Dispose(); tips.Dispose(); }
      base.Dispose(disposing);
    }
  }
}
