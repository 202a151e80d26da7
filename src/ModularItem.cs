using System;

using System.Xml.Serialization;
using System.Collections.Generic;

using LORREDOR.Modifier;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Displayer.Modifier.ModularObject;
using LORREDOR.UI.Interface;

using UnityEngine;
using UnityEngine.Events;
using LORREDOR.Displayer.Items.Model;

/// <summary>
/// Modifiable item driven by its first modifier, a ModularItemModifier. Its controller positions
/// are saved and restored around cloning.
/// </summary>
public class ModularItem : ModifiableItem
{
    /* PRIVATE MEMBERS */
    private ModularItemModifier m_modifier = null;
    private List<Vector3> m_modifierControllerPositions = null;

    private Action<Node> m_onChangeCallback = null;

    public ControlMode ControlMode
    {
        get
        {
            if(m_modifier != null)
            {
                return m_modifier.ControlMode;
            }

            Logger.LogError("ModularItem modifier is undefined\n");

            // Without a modifier, the getter reports MeasurementDrawing, the same mode OnLoaded
            // starts with.
            return ControlMode.MeasurementDrawing;
        }

        set
        {
            if(m_modifier != null)
            {
                m_modifier.ControlMode = value;
            }
            else
            {
                Logger.LogError("ModularItem modifier is undefined\n");
            }
        }
    }

    /* UNITY */
    public override void Start()
    {
        base.Start();

        if(!InitModifier())
        {
            DestroySelf(true);
        }

        IsScalable = false;
    }

    private bool InitModifier()
    {
        if(m_modifiableItemModel != null)
        {
            if(m_modifiableItemModel.Modifiers.Count > 0) m_modifier = m_modifiableItemModel.Modifiers[0] as ModularItemModifier;

            if(m_modifier == null)
            {
                Logger.LogError("Unable to find ModularItemModifier. Modifier count : " + m_modifiableItemModel.Modifiers.Count + "\n");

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

    /* MODIFIABLE ITEM FUNCTIONS */
    protected override void OnEnterModify()
    {
        base.OnEnterModify();

        m_modifier.IsEnabled = true;
        enabled = true;
    }

    protected override void OnExitModify()
    {
        base.OnExitModify();

        m_modifier.IsEnabled = false;
        enabled = false;
    }

    /// <summary>
    /// This item shows no contextual edit bar, so both bar hooks are empty.
    /// </summary>
    protected override void ShowContextualBar(){}

    protected override void HideContextualBar(){}

    public override void OnLoaded(bool success)
    {
        if(m_modifier != null)
        {
            m_modifier.Init(OnModifierChange, ControlMode.MeasurementDrawing);

            UpdateBoundsFull();
        }

        base.OnLoaded(success);
    }

    /* CLONE FUNCTIONS */
    public override void OnPreClone()
    {
        base.OnPreClone();

        ResetControllers();
    }

    /* Following behavior seems to be necessary :
     * - The Controllers of the Opened-In-Modify ModularItem should not be updated when cloned.
     *   Indeed, when cloning a ModularItem in this case, we want the clone to overlap the original item,
     *   while the original item must remain overlapped on the original catalog item.
     * - The MeasurementControllers in general must not be updated when the item is cloned :
     *   when the user clones an item that is not in modify mode, as the clone need his Controllers
     *   to be overlapped on the catalog item.
     */

    private void ResetControllers()
    {
        // World positions are stored one per controller, in list order. RestoreControllers indexes
        // them by that order and needs at least as many saved positions as there are controllers.
        m_modifierControllerPositions = new List<Vector3>();

        List<Controller> controllers = m_modifier.Controllers;

        if(controllers != null && controllers.Count > 0)
        {
            for(int i = 0; i < controllers.Count; ++i)
            {
                m_modifierControllerPositions.Add(controllers[i].Transform.position);
            }
        }

        m_modifier.Reset();
    }

    private void RestoreControllers()
    {
        if(m_modifierControllerPositions != null)
        {
            List<Controller> controllers = m_modifier.Controllers;
            for(int i = 0; i < controllers.Count; ++i)
            {
                controllers[i].Set(null, m_modifierControllerPositions[i]);
            }
        }

        // Cleared so that a second restore without a new save does nothing.
        m_modifierControllerPositions = null;
    }

    public override void OnPostClone(Node referenceNode)
    {
        ModularItem baseModular = referenceNode as ModularItem;

        if(baseModular != null)
        {
            baseModular.RestoreControllers();
        }

        // Base Clone work on Modifiers so we need to restore Controllers before.
        // And here we reset the new Modifiers.
        if(baseModular != null)
        {
            base.OnPostClone(referenceNode);
        }

        // The source is saved and reset again while this clone's modifier is re-initialised, then
        // restored at the end.
        baseModular.ResetControllers();

        // Modifier need reinit but keep controller state from clone
        if(InitModifier())
        {
            // Keeps the control mode the cloned modifier already holds instead of the
            // MeasurementDrawing mode used in OnLoaded.
            m_modifier.Init(this.OnModifierChange, m_modifier.ControlMode);
        }

        if(baseModular != null)
        {
            baseModular.RestoreControllers();
        }
    }

    public void AddOnChangeCallback(Action<Node> callback)
    {
        // Callbacks are combined into one multicast delegate. Adding the same one twice invokes it
        // twice, and each removal drops a single occurrence.
        if(m_onChangeCallback != null)
        {
            m_onChangeCallback += callback;
        }
        else
        {
            m_onChangeCallback = callback;
        }
    }

    public void RemoveOnChangeCallback(Action<Node> callback)
    {
        if(m_onChangeCallback != null)
        {
            m_onChangeCallback -= callback;
        }
    }

    private void OnModifierChange()
    {
        if(m_onChangeCallback != null) m_onChangeCallback(this);
    }
}
