/*
 * Implements a red-black tree in which each node stores an integer rank instead of a color:
 * sentinels have rank 0, new nodes rank 1, and a non-root internal node is red exactly when its
 * rank equals its parent's. RBTree holds the root and passes insert, remove and lookup to RBNode.
 * RBNode's recursive methods rebalance with rank changes and rotations, then return the current
 * root, which the tree must store after every change. RBNodeStats counts those steps in static
 * properties shared by all trees. Trees can be written to and read back from XML that nests value,
 * rank, left and right elements.
 */
using System;
using System.Collections.Generic;

namespace RedBlackLib
{
    /// <summary>
    /// Internal nodes get two children, and missing subtrees are rank-0 sentinel nodes with null
    /// children, so walks stop at IsLeaf rather than at null. The setters are protected, so only
    /// node methods and Deserialize restructure the tree.
    /// </summary>
    public class RBNode<T> where T : IComparable<T>
    {
        public T Value
        {
            get;
            protected set;
        }

        /// <summary>
        /// Rank acts like black height. A child at the same rank as its parent is red, and one rank
        /// below is black. A gap of two marks a deficit that deletion repair removes.
        /// </summary>
        public int Rank
        {
            get;
            protected set;
        }

        public RBNode<T> Left
        {
            get;
            protected set;
        }

        public RBNode<T> Right
        {
            get;
            protected set;
        }

        public RBNode<T> Parent
        {
            get;
            protected set;
        }

        /// <summary>
        /// Builds a sentinel: rank 0 through RBColor.Black, no value, and null children.
        /// </summary>
        protected RBNode(RBNode<T> parent)
        {
            Rank = (int)RBColor.Black;
            Parent = parent;
        }

        /// <summary>
        /// Builds an internal node of rank 1 with two fresh sentinels. It is used for the first
        /// root and by Deserialize, which then overwrites the rank.
        /// </summary>
        internal RBNode(T value)
        {
            Rank = 1;
            Value = value;
            CreateLeafs();
        }

        public bool IsLeaf()
        {
            return Rank == (int)RBColor.Black;
        }

        public bool IsRoot()
        {
            return Parent == null;
        }

        /// <summary>
        /// Counts edges down to the deepest sentinel, so a lone node has height 1 and a sentinel
        /// has height 0.
        /// </summary>
        public int GetHeight()
        {
            return GetHeight(0);
        }

        private int GetHeight(int cnt)
        {
            if (IsLeaf())
                return cnt;
            return Math.Max(Left.GetHeight(cnt + 1), Right.GetHeight(cnt + 1));
        }

        /// <summary>
        /// Color is derived, not stored. With parent rank 2 and child rank 2 the child is red; with
        /// parent rank 2 and child rank 1 it is black.
        /// </summary>
        public RBColor GetColor()
        {
            if (IsLeaf() || IsRoot())
            {
                return RBColor.Black;
            }
            if (Parent.Rank == Rank)
            {
                return RBColor.Red;
            }
            return RBColor.Black;
        }

        /// <summary>
        /// Returns the matching node or null. A match uses Equals, but the direction uses
        /// CompareTo, so the two must agree for T.
        /// </summary>
        public RBNode<T> Contains(T value)
        {
            if (IsLeaf())
                return null;

            if (value.Equals(Value))
                return this;
            if (Right != null && value.CompareTo(Value) > 0)
                return Right.Contains(value);
            if (Left != null && value.CompareTo(Value) < 0)
                return Left.Contains(value);
            return null;
        }

        public RBNodeRelationship CheckRelationship(RBNode<T> node)
        {
            if (node == Left)
                return RBNodeRelationship.LeftChild;
            if (node == Right)
                return RBNodeRelationship.RightChild;
            return RBNodeRelationship.Unrelated;
        }

        /// <summary>
        /// Puts newchild into the slot named by status and points it back here. Unrelated changes
        /// nothing, and the child's Parent is left as it was.
        /// </summary>
        protected void RestoreParentalStatus(RBNodeRelationship status, RBNode<T> newchild)
        {
            if (status == RBNodeRelationship.LeftChild)
            {
                Left = newchild;
            }
            else if (status == RBNodeRelationship.RightChild)
            {
                Right = newchild;
            }
            else
            {
                return;
            }
            newchild.Parent = this;
        }

        protected void CreateLeafs()
        {
            Left = new RBNode<T>(this);
            Right = new RBNode<T>(this);
        }

        protected RBNode<T> FindRoot()
        {
            if (IsRoot())
            {
                return this;
            }
            return Parent.FindRoot();
        }

        public RBNode<T> FindLargest()
        {
            if (Right.IsLeaf())
            {
                return this;
            }
            return Right.FindLargest();
        }

        public RBNode<T> FindSmallest()
        {
            if (Left.IsLeaf())
            {
                return this;
            }
            return Left.FindSmallest();
        }

        protected RBNode<T> FindOnlyChild()
        {
            if (Left.IsLeaf())
            {
                return Right;
            }
            return Left;
        }

        /// <summary>
        /// Turns a sentinel into an internal node in place, so the parent's link already points at
        /// it. The new rank of 1 equals the rank of a rank-1 parent, which makes the node red.
        /// </summary>
        protected RBNode<T> Branch(T value)
        {
            Value = value;
            Rank = 1;
            CreateLeafs();

            return RestoreRBPropsAfterInsertion();
        }

        /// <summary>
        /// Works upward from a node that may be red under a red parent. If the grandparent's
        /// children (parent and uncle) are both red, promoting the grandparent makes them black,
        /// and the check repeats one level up. Otherwise a rotation at the grandparent lifts the
        /// middle value. No ranks change in that case, because colors follow from the new parent
        /// links.
        /// </summary>
        protected RBNode<T> RestoreRBPropsAfterInsertion()
        {
            if (IsRoot())
                return this;
            if (GetColor() == RBColor.Black)
                return FindRoot();
            if (Parent.GetColor() == RBColor.Black)
                return FindRoot();

            // A red parent is never the root, so the grandparent exists.
            var grandparent = Parent.Parent;

            if (grandparent.Left.GetColor() == RBColor.Red && grandparent.Right.GetColor() == RBColor.Red)
            {
                grandparent.Rank++;
                RBNodeStats.RankChangeCount++;
                return grandparent.RestoreRBPropsAfterInsertion();
            }

            // An outer grandchild (left-left or right-right) needs a single rotation, and an inner
            // one needs a double rotation.
            if (grandparent.Left == Parent)
            {
                if (this == Parent.Left)
                {
                    grandparent.RotRight();
                }
                else
                {
                    grandparent.DoubleRotLR();
                }
            }
            else
            {
                if (this == Parent.Left)
                {
                    grandparent.DoubleRotRL();
                }
                else
                {
                    grandparent.RotLeft();
                }
            }

            // Rotations may have moved the root, so it is found again by walking up from this
            // node.
            return FindRoot();
        }

        /// <summary>
        /// Descends by comparison, with equal values going left, though RBTree filters out
        /// duplicates first. The sentinel it reaches becomes the new node.
        /// </summary>
        internal RBNode<T> Insert(T value)
        {
            if (IsLeaf())
            {
                return Branch(value);
            }

            if (value.CompareTo(Value) > 0)
                return Right.Insert(value);
            else
                return Left.Insert(value);
        }

        /// <summary>
        /// Picks the node whose value will replace this one. That is this node when it has no
        /// internal children, the in-order predecessor when the right side is empty, and otherwise
        /// the successor. The chosen node has at most one internal child.
        /// </summary>
        protected RBNode<T> FindRemovableNodeToSwap()
        {
            if (Left.IsLeaf() && Right.IsLeaf())
            {
                return this;
            }

            if (Right.IsLeaf())
            {
                return Left.FindLargest();
            }

            return Right.FindSmallest();
        }

        protected void SwapRankWith(RBNode<T> node)
        {
            RBNodeStats.RankSwapCount++;
            int tmp = Rank;
            Rank = node.Rank;
            node.Rank = tmp;
        }

        /// <summary>
        /// Runs from a node that may sit two ranks below its parent. A black sibling with two black
        /// children lets the parent drop a rank, which pushes the deficit upward. If the sibling
        /// has a red child on the far side, a single rotation fixes it; a red child on the near
        /// side needs a double rotation. The rank swap first gives the parent's rank to whichever
        /// node ends on top.
        /// </summary>
        protected RBNode<T> RestoreRBPropsAfterDeletion()
        {
            if (IsRoot())
                return this;
            // A gap of 0 or 1 is a valid red or black link, so nothing is left to repair.
            if (Parent.Rank - Rank <= 1)
                return FindRoot();

            var sibling = (Parent.CheckRelationship(this) == RBNodeRelationship.LeftChild) ? Parent.Right : Parent.Left;
            var relationship = Parent.CheckRelationship(this);

            if (sibling.GetColor() == RBColor.Black)
            {
                if (sibling.Left.GetColor() == RBColor.Black && sibling.Right.GetColor() == RBColor.Black)
                {
                    // Example: parent rank 3, this node rank 1, sibling rank 2 with black
                    // children. The parent drops to 2, so this node becomes black and the sibling
                    // red, and the parent is then checked against its own parent.
                    Parent.Rank--;
                    RBNodeStats.RankChangeCount++;
                    return Parent.RestoreRBPropsAfterDeletion();
                }

                if (relationship == RBNodeRelationship.LeftChild)
                {
                    if (sibling.Right.GetColor() == RBColor.Red)
                    {
                        Parent.SwapRankWith(sibling);
                        Parent.RotLeft();
                    }
                    else
                    {
                        Parent.SwapRankWith(sibling.Left);
                        Parent.DoubleRotRL();
                    }
                }
                else
                {
                    if (sibling.Left.GetColor() == RBColor.Red)
                    {
                        Parent.SwapRankWith(sibling);
                        Parent.RotRight();
                    }
                    else
                    {
                        Parent.SwapRankWith(sibling.Right);
                        Parent.DoubleRotLR();
                    }
                }
            }
            else
            {
                // A red sibling shares the parent's rank. After the rotation the parent becomes
                // its red child, this node gets a black sibling, and the repair repeats on the
                // same node.
                if (relationship == RBNodeRelationship.LeftChild)
                {
                    Parent.RotLeft();
                }
                else
                {
                    Parent.RotRight();
                }
                return RestoreRBPropsAfterDeletion();
            }

            return FindRoot();
        }

        /// <summary>
        /// Unlinks the node chosen by FindRemovableNodeToSwap. The root can only be chosen when it
        /// is the sole internal node, so returning null empties the tree.
        /// </summary>
        protected RBNode<T> ActualRemove()
        {
            if (IsRoot())
                return null;
            // With no internal children, the node becomes a sentinel in place and keeps its
            // parent's link. Repair then starts from it at rank 0.
            if (Left.IsLeaf() && Right.IsLeaf())
            {
                Left = Right = null;
                Rank = (int)RBColor.Black;// Leaf
                return RestoreRBPropsAfterDeletion();
            }

            // Otherwise the single internal child takes this node's slot, and repair starts from
            // that child.
            var rel = Parent.CheckRelationship(this);
            var onlyChild = FindOnlyChild();

            Parent.RestoreParentalStatus(rel, onlyChild);
            return onlyChild.RestoreRBPropsAfterDeletion();
        }

        internal RBNode<T> Remove(T value)
        {
            RBNode<T> removableNode;
            if ((removableNode = Contains(value)) != null)
            {
                return removableNode.Remove();
            }
            // else non-existing
            return this;
        }

        /// <summary>
        /// Copies the replacement's value into this node, then unlinks the replacement instead of
        /// this node.
        /// </summary>
        protected RBNode<T> Remove()
        {
            var removableNode = FindRemovableNodeToSwap();
            Value = removableNode.Value;
            return removableNode.ActualRemove();
        }

        /// <summary>
        /// The right child rises and this node becomes its left child, taking over the right
        /// child's former left subtree. The grandparent's link still points at this node when it is
        /// checked, which is how the right slot is found. Returns the new subtree top; if this node
        /// was the root, the top has no parent and becomes the new root.
        /// </summary>
        protected RBNode<T> RotLeft()
        {
            var res = Right;

            if (Right.Left != null)
            {
                Right = Right.Left;
                Right.Parent = this;
            }

            res.Left = this;
            res.Parent = Parent;
            Parent = res;

            if (res.Parent != null)
            {
                if (res.Parent.Left == this)
                {
                    res.Parent.Left = res;
                }
                else
                {
                    res.Parent.Right = res;
                }
            }

            RBNodeStats.RotationCount++;

            return res;
        }

        /// <summary>
        /// Mirror image of RotLeft: the left child rises, and its right subtree moves under this
        /// node.
        /// </summary>
        protected RBNode<T> RotRight()
        {
            var res = Left;

            if (Left.Right != null)
            {
                Left = Left.Right;
                Left.Parent = this;
            }

            res.Right = this;
            res.Parent = Parent;
            Parent = res;

            if (res.Parent != null)
            {
                if (res.Parent.Left == this)
                {
                    res.Parent.Left = res;
                }
                else
                {
                    res.Parent.Right = res;
                }
            }

            RBNodeStats.RotationCount++;

            return res;
        }

        /// <summary>
        /// Rotates the right child right, then this node left, lifting the right child's left child
        /// to the top. RotationCount grows by two and DoubleRotationCount by one.
        /// </summary>
        protected RBNode<T> DoubleRotRL()
        {
            RBNodeStats.DoubleRotationCount++;
            Right.RotRight();
            return RotLeft();
        }

        protected RBNode<T> DoubleRotLR()
        {
            RBNodeStats.DoubleRotationCount++;
            Left.RotLeft();
            return RotRight();
        }
        public override string ToString()
        {
            if (IsLeaf())
                return "";
            // Example: a lone node 5 of rank 1 prints 5[1] ([5].L:, [5].R:).
            return Value + "[" + Rank + "] ([" + Value + "].L:" + Left.ToString() + ", [" + Value + "].R:" + Right.ToString() + ")";
        }

        /// <summary>
        /// Walks in order (left, node, right), so the list comes out ascending. One list is shared
        /// through the whole recursion.
        /// </summary>
        public List<RBNode<T>> LWR()
        {
            var l = new List<RBNode<T>>();
            return LWR(l);
        }

        protected List<RBNode<T>> LWR(List<RBNode<T>> l)
        {
            if (!Left.IsLeaf())
                Left.LWR(l);
            l.Add(this);
            if (!Right.IsLeaf())
                Right.LWR(l);
            return l;
        }

        /// <summary>
        /// Writes value and rank, then nested left and right elements only for internal children.
        /// Sentinels are omitted, and Deserialize rebuilds them.
        /// </summary>
        internal void Serialize(System.Xml.XmlWriter w)
        {
            w.WriteElementString("value", Value.ToString());
            w.WriteWhitespace("\n");
            w.WriteElementString("rank", Rank.ToString());
            w.WriteWhitespace("\n");
            if (!Left.IsLeaf())
            {
                w.WriteStartElement("left");
                w.WriteWhitespace("\n");
                Left.Serialize(w);
                w.WriteEndElement();
                w.WriteWhitespace("\n");
            }

            if (!Right.IsLeaf())
            {
                w.WriteStartElement("right");
                w.WriteWhitespace("\n");
                Right.Serialize(w);
                w.WriteEndElement();
                w.WriteWhitespace("\n");
            }
        }

        /// <summary>
        /// Expects n on the element that holds this node's value, rank, left and right children.
        /// Each MoveToChild is paired with MoveToParent, so n ends where it started. The
        /// constructor's sentinels are replaced by rebuilt subtrees or new sentinels, and the rank
        /// comes from the XML instead of the constructor's 1.
        /// </summary>
        internal static RBNode<T> Deserialize(System.Xml.XPath.XPathNavigator n, RBNode<T> parent)
        {
            n.MoveToChild("value", "");
            var res = new RBNode<T>((T)n.ValueAs(typeof(T)));
            n.MoveToParent();
            n.MoveToChild("rank", "");
            res.Rank = n.ValueAsInt;
            n.MoveToParent();

            res.Parent = parent;
            if (n.MoveToChild("left", ""))
            {
                res.Left = RBNode<T>.Deserialize(n, res);
                n.MoveToParent();
            }
            else
            {
                res.Left = new RBNode<T>(res);
            }

            if (n.MoveToChild("right", ""))
            {
                res.Right = RBNode<T>.Deserialize(n, res);
                n.MoveToParent();
            }
            else
            {
                res.Right = new RBNode<T>(res);
            }
            return res;
        }
    }


    /// <summary>
    /// Root is null while the tree is empty. Every change stores the root returned by the node
    /// methods, since rotations and removals can replace it.
    /// </summary>
    public class RBTree<T> where T : IComparable<T>
    {
        public RBNode<T> Root
        {
            get;
            protected set;
        }

        public RBTree()
        {

        }

        public RBTree(T item)
        {
            Insert(item);
        }

        public RBTree(IEnumerable<T> items)
        {
            Insert(items);
        }

        public int GetHeight()
        {
            if (Root == null)
                return 0;
            return Root.GetHeight();
        }

        /// <summary>
        /// The first value becomes the root directly, and the Contains check that follows then
        /// returns. Later duplicates are ignored the same way.
        /// </summary>
        public void Insert(T value)
        {
            if (Root == null)
                Root = new RBNode<T>(value);

            if (Contains(value))
                return;

            Root = Root.Insert(value);
        }

        public void Insert(IEnumerable<T> items)
        {
            foreach (var item in items)
                Insert(item);
        }

        /// <summary>
        /// Root becomes null after the last value is removed, and a missing value leaves the tree
        /// unchanged.
        /// </summary>
        public void Remove(T value)
        {
            if (Root != null)
            {
                Root = Root.Remove(value);
            }
        }

        public void Remove(IEnumerable<T> items)
        {
            foreach (var item in items)
                Remove(item);
        }

        public bool Contains(T value)
        {
            if (Root == null)
                return false;
            return Root.Contains(value) != null;
        }

        public override string ToString()
        {
            if (Root == null)
                return "";
            return Root.ToString();
        }

        /// <summary>
        /// Returns null, not an empty list, for an empty tree.
        /// </summary>
        public List<RBNode<T>> LWR()
        {
            if (Root == null)
                return null;
            return Root.LWR();
        }


        /// <summary>
        /// Closing the writer at the end also closes the stream.
        /// </summary>
        public void Serialize(System.IO.Stream stream)
        {
            var xw = new System.Xml.XmlTextWriter(stream, System.Text.Encoding.UTF8);
            xw.WriteStartDocument();
            xw.WriteWhitespace("\n");
            xw.WriteStartElement("root");
            xw.WriteWhitespace("\n");
            // An empty tree writes an empty "root" element.
            if (Root != null)
                Root.Serialize(xw);
            xw.WriteEndElement();
            xw.WriteWhitespace("\n");
            xw.WriteEndDocument();
            xw.Flush();
            xw.Close();
        }

        public static RBTree<T> Deserialize(System.IO.Stream stream)
        {
            RBTree<T> t;
            System.Xml.XPath.XPathDocument xpdoc;
            System.Xml.XPath.XPathNavigator nav;

            // DTDs are refused, so a document with a DOCTYPE makes reading throw, and no external
            // resources are resolved.
            var settings = new System.Xml.XmlReaderSettings
            {
                DtdProcessing = System.Xml.DtdProcessing.Prohibit,
                XmlResolver = null
            };
            using (var reader = System.Xml.XmlReader.Create(stream, settings))
            {
                xpdoc = new System.Xml.XPath.XPathDocument(reader);
            }
            nav = xpdoc.CreateNavigator();
            t = new RBTree<T>();
            // Moves from the document node onto the "root" element, whose child elements describe
            // the top node; without a "value" child the tree is empty.
            nav.MoveToFirstChild();

            if (nav.MoveToChild("value", ""))
            {
                nav.MoveToParent();
                t.Root = RBNode<T>.Deserialize(nav, null);
            }
            // The stream is closed here, as it is in Serialize.
            stream.Close();

            return t;
        }
    }

    /// <summary>
    /// These counters are static, so they are shared by every tree and every T. Call
    /// RestartCounting before an operation to measure that operation alone.
    /// </summary>
    public static class RBNodeStats
    {
        public static int RotationCount { get; set; }

        public static int DoubleRotationCount { get; set; }

        public static int RankChangeCount { get; set; }

        public static int RankSwapCount { get; set; }

        public static void RestartCounting()
        {
            RotationCount = 0;
            DoubleRotationCount = 0;
            RankSwapCount = 0;
            RankChangeCount = 0;
        }
    }

    /// <summary>
    /// Black's value of 0 doubles as the rank of sentinels, which is how IsLeaf and the sentinel
    /// constructor use it.
    /// </summary>
    public enum RBColor
    {
        Black = 0, Red = 1
    }

    /// <summary>
    /// Produced by CheckRelationship and consumed by RestoreParentalStatus to relink a child into
    /// the same slot.
    /// </summary>
    public enum RBNodeRelationship
    {
        Unrelated = 0, LeftChild = 1, RightChild = 2
    }
}
