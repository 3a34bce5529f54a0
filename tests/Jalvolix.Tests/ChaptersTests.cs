/*
 * Tests Chapters.Louvain, which takes a node count, weighted edges and a third number the test
 * names call a penalty, and groups the nodes. The expected result lists each group's members in
 * ascending order, with the groups ordered by their first member.
 */
using System;
using System.Collections.Generic;
using Jalvolix;
using Xunit;

namespace Jalvolix.Tests
{
    public class ChaptersTests
    {
        // Two triangles, {0, 2, 4} and {1, 3, 5}, held together by one weak tie.
        static readonly List<Tuple<int, int, double>> Triangles = new List<Tuple<int, int, double>>
        {
            Tuple.Create(0, 2, 1.0), Tuple.Create(2, 4, 1.0), Tuple.Create(4, 0, 1.0),
            Tuple.Create(5, 3, 1.0), Tuple.Create(3, 1, 1.0), Tuple.Create(1, 5, 1.0),
            Tuple.Create(4, 1, 0.1),
        };

        [Fact]
        public void LouvainSplitsDenseGroupsAtAWeakTie()
        {
            // With a penalty of 1.0 the 0.1 tie between nodes 4 and 1 is too weak to merge the two
            // triangles.
            var groups = Chapters.Louvain(6, Triangles, 1.0);
            Assert.Equal(new[] { new List<int> { 0, 2, 4 }, new List<int> { 1, 3, 5 } }, groups);
        }

        [Fact]
        public void LouvainWithoutPenaltyJoinsEverythingConnectedAcrossLevels()
        {
            // With no penalty, merging continues through further levels until the whole connected
            // graph is one group.
            Assert.Equal(new[] { new List<int> { 0, 1, 2, 3, 4, 5 } }, Chapters.Louvain(6, Triangles, 0.0));
        }

        [Fact]
        public void LouvainLeavesNodesWithoutEdgesAlone()
        {
            var edges = new List<Tuple<int, int, double>> { Tuple.Create(0, 1, 0.0) };
            // The only edge weighs zero, so every node stays alone, including node 2, which has no
            // edge.
            Assert.Equal(new[] { new List<int> { 0 }, new List<int> { 1 }, new List<int> { 2 } }, Chapters.Louvain(3, edges, 1.0));
        }
    }
}
