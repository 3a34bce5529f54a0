/*
 * Runs the Colours tab, the canvas context menus and the colour parsing rules against the live
 * editor. ColourBook.Library is the shared library these tests add to and save. Modal answers a
 * modal dialog from a timer scheduled before the click that opens it, because that click does not
 * return until the dialog closes. It also walks control trees and feeds a control the same
 * messages and handlers that Windows Forms would.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Grasshopper.Kernel.Special;
using Xunit;

namespace Jalvolix.Tests
{
    /// <summary>The Colours tab, opened from the toolbar, working on the library and the canvas.</summary>
    public class ColoursTabTests
    {
        /// <summary>
        /// Opens the window through its toolbar item and picks the view. DoEvents lets pending
        /// window messages run before the test reaches into the page.
        /// </summary>
        static ColoursPage Open(int view)
        {
            Host.Toolbar.Items.Cast<ToolStripItem>().Single(i => i.Text == "Colours").PerformClick();
            var page = JalvolixWindow.Open(null).Colours;
            page.View = view;
            Application.DoEvents();
            return page;
        }

        [Fact]
        public void ImportMergesAPaletteFileWithItsNamesAndColours()
        {
            var page = Open(1);
            string file = Path.Combine(Host.Data, "Studio.json");
            // The data folder may not exist yet. The file mixes a hex string, a channel object and
            // a colour list under named keys.
            Directory.CreateDirectory(Host.Data);
            File.WriteAllText(file, "{\"Sky\":\"#87CEEB\",\"Clay\":{\"r\":196,\"g\":64,\"b\":42},\"Warm\":[\"#FF0000\",\"#FFFF00\"]}");
            // The counts are taken first, so the assertions look only at what Import appends.
            int colours = ColourBook.Library.Colours.Count, gradients = ColourBook.Library.Gradients.Count;
            page.Import(file);
            var added = ColourBook.Library.Colours.Skip(colours).ToList();
            Assert.Equal(new[] { "Sky", "Clay" }, added.Select(c => c.Name));
            Assert.Equal(new[] { unchecked((int)0xFF87CEEB), unchecked((int)0xFFC4402A) }, added.Select(c => c.Argb));
            // Title joins the gradient's name and its source.
            Assert.Equal("Warm · Imported", ColourBook.Library.Gradients.Skip(gradients).Single().Title);
            // The page was opened on view 1, so this shows Import switches it to 0.
            Assert.Equal(0, page.View);
            // Import also saves, so the saved library on disk must already hold Clay.
            Assert.Contains(ColourStore.Load(ColourBook.Path).Colours, c => c.Name == "Clay");
        }

        [Fact]
        public void PastedColoursBecomeOneNamedGradient()
        {
            var page = Open(1);
            // The answer is set up before the click, because the click blocks inside the modal
            // dialog until the timer fills it in and presses its button.
            Modal.Answer<PasteColours>(paste =>
            {
                var boxes = Modal.All<TextBox>(paste).ToList();
                // Three colours in three notations go in the multiline box, and the gradient name
                // goes in the single-line box.
                boxes.Single(b => b.Multiline).Text = "#000000\n0.5, 0.5, 0.5\nrgb(255, 0, 0)";
                boxes.Single(b => !b.Multiline).Text = "Ember";
                Modal.Click(paste, "Add as a gradient");
            });
            Modal.Click(page, "Paste…");
            var pasted = ColourBook.Library.Gradients.Last();
            Assert.Equal("Ember · Pasted", pasted.Title);
            // Three colours give evenly spaced stops, and the last one is red from the rgb line.
            Assert.Equal(new[] { 0.0, 0.5, 1.0 }, pasted.Stops.Select(s => s.Position));
            Assert.Equal(unchecked((int)0xFFFF0000), pasted.Stops[2].Argb);
        }

        [Fact]
        public void PresetsAreAddedAsCopies()
        {
            var page = Open(1);
            Modal.Answer<PresetPicker>(picker =>
            {
                var list = Modal.All<ListBox>(picker).Single();
                // The preset is selected by its index among the listed GradientEntry items.
                list.SetSelected(list.Items.Cast<GradientEntry>().ToList().FindIndex(g => g.Name == "Plasma"), true);
                Modal.Click(picker, "Add to library");
            });
            Modal.Click(page, "Presets…");
            var added = ColourBook.Library.Gradients.Last();
            var preset = ColourPresets.All.Single(g => g.Name == "Plasma");
            // The added gradient is a separate object with the same stop colours, and changing it
            // leaves the preset untouched.
            Assert.NotSame(preset, added);
            Assert.Equal(preset.Stops.Select(s => s.Argb), added.Stops.Select(s => s.Argb));
            added.Stops[0].Argb = 0;
            Assert.NotEqual(0, preset.Stops[0].Argb);
        }

        [Fact]
        public void InsertSwatchPlacesTheChosenColourInTheDocument()
        {
            var document = Host.Fresh();
            var page = Open(0);
            var list = Modal.All<DragList>(page).First(l => l.Visible);
            // Only the first library colour is selected before inserting.
            list.ClearSelected();
            list.SetSelected(0, true);
            var entry = ColourBook.Library.Colours[0];
            Modal.Click(page, "Insert swatch");
            var swatch = document.Objects.OfType<GH_ColourSwatch>().Single();
            Assert.Equal(entry.Argb, swatch.SwatchColour.ToArgb());
            Assert.Equal(entry.Name, swatch.NickName);
            // The insertion is a single undo record, so one Undo removes the swatch.
            document.UndoServer.Undo();
            Assert.Empty(document.Objects.OfType<GH_ColourSwatch>());
        }
    }

    /// <summary>The colour entries of a canvas object's own context menu.</summary>
    public class ColourMenuTests
    {
        [Fact]
        public void AGroupsMenuRecolorsItFromTheLibraryAndUndoRestores()
        {
            var document = Host.Fresh();
            var canvas = Host.Editor.Canvas;
            var group = document.Objects.OfType<GH_Group>().Single();
            var before = group.Colour;
            // The press goes just inside the group's top-left corner, so the menu built is the
            // group's own.
            var at = new PointF(group.Attributes.Bounds.Left + 10, group.Attributes.Bounds.Top + 4);
            var menu = Mouse.Menu(canvas, at);
            var colours = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Jalvolix colours");
            var entry = ColourBook.Library.Colours.Last();
            // Last picks the final item with that name, matching the last library entry even if
            // names repeat.
            colours.DropDownItems.OfType<ToolStripMenuItem>().Last(i => i.Text == entry.Name).PerformClick();
            menu.Close();
            // The group keeps its previous alpha and takes only the entry's red, green and blue.
            Assert.Equal(Color.FromArgb(before.A, entry.Colour).ToArgb(), group.Colour.ToArgb());
            document.UndoServer.Undo();
            Assert.Equal(before.ToArgb(), group.Colour.ToArgb());
        }

        [Fact]
        public void APanelsMenuGetsOneEntryThoughTwoPatchedMethodsBuildIt()
        {
            var panel = Host.Fresh().Objects.OfType<GH_Panel>().Single();
            var menu = Mouse.Menu(Host.Editor.Canvas, new PointF(panel.Attributes.Bounds.Left + 20, panel.Attributes.Bounds.Top + 40));
            // Single fails if both patched builders add the submenu, so the menu must show it
            // once.
            Assert.Single(menu.Items.OfType<ToolStripMenuItem>(), i => i.Text == "Jalvolix colours");
            menu.Close();
        }
    }

    /// <summary>The mends to what a user types or imports.</summary>
    public class ColourParseRuleTests
    {
        [Fact]
        public void AnOverflowingChannelGivesNoColourAndTheRestIsRead()
        {
            // The overflowing R channel drops that colour only. The hex after it still parses to
            // lime.
            Assert.Equal(new[] { Color.Lime.ToArgb() }, ColourText.Parse("R:99999999999,G:0,B:0 #00FF00").Select(c => c.ToArgb()));
        }

        [Fact]
        public void AColourUnderHexTakesTheNameOfItsObject()
        {
            var read = ColourFiles.Read(Encoding.UTF8.GetBytes("[{\"name\":\"Sunset\",\"hex\":\"#FF0000\"}]"), "x.json");
            // The hex member holds the colour, and the object's name member names it.
            Assert.Equal("Sunset", read.Colours.Single().Name);
        }

        [Fact]
        public void AColourWordIsKeptAsAName()
        {
            var read = ColourFiles.Read(Encoding.UTF8.GetBytes("[{\"name\":\"Green\",\"hex\":\"#2E8B57\"},{\"name\":\"#00FF00\",\"hex\":\"#00FF00\"}]"), "Mine.json");
            // A colour word such as Green is kept as the name. A name that is itself a colour is
            // replaced by the file name and the colour's position, here Mine 2.
            Assert.Equal(new[] { "Green", "Mine 2" }, read.Colours.Select(c => c.Name));
        }
    }

    /// <summary>
    /// Answers a modal dialog from a timer that runs inside its modal loop, so a test never blocks;
    /// whatever is still modal after ten seconds is closed.
    /// </summary>
    internal static class Modal
    {
        /// <summary>
        /// A Windows Forms timer ticks every 50 ms on the UI thread, which a modal loop keeps
        /// pumping. After 200 ticks without a visible T, about ten seconds, every modal form is
        /// closed so the waiting click returns.
        /// </summary>
        internal static void Answer<T>(Action<T> act) where T : Form
        {
            var timer = new Timer { Interval = 50 };
            int ticks = 0;
            timer.Tick += delegate
            {
                // OpenForms is copied to a list first, so opening or closing forms while it is
                // walked cannot break the walk.
                var form = Application.OpenForms.Cast<Form>().ToList().OfType<T>().FirstOrDefault(f => f.Visible);
                // The timer stops before act runs, so act's own clicks cannot lead to a second
                // answer.
                if (form != null) { timer.Stop(); act(form); return; }
                if (++ticks < 200) return;
                timer.Stop();
                foreach (var open in Application.OpenForms.Cast<Form>().ToList().Where(f => f.Modal)) open.Close();
            };
            timer.Start();
        }

        /// <summary>
        /// The search is lazy and depth first, yielding each parent before its children.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<T> All<T>(Control root) where T : Control
        {
            foreach (Control child in root.Controls)
            {
                if (child is T found) yield return found;
                foreach (var inner in All<T>(child)) yield return inner;
            }
        }

        /// <summary>
        /// Single throws unless exactly one visible button has that exact text.
        /// </summary>
        internal static void Click(Control root, string text) =>
            All<Button>(root).Single(b => b.Text == text && b.Visible).PerformClick();

        /// <summary>A window message as the message loop hands it on: the control's PreProcessMessage first, then its WndProc.</summary>
        internal static void Send(Control control, int msg, int wparam = 0, int lparam = 0)
        {
            // The control's handle is used for the message, so the handle is created if it did not
            // exist yet.
            var m = Message.Create(control.Handle, msg, (IntPtr)wparam, (IntPtr)lparam);
            // WndProc is protected, so it is reached through reflection, and only when
            // PreProcessMessage has not already handled the message.
            if (!control.PreProcessMessage(ref m))
                typeof(Control).GetMethod("WndProc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(control, new object[] { m });
        }

        /// <summary>A left double-click at (4, 4), as Windows sends it: down, up, double-click down, up.</summary>
        internal static void DoubleClick(Control control)
        {
            // The button-down messages carry 1 in wparam and the ups carry 0. The lparam packs y
            // in the high word and x in the low word, so 4 << 16 | 4 is (4, 4).
            foreach (int msg in new[] { 0x201, 0x202, 0x203, 0x202 }) Send(control, msg, msg == 0x202 ? 0 : 1, 4 << 16 | 4);
        }

        /// <summary>A control's own protected On* handler, as Windows Forms calls it for an input.</summary>
        internal static void Raise(Control control, string name, object args) =>
            typeof(Control).GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(control, new[] { args });
    }
}
