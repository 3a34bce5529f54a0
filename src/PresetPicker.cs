/*
 * Shows the presets from ColourPresets.All in a modal list, each row drawn with a swatch and its
 * name. The list is narrowed as the filter text changes. Take copies the selected presets into
 * Chosen and closes with OK if any are selected; Close cancels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Jalvolix {
  sealed class PresetPicker : Form {
    /// <summary>
    /// MultiExtended allows Ctrl and Shift selection of several presets.
    /// </summary>
    readonly ListBox list = new ListBox { Dock = DockStyle.Fill, DrawMode = DrawMode.OwnerDrawFixed, ItemHeight = 30, IntegralHeight = false, SelectionMode = SelectionMode.MultiExtended };
    readonly TextBox filter = new SearchBox { Hint = "Filter presets…", Dock = DockStyle.Top };
    internal List<GradientEntry> Chosen = new List<GradientEntry>();

    internal PresetPicker() {
      Ui.Style(this, "Gradient presets", new Size(470, 560));
      FormBorderStyle = FormBorderStyle.Sizable;
      list.DrawItem += delegate(object sender, DrawItemEventArgs e) {
        // A negative index can arrive when there are no items to draw.
        if (e.Index < 0) return;
        var g = (GradientEntry)list.Items[e.Index];
        using (var brush = new SolidBrush((e.State & DrawItemState.Selected) != 0 ? Ui.Selection : Ui.Surface)) e.Graphics.FillRectangle(brush, e.Bounds);
        // A 150-pixel swatch on the left, with the name starting at 170 and trimmed with an
        // ellipsis.
        ColourImages.Draw(e.Graphics, g, new Rectangle(e.Bounds.X + 10, e.Bounds.Y + 6, 150, e.Bounds.Height - 12));
        TextRenderer.DrawText(e.Graphics, g.Name, list.Font, new Rectangle(e.Bounds.X + 170, e.Bounds.Y, e.Bounds.Width - 170, e.Bounds.Height),
          Ui.Ink, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
      };
      list.DoubleClick += delegate { Take(); };
      filter.TextChanged += delegate { Fill(); };
      var add = Ui.Button("Add to library", Take, true);
      var bar = Ui.Bar(add, Ui.Button("Close", () => DialogResult = DialogResult.Cancel));
      bar.Dock = DockStyle.Bottom;
      var hint = new WrapLabel { Dock = DockStyle.Bottom, Height = 36, ForeColor = Ui.Muted, Text = "Ctrl or Shift + click to choose several. Double-click adds one." };
      var middle = new Panel { Dock = DockStyle.Fill, Padding = new Padding(10) };
      middle.Controls.Add(list); middle.Controls.Add(filter);
      Controls.Add(middle); Controls.Add(hint); Controls.Add(bar);
      AcceptButton = add;
      Fill();
    }

    void Fill() {
      string term = filter.Text.Trim();
      list.BeginUpdate();
      list.Items.Clear();
      // Matches the term anywhere in the name or Source, ignoring case; an empty term shows every
      // preset. Refilling drops the current selection.
      list.Items.AddRange(ColourPresets.All.Where(g => term.Length == 0 || (g.Name + " " + g.Source).IndexOf(term, StringComparison.CurrentCultureIgnoreCase) >= 0).ToArray());
      list.EndUpdate();
    }

    /// <summary>
    /// Chosen is replaced even when empty, but the dialog stays open unless something is selected.
    /// </summary>
    void Take() { Chosen = list.SelectedItems.OfType<GradientEntry>().ToList(); if (Chosen.Count > 0) DialogResult = DialogResult.OK; }
  }
}
