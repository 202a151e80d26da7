/*
 * Keeps a UI image on the HUD canvas pinned over a scene node, placed at the node's top, center or
 * bottom. Each LateUpdate checks that the parent still exists and mirrors its visibility and
 * deletion, then projects the anchor point to the screen, hiding the image whenever that point is
 * off screen. Three flags decide whether the Image is enabled: m_isVisible, m_isOccluded and
 * m_isDeleted. Occlusion is set from outside and overrides visibility. While
 * m_isHiddenOnParentHide is set, the IsVisible setter ignores every write until the parent shows
 * again.
 */
using LORREDOR;
using UnityEngine;
using UnityEngine.UI;


public class HUDItemIcon : MonoBehaviour
{
    public enum IconAnchor { Top, Center, Bottom }


    /// <summary>
    /// Holds a reference to the node rather than the node itself; CheckParent treats a null
    /// reference or a null Node as a lost parent.
    /// </summary>
    private NodeReference m_parentNodeRef;
    private Image _img;
    protected bool m_isVisible = true;
    /// <summary>
    /// Set when the parent became hidden or deleted; while true the IsVisible setter does nothing,
    /// so outside callers cannot show the icon over a hidden parent.
    /// </summary>
    private bool m_isHiddenOnParentHide;


    private IconAnchor m_anchor;
    protected bool m_isOccluded;
    protected bool m_isDeleted;


    public Node ParentNode
    {
        get { return m_parentNodeRef.Node; }
        set
        {
            // The refresh runs only when the icon is visible and the new node resolves, so the
            // icon is placed immediately rather than waiting for the next LateUpdate.
            m_parentNodeRef = value.Reference;
            if (m_isVisible && m_parentNodeRef != null && m_parentNodeRef.Node != null)
            {
                RefreshPosition();
            }
        }
    }

    public Vector3 WorldPosition
    {
        get
        {
            if (m_parentNodeRef != null)
            {
                Vector3 offsetAxis = Vector3.zero;
                switch (m_anchor)
                {
                    case IconAnchor.Top:
                        offsetAxis = m_parentNodeRef.Node.GetExtents().y * m_parentNodeRef.Node.Transform.up;
                        break;
                    case IconAnchor.Center:
                        offsetAxis = Vector3.zero;
                        break;
                    case IconAnchor.Bottom:
                        offsetAxis = -m_parentNodeRef.Node.GetExtents().y * m_parentNodeRef.Node.Transform.up;
                        break;
                }

                // The point is pulled slightly inside the node's extent: with a Y extent of 2 and
                // the Top anchor, it lies 1.98 units along the node's up axis from its center.
                return m_parentNodeRef.Node.GetCenter() + 0.99f * offsetAxis;
            }
            else
            {
                return Vector3.zero;
            }
        }
    }
    public bool IsDeleted
    {
        get { return m_isDeleted; }
        set
        {
            m_isDeleted = value;
            if (m_isDeleted)
            {
                // The icon is hidden before the component is disabled, so the image goes off first
                // and LateUpdate then stops.
                IsVisible = false;
                enabled = false;
            }
            else
            {
                IsVisible = true;
                if (m_isVisible)
                {
                    RefreshPosition();
                }
                enabled = true;
            }
        }
    }
    public virtual bool IsVisible
    {
        get { return m_isVisible; }
        set
        {
            if (!m_isHiddenOnParentHide)
            {
                m_isVisible = value;
                if (!m_isOccluded)
                {
                    // While occluded, only the flag changes; the image stays off until IsOccluded
                    // is cleared.
                    _img.enabled = m_isVisible;
                }
            }
        }
    }
    public virtual bool IsOccluded
    {
        get { return m_isOccluded; }
        set
        {
            m_isOccluded = value;
            if (m_isOccluded)
            {
                _img.enabled = false;
            }
            else
            {
                // Clearing occlusion forces the icon visible by setting m_isVisible to true,
                // whatever it was before, unless the parent-hide lock is active.
                IsVisible = true;
            }
        }
    }
    public IconAnchor Anchor
    {
        get { return m_anchor; }
        set { m_anchor = value; }
    }

    protected virtual void Awake()
    {
        _img = GetComponent<Image>();
        // The icon is moved under the HUD canvas, and its scale is reset to one so the canvas
        // scale does not distort it.
        transform.SetParent(CanvasCameraController.Instance.CanvasRectTransform);
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Returns false and tears the icon down when the parent is lost; callers return early on
    /// false, so later steps never read a null node.
    /// </summary>
    protected bool CheckParent()
    {
        if (m_parentNodeRef == null || m_parentNodeRef.Node == null)
        {
            Logger.Log("Parent node or pickable is undefined, deactivate star icon : " + name + "\n", this);
            if (!m_isDeleted)
            {
                IsDeleted = true;
            }
            enabled = false;
            return false;
        }

        return true;
    }

    protected void RefreshPosition()
    {
        // Only toggles visibility on a change of screen side, which avoids rewriting the Image
        // state every frame.
        if (!CheckParent()) return;

        Vector3 worldPosition = WorldPosition;
        if (LORREDOR.UI.Interface.UIMainController.IsPointOnScreen(worldPosition))
        {
            if (!m_isVisible)
            {
                IsVisible = true;
            }
            LORREDOR.UI.Interface.UIMainController.PositionSpriteOnScreen(transform, worldPosition);
        }
        else
        {
            if (m_isVisible)
            {
                IsVisible = false;
            }
        }
    }

    protected virtual void LateUpdate()
    {
        if (!CheckParent())
        {
            return;
        }

        // The hide branch runs once per hide, guarded by m_isHiddenOnParentHide. A deleted parent
        // soft-deletes the icon; a merely hidden parent only hides it.
        if (m_parentNodeRef.Node.IsVisible == false)
        {
            if (!m_isHiddenOnParentHide)
            {
                if (m_parentNodeRef.Node.IsDeleted)
                {
                    if (!m_isDeleted)
                    {
                        Logger.Log("Delete item icon on parent : " + m_parentNodeRef.Node.m_id + " delete\n", this);
                        IsDeleted = true;
                        // IsDeleted disables the component, so it is enabled again here to keep
                        // LateUpdate running and notice when the parent comes back.
                        enabled = true;

                    }
                }
                else
                {
                    IsVisible = false;
                }
                m_isHiddenOnParentHide = true;
            }
        }
        else if (m_isHiddenOnParentHide)
        {
            // The lock is cleared before calling the setters, because IsVisible ignores writes
            // while it is set.
            m_isHiddenOnParentHide = false;
            if (IsDeleted)
            {
                IsDeleted = false;
            }
            else
            {
                IsVisible = true;
            }
        }

        if (!m_isDeleted)
        {
            RefreshPosition();
        }
    }

    public virtual void Destroy()
    {
        Destroy(gameObject);
    }

}
