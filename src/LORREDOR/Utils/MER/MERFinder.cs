/*
 * Finds the largest axis-aligned empty rectangle in a floorplan that avoids a set of block
 * rectangles, sweeping over the blocks' horizontal sides in ascending y. Open empty strips are
 * windows in an interval tree, each holding left and right x and the y where it began. Reaching a
 * block's yMin closes each overlapping window, measures its rectangle and reinserts the uncovered
 * parts. Reaching its yMax opens a new window bounded by neighbours found in two AVL trees of
 * floored x edges. The constructor builds the sorted events and trees, and Find runs the sweep.
 */
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.DataStructure;


namespace LORREDOR.Utils.MER
{

public class MERFinder
{
    /// <summary>
    /// One sweep event: a side's y, the block's index in m_solidblockRects, and whether it is the
    /// yMin side (Top) or the yMax side (Bottom).
    /// </summary>
    private class BlockHorSideToProcess
    {
        public float y;
        public int rectIndex;
        public BoundaryType boundaryType;

        public BlockHorSideToProcess(float y, int rectIndex, BoundaryType boundaryType)
        {
            this.y = y;
            this.rectIndex = rectIndex;
            this.boundaryType = boundaryType;
        }
    }

    private enum BoundaryType
    {
        Top,
        Bottom
    }

    private Rect m_floorplanRect;
    private List<Rect> m_solidblockRects;
    private List<BlockHorSideToProcess> m_blockHorSidesToProcess;

    /// <summary>
    /// Floored xMin keys of the floorplan and of blocks between their Top and Bottom events;
    /// m_tempTreeR holds the matching xMax keys.
    /// </summary>
    private AVLTree<float, float> m_tempTreeL;
    private AVLTree<float, float> m_tempTreeR;

    private IntervalTree m_intervalTree;

    public MERFinder(Rect floorplanRect, List<Rect> solidBlockRects)
    {
        m_floorplanRect = floorplanRect;
        m_tempTreeL = new AVLTree<float, float>();
        m_tempTreeR = new AVLTree<float, float>();

        m_intervalTree = new IntervalTree();

        if (solidBlockRects != null)
        {
            // Two events per block plus one closing event for the floorplan.
            m_blockHorSidesToProcess = new List<BlockHorSideToProcess>(2 * solidBlockRects.Count + 1);
            m_solidblockRects = new List<Rect>(solidBlockRects);

            List<float> verticalSegments = new List<float>();

            for (int i = 0; i < solidBlockRects.Count; ++i)
            {
                Rect rect = m_solidblockRects[i];
                m_blockHorSidesToProcess.Add(new BlockHorSideToProcess(rect.yMin, i, BoundaryType.Top));
                m_blockHorSidesToProcess.Add(new BlockHorSideToProcess(rect.yMax, i, BoundaryType.Bottom));
                verticalSegments.Add(rect.xMin);
                verticalSegments.Add(rect.xMax);
            }

            verticalSegments.Sort();

            for (int i = 0; i < verticalSegments.Count; ++i)
            {
                float v = verticalSegments[i];
                m_intervalTree.Add(v, new IntervalTreeNodeValue(v));
            }
        }
        else
        {
            m_blockHorSidesToProcess = new List<BlockHorSideToProcess>(1);
            m_solidblockRects = new List<Rect>(1);
        }

        // A zero-height block at the floorplan's yMax, added as a Top event, closes the windows
        // still open at that y and measures them against the floorplan edge.
        Rect rectForFloorPlanDown = new Rect(m_floorplanRect.xMin, m_floorplanRect.yMax, m_floorplanRect.width, 0);
        m_blockHorSidesToProcess.Add(new BlockHorSideToProcess(floorplanRect.yMax, m_solidblockRects.Count, BoundaryType.Top));
        m_solidblockRects.Add(rectForFloorPlanDown);

        // Events sort by y and then by the block's xMin, so events at the same y run left to
        // right.
        m_blockHorSidesToProcess.Sort(delegate (BlockHorSideToProcess a, BlockHorSideToProcess b)
        {
            if (a.y < b.y) return -1;
            if (a.y > b.y) return 1;
            if (m_solidblockRects[a.rectIndex].xMin < m_solidblockRects[b.rectIndex].xMin) return -1;
            if (m_solidblockRects[a.rectIndex].xMin > m_solidblockRects[b.rectIndex].xMin) return 1;
            return 0;
        });

        m_intervalTree.UpdateDiscriminants();

        m_intervalTree.InsertWindow(new Window(m_floorplanRect.xMin, m_floorplanRect.xMax, m_floorplanRect.yMin));

        // Keys are floored so a Bottom event finds the key its Top added; an edge at 3.7 is stored
        // as 3. The floorplan sides serve as the outer neighbours.
        m_tempTreeL.Add(Mathf.Floor(m_floorplanRect.xMin), Mathf.Floor(m_floorplanRect.xMin));
        m_tempTreeR.Add(Mathf.Floor(m_floorplanRect.xMax), Mathf.Floor(m_floorplanRect.xMax));
    }


    /// <summary>
    /// Returns true with the largest rectangle when its area is positive, otherwise false with a
    /// zero rectangle.
    /// </summary>
    public bool Find(out Rect merRect)
    {
        merRect = new Rect(0, 0, 0, 0);

        for (int i = 0; i < m_blockHorSidesToProcess.Count; ++i)
        {
            BlockHorSideToProcess blockHorSide = m_blockHorSidesToProcess[i];
            Rect blockRect = m_solidblockRects[blockHorSide.rectIndex];

            if (blockHorSide.boundaryType == BoundaryType.Top)
            {
                List<Window> windows = m_intervalTree.GetIntersectingWindows(blockRect.xMin, blockRect.xMax);

                if (windows != null)
                {
                    for (int j = 0; j < windows.Count; ++j)
                    {
                        Window w = windows[j];
                        // For example, window [0,10] starting at y 0, hit by a block spanning x
                        // 3..5 at y 4, gives a 10 by 4 candidate with area 40.
                        var r = new Rect(w.l, w.h, w.r - w.l, blockRect.yMin - w.h);
                        if (r.width * r.height > merRect.width * merRect.height)
                        {
                            merRect = r;
                        }

                        // The parts left and right of the block stay open with the same start y,
                        // so the example reinserts [5,10] and [0,3]. A window within the block's x
                        // range leaves nothing.
                        if (w.l >= blockRect.xMin && w.r > blockRect.xMax)
                        {
                            Window w1 = new Window(blockRect.xMax, w.r, w.h);
                            m_intervalTree.InsertWindow(w1);
                        }
                        else if (w.l < blockRect.xMin && w.r <= blockRect.xMax)
                        {
                            Window w1 = new Window(w.l, blockRect.xMin, w.h);
                            m_intervalTree.InsertWindow(w1);
                        }
                        else if (w.l < blockRect.xMin && w.r > blockRect.xMax)
                        {
                            Window w1 = new Window(blockRect.xMax, w.r, w.h);
                            m_intervalTree.InsertWindow(w1);
                            w1 = new Window(w.l, blockRect.xMin, w.h);
                            m_intervalTree.InsertWindow(w1);
                        }
                    }
                }

                m_tempTreeL.Add(Mathf.Floor(blockRect.xMin), Mathf.Floor(blockRect.xMin));
                m_tempTreeR.Add(Mathf.Floor(blockRect.xMax), Mathf.Floor(blockRect.xMax));
            }
            else
            {
                // The new window starts at the block's yMax and runs from the next smaller left
                // key to the next larger right key, or to the floorplan sides when there is none.
                Window window = new Window();
                window.h = blockRect.yMax;

                AVLTreeNode<float, float> node = null;

                if (m_tempTreeL.TryGetNode(Mathf.Floor(blockRect.xMin), out node))
                {
                    AVLTreeNode<float, float> pred = GetPredecessor(node);
                    window.l = pred != null ? pred.Value : m_floorplanRect.xMin;

                    m_tempTreeL.Remove(Mathf.Floor(blockRect.xMin));
                }
                else
                {
                    Logger.LogError("Unable to find key : " + blockRect.xMin + " in m_tempTreeL\n");
                    Logger.Log("m_tempTreeL content : " + m_tempTreeL + "\n");
                    // A missing key is logged and the event is skipped without opening a window.
                    continue;
                }

                if (m_tempTreeR.TryGetNode(Mathf.Floor(blockRect.xMax), out node))
                {
                    AVLTreeNode<float, float> succ = GetSuccessor(node);
                    window.r = succ != null ? succ.Value : m_floorplanRect.xMax;

                    m_tempTreeR.Remove(Mathf.Floor(blockRect.xMax));
                }
                else
                {
                    Logger.LogError("Unable to find key : " + blockRect.xMax + " in m_tempTreeR\n");
                    Logger.Log("m_tempTreeR content : " + m_tempTreeR + "\n");
                    continue;
                }

                m_intervalTree.InsertWindow(window);
            }
        }

        return merRect.width * merRect.height > 0;

    }

    /// <summary>
    /// The in-order neighbour is the rightmost node of the left subtree, or else the first ancestor
    /// reached from a right child; it is null for the smallest key. GetSuccessor mirrors this.
    /// </summary>
    private static AVLTreeNode<float, float> GetPredecessor(AVLTreeNode<float, float> node)
    {
        if (node.LeftChild != null)
        {
            AVLTreeNode<float, float> n = node.LeftChild;
            while (n.RightChild != null) n = n.RightChild;
            return n;
        }
        AVLTreeNode<float, float> c = node;
        while (c.Parent != null && c.Parent.LeftChild == c) c = c.Parent;
        return c.Parent;
    }

    private static AVLTreeNode<float, float> GetSuccessor(AVLTreeNode<float, float> node)
    {
        if (node.RightChild != null)
        {
            AVLTreeNode<float, float> n = node.RightChild;
            while (n.LeftChild != null) n = n.LeftChild;
            return n;
        }
        AVLTreeNode<float, float> c = node;
        while (c.Parent != null && c.Parent.RightChild == c) c = c.Parent;
        return c.Parent;
    }
}

}
