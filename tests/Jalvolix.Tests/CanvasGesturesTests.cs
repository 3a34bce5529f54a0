using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Xunit;

namespace Jalvolix.Tests
{
    public class CanvasGesturesTests
    {
        static T Find<T>(GH_Document document, string name) where T : IGH_DocumentObject =>
            document.Objects.OfType<T>().First(o => o.Name == name);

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
            var from = new PointF(box.Left + box.Width / 2, box.Top + box.Height / 2);
            Mouse.Drag(canvas, from, new PointF(from.X + dx, from.Y));

            Assert.Equal(panel.Attributes.Bounds.Left, addition.Attributes.Bounds.Right, 3);
            Assert.Equal(1, document.UndoServer.UndoCount);
            document.UndoServer.Undo();
            Assert.Equal(start, addition.Attributes.Pivot);
        }
    }
}
