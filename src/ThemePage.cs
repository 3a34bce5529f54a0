/*
 * Shows the choice between light, dark and custom ("custom") interface modes, and lets the user
 * edit each colour of the custom theme, whose lines are stored in the toolbox settings'
 * CustomTheme. The list is filled from CustomTheme.Slots, with a group name inserted as a string
 * row wherever the group changes. Its owner-drawn rows show either the stored colour or the
 * starting mode's colour, which is worked out once and cached in startColours until something
 * clears it. Editing, picking a favourite and clearing all rewrite settings.CustomTheme through
 * CustomTheme helpers, then go through Set or Changed to reapply or save and repaint. A binding
 * flag stops Sync's own updates to the controls from being taken as user choices.
 */
#nullable enable
#pragma warning disable CA1416
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Jalvolix
{
    /// <summary>
    /// The Grasshopper Style tab: the colours of Grasshopper's interface, grouped,
    /// each shown as one row with its name and its value, double-clickable. Setting
    /// a colour sets the mode to "custom"; which mode the unset ones come from is an
    /// option.
    /// </summary>
    internal sealed class ThemePage : TabPage
    {
        private readonly RadioButton light = Choice("Light");
        private readonly RadioButton dark = Choice("Dark");
        private readonly RadioButton custom = Choice("Grasshopper Style");
        /// <summary>
        /// Index 0 is light and index 1 is dark; the handlers and Sync read and write it by index,
        /// so the order of the two Items.Add calls matters.
        /// </summary>
        private readonly ComboBox start = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList, Width = 130,
                Margin = new Padding(4, 7, 0, 0), AccessibleName = "Grasshopper Style starts from",
            };
        private readonly ListBox slots = new ListBox
            {
                Dock = DockStyle.Fill, DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = 28, IntegralHeight = false, AccessibleName = "Colours of Grasshopper Style",
            };
        private readonly Action<string> say;
        private readonly ToolTip tips = new ToolTip();
        private readonly ContextMenuStrip favourites = new ContextMenuStrip();
        /// <summary>
        /// The starting mode's colours by slot key; null means they must be worked out again on the
        /// next paint.
        /// </summary>
        private Dictionary<string, Color>? startColours;
        /// <summary>
        /// True while Sync sets the radio buttons and combo box, so their change handlers do
        /// nothing.
        /// </summary>
        private bool binding;

        internal ThemePage(Action<string> say) : base("Grasshopper Style")
        {
            this.say = say;
            Padding = new Padding(10);
            BackColor = Ui.Paper;

            start.Items.Add("Light mode");
            start.Items.Add("Dark mode");

            FlowLayoutPanel modes = new FlowLayoutPanel
                {
                    Dock = DockStyle.Top, AutoSize = true, WrapContents = true,
                    Padding = new Padding(0, 0, 0, 4),
                };
            modes.Controls.Add(new Label { Text = "Grasshopper in", AutoSize = true, Margin = new Padding(0, 8, 6, 0) });
            modes.Controls.AddRange(new Control[] { light, dark, custom });
            modes.Controls.Add(new Label { Text = "Starts from", AutoSize = true, Margin = new Padding(18, 10, 0, 0) });
            modes.Controls.Add(start);
            tips.SetToolTip(custom, "Your own mode: the colours set below over light or dark mode.");
            tips.SetToolTip(start, "Every colour left unset below is this mode's.");

            // The colours, grouped: swatch, name and value.
            slots.DrawItem += DrawSlot;
            slots.DoubleClick += delegate { Ui.Safe(delegate { Edit(); }); };
            slots.KeyDown += delegate(object? sender, KeyEventArgs e)
            {
                // Return and F2 edit and Delete clears; marking the key handled keeps the ListBox
                // from acting on it too.
                if (e.KeyCode == Keys.Return || e.KeyCode == Keys.F2) { Ui.Safe(delegate { Edit(); }); e.Handled = true; }
                else if (e.KeyCode == Keys.Delete) { Ui.Safe(delegate { Clear(); }); e.Handled = true; }
            };
            // Group rows are strings, so Chosen gives null for them and the status line is
            // emptied.
            slots.SelectedIndexChanged += delegate
            {
                CustomTheme.Slot? chosen = Chosen();
                say(chosen == null ? "" : chosen.Hint);
            };

            // The variable is declared before it is assigned so the click handler can refer to the
            // button itself, and the handler only runs after the assignment.
            Button fromFavourites = null!;
            fromFavourites = Ui.Button("From favourites ▾", delegate { ShowFavourites(fromFavourites); }, false);
            FlowLayoutPanel buttons = Ui.Bar(
                Ui.Button("Edit…", Edit, false), fromFavourites,
                Ui.Button("Leave unset", Clear, false), Ui.Button("Clear all", ClearAll, false));
            buttons.Dock = DockStyle.Top;
            tips.SetToolTip(buttons.Controls[1], "Take one of your favourite colours.");
            tips.SetToolTip(buttons.Controls[2], "Back to the colour of the mode it starts from.");

            WrapLabel hint = new WrapLabel
                {
                    Dock = DockStyle.Bottom, Height = 38, ForeColor = Ui.Muted,
                    Text = "Double-click a colour to set it; setting one turns Grasshopper Style on. Colours left "
                        + "unset are those of the mode it starts from, in grey.",
                };

            // Slots is added first because WinForms docks the last-added controls first: hint
            // takes the bottom, modes the top, buttons goes under modes, and slots fills what is
            // left.
            Controls.Add(slots);
            Controls.Add(buttons);
            Controls.Add(modes);
            Controls.Add(hint);

            foreach (RadioButton button in new[] { light, dark, custom })
            {
                RadioButton picked = button;
                // Unchecking a button also raises CheckedChanged, so only the newly checked one
                // applies its mode.
                picked.CheckedChanged += delegate
                    { if (!binding && picked.Checked) ShelfRuntime.UseTheme(ReferenceEquals(picked, custom) ? "custom" : ReferenceEquals(picked, dark) ? "dark" : "light"); };
            }
            start.SelectedIndexChanged += delegate
            {
                if (binding) return;
                ToolboxSettings? settings = ShelfRuntime.Settings;
                if (settings == null) return;
                // Only the start flag is rewritten and the set colours are kept; the cache is
                // dropped because every unset colour now comes from the other mode.
                settings.CustomTheme = CustomTheme.WithStart(settings.CustomTheme, start.SelectedIndex == 1);
                startColours = null;
                Changed("Grasshopper Style now starts from " + start.Text.ToLowerInvariant() + ".");
            };

            // Page state is resynced whenever the mode changes elsewhere, and the handler is
            // removed on disposal so the event stops calling into a disposed page.
            DarkMode.Changed += Sync;
            Disposed += delegate
            {
                DarkMode.Changed -= Sync;
                tips.Dispose();
                favourites.Dispose();
            };
            Sync();
        }

        private static RadioButton Choice(string text) =>
            new RadioButton { Text = text, AutoSize = true, Margin = new Padding(0, 6, 10, 0) };

        /// <summary>
        /// Null when there are no settings, and it is passed to the CustomTheme helpers that way.
        /// </summary>
        private static string[]? Lines => ShelfRuntime.Settings?.CustomTheme;

        private void Sync()
        {
            if (IsDisposed) return;
            binding = true;
            try
            {
                string mode = DarkMode.Mode;
                light.Checked = mode == "light"; dark.Checked = mode == "dark"; custom.Checked = mode == "custom";
                // The try/finally clears binding even if setting a control throws, so later user
                // choices are not ignored.
                start.SelectedIndex = CustomTheme.StartsDark(Lines) ? 1 : 0;
            }
            finally { binding = false; }
            // The start mode may have changed, so the cached starting colours are dropped before
            // the rows are rebuilt.
            startColours = null;
            Fill();
        }

        private void Fill()
        {
            // The selection is kept across the rebuild. For slots in groups A, A, B, the items
            // become "A", slot, slot, "B", slot.
            CustomTheme.Slot? chosen = Chosen();
            slots.BeginUpdate();
            slots.Items.Clear();
            string? group = null;
            foreach (CustomTheme.Slot slot in CustomTheme.Slots)
            {
                if (slot.Group != group) { group = slot.Group; slots.Items.Add(group); }
                slots.Items.Add(slot);
            }
            slots.EndUpdate();
            if (chosen != null)
                slots.SelectedItem = chosen;
        }

        private CustomTheme.Slot? Chosen() => slots.SelectedItem as CustomTheme.Slot;

        /// <summary>The colour a row shows, and whether it is set: left unset, it is
        /// the mode it starts from's, shown in grey rather than stored.</summary>
        private Color? Shown(CustomTheme.Slot slot, out bool set)
        {
            // Lookup order: the stored colour first, then a special case for the window, then the
            // cached colours of the starting mode.
            Color? own = CustomTheme.Get(Lines, slot.Key);
            set = own.HasValue;
            if (own.HasValue) return own;
            bool darkMode = CustomTheme.StartsDark(Lines);
            // The window has no entry among the starting colours: starting dark it shows
            // Ui.DarkPaper, and starting light it shows null, which is drawn as Windows' own
            // colour.
            if (slot.Key == "window") return darkMode ? Ui.DarkPaper : null;
            if (startColours == null)
            {
                // If the starting colours cannot be worked out, an empty cache is kept, so every
                // unset row shows as Windows' own rather than failing on each paint.
                try { startColours = DarkMode.StartColours(darkMode, ShelfRuntime.Settings ?? new ToolboxSettings()); }
                catch (Exception) { startColours = new Dictionary<string, Color>(); }
            }
            return startColours.TryGetValue(slot.Key, out Color startsFrom) ? startsFrom : null;
        }

        // The row as a swatch with its checker and a border, as the colour itself
        // may be the colour of the panel behind it.
        private void DrawSlot(object? sender, DrawItemEventArgs e)
        {
            // Guards against index -1, which can arrive when the list is empty.
            if (e.Index < 0 || e.Index >= slots.Items.Count) return;
            object item = slots.Items[e.Index];
            bool selected = (e.State & DrawItemState.Selected) != 0;
            if (item is string group)
            {
                // Group rows are painted in the page colour whatever their state, so a selected
                // header does not look like a selected colour.
                using (SolidBrush over = new SolidBrush(Ui.Paper)) e.Graphics.FillRectangle(over, e.Bounds);
                Rectangle head = new Rectangle(e.Bounds.X + 4, e.Bounds.Y + 6, e.Bounds.Width - 8, e.Bounds.Height - 6);
                TextRenderer.DrawText(e.Graphics, group.ToUpperInvariant(), Ui.Heading, head, Ui.Accent, TextFormatFlags.VerticalCenter);
                return;
            }
            CustomTheme.Slot slot = (CustomTheme.Slot)item;
            bool set;
            Color? colour = Shown(slot, out set);
            using (SolidBrush background = new SolidBrush(selected ? Ui.Selection : Ui.Surface))
                e.Graphics.FillRectangle(background, e.Bounds);
            // The swatch is 44 wide, inset 18 from the left and 4 from the top and bottom; with
            // ItemHeight 28 it is 44 by 20.
            Rectangle box = new Rectangle(e.Bounds.X + 18, e.Bounds.Y + 4, 44, e.Bounds.Height - 8);
            ColourImages.Checker(e.Graphics, box);
            // An unset colour with no starting value is filled with the system control colour, the
            // same one Edit offers for it.
            if (colour.HasValue) using (SolidBrush inside = new SolidBrush(colour.Value)) e.Graphics.FillRectangle(inside, box);
            else using (SolidBrush inside = new SolidBrush(SystemColors.Control)) e.Graphics.FillRectangle(inside, box);
            using (Pen ruled = new Pen(Color.FromArgb(140, Brand.Ink))) e.Graphics.DrawRectangle(ruled, box.X, box.Y, box.Width - 1, box.Height - 1);
            // The name column leaves 200 pixels on the right for the value column. At X 0 and
            // width 400, box.Right is 62 and the name gets 72 to 210, 138 wide.
            Rectangle name = new Rectangle(box.Right + 10, e.Bounds.Y, e.Bounds.Width - box.Right - 200, e.Bounds.Height);
            TextRenderer.DrawText(e.Graphics, slot.Title, set ? Ui.Heading : Ui.Text, name, set ? Ui.Ink : Ui.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
            string from = CustomTheme.StartsDark(Lines) ? "dark mode's" : "light mode's";
            // There are three texts: a set colour shows its hex; an unset row with no colour says
            // "Windows' own"; otherwise it shows, for example, "dark mode's · " and the hex. The !
            // holds because set means a stored colour was found.
            string shown = set ? ColourText.Hex(colour!.Value) : colour == null ? "Windows' own" : from + " · " + ColourText.Hex(colour.Value);
            TextRenderer.DrawText(e.Graphics, shown, Ui.Text, new Rectangle(e.Bounds.Right - 190, e.Bounds.Y, 184, e.Bounds.Height), set ? Ui.Ink : Ui.Muted, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
        }

        private void Edit()
        {
            CustomTheme.Slot? slot = Chosen();
            if (slot == null) { say("Choose a colour of the list first."); return; }
            // The editor opens on the colour the row shows, and the slot changes only when it
            // returns true.
            ColourEntry entry = new ColourEntry { Name = slot.Title, Colour = Shown(slot, out _) ?? SystemColors.Control };
            if (ColourEditor.Edit(FindForm(), entry, false)) Set(slot, entry.Colour);
        }

        private void Clear()
        {
            CustomTheme.Slot? slot = Chosen();
            if (slot == null) return;
            ToolboxSettings? settings = ShelfRuntime.Settings;
            if (settings == null) return;
            // Passing null leaves the slot unset, so the row falls back to the starting mode's
            // colour.
            settings.CustomTheme = CustomTheme.With(settings.CustomTheme, slot.Key, null);
            Changed(slot.Title + " is the starting mode's again.");
        }

        private void ClearAll()
        {
            ToolboxSettings? settings = ShelfRuntime.Settings;
            // Nothing happens, and no question is asked, when no colour is set.
            if (settings == null || !CustomTheme.HasColours(settings.CustomTheme)) return;
            if (Ui.Message(FindForm(), "Leave every colour of Grasshopper Style unset? It will look like the mode it starts from.",
                    "Jalvolix", MessageBoxButtons.OKCancel) != DialogResult.OK) return;

            // The new lines keep only the start flag, so the starting mode survives clearing all.
            settings.CustomTheme = CustomTheme.Make(CustomTheme.StartsDark(settings.CustomTheme), null);
            Changed("Every colour of Grasshopper Style is unset.");
        }

        private void ShowFavourites(Control under)
        {
            CustomTheme.Slot? slot = Chosen();
            if (slot == null) { say("Choose a colour of the list first."); return; }
            // The menu is rebuilt on every opening from the current library, and each item
            // captures its own colour and the slot chosen at opening time.
            favourites.Items.Clear();
            foreach (ColourEntry entry in ColourBook.Library.Colours)
            {
                Color colour = entry.Colour;
                ToolStripMenuItem item = new ToolStripMenuItem(entry.Name) { Image = ColourImages.Swatch(colour) };
                item.Click += delegate { Ui.Safe(delegate { Set(slot, colour); }); };
                favourites.Items.Add(item);
            }
            if (favourites.Items.Count == 0) { say("There are no favourite colours yet: add them in the Colours tab."); return; }
            // It opens just under the button's bottom edge.
            favourites.Show(under, new Point(0, under.Height));
        }

        private void Set(CustomTheme.Slot slot, Color colour)
        {
            ToolboxSettings? settings = ShelfRuntime.Settings;
            if (settings == null) return;
            settings.CustomTheme = CustomTheme.With(settings.CustomTheme, slot.Key, colour);
            // When custom mode is not yet on, turning it on is the reapply, so Changed is skipped
            // here.
            if (DarkMode.Mode != "custom") { ShelfRuntime.UseTheme("custom"); say(slot.Title + " set; Grasshopper Style is on."); }
            else Changed(slot.Title + " set.");
        }

        private void Changed(string message)
        {
            // In custom mode the change is applied by reapplying "custom". Otherwise the settings
            // are saved and the rows repainted, with the cache dropped because the start may have
            // changed.
            if (DarkMode.Mode == "custom") ShelfRuntime.UseTheme("custom");
            else
            {
                ShelfRuntime.SaveToolboxSettings();
                startColours = null;
                slots.Invalidate();
            }
            say(message);
        }
    }
}
