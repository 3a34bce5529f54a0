/*
 * Tests of the toolbar options, the tidy command and full-name display, run against the live
 * editor that Host provides and reset with Host.Fresh. They edit settings through the options
 * dialog and toolbar buttons, then check that values take effect at once and are written to disk
 * after a pause or when the dialog closes. They also check that tidying and name widening move
 * only what they should and leave a single undo record that restores every pivot. Each test
 * restores any toggle it changes so later tests start from the saved settings.
 */
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Xunit;

namespace Jalvolix.Tests
{
    public class OptionsTests
    {
        /// <summary>
        /// First throws when no object has the name, so a renamed example fails here.
        /// </summary>
        static IGH_DocumentObject Find(GH_Document document, string name) => document.Objects.First(o => o.Name == name);

        /// <summary>
        /// Pivots in document order; comparisons against this snapshot assume no object is added or
        /// reordered in between.
        /// </summary>
        static PointF[] Places(GH_Document document) => document.Objects.Select(o => o.Attributes.Pivot).ToArray();

        /// <summary>
        /// Buttons are found by their image reference; Single throws if two buttons share an image.
        /// </summary>
        static ToolStripButton Button(Image image) =>
            (ToolStripButton)Host.Toolbar.Items.Cast<ToolStripItem>().Single(i => i.Image == image);

        [Fact]
        public void OptionsPublishEditsLiveAndSaveThemAfterThePauseOrOnClose()
        {
            Host.Fresh();
            // The live spacing starts out equal to the saved setting.
            Assert.Equal(ShelfRuntime.Settings.NameSpacing, FullNames.Spacing);
            Button(Brand.Options).PerformClick();
            // A second click must not open a second dialog; exactly one SnapOptions is expected
            // afterwards.
            Button(Brand.Options).PerformClick();
            var dialog = Application.OpenForms.OfType<SnapOptions>().Single();
            try
            {
                var spacing = Modal.All<NumericUpDown>(dialog).Single(n => n.AccessibleName == "Spacing between components (px)");
                float was = FullNames.Spacing;
                // Changing the control publishes the value at once, before anything is saved.
                spacing.Value = 120;
                Assert.Equal(120f, FullNames.Spacing);
                var clock = Stopwatch.StartNew();
                // The save happens after a pause, so the loop pumps messages for up to 3 seconds
                // in 20 ms steps to let the delayed write run on the UI thread.
                while (ShelfRuntime.LoadSettings().NameSpacing != 120 && clock.ElapsedMilliseconds < 3000)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Assert.Equal(120f, ShelfRuntime.LoadSettings().NameSpacing);

                // The dialog's cut box and the toolbar's Cut button follow each other.
                var cut = Modal.All<CheckBox>(dialog).Single(c => c.Text == "Ctrl + left drag");
                // The dialog box and the toolbar Cut button share one state: changing either one
                // updates the other.
                bool cutting = cut.Checked;
                cut.Checked = !cutting;
                Assert.Equal(!cutting, CanvasGestures.CutEnabled);
                Assert.Equal(!cutting, Button(Brand.Cut).Checked);
                Button(Brand.Cut).PerformClick();
                Assert.Equal(cutting, cut.Checked);

                // Restores the original spacing before closing, so the next test loads the saved
                // value.
                spacing.Value = (decimal)was;
                dialog.Close();
                // Closing writes the value at once, with no pause to wait for.
                Assert.Equal(was, ShelfRuntime.LoadSettings().NameSpacing);
            }
            finally { dialog.Close(); }
        }

        [Fact]
        public void TidyClosesAWideGapBetweenWiredComponentsToTheSpacingInOneUndo()
        {
            var document = Host.Fresh();
            var power = Find(document, "Power of 10");
            var addition = Find(document, "Addition");
            // The gap is measured between the bounds of the two components, not between their
            // pivots.
            float Gap() => addition.Attributes.Bounds.Left - power.Attributes.Bounds.Right;
            // Precondition: the example starts with a gap more than twice the spacing, so tidying
            // must close it.
            Assert.True(Gap() > FullNames.Spacing * 2);
            var start = Places(document);

            ShelfRuntime.RunCommand("tidy");
            // Compared to 3 decimal places, since positions are floats.
            Assert.Equal(FullNames.Spacing, Gap(), 3);
            // Tidy records all its moves as one undo step, and undoing that step restores every
            // pivot.
            Assert.Equal(1, document.UndoServer.UndoCount);
            document.UndoServer.Undo();
            Assert.Equal(start, Places(document));
        }

        [Fact]
        public void TidyOnTwoSelectedObjectsMovesOnlyThem()
        {
            var document = Host.Fresh();
            var addition = Find(document, "Addition");
            var panel = Find(document, "Panel");
            // With a selection, tidy works only on the selected pair.
            addition.Attributes.Selected = panel.Attributes.Selected = true;
            var start = Places(document);

            ShelfRuntime.RunCommand("tidy");
            Assert.Equal(FullNames.Spacing, panel.Attributes.Bounds.Left - addition.Attributes.Bounds.Right, 3);
            // The index in Where lines each object up with its starting pivot, which relies on the
            // document order staying the same.
            var moved = document.Objects.Where((o, i) => o.Attributes.Pivot != start[i]).ToList();
            // Addition stays put as the anchor; only the Panel moves, to sit one spacing to its
            // right.
            Assert.Equal(new[] { panel }, moved);
        }

        [Fact]
        public void FullNamesWidenAndMakeRoomAndSwitchingBackRestoresUnlessEdited()
        {
            var document = Host.Fresh();
            var button = Button(Brand.FullNames);
            var power = Find(document, "Power of 10");
            var addition = Find(document, "Addition");
            var start = Places(document);
            float width = power.Attributes.Bounds.Width;
            try
            {
                // Switching on widens the names, pushes Addition right to keep at least the
                // spacing, and records one undo step.
                button.PerformClick();
                Assert.True(button.Checked);
                Assert.True(power.Attributes.Bounds.Width > width);
                Assert.True(addition.Attributes.Pivot.X > start[document.Objects.IndexOf(addition)].X);
                Assert.True(addition.Attributes.Bounds.Left - power.Attributes.Bounds.Right >= FullNames.Spacing);
                Assert.Equal(1, document.UndoServer.UndoCount);

                // Switching off puts every pivot back where it started.
                button.PerformClick();
                Assert.False(button.Checked);
                Assert.Equal(start, Places(document));

                button.PerformClick();
                var panel = Find(document, "Panel");
                // Moving the Panel down by 200 edits the layout while names are full, so switching
                // off no longer restores Addition's position.
                panel.Attributes.Pivot = new PointF(panel.Attributes.Pivot.X, panel.Attributes.Pivot.Y + 200);
                button.PerformClick();
                Assert.NotEqual(start[document.Objects.IndexOf(addition)].X, addition.Attributes.Pivot.X);
            }
            finally { if (FullNames.On) button.PerformClick(); }
        }

        [Fact]
        public void WithoutKeepingTheSpacingOnlyTheNamesChange()
        {
            var document = Host.Fresh();
            var power = Find(document, "Power of 10");
            var start = Places(document);
            float width = power.Attributes.Bounds.Width;
            // With respacing off, Switch only widens names: no pivot moves and no undo step is
            // recorded.
            FullNames.Respace = false;
            try
            {
                FullNames.Switch(Host.Editor.Canvas);
                Assert.True(power.Attributes.Bounds.Width > width);
                Assert.Equal(start, Places(document));
                Assert.Equal(0, document.UndoServer.UndoCount);
            }
            finally
            {
                if (FullNames.On) FullNames.Switch(Host.Editor.Canvas);
                // Respace is reset from the saved settings rather than to true, so the user's
                // choice is kept.
                FullNames.Respace = ShelfRuntime.Settings.RespaceNames;
            }
        }
    }
}
