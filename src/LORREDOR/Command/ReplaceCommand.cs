/*
 * Swaps every selected, non-deleted node for a newly loaded library entry as an undoable, possibly
 * asynchronous command. On its first run, Do records the selection, shows a loading wheel for each
 * node and resolves the LibEntry, either right away or through an AssetManager request. It then
 * goes through CheckLibEntry and ReplaceItems to ReplaceItem, which hides each original and
 * creates a DummyLibItem placeholder. The original's drop type, scale and up axis are stored under
 * the placeholder's id. OnItemLoaded restores those settings as each placeholder loads; when the
 * pending count reaches zero it marks the command done and selects the created nodes. Undo and
 * redo never recreate nodes: they toggle IsDeleted and swap parents using the recorded lists. The
 * two discard hooks destroy nodes that can no longer come back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORREDOR;
using LORREDOR.Displayer;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Resources;
using LORREDOR.UI.Interface;
using LORREDOR.Displayer.Turnover;

namespace LORREDOR.Command
{
	public class ReplaceCommand : ISynchronizedCommand
	{
		public static string m_name = "Replace";

		/// <summary>
		/// This constructor creates none of the lists or dictionaries; Do, Undo and the discard
		/// hooks use the ones built by the string constructor.
		/// </summary>
		public ReplaceCommand()
		{
		}

		public ReplaceCommand(string libEntryId)
		{
			m_libEntryId = libEntryId ?? string.Empty;
			m_previousSelection = new List<NodeReference>();
			m_nodeRefsToReplace = new List<NodeReference>();
			m_replacedNodeRefs = new List<NodeReference>();
			m_createdNodeRefs = new List<NodeReference>();
			m_disabledNodeRefs = new List<NodeReference>();
			m_nodesParentsBeforeReplacing = new Dictionary<NodeReference, NodeReference>();
			m_nodesParentsAfterReplacing = new Dictionary<NodeReference, NodeReference>();
			m_replacedNodesDropTypes = new Dictionary<int, DropSnapType>();
			m_replacedItemsScales = new Dictionary<int, Vector3>();
			m_replacedItemsUpAxises = new Dictionary<int, UpAxisMapping>();
			m_loadingItems = 0;
			m_replaceAll = false;
			m_replacingDone = false;
			m_alreadyUndoneOnce = false;
			m_loadingIcons = new List<GameObject>();
		}

		/// <summary>
		/// Stays false after Do returns true for as long as a lib entry request or an item load is
		/// still pending.
		/// </summary>
		public bool IsDone() { return m_replacingDone; }

		public string GetName() { return m_name; }

		/// <summary>
		/// Hides the whole subtree, but records only nodes that were not already deleted, so Undo
		/// does not revive nodes that were hidden before this command.
		/// </summary>
		private void DeleteRecursively(Node node)
		{
			if (!node.IsDeleted)
			{
				node.IsDeleted = true;
				m_replacedNodeRefs.Add(node.Reference);
			}
			foreach (Node child in node.ChildrenCopy)
				DeleteRecursively(child);
		}

		private void ReplaceItem(Item item, Node parent)
		{
			// The placeholder takes the original's parent, world position and local rotation. For
			// Axis snapping the anchor offset is subtracted here and added back in OnItemLoaded
			// after OnDrop.
			GameObject dummyLibItemGO = new GameObject("dummy");
			if (parent != null)
				dummyLibItemGO.transform.parent = parent.Transform;
			dummyLibItemGO.transform.position = item.Transform.position;
			if (item.Model.DropSnapType == DropSnapType.Axis)
				dummyLibItemGO.transform.position -= item.AxisSnapAnchorOffset;
			dummyLibItemGO.transform.localRotation = item.Transform.localRotation;

			DummyLibItem dummyLibItem = dummyLibItemGO.AddComponent<DummyLibItem>();
			DummyLibItemModel model = new DummyLibItemModel();
			model.ExternalId = m_libEntryId; //model.LibEntry is null at this step
			model.StockSize = Vector3.zero;
			dummyLibItem.Init(-1, model);
			dummyLibItem.AddOnLoadedCallback(OnItemLoaded);

			// These are keyed by the placeholder's m_id, which OnItemLoaded looks up through the
			// loaded item. Composite parts store nothing, so OnItemLoaded logs errors for them and
			// keeps its defaults.
			if (!item.Model.IsCompositePart)
			{
				m_replacedNodesDropTypes.Add(dummyLibItem.m_id, item.Model.DropSnapType);
				m_replacedItemsScales.Add(dummyLibItem.m_id, item.Model.GetNodeLocalScale());
				m_replacedItemsUpAxises.Add(dummyLibItem.m_id, item.Model.UpAxisMapping);
			}

			// Incremented once for each placeholder; each load callback decrements it.
			m_loadingItems++;

			List<Node> children = null;
			// A composite item, or a composite entry flagged in CheckLibEntry, switches on
			// replace-all for this item and every later one: whole subtrees are hidden and no
			// children are moved.
			if (item is Composite3dItem)
				m_replaceAll = true;
			if (m_replaceAll)
				DeleteRecursively(item);
			else
			{
				item.IsDeleted = true;
				m_replacedNodeRefs.Add(item.Reference);
				children = item.AllChildrenCopy;
			}
			if (children != null)
			{
				foreach (Item child in children)
				{
					if (child == null)
						continue;
					// The key check stops a descendant that was already moved, possibly through
					// the recursive call, from being recorded or moved twice.
					if (!child.IsDeleted && !m_nodesParentsBeforeReplacing.ContainsKey(child.Reference))
					{
						// A descendant of the same catalog item is replaced recursively under the
						// new placeholder. Any other descendant is moved under the placeholder,
						// and its former parent is saved so Undo can put it back.
						if (item.Model.LibEntry != null && child.Model.LibEntry != null
						    && child.Model.LibEntry.CatalogItem.Id == item.Model.LibEntry.CatalogItem.Id)
							ReplaceItem(child, dummyLibItem);
						else
						{
							m_nodesParentsBeforeReplacing.Add(child.Reference, child.Parent.Reference);
							child.Parent = dummyLibItem;
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs once for each placeholder, including a failed load with a null item, so the pending
		/// count still reaches zero.
		/// </summary>
		void OnItemLoaded(ItemLoadInfo itemLoadInfo)
		{
			if (itemLoadInfo.loadedItem != null)
			{
				if (!(itemLoadInfo.loadedItem is Composite3dItem))
				{
					DropSnapType dropSnapType = DropSnapType.Default;
					if (m_replacedNodesDropTypes.TryGetValue(itemLoadInfo.loadedItem.m_id, out dropSnapType))
					{
						// Re-drops with the original's snap type against the current parent, then
						// restores the Axis offset removed in ReplaceItem.
						itemLoadInfo.loadedItem.OnDrop(dropSnapType, itemLoadInfo.loadedItem.Parent);
						if (dropSnapType == DropSnapType.Axis)
							itemLoadInfo.loadedItem.Transform.position += itemLoadInfo.loadedItem.AxisSnapAnchorOffset;
					}
					else
						Logger.LogError("Unable to find item : " + itemLoadInfo.loadedItem.m_id + " drop type!\n");

					Vector3 scale = Vector3.one;
					if (m_replacedItemsScales.TryGetValue(itemLoadInfo.loadedItem.m_id, out scale))
					{
						// The asset scale is multiplied per axis by the original's node scale:
						// asset (1,1,1) with an original of (2,1,0.5) gives (2,1,0.5). A zero
						// scale is skipped so the model does not collapse.
						if (scale.sqrMagnitude > Mathf.Epsilon)
						{
							Vector3 assetScale = itemLoadInfo.loadedItem.AssetLocalScale;
							assetScale.Scale(scale);
							itemLoadInfo.loadedItem.AssetLocalScale = assetScale;
						}
						else
							Logger.LogWarning("Replaced item scale is zero!\n");
					}
					else
						Logger.LogError("Unable to find item : " + itemLoadInfo.loadedItem.m_id + " scale!\n");

					UpAxisMapping upAxis = UpAxisMapping.Up;
					if (m_replacedItemsUpAxises.TryGetValue(itemLoadInfo.loadedItem.m_id, out upAxis))
						itemLoadInfo.loadedItem.SetUpAxis(upAxis, false);
					else
						Logger.LogError("Unable to find item : " + itemLoadInfo.loadedItem.m_id + " up axis mapping!\n");

					// Children moved under the placeholder are re-dropped against the newly loaded
					// item.
					foreach (Node child in itemLoadInfo.loadedItem.Children)
						(child as Item).OnDrop((child as Item).Model.DropSnapType, itemLoadInfo.loadedItem);
				}
				// Composite results are recorded here too; only roots of created hierarchies are
				// added.
				m_createdNodeRefs.Add(itemLoadInfo.loadedItem.Reference);
			}
			m_loadingItems--;
			// The last load to finish completes the command: it selects the results, clears the
			// per-load settings and destroys the loading wheels.
			if (m_loadingItems == 0)
			{
				m_replacingDone = true;
				FinalizeReplace();
				m_replacedNodesDropTypes.Clear();
				m_replacedItemsScales.Clear();
				if (m_loadingIcons.Count > 0)
				{
					for (int i = 0; i < m_loadingIcons.Count; ++i)
						UnityEngine.Object.Destroy(m_loadingIcons[i]);
					m_loadingIcons.Clear();
				}
			}
		}

		/// <summary>
		/// Called synchronously from Do or as the RequestLibEntry callback. A null entry still goes
		/// on to ReplaceItems.
		/// </summary>
		private void CheckLibEntry(LibEntry libEntry)
		{
			m_libEntry = libEntry;
			if (libEntry != null)
			{
				if (libEntry.CatalogItem.Type == ItemTypes.GetInstance().CompositeObject3D.Name)
				{
					Logger.Log("Replacing by a composite. Deleting all nodes!\n");
					m_replaceAll = true;
				}
			}

			ReplaceItems();
		}

		/// <summary>
		/// Skips items already hidden in this pass, such as descendants removed by replace-all.
		/// </summary>
		private void ReplaceItems()
		{
			foreach (NodeReference nodeRef in m_nodeRefsToReplace)
			{
				Item item = (Item)nodeRef.Node;
				if (item != null && !item.IsDeleted)
					ReplaceItem(item, item.Parent);
			}
		}

		/// <summary>
		/// The first call does the replacement. Later calls are redo and reapply recorded state.
		/// Returns false when the selection is empty or holds no live node.
		/// </summary>
		public bool Do()
		{
			if (!m_replacingDone)
			{
				// Kept so Undo can restore this selection.
				m_previousSelection = ManipulationsManager.GetInstance().SelectedNodeRefs;
				if (m_previousSelection.Count == 0)
					return false;

				ManipulationsManager.GetInstance().Select(null);
				LibEntry libEntry;
				foreach (NodeReference nodeRef in m_previousSelection)
				{
					if (nodeRef.Node != null && !nodeRef.Node.IsDeleted)
					{
						m_loadingIcons.Add(UIMainController.Instance.LoadingWheelController.Create(nodeRef.Node.Transform.position));
						m_nodeRefsToReplace.Add(nodeRef);
					}
				}
				if (m_nodeRefsToReplace.Count == 0)
					return false;

				// A cache miss defers the replacement until the request calls back, so it may
				// start after Do has returned.
				libEntry = LibEntry.GetLibEntry(m_libEntryId);
				if (libEntry != null)
					CheckLibEntry(libEntry);
				else
					AssetManager.GetInstance().RequestLibEntry(m_libEntryId, null, CheckLibEntry);
			}
			else
			{
				// Redo: hide the originals again, show the created nodes hidden by Undo, and move
				// children back under the new items.
				ManipulationsManager.GetInstance().Select(null);

				foreach (NodeReference nodeRef in m_replacedNodeRefs)
				{
					if (nodeRef.Node != null)
						nodeRef.Node.IsDeleted = true;
				}

				foreach (NodeReference nodeRef in m_disabledNodeRefs)
				{
					if (nodeRef.Node != null)
						nodeRef.Node.IsDeleted = false;
				}

				// These parents were recorded by the first Undo, before it restored the original
				// parents.
				foreach (KeyValuePair<NodeReference, NodeReference> node_parent in m_nodesParentsAfterReplacing)
					node_parent.Key.Node.Parent = node_parent.Value.Node;

				FinalizeReplace();
			}
			return true;
		}

		/// <summary>
		/// Shared by completion and redo: selects the created roots, refreshes the scene item
		/// counts and updates the turnover, passing true, where Undo passes false.
		/// </summary>
		private void FinalizeReplace()
		{
			ManipulationsManager manipulationsManager = ManipulationsManager.GetInstance();

			foreach (NodeReference nodeRef in m_createdNodeRefs)
			{
				if (nodeRef.Node != null)
					manipulationsManager.AddToSelection(nodeRef.Node);
			}

			UIMainController.Instance.LibraryController.RefreshSceneItemsCount();

			TurnoverController turnoverController = TurnoverController.GetInstance();
			turnoverController?.UpdateTurnover(true);
		}

		/// <summary>
		/// Walks a created hierarchy and hides nodes of the new catalog id, plus composite parts
		/// whose composite root is already hidden. Non-Item nodes end the walk.
		/// </summary>
		private void DeleteCreatedNodesRecursively(NodeReference nodeRef)
		{
			if (nodeRef == null || nodeRef.Node == null)
				return;

			Item item = nodeRef.Node as Item;
			if (item == null)
				return;

			if (!item.IsDeleted && item.Model.LibEntry != null)
			{
				// Each hidden node is recorded so redo can show it again and the redo discard can
				// destroy it.
				if (item.Model.LibEntry.CatalogItem.Id == m_libEntryId ||
					(item.Model.IsCompositePart && item.Model.CompositeRootNode.IsDeleted))
				{
					nodeRef.Node.IsDeleted = true;
					m_disabledNodeRefs.Add(nodeRef);
				}
			}

			foreach (Node child in item.ChildrenCopy)
				DeleteCreatedNodesRecursively(child.Reference);
		}

		/// <summary>
		/// Only the first Undo discovers the created nodes and records the current parents; later
		/// undos reuse those lists. In both cases the originals are then shown again and the
		/// earlier selection is restored.
		/// </summary>
		public void Undo()
		{
			ManipulationsManager manipulationsManager = ManipulationsManager.GetInstance();

			manipulationsManager.Select(null); //Bypass uncheck selection lib item

			if (!m_alreadyUndoneOnce)
			{
				if (m_createdNodeRefs != null)
				{
					foreach (NodeReference nodeRef in m_createdNodeRefs)
						DeleteCreatedNodesRecursively(nodeRef);
				}

				foreach (KeyValuePair<NodeReference, NodeReference> child_parent in m_nodesParentsBeforeReplacing)
				{
					NodeReference child = child_parent.Key;
					// The current parent must be saved before reparenting, because redo reads it
					// from m_nodesParentsAfterReplacing.
					m_nodesParentsAfterReplacing.Add(child, child.Node.Parent.Reference);
					child.Node.Parent = child_parent.Value.Node;
				}
			}
			else
			{
				foreach (NodeReference nodeRef in m_disabledNodeRefs)
				{
					if (nodeRef.Node != null)
						nodeRef.Node.IsDeleted = true;
				}
				foreach (KeyValuePair<NodeReference, NodeReference> child_parent in m_nodesParentsBeforeReplacing)
					child_parent.Key.Node.Parent = child_parent.Value.Node;
			}

			foreach (NodeReference nodeRef in m_replacedNodeRefs)
			{
				if (nodeRef.Node != null)
					nodeRef.Node.IsDeleted = false;
			}

			foreach (NodeReference nodeRef in m_previousSelection)
			{
				if (nodeRef.Node != null)
					manipulationsManager.AddToSelection(nodeRef.Node);
			}

			m_alreadyUndoneOnce = true;

			UIMainController.Instance.LibraryController.RefreshSceneItemsCount();

			TurnoverController turnoverController = TurnoverController.GetInstance();
			turnoverController?.UpdateTurnover(false);
		}

		/// <summary>
		/// Once the command leaves the undo history the replacement is final, so originals that are
		/// still hidden are destroyed.
		/// </summary>
		public void OnDiscardFromUndoHistory()
		{
			foreach (NodeReference nodeRef in m_replacedNodeRefs)
			{
				if (nodeRef.Node != null && nodeRef.Node.IsDeleted)
					nodeRef.Node.DestroySelf(true);
			}
		}

		/// <summary>
		/// Leaving the redo history means the command stays undone, so the created nodes hidden by
		/// Undo are destroyed.
		/// </summary>
		public void OnDiscardFromRedoHistory()
		{
			foreach (NodeReference nodeRef in m_disabledNodeRefs)
			{
				if (nodeRef.Node != null)
					nodeRef.Node.DestroySelf(true);
			}
		}

		/////////////////////////// ATTRIBUTES ///////////////////////////////

		string m_libEntryId;
		LibEntry m_libEntry;
		List<NodeReference> m_previousSelection;
		List<NodeReference> m_nodeRefsToReplace;
		List<NodeReference> m_replacedNodeRefs;
		List<NodeReference> m_createdNodeRefs; //Contains roots of created hierarchies only
		List<NodeReference> m_disabledNodeRefs; //Contains created nodes that have been disabled
		Dictionary<NodeReference, NodeReference> m_nodesParentsBeforeReplacing;
		Dictionary<NodeReference, NodeReference> m_nodesParentsAfterReplacing;
		/// <summary>
		/// Per-placeholder settings are filled by ReplaceItem and read by OnItemLoaded.
		/// </summary>
		Dictionary<int, DropSnapType> m_replacedNodesDropTypes;
		Dictionary<int, Vector3> m_replacedItemsScales;
		Dictionary<int, UpAxisMapping> m_replacedItemsUpAxises;
		/// <summary>
		/// Number of placeholders whose load callback has not yet run.
		/// </summary>
		int m_loadingItems;
		bool m_replaceAll;
		bool m_replacingDone;
		/// <summary>
		/// Tells Undo whether to build the disabled and after-parent records or to reuse them.
		/// </summary>
		bool m_alreadyUndoneOnce;
		/// <summary>
		/// Loading wheels are created in Do and destroyed once every load has finished.
		/// </summary>
		List<GameObject> m_loadingIcons;
	}
}
