using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalvolix
{
    /// <summary>
    /// Finds colours inside free prose: R:x,G:x,B:x[,A:x], r,g,b (a),
    /// CSS rgb() and rgba(), #RGB, #RRGGBB, #RRGGBBAA and 0x hex, unlabelled
    /// three- or four-number triples and known colour names.
    /// </summary>
    public static class ColourText
    {
        public static List<Color> Parse(string text)
        {
            var found = new List<Color>();
            if (string.IsNullOrEmpty(text)) return found;

            // Line breaks and semicolons both separate lines.
            foreach (string raw in text.Replace("\r", "\n").Replace(";", "\n").Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0) continue;
                // A line wrapped in braces as a whole is skipped.
                if (line.StartsWith("{") && line.EndsWith("}")) continue;

                // Alternatives are tried in order, so a labelled or CSS form is consumed before
                // its numbers can match as a bare triple.
                foreach (Match match in Token.Matches(line))
                {
                    Color colour;
                    // A number too long for int is invalid input: its token gives no colour.
                    try { if (Read(match, out colour)) found.Add(colour); }
                    catch (OverflowException) { }
                }
            }
            return found;
        }

        private static bool Read(Match m, out Color colour)
        {
            colour = Color.Empty;

            if (m.Groups["lr"].Success)                        // R: n, G: n, B: n [, A: n]
                return Make(Int(m, "lr"), Int(m, "lg"), Int(m, "lb"), m.Groups["la"].Success ? Int(m, "la") : 255, out colour);

            if (m.Groups["cr"].Success)                        // CSS rgb() / rgba()
            {
                int a = 255;
                if (m.Groups["ca"].Success)
                {
                    string v = m.Groups["ca"].Value;
                    // A percentage alpha is a fraction of 255: "50%" gives 128.
                    if (v.EndsWith("%")) { double p = Num(v.TrimEnd('%')) / 100.0; a = (int)Math.Round(p * 255); }
                    else { double p = Num(v); a = p <= 1.0 ? (int)Math.Round(p * 255) : (int)Math.Round(p); }
                }
                return Make((int)Math.Round(Num(m.Groups["cr"].Value)),
                            (int)Math.Round(Num(m.Groups["cg"].Value)),
                            (int)Math.Round(Num(m.Groups["cb"].Value)), a, out colour);
            }

            if (m.Groups["gr"].Success)                        // r, g, b (a)
                return Make(Int(m, "gr"), Int(m, "gg"), Int(m, "gb"), Int(m, "ga"), out colour);

            if (m.Groups["t1"].Success)                        // unlabelled triple
            {
                var parts = new List<string> { m.Groups["t1"].Value, m.Groups["t2"].Value, m.Groups["t3"].Value };
                if (m.Groups["t4"].Success) parts.Add(m.Groups["t4"].Value);
                List<double> values = parts.Select(Num).ToList();
                // A decimal triple with every value at most 1 is read as
                // 0.0-1.0 fractions.
                bool fractions = parts.Any(p => p.Contains(".")) && values.All(v => v <= 1.0);
                Func<double, int> channel = v => (int)Math.Round(fractions ? v * 255 : v);
                return Make(channel(values[0]), channel(values[1]), channel(values[2]), values.Count > 3 ? channel(values[3]) : 255, out colour);
            }

            if (m.Groups["hex"].Success)                       // #RGB / #RRGGBB / #RRGGBBAA
            {
                string hex = m.Groups["hex"].Value;
                if (!m.Groups["hp"].Success)                  // bare digit strings need a hex context
                {
                    // Without # or 0x, three digits or a run of letters only is not taken as hex;
                    // this keeps words like "add" or "face" out.
                    if (hex.Length == 3 || !hex.Any(char.IsDigit)) return false;
                }
                if (hex.Length == 3)
                    hex = new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });

                // The first six digits are always RGB; an eighth-length value carries alpha in its
                // last two.
                int rgb = int.Parse(hex.Substring(0, 6), NumberStyles.HexNumber);
                int alpha = hex.Length == 8 ? int.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : 255;
                colour = Color.FromArgb(alpha, (rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
                return true;
            }

            if (m.Groups["name"].Success)                      // known colour name
            {
                KnownColor known;
                if (!Enum.TryParse(m.Groups["name"].Value, true, out known)) return false;
                colour = Color.FromKnownColor(known);
                // System colours depend on the desktop theme, and Transparent has no visible
                // colour, so both are rejected.
                if (colour.IsSystemColor || colour.A == 0) return false;
                // Rebuilding from ARGB drops the known-colour identity, so the value compares and
                // saves like any parsed colour.
                colour = Color.FromArgb(colour.ToArgb());
                return true;
            }

            return false;
        }

        private static int Int(Match m, string group)
        {
            // Only reached for digit-only groups; a number too large for int throws
            // OverflowException, which Parse takes as no colour.
            return int.Parse(m.Groups[group].Value, CultureInfo.InvariantCulture);
        }

        private static double Num(string s)
        {
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static bool Make(int r, int g, int b, int a, out Color colour)
        {
            Func<int, int> clamp = v => Math.Max(0, Math.Min(255, v));
            colour = Color.FromArgb(clamp(a), clamp(r), clamp(g), clamp(b));
            return true;
        }

        // Upper-case hexadecimal; alpha is appended only when not opaque.
        public static string Hex(Color c)
        {
            string s = "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
            // "#FF000080" is red at about half alpha.
            return c.A == 255 ? s : s + c.A.ToString("X2");
        }

        // Comma-separated decimals ("132,40,130"). Alpha is carried as a
        // parenthesised fourth number so a copied value keeps it.
        public static string Grasshopper(Color c)
        {
            // The " (a)" form is the one the r, g, b (a) pattern reads back.
            return c.A == 255
                ? c.R + "," + c.G + "," + c.B
                : c.R + "," + c.G + "," + c.B + " (" + c.A + ")";
        }

        private static readonly Regex Token = new Regex(
            @"R\s*:\s*(?<lr>\d+)\s*,\s*G\s*:\s*(?<lg>\d+)\s*,\s*B\s*:\s*(?<lb>\d+)(?:\s*,\s*A\s*:\s*(?<la>\d+))?" +
            @"|rgba?\(\s*(?<cr>[\d.]+)\s*,\s*(?<cg>[\d.]+)\s*,\s*(?<cb>[\d.]+)\s*(?:,\s*(?<ca>[\d.]+%?)\s*)?\)" +
            @"|(?<gr>\d+)\s*,\s*(?<gg>\d+)\s*,\s*(?<gb>\d+)\s*\(\s*(?<ga>\d+)\s*\)" +
            @"|(?<![\w.])(?<t1>\d+(?:\.\d+)?)\s*[,\s]\s*(?<t2>\d+(?:\.\d+)?)\s*[,\s]\s*(?<t3>\d+(?:\.\d+)?)(?:\s*[,\s]\s*(?<t4>\d+(?:\.\d+)?))?(?![\w.])" +
            @"|(?:(?<hp>#|0x)|\b)(?<hex>[0-9A-Fa-f]{8}|[0-9A-Fa-f]{6}|[0-9A-Fa-f]{3})\b" +
            @"|\b(?<name>[A-Za-z]{3,})\b",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }
}
