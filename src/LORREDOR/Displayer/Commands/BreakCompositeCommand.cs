/*
 * Undoable, synchronized command that breaks the selected items apart. Breakable composite 3D
 * items release their child parts to the composite's own parent. 2D items with more than one bay
 * are replaced by one new item per bay, read from the item's XML children. Composites break at
 * once, but bay items load asynchronously, so IsDone stays false until the last load callback has
 * moved the old items' children onto the new bays. The first Do records the touched nodes in
 * reference lists, and redo and Undo replay them by flipping deleted flags and parents.
 */
using System.Collections.Generic;
using System.Xml;

using LORREDOR.Command;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.UI.Interface;
using LORREDOR.Utils;

using UnityEngine;

namespace LORREDOR.Displayer.Commands
{
    public class BreakCompositeCommand : ISynchronizedCommand
    {
        public static string m_name = "BreakComposite";

        /// <summary>
        /// Selection at the first Do; Undo and the nothing-to-break path restore it.
        /// </summary>
        private List<NodeReference> m_previousSelectedNodeRefs;
        private List<NodeReference> m_nodesWithStockRefs;
        private List<NodeReference> m_createdStockNodeRefs;

        /// <summary>
        /// Original multi-bay items, marked deleted. This list is created together with
        /// m_g2dCreatedNodeRefs, so null means no 2D item was broken.
        /// </summary>
        private List<NodeReference> m_g2dDeletedNodeRefs;
        /// <summary>
        /// New per-bay items, each added only once it has finished loading.
        /// </summary>
        private List<NodeReference> m_g2dCreatedNodeRefs;

        /// <summary>
        /// For each deleted 2D item, the children moved off it; Undo re-parents them back onto it.
        /// </summary>
        private Dictionary<NodeReference, List<NodeReference>> m_deletedG2dPreviousChildren;
        /// <summary>
        /// For each new bay item, the children it received; redo re-parents them onto it again.
        /// </summary>
        private Dictionary<NodeReference, List<NodeReference>> m_createdG2dPreviousChildren;

        /// <summary>
        /// Keyed by composite root; each list holds the parts whose composite-part flag was
        /// cleared. The key set also keeps a root from being broken twice.
        /// </summary>
        private Dictionary<NodeReference, List<NodeReference>> m_compositesPartNodes;

        /// <summary>
        /// Counts bay items started across all broken 2D items; loading is complete when
        /// m_loadedG2dCount reaches this value.
        /// </summary>
        private int m_createdG2dCount;
        private int m_loadedG2dCount;

        /// <summary>
        /// False until all the work of the first Do has finished, including bay loading; once true,
        /// it also switches Do from first run to redo.
        /// </summary>
        private bool m_isDone;

        public BreakCompositeCommand() { }

        public string GetName()
        {
            return m_name;
        }

        /// <summary>
        /// Walks down from a released part, clearing the composite-part flag and recording each
        /// cleared item under its root. At a nested composite item it clears that item's own flag
        /// and recalculates its bounds, then stops, so the nested item's parts keep their flags.
        /// </summary>
        private void UnsetCompositePartRecursively(Node node, Composite3dItem compositeRoot)
        {
            Item item = node as Item;
            if (item != null && item.Model.IsCompositePart)
            {
                item.Model.SetCompositePart(false, null);
                m_compositesPartNodes[compositeRoot.Reference].Add(node.Reference);
            }

            if (item is Composite3dItem)
            {
                (item as Composite3dItem).RecalculateBounds();
                return;
            }

            List<Node> children = node.Children;
            for (int i = 0; i < children.Count; i++)
            {
                UnsetCompositePartRecursively(children[i], compositeRoot);
            }
        }

        public bool Do()
        {
            ManipulationsManager manip = ManipulationsManager.GetInstance();

            if (!m_isDone)
            {
                // First run: snapshot the selection and clear it; the break routines build the new
                // selection as they go.
                m_previousSelectedNodeRefs = manip.SelectedNodeRefs;

                if (m_previousSelectedNodeRefs.Count == 0)
                {
                    return false;
                }
                manip.Select(null);
                BreakSelection();
                // These lists stay null when nothing selected could be broken, so the old
                // selection comes back and the command reports failure.
                if (m_compositesPartNodes == null && m_g2dDeletedNodeRefs == null && m_nodesWithStockRefs == null)
                {
                    RestorePreviousSelection();
                    return false;
                }

                // When 2D items are being broken, OnG2dLoaded sets completion after every bay item
                // has loaded; otherwise everything has already finished here.
                if (m_g2dDeletedNodeRefs == null)
                {
                    m_isDone = true;
                }
            }
            else
            {
                // Redo: replay the recorded outcome instead of breaking again.
                manip.Select(null);
                if (m_compositesPartNodes != null)
                {
                    foreach (var pair in m_compositesPartNodes)
                    {
                        Composite3dItem compositeRoot = pair.Key.Node as Composite3dItem;
                        List<NodeReference> parts = pair.Value;
                        compositeRoot.IsDeleted = true;

                        for (int i = 0; i < parts.Count; i++)
                        {
                            Item item = parts[i].Node as Item;
                            if (item != null)
                            {
                                item.Model.SetCompositePart(false, null);
                                // Only parts that still sit directly under the root are moved up
                                // and reselected; deeper parts only get their flag cleared again.
                                if (item.Parent == compositeRoot)
                                {
                                    item.Parent = compositeRoot.Parent;
                                    manip.AddToSelection(item);
                                }
                            }
                        }
                    }
                }

                if (m_g2dDeletedNodeRefs != null)
                {
                    for (int i = 0; i < m_g2dDeletedNodeRefs.Count; i++)
                    {
                        m_g2dDeletedNodeRefs[i].Node.IsDeleted = true;
                    }
                }

                if (m_g2dCreatedNodeRefs != null)
                {
                    for (int i = 0; i < m_g2dCreatedNodeRefs.Count; i++)
                    {
                        NodeReference g2dRef = m_g2dCreatedNodeRefs[i];
                        g2dRef.Node.IsDeleted = false;
                        manip.AddToSelection(g2dRef.Node);
                    }
                }

                // Bay items are un-deleted above, before their recorded children are moved back
                // onto them here.
                if (m_createdG2dPreviousChildren != null)
                {
                    foreach (var pair in m_createdG2dPreviousChildren)
                    {
                        Node g2dNode = pair.Key.Node;
                        List<NodeReference> children = pair.Value;
                        for (int i = 0; i < children.Count; i++)
                        {
                            children[i].Node.Parent = g2dNode;
                        }
                    }
                }

                if (m_nodesWithStockRefs != null)
                {
                    for (int i = 0; i < m_nodesWithStockRefs.Count; i++)
                    {
                        m_nodesWithStockRefs[i].Node.IsDeleted = true;
                    }
                }

                if (m_createdStockNodeRefs != null)
                {
                    for (int i = 0; i < m_createdStockNodeRefs.Count; i++)
                    {
                        Node stockNode = m_createdStockNodeRefs[i].Node;
                        stockNode.IsDeleted = false;
                        manip.AddToSelection(stockNode);
                    }
                }
            }

            UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
            return true;
        }
        /// <summary>
        /// Dispatches each selected node that still exists by type. Other node types are left alone
        /// and stay out of the new selection.
        /// </summary>
        private void BreakSelection()
        {
            for (int i = 0; i < m_previousSelectedNodeRefs.Count; i++)
            {
                Node node = m_previousSelectedNodeRefs[i].Node;
                if (node != null)
                {
                    if (node is G2dItem)
                    {
                        G2dItem g2dItem = node as G2dItem;
                        BreakG2dItem(g2dItem);
                    }
                    else if (node is Composite3dItem)
                    {
                        Composite3dItem compositeRoot = node as Composite3dItem;
                        BreakComposite3dItem(compositeRoot);
                    }
                }
            }
        }
        /// <summary>
        /// An item with zero or one bay has nothing to split. The bay lists and counters are set up
        /// on the first 2D item that splits, so the counts add up across all broken items.
        /// </summary>
        private void BreakG2dItem(G2dItem g2dItem)
        {
            if (g2dItem.BaysCount <= 1)
            {
                return;
            }

            if (m_g2dDeletedNodeRefs == null)
            {
                m_g2dDeletedNodeRefs = new List<NodeReference>();
                m_g2dCreatedNodeRefs = new List<NodeReference>();
                m_createdG2dCount = 0;
                m_loadedG2dCount = 0;
            }

            BreakBays(g2dItem);
        }
        /// <summary>
        /// Skips roots whose model is not breakable, or that were already broken in this run. Each
        /// direct item child moves to the root's parent, has its composite-part flag cleared
        /// together with its descendants, and joins the selection. The root is then only marked
        /// deleted, so Undo can bring it back.
        /// </summary>
        private void BreakComposite3dItem(Composite3dItem compositeRoot)
        {
            if (!(compositeRoot.Model as Composite3dItemModel).IsBreakable)
            {
                return;
            }
            if (m_compositesPartNodes == null)
            {
                m_compositesPartNodes = new Dictionary<NodeReference, List<NodeReference>>();
            }

            if (m_compositesPartNodes.ContainsKey(compositeRoot.Reference))
            {
                return;
            }
            m_compositesPartNodes.Add(compositeRoot.Reference, new List<NodeReference>());

            List<Node> children = compositeRoot.ChildrenCopy;
            for (int j = 0; j < children.Count; j++)
            {
                Item item = children[j] as Item;
                if (item != null)
                {
                    item.Parent = compositeRoot.Parent;
                    UnsetCompositePartRecursively(item, compositeRoot);
                    ManipulationsManager.GetInstance().AddToSelection(item);
                }
            }
            compositeRoot.IsDeleted = true;
        }
        /// <summary>
        /// Replaces the current selection with the one recorded at the first Do.
        /// </summary>
        private void RestorePreviousSelection()
        {
            ManipulationsManager manip = ManipulationsManager.GetInstance();
            manip.Select(null);
            for (int i = 0; i < m_previousSelectedNodeRefs.Count; i++)
            {
                manip.AddToSelection(m_previousSelectedNodeRefs[i].Node);
            }
        }

        /// <summary>
        /// Reads the x, y and z attributes with invariant culture, and missing ones stay 0. The y
        /// value is negated and the result is divided by 1000, so x="1500" y="200" gives (1.5,
        /// -0.2, 0).
        /// </summary>
        private Vector3 ParseNodePosition(XmlNode node)
        {
            Vector3 pos = Vector3.zero;
            string attribute;
            if (XmlUtils.HasAttribute(node, "x", out attribute))
            {
                pos.x = float.Parse(attribute, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowTrailingSign, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (XmlUtils.HasAttribute(node, "y", out attribute))
            {
                pos.y = -float.Parse(attribute, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowTrailingSign, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (XmlUtils.HasAttribute(node, "z", out attribute))
            {
                pos.z = float.Parse(attribute, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowTrailingSign, System.Globalization.CultureInfo.InvariantCulture);
            }
            pos /= 1000.0f;
            return pos;
        }
        /// <summary>
        /// Parses width, height and depth the same way, without the sign flip: width="600"
        /// depth="400" gives (0.6, 0, 0.4).
        /// </summary>
        private Vector3 ParseNodeSize(XmlNode node)
        {
            Vector3 size = Vector3.zero;
            string attribute;
            if (XmlUtils.HasAttribute(node, "width", out attribute))
            {
                size.x = float.Parse(attribute, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowTrailingSign, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (XmlUtils.HasAttribute(node, "height", out attribute))
            {
                size.y = float.Parse(attribute, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowTrailingSign, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (XmlUtils.HasAttribute(node, "depth", out attribute))
            {
                size.z = float.Parse(attribute, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowTrailingSign, System.Globalization.CultureInfo.InvariantCulture);
            }
            size /= 1000.0f;
            return size;
        }
        /// <summary>
        /// Marks the source item deleted and starts one new item for each "bay" element in its XML
        /// children node, with the name compared case-insensitively. Each new item copies the
        /// source's external id and index, takes the next bay index in document order, and hangs
        /// from the source's parent.
        /// </summary>
        private void BreakBays(G2dItem referenceG2dItem)
        {
            referenceG2dItem.IsDeleted = true;
            m_g2dDeletedNodeRefs.Add(referenceG2dItem.Reference);

            XmlNode childrenNode = referenceG2dItem.XmlDocument.GetXmlNode("children");
            Vector3 g2dLocalBaysCenter = referenceG2dItem.BaysLocalCenter;
            G2dItemModel g2dModel = referenceG2dItem.Model as G2dItemModel;

            Logger.Log($"Break bays of g2d item : {referenceG2dItem.m_id}\n", referenceG2dItem);
            int bayIndex = 0;
            foreach (XmlNode child in childrenNode.ChildNodes)
            {
                if (child.Name.ToLower().Equals("bay"))
                {
                    ++m_createdG2dCount;

                    Logger.Log($"Create g2d from document : {g2dModel.ExternalId}  count : {m_createdG2dCount}\n");

                    // Each bay item is a component on a new game object and is initialised with id
                    // -1.
                    GameObject dummyGameObject = new GameObject("dummy");
                    G2dItem bayItem = dummyGameObject.AddComponent<G2dItem>();
                    G2dItemModel bayItemModel = new G2dItemModel
                    {
                        ExternalId = g2dModel.ExternalId,
                        Index = g2dModel.Index,
                        BayIndex = bayIndex++
                    };
                    bayItem.Init(-1, bayItemModel);
                    bayItem.Parent = referenceG2dItem.Parent;

                    Vector3 newG2dPos = ParseNodePosition(child);
                    Vector3 newG2dSize = ParseNodeSize(child);

                    // Placement uses the bay's centre on x and z (corner plus half the size)
                    // relative to the bays' local centre, with local y at 0, mapped to world space
                    // through the source's transform. Example: bay x 0.6 and width 0.6 with a bays
                    // centre x of 1.2 gives local x 0.6 + 0.3 - 1.2 = -0.3.
                    bayItem.Transform.position = referenceG2dItem.Transform.TransformPoint(new Vector3(
                        newG2dPos.x + 0.5f * newG2dSize.x - g2dLocalBaysCenter.x,
                        0.0f,
                        newG2dPos.z + 0.5f * newG2dSize.z - g2dLocalBaysCenter.z
                        ));
                    bayItem.Transform.rotation = referenceG2dItem.Transform.rotation;

                    // Loading finishes later; the callback counts each load and does the remaining
                    // work once all have arrived.
                    bayItem.AddOnLoadedCallback(OnG2dLoaded);
                }
            }
        }
        /// <summary>
        /// Runs once per loaded bay item, across all broken 2D items; it only counts until the last
        /// one arrives.
        /// </summary>
        private void OnG2dLoaded(Item item)
        {
            ++m_loadedG2dCount;
            m_g2dCreatedNodeRefs.Add(item.Reference);

            if (m_loadedG2dCount == m_createdG2dCount)
            {
                m_deletedG2dPreviousChildren = new Dictionary<NodeReference, List<NodeReference>>();
                m_createdG2dPreviousChildren = new Dictionary<NodeReference, List<NodeReference>>();
                // Each new item's bounds are brought into its asset's local space and padded by
                // 0.05 in z, which gives some slack when testing which bay a child falls in.
                Bounds[] localCreatedG2dBounds = new Bounds[m_g2dCreatedNodeRefs.Count];
                for (int i = 0; i < m_g2dCreatedNodeRefs.Count; i++)
                {
                    Node createdG2dItem = m_g2dCreatedNodeRefs[i].Node;
                    createdG2dItem.AssetTransform = createdG2dItem.AssetTransform;
                    Bounds localBounds = createdG2dItem.AssetTransform.GetHierarchicalBounds();
                    localBounds.center = createdG2dItem.AssetTransform.InverseTransformPoint(localBounds.center);
                    localBounds.extents = new Vector3(
                        localBounds.extents.x,
                        localBounds.extents.y,
                        localBounds.extents.z + 0.05f);
                    localCreatedG2dBounds[i] = localBounds;

                    m_createdG2dPreviousChildren.Add(createdG2dItem.Reference, new List<NodeReference>());
                }

                for (int i = 0; i < m_g2dDeletedNodeRefs.Count; i++)
                {
                    m_deletedG2dPreviousChildren.Add(m_g2dDeletedNodeRefs[i], new List<NodeReference>());
                }

                // Each child of a deleted item goes to the first new bay whose local bounds
                // contain the child's position. The last bay in the list takes any child that
                // matched none, so no child is left on a deleted item.
                for (int i = 0; i < m_g2dDeletedNodeRefs.Count; i++)
                {
                    List<Node> children = m_g2dDeletedNodeRefs[i].Node.ChildrenCopy;

                    for (int j = 0; j < children.Count; j++)
                    {
                        Node child = children[j];

                        for (int k = 0; k < localCreatedG2dBounds.Length; k++)
                        {
                            Node currG2dItem = m_g2dCreatedNodeRefs[k].Node;

                            if (k == localCreatedG2dBounds.Length - 1 ||
                                localCreatedG2dBounds[k].Contains(currG2dItem.AssetTransform.InverseTransformPoint(child.Transform.position)))
                            {
                                // Both sides are recorded: Undo uses the first map to move the
                                // child back, and redo uses the second to move it again.
                                m_deletedG2dPreviousChildren[child.Parent.Reference].Add(child.Reference);

                                Node newParent = m_g2dCreatedNodeRefs[k].Node;
                                m_createdG2dPreviousChildren[newParent.Reference].Add(child.Reference);
                                child.Parent = newParent;
                                break;
                            }
                        }
                    }
                }

                ManipulationsManager manip = ManipulationsManager.GetInstance();
                for (int i = 0; i < m_g2dCreatedNodeRefs.Count; i++)
                {
                    Node g2dItem = m_g2dCreatedNodeRefs[i].Node;
                    manip.AddToSelection(g2dItem);
                }

                Logger.Log($"All created g2d items loaded : {m_loadedG2dCount}\n");

                // Only at this point is the command complete, and IsDone reports it.
                m_isDone = true;
            }
        }

        /// <summary>
        /// Reverses both kinds of break from the recorded lists, then restores the original
        /// selection.
        /// </summary>
        public void Undo()
        {
            ManipulationsManager manip = ManipulationsManager.GetInstance();
            if (m_compositesPartNodes != null)
            {
                foreach (var pair in m_compositesPartNodes)
                {
                    Composite3dItem compositeRoot = pair.Key.Node as Composite3dItem;
                    List<NodeReference> parts = pair.Value;
                    compositeRoot.IsDeleted = false;

                    for (int i = 0; i < parts.Count; i++)
                    {
                        Item item = parts[i].Node as Item;
                        if (item != null)
                        {
                            // A part is put back under the root only if it still sits at the
                            // root's parent level, which is where the break moved direct children.
                            // Every recorded part gets its composite-part flag and root back.
                            if (item.Parent == compositeRoot.Parent)
                            {
                                item.Parent = compositeRoot;
                            }
                            item.Model.SetCompositePart(true, compositeRoot.Reference);
                        }
                    }
                }
            }

            if (m_g2dDeletedNodeRefs != null)
            {
                for (int i = 0; i < m_g2dDeletedNodeRefs.Count; i++)
                {
                    m_g2dDeletedNodeRefs[i].Node.IsDeleted = false;
                }
            }

            if (m_g2dCreatedNodeRefs != null)
            {
                for (int i = 0; i < m_g2dCreatedNodeRefs.Count; i++)
                {
                    m_g2dCreatedNodeRefs[i].Node.IsDeleted = true;
                }
            }

            // Children return to their old items after those items were un-deleted above.
            if (m_deletedG2dPreviousChildren != null)
            {
                foreach (var pair in m_deletedG2dPreviousChildren)
                {
                    Node g2dNode = pair.Key.Node;
                    List<NodeReference> children = pair.Value;
                    for (int i = 0; i < children.Count; i++)
                    {
                        children[i].Node.Parent = g2dNode;
                    }
                }
            }

            if (m_nodesWithStockRefs != null)
            {
                for (int i = 0; i < m_nodesWithStockRefs.Count; i++)
                {
                    m_nodesWithStockRefs[i].Node.IsDeleted = false;
                }
            }

            if (m_createdStockNodeRefs != null)
            {
                for (int i = 0; i < m_createdStockNodeRefs.Count; i++)
                {
                    m_createdStockNodeRefs[i].Node.IsDeleted = true;
                }
            }

            RestorePreviousSelection();

            UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
        }

        /// <summary>
        /// Once the break can no longer be undone, the hidden composite roots and replaced 2D items
        /// are destroyed.
        /// </summary>
        public void OnDiscardFromUndoHistory()
        {
            if (m_compositesPartNodes != null)
            {
                foreach (var pair in m_compositesPartNodes)
                {
                    Composite3dItem compositeRoot = pair.Key.Node as Composite3dItem;
                    if (compositeRoot != null)
                    {
                        compositeRoot.DestroySelf(true);
                    }
                }
            }
            if (m_g2dDeletedNodeRefs != null)
            {
                for (int i = 0; i < m_g2dDeletedNodeRefs.Count; i++)
                {
                    m_g2dDeletedNodeRefs[i].Node.DestroySelf(true);
                }
            }
            if (m_nodesWithStockRefs != null)
            {
                for (int i = 0; i < m_nodesWithStockRefs.Count; i++)
                {
                    m_nodesWithStockRefs[i].Node.DestroySelf(true);
                }
            }
        }
        /// <summary>
        /// Once an undone break can no longer be redone, the bay items it created are destroyed.
        /// </summary>
        public void OnDiscardFromRedoHistory()
        {
            if (m_g2dCreatedNodeRefs != null)
            {
                for (int i = 0; i < m_g2dCreatedNodeRefs.Count; i++)
                {
                    m_g2dCreatedNodeRefs[i].Node.DestroySelf(true);
                }
            }
            if (m_createdStockNodeRefs != null)
            {
                for (int i = 0; i < m_createdStockNodeRefs.Count; i++)
                {
                    m_createdStockNodeRefs[i].Node.DestroySelf(true);
                }
            }
        }

        /// <summary>
        /// Stays false while bay items are still loading.
        /// </summary>
        public bool IsDone()
        {
            return m_isDone;
        }
    }
}
