using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Jalvolix {
    // Reads the chains of what is selected from the wires between it and plans
    // the horizontal shift of every object, so every chain closes to the
    // spacing of its closest neighbour.
    public static class Respacing {
        // `before` is where the objects stood, `after` the layout that is about
        // to be applied; the result is the horizontal shift of each object.
        public static float[] Plan(IList<RectangleF> before, IList<RectangleF> after, IList<int[]> wires, float spacing) {
            return Plan(before, after, wires, spacing, float.PositiveInfinity);
        }

        // `reach` is the gap beyond which a wire no longer pulls its target to
        // the spacing; the target keeps its distance instead.
        public static float[] Plan(IList<RectangleF> before, IList<RectangleF> after, IList<int[]> wires, float spacing, float reach) {
            // Both lists are indexed by the same object index, and wires pair up those indices.
            if (before == null || after == null || before.Count != after.Count) throw new ArgumentException("Every object needs its bounds before and after.");
            // NaN and anything else that is not a distance mean no limit.
            if (float.IsNaN(reach) || reach <= 0f) reach = float.PositiveInfinity;
            int count = before.Count;
            var shift = new float[count];
            var sources = new List<int>[count];
            var targets = new List<int>[count];
            foreach (var pair in wires ?? new int[0][]) {
                if (pair == null || pair.Length < 2) continue;
                int a = pair[0], b = pair[1];
                // A wire whose ends are out of range or the same object is skipped, and a repeated
                // wire counts only once.
                if (a < 0 || b < 0 || a >= count || b >= count || a == b) continue;
                if (sources[b] == null) sources[b] = new List<int>(); if (!sources[b].Contains(a)) sources[b].Add(a);
                if (targets[a] == null) targets[a] = new List<int>(); if (!targets[a].Contains(b)) targets[a].Add(b);
            }

            // The object each one stays with, or -1.
            var anchor = new int[count];
            for (int i = 0; i < count; i++) anchor[i] = Anchor(i, before, sources, targets);

            // Sorting by left edge, then top, then index makes the order fixed. Every source to
            // the left is placed before the object it feeds.
            var order = Enumerable.Range(0, count).OrderBy(i => before[i].Left).ThenBy(i => before[i].Top).ThenBy(i => i).ToArray();
            var rank = new int[count];
            for (int i = 0; i < count; i++) rank[order[i]] = i;
            var reaches = new float[count];
            for (int position = 0; position < count; position++) {
                int s = order[position];
                if (anchor[s] >= 0) continue;
                var box = before[s];
                float own = float.NaN, reaching = float.NaN;
                if (sources[s] != null) foreach (int t in sources[s]) {
                    // Only earlier, unanchored sources left of the box count, so their reaches are
                    // already final.
                    if (anchor[t] >= 0 || rank[t] >= position || !LeftOf(before[t], box)) continue;
                    if (Gap(before[t], box) > reach) {
                        // Too far apart: the object keeps its gap to the source.
                        float keep = reaches[t] + (box.Left - before[t].Right);
                        if (float.IsNaN(reaching) || keep > reaching) reaching = keep;
                        continue;
                    }
                    float needed = reaches[t] + spacing;
                    if (float.IsNaN(own) || needed > own) own = needed;
                }
                // A close wire wins over a far one, and without any wire the box stays at its old
                // left.
                float left = !float.IsNaN(own) ? own : (!float.IsNaN(reaching) ? reaching : box.Left);
                // Nothing sharing its rows to the left may come closer than the
                // spacing, or than the gap it had if that was smaller.
                var row = new List<float[]>();
                for (int candidate = position - 1; candidate >= 0; candidate--) {
                    int o = order[candidate];
                    if (anchor[o] >= 0) continue;
                    var b = before[o];
                    if (Shared(b, box) <= 0.5f || !LeftOf(b, box)) continue;
                    float top = Math.Max(b.Top, box.Top), bottom = Math.Min(b.Bottom, box.Bottom);
                    if (!Covers(row, top, bottom)) {
                        float gap = box.Left - b.Right;
                        // Boxes that used to overlap are pushed a full spacing apart. A gap of 10
                        // with a spacing of 30 stays at 10.
                        float needed = reaches[o] + (gap < 0 ? spacing : Math.Min(gap, spacing));
                        if (needed > left) left = needed;
                    }
                    row.Add(new[] { top, bottom });
                    // The search stops once nearer boxes cover the whole height of this box, since
                    // anything further left is hidden behind them.
                    if (Covers(row, box.Top, box.Bottom)) break;
                }
                shift[s] = left - after[s].Left;
                reaches[s] = after[s].Right + shift[s];
            }

            // Anchored objects follow their anchor, unless that collides where
            // staying at their old place would not.
            var placed = new List<int>();
            for (int i = 0; i < count; i++) if (anchor[i] < 0) placed.Add(i);
            foreach (int s in order) {
                if (anchor[s] < 0) continue;
                float parent = shift[anchor[s]];
                float own = before[s].Left - after[s].Left;
                // The anchor's shift is used unless it causes a new overlap that staying in place
                // would avoid.
                shift[s] = !Clear(s, parent, before, after, shift, placed) && Clear(s, own, before, after, shift, placed) ? own : parent;
                placed.Add(s);
            }
            return shift;
        }

        // An object without inputs follows the nearest of its targets right of
        // it that is also fed from the left by a chained object; -1 if none.
        static int Anchor(int s, IList<RectangleF> before, List<int>[] sources, List<int>[] targets) {
            if (sources[s] != null && sources[s].Count > 0) return -1;
            if (targets[s] == null) return -1;
            int anchor = -1;
            double nearest = double.MaxValue;
            foreach (int t in targets[s]) {
                if (!LeftOf(before[s], before[t])) continue;
                // The target must also have another input that is itself fed and lies to its left,
                // meaning the target sits inside a chain.
                if (sources[t] == null || !sources[t].Any(a => a != s && sources[a] != null && sources[a].Count > 0 && LeftOf(before[a], before[t]))) continue;
                double gap = Gap(before[s], before[t]);
                if (gap < nearest) { nearest = gap; anchor = t; }
            }
            return anchor;
        }

        // Whether `s`, shifted by `by`, stays off the placed objects, apart from
        // overlaps it already had before.
        static bool Clear(int s, float by, IList<RectangleF> before, IList<RectangleF> after, float[] shift, List<int> placed) {
            var moved = after[s]; moved.Offset(by, 0);
            foreach (int o in placed) {
                if (o == s) continue;
                var other = after[o]; other.Offset(shift[o], 0);
                // Overlaps that already existed before the move are tolerated.
                if (Overlap(moved, other) && !Overlap(before[s], before[o])) return false;
            }
            return true;
        }

        static bool Overlap(RectangleF a, RectangleF b) {
            // Anything overlapping by half a unit or less on either axis counts as touching, not
            // overlapping.
            return Math.Min(a.Right, b.Right) - Math.Max(a.Left, b.Left) > 0.5f && Shared(a, b) > 0.5f;
        }

        static double Gap(RectangleF a, RectangleF b) {
            double dx = Math.Max(0, Math.Max(a.Left - b.Right, b.Left - a.Right));
            double dy = Math.Max(0, Math.Max(a.Top - b.Bottom, b.Top - a.Bottom));
            return Math.Sqrt(dx * dx + dy * dy);
        }

        // Left of `b`: its centre lies further left and it hangs into `b` by
        // less than half the narrower width.
        static bool LeftOf(RectangleF a, RectangleF b) {
            return a.Left + a.Width / 2f < b.Left + b.Width / 2f && a.Right - b.Left < 0.5f * Math.Min(a.Width, b.Width);
        }

        static bool Covers(List<float[]> spans, float top, float bottom) {
            // A span of half a unit or less counts as covered already.
            if (bottom - top <= 0.5f) return true;
            float reach = top;
            foreach (var span in spans.OrderBy(x => x[0])) {
                if (span[1] <= reach) continue;
                // Holes of up to half a unit between spans are bridged.
                if (span[0] > reach + 0.5f) return false;
                reach = span[1];
                if (reach >= bottom - 0.5f) return true;
            }
            return reach >= bottom - 0.5f;
        }

        static float Shared(RectangleF a, RectangleF b) {
            return Math.Min(a.Bottom, b.Bottom) - Math.Max(a.Top, b.Top);
        }
    }
}
