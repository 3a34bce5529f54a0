/*
 * Tests ColourStore, which reads a library from a stream and saves and loads it at a file path.
 * Each file test runs in its own temporary folder. Saving over an existing file keeps the old one
 * as a .bak beside it, and a missing file loads as the defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Jalvolix;
using Xunit;

namespace Jalvolix.Tests
{
    public class ColourStoreTests
    {
        /// <summary>
        /// The Guid gives each test a fresh folder. It is deleted with everything in it even when
        /// the test fails, and only if the test created it.
        /// </summary>
        static void InFolder(Action<string> test)
        {
            var folder = Path.Combine(Path.GetTempPath(), "jalvolix-tests-" + Guid.NewGuid().ToString("N"));
            try { test(folder); }
            finally { if (Directory.Exists(folder)) Directory.Delete(folder, true); }
        }

        static ColourLibrary One(string name, int argb)
        {
            var library = new ColourLibrary();
            library.Colours.Add(new ColourEntry { Name = name, Argb = argb });
            return library;
        }

        static ColourLibrary Read(string json)
        {
            return ColourStore.Read(new MemoryStream(Encoding.UTF8.GetBytes(json)));
        }

        [Fact]
        public void ReadThrowsOnABadLibraryAndTakesANullDocumentAsBadData()
        {
            // Truncated JSON must throw a SerializationException or a subtype of it. A literal
            // null document is a separate error, InvalidDataException.
            Assert.ThrowsAny<SerializationException>(() => Read("{\"Colours\":["));
            Assert.Throws<InvalidDataException>(() => Read("null"));
        }

        [Fact]
        public void SaveThenLoadRoundTrips() => InFolder(folder =>
        {
            // The sub folder does not exist yet, so Save has to create missing directories before
            // writing.
            var path = Path.Combine(folder, "sub", "colours.json");
            var library = One("Sky", unchecked((int)0x8033AAFF));
            var gradient = new GradientEntry { Name = "Dusk", Source = "Custom", Linear = false };
            gradient.Stops.Add(new GradientStop { Position = 0.25, Argb = -1 });
            library.Gradients.Add(gradient);
            ColourStore.Save(library, path);

            var loaded = ColourStore.Load(path);
            Assert.Equal("Sky", loaded.Colours.Single().Name);
            Assert.Equal(unchecked((int)0x8033AAFF), loaded.Colours[0].Argb);
            var g = loaded.Gradients.Single();
            // Every gradient field must round-trip, including Linear set to false and an ARGB
            // value whose alpha is below 255.
            Assert.Equal(new object[] { "Dusk", "Custom", false, 0.25, -1 }, new object[] { g.Name, g.Source, g.Linear, g.Stops.Single().Position, g.Stops[0].Argb });
        });

        [Fact]
        public void SaveKeepsThePreviousFileAsBak() => InFolder(folder =>
        {
            var path = Path.Combine(folder, "colours.json");
            ColourStore.Save(One("Old", 1), path);
            // The second Save moves the first file to .bak. The folder must then hold exactly
            // those two files.
            ColourStore.Save(One("New", 2), path);
            Assert.Equal("New", ColourStore.Load(path).Colours.Single().Name);
            Assert.Equal("Old", ColourStore.Load(path + ".bak").Colours.Single().Name);
            Assert.Equal(2, Directory.GetFiles(folder).Length);
        });

        [Fact]
        public void LoadOfAMissingFileGivesTheDefaults() => InFolder(folder =>
        {
            // The test compares only colour names with a new Defaults(), and requires them not to
            // be empty.
            var loaded = ColourStore.Load(Path.Combine(folder, "none.json"));
            Assert.Equal(ColourLibrary.Defaults().Colours.Select(c => c.Name), loaded.Colours.Select(c => c.Name));
            Assert.NotEmpty(loaded.Colours);
        });
    }
}
