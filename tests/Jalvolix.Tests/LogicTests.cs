/*
 * Tests for how the explainer reads the example definition. It checks facts looked up per
 * operation, sentences that refer back to the previous subject in English and Spanish, the
 * overview of a definition with no operations, the phrase for picking by a measure, identity of
 * meanings, and ordinals. Most tests rebuild the graph from a fresh example document, so none
 * depends on another's state.
 */
using System.Linq;
using Jalvolix.Example;
using Xunit;

namespace Jalvolix.Tests
{
    public class LogicTests
    {
        // The example's graph as the dialog reads it: 0 Number (2), 1 Power of 10, 2 Addition, 3 Panel.
        static OpGraph Example() => ExplainCanvas.Read(Program.Document(), false).Graph;

        [Fact]
        public void FactOfAKnownOperationComesFromItsRowAndAnUnknownOneIsInferred()
        {
            // Node 2 is Addition, which has its own knowledge row, so its fact is not inferred and
            // carries both languages.
            var logic = new Logic(Example(), Language.English);
            var addition = logic.FactOf(2);
            Assert.Equal(1, addition.Weight);
            Assert.False(addition.Inferred);
            Assert.Equal("adds the numbers and 2", addition.En);
            Assert.Equal("suma los números y 2", addition.Es);
            Assert.Equal("add", addition.TitleEn);
            // Power of 10 has no row of its own, so its fact is inferred; the Number input and the
            // Panel get no fact at all.
            Assert.True(logic.FactOf(1).Inferred);
            Assert.Null(logic.FactOf(0));
            Assert.Null(logic.FactOf(3));
        }

        [Fact]
        public void SayRefersBackToThePreviousSubject()
        {
            var graph = Example();
            // The same graph serves both languages, so only the Logic instance differs between the
            // two passes.
            foreach (var (language, said) in new[] { (Language.English, "adds them and 2"), (Language.Spanish, "los suma y 2") })
            {
                var logic = new Logic(graph, language);
                // Setting Previous to output 0 of node 1 makes Addition's input the last subject
                // mentioned, so the sentence calls it "them" / "los" instead of naming it again.
                var tell = new Telling { Previous = logic.Out(1, 0) };
                Assert.Equal(said, logic.Say(logic.FactOf(2), tell));
                // Afterwards the telling has recorded a single spoken entry, 0, and has named no
                // parts.
                Assert.Equal(new[] { 0 }, tell.Spoken.ToArray());
                Assert.Empty(tell.PartsNamed);
            }
        }

        [Fact]
        public void ADefinitionWithoutOperationsSaysSoInBothLanguages()
        {
            var document = Program.Document();
            // The list is copied with ToList before objects are removed, so the document's
            // collection is not changed while it is being enumerated; only the number parameters
            // remain.
            foreach (var obj in document.Objects.Where(o => !(o is Grasshopper.Kernel.Parameters.Param_Number)).ToList())
                document.RemoveObject(obj, false);
            var graph = ExplainCanvas.Read(document, false).Graph;
            Assert.Contains("This definition has no operations.", Explainer.Analyse(graph, Language.English).Overview);
            Assert.Contains("Esta definición no tiene ninguna operación.", Explainer.Analyse(graph, Language.Spanish).Overview);
        }

        [Fact]
        public void PickPhraseNamesTheMeasure()
        {
            // An empty graph is enough here because the meanings are built by hand and carry their
            // own node numbers.
            var logic = new Logic(new OpGraph(), Language.English);
            var curves = new Meaning { Node = 0, Key = "curve" };
            // Max combined with a length measure turns into the superlative "longest", and in
            // Spanish the feminine "más larga" agrees with "curva".
            var pick = new Meaning { Key = "curve", Rel = "pick", One = true, Max = true, Of = curves,
                By = new Meaning { Node = 1, Key = "number", Rel = "measure", Detail = "length", Of = curves } };
            Assert.Equal("the longest curve", logic.PickPhrase(pick, false));
            Assert.Equal("la curva más larga", logic.PickPhrase(pick, true));
        }

        [Fact]
        public void IdenticalMeansTheSameNodeReadTheSameWay()
        {
            // Two meanings count as identical when they share a node and a key, even though they
            // are separate objects.
            Assert.True(Logic.Identical(new Meaning { Node = 2, Key = "number" }, new Meaning { Node = 2, Key = "number" }));
            Assert.False(Logic.Identical(new Meaning { Node = 2, Key = "number" }, new Meaning { Node = 3, Key = "number" }));
        }

        [Fact]
        public void OrdinalsCountFromOneWithTheirSuffix()
        {
            // Indexes start at zero: 0 is spelled out as "first", while 10 and 20 become "11th"
            // and "21st", with the suffix following the last digit.
            Assert.Equal("first", Words.Ordinal(0, false));
            Assert.Equal("11th", Words.Ordinal(10, false));
            Assert.Equal("21st", Words.Ordinal(20, false));
            var curves = new Meaning { Node = 0, Key = "curve", Rel = "branch", Index = 10 };
            // In Spanish a branch index of 10 is written 11ª, the feminine ordinal to agree with
            // "rama".
            Assert.Equal("las curvas de la 11ª rama", Words.Np(curves, true, new Logic(new OpGraph(), Language.Spanish)));
        }
    }
}
