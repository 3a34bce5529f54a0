using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Jalvolix
{
    /// <summary>
    /// Chapters — automatically split a story's actions into groups. Nodes are
    /// joined where they belong together: data passes between them, nodes sit close
    /// on the canvas, share colours, or reuse the same text. A community search
    /// (multi-level Louvain modularity maximisation) finds those coherent groups
    /// first; it never invents a chapter out of nothing, so a story with no clear
    /// affinities stays whole in one chapter. A group is only re-searched when it
    /// is too large, which keeps each chapter a comfortable size.
    /// </summary>
    public static class Chapters
    {
        public const int MaxSize = 16;

        public static List<List<int>> Split(OpGraph graph, IList<int> members, IEnumerable<List<int>> ties = null)
        {
            var parts = new List<List<int>>();
            if (members == null || members.Count == 0) { return parts; }
            // Three or fewer nodes always form a single chapter, with no search.
            if (members.Count <= 3)
            {
                parts.Add(members.ToList());
                return parts;
            }
            // This maps a graph node index to its position in members. A duplicate in members
            // would make ToDictionary throw.
            var local = members.Select((n, i) => new { n, i }).ToDictionary(x => x.n, x => x.i);
            var tieList = ties == null ? new List<List<int>>() : ties.ToList();
            var edges = Edges(graph, members, local, tieList);
            var coarse = Louvain(members.Count, edges, 1.0);
            var final = new List<List<int>>();
            foreach (var part in coarse)
            {
                var group = part.Select(i => members[i]).ToList();
                // Only groups over MaxSize are searched again, at a higher resolution, which
                // favours smaller communities.
                if (group.Count > MaxSize) { final.AddRange(Refine(graph, group, 1.8, tieList)); }
                else { final.Add(group); }
            }
            Gather(final, tieList);   // whole pool segments stay in one chapter
            Absorb(graph, final);
            return final;
        }

        /// <summary>The members of a pool spread over several chapters move to the chapter of its first member.</summary>
        static void Gather(List<List<int>> parts, List<List<int>> ties)
        {
            if (ties.Count == 0) { return; }
            var where = new Dictionary<int, List<int>>();
            foreach (var part in parts) { foreach (int n in part) { where[n] = part; } }
            // Smaller pools are processed first. A larger pool handled later can pull a shared
            // node away again, so the last pool to claim a node decides its chapter.
            foreach (var tie in ties.OrderBy(t => t.Count))
            {
                List<int> home;
                // A pool whose first member is not in any chapter is skipped entirely.
                if (!where.TryGetValue(tie[0], out home)) { continue; }
                for (int k = 1; k < tie.Count; k++)
                {
                    List<int> other;
                    if (!where.TryGetValue(tie[k], out other) || ReferenceEquals(other, home)) { continue; }
                    other.Remove(tie[k]);
                    home.Add(tie[k]);
                    where[tie[k]] = home;
                }
            }
            // Chapters emptied by the moves are dropped, and the rest are re-sorted because
            // appended members broke their order.
            parts.RemoveAll(p => p.Count == 0);
            foreach (var part in parts) { part.Sort(); }
        }

        static IEnumerable<List<int>> Refine(OpGraph graph, List<int> nodes, double resolution, List<List<int>> ties)
        {
            var local = nodes.Select((n, i) => new { n, i }).ToDictionary(x => x.n, x => x.i);
            var result = Louvain(nodes.Count, Edges(graph, nodes, local, ties), resolution);
            // Slicing is used when the search finds no split, or when resolution has grown past 8
            // and the group is over 32 nodes. Otherwise the found parts are used.
            if (result.Count <= 1 || resolution > 8)
            {
                // Fallback for very large, unclear groups
                if (nodes.Count > 32 || result.Count <= 1)
                {
                    // a blob Louvain can only see as one solid mass:
                    // file it column by column, left to right (balanced sizes)
                    var ordered = nodes.OrderBy(n => graph.Nodes[n].Bounds.Left)
                                       .ThenBy(n => graph.Nodes[n].Bounds.Top).ToList();
                    // Column slicing uses integer bounds, so sizes differ by at most one. For
                    // example, 40 nodes give 3 chunks of 13, 13 and 14.
                    int chunks = (int)Math.Ceiling(ordered.Count / (double)MaxSize);
                    for (int k = 0; k < chunks; k++)
                    {
                        yield return ordered.Skip(k * ordered.Count / chunks)
                                            .Take((k + 1) * ordered.Count / chunks - k * ordered.Count / chunks).ToList();
                    }
                    yield break;
                }
            }
            foreach (var part in result)
            {
                var group = part.Select(i => nodes[i]).ToList();
                if (group.Count > MaxSize)
                {
                    // Each recursion raises the resolution by 1.6. Starting from 1.8, this gives
                    // 2.88, 4.61, 7.37, then 11.8, which passes the threshold of 8.
                    foreach (var sub in Refine(graph, group, resolution * 1.6, ties)) { yield return sub; }
                }
                else { yield return group; }
            }
        }

        /// <summary>A small chapter folds into the neighbouring one it shares the most connections with.</summary>
        static void Absorb(OpGraph graph, List<List<int>> parts)
        {
            var neighbours = new Dictionary<int, List<int>>();
            Action<int, int> link = (a, b) =>
            {
                List<int> list;
                if (!neighbours.TryGetValue(a, out list)) { neighbours[a] = list = new List<int>(); }
                list.Add(b);
            };
            // Adjacency here uses the whole graph, in both directions, so links to nodes outside
            // every chapter are simply ignored by the lookup below.
            for (int n = 0; n < graph.Nodes.Count; n++)
            {
                foreach (var port in graph.Nodes[n].Inputs)
                {
                    foreach (int[] source in port.Sources) { link(n, source[0]); link(source[0], n); }
                }
            }
            bool merged = true;
            while (merged)
            {
                merged = false;
                var where = new Dictionary<int, List<int>>();
                foreach (var part in parts) { foreach (int n in part) { where[n] = part; } }
                // Only chapters of one or two nodes are candidates for absorption.
                foreach (var part in parts.Where(p => p.Count <= 2).ToList())
                {
                    var votes = new Dictionary<List<int>, double>();
                    foreach (int n in part)
                    {
                        List<int> list;
                        if (!neighbours.TryGetValue(n, out list)) { continue; }
                        foreach (int other in list)
                        {
                            List<int> host;
                            if (where.TryGetValue(other, out host) && !ReferenceEquals(host, part))
                            {
                                votes[host] = (votes.ContainsKey(host) ? votes[host] : 0) + 1;
                            }
                        }
                    }
                    // A small chapter with no data links to other chapters stays as it is.
                    if (votes.Count == 0) { continue; }
                    // The host is the chapter with the most links, and on a tie the smaller one.
                    var chosen = votes.OrderByDescending(w => w.Value).ThenBy(w => w.Key.Count).First().Key;
                    // The merge happens only if the result stays at 18 or fewer, unless this is
                    // the only neighbour, in which case it merges regardless of size.
                    if (chosen.Count + part.Count <= 18 || votes.Count <= 1)
                    {
                        chosen.AddRange(part);
                        parts.Remove(part);
                        merged = true;
                        // The parts list and the node-to-chapter map were just changed, so the
                        // scan restarts. The loop ends once a full pass makes no merge.
                        break;   // the chapter map has changed — start over
                    }
                }
            }
        }

        /// <summary>
        /// Distance between two bounding boxes — 0 when they touch or overlap,
        /// otherwise the length of the gap between them.
        /// </summary>
        internal static double Gap(RectangleF a, RectangleF b)
        {
            double dx = Math.Max(0, Math.Max(a.Left - b.Right, b.Left - a.Right));
            double dy = Math.Max(0, Math.Max(a.Top - b.Bottom, b.Top - a.Bottom));
            return Math.Sqrt(dx * dx + dy * dy);
        }

        static double Median(List<double> values)
        {
            var ordered = values.OrderBy(v => v).ToList();
            // For an even count this returns the upper of the two middle values, not their mean.
            // An empty list gives 0.
            return ordered.Count == 0 ? 0 : ordered[ordered.Count / 2];
        }

        /// <summary>
        /// The affinities that feed the community search.
        ///
        /// * DATA      — one node's output feeds another's input.
        /// * POOL      — the same script text held in two or
        ///   more nodes is ONE editable content. Pool ties are strong: they come
        ///   from a fact, not from a guess.
        /// * SPATIAL   — an attraction that decays exponentially with distance, with
        ///   its scale set by the story's typical nearest-neighbour gap.
        /// * TONES     — actions that share a colour read as one idea.
        /// </summary>
        static List<Tuple<int, int, double>> Edges(OpGraph graph, IList<int> members, Dictionary<int, int> local, List<List<int>> ties)
        {
            var weights = new Dictionary<long, double>();
            Action<int, int, double> add = (a, b, w) =>
            {
                if (a == b) { return; }
                // The smaller index goes in the high 32 bits, so (a, b) and (b, a) hit the same
                // key and their weights add up. For example, (3, 7) packs to 3<<32 | 7.
                long key = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
                weights[key] = (weights.ContainsKey(key) ? weights[key] : 0) + w;
            };

            // 1. Data flow.
            foreach (int n in members)
            {
                foreach (var port in graph.Nodes[n].Inputs)
                {
                    foreach (int[] source in port.Sources)
                    {
                        int s;
                        if (local.TryGetValue(source[0], out s)) { add(s, local[n], 1.0); }
                    }
                }
            }

            // 2. Spatial attraction. The decay scale is the typical nearest-neighbour
            // gap, so the interaction stays local no matter how many nodes the story
            // has. Each node is tied to its three closest neighbours.
            var nearest = new List<double>();
            var geometry = new List<Tuple<int, int, double>>();
            for (int i = 0; i < members.Count; i++)
            {
                var box = graph.Nodes[members[i]].Bounds;
                var closest = Enumerable.Range(0, members.Count).Where(j => j != i)
                    .Select(j => new { j, d = Gap(box, graph.Nodes[members[j]].Bounds) })
                    .OrderBy(x => x.d).Take(3).ToList();
                if (closest.Count > 0) { nearest.Add(closest[0].d); }
                foreach (var c in closest) { geometry.Add(Tuple.Create(i, c.j, c.d)); }
            }
            // This is the decay scale, never below 30. For example, a median nearest gap of 10
            // gives 20, which is lifted to 30. A gap of 30 then weighs 0.5·e⁻¹ ≈ 0.18, while
            // touching boxes weigh 0.5.
            double scale = nearest.Count == 0 ? 40 : Math.Max(30, Median(nearest) * 2.0);
            foreach (var g in geometry)
            {
                // Keep spatial subordinate to colour / pool ties.
                add(g.Item1, g.Item2, 0.5 * Math.Exp(-g.Item3 / scale));
            }

            // 3. Colour.
            foreach (var tone in members.Where(n => graph.Nodes[n].UserGroup >= 0).GroupBy(n => graph.Nodes[n].UserGroup))
            {
                var index = tone.ToList();
                // Each colour group is a star centred on its first member, not a clique. The edge
                // count grows linearly, and every member still shares weight 4 with the hub.
                for (int k = 1; k < index.Count; k++) { add(local[index[0]], local[index[k]], 4.0); }
            }

            // 4. A pool spanning several nodes is one piece of content — tie every
            // one of its members to the first.
            foreach (var tie in ties)
            {
                int first;
                // Pools with fewer than two members, or whose first member is outside this set,
                // add nothing.
                if (tie.Count < 2 || !local.TryGetValue(tie[0], out first)) { continue; }
                for (int k = 1; k < tie.Count; k++)
                {
                    int other;
                    if (local.TryGetValue(tie[k], out other)) { add(first, other, 4.0); }
                }
            }

            return weights.Select(w => Tuple.Create((int)(w.Key >> 32), (int)(w.Key & 0xffffffffL), w.Value)).ToList();
        }

        /// <summary>Multi-level Louvain over a weighted undirected graph. Returns the communities as lists of node indices.</summary>
        public static List<List<int>> Louvain(int n, IList<Tuple<int, int, double>> edges, double resolution)
        {
            int size = n;
            var localEdges = edges.ToList();
            var communities = Enumerable.Range(0, n).Select(i => new List<int> { i }).ToList();

            // The levels (20) and passes (50) are capped, so the search always ends, even if moves
            // oscillate.
            for (int level = 0; level < 20; level++)
            {
                // Weighted degree and total weight per node.
                var adjacency = new List<Dictionary<int, double>>();
                for (int i = 0; i < size; i++) { adjacency.Add(new Dictionary<int, double>()); }
                double m = 0;
                var degree = new double[size];
                foreach (var e in localEdges)
                {
                    // A loop's weight is stored doubled in the adjacency, and contraction halves
                    // it back, so the carried internal weight survives each level unchanged.
                    if (e.Item1 == e.Item2)
                    {
                        // A loop stands for internal weight carried up from the previous
                        // level; it counts twice in the degree and once in the total.
                        degree[e.Item1] += 2 * e.Item3;
                        m += e.Item3;
                        Add(adjacency[e.Item1], e.Item1, 2 * e.Item3);
                        continue;
                    }
                    Add(adjacency[e.Item1], e.Item2, e.Item3);
                    Add(adjacency[e.Item2], e.Item1, e.Item3);
                    degree[e.Item1] += e.Item3;
                    degree[e.Item2] += e.Item3;
                    m += e.Item3;
                }
                // With no edges at all, every node stays its own community.
                if (m <= 0) { break; }
                double twoM = 2 * m;

                // Local-moving phase.
                var assign = Enumerable.Range(0, size).ToArray();
                var sigma = (double[])degree.Clone();
                bool moved = false;
                bool improved = true;
                for (int pass = 0; improved && pass < 50; pass++)
                {
                    improved = false;
                    for (int node = 0; node < size; node++)
                    {
                        int here = assign[node];
                        // Weight from node to each neighbouring community.
                        var toCommunity = new Dictionary<int, double>();
                        foreach (var nb in adjacency[node])
                        {
                            if (nb.Key == node) { continue; }
                            Add(toCommunity, assign[nb.Key], nb.Value);
                        }
                        sigma[here] -= degree[node];
                        // The node's own degree is taken out of its community total first, so
                        // staying put and moving are scored on the same footing; without this,
                        // staying would be penalised by the node's own weight.
                        double best = (toCommunity.ContainsKey(here) ? toCommunity[here] : 0) - resolution * sigma[here] * degree[node] / twoM;
                        int target = here;
                        foreach (var kv in toCommunity.OrderBy(x => x.Key))
                        {
                            double gain = kv.Value - resolution * sigma[kv.Key] * degree[node] / twoM;
                            // The small margin keeps a node in place on ties and rounding noise.
                            // Candidates are visited in key order, so equal gains always pick the
                            // lowest community id and runs are repeatable.
                            if (gain > best + 1e-12) { best = gain; target = kv.Key; }
                        }
                        assign[node] = target;
                        sigma[target] += degree[node];
                        if (target != here) { improved = true; moved = true; }
                    }
                }
                // Nothing moved on this level, so contracting would rebuild the same graph.
                if (!moved) { break; }

                // Contract: each community becomes a node; carry its member lists up with it.
                var remap = new Dictionary<int, int>();
                // Surviving communities are renumbered 0..k-1 in order of first appearance, so the
                // contracted graph has no empty slots.
                foreach (int c in assign) { if (!remap.ContainsKey(c)) { remap[c] = remap.Count; } }
                var aggregate = new Dictionary<long, double>();
                for (int node = 0; node < size; node++)
                {
                    foreach (var nb in adjacency[node])
                    {
                        int a = remap[assign[node]], b = remap[assign[nb.Key]];
                        // Each undirected pair appears in both adjacency lists. Keeping only the
                        // pair with the larger-or-equal index counts it once, while loops (nb.Key
                        // == node) are still kept.
                        if (nb.Key < node) { continue; }
                        // This undoes the doubling applied when a loop was read, so contracted
                        // loop weight equals the original edge weight.
                        double w = nb.Key == node ? nb.Value / 2.0 : nb.Value;
                        long key = a <= b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
                        aggregate[key] = (aggregate.ContainsKey(key) ? aggregate[key] : 0) + w;
                    }
                }

                var contracted = Enumerable.Range(0, remap.Count).Select(_ => new List<int>()).ToList();
                for (int node = 0; node < size; node++) { contracted[remap[assign[node]]].AddRange(communities[node]); }
                communities = contracted;
                size = remap.Count;
                localEdges = aggregate.Select(f => Tuple.Create((int)(f.Key >> 32), (int)(f.Key & 0xffffffffL), f.Value)).ToList();
            }

            // Output is deterministic: members are ascending, and communities are ordered by their
            // smallest member.
            return communities.Where(g => g.Count > 0).Select(g => g.OrderBy(x => x).ToList()).OrderBy(g => g[0]).ToList();
        }

        static void Add(Dictionary<int, double> map, int key, double value)
        {
            double v;
            map.TryGetValue(key, out v);
            map[key] = v + value;
        }
    }
}
