using System.Collections.Generic;
using LORREDOR.Utils.MER;

namespace LORREDOR.DataStructure
{
    /// <summary>
    /// Centered interval tree of windows ([l, r] intervals at a height h), used by the maximal empty rectangle finder.
    /// The discriminants are added first, then UpdateDiscriminants builds a balanced tree over them; a window is
    /// stored at the first node whose discriminant it contains.
    /// </summary>
    public class IntervalTree
    {
        private class TreeNode
        {
            public IntervalTreeNodeValue value;
            public TreeNode left;
            public TreeNode right;
        }

        /// <summary>
        /// Kept sorted by discriminant, so Build over Values yields a search tree ordered by
        /// discriminant.
        /// </summary>
        private readonly SortedList<float, IntervalTreeNodeValue> m_values = new SortedList<float, IntervalTreeNodeValue>();
        private TreeNode m_root;
        /// <summary>
        /// Windows inserted before any tree is built are kept here and checked one by one on each
        /// query.
        /// </summary>
        private readonly List<Window> m_unsortedWindows = new List<Window>();

        /// <summary>
        /// Adds a discriminant (ignored if already there). Call UpdateDiscriminants once they are all added.
        /// </summary>
        public void Add(float key, IntervalTreeNodeValue value)
        {
            // A duplicate discriminant keeps the value added first.
            if (!m_values.ContainsKey(key))
            {
                m_values.Add(key, value);
            }
        }

        /// <summary>
        /// Builds the balanced tree over the discriminants. The windows already inserted are kept.
        /// </summary>
        public void UpdateDiscriminants()
        {
            // Windows are collected before the node lists are cleared, then reinserted so each one
            // lands at its node in the new tree.
            List<Window> windows = GetAllWindows();
            foreach (IntervalTreeNodeValue value in m_values.Values)
            {
                value.windows.Clear();
            }
            m_unsortedWindows.Clear();
            // The middle element becomes the root. With 5 values, index 2 is the root, 0..1 form
            // the left subtree and 3..4 the right.
            m_root = Build(new List<IntervalTreeNodeValue>(m_values.Values), 0, m_values.Count);
            foreach (Window window in windows)
            {
                InsertWindow(window);
            }
        }

        public void InsertWindow(Window window)
        {
            TreeNode node = m_root;
            if (node == null)
            {
                m_unsortedWindows.Add(window);
                return;
            }
            while (true)
            {
                TreeNode next = null;
                // A window entirely left of the discriminant goes left, and one entirely right
                // goes right. A window containing it stays at this node, and so does any window
                // whose side has no child.
                if (window.r < node.value.discriminant)
                {
                    next = node.left;
                }
                else if (window.l > node.value.discriminant)
                {
                    next = node.right;
                }
                if (next == null)
                {
                    node.value.windows.Add(window);
                    return;
                }
                node = next;
            }
        }

        /// <summary>
        /// Removes from the tree and returns the windows intersecting [l, r] (null if none).
        /// </summary>
        public List<Window> GetIntersectingWindows(float l, float r)
        {
            List<Window> result = new List<Window>();
            TakeIntersecting(m_unsortedWindows, l, r, result);
            Collect(m_root, l, r, result);
            // Returns null rather than an empty list when nothing intersects.
            return result.Count > 0 ? result : null;
        }

        public List<Window> GetAllWindows()
        {
            List<Window> windows = new List<Window>(m_unsortedWindows);
            foreach (IntervalTreeNodeValue value in m_values.Values)
            {
                windows.AddRange(value.windows);
            }
            return windows;
        }

        private static TreeNode Build(List<IntervalTreeNodeValue> values, int start, int end)
        {
            if (start >= end)
            {
                return null;
            }
            // Written this way instead of (start + end) / 2 so the sum cannot overflow.
            int middle = start + (end - start) / 2;
            TreeNode node = new TreeNode();
            node.value = values[middle];
            node.left = Build(values, start, middle);
            node.right = Build(values, middle + 1, end);
            return node;
        }

        private static void Collect(TreeNode node, float l, float r, List<Window> result)
        {
            if (node == null)
            {
                return;
            }
            TakeIntersecting(node.value.windows, l, r, result);
            // windows on the left end before the discriminant, windows on the right start after it
            if (l < node.value.discriminant)
            {
                // If l equals the discriminant, the left subtree is skipped: its windows all end
                // strictly before it.
                Collect(node.left, l, r, result);
            }
            if (r > node.value.discriminant)
            {
                Collect(node.right, l, r, result);
            }
        }

        private static void TakeIntersecting(List<Window> windows, float l, float r, List<Window> result)
        {
            // Iterates backwards so RemoveAt does not shift elements that are still unvisited.
            // Matching windows are removed from the tree.
            for (int i = windows.Count - 1; i >= 0; i--)
            {
                if (windows[i].IntersectInterval(l, r))
                {
                    result.Add(windows[i]);
                    windows.RemoveAt(i);
                }
            }
        }
    }
}
