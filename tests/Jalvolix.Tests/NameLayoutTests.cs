/*
 * Tests for NameLayout.Plan, which compares boxes before and after names are widened and returns
 * how far each box must shift sideways. The checks cover rejected input, an unchanged layout, a
 * wired neighbour pushed from another row, an unwired box pushed within its own row, boxes in
 * other rows left alone, and group frames kept apart. Every box is 20 high, so rows are told apart
 * by their top alone.
 */
using System;
using System.Drawing;
using Jalvolix;
using Xunit;

namespace Jalvolix.Tests
{
    public class NameLayoutTests
    {
        /// <summary>
        /// Fixing the height at 20 means a top of 50 always puts a box in a different row from one
        /// at 0.
        /// </summary>
        static RectangleF Box(float left, float top, float width) => new RectangleF(left, top, width, 20);

        [Fact]
        public void PlanRefusesMismatchedOrInvalidInput()
        {
            var one = new[] { Box(0, 0, 10) };
            // Before and after arrays must be the same length, the spacing may not be negative,
            // and a NaN width is rejected.
            Assert.Throws<ArgumentException>(() => NameLayout.Plan(one, new RectangleF[0], null, 20, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => NameLayout.Plan(one, one, null, -1, 0));
            Assert.Throws<ArgumentException>(() => NameLayout.Plan(one, new[] { new RectangleF(0, 0, float.NaN, 20) }, null, 20, 0));
        }

        [Fact]
        public void PlanOfAnUnchangedLayoutMovesNothing()
        {
            var boxes = new[] { Box(0, 0, 100), Box(150, 0, 100) };
            Assert.Equal(new float[2], NameLayout.Plan(boxes, boxes, new[] { new[] { 0, 1 } }, 20, 0));
        }

        [Fact]
        public void PlanPushesAWiredNeighbourInAnotherRowAndKeepsItsWiderGap()
        {
            var before = new[] { Box(0, 0, 100), Box(150, 50, 100) };
            var after = new[] { Box(0, 0, 200), Box(150, 50, 100) };
            // Box 0's right edge moves from 100 to 200; box 1, wired to it from another row, had a
            // 50 gap, wider than the 20 spacing, so it is pushed the full 100 to keep that gap.
            Assert.Equal(new[] { 0f, 100f }, NameLayout.Plan(before, after, new[] { new[] { 1, 0 } }, 20, 0));
        }

        [Fact]
        public void PlanPushesAnUnwiredBoxInTheSameRow()
        {
            var before = new[] { Box(0, 0, 100), Box(130, 0, 100) };
            var after = new[] { Box(0, 0, 200), Box(130, 0, 100) };
            // Unwired but in the same row, box 1 keeps its earlier 30 gap, so it also moves by
            // 100.
            Assert.Equal(new[] { 0f, 100f }, NameLayout.Plan(before, after, null, 20, 0));
        }

        [Fact]
        public void PlanLeavesBoxesInOtherRowsAlone()
        {
            var before = new[] { Box(0, 0, 100), Box(0, 50, 100) };
            var after = new[] { Box(0, 0, 200), Box(0, 50, 100) };
            // Box 1 sits in another row and has no wire, so the widened box 0 leaves it in place.
            Assert.Equal(new[] { 0f, 0f }, NameLayout.Plan(before, after, null, 20, 0));
        }

        [Fact]
        public void PlanKeepsGroupFramesClear()
        {
            var before = new[] { Box(10, 10, 100), Box(150, 10, 100) };
            var after = new[] { Box(10, 10, 200), Box(150, 10, 100) };
            var groups = new[]
            {
                new NameLayout.Group { Bounds = new RectangleF(0, 0, 120, 40), Members = new[] { 0 } },
                new NameLayout.Group { Bounds = new RectangleF(140, 0, 120, 40), Members = new[] { 1 } },
            };
            // Frame margins 10 + 10 and the 10 spacing between the frames: 150 + 30 = 180 apart.
            Assert.Equal(new[] { 0f, 90f }, NameLayout.Plan(before, after, null, 10, 0, groups, true));
            // Without frames only the boxes count: box 0 now ends at 210, and a spacing of 10 puts
            // box 1 at 220, a shift of 70.
            Assert.Equal(new[] { 0f, 70f }, NameLayout.Plan(before, after, null, 10, 0, null, true));
        }
    }
}
