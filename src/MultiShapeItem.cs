/*
 * Shows an item whose look depends on how it is placed, with shapes such as Laid, Hanging and
 * Mannequin, each having its own variants in VisualRepresentation. The model stores the current
 * shape and a chosen variant id per shape. SetVariant applies a shape through a fallback chain,
 * writes back what was actually shown, handles skin transfer onto mannequins, refreshes bounds and
 * sets the model's drop snap type. Drop callbacks pick the shape from the kind of snap, OnLoaded
 * and OnPostClone reapply the stored shape, and variant cycling keeps the model and skin transfer
 * in sync. Registered callbacks fire when the shape changes.
 */
using System.Xml.Serialization;
using UnityEngine;
using System;
using LORREDOR.Displayer.Items.Model;

// Inform Unity that MultiShapeItems must be attachable with a Scriptable file.
[AddComponentMenu("LORREDOR/Displayer/Scene/Items/MultishapeItem")]
public class MultiShapeItem : Item
{
    /// <summary>
    /// Typed view of Model set by Init or CloneModel.
    /// </summary>
    LORREDOR.Displayer.Items.Model.MultiShapeItemModel _multiShapeItemModel;

    SkinTransfer _skinTransfer;
    /// <summary>
    /// Tracks whether a skin is currently transferred; the SkinTransfer component stays after
    /// Reset, so its presence alone doesn't say so.
    /// </summary>
    bool _skinTransferExists;

    Action<MultiShapeItem> _onShapeChangedCallback;


    public ShapeType CurrentShape
    {
        get { return _multiShapeItemModel.Shape; }
    }

    public string CurrentVariantId
    {
        get { return CurrentVariantIdForShape(CurrentShape); }
    }

    string CurrentVariantIdForShape(ShapeType shape)
    {
        // Reads the stored variant id for a shape from the model's per-shape table.
        return _multiShapeItemModel.VariantIdByShape[shape];
    }

    public bool HasAVariantForShape(ShapeType shape)
    {
        // True when the visual representation has at least one variant of that shape.
        return VisualRepresentation.VariantCountForShape(shape) > 0;
    }

    public SkinTransfer SkinTransfer
    {
        get { return _skinTransfer; }
    }

    public void AddOnShapeChangedCallback(Action<MultiShapeItem> callback)
    {
        if (_onShapeChangedCallback != null)
        {
            // Combines into one multicast delegate; removing subtracts from it.
            _onShapeChangedCallback += callback;
        }
        else
        {
            _onShapeChangedCallback = callback;
        }
    }

    public void RemoveOnShapeChangedCallback(Action<MultiShapeItem> callback)
    {
        if (_onShapeChangedCallback != null)
        {
            _onShapeChangedCallback -= callback;
        }
    }


    public override void Init(int id, ItemModel itemModel)
    {
        base.Init(id, itemModel);

        _multiShapeItemModel = itemModel as LORREDOR.Displayer.Items.Model.MultiShapeItemModel;

        // A model of another type destroys the item.
        if (_multiShapeItemModel == null)
        {
            Logger.LogError("Unable to init MultiShapeItem as data model is undefined!\n");

            DestroySelf(true);

            return;
        }
    }

    public override bool CanHaveBlisterBehaviour
    {
        // we only want to have a blister behaviour when no hanger variant exists.
        get { return HasAVariantForShape(ShapeType.Hanging) == false; }
    }

    //UNITY
    public override void OnLoaded(bool success)
    {
        if (VisualRepresentation == null)
        {
            // Without a visual representation the item reports a failed load to the base and
            // destroys itself.
            Logger.LogError("MultiShapeItem : " + m_id + " variant is null" + " (external id " + ((IElement)Model.LibEntry.CatalogItem).Id + ")\n");
            base.OnLoaded(false);
            DestroySelf(true);
            return;
        }

        // Reapplies the model's stored shape and variant, with the parent node as receiver for a
        // possible skin transfer.
        SetVariant(CurrentShape, Parent, CurrentVariantId);

        base.OnLoaded(success);
    }

    public void SetVariant(ShapeType shape, Node receiver, string variantId)
    {
        ShapeType previousShape = CurrentShape;

        // Fallbacks in order: the requested variant of the requested shape, that shape's default,
        // the previous shape with its current id, the previous shape's default, then the default
        // of each other shape in enum order until one works. The two previous-shape steps are
        // skipped when the shape doesn't change. For example a Hanging request whose id isn't
        // found but whose default exists ends on the Hanging default.
        if (!VisualRepresentation.Set(shape, variantId))
        {
            if(!VisualRepresentation.SetDefault(shape))
            {
                // CurrentVariantId still reads the previous shape here, since the model is only
                // updated after the chain.
                if(previousShape == shape || !VisualRepresentation.Set(previousShape, CurrentVariantId))
                {
                    if(previousShape == shape || !VisualRepresentation.SetDefault(previousShape))
                    {
                        foreach (var currentShape in (ShapeType[])Enum.GetValues(typeof(ShapeType)))
                        {
                            if (currentShape != shape && currentShape != previousShape)
                            {
                                if(VisualRepresentation.SetDefault(currentShape))
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        // The model records what the representation actually ended on, which may differ from the
        // request.
        _multiShapeItemModel.SetVariant(VisualRepresentation.CurrentShape, VisualRepresentation.CurrentVariant.Id);

        TrySkinTransfer(receiver);

        RefreshVisibility();
        VisualRepresentation.CurrentVariant.Pickables[0].RefreshBounds();
        UpdateBoundsFull();

        // CurrentShape now reads the recorded shape: Laid uses default snapping, Hanging axis
        // snapping and Mannequin pivot snapping; the type is only written when it differs.
        switch (CurrentShape)
        {
            case ShapeType.Laid:
                if (Model.DropSnapType != DropSnapType.Default) Model.DropSnapType = DropSnapType.Default;
                break;

            case ShapeType.Hanging:
                if (Model.DropSnapType != DropSnapType.Axis) Model.DropSnapType = DropSnapType.Axis;
                break;

            case ShapeType.Mannequin:
                if (Model.DropSnapType != DropSnapType.Pivot) Model.DropSnapType = DropSnapType.Pivot;
                break;
        }

        // Listeners are told only when the final shape differs from the one before the call.
        if (CurrentShape != previousShape && _onShapeChangedCallback != null) _onShapeChangedCallback(this);

    }

    void TrySkinTransfer(Node receiver)
    {
        AnimatedItem mannequinItem = receiver as AnimatedItem;

        // Transfers only when the shape is Mannequin and the receiver is an AnimatedItem whose
        // current variant is a mannequin; otherwise any earlier transfer is reset.
        if (CurrentShape == ShapeType.Mannequin && mannequinItem != null && mannequinItem.VisualRepresentation.CurrentVariant.IsMannequin)
        {
            // The SkinTransfer component is added once and reused for later transfers.
            if (!_skinTransfer) _skinTransfer = gameObject.AddComponent<SkinTransfer>();

            _skinTransfer.TransferSkin(mannequinItem, VisualRepresentation.CurrentVariant.Pickables[0].gameObject);
            _skinTransferExists = true;
        }
        else if(_skinTransferExists)
        {
            _skinTransfer.Reset(true);
            _skinTransferExists = false;
        }
    }

    public override bool IsDeleted
    {
        get { return base.IsDeleted; }

        set
        {
            base.IsDeleted = value;

            if(_skinTransferExists && _skinTransfer)
            {
                // A deleted item turns occlusion off, a restored one turns it back on.
                _skinTransfer.RefreshOcclusion(!value);
            }
        }
    }

    public override bool IsVisible
    {
        get { return base.IsVisible; }

        set
        {
            bool isVisibleBeforeSet = IsVisible;

            base.IsVisible = value;

            // Compared against the value after the base setter, so occlusion is refreshed only on
            // an actual change.
            if(isVisibleBeforeSet != IsVisible && _skinTransferExists && _skinTransfer)
            {
                _skinTransfer.RefreshOcclusion(value);
            }
        }
    }

    public override void OnDropPivotSnap(Node receiver)
    {
        base.OnDropPivotSnap(receiver);

        bool isMannequin = false;
        Item receiveritem = receiver as Item;
        
        // The receiver counts as a mannequin when it is an Item with a library entry and a visual
        // representation whose current variant is a mannequin.
        if (receiveritem != null &&
            receiveritem.Model.LibEntry != null &&
            receiveritem.VisualRepresentation != null &&
            receiveritem.VisualRepresentation.CurrentVariant.IsMannequin)
        {
            isMannequin = true;
        }

        if (isMannequin)
        {
            // Reapplies the Mannequin shape when not already in it, when an AnimatedItem receiver
            // has no transfer yet, or when the transfer belongs to another mannequin id; moving
            // from one mannequin to another thus re-runs SetVariant so the skin follows.
            if (CurrentShape != ShapeType.Mannequin || (receiver is AnimatedItem && !_skinTransferExists) || (_skinTransferExists && _skinTransfer.CurrentMannequinId != receiver.m_id))
            {
                SetVariant(ShapeType.Mannequin, receiver, CurrentVariantIdForShape(ShapeType.Mannequin));
            }
        }
        else if (CurrentShape != ShapeType.Laid)
        {
            // A pivot snap onto anything else lays the item down.
            SetVariant(ShapeType.Laid, receiver, CurrentVariantIdForShape(ShapeType.Laid));
        }

    }

    public override void OnDropHangerPivotSnap(Node receiver)
    {
        base.OnDropHangerPivotSnap(receiver);

        // Hanger pivot, axis and top-edge snaps all switch to Hanging; vertex snaps and plain
        // drops switch to Laid.
        if (CurrentShape != ShapeType.Hanging) SetVariant(ShapeType.Hanging, receiver, CurrentVariantIdForShape(ShapeType.Hanging));
    }

    public override void OnDropAxisSnap(Node receiver)
    {
        base.OnDropAxisSnap(receiver);

        if (CurrentShape != ShapeType.Hanging) SetVariant(ShapeType.Hanging, receiver, CurrentVariantIdForShape(ShapeType.Hanging));
    }

    public override void OnDropTopEdgeSnap(Node receiver)
    {
        base.OnDropTopEdgeSnap(receiver);

        if (CurrentShape != ShapeType.Hanging) SetVariant(ShapeType.Hanging, receiver, CurrentVariantIdForShape(ShapeType.Hanging));
    }

    public override void OnDropVertexSnap(Node receiver)
    {
        base.OnDropVertexSnap(receiver);

        if (CurrentShape != ShapeType.Laid) SetVariant(ShapeType.Laid, receiver, CurrentVariantIdForShape(ShapeType.Laid));
    }

    public override void OnDrop(Node receiver)
    {
        base.OnDrop(receiver);

        if (CurrentShape != ShapeType.Laid) SetVariant(ShapeType.Laid, receiver, CurrentVariantIdForShape(ShapeType.Laid));
    }

    // CLONE
    public override void CloneModel(ItemModel referenceModel)
    {
        // Builds a new model from the reference with its copy constructor; any other model type is
        // wrapped with the base constructor after a warning.
        MultiShapeItemModel referenceMultiShapeModel = referenceModel as MultiShapeItemModel;

        if (referenceMultiShapeModel != null)
        {
            _multiShapeItemModel = new MultiShapeItemModel(referenceMultiShapeModel);
        }
        else
        {
            Logger.LogWarning("Cloning model whose type is not MultiShapeItemModel\n");

            _multiShapeItemModel = new MultiShapeItemModel(referenceModel);
        }

        Model = _multiShapeItemModel;
    }

    public override void OnPostClone(Node referenceNode)
    {
        base.OnPostClone(referenceNode);

        // Picks up the SkinTransfer component the clone carries, if any, before reloading applies
        // the variant.
        _skinTransfer = GetComponent<SkinTransfer>();

        // need to reinit the item after cloning (e.g. to refresh variant)
        OnLoaded(true);
    }

    public override void SetNextVariant(Action onDone)
    {
        // The base is given no callback so onDone only runs after the skin transfer and model
        // update below.
        base.SetNextVariant(null);

        TrySkinTransfer(Parent);

        // Stores the newly shown shape and variant id so OnLoaded reapplies it later.
        _multiShapeItemModel.SetVariant(VisualRepresentation.CurrentShape, VisualRepresentation.CurrentVariant.Id);

        if(onDone != null)
        {
            onDone();
        }
    }

    public override void SetPreviousVariant(Action onDone)
    {
        // Mirrors SetNextVariant, stepping to the previous variant instead.
        base.SetPreviousVariant(null);

        TrySkinTransfer(Parent);

        _multiShapeItemModel.SetVariant(VisualRepresentation.CurrentShape, VisualRepresentation.CurrentVariant.Id);

        if(onDone != null)
        {
            onDone();
        }
    }
}
