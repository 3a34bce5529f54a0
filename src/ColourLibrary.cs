using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Jalvolix
{
    /// <summary>
    /// The colours and gradients the designer works with: what Jalvolix ships with,
    /// plus whatever has been captured, made or imported since — which is what is saved
    /// to the user's library.
    /// </summary>
    [DataContract]
    public sealed class ColourLibrary
    {
        [DataMember] public int Version = 1;
        [DataMember] public List<ColourEntry> Colours = new List<ColourEntry>();
        [DataMember] public List<GradientEntry> Gradients = new List<GradientEntry>();

        /// <summary>
        /// Field initialisers only run from a constructor, which deserialisation skips,
        /// so the defaults are set here as well.
        /// </summary>
        [OnDeserializing]
        private void Fresh(StreamingContext context)
        {
            Version = 1;
            Colours = new List<ColourEntry>();
            Gradients = new List<GradientEntry>();
        }

        /// <summary>
        /// The colours Jalvolix ships with, or the built-in set when that resource
        /// cannot be read.
        /// </summary>
        public static ColourLibrary Defaults()
        {
            return Shipped() ?? BuiltIn();
        }

        /// <summary>The colours Jalvolix ships with, or null when that file cannot be read.</summary>
        public static ColourLibrary Shipped()
        {
            try
            {
                using (var stream = typeof(ColourLibrary).Assembly.GetManifestResourceStream("Jalvolix.default-colours.json"))
                    return stream == null ? null : ColourStore.Read(stream);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// A fixed set of colours and a few of the preset gradients.
        /// </summary>
        public static ColourLibrary BuiltIn()
        {
            var library = new ColourLibrary();
            foreach (var row in new[]
            {
                "Yellow|F7D774", "Orange|F4B183", "Coral|EE9A8C", "Pink|F2A7C3",
                "Violet|C4B0E8", "Blue|9FC3EE", "Teal|8FD3C8", "Green|B5DC8F", "Grey|C9C4BF",
            })
            {
                var parts = row.Split('|');
                // The hex gives only RGB, so the alpha byte is ORed in to make each colour fully
                // opaque; unchecked allows the cast of 0xFF000000 to a negative int.
                library.Colours.Add(new ColourEntry { Name = parts[0], Argb = unchecked((int)0xFF000000 | int.Parse(parts[1], System.Globalization.NumberStyles.HexNumber)) });
            }
            foreach (var row in new[] { "Perceptual|Viridis", "Perceptual|Magma", "Perceptual|Inferno", "Diverging|Cool warm", "Diverging|Spectral", "Sequential|Greys" })
            {
                var parts = row.Split('|');
                var found = ColourPresets.All.FirstOrDefault(p => p.Source == parts[0] && p.Name == parts[1]);
                // A missing preset is skipped; the copy keeps edits to the library from changing
                // the shared preset.
                if (found != null) library.Gradients.Add(found.Copy());
            }
            return library;
        }

        public ColourLibrary Copy()
        {
            var copy = new ColourLibrary();
            // Entries are copied one by one so changes to the copy never reach this library.
            foreach (var c in Colours) copy.Colours.Add(new ColourEntry { Name = c.Name, Argb = c.Argb });
            foreach (var g in Gradients) copy.Gradients.Add(g.Copy());
            return copy;
        }

        /// <summary>
        /// Makes a library safe: the file is whatever a user may have hand-edited it to be.
        /// </summary>
        public void Validate()
        {
            if (Colours == null) Colours = new List<ColourEntry>();
            if (Gradients == null) Gradients = new List<GradientEntry>();
            Colours.RemoveAll(c => c == null);
            foreach (var c in Colours) c.Name = Clean(c.Name, "Colour");
            // Gradients with no non-null stop are dropped before names and positions are tidied,
            // so every remaining gradient has at least one stop.
            Gradients.RemoveAll(g => g == null || g.Stops == null || g.Stops.Count(s => s != null) == 0);
            foreach (var g in Gradients)
            {
                g.Name = Clean(g.Name, "Gradient");
                g.Source = KnownSource(g.Source);
                g.Stops.RemoveAll(s => s == null);
                // NaN fails every comparison and would pass through the clamp, so it is set to 0
                // first.
                foreach (var s in g.Stops) s.Position = double.IsNaN(s.Position) ? 0 : Math.Max(0, Math.Min(1, s.Position));
                // Sorting comes after clamping so stops pushed to the same end keep a consistent
                // order.
                GradientMath.Sort(g);
            }
        }

        // Where a gradient came from is recorded so it can be sorted into a section of
        // its own. A file read from outside says where it claimed to be from, which must
        // never be allowed to invent a section the user did not arrange.
        private static readonly string[] ownSources = { "Captured", "Imported", "Custom", "Pasted" };
        private static string KnownSource(string source)
        {
            if (string.IsNullOrEmpty(source)) return "";
            // An unknown source becomes empty rather than being kept.
            if (!ownSources.Contains(source) && !ColourPresets.All.Any(p => p.Source == source)) return "";
            return source;
        }
        private static string Clean(string name, string fallback)
        {
            name = (name ?? "").Trim();
            // Blank names take the fallback and long ones are cut to 80 characters.
            return name.Length == 0 ? fallback : (name.Length <= 80 ? name : name.Substring(0, 80));
        }
    }
}
