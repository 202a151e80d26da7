/*
 * Single-instance controller that creates, tracks and removes star icons over nodes. Each icon's
 * id is stored in an IdPool for lookup. Unstarring only soft-deletes an icon, so starring the node
 * again revives the same icon and id. On selection, it tells the guideline UI whether the selected
 * node is starred.
 */
using System.Collections.Generic;
using LORREDOR;
using UnityEngine;

public class HUDStarItemIconsController : HUDItemIconsController
{
    public GameObject m_starItemIconPrefab;

    static HUDStarItemIconsController m_instance;
    IdPool<HUDStarItemIcon> m_starIcons;

    public static HUDStarItemIconsController Instance
    {
        get { return m_instance; }
    }

    public int MaxStarItemInternalId
    {
        get { return m_starIcons.MaxAllocatedId; }
        set { m_starIcons.MaxAllocatedId = value; }
    }

    public List<HUDStarItemIcon> GetAllStarIcons()
    {
        return m_starIcons.GetAllObjects();
    }

    public HUDStarItemIcon GetStarIcon(int id)
    {
        return m_starIcons.GetObjectById(id);
    }

    protected override void Awake()
    {
        // base.Awake runs before the duplicate check, so even a duplicate builds its list before
        // its component is destroyed.
        base.Awake();
        if (m_instance != null)
        {
            Logger.LogError("There should be only one HUDStarItemsController!\n");
            Destroy(this);
            return;
        }
        m_instance = this;
        m_starIcons = new IdPool<HUDStarItemIcon>();
    }

    protected override void Start()
    {
        base.Start();

        if (ManipulationsManager.GetInstance() != null)
        {
            ManipulationsManager.GetInstance().AddOnSelectCallback(OnSelect);
        }
        m_cameraTransform = CameraController.Main.transform;
    }

    public HUDStarItemIcon CreateIcon(Node parentNode)
    {
        return CreateIcon(-1, parentNode);
    }

    public HUDStarItemIcon CreateIcon(int id, Node parentNode)
    {
        if (parentNode == null || parentNode.IsAboutToBeDestroyed)
        {
            Logger.LogError("Unable to make star item as is is undefined or destroyed!\n");
            return null;
        }

        GameObject icon = Instantiate(m_starItemIconPrefab);
        icon.name = "starIcon_" + parentNode.m_id;
        HUDStarItemIcon itemIcon = icon.GetComponent<HUDStarItemIcon>();

        if (id >= 0)
        {
            itemIcon.Id = id;

            // A requested id that the pool refuses falls back to a freshly allocated one, so the
            // icon is always pooled, though possibly under a different id.
            if (!m_starIcons.AddObject(id, itemIcon))
            {
                itemIcon.Id = m_starIcons.AddObject(itemIcon);
            }
        }
        else
        {
            itemIcon.Id = m_starIcons.AddObject(itemIcon);
        }

        // Registered before its parent is assigned; the ParentNode setter then places the icon on
        // screen right away.
        RegisterItemIcon(itemIcon);
        itemIcon.ParentNode = parentNode;
        return itemIcon;
    }

    public void DestroyIcon(HUDStarItemIcon starItemIcon)
    {
        // Removes the icon from the pool and the base list before destroying its GameObject.
        m_starIcons.RemoveObject(starItemIcon.Id);
        UnregisterItemIcon(starItemIcon);
        starItemIcon.Destroy();
    }

    bool IsStarNode(Node node)
    {
        return GetNodeStarIcon(node, false) != null;
    }

    public HUDStarItemIcon GetNodeStarIcon(Node node, bool returnDeleted)
    {
        // A linear scan matching on the node's m_id; with returnDeleted false, soft-deleted icons
        // are skipped.
        List<HUDStarItemIcon> allIcons = m_starIcons.GetAllObjects();
        for (int i = 0; i < allIcons.Count; i++)
        {
            HUDStarItemIcon itemIcon = allIcons[i];
            if (returnDeleted || !itemIcon.IsDeleted)
            {
                if (itemIcon.ParentNode != null && itemIcon.ParentNode.m_id == node.m_id)
                {
                    return itemIcon;
                }
            }
        }
        return null;
    }

    void OnSelect(Node node)
    {
        // A null node or a negative id counts as not starred.
        if (node != null && node.m_id >= 0 && IsStarNode(node))
        {
            GuidelineUIManager.GetInstance().OverrideStarifyToggleState = true;
        }
        else
        {
            GuidelineUIManager.GetInstance().OverrideStarifyToggleState = false;
        }
    }

    public bool StarifyNode(Node node, bool starify)
    {
        if (node != null && node.m_id >= 0)
        {
            // Deleted icons are included so they can be revived rather than duplicated.
            var starIcon = GetNodeStarIcon(node,true);
            if (starify)
            {
                if (starIcon == null)
                {
                    CreateIcon(node);
                    return true;
                }
                else if (starIcon.IsDeleted)
                {
                    starIcon.IsDeleted = false;
                    return true;
                }
            }
            else
            {
                if (starIcon != null)
                {
                    starIcon.IsDeleted = true;
                    return true;
                }
            }
        }
        // Returns false when the node is invalid or already in the requested state.
        return false;
    }
}
