/*
 * Drives the live editor canvas through synthetic mouse and key input to check the gestures.
 * Dragging a component or a group's outline snaps it to a neighbour. Escape puts a drag back, and
 * a Ctrl stroke cuts the wires it crosses. The cut toggle is saved, and resizing a panel snaps
 * too. Each test starts from Host.Fresh(), a new document that holds an Addition component, a
 * Panel and a group named Powers. The tests check the undo count, so each gesture must leave
 * exactly one undo record or none.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Xunit;

namespace Jalvolix.Tests
{
    public class CanvasGesturesTests
    {
        /// <summary>
        /// First throws if no object of type T has that Name, so a renamed fixture object fails
        /// here rather than later.
        /// </summary>
        static T Find<T>(GH_Document document, string name) where T : IGH_DocumentObject =>
            document.Objects.OfType<T>().First(o => o.Name == name);

        static PointF Middle(RectangleF box) => new PointF(box.Left + box.Width / 2, box.Top + box.Height / 2);

        /// <summary>A left press as the canvas would report it, for StartCut, which takes the modifiers itself.</summary>
        static GH_CanvasMouseEvent Press(GH_Canvas canvas, PointF at)
        {
            // MouseEventArgs takes whole control pixels, so the canvas point goes through the
            // viewport transform and is rounded.
            var point = Point.Round(canvas.Viewport.CanvasToControl(at));
            return new GH_CanvasMouseEvent(canvas.Viewport, new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
        }

        /// <summary>
        /// Runs the canvas's own OnKeyDown, as if the key had been pressed while the canvas had
        /// focus.
        /// </summary>
        static void Key(GH_Canvas canvas, Keys key) => Modal.Raise(canvas, "OnKeyDown", new KeyEventArgs(key));

        [Fact]
        public void DraggingAComponentNearAnotherLinesItUpAndUndoReturnsIt()
        {
            var canvas = Host.Editor.Canvas;
            var document = Host.Fresh();
            var addition = Find<IGH_Component>(document, "Addition");
            var panel = Find<GH_Panel>(document, "Panel");
            var start = addition.Attributes.Pivot;
            var box = addition.Attributes.Bounds;
            // Released with its right edge 4 units short of the panel's left edge.
            float dx = panel.Attributes.Bounds.Left - 4 - box.Right;
            var from = Middle(box);
            Mouse.Drag(canvas, from, new PointF(from.X + dx, from.Y));

            // The edges must agree to three decimal places, and the move must have made exactly
            // one undo record, which restores the old pivot.
            Assert.Equal(panel.Attributes.Bounds.Left, addition.Attributes.Bounds.Right, 3);
            Assert.Equal(1, document.UndoServer.UndoCount);
            document.UndoServer.Undo();
            Assert.Equal(start, addition.Attributes.Pivot);
        }

        [Fact]
        public void AGroupDragSnapsToGroupsOnlyAndEscapePutsItBack()
        {
            var canvas = Host.Editor.Canvas;
            var document = Host.Fresh();
            var addition = Find<IGH_Component>(document, "Addition");
            var sum = new GH_Group { NickName = "Sum" };
            // A second group holding only the addition, so the drag below can find a group outline
            // to snap to.
            sum.AddObject(addition.InstanceGuid);
            document.AddObject(sum, false, 0);
            var powers = document.Objects.OfType<GH_Group>().First(g => g.NickName == "Powers");
            var box = powers.Attributes.Bounds;
            // Pressed on the outline's title strip, where no member is; released 1 short of the
            // component's left edge and 5 short of its group's outline.
            var from = new PointF(box.Left + 6, box.Top + 4);
            // The release point moves Powers' right edge to 1 short of the addition's left edge.
            // The assertion then expects it on Sum's outline, which is 5 away, so a group drag
            // ignores the nearer component edge.
            var to = new PointF(from.X + addition.Attributes.Bounds.Left - 1 - box.Right, from.Y);
            Mouse.Drag(canvas, from, to);
            Assert.Equal(sum.Attributes.Bounds.Left, powers.Attributes.Bounds.Right, 3);

            // A second drag is cancelled mid-move. Escape must restore the bounds exactly and end
            // the interaction, and it must add no undo record beyond the first drag's one.
            box = powers.Attributes.Bounds;
            Mouse.Down(canvas, new PointF(box.Left + 6, box.Top + 4));
            Mouse.Move(canvas, new PointF(box.Left + 80, box.Top + 90));
            Key(canvas, Keys.Escape);
            Assert.Equal(box, powers.Attributes.Bounds);
            Assert.Null(canvas.ActiveInteraction);
            Assert.Equal(1, document.UndoServer.UndoCount);
        }

        [Fact]
        public void ACutStrokeRemovesTheWiresItCrossesInOneUndo()
        {
            var canvas = Host.Editor.Canvas;
            var document = Host.Fresh();
            var gestures = ShelfRuntime.Gestures;
            var addition = Find<IGH_Component>(document, "Addition");
            var panel = Find<GH_Panel>(document, "Panel");
            var output = addition.Params.Output[0];

            // A Ctrl press on a component stays Grasshopper's.
            Assert.False(gestures.StartCut(Press(canvas, Middle(addition.Attributes.Bounds)), Keys.Control));
            Assert.IsNotType<CutInteraction>(canvas.ActiveInteraction);

            // Down and up across the one wire between the addition and the panel.
            float x = (addition.Attributes.Bounds.Right + panel.Attributes.Bounds.Left) / 2;
            float top = addition.Attributes.Bounds.Top - 30, bottom = panel.Attributes.Bounds.Bottom + 30;
            // The stroke runs vertically, 30 units above the addition and 30 below the panel,
            // midway between them, so it crosses only the wire that joins them.
            Assert.True(gestures.StartCut(Press(canvas, new PointF(x, top)), Keys.Control));
            Mouse.Move(canvas, new PointF(x, bottom));
            // Escape drops the stroke before release, so the wire must still be there.
            Key(canvas, Keys.Escape);
            Assert.Contains(output, panel.Sources);

            Assert.True(gestures.StartCut(Press(canvas, new PointF(x, top)), Keys.Control));
            Mouse.Move(canvas, new PointF(x, bottom));
            Mouse.Up(canvas, new PointF(x, bottom));
            Assert.Empty(panel.Sources);
            // Only the crossed wire goes, so the three wires into the document's component inputs
            // stay.
            Assert.Equal(3, document.Objects.OfType<IGH_Component>().Sum(c => c.Params.Input.Sum(p => p.SourceCount)));
            // The removal is one undo record, and undoing it reconnects the panel to the
            // addition's output.
            Assert.Equal(1, document.UndoServer.UndoCount);
            document.UndoServer.Undo();
            Assert.Contains(output, panel.Sources);
        }

        [Fact]
        public void TheCutButtonTurnsTheCutOffAndSavesIt()
        {
            var canvas = Host.Editor.Canvas;
            Host.Fresh();
            // Single finds the toolbar button by its Brand.Cut image, so a second button with that
            // image would make this throw.
            var button = (ToolStripButton)Host.Toolbar.Items.Cast<ToolStripItem>().Single(i => i.Image == Brand.Cut);
            bool was = ShelfRuntime.Settings.CutWires;
            // The click flips the saved setting, so the finally block clicks again to leave the
            // stored state as it was for other tests.
            button.PerformClick();
            try
            {
                Assert.Equal(!was, button.Checked);
                Assert.Equal(!was, CanvasGestures.CutEnabled);
                // The new value is checked three times: on the button, in the static
                // CanvasGestures flag, and in freshly loaded settings, which shows it was written
                // to storage.
                Assert.Equal(!was, ShelfRuntime.LoadSettings().CutWires);
                // Off, a Ctrl press on empty canvas is left to Grasshopper.
                Assert.Equal(!was, ShelfRuntime.Gestures.StartCut(Press(canvas, new PointF(-500, -500)), Keys.Control));
                canvas.ActiveInteraction = null;
            }
            finally { button.PerformClick(); }
            Assert.Equal(was, button.Checked);
        }

        [Fact]
        public void LoadingPublishesTheSavedSnapping()
        {
            // Reading Host.Editor is enough to load the editor, which must then copy the saved
            // snapping, align and cut settings into CanvasGestures.
            _ = Host.Editor;
            Assert.Same(ShelfRuntime.Settings.Snapping, CanvasGestures.Snapping);
            Assert.Equal(ShelfRuntime.Settings.SnapAlign, CanvasGestures.SnapEnabled);
            Assert.Equal(ShelfRuntime.Settings.CutWires, CanvasGestures.CutEnabled);
        }

        [Fact]
        public void ResizingAPanelTowardsAnotherEdgeSnapsIt()
        {
            var canvas = Host.Editor.Canvas;
            var document = Host.Fresh();
            var addition = Find<IGH_Component>(document, "Addition");
            var panel = Find<GH_Panel>(document, "Panel");
            var box = panel.Attributes.Bounds;
            // Grabbed at its left border, away from the input grip, and let go 5 right of the
            // addition's right edge.
            var from = new PointF(box.Left + 2, box.Top + 20);
            // Letting go at the addition's right edge plus 7 puts the panel's left border 5 units
            // to its right. The resize must snap it back onto that edge and leave the right border
            // where it was.
            Mouse.Drag(canvas, from, new PointF(addition.Attributes.Bounds.Right + 7, from.Y));
            // ResizeSnap.Failure must stay null, and the edge checks follow only after it does.
            Assert.Null(ResizeSnap.Failure);
            Assert.Equal(addition.Attributes.Bounds.Right, panel.Attributes.Bounds.Left, 3);
            Assert.Equal(box.Right, panel.Attributes.Bounds.Right, 3);
        }
    }
}
