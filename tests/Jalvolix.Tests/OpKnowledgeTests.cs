/*
 * Tests for OpKnowledge lookups, which map a node's name, subcategory and plugin to a knowledge
 * row, and map noun keys and data type names to noun forms. They show that the subcategory chooses
 * between rows sharing a name, that plugin namesakes get their own row, that names containing bars
 * stay whole, that output and noun keys ignore case, and that unknown input falls back to the
 * generic data noun.
 */
using Jalvolix;
using Xunit;

namespace Jalvolix.Tests
{
    public class OpKnowledgeTests
    {
        /// <summary>
        /// Returns the English title of the matched row, or null when nothing matches, so tests can
        /// assert on a missing match directly.
        /// </summary>
        static string Title(string name, string sub = "", string plugin = "")
        {
            var entry = OpKnowledge.Find(new OpNode { Name = name, SubCategory = sub, Plugin = plugin });
            return entry == null ? null : entry.TitleEn;
        }

        [Fact]
        public void FindPrefersTheRowOfTheNodesSubcategory()
        {
            // Two rows share the name Project; the node's subcategory decides which one applies.
            Assert.Equal("flatten onto a plane", Title("Project", "Affine"));
            Assert.Equal("project curves", Title("Project", "Curve"));
        }

        [Theory]
        [InlineData("Point", "read coordinates")]
        [InlineData("point 1.9", "read coordinates")]
        [InlineData("Vector", null)]
        public void FindKeepsASubcategoryRowToItsSubcategoryVersionedOrNot(string sub, string title)
        {
            // "point 1.9" still matches the Point row despite its case and trailing version
            // number, while Vector gets no row at all, so a subcategory row is never used outside
            // its own subcategory.
            Assert.Equal(title, Title("Deconstruct", sub));
        }

        [Theory]
        [InlineData("Offset Brep", "Flexibility Tools", "offset surfaces")]
        [InlineData("center", "heteroptera", "find centres")]
        [InlineData("Center", "", null)]
        public void FindGivesPluginNamesakesTheirOwnPhrase(string name, string plugin, string title)
        {
            // Plugin names match regardless of case, and without a plugin Center has no entry.
            Assert.Equal(title, Title(name, "", plugin));
        }

        [Fact]
        public void FindHasNothingForNoNodeOrAnUnknownName()
        {
            Assert.Null(OpKnowledge.Find(null));
            Assert.Null(Title("No Such Thing"));
        }

        [Fact]
        public void FindKeepsNamesHoldingBarsWhole()
        {
            // A name containing a bar is looked up as a whole rather than split at the bar.
            Assert.Equal("intersect Breps", Title("Brep | Brep"));
            var entry = OpKnowledge.Find(new OpNode { Name = "Collision One|Many" });
            // The Out field holds the noun key for the node's result, here "boolean", and Weight
            // is 1.
            Assert.Equal(new object[] { 1, "check collisions", "boolean" }, new object[] { entry.Weight, entry.TitleEn, entry.Out });
        }

        [Fact]
        public void FindReadsTheOutputNounsKeyedIgnoringCase()
        {
            var outs = OpKnowledge.Find(new OpNode { Name = "Deconstruct Brep" }).Outs;
            // Output names are matched ignoring case, and Vertices maps to the singular noun
            // "point".
            Assert.Equal(new[] { "face", "edge", "point" }, new[] { outs["FACES"], outs["edges"], outs["Vertices"] });
        }

        [Theory]
        [InlineData(null)]
        [InlineData("widget")]
        public void NounOfFallsBackToData(string key)
        {
            // The fallback returns the very same object stored under "data", not a copy.
            Assert.Same(OpKnowledge.Nouns["data"], OpKnowledge.NounOf(key));
        }

        [Fact]
        public void NounOfReadsGenderGeometryAndBareForms()
        {
            // Keys are matched ignoring case; curves are feminine and count as geometry.
            var curve = OpKnowledge.NounOf("Curve");
            Assert.Equal(new object[] { "curves", "curvas", true, true, "curve", "curva" },
                new object[] { curve.EnMany, curve.EsMany, curve.Feminine, curve.Geometry, curve.EnBare, curve.EsBare });
            var number = OpKnowledge.NounOf("number");
            // For numbers the bare form is a phrase, "computed values", not the noun itself.
            Assert.Equal(new object[] { false, false, "computed values", "valores calculados" },
                new object[] { number.Feminine, number.Geometry, number.EnBare, number.EsBare });
        }

        [Theory]
        [InlineData("Circle", "circle")]
        [InlineData("Polyline", "polyline")]
        [InlineData("LineCurve", "line")]
        [InlineData("ArcCurve", "arc")]
        [InlineData("Rectangle", "rectangle")]
        [InlineData("Integer Number", "integer")]
        [InlineData("Interval", "domain")]
        [InlineData("String", "text")]
        [InlineData("Widget", "data")]
        [InlineData(null, "data")]
        public void NounOfTypeTriesTheNamesInOrder(string type, string noun)
        {
            // An unknown type name and null both fall back to "data".
            Assert.Equal(noun, OpKnowledge.NounOfType(type));
        }
    }
}
