using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Jalvolix
{
    /// <summary>
    /// Reads the JSON our files and other utilities' files are saved in.
    ///
    /// A file shaped as Jalvolix's own is read directly; any other JSON file is
    /// searched for colours and gradients whatever its shape. A file is treated as
    /// untrusted input like anything reaching up from a file picker. </summary>
    public static class ColourFiles
    {
        /// <summary>
        /// Keys that say nothing of their own, so what is found under them takes the
        /// name of the object that holds them.
        /// </summary>
        private static readonly string[] Generic = { "colors", "colours", "color", "colour", "gradient", "gradients", "stops", "palette", "palettes", "values", "items", "data", "root", "hex", "rgb", "value" };
        private static readonly string[] NameKeys = { "name", "title", "label", "display_name", "identifier", "id", "type" };

        /// <summary>
        /// Reads a file whether our own or another's, and validates the result — a file
        /// from elsewhere is still untrusted input, so its values are bounds-checked
        /// exactly as ours are whenever this class reads one.
        /// </summary>
        public static ColourLibrary Read(byte[] bytes, string fileName)
        {
            var label = Path.GetFileNameWithoutExtension(fileName ?? "Imported");
            // 17 is the length of ".jalvolix-colours", so a name like "Mine.jalvolix-colours.json"
            // becomes "Mine".
            if (label.EndsWith(".jalvolix-colours", StringComparison.OrdinalIgnoreCase)) label = label.Substring(0, label.Length - 17);

            try
            {
                // Jalvolix's own format is tried first; a parse failure, or a file holding neither
                // colours nor gradients, falls through to the general search.
                var own = ColourStore.Read(new MemoryStream(bytes));
                // A file read in Jalvolix's own format is returned as is, without the Validate
                // call used on the other paths.
                if (own.Colours.Count + own.Gradients.Count > 0) return own;
            }
            catch (Exception) { }

            var result = new ColourLibrary();

            XElement root = null;
            // The JSON reader maps JSON onto XML, with each element's type attribute holding
            // "object", "array", "string" or "number", which Kind reads. Its depth is bounded, as
            // Walk recurses once a level, so a deeper file is read as text instead.
            var quotas = new XmlDictionaryReaderQuotas();
            XmlDictionaryReaderQuotas.Max.CopyTo(quotas);
            quotas.MaxDepth = 64;
            try { using (var reader = JsonReaderWriterFactory.CreateJsonReader(bytes, quotas)) root = XElement.Load(reader); }
            catch (Exception) { }
            if (root != null)
                Walk(root, label, result);
            else
            {
                // Not JSON: whatever colours are written in the text are read.
                var loose = ColourText.Parse(Decode(bytes));
                // Two or more colours make a gradient and a single one a plain colour; text with
                // no colour adds nothing and returns an empty library.
                if (loose.Count >= 2) result.Gradients.Add(GradientMath.FromColours(label, loose, "Imported"));
                else if (loose.Count == 1) result.Colours.Add(new ColourEntry { Name = label, Argb = loose[0].ToArgb() });
            }

            foreach (var g in result.Gradients) if (string.IsNullOrEmpty(g.Source)) g.Source = "Imported";
            result.Validate();
            return result;
        }

        private static string Decode(byte[] bytes)
        {
            using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true)) return reader.ReadToEnd();
        }

        private static string Key(XElement e)
        {
            var item = e.Attribute("item");
            // Keys that are not valid XML names are kept by the JSON reader in an "item"
            // attribute, so that value is the real key.
            return item == null ? e.Name.LocalName : item.Value;
        }
        private static string Kind(XElement e)
        {
            var type = e.Attribute("type");
            return type == null ? "string" : type.Value;
        }

        /// <summary>The member with one of these names, ignoring case.</summary>
        private static XElement Member(XElement e, params string[] keys)
        {
            return e.Elements().FirstOrDefault(m => keys.Any(k => string.Equals(Key(m), k, StringComparison.OrdinalIgnoreCase)));
        }

        private static double? Number(XElement e)
        {
            if (e == null || (Kind(e) != "number" && Kind(e) != "string")) return null;
            double value;
            return double.TryParse(e.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }

        private static string NameOf(XElement e)
        {
            // Take(5) leaves out "id" and "type", which are still skipped as keys in Walk but
            // never used as names.
            var name = Member(e, NameKeys.Take(5).ToArray());
            // A value that reads as one colour, such as "#FF0000", is not taken as a name; a colour
            // word such as "Green" is.
            if (name == null || Kind(name) != "string" || name.Value.Trim().Length == 0 || IsColourText(name.Value)) return null;
            return name.Value.Trim();
        }

        private static bool IsColourText(string text)
        {
            // The length limit stops a long sentence that happens to hold one colour from being
            // treated as a colour.
            return ColourText.Parse(text).Count == 1 && text.Trim().Length <= 30 && !text.All(c => char.IsLetter(c) || char.IsWhiteSpace(c));
        }

        /// <summary>One colour, however another utility writes it: a hex string, an
        /// RGB object, or a list of three or four numbers.</summary>
        internal static Color? AsColour(XElement e)
        {
            switch (Kind(e))
            {
                case "string":
                    var text = e.Value.Trim();
                    // Longer strings are refused so descriptions holding a colour are not read as
                    // one.
                    if (text.Length == 0 || text.Length > 40) return null;
                    var found = ColourText.Parse(text);
                    return found.Count == 1 ? found[0] : (Color?)null;
                case "object":
                    var r = Number(Member(e, "r", "red")); var g = Number(Member(e, "g", "green")); var b = Number(Member(e, "b", "blue"));
                    if (!r.HasValue || !g.HasValue || !b.HasValue) return null;
                    var a = Number(Member(e, "a", "alpha"));
                    return Make(new[] { r.Value, g.Value, b.Value }, a);
                case "array":
                    var values = e.Elements().Select(Number).ToList();
                    // Any non-numeric element, or a length other than three or four, rejects the
                    // whole array.
                    if ((values.Count != 3 && values.Count != 4) || values.Any(n => !n.HasValue)) return null;
                    return Make(values.Take(3).Select(n => n.Value).ToArray(), values.Count == 4 ? values[3] : (double?)null);
                default:
                    return null;
            }
        }

        /// <summary>0–255 and 0–1 are both written for the same colour, so values that
        /// are all fractions are scaled up.</summary>
        private static Color? Make(double[] rgb, double? alpha)
        {
            var all = alpha.HasValue ? rgb.Concat(new[] { alpha.Value }).ToArray() : rgb;
            if (all.Any(v => v < 0 || v > 255)) return null;
            // Fractions are assumed only when every value is at most 1 and at least one is not
            // whole; [1, 0, 0] reads as nearly black on the 0–255 scale, while [0.5, 0, 1] becomes
            // (128, 0, 255).
            var fractions = all.All(v => v <= 1) && all.Any(v => v != Math.Floor(v));
            Func<double, int> channel = v => (int)Math.Round(fractions ? v * 255 : v);
            // In 0–255 values the alpha is taken as written, so an alpha of 1 gives opacity 1, not
            // 255; the clamp keeps the result in range.
            var opacity = alpha == null ? 255 : (alpha.Value <= 1 && fractions ? channel(alpha.Value) : (int)Math.Round(alpha.Value));
            return Color.FromArgb(Math.Max(0, Math.Min(255, opacity)), channel(rgb[0]), channel(rgb[1]), channel(rgb[2]));
        }

        private static GradientStop AsStop(XElement e)
        {
            if (Kind(e) != "object") return null;
            var colour = Member(e, "color", "colour", "c", "value", "rgb", "hex");
            var position = Number(Member(e, "position", "pos", "t", "offset", "stop", "location", "parameter"));
            var c = colour == null ? null : AsColour(colour);
            if (c == null || position == null) return null;
            // Positions over 1 are read as percentages, so 50 becomes 0.5; Validate later clamps
            // anything still out of 0–1.
            return new GradientStop { Position = position.Value > 1 ? position.Value / 100 : position.Value, Colour = c.Value };
        }

        /// <summary>Finds every colour and gradient in a document, whatever shape it is in.</summary>
        private static void Walk(XElement e, string label, ColourLibrary result)
        {
            switch (Kind(e))
            {
                case "array":
                    // A list of three or four numbers is one colour itself.
                    var whole = AsColour(e);
                    if (whole != null) { result.Colours.Add(new ColourEntry { Name = label, Argb = whole.Value.ToArgb() }); return; }
                    var children = e.Elements().ToList();
                    if (children.Count == 0) return;
                    var colours = children.Select(AsColour).ToList();
                    // An array made wholly of colours is taken before stops are tried; one colour
                    // is a plain colour, several an evenly spaced gradient.
                    if (colours.All(c => c != null))
                    {
                        if (children.Count == 1) result.Colours.Add(new ColourEntry { Name = label, Argb = colours[0].Value.ToArgb() });
                        else result.Gradients.Add(GradientMath.FromColours(label, colours.Select(c => c.Value).ToList(), "Imported"));
                        return;
                    }
                    var stops = children.Select(AsStop).ToList();
                    // A stop list needs at least two entries; a single stop falls through to the
                    // per-child walk.
                    if (children.Count >= 2 && stops.All(s => s != null))
                    {
                        var gradient = new GradientEntry { Name = label, Source = "Imported", Linear = true };
                        gradient.Stops.AddRange(stops);
                        result.Gradients.Add(gradient);
                        return;
                    }
                    var index = 0;
                    foreach (var child in children)
                    {
                        index++;
                        // Unnamed children of a longer array are numbered from 1, as in "Warm 1",
                        // "Warm 2"; a lone child keeps the label.
                        Walk(child, NameOf(child) ?? (children.Count > 1 ? label + " " + index : label), result);
                    }
                    return;

                case "object":
                {
                    var colour = AsColour(e);
                    if (colour != null) { result.Colours.Add(new ColourEntry { Name = label, Argb = colour.Value.ToArgb() }); return; }

                    var name = NameOf(e) ?? label;
                    foreach (var child in e.Elements())
                    {
                        var key = Key(child);
                        // Name keys are skipped so a name is never also read as a colour.
                        if (NameKeys.Contains(key, StringComparer.OrdinalIgnoreCase)) continue;
                        // Generic keys such as "colors" take the parent's name, so
                        // {"name":"Sunset","colors":[…]} gives a gradient called "Sunset".
                        var childLabel = Generic.Contains(key, StringComparer.OrdinalIgnoreCase) ? name : key;
                        Walk(child, childLabel, result);
                        // Walk returns at once for a string, so colours written as string members
                        // are added here under their key.
                        if (Kind(child) == "string" && AsColour(child) != null)
                            result.Colours.Add(new ColourEntry { Name = childLabel, Argb = AsColour(child).Value.ToArgb() });
                    }
                    return;
                }

                default:
                    return;
            }
        }
    }
}
