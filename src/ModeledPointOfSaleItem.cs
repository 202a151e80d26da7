/*
 * Runs a point-of-sale item whose geometry is driven by the first modifier in its model, which
 * must be a ModeledPointOfSaleModifier. Start looks up that modifier, builds an empty "root" child
 * as the asset transform and calls OnLoaded, which initialises the modifier and then disables the
 * component. Entering modify mode re-enables the component so Update forwards each frame to the
 * modifier, and registers the store-component import callback. Exiting disables both, unregisters
 * the callback and destroys the item if no outline is left. Selection handlers treat this item and
 * its model's composite root node as the same selection.
 */
using UnityEngine;
using System.Collections.Generic;

using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Modifier;

using LORREDOR.UI.Interface;

public class ModeledPointOfSaleItem : ModifiableItem
{
    /// <summary>
    /// Cached from Modifiers[0] by InitModifier. AddPosTemplate, DrawOutline, DeleteSelection and
    /// the modify handlers call it directly, while IsVisible, AssetLocalScale, OnLoaded and
    /// OnSetSelectTool check it for null first.
    /// </summary>
    private ModeledPointOfSaleModifier m_modifier;

    public override void Start()
    {
        base.Start();

        // InitModifier logs and returns false when the model or a ModeledPointOfSaleModifier is
        // missing, and the item is then destroyed.
        if(!InitModifier())
        {
            DestroySelf(true);
        }

        IsScalable = false;
        DisplayModifyButton = true;

        // An empty child at the item's origin with identity rotation becomes the asset transform;
        // OnPostClone finds the copy a clone inherits by this exact name.
        GameObject root = new GameObject("root");
        Transform rootTransform = root.transform;

        rootTransform.parent = m_transform;
        rootTransform.localPosition = Vector3.zero;
        rootTransform.localRotation = Quaternion.identity;

        AssetTransform = rootTransform;

        // Signals load completion right away, which initialises the modifier and leaves the
        // component disabled until modify mode starts.
        OnLoaded(true);
    }

    private bool InitModifier()
    {
        if(m_modifiableItemModel != null)
        {
            // Only the first modifier is considered; the as cast yields null for any other type,
            // which falls into the error branch.
            if(m_modifiableItemModel.Modifiers.Count > 0) m_modifier = m_modifiableItemModel.Modifiers[0] as ModeledPointOfSaleModifier;

            if(m_modifier == null)
            {
                Logger.LogError("Unable to find ModelablePointOfSaleModifier. Modifier count : " + m_modifiableItemModel.Modifiers.Count + "\n");

                return false;
            }
        }
        else
        {
            Logger.LogError("ModifiableItemModel is undefined!\n");

            return false;
        }

        return true;
    }

    /// <summary>
    /// Runs only while enabled; when the modifier is missing or disabled the component turns itself
    /// off, stopping these per-frame calls until OnEnterModify enables it again.
    /// </summary>
    private void Update()
    {
        if(m_modifier != null && m_modifier.IsEnabled)
        {
            m_modifier.Update();
        }
        else
        {
            enabled = false;
        }
    }

    public void AddPosTemplate()
    {
        // add a square outline to modify at min scale
        List<Vector3> points = new List<Vector3>();

        // Corners at ±2.5 on X and Z with Y at 0 give a 5 by 5 square centred on the item origin.
        points.Add(new Vector3(-2.5f, 0.0f, -2.5f));
        points.Add(new Vector3( 2.5f, 0.0f, -2.5f));
        points.Add(new Vector3( 2.5f, 0.0f,  2.5f));
        points.Add(new Vector3(-2.5f, 0.0f,  2.5f));

        m_modifier.AddOutline(points);
    }

    public void DrawOutline()
    {
        // The pivot is recalculated after drawing, so it follows the outline just drawn.
        m_modifier.DrawOutline();
        m_modifier.RecalculateItemPivot();
    }

    public void DeleteSelection()
    {
        m_modifier.DeleteSelection();
    }

    /* MODIFIABLE ITEM FUNCTIONS */

    protected override void OnEnterModify()
    {
        Logger.Log("ModeledPointOfSaleItem : " + m_id + " OnEnterModify\n", this);

        ShowContextualBar();
        // Switches the UI to the modeled point-of-sale mode before the modifier is enabled.
        GuidelineUIManager.GetInstance().SetCurrentMode<ModeledPosUIMode>();

        // Enabling the component lets Update forward frames to the modifier.
        enabled = true;
        m_modifier.IsEnabled = true;
        m_isSelected = true;

        // While in modify mode, picking a store component to import starts a wall opening on the
        // modifier with that component's external id; OnExitModify clears this callback.
        GuidelineUIManager.GetInstance().OnSelectStoreComponentToImportCallback = OnSelectStoreComponentToImport;
    }

    protected override void OnClickEdit()
    {
        base.OnClickEdit();
        ActivityLogger.Instance.Log("floorPlanMode_button_edit", true);
    }

    protected override void OnExitModify()
    {
        Logger.Log("ModeledPointOfSaleItem : " + m_id + " OnExitModify\n", this);

        enabled = false;
        m_modifier.IsEnabled = false;
        m_isSelected = false;

        // Flags are cleared first; an item left with no control outline then warns the user,
        // removes its inspector, contextual bar and selection entry and destroys itself. The
        // callback reset and base call below still run in that case.
        if(m_modifier.ControlOutlines.Count == 0)
        {
            Logger.LogError("There should be at least one outline in the modeled POS item. Destroying item\n");
            NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "guideline.3d.notification.posEdition.posDestroy", 3.0f), NotificationSkin.Basic, true, -1);

            DestroyInspector();
            HideContextualBar();
            ManipulationsManager.GetInstance().RemoveFromSelection(this);
            DestroySelf(true);
        }

        GuidelineUIManager.GetInstance().OnSelectStoreComponentToImportCallback = null;

        base.OnExitModify();
    }

    protected override void OnConfirmModify()
    {
        ActivityLogger.Instance.Log("floorPlanMode_button_apply", true);

        base.OnConfirmModify();
    }

    protected override void OnCancelModify()
    {
        ActivityLogger.Instance.Log("floorPlanMode_button_cancel", true);

        base.OnCancelModify();
    }

    /* SELECTABLE FUNCTIONS */
    public override void OnLoaded(bool success)
    {
        // Modifier and bounds are set up only when InitModifier found the modifier.
        if(m_modifier != null)
        {
            m_modifier.Init();
            UpdateBoundsFull();
        }

        base.OnLoaded(success);

        // Left disabled after loading so Update does nothing until modify mode starts.
        enabled = false;
    }

    protected override void OnSelect(Node node)
    {
        if(node == (Node)this)
        {
            if(!m_isSelected)
            {
                m_isSelected = true;
                ShowContextualBar();
            }
        }
        else if(m_isSelected)
        {
            // Another node was selected: the item keeps its selection only when the manipulation
            // manager's first selected node is its model's composite root; an empty selection
            // deselects it.
            if(ModeledPointOfSaleItem.m_manipulationManager.SelectedNodes.Count == 0
            || Model.CompositeRootNode != ModeledPointOfSaleItem.m_manipulationManager.SelectedNodes[0])
            {
                m_isSelected = false;
                HideContextualBar();
            }
        }
    }

    protected override void OnSelectionChanged(List<Node> nodes)
    {
        // Exactly one selected node that is this item or its model's composite root keeps or gains
        // the selection and shows the bar; any other selection, including empty or several nodes,
        // drops it.
        if(m_isSelected)
        {
            if(nodes.Count == 1)
            {
                Node node = nodes[0];

                if(node != (Node)this && node != Model.CompositeRootNode)
                {
                    m_isSelected = false;
                    HideContextualBar();
                }
            }
            else
            {
                m_isSelected = false;
                HideContextualBar();
            }
        }
        else if(nodes.Count == 1)
        {
            Node node = nodes[0];

            if(node == (Node)this || node == Model.CompositeRootNode)
            {
                m_isSelected = true;
                ShowContextualBar();
            }
        }
    }

    private void OnSelectStoreComponentToImport(string itemExtId)
    {
        m_modifier.BeginAddWallOpening(itemExtId);
    }

    /* CLONE FUNCTIONS */
    public override void OnPostClone(Node referenceNode)
    {
        // Scans the children for the first one named "root", as created in Start, and destroys
        // only that one before the base clone step runs.
        if(m_transform.childCount > 0)
        {
            for(int childIdx = 0; childIdx < m_transform.childCount; ++childIdx)
            {
                Transform childTransform = m_transform.GetChild(childIdx);

                if(childTransform.name == "root")
                {
                    Destroy(childTransform.gameObject);
                    // We need to remove asset container here as Destroy is not instantaneous
                    break;
                }
            }
        }

        base.OnPostClone(referenceNode);
    }

    /* ITEM OVERRIDE */
    public override bool IsVisible
    {
        get
        {
            return base.IsVisible;
        }
        set
        {
            base.IsVisible = value;

            // Visibility changes are also forwarded to the modifier when it exists.
            if(m_modifier != null) m_modifier.OnSetItemVisibility(value);
        }
    }

	public override Vector3 AssetLocalScale
    {
        get
        {
            return base.AssetLocalScale;
        }
        set
        {
            // The base setter is not called; the scale goes to the modifier alone, and with no
            // modifier it is dropped with an error.
            if(m_modifier != null)
            {
                 m_modifier.OnSetItemScale(value);
            }
            else
            {
                Logger.LogError("Unable to set item scale as ModeledPointOfSaleModifier is undefined\n");
            }
        }
    }

    /* Togle select tool */
    public void OnSetSelectTool()
    {
        // Returns the modifier to its default mode; ignored when no modifier was found.
        if(m_modifier != null) m_modifier.SetDefaultMode();
    }
}
