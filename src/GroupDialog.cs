/*
 * Three WinForms pieces let a user fill in a group or a favorite before saving it. GroupDialog
 * takes a name, notes, two icons picked from the group's parts, a preferred input and output, and
 * optionally a section. CaptureDialog takes a favorite name, a section, and optionally whether to
 * keep the component's settings. Both dialogs use SectionPicker to build, fill and read their
 * editable section box. Save closes a dialog with OK only when its required fields are filled;
 * callers then read the results through the internal properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Jalvolix
{
    /// <summary>
    /// The window that names and arranges a group. Every fact is set in its own
    /// labelled control; a preview in the last row shows the group's icons.
    /// </summary>
    sealed class GroupDialog : Form
    {
        /// <summary>
        /// The left picker's indices match this list one to one, and the right picker's are shifted
        /// by one. First, Second and IndexOf resolve picks against it, so its order must stay as it
        /// was when the pickers were filled.
        /// </summary>
        readonly IList<GroupPart> parts;
        readonly TextBox name = new TextBox { Dock = DockStyle.Fill, MaxLength = 120, AccessibleName = "Group name" };
        readonly TextBox notes = new TextBox { Dock = DockStyle.Fill, MaxLength = 2000, Multiline = true, ScrollBars = ScrollBars.Vertical, AccessibleName = "Notes" };
        readonly ComboBox left = Picker("Left icon");
        readonly ComboBox right = Picker("Right icon");
        readonly ComboBox input = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList, AccessibleName = "Preferred input" };
        readonly ComboBox output = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList, AccessibleName = "Preferred output" };
        readonly Panel preview = new Panel { Dock = DockStyle.Fill, BackColor = Ui.Surface, BorderStyle = BorderStyle.FixedSingle };
        /// <summary>
        /// Created for every dialog, but placed in the layout and checked on Save only when a
        /// sections list is passed.
        /// </summary>
        readonly ComboBox section = SectionPicker.Box();

        internal GroupDialog(string title, string groupName, string groupNotes, IList<GroupPart> parts, Guid first, Guid second,
            IList<string> inputs, IList<string> outputs, int inputIndex, int outputIndex,
            IList<string> sections = null, string sectionTitle = null)
        {
            this.parts = parts;
            // The extra 36 pixels of height make room for the 34-pixel Section row that is
            // inserted when sections are given.
            Ui.Style(this, title, new Size(520, sections == null ? 400 : 436));
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Runs even without sections, so the hidden box still holds a title (sectionTitle, or
            // the fallback chosen in Fill), which SectionTitle then returns.
            SectionPicker.Fill(section, sections, sectionTitle);
            Fill(input, inputs, inputIndex);
            Fill(output, outputs, outputIndex);
            name.Text = groupName ?? "";
            notes.Text = groupNotes ?? "";
            foreach (var part in parts)
            {
                left.Items.Add(part);
            }
            // Index 0 of the right picker means no second icon, which is why every part below sits
            // one index higher than in parts.
            right.Items.Add("(none)");
            foreach (var part in parts)
            {
                right.Items.Add(part);
            }
            // A first id that is not found gives -1, which is raised to 0, so the first part is
            // selected. Setting index 0 needs parts to hold at least one entry.
            left.SelectedIndex = Math.Max(0, IndexOf(first));
            var picked = IndexOf(second);
            // A second id at parts index 2 selects right index 3. A missing id, or one equal to
            // the left pick, selects 0, "(none)", so both icons never start as the same part.
            right.SelectedIndex = picked < 0 || picked == left.SelectedIndex ? 0 : picked + 1;
            // The preview reads the current picks when it paints, so any change only has to
            // invalidate it.
            left.SelectedIndexChanged += (a, b) => preview.Invalidate();
            right.SelectedIndexChanged += (a, b) => preview.Invalidate();
            preview.Paint += PaintPreview;
            var form = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(16), ColumnCount = 2, RowCount = 8 };
            form.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
            form.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // Labels, fields and row heights are parallel lists by position; inserting the Section
            // entry at index 1 in all three keeps them aligned.
            var labels = new List<string> { "Name", "Notes / search", "Left icon", "Right icon", "Preferred input", "Preferred output", "In the palette" };
            var fields = new List<Control> { name, notes, left, right, input, output, preview };
            var row = new List<int> { 34, 70, 34, 34, 34, 34, 64 };
            if (sections != null)
            {
                labels.Insert(1, "Section");
                fields.Insert(1, section);
                row.Insert(1, 34);
            }
            for (var i = 0; i < labels.Count; i++)
            {
                form.RowStyles.Add(new RowStyle(SizeType.Absolute, row[i]));
                form.Controls.Add(new Label { Text = labels[i], Dock = DockStyle.Fill, Padding = new Padding(0, 6, 0, 0) }, 0, i);
                form.Controls.Add(fields[i], 1, i);
            }
            // A final percent row takes the leftover height, so the fixed-height rows above keep
            // their sizes.
            form.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            // Setting DialogResult closes the modal form. An empty or blank name, or an empty
            // section when the section row is shown, returns focus to that field and keeps the
            // dialog open.
            var save = Ui.Button("Save", () =>
            {
                if (string.IsNullOrWhiteSpace(name.Text))
                {
                    name.Focus();
                    return;
                }
                if (sections != null && SectionTitle.Length == 0)
                {
                    section.Focus();
                    return;
                }
                DialogResult = DialogResult.OK;
            }, true);
            var cancel = Ui.Button("Cancel", () => DialogResult = DialogResult.Cancel, false);
            var bar = Ui.Bar(save, cancel);
            bar.Dock = DockStyle.Bottom;
            Controls.Add(form);
            Controls.Add(bar);
            AcceptButton = save;
            CancelButton = cancel;
            // Focusing and selecting the name on Shown lets typing replace the existing name at
            // once.
            Shown += (a, b) => { name.Focus(); name.SelectAll(); };
        }

        /// <summary>
        /// Adds the ports. When none are given, a disabled placeholder is added instead. The index
        /// is clamped into range: with three ports, 5 becomes 2 and -1 becomes 0.
        /// </summary>
        static void Fill(ComboBox combo, IList<string> ports, int index)
        {
            if (ports != null)
            {
                foreach (var port in ports)
                {
                    combo.Items.Add(port);
                }
            }
            if (combo.Items.Count == 0)
            {
                combo.Items.Add("(none in this group)");
                combo.Enabled = false;
            }
            combo.SelectedIndex = Math.Max(0, Math.Min(index, combo.Items.Count - 1));
        }

        /// <summary>
        /// A disabled box holds only the placeholder, so 0 is reported. A selection of -1 is also
        /// raised to 0.
        /// </summary>
        internal int InputIndex { get { return input.Enabled ? Math.Max(0, input.SelectedIndex) : 0; } }
        internal int OutputIndex { get { return output.Enabled ? Math.Max(0, output.SelectedIndex) : 0; } }

        /// <summary>
        /// The name is trimmed, while the notes are returned exactly as typed.
        /// </summary>
        internal string GroupName { get { return name.Text.Trim(); } }
        internal string SectionTitle { get { return SectionPicker.Title(section); } }
        internal string GroupNotes { get { return notes.Text; } }
        internal Guid First { get { return left.SelectedIndex < 0 ? Guid.Empty : parts[left.SelectedIndex].ComponentId; } }
        internal Guid Second
        {
            get
            {
                // Right index 0 is "(none)". Any higher index maps to parts[index - 1], so with
                // parts [A, B], index 2 gives B. A second that equals First is reported as
                // Guid.Empty.
                var second = right.SelectedIndex <= 0 ? Guid.Empty : parts[right.SelectedIndex - 1].ComponentId;
                return second == First ? Guid.Empty : second;
            }
        }

        /// <summary>
        /// Linear search that returns the first matching position, or -1 when no part has the id.
        /// </summary>
        int IndexOf(Guid id)
        {
            for (var i = 0; i < parts.Count; i++)
            {
                if (parts[i].ComponentId == id)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns null when no part has the id, for example when Second reports Guid.Empty.
        /// </summary>
        GroupPart Part(Guid id)
        {
            var index = IndexOf(id);
            return index < 0 ? null : parts[index];
        }

        /// <summary>Each picker lists the group's parts with their own icon.</summary>
        static ComboBox Picker(string name)
        {
            // Owner-drawn items 22 pixels high leave room for a 16-pixel icon, centred 3 pixels
            // from the top.
            var combo = new ComboBox
            {
                Dock = DockStyle.Fill,
                DropDownStyle = ComboBoxStyle.DropDownList,
                DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = 22,
                AccessibleName = name
            };
            combo.DrawItem += (sender, e) =>
            {
                // The background is drawn even for index -1, which is passed when there is no item
                // to draw.
                e.DrawBackground();
                if (e.Index < 0)
                {
                    return;
                }
                var item = combo.Items[e.Index];
                var part = item as GroupPart;
                // Text always starts 26 pixels in, with or without an icon. The "(none)" string
                // and parts with no Icon therefore line up with the entries that have one.
                var x = e.Bounds.X + 4;
                if (part != null && part.Icon != null)
                {
                    e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    e.Graphics.DrawImage(part.Icon, x, e.Bounds.Y + (e.Bounds.Height - 16) / 2, 16, 16);
                }
                x += 22;
                // The text switches to the highlight colour on the selected row so it stays
                // readable on the highlight background.
                TextRenderer.DrawText(e.Graphics, item.ToString(), combo.Font, new Rectangle(x, e.Bounds.Y, e.Bounds.Right - x, e.Bounds.Height),
                    (e.State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : Ui.Ink, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
            };
            return combo;
        }

        /// <summary>The preview draws the two chosen icons at two sizes, with a short caption.</summary>
        void PaintPreview(object sender, PaintEventArgs e)
        {
            // Picks are resolved to parts afresh on each paint. A part that is missing or has no
            // icon passes null to GroupIcons.Draw.
            var first = Part(First);
            var second = Part(Second);
            var firstImage = first == null ? null : first.Icon;
            var secondImage = second == null ? null : second.Icon;
            // The small and large frames (36×36 at x 10, 72×56 at x 64) are centred vertically in
            // the panel. The caption starts at x 150 and leaves 4 pixels free at the right edge.
            GroupIcons.Draw(e.Graphics, new Rectangle(10, (preview.ClientSize.Height - 36) / 2, 36, 36), firstImage, secondImage);
            GroupIcons.Draw(e.Graphics, new Rectangle(64, (preview.ClientSize.Height - 56) / 2, 72, 56), firstImage, secondImage);
            TextRenderer.DrawText(e.Graphics, "Two small icons side by side, over a group frame.", Font,
                new Rectangle(150, 0, preview.ClientSize.Width - 154, preview.ClientSize.Height), Ui.Muted, TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }

    /// <summary>
    /// The section picker of the windows that file something into a section. It lists the
    /// known sections, so a recurring section is one click away; a name that is not yet
    /// listed is typed.
    /// </summary>
    static class SectionPicker
    {
        internal static ComboBox Box()
        {
            // DropDown style lets a new section name be typed, while the listed names are offered
            // by autocomplete.
            return new ComboBox
            {
                Dock = DockStyle.Fill,
                DropDownStyle = ComboBoxStyle.DropDown,
                MaxLength = 80,
                AutoCompleteMode = AutoCompleteMode.SuggestAppend,
                AutoCompleteSource = AutoCompleteSource.ListItems,
                AccessibleName = "Section"
            };
        }

        internal static void Fill(ComboBox box, IList<string> sections, string chosen)
        {
            if (sections != null)
            {
                foreach (var section in sections)
                {
                    box.Items.Add(section);
                }
            }
            // A null choice falls back to the first listed section, or to "Favorites" when the
            // list is empty or null.
            box.Text = chosen ?? (box.Items.Count > 0 ? box.Items[0].ToString() : "Favorites");
        }

        internal static string Title(ComboBox box)
        {
            // Surrounding spaces are trimmed, so a box holding only spaces counts as empty in the
            // Save checks.
            return (box.Text ?? "").Trim();
        }
    }

    /// <summary>
    /// The window that names a new favorite, and decides if a component that has been *configured*
    /// (a Curve with its Option set, a range, a text…) keeps its settings — the recipe — or comes
    /// back out as Grasshopper makes it.
    /// </summary>
    sealed class CaptureDialog : Form
    {
        readonly TextBox name = new TextBox { Dock = DockStyle.Fill, MaxLength = 120, AccessibleName = "Favorite name" };
        readonly ComboBox section = SectionPicker.Box();
        /// <summary>
        /// Left null unless the dialog is built for a configured component; KeepRecipe depends on
        /// that.
        /// </summary>
        readonly CheckBox recipe;

        internal CaptureDialog(string favoriteName, IList<string> sections, string sectionTitle, bool configured = false)
        {
            // The window is 30 pixels taller only when the recipe checkbox row is added.
            Ui.Style(this, "Jalvolix · Save favorite", new Size(460, configured ? 200 : 170));
            FormBorderStyle = FormBorderStyle.FixedDialog;
            name.Text = favoriteName ?? "";
            SectionPicker.Fill(section, sections, sectionTitle);
            var form = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(16), ColumnCount = 2, RowCount = 4 };
            form.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));
            form.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            form.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            form.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
            // The auto-size row fits the checkbox, or collapses when it is absent; the last row
            // absorbs the rest of the height.
            form.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            form.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            form.Controls.Add(new Label { Text = "Name", Dock = DockStyle.Fill, Padding = new Padding(0, 6, 0, 0) }, 0, 0);
            form.Controls.Add(name, 1, 0);
            form.Controls.Add(new Label { Text = "Section", Dock = DockStyle.Fill, Padding = new Padding(0, 6, 0, 0) }, 0, 1);
            form.Controls.Add(section, 1, 1);
            if (configured)
            {
                recipe = new CheckBox
                {
                    Text = "Keep its settings (recipe)",
                    Checked = true,
                    AutoSize = true,
                    Margin = new Padding(0, 8, 0, 0)
                };
                form.Controls.Add(recipe, 1, 2);
                var tips = new ToolTip();
                // The tooltip component is not a child control, so it is disposed explicitly along
                // with the form.
                Disposed += (a, b) => tips.Dispose();
                tips.SetToolTip(recipe, "This component has settings of its own (Simplify, a range, a text…). Ticked, the favorite brings them back and shows the recipe mark; unticked, it inserts the component as Grasshopper makes it.");
            }
            var save = Ui.Button("Save", () =>
            {
                if (string.IsNullOrWhiteSpace(name.Text))
                {
                    name.Focus();
                    return;
                }
                // Unlike GroupDialog, a section is always required here.
                if (SectionTitle.Length == 0)
                {
                    section.Focus();
                    return;
                }
                DialogResult = DialogResult.OK;
            }, true);
            var cancel = Ui.Button("Cancel", () => DialogResult = DialogResult.Cancel, false);
            var bar = Ui.Bar(save, cancel);
            bar.Dock = DockStyle.Bottom;
            Controls.Add(form);
            Controls.Add(bar);
            AcceptButton = save;
            CancelButton = cancel;
            // Focus opens on the section with its text selected, so typing replaces the proposed
            // section.
            Shown += (a, b) => { section.Focus(); section.SelectAll(); };
        }

        internal string FavoriteName { get { return name.Text.Trim(); } }
        internal string SectionTitle { get { return SectionPicker.Title(section); } }
        /// <summary>Whether the favorite brings the component's settings back (a recipe), when the component has any.</summary>
        internal bool KeepRecipe { get { return recipe == null || recipe.Checked; } }
    }
}
