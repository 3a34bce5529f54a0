/*
 * Tests ColourText. Parse finds colours in free text written as hex, labelled channels, CSS rgb or
 * rgba, bare number triples and colour names. Hex and Grasshopper format colours back as text, and
 * the Grasshopper text must parse back to the same colour.
 */
using System.Drawing;
using System.Linq;
using Jalvolix;
using Xunit;

namespace Jalvolix.Tests
{
    public class ColourTextTests
    {
        /// <summary>
        /// Compares colours by their ARGB integer, which ignores whether a Color is named.
        /// </summary>
        static int[] Argbs(string text)
        {
            return ColourText.Parse(text).Select(c => c.ToArgb()).ToArray();
        }

        [Fact]
        public void ParseReadsHexAndChannelForms()
        {
            // Two forms in one space-separated string each give one colour, in the order they
            // appear.
            var colours = ColourText.Parse("#FF0000 R:0,G:128,B:255");
            Assert.Equal(2, colours.Count);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), colours[0].ToArgb());
            Assert.Equal(Color.FromArgb(0, 128, 255).ToArgb(), colours[1].ToArgb());
        }

        [Fact]
        public void ParseClampsLabelledChannelsAndReadsTheirAlpha()
        {
            // R:300 is clamped to 255, and the labelled A sets the alpha to 7.
            Assert.Equal(new[] { Color.FromArgb(7, 255, 0, 0).ToArgb() }, Argbs("R:300,G:0,B:0,A:7"));
        }

        /// <summary>
        /// An alpha of 0.5 and one of 50% both round to 128, while 200 is taken as a byte.
        /// </summary>
        [Theory]
        [InlineData("rgb(10, 20, 30)", 255)]
        [InlineData("rgba(10,20,30,0.5)", 128)]
        [InlineData("rgba(10,20,30,50%)", 128)]
        [InlineData("rgba(10,20,30,200)", 200)]
        public void ParseReadsCssAlphaAsFractionPercentOrByte(string text, int alpha)
        {
            Assert.Equal(new[] { Color.FromArgb(alpha, 10, 20, 30).ToArgb() }, Argbs(text));
        }

        /// <summary>
        /// A triple holding a fraction scales by 255, so 0.5 gives 128. Values above 1 are bytes,
        /// so 1.5 rounds to 2, and a fourth number becomes the alpha.
        /// </summary>
        [Theory]
        [InlineData("10 20 30", 255, 10, 20, 30)]
        [InlineData("0.5, 0, 1.0", 255, 128, 0, 255)]
        [InlineData("1.5 2 3 4", 4, 2, 2, 3)]
        public void ParseReadsBareTriplesAsBytesOrFractions(string text, int a, int r, int g, int b)
        {
            Assert.Equal(new[] { Color.FromArgb(a, r, g, b).ToArgb() }, Argbs(text));
        }

        /// <summary>
        /// Three-digit hex doubles each digit, eight-digit hex carries alpha last, and the 0x
        /// prefix and bare six-digit hex are both accepted.
        /// </summary>
        [Theory]
        [InlineData("#F80", unchecked((int)0xFFFF8800))]
        [InlineData("#FF000080", unchecked((int)0x80FF0000))]
        [InlineData("0x00ff00", unchecked((int)0xFF00FF00))]
        [InlineData("A1B2C3", unchecked((int)0xFFA1B2C3))]
        public void ParseReadsHexLengthsAndPrefixes(string text, int argb)
        {
            Assert.Equal(new[] { argb }, Argbs(text));
        }

        [Theory]
        [InlineData("facade")]
        [InlineData("abc")]
        public void ParseTakesNoBareHexWithoutADigit(string text)
        {
            // Bare hex made only of letters is read as an ordinary word, not as a colour.
            Assert.Empty(ColourText.Parse(text));
        }

        [Fact]
        public void ParseReadsKnownNamesButNotSystemOrTransparentOnes()
        {
            // Red is read, while Transparent, the system colours Window and Control, and the plain
            // word hello give nothing.
            Assert.Equal(new[] { Color.Red.ToArgb() }, Argbs("Red Transparent Window Control hello"));
            // The returned red is built from ARGB, not from the named KnownColor.
            Assert.False(ColourText.Parse("red")[0].IsKnownColor);
        }

        [Fact]
        public void ParseSplitsOnSemicolonsAndSkipsBracedLines()
        {
            // The semicolon splits one line in two. The braced {1,2,3} line is skipped whole, not
            // read as a triple.
            Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb() }, Argbs("#FF0000;{1,2,3}\n#0000FF"));
        }

        [Fact]
        public void HexAddsAlphaOnlyWhenNotOpaque()
        {
            // An opaque colour gets six hex digits, and any other alpha is added as two more.
            Assert.Equal("#FF8000", ColourText.Hex(Color.FromArgb(255, 128, 0)));
            Assert.Equal("#FF000080", ColourText.Hex(Color.FromArgb(128, 255, 0, 0)));
        }

        [Fact]
        public void GrasshopperFormatReadsBackWithItsAlpha()
        {
            var colour = Color.FromArgb(100, 132, 40, 130);
            Assert.Equal("132,40,130", ColourText.Grasshopper(Color.FromArgb(132, 40, 130)));
            // The alpha appears in brackets only when it is not 255, and Parse reads that bracket
            // back as alpha.
            Assert.Equal("132,40,130 (100)", ColourText.Grasshopper(colour));
            Assert.Equal(new[] { colour.ToArgb() }, Argbs(ColourText.Grasshopper(colour)));
        }
    }
}
