/*
 * Tests ColourFiles.Read, which takes a file's bytes and name and turns many palette shapes into a
 * ColourLibrary. The shapes are its own serialized format, lone colours, colour lists, stop lists,
 * named objects and plain text. A lone colour becomes a ColourEntry, and a list of colours becomes
 * a GradientEntry. Anything unnamed takes its name from the file name.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Jalvolix;
using Xunit;

namespace Jalvolix.Tests
{
    public class ColourFilesTests
    {
        /// <summary>
        /// The default file name Warm.json is where the expected names Warm, Warm 1 and Warm 2 come
        /// from.
        /// </summary>
        static ColourLibrary Read(string text, string file = "Warm.json")
        {
            return ColourFiles.Read(Encoding.UTF8.GetBytes(text), file);
        }

        [Fact]
        public void OwnFormatIsReadAsItIs()
        {
            var own = new ColourLibrary();
            own.Colours.Add(new ColourEntry { Name = "Mine", Argb = 5 });
            var stream = new MemoryStream();
            // The library is written with the same DataContractJsonSerializer contract, so Read
            // must hand it back with its name and ARGB value unchanged.
            new DataContractJsonSerializer(typeof(ColourLibrary)).WriteObject(stream, own);
            var read = ColourFiles.Read(stream.ToArray(), "x.json");
            Assert.Equal(new[] { "Mine" }, read.Colours.Select(c => c.Name));
            Assert.Equal(5, read.Colours[0].Argb);
        }

        [Theory]
        [InlineData("{\"r\":255,\"g\":128,\"b\":0}", unchecked((int)0xFFFF8000))]
        [InlineData("{\"Red\":0.5,\"Green\":0,\"Blue\":1}", unchecked((int)0xFF8000FF))]
        [InlineData("[[255,0,0,128]]", unchecked((int)0x80FF0000))]
        [InlineData("[255,128,0]", unchecked((int)0xFFFF8000))]
        [InlineData("[\"#00FF00\"]", unchecked((int)0xFF00FF00))]
        public void OneColourIsReadHoweverWrittenUnderTheFileName(string json, int argb)
        {
            // The name Pale shows that the whole .jalvolix-colours.json suffix is stripped.
            // Fractional channels scale to bytes, so 0.5 becomes 0x80. A four-number array puts
            // alpha last.
            var read = Read(json, "Pale.jalvolix-colours.json");
            Assert.Equal("Pale", read.Colours.Single().Name);
            Assert.Equal(argb, read.Colours[0].Argb);
            Assert.Empty(read.Gradients);
        }

        [Fact]
        public void AListOfColoursIsAnEvenImportedGradient()
        {
            // Three colours in mixed notation give evenly spaced stops at 0, 0.5 and 1. The middle
            // stop, [0,0,255], is opaque blue.
            var g = Read("[\"#FF0000\", [0,0,255], \"#00FF00\"]").Gradients.Single();
            Assert.Equal(new object[] { "Warm", "Imported" }, new object[] { g.Name, g.Source });
            Assert.Equal(new[] { 0.0, 0.5, 1.0 }, g.Stops.Select(s => s.Position));
            Assert.Equal(unchecked((int)0xFF0000FF), g.Stops[1].Argb);
        }

        [Fact]
        public void AStopListReadsPercentPositions()
        {
            // An offset of 50 is read as a percent and becomes 0.5. The white stop is -1 as a
            // signed ARGB integer.
            var g = Read("[{\"offset\":0,\"color\":\"#000000\"},{\"offset\":50,\"color\":\"#FFFFFF\"}]").Gradients.Single();
            Assert.Equal(new[] { 0.0, 0.5 }, g.Stops.Select(s => s.Position));
            Assert.Equal(-1, g.Stops[1].Argb);
        }

        [Fact]
        public void GenericKeysTakeTheNameOfTheirObject()
        {
            // The title member, not the palettes key, names the gradient.
            var read = Read("{\"palettes\":[{\"title\":\"Sunset\",\"colors\":[\"#FF0000\",\"#00FF00\"]}]}");
            Assert.Equal("Sunset", read.Gradients.Single().Name);
        }

        [Fact]
        public void UnnamedChildrenAreNumbered()
        {
            // Nameless nested lists are numbered from 1 after the file's base name.
            var read = Read("[[\"#FF0000\",\"#00FF00\"],[\"#0000FF\",\"#FFFFFF\"]]");
            Assert.Equal(new[] { "Warm 1", "Warm 2" }, read.Gradients.Select(g => g.Name));
        }

        [Fact]
        public void StringMembersAreColoursNamedByTheirKey()
        {
            // Only Primary becomes a colour. The name member is not a colour, and the Note string
            // is skipped although it has a hex code inside its text.
            var read = Read("{\"name\":\"Brand\",\"Primary\":\"#102030\",\"Note\":\"in the morning the sky here is #87CEEB, mostly\"}");
            Assert.Equal(new[] { "Primary" }, read.Colours.Select(c => c.Name));
            Assert.Equal(unchecked((int)0xFF102030), read.Colours[0].Argb);
        }

        [Theory]
        [InlineData("#FF0000 and #00FF00", 0, 1)]
        [InlineData("only #FF0000 here", 1, 0)]
        [InlineData("no colour at all", 0, 0)]
        public void TextThatIsNotJsonIsSearchedForColours(string text, int colours, int gradients)
        {
            // Without JSON, the text is scanned for colours. Two matches make one gradient, one
            // match makes one colour, and none leaves both lists empty.
            var read = Read(text);
            Assert.Equal(colours, read.Colours.Count);
            Assert.Equal(gradients, read.Gradients.Count);
        }
    }
}
