/*
 * Creates a library item through an undoable command that finishes asynchronously. The first Do
 * builds a placeholder GameObject with a DummyLibItem that carries the requested entry id and drop
 * type, and registers a load callback. That callback records the nodes the load produced, applies
 * the drop and any snap, refreshes selection and counters, and raises OnDone. Undo flags the
 * created nodes and their descendants as deleted instead of destroying them, a later Do unflags
 * them, and discarding the command from redo history destroys them. IsDone stays false until the
 * load callback has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORREDOR.UI.Interface;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Layers;
using LORREDOR.Displayer.Turnover;

namespace LORREDOR.Displayer.Commands
{
    public class CreateItemCommand : LORREDOR.Command.ISynchronizedCommand
    {
        /// <summary>
        /// Name shared by every instance and returned by GetName.
        /// </summary>
        static string m_name = "CreateItem";

        private string m_libEntryId;
        private Vector3 m_position;
        private Quaternion m_rotation;
        private Node m_parent;
        private DropSnapType m_dropType;
        private bool m_showLoadingIcon = true;
        private SnapCollider _snapCollider;
        /// <summary>
        /// Set only in the load callback and returned by IsDone.
        /// </summary>
        private bool m_isItemLoaded;
        private GameObject m_loadingIcon;
        /// <summary>
        /// Null until the load callback runs, which is how Do tells a first run (start loading)
        /// from a redo. An empty list means the load produced no nodes.
        /// </summary>
        private List<NodeReference> m_createdNodeRefs;
        /// <summary>
        /// Nodes this command flagged as deleted in its last Undo. Do unflags them and
        /// OnDiscardFromRedoHistory destroys them.
        /// </summary>
        private List<NodeReference> m_disabledNodeRefs;

        /// <summary>
        /// Raised at the end of the load callback with the load result.
        /// </summary>
        public event Action<ItemLoadInfo> OnDone;

        public CreateItemCommand() { }

        public CreateItemCommand(string libEntryId, Vector3 position, Quaternion rotation, Node parent, DropSnapType dropType, bool showLoadingIcon = true, SnapCollider snapCollider = null)
        {
            m_libEntryId = libEntryId;
            m_position = position;
            m_rotation = rotation;
            m_parent = parent;
            m_dropType = dropType;
            m_isItemLoaded = false;
            m_createdNodeRefs = null;
            m_disabledNodeRefs = new List<NodeReference>();
            m_showLoadingIcon = showLoadingIcon;
            _snapCollider = snapCollider;
        }

        public string GetName()
        {
            return m_name;
        }

        /// <summary>
        /// Flags the node and its whole subtree as deleted. Only nodes not already flagged are
        /// recorded, so a redo unflags just what this command hid and leaves nodes deleted by
        /// something else alone.
        /// </summary>
        private void DeactivateRecursively(Node node)
        {
            if (!node.IsDeleted)
            {
                node.IsDeleted = true;
                m_disabledNodeRefs.Add(node.Reference);
            }

            foreach (Node child in node.ChildrenCopy)
            {
                DeactivateRecursively(child);
            }
        }

        /// <summary>
        /// Returns true as soon as loading has started, before the item exists. It returns false on
        /// a redo when the earlier load produced no nodes.
        /// </summary>
        public bool Do()
        {
            if (m_createdNodeRefs == null)
            {
                if (m_showLoadingIcon)
                {
                    m_loadingIcon = UIMainController.Instance.LoadingWheelController.Create(m_position);
                }

                // The placeholder is parented first and then given a world position and rotation,
                // so it ends up exactly at the requested world pose whatever its parent's
                // transform is.
                GameObject itemPlacerGO = new GameObject("dummy");

                if (m_parent != null)
                {
                    itemPlacerGO.transform.parent = m_parent.Transform;
                }
                itemPlacerGO.transform.position = m_position;
                itemPlacerGO.transform.rotation = m_rotation;

                DummyLibItem itemPlacer = itemPlacerGO.AddComponent<DummyLibItem>();
                DummyLibItemModel itemPlacerModel = new DummyLibItemModel();
                itemPlacerModel.ExternalId = m_libEntryId;
                itemPlacerModel.DropSnapType = m_dropType;
                itemPlacer.Init(-1, itemPlacerModel);
                // The callback fires when loading completes. Until then m_createdNodeRefs stays
                // null, so a second Do would start a second load.
                itemPlacer.AddOnLoadedCallback(OnItemLoadedCallback);
            }
            else
            {
                if (m_createdNodeRefs.Count == 0)
                {
                    return false;
                }

                // Redo path: restore the nodes that the last Undo flagged as deleted.
                foreach (NodeReference nodeRef in m_disabledNodeRefs)
                {
                    nodeRef.Node.IsDeleted = false;
                }

                UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
                TurnoverController.GetInstance()?.UpdateTurnover(true);
            }
            return true;
        }

        /// <summary>
        /// The list is cleared first so it holds only this undo's nodes. If the load has not
        /// completed yet, nothing is deactivated but the counters are still refreshed.
        /// </summary>
        public void Undo()
        {
            m_disabledNodeRefs.Clear();

            if (m_createdNodeRefs != null)
            {
                foreach (NodeReference nodeRef in m_createdNodeRefs)
                {
                    // Skips references whose node is gone or already on its way to destruction.
                    if (nodeRef != null && nodeRef.Node != null && !nodeRef.Node.IsAboutToBeDestroyed)
                    {
                        DeactivateRecursively(nodeRef.Node);
                    }
                }
            }

            UIMainController.Instance.LibraryController.RefreshSceneItemsCount();
            TurnoverController.GetInstance()?.UpdateTurnover(false);
        }

        public void OnDiscardFromUndoHistory()
        {
        }

        /// <summary>
        /// Once this creation can no longer be redone, the nodes its Undo hid are destroyed for
        /// good.
        /// </summary>
        public void OnDiscardFromRedoHistory()
        {
            if (m_disabledNodeRefs != null)
            {
                foreach (NodeReference nodeRef in m_disabledNodeRefs)
                {
                    if (nodeRef != null && nodeRef.Node != null)
                    {
                        nodeRef.Node.DestroySelf(true);
                    }
                }
            }
        }

        public bool IsDone()
        {
            return m_isItemLoaded;
        }

        /// <summary>
        /// Runs once, when the placeholder finishes loading.
        /// </summary>
        private void OnItemLoadedCallback(ItemLoadInfo loadInfo)
        {
            if (m_showLoadingIcon)
            {
                UnityEngine.Object.Destroy(m_loadingIcon);
            }

            m_isItemLoaded = true;
            // A list is created even when nothing was loaded, so a later Do returns false instead
            // of loading again.
            m_createdNodeRefs = new List<NodeReference>();

            if (loadInfo.loadedNodes != null && loadInfo.loadedNodes.Count > 0)
            {
                foreach (Node node in loadInfo.loadedNodes)
                {
                    m_createdNodeRefs.Add(node.Reference);
                }
            }

            Debug.Log("Created node refs " + m_createdNodeRefs.Count);

            // For a Composite3dItem, OnDrop is not called on the individual loaded nodes.
            if (!(loadInfo.loadedItem is Composite3dItem))
            {
                foreach (NodeReference nodeRef2 in m_createdNodeRefs)
                {
                    Item item = nodeRef2.Node as Item;
                    if (item != null)
                    {
                        item.OnDrop(m_dropType, m_parent);
                    }
                }
            }

            if (m_parent != null)
            {
                // If the parent's first visible pickable is selected, its selection root is
                // unselected and then selected again, so the selection is rebuilt with the new
                // nodes attached under it.
                Pickable pickableParent = m_parent.GetFirstVisibleNodeObjectInLayer(LayerDefines.allPickablesMask) as Pickable;
                if (pickableParent != null && pickableParent.Selected)
                {
                    Pickable selectionRoot = pickableParent.GetSelectionRoot();
                    selectionRoot.Unselect();
                    selectionRoot.Select();
                }
            }

            if (_snapCollider != null)
            {
                // Snap first, then recompute the item's bounds from its new pose.
                _snapCollider.TrySnap(loadInfo.loadedItem);
                loadInfo.loadedItem.UpdateBounds(true, true);
            }

            UIMainController.Instance.LibraryController.RefreshSceneItemsCount();

            // OnDone fires after the scene item count has been refreshed and before the turnover
            // update.
            OnDone?.Invoke(loadInfo);

            TurnoverController.GetInstance()?.UpdateTurnover(true);

        }
    }
}
