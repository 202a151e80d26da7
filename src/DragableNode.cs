using System;
using UnityEngine;

/// <summary>
/// A node that can be dragged (moved, rotated, scaled) by the manipulations manager.
/// Dragging is a preview: the transform reached while dragging is read by the command
/// issued at the end of the drag, and OnDragEnd puts the node back where it was at OnDragBegin
/// so that the command applies (and can undo) the change.
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Scene/DragableNode")]
public class DragableNode : Node
{
    #region Members
    private bool m_isDragging = false;
    private Node m_dragReferenceNode = null;
    private Vector3 m_dragBeginPosition;
    private Quaternion m_dragBeginRotation;
    private Vector3 m_dragBeginAssetLocalScale;
    private Vector3 m_dragReferenceLocalPosition;
    private Quaternion m_dragReferenceLocalRotation;
    #endregion

    /// <summary>
    /// Raised each time the node has been moved by a drag
    /// </summary>
    public event Action DragMoveEvent;

    public bool IsDragging
    {
        get { return m_isDragging; }
    }

    public Node DragReferenceNode
    {
        get { return m_dragReferenceNode; }
    }

    /// <summary>
    /// Starts a drag. The reference node is the node that follows the mouse, the other dragged nodes keep their offset to it.
    /// </summary>
    public virtual bool OnDragBegin(Node referenceNode)
    {
        // A deleted or dying node refuses the drag, and the caller gets false.
        if (IsDeleted || IsAboutToBeDestroyed)
        {
            return false;
        }
        m_dragReferenceNode = referenceNode;
        m_dragBeginPosition = m_transform.position;
        m_dragBeginRotation = m_transform.rotation;
        m_dragBeginAssetLocalScale = AssetLocalScale;
        // With no reference, or when this node is the reference, the offsets stay stale.
        // DragMoveReference returns early in exactly those cases, so they are never read.
        if (referenceNode != null && referenceNode != this)
        {
            // The offset is stored in the reference node's local space, so DragMoveReference keeps
            // it even when the reference node rotates.
            m_dragReferenceLocalPosition = referenceNode.Transform.InverseTransformPoint(m_dragBeginPosition);
            m_dragReferenceLocalRotation = Quaternion.Inverse(referenceNode.Transform.rotation) * m_dragBeginRotation;
        }
        m_isDragging = true;
        SetManipulationMode(true, true);
        return true;
    }

    /// <summary>
    /// Ends the drag and puts the node back to its state at drag begin.
    /// </summary>
    public virtual void OnDragEnd()
    {
        if (!m_isDragging)
        {
            return;
        }
        // This must run before m_isDragging is cleared, because ResetDrag does nothing once
        // dragging is off.
        ResetDrag();
        m_isDragging = false;
        m_dragReferenceNode = null;
        SetManipulationMode(false, true);
    }

    /// <summary>
    /// Moves the node to the dragged position, its up axis along the dragged surface normal.
    /// </summary>
    public virtual void DragMove(Vector3 dragPosition, Vector3 dragNormal, Snapable receiverSnapable)
    {
        if (!m_isDragging)
        {
            return;
        }
        // The tilt is always computed from the drag-begin rotation, so repeated moves don't build
        // up rotation. The begin up axis is turned onto dragNormal.
        m_transform.rotation = Quaternion.FromToRotation(m_dragBeginRotation * Vector3.up, dragNormal) * m_dragBeginRotation;
        m_transform.position = dragPosition;
        if (receiverSnapable != null)
        {
            // The snap runs after the position is set, so it may override the dragged pose.
            receiverSnapable.TrySnap(this);
        }
        OnDragMoved();
    }

    /// <summary>
    /// Moves the node on a snap collider. Returns false if the collider did not snap the node.
    /// </summary>
    public virtual bool DragMoveOnSnapCollider(Vector3 dragPosition, SnapCollider snapCollider)
    {
        if (!m_isDragging || snapCollider == null)
        {
            return false;
        }
        // The snap collider always starts from the unrotated begin pose. If the snap fails, the
        // node stays at dragPosition and no DragMoveEvent is raised.
        m_transform.rotation = m_dragBeginRotation;
        m_transform.position = dragPosition;
        if (!snapCollider.TrySnap(this))
        {
            return false;
        }
        OnDragMoved();
        return true;
    }

    /// <summary>
    /// Follows the drag reference node, keeping the offset it had at drag begin.
    /// </summary>
    public virtual void DragMoveReference()
    {
        if (!m_isDragging || m_dragReferenceNode == null || m_dragReferenceNode == this)
        {
            return;
        }
        Transform referenceTransform = m_dragReferenceNode.Transform;
        m_transform.position = referenceTransform.TransformPoint(m_dragReferenceLocalPosition);
        m_transform.rotation = referenceTransform.rotation * m_dragReferenceLocalRotation;
        OnDragMoved();
    }

    /// <summary>
    /// Scales the asset from its scale at drag begin.
    /// </summary>
    public virtual void DragScale(Vector3 scale)
    {
        if (!m_isDragging)
        {
            return;
        }
        // The scale is relative to the begin scale, not cumulative. For example, (1,2,1) scaled by
        // (2,2,2) gives (2,4,2) on every call.
        AssetLocalScale = Vector3.Scale(m_dragBeginAssetLocalScale, scale);
        OnDragMoved();
    }

    /// <summary>
    /// Puts the node back to its state at drag begin.
    /// </summary>
    public virtual void ResetDrag()
    {
        if (!m_isDragging)
        {
            return;
        }
        m_transform.position = m_dragBeginPosition;
        m_transform.rotation = m_dragBeginRotation;
        // The setter is only called when the scale actually changed.
        if (AssetLocalScale != m_dragBeginAssetLocalScale)
        {
            AssetLocalScale = m_dragBeginAssetLocalScale;
        }
        OnDragMoved();
    }

    protected void OnDragMoved()
    {
        DragMoveEvent?.Invoke();
    }
}
