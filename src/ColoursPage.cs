/*
 * A settings tab that keeps two owner-drawn, multi-select lists in step with ColourBook.Library,
 * one for colours and one for gradients, shown one at a time through View. Each row stands at the
 * same position as its entry in the library list, because Refill copies the lists in order, so
 * every action works by index: it changes the library list, then passes the affected indices to
 * Saved, which saves, reselects those rows and reports through the say callback. Gradient edits go
 * through a dialog on a copy, and paste, presets and import append to the end of the library lists
 * before saving.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;

namespace Jalvolix
{
    /// <summary>
    /// The Colours tab: the colour library's colours and gradients, one view at a time, with the
    /// editors that fill it. Every change is saved at once through ColourBook.Save, and the lists
    /// are refilled from ColourBook.Changed, so a colour saved from a canvas menu shows here too.
    /// </summary>
    internal sealed class ColoursPage : Panel
    {
        private readonly RadioButton colourView = new RadioButton { Text = "Colours", AutoSize = true, Checked = true };
        private readonly RadioButton gradientView = new RadioButton { Text = "Gradients", AutoSize = true };
        /// <summary>
        /// Colour rows are 26 pixels high and gradient rows 30, giving the wider gradient strip a
        /// little more room.
        /// </summary>
        private readonly DragList colours = List(26, "Colours of the library");
        private readonly DragList gradients = List(30, "Gradients of the library");
        private readonly Panel colourPanel = new Panel { Dock = DockStyle.Fill };
        private readonly Panel gradientPanel = new Panel { Dock = DockStyle.Fill, Visible = false };
        /// <summary>
        /// Receives each status message, such as "Added 3 colours.", for whatever hosts the page to
        /// show.
        /// </summary>
        private readonly Action<string> say;

        internal ColoursPage(Action<string> say)
        {
            this.say = say;
            BackColor = Ui.Paper;
            Padding = new Padding(10);

            colours.DrawItem += DrawColour;
            gradients.DrawItem += DrawGradient;
            // Double-click and the keys below reach the same edit action as the Edit… button.
            colours.DoubleClick += delegate { Ui.Safe(EditColour); };
            gradients.DoubleClick += delegate { Ui.Safe(EditGradient); };
            colours.KeyDown += delegate(object sender, KeyEventArgs e) { Keyed(e, EditColour); };
            gradients.KeyDown += delegate(object sender, KeyEventArgs e) { Keyed(e, EditGradient); };
            // The callback receives the indices being dragged and the drop position, and reorders
            // the library list itself, not just the rows.
            new ListDrag(colours, (moved, at) => Moved(colours, ColourBook.Library.Colours, moved, at));
            new ListDrag(gradients, (moved, at) => Moved(gradients, ColourBook.Library.Gradients, moved, at));

            Fill(colourPanel, colours,
                Ui.Button("Add…", AddColour, true), Ui.Button("Edit…", EditColour), Ui.Button("Paste…", () => Paste(false)),
                Ui.Button("Import…", Import), Ui.Button("Delete", Delete), Ui.Button("Insert swatch", Insert));
            Fill(gradientPanel, gradients,
                Ui.Button("New…", NewGradient, true), Ui.Button("Edit…", EditGradient), Ui.Button("Paste…", () => Paste(true)),
                Ui.Button("Presets…", Presets), Ui.Button("Import…", Import), Ui.Button("Delete", Delete),
                Ui.Button("Insert gradient", Insert), Ui.Button("Insert colours", InsertColours));

            var views = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(0, 0, 0, 6) };
            views.Controls.Add(colourView);
            views.Controls.Add(gradientView);
            // Only one handler is needed: radio buttons in one container uncheck each other, so
            // gradientView's CheckedChanged fires on every switch either way.
            gradientView.CheckedChanged += delegate { View = gradientView.Checked ? 1 : 0; };
            Controls.Add(gradientPanel);
            Controls.Add(colourPanel);
            // The top strip is added last so it is docked first and keeps the top edge; the two
            // Fill panels share what is left, with only one visible.
            Controls.Add(views);

            ColourBook.Changed += Refill;
            // Removing the handler on dispose keeps a library change from calling Refill on a page
            // that no longer exists.
            Disposed += delegate { ColourBook.Changed -= Refill; };
            Refill();
        }

        /// <summary>0 shows the colours, 1 the gradients, as the canvas menus ask for.</summary>
        internal int View
        {
            get { return gradientPanel.Visible ? 1 : 0; }
            set
            {
                // Any value other than 1 shows the colours, so 0 and, say, 2 give the same view.
                gradientView.Checked = value == 1;
                colourView.Checked = value != 1;
                gradientPanel.Visible = value == 1;
                colourPanel.Visible = value != 1;
            }
        }

        /// <summary>
        /// The list of the view on screen, which Delete and Import act on.
        /// </summary>
        private DragList Shown => View == 1 ? gradients : colours;

        /// <summary>
        /// OwnerDrawFixed makes every row ItemHeight tall and painted by DrawItem; IntegralHeight
        /// off lets a docked list fill its space without shrinking to whole rows; MultiExtended
        /// allows the Shift and Ctrl selections that Delete and dragging act on.
        /// </summary>
        private static DragList List(int height, string name) => new DragList
        {
            Dock = DockStyle.Fill, DrawMode = DrawMode.OwnerDrawFixed, ItemHeight = height, IntegralHeight = false,
            SelectionMode = SelectionMode.MultiExtended, BackColor = Ui.Surface, ForeColor = Ui.Ink, AccessibleName = name,
        };

        private static void Fill(Panel panel, DragList list, params Control[] buttons)
        {
            // The button bar is added after the list so it is docked first along the bottom and
            // the list fills the rest.
            var bar = Ui.Bar(buttons);
            bar.Dock = DockStyle.Bottom;
            bar.Padding = new Padding(0, 8, 0, 0);
            panel.Controls.Add(list);
            panel.Controls.Add(bar);
        }

        private void Keyed(KeyEventArgs e, Action edit)
        {
            // Only Delete and Return are taken; any other key returns before Handled is set, so
            // the list keeps its own arrow and letter keys.
            if (e.KeyCode == Keys.Delete) Ui.Safe(Delete);
            else if (e.KeyCode == Keys.Return) Ui.Safe(edit);
            else return;
            e.Handled = true;
        }

        /// <summary>
        /// Refills both lists from the library, keeping the selection by position, since an edit
        /// or a save elsewhere replaces what the rows show but rarely where they are.
        /// </summary>
        private void Refill()
        {
            Refill(colours, ColourBook.Library.Colours);
            Refill(gradients, ColourBook.Library.Gradients);
        }

        private static void Refill(DragList list, IEnumerable<object> items)
        {
            // Positions are read before the clear, and only those still inside the new list come
            // back: with rows 2 and 5 selected and four entries left, only row 2 is selected
            // again.
            var selected = list.SelectedIndices.Cast<int>().ToList();
            // BeginUpdate holds off repainting until every row is back, so the list does not
            // flicker once per entry.
            list.BeginUpdate();
            list.Items.Clear();
            list.Items.AddRange(items.ToArray());
            foreach (int i in selected.Where(i => i < list.Items.Count)) list.SetSelected(i, true);
            list.EndUpdate();
        }

        private void DrawColour(object sender, DrawItemEventArgs e)
        {
            // The list can ask to draw an index of -1, for instance while it has no rows; such a
            // call paints nothing.
            if (e.Index < 0 || e.Index >= colours.Items.Count) return;
            var entry = (ColourEntry)colours.Items[e.Index];
            Row(e, entry.Name, ColourText.Hex(entry.Colour), 40, box =>
            {
                // The checker goes under the fill so a see-through colour shows as such instead of
                // looking darker.
                ColourImages.Checker(e.Graphics, box);
                using (var fill = new SolidBrush(entry.Colour)) e.Graphics.FillRectangle(fill, box);
            });
        }

        private void DrawGradient(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= gradients.Items.Count) return;
            var entry = (GradientEntry)gradients.Items[e.Index];
            Row(e, entry.Title, entry.Stops.Count + " stops", 150, box => ColourImages.Draw(e.Graphics, entry, box));
        }

        /// <summary>A row: its preview on the left, the name after it and a muted note at the right.</summary>
        private void Row(DrawItemEventArgs e, string name, string note, int width, Action<Rectangle> preview)
        {
            // Selected rows get the selection colour behind the preview and text; the rest use the
            // plain surface colour.
            bool chosen = (e.State & DrawItemState.Selected) != 0;
            using (var back = new SolidBrush(chosen ? Ui.Selection : Ui.Surface)) e.Graphics.FillRectangle(back, e.Bounds);
            preview(new Rectangle(e.Bounds.X + 8, e.Bounds.Y + 4, width, e.Bounds.Height - 8));
            // With a 40-pixel preview the name starts 58 pixels in, after the 8-pixel margin, the
            // preview and a 10-pixel gap, and is cut with an ellipsis; the note gets an 80-pixel
            // box ending 6 pixels from the right edge.
            var text = new Rectangle(e.Bounds.X + width + 18, e.Bounds.Y, e.Bounds.Width - width - 100, e.Bounds.Height);
            TextRenderer.DrawText(e.Graphics, name, Font, text, Ui.Ink, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
            TextRenderer.DrawText(e.Graphics, note, Font, new Rectangle(e.Bounds.Right - 86, e.Bounds.Y, 80, e.Bounds.Height), Ui.Muted,
                TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
        }

        /// <summary>
        /// The first selected entry, or null when nothing is selected, which the edit and insert
        /// actions check before doing anything.
        /// </summary>
        private ColourEntry ChosenColour => colours.SelectedItems.OfType<ColourEntry>().FirstOrDefault();
        private GradientEntry ChosenGradient => gradients.SelectedItems.OfType<GradientEntry>().FirstOrDefault();

        /// <summary>Saves, then selects the rows just added or moved so the user sees where they went.</summary>
        private void Saved(DragList list, IEnumerable<int> rows, string said)
        {
            ColourBook.Save();
            list.ClearSelected();
            // Indices outside the list's current rows are skipped instead of failing, so a stale
            // or -1 index selects nothing.
            foreach (int i in rows.Where(i => i >= 0 && i < list.Items.Count)) list.SetSelected(i, true);
            say(said);
        }

        private void AddColour()
        {
            var chosen = ChosenColour;
            // A new colour starts from the selected one, or mid grey, and is added only if the
            // editor returns true.
            var entry = new ColourEntry { Colour = chosen != null ? chosen.Colour : Color.FromArgb(128, 128, 128) };
            if (!ColourEditor.Edit(FindForm(), entry)) return;
            ColourBook.Library.Colours.Add(entry);
            // New entries are appended, so the last index is where the row lands.
            Saved(colours, new[] { ColourBook.Library.Colours.Count - 1 }, "Added «" + entry.Name + "».");
        }

        private void EditColour()
        {
            var entry = ChosenColour;
            if (entry == null || !ColourEditor.Edit(FindForm(), entry)) return;
            // The editor changed the library's own entry, so IndexOf finds its row for
            // reselection.
            Saved(colours, new[] { ColourBook.Library.Colours.IndexOf(entry) }, "Changed «" + entry.Name + "».");
        }

        private void NewGradient()
        {
            // A new gradient starts as two stops, white at 0 and coral at 1, so the editor always
            // has both ends to work on.
            var entry = new GradientEntry { Name = "Gradient", Source = "Custom" };
            entry.Stops.Add(new GradientStop { Position = 0, Colour = Color.White });
            entry.Stops.Add(new GradientStop { Position = 1, Colour = Brand.Coral });
            if (!EditGradient(FindForm(), entry)) return;
            ColourBook.Library.Gradients.Add(entry);
            Saved(gradients, new[] { ColourBook.Library.Gradients.Count - 1 }, "Added «" + entry.Name + "».");
        }

        private void EditGradient()
        {
            var entry = ChosenGradient;
            if (entry == null || !EditGradient(FindForm(), entry)) return;
            Saved(gradients, new[] { ColourBook.Library.Gradients.IndexOf(entry) }, "Changed «" + entry.Name + "».");
        }

        /// <summary>
        /// Edits a copy, so Cancel leaves the library's gradient as it was even after stops were
        /// dragged; OK takes the copy's name, blend and stops.
        /// </summary>
        private static bool EditGradient(IWin32Window owner, GradientEntry gradient)
        {
            // Every control below works on the copy; the gradient passed in changes only after OK.
            var copy = gradient.Copy();
            using (var dialog = new Form())
            {
                Ui.Style(dialog, "Gradient", new Size(540, 230));
                var name = new TextBox { Text = copy.Name, MaxLength = 80, Width = 260 };
                var editor = new GradientEditor { Gradient = copy, Dock = DockStyle.Fill };
                var linear = new CheckBox { Text = "Linear blend", AutoSize = true, Checked = copy.Linear, Margin = new Padding(12, 6, 0, 0) };
                // The blend drawn by the editor depends on Linear, so it is repainted at once.
                linear.CheckedChanged += delegate { copy.Linear = linear.Checked; editor.Invalidate(); };
                var top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(10, 10, 10, 4) };
                top.Controls.Add(new Label { Text = "Name", AutoSize = true, Margin = new Padding(0, 6, 6, 0) });
                top.Controls.Add(name);
                top.Controls.Add(linear);
                var middle = new Panel { Dock = DockStyle.Fill, Padding = new Padding(10, 4, 10, 0) };
                middle.Controls.Add(editor);
                var tools = Ui.Bar(
                    Ui.Button("Colour…", editor.PickColour),
                    Ui.Button("Reverse", () => { GradientMath.Reverse(copy); editor.Settle(); }),
                    Ui.Button("Even", () => { GradientMath.Even(copy); editor.Settle(); }));
                tools.Dock = DockStyle.Bottom;
                var ok = Ui.Button("OK", () => dialog.DialogResult = DialogResult.OK, true);
                var no = Ui.Button("Cancel", () => dialog.DialogResult = DialogResult.Cancel);
                var bar = Ui.Bar(ok, no);
                bar.Dock = DockStyle.Bottom;
                dialog.Controls.Add(middle);
                dialog.Controls.Add(top);
                dialog.Controls.Add(tools);
                dialog.Controls.Add(bar);
                // Enter chooses OK and Escape chooses Cancel, like the buttons.
                dialog.AcceptButton = ok;
                dialog.CancelButton = no;
                if (dialog.ShowDialog(owner) != DialogResult.OK) return false;
                // A blank or all-space name keeps the old name instead of leaving the gradient
                // unnamed.
                gradient.Name = name.Text.Trim().Length == 0 ? gradient.Name : name.Text.Trim();
                gradient.Linear = copy.Linear;
                // The gradient takes the copy's stop list itself, so the two share it from here
                // on.
                gradient.Stops = copy.Stops;
                return true;
            }
        }

        /// <summary>One gradient, or as many colours as were pasted, named after the dialog's name.</summary>
        private void Paste(bool gradientFirst)
        {
            using (var paste = new PasteColours(gradientFirst))
            {
                if (paste.ShowDialog(FindForm()) != DialogResult.OK) return;
                var library = ColourBook.Library;
                // As a gradient, every pasted colour becomes a stop of a single new entry, and the
                // view moves to the gradients so it can be seen.
                if (paste.AsGradient)
                {
                    library.Gradients.Add(GradientMath.FromColours(paste.EntryName, paste.Colours, "Pasted"));
                    View = 1;
                    Saved(gradients, new[] { library.Gradients.Count - 1 }, "Added the gradient «" + paste.EntryName + "».");
                    return;
                }
                // The count before adding is the index of the first new row, so the range below
                // selects exactly the pasted colours.
                int first = library.Colours.Count;
                // A single colour takes the name as typed; several are numbered, so "Sea" with
                // three colours gives "Sea 1", "Sea 2" and "Sea 3".
                for (int i = 0; i < paste.Colours.Count; i++)
                    library.Colours.Add(new ColourEntry
                    {
                        Name = paste.Colours.Count == 1 ? paste.EntryName : paste.EntryName + " " + (i + 1),
                        Argb = paste.Colours[i].ToArgb(),
                    });
                View = 0;
                Saved(colours, Enumerable.Range(first, paste.Colours.Count), "Added " + paste.Colours.Count + " colours.");
            }
        }

        /// <summary>The presets are shared by every caller, so the library takes copies of them.</summary>
        private void Presets()
        {
            using (var picker = new PresetPicker())
            {
                if (picker.ShowDialog(FindForm()) != DialogResult.OK) return;
                // As with paste, the old count marks where the new copies begin.
                int first = ColourBook.Library.Gradients.Count;
                ColourBook.Library.Gradients.AddRange(picker.Chosen.Select(g => g.Copy()));
                Saved(gradients, Enumerable.Range(first, picker.Chosen.Count), "Added " + picker.Chosen.Count + " presets.");
            }
        }

        private void Import()
        {
            using (var open = new OpenFileDialog { Title = "Import a palette", Filter = "Palettes (*.json;*.txt)|*.json;*.txt|All files (*.*)|*.*" })
                if (open.ShowDialog(FindForm()) == DialogResult.OK) Import(open.FileName);
        }

        /// <summary>
        /// Merges what a palette file holds into the library, whatever the file's shape; a file
        /// with no colour in it is reported rather than saved.
        /// </summary>
        internal void Import(string file)
        {
            // A file with nothing readable throws before the library is touched, so no empty
            // import is saved.
            var read = ColourFiles.Read(File.ReadAllBytes(file), file);
            if (read.Colours.Count + read.Gradients.Count == 0)
                throw new InvalidDataException("There are no colours in " + Path.GetFileName(file) + ".");
            var library = ColourBook.Library;
            int firstColour = library.Colours.Count, firstGradient = library.Gradients.Count;
            library.Colours.AddRange(read.Colours);
            library.Gradients.AddRange(read.Gradients);
            // Colours win when a file has both: three colours and two gradients show the colour
            // view with those three rows selected, while the gradients are still added.
            View = read.Colours.Count > 0 ? 0 : 1;
            Saved(Shown, Enumerable.Range(View == 1 ? firstGradient : firstColour, View == 1 ? read.Gradients.Count : read.Colours.Count),
                "Imported " + read.Colours.Count + " colours and " + read.Gradients.Count + " gradients from " + Path.GetFileName(file) + ".");
        }

        private void Delete()
        {
            var list = Shown;
            // Rows are removed from the highest index down, so each removal leaves the indices
            // still to come in place: deleting 1 and 3 removes 3 first, and 1 still names the same
            // entry.
            var rows = list.SelectedIndices.Cast<int>().OrderByDescending(i => i).ToList();
            if (rows.Count == 0) return;
            foreach (int i in rows)
            {
                if (list == colours) ColourBook.Library.Colours.RemoveAt(i);
                else ColourBook.Library.Gradients.RemoveAt(i);
            }
            // The count still includes the deleted rows at this point, so subtracting them gives
            // the last row left; with five rows, deleting 1 and 3 selects row 1, while deleting 3
            // and 4 selects row 2, the new last row.
            Saved(list, new[] { Math.Min(rows.Last(), list.Items.Count - rows.Count - 1) }, "Deleted " + rows.Count + ".");
        }

        private void Moved<T>(DragList list, List<T> items, List<int> moved, int at)
        {
            // The index Carry returns is taken as the first of the moved rows, which then fill
            // moved.Count rows from there.
            Saved(list, Enumerable.Range(ListDrag.Carry(items, moved, at), moved.Count), "Moved " + moved.Count + ".");
        }

        /// <summary>A swatch for the chosen colour, or a gradient control for the chosen gradient, at the middle of the view.</summary>
        private void Insert()
        {
            var canvas = Instances.ActiveCanvas;
            // The insert button follows the view on screen: a gradient control in the gradient
            // view, a swatch in the colour view.
            if (View == 1)
            {
                var gradient = ChosenGradient;
                if (gradient != null) ColourCanvas.InsertGradient(canvas, gradient);
                else say("Choose a gradient to insert.");
                return;
            }
            var colour = ChosenColour;
            if (colour != null) ColourCanvas.InsertSwatch(canvas, colour.Colour, colour.Name);
            else say("Choose a colour to insert.");
        }

        /// <summary>The chosen gradient's own stops as a colour parameter.</summary>
        private void InsertColours()
        {
            var gradient = ChosenGradient;
            // With nothing selected, the user is asked to choose a gradient and nothing is
            // inserted.
            if (gradient != null) ColourCanvas.InsertColourList(Instances.ActiveCanvas, gradient, 0);
            else say("Choose a gradient to insert.");
        }
    }
}
