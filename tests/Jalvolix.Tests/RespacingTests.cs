/*
 * Tests Respacing.Plan, which returns the sideways shift for each box when wired chains are closed
 * up to a given spacing. An optional reach limits which gaps count as close enough to close.
 * Within a row, unwired boxes keep a smaller gap but are pushed clear when they overlap, and a
 * feeder with no inputs moves with the box it feeds unless that would make it collide.
 */
using System;
using System.Drawing;
using Jalvolix;
using Xunit;

namespace Jalvolix.Tests
{
    public class RespacingTests
    {
        static RectangleF Box(float left, float top, float width, float height = 20) => new RectangleF(left, top, width, height);

        [Fact]
        public void PlanRefusesBoundsThatDoNotPair()
        {
            Assert.Throws<ArgumentException>(() => Respacing.Plan(new[] { Box(0, 0, 10) }, new RectangleF[0], null, 30));
        }

        [Fact]
        public void PlanClosesAChainToTheSpacing()
        {
            var boxes = new[] { Box(0, 0, 100), Box(200, 0, 100), Box(400, 0, 100) };
            var wires = new[] { new[] { 0, 1 }, new[] { 1, 2 }, new[] { 1, 2 } };
            // With spacing 30, box 1 moves from 200 to 130 (−70) and box 2 from 400 to 260 (−140);
            // the repeated 1→2 wire does not double the shift.
            Assert.Equal(new[] { 0f, -70f, -140f }, Respacing.Plan(boxes, boxes, wires, 30));
        }

        [Theory]
        [InlineData(50f, 0f)]
        [InlineData(float.NaN, -70f)]
        public void PlanKeepsTheGapBeyondReach(float reach, float shift)
        {
            var boxes = new[] { Box(0, 0, 100), Box(200, 0, 100) };
            Assert.Equal(new[] { 0f, shift }, Respacing.Plan(boxes, boxes, new[] { new[] { 0, 1 } }, 30, reach));
        }

        [Theory]
        [InlineData(110f, 0f)]
        [InlineData(80f, 50f)]
        public void PlanKeepsASmallerRowGapAndPushesOverlapsAFullSpacing(float left, float shift)
        {
            // A box at 110 keeps its 10 gap, smaller than the spacing; one at 80 overlaps by 20
            // and is pushed to 130, a full spacing from the right edge at 100.
            var boxes = new[] { Box(0, 0, 100), Box(left, 0, 100) };
            Assert.Equal(new[] { 0f, shift }, Respacing.Plan(boxes, boxes, null, 30));
        }

        [Fact]
        public void PlanMovesAnInputlessFeederWithTheChainItFeeds()
        {
            var boxes = new[] { Box(0, 0, 100), Box(200, 0, 100), Box(400, 0, 100), Box(300, 50, 50) };
            var wires = new[] { new[] { 0, 1 }, new[] { 1, 2 }, new[] { 3, 2 } };
            // Box 3 has no inputs and feeds box 2, so it takes box 2's shift of −140.
            Assert.Equal(new[] { 0f, -70f, -140f, -140f }, Respacing.Plan(boxes, boxes, wires, 30));
        }

        [Fact]
        public void PlanLeavesAFeederInPlaceWhenFollowingWouldCollide()
        {
            var boxes = new[] { Box(0, 0, 100, 40), Box(200, 0, 100), Box(400, 0, 100), Box(150, 25, 40) };
            var wires = new[] { new[] { 0, 1 }, new[] { 1, 2 }, new[] { 3, 2 } };
            // Shifting the feeder from 150 to 10 would overlap box 0, which spans y 0–40 against
            // the feeder's 25–65, so the feeder stays put.
            Assert.Equal(new[] { 0f, -70f, -140f, 0f }, Respacing.Plan(boxes, boxes, wires, 30));
        }
    }
}
