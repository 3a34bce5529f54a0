/*
 * Tests for the gradient helpers: sampling a colour at a position, blending two colours,
 * resampling into evenly spaced colours, and reversing, evening and sorting stops in place. Each
 * test builds a GradientEntry with Make and compares packed ARGB integers rather than Color
 * values, since Color equality also compares whether a colour is named, so Color.Blue would not
 * equal the same channels made by FromArgb.
 */
using System.Drawing;
using System.Linq;
using Jalvolix;
using Xunit;

namespace Jalvolix.Tests
{
    public class GradientMathTests
    {
        /// <summary>
        /// Reads stops as alternating position and colour pairs; positions must be double literals
        /// such as 0.0, because unboxing an int as double throws, and an odd count throws on the
        /// missing colour.
        /// </summary>
        static GradientEntry Make(bool linear, params object[] stops)
        {
            var g = new GradientEntry { Linear = linear };
            for (int i = 0; i < stops.Length; i += 2)
                g.Stops.Add(new GradientStop { Position = (double)stops[i], Colour = (Color)stops[i + 1] });
            return g;
        }

        /// <summary>
        /// Packs each stop through its own Argb property so whole stop lists can be compared in one
        /// assertion.
        /// </summary>
        static int[] Argbs(GradientEntry g)
        {
            return g.Stops.Select(s => s.Argb).ToArray();
        }

        static int[] Argbs(params Color[] colours)
        {
            return colours.Select(c => c.ToArgb()).ToArray();
        }

        static readonly Color Black = Color.FromArgb(0, 0, 0), White = Color.FromArgb(255, 255, 255);

        [Fact]
        public void SampleTakesEndColoursOutsideTheStopsAndWhiteWithNone()
        {
            var g = Make(true, 0.2, Black, 0.8, White);
            Assert.Equal(Black.ToArgb(), GradientMath.Sample(g, 0.1).ToArgb());
            Assert.Equal(White.ToArgb(), GradientMath.Sample(g, 0.9).ToArgb());
            // A gradient with no stops samples as plain white.
            Assert.Equal(Color.White.ToArgb(), GradientMath.Sample(new GradientEntry(), 0.5).ToArgb());
        }

        /// <summary>
        /// At 0.25 the linear blend gives 255 × 0.25 = 63.75, rounded to 64; the cosine ease gives
        /// (1 − cos(π/4)) / 2 ≈ 0.146, and 255 × 0.146 ≈ 37.
        /// </summary>
        [Theory]
        [InlineData(true, 64)]
        [InlineData(false, 37)]
        public void SampleBlendsLinearlyOrEasedByCosine(bool linear, int grey)
        {
            var colour = GradientMath.Sample(Make(linear, 0.0, Black, 1.0, White), 0.25);
            Assert.Equal(Color.FromArgb(grey, grey, grey).ToArgb(), colour.ToArgb());
        }

        [Fact]
        public void SampleAtASharedPositionTakesTheLaterStop()
        {
            // Lime and Blue share 0.5; sampling exactly there must give Blue, the stop listed
            // later.
            var g = Make(true, 0.0, Color.Red, 0.5, Color.Lime, 0.5, Color.Blue, 1.0, White);
            Assert.Equal(Color.Blue.ToArgb(), GradientMath.Sample(g, 0.5).ToArgb());
        }

        [Fact]
        public void BlendMixesAlphaWithTheChannels()
        {
            // Alpha is mixed like the colour channels: halfway from 0 to 255 is 127.5, which comes
            // out as 128 in all four.
            var mixed = GradientMath.Blend(Color.FromArgb(0, 0, 0, 0), Color.FromArgb(255, 255, 255, 255), 0.5);
            Assert.Equal(Color.FromArgb(128, 128, 128, 128).ToArgb(), mixed.ToArgb());
        }

        [Fact]
        public void ResampleSpansTheGradientEvenly()
        {
            // Three samples fall at 0, 0.5 and 1; the middle one is 127.5 grey, stored as 128.
            var colours = GradientMath.Resample(Make(true, 0.0, Black, 1.0, White), 3);
            Assert.Equal(new[] { Black.ToArgb(), Color.FromArgb(128, 128, 128).ToArgb(), White.ToArgb() }, colours.Select(c => c.ToArgb()));
        }

        [Fact]
        public void ResampleOfOneTakesTheMiddleAndOfNoneNothing()
        {
            var g = Make(true, 0.0, Black, 1.0, White);
            // One sample is taken at the centre, not at the start, and a count of zero yields an
            // empty result.
            Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), GradientMath.Resample(g, 1).Single().ToArgb());
            Assert.Empty(GradientMath.Resample(g, 0));
        }

        [Fact]
        public void ReverseMirrorsPositionsAndSharedStops()
        {
            // Each position p becomes 1 − p and the list is reversed so it stays ascending: 0,
            // 0.25, 0.25, 1 becomes 0, 0.75, 0.75, 1, and the two stops sharing 0.25 swap order.
            var g = Make(true, 0.0, Color.Red, 0.25, Color.Lime, 0.25, Color.Blue, 1.0, Color.Yellow);
            GradientMath.Reverse(g);
            Assert.Equal(new[] { 0.0, 0.75, 0.75, 1.0 }, g.Stops.Select(s => s.Position));
            Assert.Equal(Argbs(Color.Yellow, Color.Blue, Color.Lime, Color.Red), Argbs(g));
        }

        [Fact]
        public void EvenSortsThenSpacesTheStops()
        {
            // Sorting gives Lime 0.1, Blue 0.2, Red 0.9; evening then puts three stops at i / (n −
            // 1), that is 0, 0.5 and 1.
            var g = Make(true, 0.9, Color.Red, 0.1, Color.Lime, 0.2, Color.Blue);
            GradientMath.Even(g);
            Assert.Equal(Argbs(Color.Lime, Color.Blue, Color.Red), Argbs(g));
            Assert.Equal(new[] { 0.0, 0.5, 1.0 }, g.Stops.Select(s => s.Position));
        }

        [Fact]
        public void SortKeepsTheOrderOfStopsAtEqualPositions()
        {
            // The sort is stable: Lime at 0.2 moves first, and the three stops at 0.5 keep their
            // order Red, Blue, Yellow.
            var g = Make(true, 0.5, Color.Red, 0.2, Color.Lime, 0.5, Color.Blue, 0.5, Color.Yellow);
            GradientMath.Sort(g);
            Assert.Equal(Argbs(Color.Lime, Color.Red, Color.Blue, Color.Yellow), Argbs(g));
        }
    }
}
