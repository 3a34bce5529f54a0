/*
 * Runtime tests: the settings file round-trips through the data folder, and a missing or
 * unreadable settings file falls back to defaults while the bad file is kept aside. The rest check
 * that the toolbar reuses one Jalvolix window, that Ui.Safe shows an exception in a message box
 * instead of letting it escape, the light and dark canvas checks, and the closest point on a wire
 * segment.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Jalvolix.Tests
{
    public class RuntimeTests
    {
        /// <summary>
        /// The settings file lives in the host's data folder.
        /// </summary>
        private static string SettingsFile => Path.Combine(Host.Data, "settings.jalvolix.json");

        [Fact]
        public void SettingsRoundTripThroughTheDataFolder()
        {
            _ = Host.Editor;
            // The current value is kept and written back in finally, so later tests see the
            // setting unchanged.
            float spacing = ShelfRuntime.Settings.NameSpacing;
            try
            {
                ShelfRuntime.Settings.NameSpacing = 77;
                ShelfRuntime.SaveToolboxSettings();
                // LoadSettings reads from disk, so this checks the saved file rather than the
                // in-memory settings.
                Assert.Equal(77, ShelfRuntime.LoadSettings().NameSpacing);
            }
            finally
            {
                ShelfRuntime.Settings.NameSpacing = spacing;
                ShelfRuntime.SaveToolboxSettings();
            }
        }

        [Fact]
        public void MissingOrUnreadableSettingsGiveDefaultsAndKeepTheBadFile()
        {
            _ = Host.Editor;
            Directory.CreateDirectory(Host.Data);
            try
            {
                File.Delete(SettingsFile);
                // Without a file, loading gives the defaults of a new ToolboxSettings.
                Assert.Equal(new ToolboxSettings().NameReach, ShelfRuntime.LoadSettings().NameReach);

                File.WriteAllText(SettingsFile, "{ not json");
                Assert.Equal(new ToolboxSettings().NameReach, ShelfRuntime.LoadSettings().NameReach);
                // The unreadable file is moved aside under a name ending in an "unreadable-"
                // suffix; Single requires exactly one such file and its content unchanged.
                string aside = Directory.GetFiles(Host.Data, "settings.jalvolix.json.unreadable-*").Single();
                Assert.Equal("{ not json", File.ReadAllText(aside));
                File.Delete(aside);
            }
            finally
            {
                // Writes a valid settings file again so later tests do not load defaults.
                ShelfRuntime.SaveToolboxSettings();
            }
        }

        [Fact]
        public void TheToolbarOpensTheJalvolixWindow()
        {
            var button = Host.Toolbar.Items.Cast<ToolStripItem>().First(i => i.Text == "Jalvolix");
            button.PerformClick();
            var window = Application.OpenForms.OfType<JalvolixWindow>().Single();
            // A second click brings back the same window instead of opening a new one.
            button.PerformClick();
            Assert.Same(window, Application.OpenForms.OfType<JalvolixWindow>().Single());
            window.Close();
        }

        [Fact]
        public void SafeShowsTheErrorInsteadOfThrowing()
        {
            // The message box is the only new window; the exception must not escape.
            string shown = null;
            // A WinForms timer ticks on the UI thread while the message box runs its modal loop;
            // the tick closes every form other than the editor and records its title.
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    if (!(form is Grasshopper.GUI.GH_DocumentEditor))
                    {
                        shown = form.Text;
                        form.Close();
                    }
                timer.Stop();
            };
            timer.Start();
            // If Safe let the exception through, the test would fail here before reaching the
            // assertion.
            Ui.Safe(() => throw new InvalidOperationException("boom"));
            timer.Dispose();
            Assert.Equal(Brand.Name, shown);
        }

        [Fact]
        public void LuminanceTellsTheLightCanvasFromTheDarkOne()
        {
            // The light canvas colour scores above 0.45 and the dark one below 0.35.
            Assert.True(Ui.Luminance(Color.FromArgb(212, 208, 200)) > 0.45);
            Assert.True(Ui.Luminance(Color.FromArgb(44, 44, 46)) < 0.35);
            Assert.True(Ui.IsDark(Ui.DarkPaper));
        }

        [Fact]
        public void ClosestStaysOnTheSegment()
        {
            PointF a = new PointF(0, 0), b = new PointF(10, 0);
            // A point is projected onto the segment and clamped: (4, 5) lands on (4, 0), while
            // points past either end give that end.
            Assert.Equal(new PointF(4, 0), WireGeometry.Closest(a, b, new PointF(4, 5)));
            Assert.Equal(a, WireGeometry.Closest(a, b, new PointF(-4, 5)));
            Assert.Equal(b, WireGeometry.Closest(a, b, new PointF(14, -5)));
        }
    }
}
