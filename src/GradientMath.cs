/*
 * Samples colours from a gradient's stops and edits those stops in place. Sample finds the two
 * neighbouring stops around a position and passes their colours to Blend, and Resample builds on
 * Sample. Sample assumes the stops are in ascending position, which Sort restores and which
 * Reverse and Even keep.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Jalvolix
{
    /// <summary>
    /// Gradient sampling and resampling. Between stops the colour is a
    /// two-colour blend, eased by a cosine curve when the gradient is not
    /// linear.
    /// </summary>
    public static class GradientMath
    {
        public static Color Sample(GradientEntry gradient, double t)
        {
            var stops = gradient.Stops;
            if (stops.Count == 0) return Color.White;
            // Positions before the first stop or after the last take that end stop's colour, which
            // relies on ascending order.
            if (t <= stops[0].Position) return stops[0].Colour;

            GradientStop last = stops[stops.Count - 1];
            if (t >= last.Position) return last.Colour;

            for (int i = 0; i < stops.Count - 1; i++)
            {
                GradientStop s0 = stops[i], s1 = stops[i + 1];
                // Two stops at the same position form an empty interval that no t matches, so the
                // division below never sees a zero width.
                if (t >= s0.Position && t < s1.Position)
                {
                    double u = (t - s0.Position) / (s1.Position - s0.Position);
                    // Cosine easing keeps both ends fixed but flattens them: u = 0.25 becomes
                    // about 0.146.
                    if (!gradient.Linear) u = 0.5 - 0.5 * Math.Cos(Math.PI * u);
                    return Blend(s0.Colour, s1.Colour, u);
                }
            }
            return last.Colour;
        }

        public static Color Blend(Color a, Color b, double u)
        {
            // Each channel, alpha included, is interpolated, rounded and clamped to 0-255.
            Func<int, int, int> mix = (x, y) => Math.Max(0, Math.Min(255, (int)Math.Round(x + (y - x) * u)));
            return Color.FromArgb(mix(a.A, b.A), mix(a.R, b.R), mix(a.G, b.G), mix(a.B, b.B));
        }

        public static List<Color> Resample(GradientEntry gradient, int count)
        {
            var colours = new List<Color>();
            if (count <= 0) return colours;
            // A single sample takes the middle. Otherwise the samples span 0 to 1 evenly, so count
            // 3 reads t = 0, 0.5 and 1.
            if (count == 1) { colours.Add(Sample(gradient, 0.5)); return colours; }
            for (int i = 0; i < count; i++)
                colours.Add(Sample(gradient, (double)i / (count - 1)));
            return colours;
        }

        public static GradientEntry FromColours(string name, IList<Color> colours, string source)
        {
            var g = new GradientEntry { Name = name, Source = source ?? "", Linear = true };
            int n = colours.Count;
            for (int i = 0; i < n; i++)
                g.Stops.Add(new GradientStop { Position = n == 1 ? 0 : (double)i / (n - 1), Argb = colours[i].ToArgb() });
            return g;
        }

        public static void Reverse(GradientEntry gradient)
        {
            foreach (var stop in gradient.Stops) stop.Position = 1.0 - stop.Position;
            // Mirroring the positions leaves the list descending, so reversing it restores
            // ascending order.
            gradient.Stops.Reverse();
            Sort(gradient);
        }

        public static void Even(GradientEntry gradient)
        {
            Sort(gradient);
            int n = gradient.Stops.Count;
            for (int i = 0; i < n; i++) gradient.Stops[i].Position = n == 1 ? 0 : (double)i / (n - 1);
        }

        public static void Sort(GradientEntry gradient)
        {
            // The index tie-break keeps stops at equal positions in their current relative order.
            var ordered = gradient.Stops.Select((s, i) => new { s, i })
                                        .OrderBy(x => x.s.Position).ThenBy(x => x.i)
                                        .Select(x => x.s).ToList();
            gradient.Stops.Clear();
            gradient.Stops.AddRange(ordered);
        }
    }
}
