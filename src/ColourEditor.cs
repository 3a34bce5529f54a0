/*
 * Offers two dialogs for entering colours. Edit shows a modal form for one ColourEntry. Its hex
 * box, opacity spinner and system colour picker all share a local colour value, so an edit in one
 * control refreshes the others. A quiet flag stops those refreshes from firing the handlers again.
 * The entry is written only when the dialog closes with OK. PasteColours reparses its text on
 * every change and previews the result as a gradient. After OK the caller reads Colours,
 * AsGradient and EntryName.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Jalvolix {
  // One colour: its swatch, its hex and its opacity.
  static class ColourEditor {
    /// <summary>
    /// Returns true and updates the entry only on OK. When named is false the name row is left out
    /// and the entry's name becomes the title.
    /// </summary>
    internal static bool Edit(IWin32Window owner, ColourEntry entry, bool named = true) {
      using (var dialog = new Form()) {
        // The dialog is 170 pixels tall instead of 210 without the name row.
        Ui.Style(dialog, named ? "Colour" : entry.Name, new Size(420, named ? 210 : 170));
        dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
        var colour = entry.Colour;
        var name = new TextBox { Text = entry.Name, MaxLength = 80, Width = 260 };
        var hex = new TextBox { Text = ColourText.Hex(colour), Width = 120 };
        // Converts alpha to a percentage: an alpha of 128 gives 128 / 2.55 ≈ 50.2, which rounds to
        // 50, and 255 gives 100.
        var opacity = new NumericUpDown { Minimum = 0, Maximum = 100, Value = (decimal)Math.Round(colour.A / 2.55), Width = 60 };
        // The swatch is forced opaque, so it shows the hue whatever the opacity.
        var preview = new Panel { Width = 60, Height = 26, BorderStyle = BorderStyle.FixedSingle, BackColor = Color.FromArgb(255, colour) };
        // Set while code writes into the controls, so their change handlers skip reparsing and
        // don't overwrite colour with a half-updated value.
        bool quiet = false;
        Action show = () => { quiet = true; hex.Text = ColourText.Hex(colour); preview.BackColor = Color.FromArgb(255, colour); opacity.Value = (decimal)Math.Round(colour.A / 2.55); quiet = false; };

        // The system dialog picks only RGB; the colour's existing alpha is carried over.
        var pick = Ui.Button("Pick…", () => { using (var dlg = new ColorDialog { Color = Color.FromArgb(255, colour), FullOpen = true, AnyColor = true })
          if (dlg.ShowDialog(dialog) == DialogResult.OK) { colour = Color.FromArgb(colour.A, dlg.Color); show(); } });
        hex.TextChanged += delegate {
          if (quiet) return;
          var parsed = ColourText.Parse(hex.Text);
          // Only the first parsed colour is used. Unparseable text leaves colour as the last valid
          // value, which is what OK saves. The parsed colour may carry its own alpha, so the
          // spinner is refreshed.
          if (parsed.Count > 0) { colour = parsed[0]; preview.BackColor = Color.FromArgb(255, colour); quiet = true; opacity.Value = (decimal)Math.Round(colour.A / 2.55); quiet = false; }
        };
        opacity.ValueChanged += delegate {
          if (quiet) return;
          // Converts the percentage back to alpha: 50% gives 127.5, which rounds to 128, so alpha
          // 128 survives the round trip.
          colour = Color.FromArgb((int)Math.Round((double)opacity.Value * 2.55), colour);
          quiet = true; hex.Text = ColourText.Hex(colour); quiet = false;
        };

        var form = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(14, 12, 14, 0) };
        form.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80));
        form.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        int row = 0;
        // The row counter only advances when the name row is added, so colour and opacity move up
        // a row without it.
        if (named) { form.Controls.Add(new Label { Text = "Name", AutoSize = true, Margin = new Padding(0, 6, 0, 0) }, 0, row); form.Controls.Add(name, 1, row++); }
        var pickRow = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
        pickRow.Controls.Add(preview); pickRow.Controls.Add(hex); pickRow.Controls.Add(pick);
        form.Controls.Add(new Label { Text = "Colour", AutoSize = true, Margin = new Padding(0, 10, 0, 0) }, 0, row);
        form.Controls.Add(pickRow, 1, row++);
        var opacityRow = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
        opacityRow.Controls.Add(opacity); opacityRow.Controls.Add(new Label { Text = "%", AutoSize = true, Margin = new Padding(4, 6, 0, 0) });
        form.Controls.Add(new Label { Text = "Opacity", AutoSize = true, Margin = new Padding(0, 6, 0, 0) }, 0, row);
        form.Controls.Add(opacityRow, 1, row);

        var ok = Ui.Button("OK", () => dialog.DialogResult = DialogResult.OK, true);
        var no = Ui.Button("Cancel", () => dialog.DialogResult = DialogResult.Cancel);
        var bar = Ui.Bar(ok, no); bar.Dock = DockStyle.Bottom;
        dialog.Controls.Add(form); dialog.Controls.Add(bar);
        dialog.AcceptButton = ok; dialog.CancelButton = no;
        // Focus starts in the first editable box with its text selected, ready to be overwritten.
        dialog.Shown += delegate { if (named) { name.Focus(); name.SelectAll(); } else { hex.Focus(); hex.SelectAll(); } };
        if (dialog.ShowDialog(owner) != DialogResult.OK) return false;
        // A blank or all-space name falls back to the colour's hex text.
        if (named) entry.Name = name.Text.Trim().Length == 0 ? ColourText.Hex(colour) : name.Text.Trim();
        entry.Colour = colour;
        return true;
      }
    }
  }

  // Pasting colours in many forms, one or many, with a live preview.
  sealed class PasteColours : Form {
    readonly TextBox text = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Font = new Font("Consolas", 9f), AcceptsReturn = true };
    readonly TextBox name = new TextBox { Width = 260, Text = "Pasted" };
    readonly Panel preview = new Panel { Dock = DockStyle.Top, Height = 30 };
    readonly Label found = new Label { AutoSize = true, ForeColor = Ui.Muted, Margin = new Padding(8, 8, 0, 0) };
    /// <summary>
    /// Replaced with a fresh parse on every text change.
    /// </summary>
    internal List<Color> Colours = new List<Color>();
    internal bool AsGradient;
    internal string EntryName { get { return name.Text.Trim().Length == 0 ? "Pasted" : name.Text.Trim(); } }

    /// <summary>
    /// gradientFirst goes to the gradient button and its negation to the colours button, so exactly
    /// one of them gets that flag.
    /// </summary>
    internal PasteColours(bool gradientFirst) {
      Ui.Style(this, "Paste colours", new Size(560, 440));
      FormBorderStyle = FormBorderStyle.Sizable;
      var help = new Label {
        Dock = DockStyle.Top, Height = 48, ForeColor = Ui.Muted,
        Text = "Paste colours in any of these forms, one or several per line: #C4402A, 196,64,42, 196,64,42 (128), (196, 64, 42), rgb(196, 64, 42), Color (R:196, G:64, B:42), 0.77, 0.25, 0.16 or a colour name."
      };
      preview.Paint += delegate(object sender, PaintEventArgs e) {
        if (Colours.Count == 0) return;
        // Draws the parsed list as a gradient built from the colours; nothing is drawn when there
        // are none.
        ColourImages.Draw(e.Graphics, GradientMath.FromColours("", Colours, ""), new Rectangle(0, 4, preview.Width - 1, 22));
      };
      text.TextChanged += delegate {
        Colours = ColourText.Parse(text.Text);
        found.Text = Colours.Count == 1 ? "1 colour" : Colours.Count + " colours";
        preview.Invalidate();
      };
      var naming = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(10, 6, 10, 0) };
      naming.Controls.Add(new Label { Text = "Name", AutoSize = true, Margin = new Padding(0, 6, 6, 0) });
      naming.Controls.Add(name); naming.Controls.Add(found);
      var addG = Ui.Button("Add as a gradient", () => {
        // A gradient needs at least two colours; otherwise the notice replaces the count until the
        // next edit.
        if (Colours.Count >= 2) { AsGradient = true; DialogResult = DialogResult.OK; }
        else found.Text = "A gradient needs two colours or more.";
      }, gradientFirst);
      // With no colours this button does nothing and shows no message.
      var addC = Ui.Button("Add as colours", () => { if (Colours.Count >= 1) { AsGradient = false; DialogResult = DialogResult.OK; } }, !gradientFirst);
      var bar = Ui.Bar(addG, addC, Ui.Button("Cancel", () => DialogResult = DialogResult.Cancel));
      bar.Dock = DockStyle.Bottom;
      var middle = new Panel { Dock = DockStyle.Fill, Padding = new Padding(10, 4, 10, 4) };
      middle.Controls.Add(text); middle.Controls.Add(preview);
      Controls.Add(middle); Controls.Add(help); Controls.Add(naming); Controls.Add(bar);

      // Start from what's already on the clipboard, if it holds colours.
      try { if (Clipboard.ContainsText()) { string copied = Clipboard.GetText(); if (ColourText.Parse(copied).Count > 0) text.Text = copied; } } catch { }
      Shown += delegate { text.Focus(); };
    }
  }
}
