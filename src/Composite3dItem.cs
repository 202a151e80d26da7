using System;
using System.Collections.Generic;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using UnityEngine;

/// <summary>
/// An item made of other items (its parts, read from the composite source document).
/// It has no asset of its own: its bounds are those of its parts.
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Scene/Items/Composite3dItem")]
public class Composite3dItem : Item
{
    #region Members
    private bool m_childrenDummyCreated = false;
    private bool m_childrenLoaded = false;
    private Action<ItemLoadInfo> m_onChildrenLoadedCallback = null;
    #endregion

    #region Properties
    /// <summary>
    /// True if the composite is a modeled point of sale with an opening in its walls
    /// </summary>
    public bool IsPOSWithOpening { get; set; }

    /// <summary>
    /// True once the placeholders (dummies) of the parts have been created from the composite document
    /// </summary>
    public bool ChildrenDummyCreated
    {
        get { return m_childrenDummyCreated; }
        set
        {
            m_childrenDummyCreated = value;
            if (value)
            {
                // A composite whose parts finished before the dummies existed completes here at
                // once, without waiting for Update.
                CheckChildrenLoaded();
            }
        }
    }

    /// <summary>
    /// True once every part (and the parts of the nested composites) is loaded
    /// </summary>
    public bool ChildrenLoaded
    {
        get { return m_childrenLoaded; }
    }
    #endregion

    /// <summary>
    /// Adds a callback called once the parts are loaded (at once if they already are).
    /// </summary>
    public void AddOnChildrenLoadedCallBack(Action<ItemLoadInfo> callback)
    {
        if (m_childrenLoaded)
        {
            callback?.Invoke(new ItemLoadInfo(this));
            return;
        }
        m_onChildrenLoadedCallback += callback;
    }

    public void RemoveOnChildrenLoadedCallBack(Action<ItemLoadInfo> callback)
    {
        m_onChildrenLoadedCallback -= callback;
    }

    /// <summary>
    /// Makes the given node the composite root of every part whose root is this composite, in the whole hierarchy.
    /// </summary>
    public void TransferCompositeRootRecursively(NodeReference compositeRoot)
    {
        List<Node> children = new List<Node>();
        GetChildren(ref children, false, true);
        for (int i = 0; i < children.Count; i++)
        {
            Item item = children[i] as Item;
            // Only parts rooted at this composite are moved. Parts of nested composites keep their
            // own root.
            if (item != null && item.Model != null && item.Model.CompositeRootNode == this)
            {
                // The part flag is kept as it is; only the root changes.
                item.Model.SetCompositePart(item.Model.IsCompositePart, compositeRoot);
            }
        }
    }

    /// <summary>
    /// Recomputes the bounds of the composite from its parts.
    /// </summary>
    public void RecalculateBounds()
    {
        UpdateBoundsFull();
    }

    /// <summary>
    /// Polls every frame once the dummies exist and stops once m_childrenLoaded is set.
    /// </summary>
    public virtual void Update()
    {
        if (m_childrenDummyCreated && !m_childrenLoaded)
        {
            CheckChildrenLoaded();
        }
    }

    private void CheckChildrenLoaded()
    {
        if (m_childrenLoaded || !AreChildrenLoaded(this))
        {
            return;
        }
        // This is set before the counter decrement and the callbacks, so a callback that re-enters
        // CheckChildrenLoaded cannot decrement the counter twice.
        m_childrenLoaded = true;
        SceneManager.GetInstance().NodesToLoadCount--;   // counted by DummyLibItem when it loaded the composite's source
        RecalculateBounds();
        Action<ItemLoadInfo> callback = m_onChildrenLoadedCallback;
        callback?.Invoke(new ItemLoadInfo(this));
    }

    /// <summary>
    /// Recursive check over the whole hierarchy. A null child list counts as loaded. Null children
    /// and nodes about to be destroyed are ignored.
    /// </summary>
    private static bool AreChildrenLoaded(Node node)
    {
        List<Node> children = node.AllChildren;
        if (children == null)
        {
            return true;
        }
        for (int i = 0; i < children.Count; i++)
        {
            Node child = children[i];
            if (child == null || child.IsAboutToBeDestroyed)
            {
                continue;
            }
            if (child is DummyLibItem)
            {
                return false;
            }
            Composite3dItem composite = child as Composite3dItem;
            // A nested composite must have run its own CheckChildrenLoaded, so its bounds are
            // computed before this composite's bounds.
            if (composite != null && !composite.m_childrenLoaded)
            {
                return false;
            }
            // A loaded child can still hold DummyLibItems deeper down.
            if (!AreChildrenLoaded(child))
            {
                return false;
            }
        }
        return true;
    }
}
