/*
 * Keeps key/value pairs in a binary search tree ordered by an IComparer and held height-balanced,
 * so search, add and remove each walk one root-to-leaf path. Add and Remove relink nodes through
 * Replace and the two rotations, then call Rebalance from the parent of the changed spot, which
 * climbs to the root recomputing heights and rotating any node whose subtrees differ by more than
 * one. TryGetNode is the single search behind Remove, TryGetValue and ContainsKey.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LORREDOR.DataStructure
{
    /// <summary>
    /// Self-balancing binary search tree (AVL). Adding an existing key replaces its value.
    /// </summary>
    public class AVLTree<TKey, TValue>
    {
        private AVLTreeNode<TKey, TValue> m_root;
        private readonly IComparer<TKey> m_comparer;
        private int m_count;

        public AVLTree() : this(Comparer<TKey>.Default)
        {
        }

        public AVLTree(IComparer<TKey> comparer)
        {
            m_comparer = comparer;
        }

        public int Count
        {
            get { return m_count; }
        }

        public AVLTreeNode<TKey, TValue> Root
        {
            get { return m_root; }
        }

        public void Add(TKey key, TValue value)
        {
            if (m_root == null)
            {
                m_root = new AVLTreeNode<TKey, TValue>(key, value);
                m_count = 1;
                return;
            }
            AVLTreeNode<TKey, TValue> node = m_root;
            // Walks down from the root; a zero comparison only overwrites the value, leaving Count
            // and the shape untouched, so no rebalancing is needed.
            while (true)
            {
                int comparison = m_comparer.Compare(key, node.Key);
                if (comparison == 0)
                {
                    node.Value = value;
                    return;
                }
                AVLTreeNode<TKey, TValue> next = comparison < 0 ? node.LeftChild : node.RightChild;
                if (next == null)
                {
                    AVLTreeNode<TKey, TValue> newNode = new AVLTreeNode<TKey, TValue>(key, value);
                    newNode.Parent = node;
                    if (comparison < 0)
                    {
                        node.LeftChild = newNode;
                    }
                    else
                    {
                        node.RightChild = newNode;
                    }
                    m_count++;
                    // Adding 1, 2, 3 in order: after 3 hangs under 2, node 1 has left height 0 and
                    // right height 2, balance -2, so Rebalance rotates 1 left and 2 becomes the
                    // root.
                    Rebalance(node);
                    return;
                }
                node = next;
            }
        }

        public bool Remove(TKey key)
        {
            AVLTreeNode<TKey, TValue> node;
            if (!TryGetNode(key, out node))
            {
                return false;
            }
            // A node with two children keeps its place and takes the successor's key and value;
            // the successor has no left child, so it is the node actually unlinked below.
            if (node.LeftChild != null && node.RightChild != null)
            {
                // replace by the in-order successor, then remove the successor
                AVLTreeNode<TKey, TValue> successor = node.RightChild;
                while (successor.LeftChild != null)
                {
                    successor = successor.LeftChild;
                }
                node.Key = successor.Key;
                node.Value = successor.Value;
                node = successor;
            }
            // Here node has at most one child, which moves up into its place, or null for a leaf.
            AVLTreeNode<TKey, TValue> child = node.LeftChild ?? node.RightChild;
            // The parent is read before Replace, which clears node.Parent, and rebalancing starts
            // from it because only its path to the root changed height.
            AVLTreeNode<TKey, TValue> parent = node.Parent;
            Replace(node, child);
            m_count--;
            if (parent != null)
            {
                Rebalance(parent);
            }
            return true;
        }

        public bool TryGetNode(TKey key, out AVLTreeNode<TKey, TValue> node)
        {
            // On a miss the loop runs off a leaf, so node comes back null with false.
            node = m_root;
            while (node != null)
            {
                int comparison = m_comparer.Compare(key, node.Key);
                if (comparison == 0)
                {
                    return true;
                }
                node = comparison < 0 ? node.LeftChild : node.RightChild;
            }
            return false;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            AVLTreeNode<TKey, TValue> node;
            if (TryGetNode(key, out node))
            {
                value = node.Value;
                return true;
            }
            value = default(TValue);
            return false;
        }

        public bool ContainsKey(TKey key)
        {
            AVLTreeNode<TKey, TValue> node;
            return TryGetNode(key, out node);
        }

        public void Clear()
        {
            m_root = null;
            m_count = 0;
        }

        /// <summary>
        /// The nodes in key order.
        /// </summary>
        public List<AVLTreeNode<TKey, TValue>> GetNodesInOrder()
        {
            // Iterative in-order walk: push the left spine, visit the top, then move into its
            // right subtree; the explicit stack replaces recursion.
            List<AVLTreeNode<TKey, TValue>> nodes = new List<AVLTreeNode<TKey, TValue>>(m_count);
            Stack<AVLTreeNode<TKey, TValue>> stack = new Stack<AVLTreeNode<TKey, TValue>>();
            AVLTreeNode<TKey, TValue> node = m_root;
            while (node != null || stack.Count > 0)
            {
                while (node != null)
                {
                    stack.Push(node);
                    node = node.LeftChild;
                }
                node = stack.Pop();
                nodes.Add(node);
                node = node.RightChild;
            }
            return nodes;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("[");
            List<AVLTreeNode<TKey, TValue>> nodes = GetNodesInOrder();
            for (int i = 0; i < nodes.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(nodes[i]);
            }
            return sb.Append("]").ToString();
        }

        private static int HeightOf(AVLTreeNode<TKey, TValue> node)
        {
            // A missing child counts as height 0 and a leaf as 1, so balance values come out right
            // next to empty subtrees.
            return node == null ? 0 : node.Height;
        }

        private static void UpdateHeight(AVLTreeNode<TKey, TValue> node)
        {
            node.Height = 1 + Math.Max(HeightOf(node.LeftChild), HeightOf(node.RightChild));
        }

        /// <summary>
        /// Puts replacement where node hung under its parent, or as the root, and detaches node
        /// from its parent; node's own child links are left for the caller.
        /// </summary>
        private void Replace(AVLTreeNode<TKey, TValue> node, AVLTreeNode<TKey, TValue> replacement)
        {
            AVLTreeNode<TKey, TValue> parent = node.Parent;
            if (replacement != null)
            {
                replacement.Parent = parent;
            }
            if (parent == null)
            {
                m_root = replacement;
            }
            else if (parent.LeftChild == node)
            {
                parent.LeftChild = replacement;
            }
            else
            {
                parent.RightChild = replacement;
            }
            node.Parent = null;
        }

        private AVLTreeNode<TKey, TValue> RotateLeft(AVLTreeNode<TKey, TValue> node)
        {
            AVLTreeNode<TKey, TValue> pivot = node.RightChild;
            // Replace first hooks the pivot into node's old parent slot; then the pivot's left
            // subtree becomes node's right, which keeps the key order.
            Replace(node, pivot);
            node.RightChild = pivot.LeftChild;
            if (pivot.LeftChild != null)
            {
                pivot.LeftChild.Parent = node;
            }
            pivot.LeftChild = node;
            node.Parent = pivot;
            // Node now sits below the pivot, so its height must be updated before the pivot's,
            // which depends on it.
            UpdateHeight(node);
            UpdateHeight(pivot);
            return pivot;
        }

        private AVLTreeNode<TKey, TValue> RotateRight(AVLTreeNode<TKey, TValue> node)
        {
            AVLTreeNode<TKey, TValue> pivot = node.LeftChild;
            Replace(node, pivot);
            node.LeftChild = pivot.RightChild;
            if (pivot.RightChild != null)
            {
                pivot.RightChild.Parent = node;
            }
            pivot.RightChild = node;
            node.Parent = pivot;
            UpdateHeight(node);
            UpdateHeight(pivot);
            return pivot;
        }

        private void Rebalance(AVLTreeNode<TKey, TValue> node)
        {
            while (node != null)
            {
                UpdateHeight(node);
                int balance = HeightOf(node.LeftChild) - HeightOf(node.RightChild);
                if (balance > 1)
                {
                    // Left-right case: a left child leaning right is rotated left first, leaving a
                    // left-left shape that one right rotation fixes; adding 3, 1, 2 gives node 3
                    // balance 2, so 1 rotates left, then 3 rotates right and 2 becomes the subtree
                    // root.
                    if (HeightOf(node.LeftChild.LeftChild) < HeightOf(node.LeftChild.RightChild))
                    {
                        RotateLeft(node.LeftChild);
                    }
                    node = RotateRight(node);
                }
                else if (balance < -1)
                {
                    // Mirror of the left case: a right child that leans left is first rotated
                    // right.
                    if (HeightOf(node.RightChild.RightChild) < HeightOf(node.RightChild.LeftChild))
                    {
                        RotateRight(node.RightChild);
                    }
                    node = RotateLeft(node);
                }
                // After a rotation node is the new subtree root, so the climb continues from its
                // parent without revisiting the rotated subtree.
                node = node.Parent;
            }
        }
    }
}
