/*
 * Tests resize snapping for a 100 × 50 shape next to a single 40 × 40 target spanning x 105–145
 * and y 3–43. Only the edges that the dragged handle moves may snap, and a snap that would make
 * the shape smaller than the minimum size is dropped.
 */
using System.Drawing;
using Grasshopper.GUI.Canvas;
using Xunit;

namespace Jalvolix.Tests
{
    public class ResizeSnapTests
    {
        static readonly RectangleF Shape = new RectangleF(0, 0, 100, 50);
        static readonly RectangleF[] Targets = { new RectangleF(105, 3, 40, 40) };
        /// <summary>
        /// A maximum size large enough never to limit these snaps.
        /// </summary>
        static readonly SizeF Unlimited = new SizeF(5000, 5000);

        /// <summary>
        /// Right snaps the right edge 100 to the target's left at 105; TopRight also pulls the top
        /// from 0 to 3; Bottom brings the bottom from 50 to the target's bottom at 43; Left has no
        /// target edge nearby, so nothing changes.
        /// </summary>
        [Theory]
        [InlineData(GH_BorderTopology.Right, 0f, 0f, 105f, 50f)]
        [InlineData(GH_BorderTopology.TopRight, 0f, 3f, 105f, 50f)]
        [InlineData(GH_BorderTopology.Bottom, 0f, 0f, 100f, 43f)]
        [InlineData(GH_BorderTopology.Left, 0f, 0f, 100f, 50f)]
        public void OnlyTheEdgesTheHandleMovesSnap(GH_BorderTopology handle, float left, float top, float right, float bottom)
        {
            var snapped = ResizeSnap.Snap(Shape, handle, Targets, new SnapSettings(), 1, SizeF.Empty, Unlimited, out _, out _);
            Assert.Equal(RectangleF.FromLTRB(left, top, right, bottom), snapped);
        }

        [Fact]
        public void ASnapBelowTheMinimumSizeIsDropped()
        {
            // With a minimum width of 110, snapping the right edge to 105 would leave a width of
            // 105, so the snap is dropped and no vertical guide is reported.
            var snapped = ResizeSnap.Snap(Shape, GH_BorderTopology.Right, Targets, new SnapSettings(), 1, new SizeF(110, 0), Unlimited, out var guideX, out _);
            Assert.Equal(Shape, snapped);
            Assert.Null(guideX);
        }
    }
}
