/*
 * Tracks the registered HUD item icons and, each frame, casts rays from the camera to a few of
 * them to decide whether scene geometry hides them. Icons are tested round robin, so the per-frame
 * cost is bounded by m_maxUpdatedStarItemIconsPerFrame rather than by the icon count. Subclasses
 * create the icons and call RegisterItemIcon and UnregisterItemIcon. ShowIcons switches every icon
 * on or off at once, and Update skips all tests while icons are hidden.
 */
using System.Collections.Generic;
using LORREDOR;
using UnityEngine;

public class HUDItemIconsController : MonoBehaviour
{
    public LayerMask m_rayCastLayers;
    /// <summary>
    /// With 5 icons and a value of 1, each icon is tested once every 5 frames.
    /// </summary>
    public int m_maxUpdatedStarItemIconsPerFrame = 1;
    protected Transform m_cameraTransform;
    protected CollisionManager m_collisionManager;

    List<HUDItemIcon> m_itemIcons;
    /// <summary>
    /// Round-robin cursor; it is wrapped to zero when it passes the end, which also covers icons
    /// removed since the previous frame.
    /// </summary>
    int m_starItemIconToUpdateIndex;
    bool m_showItemIcons = true;


    public bool AllIconsEnabled { set
    {
        if (m_itemIcons != null && m_itemIcons.Count > 0)
        {
            for (int i = 0; i < m_itemIcons.Count; i++)
            {
                // Toggles the components rather than their images, which stops each icon's
                // LateUpdate tracking.
                m_itemIcons[i].enabled = value;
            }
        }
    } }

    public bool ShowIcons
    {
        get { return m_showItemIcons; }
        set
        {
            m_showItemIcons = value;
            for (int i = 0; i < m_itemIcons.Count; i++)
            {
                var itemIcon = m_itemIcons[i];
                itemIcon.IsVisible = m_showItemIcons;
                // Showing clears occlusion, and the IsOccluded setter then re-shows the image;
                // hiding marks every icon occluded, which turns its image off.
                itemIcon.IsOccluded = !m_showItemIcons;
            }
        }
    }

    public List<HUDItemIcon> GetAllIcons()
    {
        return m_itemIcons;
    }

    protected virtual void Awake()
    {
        m_itemIcons = new List<HUDItemIcon>();
    }

    protected virtual void Start()
    {
        m_collisionManager = CollisionManager.GetInstance();
        m_cameraTransform = CameraController.Main.transform;

        // The controller disables itself when the collision manager or the camera is missing, so
        // Update never runs without them.
        enabled = m_collisionManager != null && m_cameraTransform != null;
    }

    protected virtual void Update()
    {
        if (!m_showItemIcons)
        {
            return;
        }

        if (m_itemIcons.Count > 0)
        {
            for (var iterationCount = 0; iterationCount < m_maxUpdatedStarItemIconsPerFrame; iterationCount++)
            {
                // Guards against the list being emptied mid-loop, such as by a callback during a
                // raycast.
                if (m_itemIcons.Count == 0)
                {
                    return;
                }
                if (m_starItemIconToUpdateIndex >= m_itemIcons.Count)
                {
                    m_starItemIconToUpdateIndex = 0;
                }
                CustomRaycastHit hitInfos;

                HUDItemIcon itemIcon = m_itemIcons[m_starItemIconToUpdateIndex];
                if (!itemIcon.IsDeleted && itemIcon.IsVisible)
                {
                    if (itemIcon.ParentNode != null)
                    {
                        Vector3 itemIconPosition = itemIcon.WorldPosition;
                        Vector3 toItemIcon = itemIconPosition - m_cameraTransform.position;
                        var itemIconDistance = toItemIcon.magnitude;
                        // The direction is normalized by dividing by the distance that was already
                        // computed.
                        var ray = new Ray {origin = m_cameraTransform.position, direction = toItemIcon / itemIconDistance};
                        if (m_collisionManager.RayCast(ray, out hitInfos, Mathf.Infinity, m_rayCastLayers, false))
                        {
                            Pickable pickable = hitInfos.collider.GetComponent<Pickable>();
                            if (pickable != null)
                            {
                                // The icon stays shown when the first hit belongs to its own
                                // parent's hierarchy or lies beyond the icon. It becomes occluded
                                // only when a pickable outside that hierarchy is closer than the
                                // icon. A hit without a Pickable leaves the state unchanged.
                                bool isOccluded = itemIcon.ParentNode.IsInHierarchy(pickable.Node);
                                if (!isOccluded && itemIconDistance < hitInfos.distance)
                                {
                                    isOccluded = true;
                                }
                                if (itemIcon.IsOccluded == isOccluded)
                                {
                                    itemIcon.IsOccluded = !isOccluded;
                                }
                            }
                        }
                        else
                        {
                            if (itemIcon.IsOccluded)
                            {
                                // Nothing was hit along the ray, so the icon is treated as
                                // unobstructed.
                                itemIcon.IsOccluded = false;
                            }
                        }
                    }
                }

                m_starItemIconToUpdateIndex++;
            }
        }
    }

    public void RegisterItemIcon(HUDItemIcon itemIcon)
    {
        // Duplicates are refused and logged, so Update never tests the same icon twice in one
        // pass.
        if (!m_itemIcons.Contains(itemIcon))
        {
            m_itemIcons.Add(itemIcon);
        }
        else
        {
            Logger.LogError("Item icon is already registered\n");
        }
    }

    public void UnregisterItemIcon(HUDItemIcon itemIcon)
    {
        if (m_itemIcons.Contains(itemIcon))
        {
            m_itemIcons.Remove(itemIcon);
        }
        else
        {
            Logger.LogError("Item icon is not registered\n");
        }
    }
}
