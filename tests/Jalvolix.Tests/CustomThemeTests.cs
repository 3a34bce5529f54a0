/*
 * Checks a custom theme's text form: one "slot=AARRGGBB" line per colour plus a "start=dark" or
 * "start=light" line. Reading keeps only known slots with hex values, and a later line overrides
 * an earlier one. Writing puts the start line first and the slots in a fixed slot order, dropping
 * unknown names. SkinLines derives skin lines from a theme.
 */
using System.Collections.Generic;
using System.Drawing;
using Jalvolix;
using Xunit;

namespace Jalvolix.Tests
{
    public class CustomThemeTests
    {
        [Theory]
        [InlineData("dark", "dark")]
        [InlineData("custom", "custom")]
        [InlineData("Dark", "light")]
        public void NormalKeepsOnlyDarkAndCustom(string mode, string expected)
        {
            // The match is case-sensitive, so "Dark" and anything else unknown become "light".
            Assert.Equal(expected, ThemeModes.Normal(mode));
        }

        [Theory]
        [InlineData("start=dark", true)]
        [InlineData("start=Dark", false)]
        public void StartsDarkOnlyOnTheExactLine(string line, bool dark)
        {
            Assert.Equal(dark, CustomTheme.StartsDark(new[] { "canvas_back=FF000000", line }));
        }

        [Fact]
        public void ColoursKeepOnlyKnownSlotsWithHexValues()
        {
            // Only "canvas_back" survives: the start line, an unknown slot, a non-hex value, a
            // null line and an empty key are all skipped.
            var colours = CustomTheme.Colours(new[] { "start=dark", "canvas_back=FF000000", "bogus=FF112233", "canvas_grid=zz", null, "=FF000000" });
            Assert.Equal(new[] { "canvas_back" }, colours.Keys);
            Assert.Equal(Color.Black.ToArgb(), colours["canvas_back"].ToArgb());
        }

        [Fact]
        public void ColoursLetTheLaterLineWin()
        {
            // A slot with no line gives null, not a default colour.
            var colour = CustomTheme.Get(new[] { "wire_default=FF000000", "wire_default=FF0000FF" }, "wire_default");
            Assert.Equal(Color.Blue.ToArgb(), colour.Value.ToArgb());
            Assert.Null(CustomTheme.Get(new[] { "wire_default=FF000000" }, "wire_empty"));
        }

        [Fact]
        public void MakeWritesTheStartThenSlotsInSlotOrder()
        {
            var colours = new Dictionary<string, Color> { { "canvas_grid", Color.Red }, { "nope", Color.Red }, { "canvas_back", Color.Blue } };
            // The dictionary lists grid before back, yet back is written first, so the order comes
            // from the slot list, and "nope" is dropped.
            Assert.Equal(new[] { "start=dark", "canvas_back=FF0000FF", "canvas_grid=FFFF0000" }, CustomTheme.Make(true, colours));
        }

        [Fact]
        public void WithSetsOrClearsOneSlotAndKeepsTheStart()
        {
            var lines = CustomTheme.With(new[] { "start=dark" }, "canvas_back", Color.Red);
            Assert.Equal(new[] { "start=dark", "canvas_back=FFFF0000" }, lines);
            // Passing null removes that slot's line.
            Assert.Equal(new[] { "start=dark" }, CustomTheme.With(lines, "canvas_back", null));
        }

        [Fact]
        public void WithStartChangesTheStartAndKeepsValidSlots()
        {
            // The unreadable "junk" line is not carried over.
            Assert.Equal(new[] { "start=light", "canvas_back=FFFF0000" },
                CustomTheme.WithStart(new[] { "start=dark", "canvas_back=FFFF0000", "junk" }, false));
        }

        [Fact]
        public void SkinLinesDropTheWindowAndCopyNormalPaletteToWhite()
        {
            // The start and window lines are left out, and each normal-palette entry is written
            // again under the white palette.
            var skin = CustomTheme.SkinLines(new[] { "start=dark", "window=FF000000", "palette_normal_standard.fill=FF00FF00" });
            Assert.Equal(new[] { "palette_normal_standard.fill=FF00FF00", "palette_white_standard.fill=FF00FF00" }, skin);
        }
    }
}
