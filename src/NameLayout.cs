/*
 * Computes a horizontal offset for each rectangle after its size has changed, so that objects that
 * sat side by side stay at least a spacing apart while staying near their old positions. Plan
 * ranks objects left to right by their old centres. It turns wires, side-by-side neighbours and
 * groups into minimum centre distances, each running from a lower to a higher rank, and collects
 * preferred distances as links. It places centres in rank order, then pulls objects right toward
 * linked neighbours in reverse order. Unless gaps are preserved, CompactBlocks then slides blocks
 * of tightly held objects toward weighted link targets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Jalvolix
{
    public static class NameLayout
    {
        /// <summary>
        /// Members holds object indices into the bounds lists, and Plan ignores any that are out of
        /// range; Bounds is the outline used to test whether two groups sit side by side.
        /// </summary>
        public sealed class Group
        {
            public RectangleF Bounds;
            public int[] Members;
        }
        /// <summary>
        /// Smallest allowed constraint distance, also used as the tolerance for slack, coverage and
        /// convergence tests.
        /// </summary>
        const double Epsilon = .01;

        public static float[] Plan(IList<RectangleF> before, IList<RectangleF> after,
            IList<int[]> wires, float spacing, float reach, IList<Group> groups = null, bool preserveGaps = false)
        {
            if (before == null || after == null || before.Count != after.Count) throw new ArgumentException("Every object needs its bounds before and after.");
            if (!Finite(spacing) || spacing < 0) throw new ArgumentOutOfRangeException("spacing");
            var n = before.Count;
            for (int i = 0; i < n; i++)
                if (!Valid(before[i]) || !Valid(after[i])) throw new ArgumentException("Layout bounds must be finite and non-negative.");
            // Nothing was resized or moved, so every offset is zero.
            if (before.SequenceEqual(after)) return new float[n];
            // A NaN or non-positive reach lets links of any gap length count.
            if (float.IsNaN(reach) || reach <= 0) reach = float.PositiveInfinity;
            // Ties are broken by top and then by index, so rank is a total order; since every
            // constraint runs from lower to higher rank, the forward placement pass always finds
            // each predecessor already placed.
            var order = Enumerable.Range(0, n).OrderBy(i => Centre(before[i])).ThenBy(i => before[i].Top).ThenBy(i => i).ToArray();
            var rank = new int[n];
            for (int i = 0; i < n; i++) rank[order[i]] = i;
            // Prefix maximum of old right edges over the first i+1 ranked objects, used to end the
            // obstacle scan early.
            var rightmost = new double[n];
            for (int i = 0; i < n; i++)
                rightmost[i] = Math.Max(i == 0 ? double.NegativeInfinity : rightmost[i-1], before[order[i]].Right);
            var constraints = new Dictionary<long, Edge>();
            var solvedLinks = new Dictionary<long, Link>();
            var compactedLinks = new List<Link>();
            // Records a minimum centre distance from a to b only when a ranks before b; a repeated
            // pair keeps the larger minimum, and values below Epsilon, including negative ones,
            // are raised to Epsilon.
            Action<int,int,double> add = (a,b,distance) => {
                if (a == b || rank[a] >= rank[b]) return;
                distance = Math.Max(Epsilon,distance);
                var key = (long)a * n + b;
                Edge e;
                if (!constraints.TryGetValue(key,out e)) constraints[key] = new Edge{A=a,B=b,Minimum=distance};
                else e.Minimum = Math.Max(e.Minimum,distance);
            };
            if (wires != null) foreach (var wire in wires) {
                if (wire == null || wire.Length < 2) continue;
                int a = wire[0], b = wire[1];
                if (a < 0 || b < 0 || a >= n || b >= n || a == b) continue;
                if (rank[a] > rank[b]) { var t=a;a=b;b=t; }
                // Never negative, because a now ranks first; ends that share a centre give no
                // constraint.
                var distance = Centre(before[b]) - Centre(before[a]);
                if (distance < Epsilon) continue;
                var gap = before[b].Left - before[a].Right;
                // Heavily overlapping ends must keep at least their old centre distance.
                bool stacked = !Beside(before[a], before[b]);
                if (stacked) add(a,b,distance);
                else {
                    // Side-by-side ends need half the new widths plus the spacing, or plus the
                    // smaller of spacing and old gap when gaps are preserved. For widths 40 and 60
                    // with spacing 10, the minimum is 60; the Math.Min(distance,1) floor only
                    // matters when that sum is under 1.
                    double basic = (after[a].Width + after[b].Width) * .5;
                    add(a,b,Math.Max(Math.Min(distance,1),
                        basic + (preserveGaps ? Math.Min(spacing,gap) : spacing)));
                    // The preferred distance keeps the old gap when preserving, otherwise at least
                    // the spacing; a later wire for the same pair replaces this link.
                    solvedLinks[(long)a * n + b] = new Link{A=a,B=b,
                        Distance=Math.Max(Math.Min(distance,1),basic +
                        (preserveGaps ? gap : Math.Max(spacing,gap))),
                        Gap=Gap(before[a],before[b])};
                }
            }
            // For each object, walks leftward through earlier ranks looking for objects that
            // overlap it vertically in the new bounds and stood beside it before, skipping any
            // hidden behind nearer ones.
            for (int ci = 0; ci < n; ci++) {
                int current = order[ci];
                var blockers = new List<double[]>();
                for (int pi = ci - 1; pi >= 0; pi--) {
                    int obstacle = order[pi];
                    var vertical = Math.Min(after[obstacle].Bottom, after[current].Bottom) -
                        Math.Max(after[obstacle].Top, after[current].Top);
                    if (vertical <= Epsilon || !Beside(before[obstacle], before[current])) continue;
                    // An obstacle is hidden only if blockers whose old left edge is at or right of
                    // its right edge cover the whole shared band.
                    if (!Covered(blockers, Math.Max(after[obstacle].Top, after[current].Top),
                        Math.Min(after[obstacle].Bottom, after[current].Bottom), before[obstacle].Right)) {
                        var left = before[current].Left - before[obstacle].Right;
                        // Overlapping pairs get full spacing unless gaps are preserved; otherwise
                        // the old gap caps the spacing, and add lifts a negative result to
                        // Epsilon.
                        add(obstacle,current,(after[obstacle].Width+after[current].Width) * .5 +
                            (left < 0 && !preserveGaps ? spacing : Math.Min(spacing,left)));
                        // Non-overlapping pairs within reach also get a spatial link that asks to
                        // keep the old gap.
                        if (!preserveGaps && left >= 0 && left <= reach)
                            compactedLinks.Add(new Link { A = obstacle, B = current, Spatial = true,
                                Distance = (after[obstacle].Width + after[current].Width) *.5 + left, Gap = left });
                    }
                    blockers.Add(new double[] { Math.Max(after[obstacle].Top, after[current].Top),
                        Math.Min(after[obstacle].Bottom, after[current].Bottom), before[obstacle].Left });
                    if (pi == 0) break;
                    // Every remaining earlier object ends at or left of rightmost[pi-1], so once
                    // blockers at or past that line span the object's full height, nothing further
                    // left can reach it.
                    if (Covered(blockers, after[current].Top, after[current].Bottom, rightmost[pi - 1])) break;
                }
            }
            if (groups != null) for (int ai = 0; ai < groups.Count; ai++) for (int bi = ai + 1; bi < groups.Count; bi++) {
                var a = groups[ai]; var b = groups[bi];
                if (a == null || b == null || a.Members == null || b.Members == null) continue;
                // Groups pair up only if one lies wholly left of the other, they overlap
                // vertically, and their valid member sets are disjoint.
                if (a.Bounds.Left > b.Bounds.Left) { var t=a;a=b;b=t; }
                if (b.Bounds.Left < a.Bounds.Right || Math.Min(a.Bounds.Bottom,b.Bounds.Bottom) <= Math.Max(a.Bounds.Top,b.Bounds.Top)) continue;
                var left = a.Members.Where(v=>v>=0&&v<n).Distinct().ToArray();
                var right = b.Members.Where(v=>v>=0&&v<n).Distinct().ToArray();
                if (left.Length == 0 || right.Length == 0 || left.Intersect(right).Any()) continue;
                // Padding between each outline and its outermost members, so that the outlines
                // themselves stay at least "between" apart.
                double outside = Math.Max(0,a.Bounds.Right-left.Max(v=>before[v].Right)) + Math.Max(0,right.Min(v=>before[v].Left)-b.Bounds.Left);
                double between = Math.Min(spacing,b.Bounds.Left-a.Bounds.Right);
                // Every left-right member pair gets a constraint; add drops pairs whose ranks run
                // the other way.
                foreach (int l in left) foreach (int r in right) add(l,r,(after[l].Width+after[r].Width) * .5 + outside + between);
                if (!preserveGaps && b.Bounds.Left - a.Bounds.Right <= reach) {
                    // Links only the facing members, the left member ending furthest right and the
                    // right member starting furthest left, at their old distance.
                    int l = left.OrderByDescending(v => before[v].Right).ThenBy(v => rank[v]).First();
                    int r = right.OrderBy(v => before[v].Left).ThenBy(v => rank[v]).First();
                    if (rank[l] < rank[r]) compactedLinks.Add(new Link { A = l, B = r, Spatial = true,
                        Distance = (after[l].Width + after[r].Width) *.5 + before[r].Left - before[l].Right,
                        Gap = b.Bounds.Left - a.Bounds.Right });
                }
            }
            var incoming = Enumerable.Range(0,n).Select(_=>new List<Edge>()).ToArray();
            var outgoing = Enumerable.Range(0,n).Select(_=>new List<Edge>()).ToArray();
            foreach (var c in constraints.Values) { incoming[c.B].Add(c); outgoing[c.A].Add(c); }
            var solvedIncoming = Enumerable.Range(0,n).Select(_=>new List<Link>()).ToArray();
            var compactedIncoming = Enumerable.Range(0,n).Select(_=>new List<Link>()).ToArray();
            // Solved links feed the forward pass through their right end and the backward pass
            // through their left end; spatial links feed only the forward pass and CompactBlocks.
            foreach (var link in solvedLinks.Values) { solvedIncoming[link.B].Add(link); compactedIncoming[link.A].Add(link); }
            foreach (var link in compactedLinks) solvedIncoming[link.B].Add(link);
            var x = new double[n];
            foreach (int i in order) {
                // The seed is the link with the smallest gap, non-spatial first on ties, then the
                // highest-ranked left end. Without a seed, the centre sits where the new box is
                // centred, or where the old left edge is kept when gaps may close.
                var seed = solvedIncoming[i].OrderBy(e=>e.Gap).ThenBy(e=>e.Spatial).ThenByDescending(e=>rank[e.A]).FirstOrDefault();
                double cx = seed != null ? x[seed.A] + seed.Distance : preserveGaps ? Centre(after[i]) : before[i].Left + after[i].Width * .5;
                // x[c.A] is already final, so raising cx to every incoming minimum satisfies all
                // hard constraints.
                foreach (var c in incoming[i]) cx = Math.Max(cx,x[c.A]+c.Minimum);
                x[i]=cx;
            }
            // The reverse pass moves an object right toward its closest linked right neighbour. It
            // never moves an object left or past its outgoing minimums, so every constraint stays
            // satisfied.
            for (int pass=n-1;pass>=0;pass--) {
                int i=order[pass];
                var link=compactedIncoming[i].Where(e=>e.Gap<=reach).OrderBy(e=>e.Gap).ThenBy(e=>rank[e.B]).FirstOrDefault();
                if (link!=null) {
                    double desired=x[link.B]-link.Distance, upper=double.PositiveInfinity;
                    foreach (var c in outgoing[i]) upper=Math.Min(upper,x[c.B]-c.Minimum);
                    x[i]=Math.Max(x[i],Math.Min(desired,upper));
                }
            }
            if (!preserveGaps && n > 1)
                CompactBlocks(x, order, rank, incoming, outgoing, solvedLinks.Values.Concat(compactedLinks), Math.Max(120f, spacing * 3));
            var result=new float[n];
            // Offset equals the new centre minus the centre of the after box.
            for (int i=0;i<n;i++) result[i]=(float)(x[i]-Centre(after[i]));
            return result;
        }

        /// <summary>
        /// Repeatedly shifts blocks of objects held together by tight constraints so that their
        /// outside links approach their preferred distances, while keeping every constraint to
        /// other blocks.
        /// </summary>
        static void CompactBlocks(double[] x, int[] order, int[] rank, List<Edge>[] incoming, List<Edge>[] outgoing, IEnumerable<Link> relationships, double radius)
        {
            int n = x.Length;
            var related = Enumerable.Range(0,n).Select(_=>new List<Link>()).ToArray();
            foreach (var r in relationships.OrderBy(e=>rank[e.A]).ThenBy(e=>rank[e.B])) { related[r.A].Add(r); related[r.B].Add(r); }
            for (int iteration=0; iteration<80; iteration++) {
                var root=Enumerable.Range(0,n).ToArray();
                // Union-find with path halving; each iteration rebuilds blocks from constraints
                // that have less than Epsilon slack.
                Func<int,int> find=null; find=i=>{while(root[i]!=i){root[i]=root[root[i]];i=root[i];}return i;};
                foreach (int i in order) foreach (var c in incoming[i])
                    if (x[c.B]-x[c.A]-c.Minimum<Epsilon) root[find(c.B)]=find(c.A);
                var blocks=order.GroupBy(i=>find(i)).Select(g=>g.ToArray()).ToList();
                // Odd iterations visit blocks right to left.
                if (iteration % 2 == 1) blocks.Reverse();
                double largest=0;
                foreach (var block in blocks) {
                    // The block holding the first-ranked object never moves, which anchors the
                    // layout.
                    if (block.Contains(order[0])) continue; double lower=double.NegativeInfinity, upper=double.PositiveInfinity;
                    foreach (int i in block) {
                        // lower and upper bound the shift so that constraints to objects outside
                        // the block still hold.
                        foreach (var c in incoming[i]) if (find(c.A)!=find(block[0])) lower=Math.Max(lower,x[c.A]+c.Minimum-x[c.B]);
                        foreach (var c in outgoing[i]) if (find(c.B)!=find(block[0])) upper=Math.Min(upper,x[c.B]-c.Minimum-x[c.A]);
                    }
                    double weight=0, desired=0;
                    foreach (int i in block) foreach (var link in related[i]) {
                        int other=i==link.A?link.B:link.A;
                        if (find(other)==find(block[0])) continue;
                        // Weight falls with gap: a link whose gap equals the radius weighs 1/4, or
                        // 1/2 if spatial. desired sums the weighted shifts that would bring each
                        // outside link to its Distance.
                        double objectWeight=(link.Spatial?2:1)/Math.Pow(1+link.Gap/radius,2);
                        desired+=objectWeight*(i==link.A?x[link.B]-link.Distance-x[link.A]:x[link.A]+link.Distance-x[link.B]);
                        weight+=objectWeight;
                    }
                    // Blocks with no outside links, or with contradictory bounds, stay put.
                    if (weight==0 || lower>upper+.001) continue;
                    double move=Math.Max(lower,Math.Min(upper,desired/weight));
                    if (Math.Abs(move)<.001) continue;
                    foreach (int i in block) x[i]+=move; largest=Math.Max(largest,Math.Abs(move));
                }
                // Stops once no block moved by Epsilon or more, or after 80 iterations.
                if (largest<Epsilon) break;
            }
        }

        /// <summary>
        /// True when a's centre lies left of b's and a overlaps b by less than half the narrower
        /// width; other pairs count as stacked.
        /// </summary>
        static bool Beside(RectangleF a, RectangleF b) { return Centre(a) < Centre(b) && a.Right - b.Left < .5 * Math.Min(a.Width,b.Width); }
        static double Centre(RectangleF r) { return r.Left + r.Width * .5; }
        static bool Finite(float x) { return !float.IsNaN(x) && !float.IsInfinity(x); }
        static bool Valid(RectangleF r) { return Finite(r.X) && Finite(r.Y) && Finite(r.Width) && Finite(r.Height) && Finite(r.Right) && Finite(r.Bottom) && r.Width >= 0 && r.Height >= 0; }
        /// <summary>
        /// Euclidean distance between the rectangles, zero when they touch or overlap.
        /// </summary>
        static double Gap(RectangleF a, RectangleF b) {
            double x = Math.Max(0,Math.Max(a.Left-b.Right,b.Left-a.Right));
            double y = Math.Max(0,Math.Max(a.Top-b.Bottom,b.Top-a.Bottom));
            return Math.Sqrt(x*x+y*y);
        }
        /// <summary>
        /// A Link is a soft preference for a centre distance, weighted down by Gap; an Edge is a
        /// hard minimum centre distance from A to B.
        /// </summary>
        private sealed class Link { internal int A, B; internal double Distance, Gap; internal bool Spatial; }
        private sealed class Edge { internal int A, B; internal double Minimum; }

        /// <summary>
        /// True when spans whose blocker left edge is at or beyond obstacleRight cover top to
        /// bottom with no hole wider than Epsilon.
        /// </summary>
        static bool Covered(List<double[]> spans, double top, double bottom, double obstacleRight) {
            double reached=top;
            foreach (var span in spans.OrderBy(s=>s[0])) {
                if (span[2]<obstacleRight-Epsilon || span[1]<=reached) continue;
                if (span[0]>reached+Epsilon) return false;
                reached=span[1];
                if (reached>=bottom-Epsilon) return true;
            }
            return false;
        }
    }
}
