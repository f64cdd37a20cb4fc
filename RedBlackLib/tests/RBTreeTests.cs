/*
 * Exercises RBTree<int> through insert, remove, lookup, height, an XML serialize and deserialize
 * round trip, and the RBNodeStats rotation counters. Most tests read a tree back through Values,
 * which collects the values in the order tree.LWR() yields its nodes, so an ascending array shows
 * the order holds. CheckRules walks a tree recursively and asserts the parent links, rank steps,
 * red-child and black-count rules. The stats test resets the static counters with RestartCounting
 * before each build, since they otherwise carry counts over from earlier work.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using RedBlackLib;
using Xunit;

namespace RedBlackLib.Tests
{
    // One class, so that xunit runs these one after another: RBNodeStats is static.
    public class RBTreeTests
    {
        private static int[] Values(RBTree<int> tree)
        {
            return tree.LWR().Select(n => n.Value).ToArray();
        }

        [Fact]
        public void Insert_ListsValuesAscendingAndIgnoresDuplicates()
        {
            Assert.Equal(new[] { 5 }, Values(new RBTree<int>(5)));

            // The constructor gets 3 twice and 8 is inserted again, yet each appears once in the
            // result.
            var tree = new RBTree<int>(new[] { 8, 3, 9, 1, 3 });
            tree.Insert(8);
            tree.Insert(4);
            Assert.Equal(new[] { 1, 3, 4, 8, 9 }, Values(tree));
        }

        [Fact]
        public void Remove_TakesValuesFromBothSidesAndIgnoresMissingOnes()
        {
            var tree = new RBTree<int>(Enumerable.Range(1, 9));
            tree.Remove(new[] { 2, 8 });
            Assert.Equal(new[] { 1, 3, 4, 5, 6, 7, 9 }, Values(tree));

            // The tree's string form is captured so that removing the absent 42 can be shown to
            // change nothing.
            string before = tree.ToString();
            tree.Remove(42);
            Assert.Equal(before, tree.ToString());
        }

        [Fact]
        public void Remove_LastValueEmptiesTheTree()
        {
            var tree = new RBTree<int>(7);
            tree.Remove(7);
            Assert.Null(tree.Root);
            Assert.False(tree.Contains(7));
        }

        [Fact]
        public void Find_ReturnsTheNodeHoldingTheValue()
        {
            var tree = new RBTree<int>(Enumerable.Range(1, 10));
            Assert.True(tree.Contains(6));
            Assert.False(tree.Contains(11));
            // Root.Contains returns a node, or null when absent, whereas tree.Contains returns a
            // bool.
            Assert.Equal(6, tree.Root.Contains(6).Value);
            Assert.Null(tree.Root.Contains(0));
        }

        [Fact]
        public void GetHeight_CountsNodesOnTheLongestPath()
        {
            Assert.Equal(0, new RBTree<int>().GetHeight());
            Assert.Equal(1, new RBTree<int>(1).GetHeight());
            // Three ascending inserts end with a root and two children, so the longest path has 2
            // nodes.
            Assert.Equal(2, new RBTree<int>(new[] { 1, 2, 3 }).GetHeight());
        }

        [Fact]
        public void SerializeThenDeserialize_GivesTheSameTree()
        {
            var tree = new RBTree<int>(new[] { 5, 1, 9, 3, 7, 2 });
            var stream = new MemoryStream();
            tree.Serialize(stream);

            // A fresh stream over the written bytes starts reading at position 0, while the
            // written stream sits at its end.
            var loaded = RBTree<int>.Deserialize(new MemoryStream(stream.ToArray()));
            Assert.Equal(tree.ToString(), loaded.ToString());
            CheckRules(loaded.Root);

            var empty = new MemoryStream();
            new RBTree<int>().Serialize(empty);
            Assert.Null(RBTree<int>.Deserialize(new MemoryStream(empty.ToArray())).Root);
        }

        [Fact]
        public void Deserialize_MalformedStreamThrows()
        {
            // The root element is never closed.
            var stream = new MemoryStream(Encoding.UTF8.GetBytes("<root><value>1</value>"));
            Assert.Throws<XmlException>(() => RBTree<int>.Deserialize(stream));
        }

        [Fact]
        public void Stats_CountSingleAndDoubleRotationsAndRankChanges()
        {
            RBNodeStats.RestartCounting();
            new RBTree<int>(new[] { 1, 2, 3 });
            Assert.Equal(1, RBNodeStats.RotationCount);
            Assert.Equal(0, RBNodeStats.DoubleRotationCount);
            Assert.Equal(0, RBNodeStats.RankChangeCount);

            RBNodeStats.RestartCounting();
            // Inserting 1, 3, 2 counts as two rotations, one of which is a double rotation.
            new RBTree<int>(new[] { 1, 3, 2 });
            Assert.Equal(2, RBNodeStats.RotationCount);
            Assert.Equal(1, RBNodeStats.DoubleRotationCount);

            RBNodeStats.RestartCounting();
            // Inserting 2, 1, 3, 4 gives no rotation and exactly one rank change.
            new RBTree<int>(new[] { 2, 1, 3, 4 });
            Assert.Equal(0, RBNodeStats.RotationCount);
            Assert.Equal(1, RBNodeStats.RankChangeCount);
        }

        // Returns the number of black nodes on every path below node; fails where a rule breaks.
        private static int CheckRules(RBNode<int> node)
        {
            // Leaves end the recursion with 0; for a non-leaf both children are read without a
            // null check.
            if (node.IsLeaf())
                return 0;
            foreach (var child in new[] { node.Left, node.Right })
            {
                Assert.Same(node, child.Parent);
                // A child's rank equals its parent's or is one less.
                Assert.InRange(node.Rank - child.Rank, 0, 1);
                Assert.False(node.GetColor() == RBColor.Red && child.GetColor() == RBColor.Red);
            }
            int blacks = CheckRules(node.Left);
            Assert.Equal(blacks, CheckRules(node.Right));
            // A black node whose subtrees each report 1 returns 2.
            return blacks + (node.GetColor() == RBColor.Black ? 1 : 0);
        }

        [Fact]
        public void MixedInsertsAndRemoves_KeepTheRedBlackRules()
        {
            // This scrambled order reaches every rebalancing case of Remove, on both sides.
            var tree = new RBTree<int>();
            for (int i = 0; i < 31; i++)
            {
                // Since 13 and 31 share no factor, i * 13 % 31 for i from 0 to 30 hits each of 0
                // to 30 once: 0, 13, 26, 8 and so on.
                tree.Insert(i * 13 % 31);
                CheckRules(tree.Root);
            }
            for (int i = 0; i < 23; i++)
            {
                // The 23 removed values are distinct because 11 and 31 share no factor.
                tree.Remove(i * 11 % 31);
                Assert.Null(tree.Root.Parent);
                CheckRules(tree.Root);
            }
            // The survivors are i * 11 % 31 for i from 23 to 30, sorted.
            Assert.Equal(Enumerable.Range(23, 8).Select(i => i * 11 % 31).OrderBy(v => v), Values(tree));
        }
    }
}
