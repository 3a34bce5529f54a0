/*
 * Tests AlignmentGeometry. Snap moves a rectangle so that an edge, or a port, lines up with a
 * nearby target, and reports the guide line and kind for each axis. Crosses tells whether two
 * segments meet or pass within a tolerance.
 */
using System.Drawing;
using Xunit;

namespace Jalvolix.Tests
{
    public class AlignmentGeometryTests
    {
        static readonly RectangleF Moving = new RectangleF(0, 0, 20, 20);

        [Fact]
        public void APortTakesTheVerticalAxisOverACloserEdge()
        {
            // Moving's right edge at 20 meets the target's left edge at 30, so x moves by 10. On y
            // the target's top is only 2 away, but the port at y 30 wins, and 30 less the 5 given
            // with it puts y at 25.
            var snap = AlignmentGeometry.Snap(Moving, new[] { new RectangleF(30, 2, 20, 20) },
                new[] { new PointF(60, 30) }, new[] { 5f }, new SnapSettings(), 1,
                out var guideX, out var guideY, out var kindX, out var kindY);
            Assert.Equal(new PointF(10, 25), snap);
            Assert.Equal(new float?[] { 30, 30 }, new[] { guideX, guideY });
            Assert.Equal(new[] { AlignmentGeometry.Edge, AlignmentGeometry.Port }, new[] { kindX, kindY });
        }

        [Theory]
        [InlineData(10f, 1f, 5000f, 10f)]
        [InlineData(15f, 1f, 5000f, 0f)]   // exactly the reach is refused
        [InlineData(10f, 2f, 5000f, 0f)]   // 20 screen pixels at zoom 2
        [InlineData(10f, 1f, 5f, 0f)]      // beyond the radius
        public void EdgesSnapWithinTheScreenReachAndRadius(float gap, float zoom, float radius, float dx)
        {
            // The target's left edge is gap beyond Moving's right edge at 20, so a snap moves x by
            // exactly the gap and a refusal leaves it at 0.
            var snap = AlignmentGeometry.Snap(Moving, new[] { new RectangleF(20 + gap, 0, 20, 20) }, null,
                new SnapSettings { Radius = radius }, zoom, 10, out _, out _, out _, out _);
            Assert.Equal(dx, snap.X);
        }

        [Theory]
        [InlineData(5f, -5f, 5f, 5f, true)]   // across
        [InlineData(0f, 1f, 10f, 1f, true)]   // alongside, within the tolerance
        [InlineData(0f, 3f, 10f, 3f, false)]
        public void CrossesCountsCrossingsAndNearMisses(float cx, float cy, float dx, float dy, bool crosses)
        {
            // The fixed segment lies on y 0 from x 0 to 10 and the tolerance is 2, so the parallel
            // run at y 1 counts and the one at y 3 does not.
            Assert.Equal(crosses, AlignmentGeometry.Crosses(new PointF(0, 0), new PointF(10, 0), new PointF(cx, cy), new PointF(dx, dy), 2));
        }
    }
}
