/*
 * Tests ColourLibrary. Defaults builds the starting library with copies of the preset gradients.
 * Validate repairs a loaded library: it drops nulls and empty gradients, tidies names, clamps and
 * sorts stop positions, and clears unknown gradient sources.
 */
using System.Drawing;
using System.Linq;
using Jalvolix;
using Xunit;

namespace Jalvolix.Tests
{
    public class ColourLibraryTests
    {
        /// <summary>
        /// Stop i gets Argb i, so after sorting each stop's Argb shows where it started.
        /// </summary>
        static GradientEntry Gradient(string name, string source, params double[] positions)
        {
            var g = new GradientEntry { Name = name, Source = source };
            for (int i = 0; i < positions.Length; i++) g.Stops.Add(new GradientStop { Position = positions[i], Argb = i });
            return g;
        }

        [Fact]
        public void DefaultsAreOpaqueNamedColoursAndPresetGradientCopies()
        {
            var library = ColourLibrary.Defaults();
            Assert.Equal(new[] { "Yellow", "Orange", "Coral", "Pink", "Violet", "Blue", "Teal", "Green", "Grey" }, library.Colours.Select(c => c.Name));
            Assert.Equal(Color.FromArgb(0xF7, 0xD7, 0x74).ToArgb(), library.Colours[0].Argb);
            Assert.Equal(new[] { "Viridis", "Magma", "Inferno", "Cool warm", "Spectral", "Greys" }, library.Gradients.Select(g => g.Name));

            // Editing the default gradient must not reach ColourPresets, which shows Defaults
            // copies the stops instead of sharing them.
            library.Gradients[0].Stops[0].Argb = 0;
            var preset = ColourPresets.All.First(p => p.Name == "Viridis");
            Assert.NotEqual(0, preset.Stops[0].Argb);
        }

        [Fact]
        public void ValidateDropsNullsAndGradientsWithoutStops()
        {
            // Validate must drop the null colour, the null gradient, the null stops and both
            // gradients left with no stops. Only Real survives, with its one real stop.
            var library = new ColourLibrary { Colours = { null, new ColourEntry { Name = "Kept" } } };
            library.Gradients.Add(null);
            library.Gradients.Add(new GradientEntry { Name = "Empty", Stops = { null } });
            library.Gradients.Add(new GradientEntry { Name = "NoList", Stops = null });
            library.Gradients.Add(new GradientEntry { Name = "Real", Stops = { null, new GradientStop() } });
            library.Validate();
            Assert.Equal("Kept", library.Colours.Single().Name);
            Assert.Single(library.Gradients.Single(g => g.Name == "Real").Stops);
            Assert.Single(library.Gradients);
        }

        [Fact]
        public void ValidateTrimsNamesAndGivesBlankOnesAFallback()
        {
            // The blank name becomes Colour, " Sky " is trimmed, and the 90-character name is cut
            // to 80. The null gradient name becomes Gradient.
            var library = new ColourLibrary { Colours = { new ColourEntry { Name = "  " }, new ColourEntry { Name = " Sky " }, new ColourEntry { Name = new string('x', 90) } } };
            library.Gradients.Add(Gradient(null, "", 0));
            library.Validate();
            Assert.Equal(new[] { "Colour", "Sky", new string('x', 80) }, library.Colours.Select(c => c.Name));
            Assert.Equal("Gradient", library.Gradients[0].Name);
        }

        [Fact]
        public void ValidateClampsThenSortsStopPositions()
        {
            // Positions 2, NaN, -1 and 0.5 clamp to 1, 0, 0 and 0.5, then sort. The two zeros keep
            // their order, so the Argb order reads 1, 2, 3, 0.
            var library = new ColourLibrary { Gradients = { Gradient("G", "", 2, double.NaN, -1, 0.5) } };
            library.Validate();
            var stops = library.Gradients[0].Stops;
            Assert.Equal(new[] { 0.0, 0.0, 0.5, 1.0 }, stops.Select(s => s.Position));
            Assert.Equal(new[] { 1, 2, 3, 0 }, stops.Select(s => s.Argb));
        }

        [Theory]
        [InlineData("Captured", "Captured")]
        [InlineData("Perceptual", "Perceptual")]
        [InlineData("Evil", "")]
        public void ValidateKeepsOnlyKnownSources(string source, string kept)
        {
            // Captured and Perceptual are kept, and any other source string is replaced with an
            // empty one.
            var library = new ColourLibrary { Gradients = { Gradient("G", source, 0) } };
            library.Validate();
            Assert.Equal(kept, library.Gradients[0].Source);
        }
    }
}
