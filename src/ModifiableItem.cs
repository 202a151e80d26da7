/*
 * Base for items whose model carries a list of ItemModifier objects edited through an inspector
 * panel and a contextual edit bar. Selection handlers show or hide the bar; its edit action calls
 * EnterModifyMode, which rebuilds the inspector and calls BeginModify to set the flag, switch the
 * manipulation mode and push an undo stack before OnEnterModify. Confirming, cancelling or the
 * inspector's modify toggle end in EndModify, which calls OnExitModify, clears the inspector and
 * pops the undo stack, cancel first undoing all commands. OverrideInspectItem and
 * OverrideInspectObjects let the inspector show another item or arbitrary objects. CloneModel
 * deep-copies the model by an XML round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using UnityEngine;

using LORREDOR.Displayer.Items.Model;
using LORREDOR.Modifier;
using LORREDOR.UI.Interface;

public class ModifiableItem : Item
{
    /// <summary>
    /// Typed view of the model set by Init or CloneModel; each of its modifiers gets this model as
    /// its Model back reference.
    /// </summary>
    protected ModifiableItemModel m_modifiableItemModel = null;

    /// <summary>
    /// True while this item owns the contextual bar; selection handlers flip it together with
    /// ShowContextualBar and HideContextualBar.
    /// </summary>
    protected bool m_isSelected = false;
    /// <summary>
    /// Chooses the InspectableObject constructor: when true the inspector gets modify, confirm and
    /// cancel callbacks, otherwise none.
    /// </summary>
    protected bool m_displayModifyButton = false;
    protected bool m_isInModifyMode = false;

    /// <summary>
    /// Current inspector panel data; null when none is shown, and kept when clearing fails so a
    /// later DestroyInspector tries again.
    /// </summary>
    private InspectableObject m_inspectableObject = null;
    /// <summary>
    /// Set while OverrideInspectItem or OverrideInspectObjects has replaced the inspector content.
    /// </summary>
    private bool m_isInspectorOverriden = false;

    /* PROPERTIES */
    public bool DisplayModifyButton
    {
        get
        {
            return m_displayModifyButton;
        }
        set
        {
            m_displayModifyButton = value;
        }
    }

    public bool IsInModifyMode
    {
        get
        {
            return m_isInModifyMode;
        }
    }

    public bool IsInspectorOverriden
    {
        get
        {
            return m_isInspectorOverriden;
        }
    }

    public override bool CanHaveBlisterBehaviour
    {
        get
        {
            return false;
        }
    }


    /* PUBLIC FUNCTIONS */
    public override void Init(int id, ItemModel itemModel)
    {
        base.Init(id, itemModel);

        m_modifiableItemModel = itemModel as ModifiableItemModel;

        // A model that is not a ModifiableItemModel destroys the item and skips the modifier
        // setup.
        if(m_modifiableItemModel == null)
        {
            Logger.LogError("Unable to init ModifiableItem as data model is undefined!\n");

            DestroySelf(true);

            return;
        }

        List<ItemModifier> modifiers = m_modifiableItemModel.Modifiers;

        // Gives every modifier a back reference to the model it belongs to.
        for(int i = 0; i < modifiers.Count; ++i)
        {
            modifiers[i].Model = m_modifiableItemModel;
        }
    }

    public void EnterModifyMode()
    {
        // Repeated calls while already modifying do nothing; otherwise the old inspector is
        // replaced by one opened in modify state and the bar is hidden before BeginModify.
        if(!m_isInModifyMode)
        {
            DestroyInspector();
            CreateInspector(true);
            HideContextualBar();

            // Reset currentModifiedItem when closing different Modifier
            ManipulationsManager.GetInstance().CurrentModifiedItem = this;

            BeginModify();
        }
    }

    public void ExitModifyMode()
    {
        // Only ends modification that is in progress, so EndModify's undo-stack pop runs once per
        // BeginModify.
        if(m_isInModifyMode)
        {
            EndModify();
        }
    }

    /* SELECTION MANAGEMENT */

    protected override void OnSelect(Node node)
    {
        // Selecting this item shows the bar once; selecting any other node while selected hides
        // it.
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
            m_isSelected = false;

            HideContextualBar();
        }
    }

    protected override void OnSelectionChanged(List<Node> nodes)
    {
        if(m_isSelected)
        {
            // Stays selected only when the selection is exactly this one node; two nodes, no node
            // or another single node deselect it.
            if(nodes.Count != 1 || (nodes.Count == 1 && nodes[0] != (Node)this))
            {
                m_isSelected = false;

                HideContextualBar();
            }
        }
        else if(nodes.Count == 1 && nodes[0] == (Node)this)
        {
            m_isSelected = true;

            ShowContextualBar();
        }
    }

    /* Contextual Bar Bind */
    protected virtual void ShowContextualBar()
    {
        // Binds this item to the library bar with a localized edit label; clicking it calls
        // OnClickEdit.
        UIMainController.Instance.LibraryController.Bind(this, Localizer.GetInstance().Localize("guideline.3d.lib.inspector.edit"), OnClickEdit);
    }

    protected virtual void HideContextualBar()
    {
        UIMainController.Instance.LibraryController.Unbind(this);
    }

    protected virtual void OnClickEdit()
    {
        // EnterModifyMode hides the bar, so it is bound again afterwards.
        EnterModifyMode();
        ShowContextualBar();
    }

    /* INSPECTOR MANAGEMENT */
    protected void CreateInspector(bool enterModify)
    {
        // An existing inspector is reused; either way it is resynchronized with the library
        // controller's panel.
        if(m_inspectableObject == null)
        {
            if(m_displayModifyButton)
            {
                m_inspectableObject = new InspectableObject(m_modifiableItemModel.Modifiers.ToArray(), true, OnModify, OnConfirmModify, OnCancelModify, enterModify);
            }
            else
            {
                m_inspectableObject = new InspectableObject(m_modifiableItemModel.Modifiers.ToArray(), true, null, enterModify);
            }
        }

        UIMainController.Instance.LibraryController.SynchronizeInspector(m_inspectableObject);
    }

    protected void DestroyInspector()
    {
        if(m_inspectableObject != null)
        {
            // When the controller fails to clear the panel the reference is kept, so
            // CreateInspector will reuse that same object.
            bool ok = UIMainController.Instance.LibraryController.ClearInspector(m_inspectableObject);

            if(!ok)
            {
                Logger.LogError("Could not clear inspector from modifiable item : " + m_id + "\n", this);
            }
            else
            {
                m_inspectableObject = null;
            }
        }
    }

    public void OverrideInspectItem(ModifiableItem modifiableItem, bool isOverriden)
    {
        // dirty when switching from a Scale Tool without change to another ScaleTool with default mode on Scale
        DestroyInspector();

        // Modifiable Item only knows its Inspector (UI component), but the Inspector doesn't know its Item.
        // Therefore, there's no way to know whether this is the Modifiable Item that is modifying another object here.
        // Because we don't want to be able to modify an object while the object is being modified by another one,
        // we need to check if the object we want to inspect has modify button : if so, disable it.
        if(modifiableItem != null && modifiableItem.DisplayModifyButton)
        {
            Logger.LogError("OverrideInspectItem forced hide modify button on overriding item as it would override the current modifiable item modify button\n", modifiableItem);
            modifiableItem.DisplayModifyButton = false;
        }

        // Overriding puts the other item into modify mode by hand rather than through its
        // BeginModify: flag set, inspector created in modify state, first modifier and component
        // enabled, then an undo stack pushed. The restore branch reverses these steps and pops the
        // stack, so each override is meant to be followed by one restore with the same item to
        // keep pushes and pops balanced.
        if(isOverriden)
        {
            if(modifiableItem != null)
            {
                modifiableItem.m_isInModifyMode = true;
                modifiableItem.CreateInspector(true);

                List<ItemModifier> modifiers = (modifiableItem.Model as ModifiableItemModel).Modifiers;

                if(modifiers != null && modifiers.Count > 0)
                {
                    modifiers[0].IsEnabled = true;
                }

                modifiableItem.enabled = true;

                // Push on the stack another time.
                CommandManager.GetInstance().PushUndoStack();

                // Only set when an item was given; a null item leaves the flag as it was.
                m_isInspectorOverriden = true;
            }
            else
            {
                Logger.LogError("Trying to override item : " + m_id + " inspector but modifiable item to inspect is undefined\n", this);
            }
        }
        else
        {
            // Restore inspect item (should be called when modifier has been exited).
            if(modifiableItem != null)
            {
                modifiableItem.m_isInModifyMode = false;

                List<ItemModifier> modifiers = (modifiableItem.Model as ModifiableItemModel).Modifiers;

                if(modifiers != null && modifiers.Count > 0)
                {
                    modifiers[0].IsEnabled = false;
                }

                modifiableItem.enabled = false;

                CommandManager.GetInstance().PopUndoStack();

                // Clears the other item's inspector after its modifier and component are disabled.
                modifiableItem.DestroyInspector();
            }
            else
            {
                Logger.LogError("Trying to unoverride item : " + m_id + " inspector but modifiable item to inspect is undefined\n", this);
            }

            // If the modify button hasn't been revealed (mainly when we switch very quickly from transform tool to modify an item),
            // we need to prevent the element under the modify button from being destroyed from parent item
            if(m_isSelected)
            {
                // Rebuilds this item's own inspector, in modify state when this item is still
                // modifying.
                CreateInspector(m_isInModifyMode);
            }

            // Cleared even when the restored item was null.
            m_isInspectorOverriden = false;
        }
    }

    public void OverrideInspectObjects(object[] inspectedObjects, bool isOverriden)
    {
        DestroyInspector();

        if(isOverriden)
        {
            if(inspectedObjects != null)
            {
                // Same constructor choice as CreateInspector, but showing the given objects and
                // opening in modify state only when this item is already modifying.
                if(m_displayModifyButton)
                {
                    m_inspectableObject = new InspectableObject(inspectedObjects, true, OnModify, OnConfirmModify, OnCancelModify, m_isInModifyMode);
                }
                else
                {
                    m_inspectableObject = new InspectableObject(inspectedObjects, true, null, m_isInModifyMode);
                }

                UIMainController.Instance.LibraryController.SynchronizeInspector(m_inspectableObject);

                m_isInspectorOverriden = true;
            }
            else
            {
                Logger.LogError("Trying to override item : " + m_id + " inspector but objects to inspect are undefined\n", this);
            }
        }
        else
        {
            // Should never be called in this context !
            if(m_isSelected)
            {
                // Restoring recreates this item's own inspector when selected; nothing else is
                // undone, since this override only replaced the inspector.
                CreateInspector(m_isInModifyMode);
            }

            m_isInspectorOverriden = false;
        }
    }

    /* ModifiableItem virtual methods */
    protected virtual void OnConfirmModify()
    {
        EndModify();
    }

    protected virtual void OnCancelModify()
    {
        // All commands are undone through the command manager before EndModify pops the stack
        // pushed by BeginModify.
        CommandManager.GetInstance().UndoAll();
        EndModify();
    }

    /* PRIVATE FUNCTIONS */

    private void EndModify()
    {
        // Order: flag cleared, subclass exit hook, inspector removed, bar restored if still
        // selected and not being destroyed, select mode restored, undo stack popped.
        m_isInModifyMode = false;

        OnExitModify();

        DestroyInspector();

        //not sure if needed but to stay safe
        if(m_isSelected && !IsAboutToBeDestroyed)
        {
            ShowContextualBar();
        }

        GuidelineUIManager.GetInstance().SetManipMode(ManipMode.Select);

        // Pops the undo stack pushed in BeginModify.
        CommandManager.GetInstance().PopUndoStack();
    }

    private void BeginModify()
    {
        m_isInModifyMode = true;

        m_manipulationManager.ManipMode = ManipMode.ModifyItem;

        // The undo stack is pushed before the subclass hook runs; EndModify pops it.
        CommandManager.GetInstance().PushUndoStack();

        OnEnterModify();
    }

    private void OnModify(bool modify)
    {
        Logger.Log("OnModify : " + modify + "\n");

        // Toggle from the inspector's modify button: true begins and false ends modification,
        // without the inspector rebuild and bar handling that EnterModifyMode does.
        if(modify)
        {
            BeginModify();
        }
        else
        {
            EndModify();
        }
    }

    /* modify event handlers */
    protected virtual void OnEnterModify(){}

    protected virtual void OnExitModify()
    {
        // Default exit hook returns the UI to scene-edition mode; overrides that call base keep
        // this.
        GuidelineUIManager.GetInstance().SetCurrentMode<SceneEditionUIMode>();
    }

    /* INIT */
    public override void Awake()
    {
        base.Awake();

        // Registers for selection events; OnDestroyComponent removes the OnSelect and
        // OnSelectionChanged callbacks again.
        RegisterToSelectionChangeEvents();
    }

    /* CLONE */
    public override void OnPostClone(Node referenceNode)
    {
        // Re-enables the component on the clone before the base clone step.
        enabled = true;

        base.OnPostClone(referenceNode);
    }

    public override void CloneModel(ItemModel referenceModel)
    {
        ModifiableItemModel modifiableModel = referenceModel as ModifiableItemModel;

        if(modifiableModel != null)
        {
            // Deep copy: the reference model is serialized to XML using its runtime type and read
            // back, so the clone gets new modifier objects rather than the original's.
            try
            {
                // Serialize
                XmlSerializer serialiser = new XmlSerializer(referenceModel.GetType());
                StringWriter writer = new StringWriter();

                serialiser.Serialize(writer, referenceModel);

                StringReader reader = new StringReader(writer.GetStringBuilder().ToString());

                // Deserialize
                m_modifiableItemModel = serialiser.Deserialize(reader) as ModifiableItemModel;
                // The library entry is taken from the reference directly rather than from the
                // deserialized copy.
                m_modifiableItemModel.LibEntry = referenceModel.LibEntry;

                // Work on m_modifier back reference and gizmo control points
                List<ItemModifier> clonedModifiers = m_modifiableItemModel.Modifiers;

                if(clonedModifiers != null && clonedModifiers.Count > 0)
                {
                    // Each cloned modifier is pointed at the cloned model, whose Item is set to
                    // this item, and then given its OnClone step.
                    for(int i = 0; i < clonedModifiers.Count; ++i)
                    {
                        ItemModifier cloneModifier = clonedModifiers[i];
                        m_modifiableItemModel.Item = this;
                        cloneModifier.Model = m_modifiableItemModel;

                        cloneModifier.OnClone();
                    }
                }
            }
            catch (Exception e)
            {
                // Serialization errors are logged and not rethrown.
                Logger.LogError(e.ToString());
            }
        }
        else
        {
            Logger.LogWarning("Cloning model whose type is not ModifiableItemModel\n");
            // A plain ItemModel is wrapped in a new ModifiableItemModel.
            m_modifiableItemModel = new ModifiableItemModel(referenceModel);
        }

        // Both branches then copy from the reference model and install the result as this item's
        // Model.
        m_modifiableItemModel.CopyFrom(referenceModel);

        Model = m_modifiableItemModel;
    }

    protected override void OnDestroyComponent()
    {
        // Unity's object test: skipped when the manager is missing or already destroyed.
        if(m_manipulationManager)
        {
            m_manipulationManager.RemoveOnSelectCallback(OnSelect);
            m_manipulationManager.RemoveOnSelectionChangedCallback(OnSelectionChanged);
        }
    }
}
