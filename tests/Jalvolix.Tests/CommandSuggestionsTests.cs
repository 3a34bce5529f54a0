/*
 * Exercises the command-line suggester. Build merges name lists into one sorted, case-deduplicated
 * list with "-", "_" and "_-" forms added. Rank filters that list against the typed text into
 * groups: exact 0, prefix 1, word start 2 and inside 3. Within a group, recent commands come
 * first, then shorter bodies, then names. The rest covers the limit, macro names, when a space
 * submits and which keys count as typing.
 */
using System.Linq;
using Jalvolix;
using Xunit;

namespace Jalvolix.Tests
{
    public class CommandSuggestionsTests
    {
        /// <summary>
        /// Rank with room for ten, keeping only names so order alone is compared.
        /// </summary>
        static string[] Ranked(string typed, string[] names, params string[] recent)
        {
            return CommandSuggestions.Rank(names, typed, recent, 10).Select(m => m.Name).ToArray();
        }

        [Fact]
        public void BuildAddsPrefixedFormsDropsCaseDuplicatesAndSorts()
        {
            // Blanks and nulls vanish, "LINE" folds into "Line", and "L" gets no prefixed forms.
            // The expected order is ordinal: '-' sorts before letters and '_' after them.
            var names = CommandSuggestions.Build(new[] { "Line", " " }, new[] { "Line", null }, new[] { "L", "LINE" });
            Assert.Equal(new[] { "-Line", "L", "Line", "_-Line", "_Line" }, names);
        }

        [Fact]
        public void RankGroupsExactPrefixWordStartThenInside()
        {
            var matches = CommandSuggestions.Rank(new[] { "Spline", "PolyLine", "Lines", "Line" }, "line", null, 10);
            Assert.Equal(new[] { "Line", "Lines", "PolyLine", "Spline" }, matches.Select(m => m.Name));
            Assert.Equal(new[] { 0, 1, 2, 3 }, matches.Select(m => m.Group));
        }

        [Fact]
        public void RankMatchesOnlyNamesWithTheSamePrefixAndStartsInsideName()
        {
            // Only the "_" name matches "_li". Start 1 and Length 2 mark "Li" after the
            // underscore, and Body drops the prefix.
            var match = CommandSuggestions.Rank(new[] { "Line", "-Line", "_Line", "_-Line" }, "_li", null, 10).Single();
            Assert.Equal(new object[] { "_Line", 1, 2, "Line" }, new object[] { match.Name, match.Start, match.Length, match.Body });
        }

        [Fact]
        public void RankTakesALaterOccurrenceThatStartsAWord()
        {
            // "cr" also occurs at index 1 inside "Screw", but the match is reported at index 5,
            // where "Crv" starts, so it ranks as word start (2), not inside (3).
            var match = CommandSuggestions.Rank(new[] { "ScrewCrv" }, "cr", null, 10).Single();
            Assert.Equal(new[] { 2, 5 }, new[] { match.Group, match.Start });
        }

        [Fact]
        public void RankNeedsTwoCharactersForAnInsideMatch()
        {
            // One letter finds "Line" by prefix, but "Spline", where it only occurs inside, is
            // left out.
            Assert.Equal(new[] { "Line" }, Ranked("l", new[] { "Spline", "Line" }));
        }

        [Fact]
        public void RankPutsRecentBodiesFirstWithinAGroup()
        {
            // Both bodies are among the recent names, case ignored. "_LineType" still leads
            // despite its longer body, so the earlier place in the recent list decides before
            // length.
            Assert.Equal(new[] { "_LineType", "_Lines" }, Ranked("_lin", new[] { "_Lines", "_LineType" }, "Move", "linetype", "Lines"));
        }

        [Fact]
        public void RankBreaksTiesByShorterBodyThenName()
        {
            // "Lines" (5 letters) leads, and the two 6-letter names follow by name ignoring case,
            // 'a' before 'U'.
            Assert.Equal(new[] { "Lines", "Linear", "LineUp" }, Ranked("lin", new[] { "LineUp", "Linear", "Lines" }));
        }

        [Theory]
        [InlineData("")]
        [InlineData("_-")]
        [InlineData("\"li")]
        public void RankSuggestsNothingForNoBodyOrAQuote(string typed)
        {
            Assert.Empty(Ranked(typed, new[] { "line", "\"line", "li ne", "_-Line" }));
        }

        [Fact]
        public void RankReturnsAtMostTheLimit()
        {
            Assert.Equal(2, CommandSuggestions.Rank(new[] { "Line", "Lines", "LineType" }, "lin", null, 2).Count);
        }

        [Theory]
        [InlineData("! _-Line Pause", "Line")]
        [InlineData("", "")]
        public void MacroNameIsTheFirstWordWithoutPrefixes(string macro, string name)
        {
            // The "!" and the "_-" prefix are skipped, and the name stops at the next space.
            Assert.Equal(name, CommandSuggestions.MacroName(macro));
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("Text \"a", false)]
        [InlineData("Text \"a b\"", true)]
        public void SpaceSubmitsOnlyOutsideQuotes(string text, bool submits)
        {
            // Null counts as outside any quote, while one unmatched quote keeps a space as text.
            Assert.Equal(submits, CommandSuggestions.SpaceSubmits(text));
        }

        [Theory]
        [InlineData(48, true)]
        [InlineData(90, true)]
        [InlineData(107, true)]
        [InlineData(108, false)]
        [InlineData(186, true)]
        [InlineData(226, true)]
        [InlineData(112, false)]
        public void TypableTakesDigitsLettersNumpadAndPunctuation(int key, bool typable)
        {
            Assert.Equal(typable, CommandSuggestions.Typable(key));
        }
    }
}
