/*
 * Drives the theme switch of the shared editor: the toolbar's light-or-dark button, custom themes
 * edited in the Grasshopper Style tab, and the DarkMode helpers that snapshot, heal and restore
 * GH_Skin. GH_Skin is global state seen by every other test. So each test keeps what it changes, a
 * skin snapshot or the stored custom theme, and puts it back in a finally block before returning
 * to light. Checks read GH_Skin directly, read the saved mode back through LoadSettings, and in
 * the button test sample the painted canvas itself.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Xunit;

namespace Jalvolix.Tests
{
    /// <summary>Every test leaves the shared runtime in light mode, as the others expect it.</summary>
    public class ThemeTests
    {
        /// <summary>
        /// Canvas back colour that dark mode paints; written as a skin line it is FF2C2C2E.
        /// </summary>
        private static readonly Color DarkCanvas = Color.FromArgb(44, 44, 46);
        /// <summary>
        /// Host's light canvas colour, expected after every return to light; as a skin line it is
        /// FFD4D0C8.
        /// </summary>
        private static readonly Color LightCanvas = Color.FromArgb(212, 208, 200);

        /// <summary>
        /// Found by its text, so renaming the button breaks every test that uses it.
        /// </summary>
        private static ToolStripButton ThemeButton =>
            Host.Toolbar.Items.OfType<ToolStripButton>().First(i => i.Text == "Light or dark");

        /// <summary>Whether most of the painted canvas shows the colour.</summary>
        private static bool Paints(Color colour)
        {
            GH_Canvas canvas = Host.Editor.Canvas;
            using (var shot = new Bitmap(canvas.Width, canvas.Height))
            {
                canvas.DrawToBitmap(shot, new Rectangle(0, 0, shot.Width, shot.Height));
                int hits = 0, all = 0;
                // Samples a grid every 23 pixels from (5, 5) and needs more than half the samples
                // to match exactly. On a 100 × 100 canvas that is five points per axis, 25
                // samples, and at least 13 hits.
                for (int x = 5; x < shot.Width; x += 23)
                    for (int y = 5; y < shot.Height; y += 23, all++)
                        if (shot.GetPixel(x, y).ToArgb() == colour.ToArgb()) hits++;
                return hits * 2 > all;
            }
        }

        [Fact]
        public void TheToolbarButtonDarkensTheCanvasAndRestoresTheExactLightSkin()
        {
            // Fresh leaves the editor in light. The snapshot taken here must come back exactly
            // after going to dark and back.
            Host.Fresh();
            string[] light = DarkMode.Snapshot();
            Assert.True(Paints(LightCanvas));

            // The click switches the skin, repaints, swaps the icon for the moon's variant and
            // saves "dark" to the settings file.
            ThemeButton.PerformClick();
            Assert.Equal(DarkCanvas.ToArgb(), GH_Skin.canvas_back.ToArgb());
            Assert.True(Paints(DarkCanvas));
            Assert.Same(Brand.Variant(Brand.Moon, true), ThemeButton.Image);
            Assert.Equal("dark", ShelfRuntime.LoadSettings().Mode);

            ThemeButton.PerformClick();
            // Every recorded skin line matches the first snapshot, so leaving dark restores the
            // light skin value for value.
            Assert.Equal(light, DarkMode.Snapshot());
            Assert.True(Paints(LightCanvas));
            Assert.Same(Brand.Sun, ThemeButton.Image);
            Assert.Equal("light", ShelfRuntime.LoadSettings().Mode);
        }

        [Fact]
        public void ASlotSetInTheGrasshopperStyleTabRecoloursTheCanvas()
        {
            _ = Host.Editor;
            string[] kept = ShelfRuntime.Settings.CustomTheme;
            // Opens the settings window on the named tab. The selected tab is the ThemePage, and
            // its only ListBox holds the slots.
            JalvolixWindow window = JalvolixWindow.Open("Grasshopper Style");
            try
            {
                var page = (ThemePage)window.Controls.OfType<TabControl>().Single().SelectedTab;
                var slots = page.Controls.OfType<ListBox>().Single();
                slots.SelectedItem = CustomTheme.Slots.First(s => s.Key == "canvas_back");
                // The colour editor is modal: it is answered from a timer while Edit waits on it.
                var timer = new Timer { Interval = 150 };
                timer.Tick += delegate
                {
                    // The dialog is found by its "Canvas" title. The exact type check skips
                    // TextBox subclasses, so only a plain text box receives the hex value.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                        if (form.Text == "Canvas")
                        {
                            timer.Stop();
                            Modal.All<TextBox>(form).Single(t => t.GetType() == typeof(TextBox)).Text = "#336699";
                            form.DialogResult = DialogResult.OK;
                        }
                };
                timer.Start();
                // PerformClick returns only after the dialog closes, because the dialog runs a
                // nested message loop in which the timer still ticks.
                Modal.All<Button>(page).First(b => b.Text == "Edit…").PerformClick();
                timer.Dispose();

                // Editing a slot switches to custom mode, checks its radio button and saves
                // "custom". Choosing Light afterwards puts the light canvas back.
                Assert.Equal("custom", DarkMode.Mode);
                Assert.Equal(Color.FromArgb(0x33, 0x66, 0x99).ToArgb(), GH_Skin.canvas_back.ToArgb());
                Assert.True(Modal.All<RadioButton>(page).Single(r => r.Text == "Grasshopper Style").Checked);
                Assert.Equal("custom", ShelfRuntime.LoadSettings().Mode);

                Modal.All<RadioButton>(page).Single(r => r.Text == "Light").Checked = true;
                Assert.Equal(LightCanvas.ToArgb(), GH_Skin.canvas_back.ToArgb());
            }
            finally
            {
                // Closing the window, restoring the kept slots and going back to light leaves the
                // shared runtime as the other tests expect.
                window.Close();
                ShelfRuntime.Settings.CustomTheme = kept;
                ShelfRuntime.UseTheme("light");
            }
        }

        [Fact]
        public void ACustomThemeSetsItsSlotsOverItsStartAndItsWindowDecidesTheChrome()
        {
            _ = Host.Editor;
            string[] kept = ShelfRuntime.Settings.CustomTheme;
            try
            {
                // A light-start theme with three slots. Unset slots keep the start's values, as
                // wire_default's translucent black shows. The slot key
                // palette_normal_standard.fill lands on GH_Skin.palette_white_standard.
                ShelfRuntime.Settings.CustomTheme = CustomTheme.Make(false, new Dictionary<string, Color>
                {
                    { "canvas_back", Color.Red }, { "palette_normal_standard.fill", Color.Blue }, { "window", Color.Black },
                });
                ShelfRuntime.UseTheme("custom");
                Assert.Equal(Color.Red.ToArgb(), GH_Skin.canvas_back.ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), GH_Skin.palette_white_standard.Fill.ToArgb());
                Assert.Equal(Color.FromArgb(150, 0, 0, 0).ToArgb(), GH_Skin.wire_default.ToArgb());
                // A black window slot decides the chrome: DarkMode.On turns true and the ribbon
                // goes black. Back in light, both are undone.
                Assert.True(DarkMode.On);
                Assert.Equal(Color.Black.ToArgb(), Host.Editor.Ribbon.BackColor.ToArgb());
            }
            finally
            {
                ShelfRuntime.Settings.CustomTheme = kept;
                ShelfRuntime.UseTheme("light");
            }
            Assert.False(DarkMode.On);
            Assert.NotEqual(Color.Black.ToArgb(), Host.Editor.Ribbon.BackColor.ToArgb());
        }

        [Fact]
        public void DarkNeverKeepsACustomThemesWireGroupOrPanelColours()
        {
            _ = Host.Editor;
            string[] kept = ShelfRuntime.Settings.CustomTheme;
            // The array is filled now, from the light skin, so the lazy Select still compares
            // against these values after the skin changes.
            var defaults = new[] { GH_Skin.wire_empty, GH_Skin.wire_selected_a, GH_Skin.group_back, GH_Skin.panel_back }.Select(c => c.ToArgb());
            try
            {
                ShelfRuntime.Settings.CustomTheme = CustomTheme.Make(true, new Dictionary<string, Color>
                {
                    { "wire_empty", Color.Red }, { "wire_selected_a", Color.Red }, { "group_back", Color.Red }, { "panel_back", Color.Red },
                });
                ShelfRuntime.UseTheme("custom");
                Assert.Equal(Color.Red.ToArgb(), GH_Skin.panel_back.ToArgb());
                // Switching to dark drops the custom red in these four slots and gives back the
                // values captured at the start.
                ShelfRuntime.UseTheme("dark");
                Assert.Equal(defaults, new[] { GH_Skin.wire_empty, GH_Skin.wire_selected_a, GH_Skin.group_back, GH_Skin.panel_back }.Select(c => c.ToArgb()));

                // Left unset again in the dark-start theme: the dark mode's own, not the red.
                ShelfRuntime.Settings.CustomTheme = CustomTheme.With(ShelfRuntime.Settings.CustomTheme, "panel_back", null);
                // With panel_back unset, the dark start supplies both the dark canvas and a panel
                // colour equal to the value captured at the start.
                ShelfRuntime.UseTheme("custom");
                Assert.Equal(DarkCanvas.ToArgb(), GH_Skin.canvas_back.ToArgb());
                Assert.Equal(defaults.Last(), GH_Skin.panel_back.ToArgb());
            }
            finally
            {
                ShelfRuntime.Settings.CustomTheme = kept;
                ShelfRuntime.UseTheme("light");
            }
        }

        [Fact]
        public void HealOnlyWhenBothModesSayLightAndTheCanvasIsTheDarkOne()
        {
            _ = Host.Editor;
            string[] light = DarkMode.Snapshot();
            var record = new[] { "canvas_back=FFC8C8C8" };
            try
            {
                // Heal leaves the skin alone when the stored mode is dark. It also leaves it alone
                // when the canvas is dark but not exactly DarkCanvas.
                GH_Skin.canvas_back = DarkCanvas;
                DarkMode.Heal(new ToolboxSettings { ThemeMode = "dark", LightSkin = record });
                Assert.Equal(DarkCanvas.ToArgb(), GH_Skin.canvas_back.ToArgb());

                GH_Skin.canvas_back = Color.FromArgb(20, 20, 20);
                DarkMode.Heal(new ToolboxSettings { LightSkin = record });
                Assert.Equal(Color.FromArgb(20, 20, 20).ToArgb(), GH_Skin.canvas_back.ToArgb());

                // With no dark mode stored and the canvas exactly DarkCanvas, Heal applies the
                // recorded line, where FFC8C8C8 gives 200, 200, 200. It then clears the record, so
                // the record is used once.
                GH_Skin.canvas_back = DarkCanvas;
                var store = new ToolboxSettings { LightSkin = record };
                DarkMode.Heal(store);
                Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), GH_Skin.canvas_back.ToArgb());
                Assert.Null(store.LightSkin);

                // A record that is itself dark is never put back: the host's light values are.
                GH_Skin.canvas_back = DarkCanvas;
                DarkMode.Heal(new ToolboxSettings { LightSkin = new[] { "canvas_back=FF101010" } });
                Assert.Equal(LightCanvas.ToArgb(), GH_Skin.canvas_back.ToArgb());
            }
            finally
            {
                // Restore takes back the starting snapshot whatever Heal left.
                DarkMode.Restore(light);
            }
        }

        /// <summary>
        /// Lines without canvas_back read as light. An unreadable value is skipped and the next
        /// canvas_back decides; FF2C2C2E is DarkCanvas's 44, 44, 46. FFD4D0C8 is LightCanvas and
        /// reads light.
        /// </summary>
        [Theory]
        [InlineData(new[] { "canvas_grid=FF000000" }, false)]
        [InlineData(new[] { "canvas_back=zz", "canvas_back=FF2C2C2E" }, true)]
        [InlineData(new[] { "canvas_back=FFD4D0C8" }, false)]
        public void CopyLooksDarkReadsOnlyTheFirstReadableCanvasBack(string[] lines, bool dark)
        {
            Assert.Equal(dark, DarkMode.CopyLooksDark(lines));
        }

        [Fact]
        public void LeavingLightNeverRemembersADarkCanvas()
        {
            _ = Host.Editor;
            string[] light = DarkMode.Snapshot();
            var store = new ToolboxSettings { LightSkin = new[] { "canvas_back=FF101010" } };
            try
            {
                // The canvas is already dark when dark mode is entered, so it is not recorded as
                // the light skin. The store's old dark record is cleared too, and returning to
                // light falls back to the host's light canvas.
                GH_Skin.canvas_back = Color.FromArgb(30, 30, 30);
                DarkMode.Use("dark", store);
                Assert.Null(store.LightSkin);
                DarkMode.Use("light", store);
                Assert.Equal(LightCanvas.ToArgb(), GH_Skin.canvas_back.ToArgb());
            }
            finally
            {
                DarkMode.Restore(light);
                ShelfRuntime.UseTheme("light");
            }
        }
    }
}
