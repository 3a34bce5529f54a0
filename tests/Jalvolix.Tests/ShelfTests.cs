/*
 * Exercises the shelf of favourites: the built-in catalogue that fills it, group favourites kept
 * as XML archives, single-object recipes, inserting them into a Grasshopper document, and loading
 * the saved shelf from disk. Most tests start from Host.Fresh. Powers captures the example
 * document's only group so later tests can insert or inspect it. The load test works on the real
 * shelf file in Host.Data and writes the saved text back when it is done.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Xunit;

namespace Jalvolix.Tests
{
    public class ShelfTests
    {
        /// <summary>
        /// Component id given to the hand-made "Sum" entry below, so the catalogue merge can be
        /// checked against a plain entry it would otherwise add itself.
        /// </summary>
        internal static readonly Guid Addition = new Guid("a0d62394-a118-422d-abb3-6af115c75b25");
        static readonly Guid Number = new Guid("3e8ca6be-fda8-4aaf-b5c0-3c54c8bb7312");

        /// <summary>The example's group "Powers" captured as a favourite group.</summary>
        internal static ShelfItem Powers(GH_Document document) =>
            GroupFavorites.Capture(document, new List<IGH_DocumentObject> { document.Objects.OfType<GH_Group>().Single() });

        [Fact]
        public void TheCatalogueFillsAShelfOnceAndNeverTwice()
        {
            // A fresh shelf takes the whole catalogue: twelve sections and 197 items, of which
            // only the two panel entries are recipes. A second Apply returns false because the
            // shelf already carries the current revision.
            var fresh = new ShelfLibrary();
            Assert.True(BuiltInCatalog.Apply(fresh));
            Assert.Equal(BuiltInCatalog.Revision, fresh.CatalogRevision);
            Assert.Equal(12, fresh.Sections.Count);
            Assert.Equal(197, fresh.Sections.Sum(s => s.Items.Count));
            Assert.Equal(new[] { "Panel · 0", "Panel · 0-1" }, fresh.Sections.SelectMany(s => s.Items).Where(i => i.IsRecipe).Select(i => i.Name));
            Assert.False(BuiltInCatalog.Apply(fresh));

            // An older shelf: a plain entry the user moved stays the only one; a recipe of the
            // same component does not stand in for the plain entry.
            var older = new ShelfLibrary();
            older.Sections.Add(new ShelfSection { Title = "Mine" });
            older.Sections[0].Items.Add(new ShelfItem { Name = "Sum", ComponentId = Addition });
            older.Sections[0].Items.Add(Recipes.Capture(new Param_Number()));
            // The catalogue skips its own entry for a component the user already holds as a plain
            // entry. It still adds its plain Number entry beside the user's Number recipe. So the
            // count is 197 catalogue items, less the one skipped, plus the user's two, which gives
            // 198.
            Assert.True(BuiltInCatalog.Apply(older));
            var all = older.Sections.SelectMany(s => s.Items).ToList();
            Assert.Single(all, i => i.ComponentId == Addition);
            Assert.Equal(2, all.Count(i => i.ComponentId == Number));
            Assert.Equal(197 - 1 + 2, all.Count);
        }

        [Fact]
        public void ArchivesLoseTheirCompanyAndFileNameAndReadOnlyWithinLimits()
        {
            // Capture already writes Company and Name as empty strings, so Anonymous finds nothing
            // to strip and returns the archive unchanged.
            var xml = Powers(Host.Fresh()).GroupXml;
            Assert.Contains(@"<item name=""Company"" type_name=""gh_string"" type_code=""10""></item>", xml);
            Assert.Contains(@"<item name=""Name"" type_name=""gh_string"" type_code=""10""></item>", xml);
            Assert.Equal(xml, GroupFavorites.Anonymous(xml));
            var shelf = new ShelfLibrary();
            shelf.Sections.Add(new ShelfSection());
            // A filled Company field is emptied by Anonymise, which returns true only while it
            // still changes something. The second call finds nothing left and returns false, and
            // the archive ends equal to the original.
            shelf.Sections[0].Items.Add(new ShelfItem { GroupXml = xml.Replace(@"""Company"" type_name=""gh_string"" type_code=""10""><", @"""Company"" type_name=""gh_string"" type_code=""10"">Acme<") });
            Assert.True(GroupFavorites.Anonymise(shelf));
            Assert.False(GroupFavorites.Anonymise(shelf));
            Assert.Equal(xml, shelf.Sections[0].Items[0].GroupXml);

            // Read refuses an empty string and anything of 8,388,609 characters, one more than 8 ×
            // 1024 × 1024. A DOCTYPE that declares an entity fails in the XML reader itself. A
            // root other than Archive is rejected as invalid data.
            Assert.Throws<InvalidDataException>(() => GroupFavorites.Read(""));
            Assert.Throws<InvalidDataException>(() => GroupFavorites.Read(new string(' ', 8388609)));
            Assert.Throws<XmlException>(() => GroupFavorites.Read("<!DOCTYPE Archive [<!ENTITY e \"x\">]><Archive name=\"Root\"/>"));
            Assert.Throws<InvalidDataException>(() => GroupFavorites.Read("<Other/>"));
            // The Powers group holds two objects besides the group itself.
            Assert.Equal(2, GroupFavorites.Read(xml).Objects.Count(o => !(o is GH_Group)));
        }

        [Fact]
        public void ARecipeKeepsTheObjectsSettingsUnderItsNameWithinLimits()
        {
            var panel = new GH_Panel { NickName = "Notes", UserText = "kept" };
            // Capture names the recipe after the object's Name, quotes its nickname in the notes,
            // and stores the object's own settings in RecipeXml; here that is the panel's text.
            var item = Recipes.Capture(panel);
            Assert.Equal("Panel", item.Name);
            Assert.Contains("“Notes”", item.Notes);
            Assert.True(item.IsRecipe && !item.IsGroup);
            Assert.Equal("kept", GroupFavorites.Read(item.RecipeXml).Objects.OfType<GH_Panel>().Single().UserText);

            // A 130-character name is cut to 118 characters. A panel text of 8,388,608 characters
            // makes the recipe too large, so Capture throws, as it also does for a group.
            panel.Name = new string('n', 130);
            Assert.Equal(118, Recipes.Capture(panel).Name.Length);
            panel.UserText = new string('x', 8388608);
            Assert.Throws<InvalidOperationException>(() => Recipes.Capture(panel));
            Assert.Throws<InvalidOperationException>(() => Recipes.Capture(new GH_Group()));
            // Inserting an item whose component cannot be created fails with a message that quotes
            // the item's name and gives its notes in brackets.
            var missing = new ShelfItem { Name = "Gene pool", Notes = "Galapagos", ComponentId = Guid.NewGuid() };
            var problem = Assert.Throws<InvalidOperationException>(() => Recipes.Insert(Host.Fresh(), missing, PointF.Empty, null, false));
            Assert.Contains("“Gene pool” (Galapagos)", problem.Message);
        }

        [Fact]
        public void AGroupAttachesByItsPortFallingBackToTheFirstAndOneUndoTakesItAway()
        {
            var document = Host.Fresh();
            var item = Powers(document);
            var result = document.Objects.OfType<IGH_Component>().First(c => c.Name == "Addition").Params.Output[0];
            var at = new PointF(900, 400);
            int before = document.ObjectCount;
            // The wire comes from the Addition component's first output. Insert places the group
            // so that the free input's grip sits at the drop point, then connects the output to
            // that input.
            var inserted = GroupFavorites.Insert(document, item, at, result, false, 7, false);
            // The only free input is the Number's: its input grip lands where the wire ended.
            var number = inserted.OfType<Param_Number>().Single();
            Assert.Equal(new[] { result }, number.Sources);
            Assert.True(ShelfRuntime.Distance(at, number.Attributes.InputGrip) < 1);
            Assert.Equal(new[] { "10ⁿ · Result" }, GroupFavorites.PortLabels(item, true));

            // A single undo removes every inserted object and the new wire, so the whole insertion
            // is one undo record.
            document.UndoServer.Undo();
            Assert.Equal(before, document.ObjectCount);
            Assert.Empty(result.Recipients.Where(r => r.Attributes.GetTopLevel.DocObject is Param_Number));
        }

        [Fact]
        public void TheShelfIsSavedAtLoadAndAnUnreadableOneIsSetAside()
        {
            var editor = Host.Editor;
            var path = Path.Combine(Host.Data, "shelf.jalvolix.json");
            // The saved file is read first and written back in finally, so the broken text never
            // outlives the test.
            var saved = File.ReadAllText(path);
            // Loading already yields the running shelf's catalogue revision, which shows the file
            // on disk was saved after the catalogue was applied at load.
            Assert.Equal(ShelfRuntime.Shelf.CatalogRevision, ShelfRuntime.LoadShelf().CatalogRevision);
            try
            {
                // An unparsable file loads as an empty shelf. It is moved aside under a name with
                // an unreadable- suffix, with its text unchanged.
                File.WriteAllText(path, "{ not json");
                Assert.Empty(ShelfRuntime.LoadShelf().Sections);
                Assert.Equal("{ not json", File.ReadAllText(Directory.GetFiles(Host.Data, "shelf.jalvolix.json.unreadable-*").Single()));
            }
            finally { File.WriteAllText(path, saved); }
        }
    }
}
