/*
 * A draggable scene node backed by an ItemModel. The Model setter links the model back to this
 * item and copies its visibility and deletion state. The IsVisible and IsDeleted setters keep the
 * model and the library entry's set of non-deleted transforms in step. Drop handlers record in the
 * model how the item last snapped. A drag puts back the snap type held when it started if it ended
 * differently. SetUpAxis turns the asset so a chosen side faces up while its base stays in place,
 * and GenerateStock creates dummy copies of the item along its own axes.
 */
using System;
using System.Collections.Generic;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Utils;
using UnityEngine;

[AddComponentMenu("LORREDOR/Displayer/Scene/Items/Item")]
public class Item : DragableNode
{
    #region Members
    protected bool m_isLoaded;
    private ItemModel m_model;
    /// <summary>
    /// Snap type saved by OnDragBegin and compared with the model's in OnDragEnd.
    /// </summary>
    private DropSnapType m_onDragBeginDropType;
    /// <summary>
    /// Static, so it is shared by all items; it is set by the first Awake that sees a
    /// GuidelineManager.
    /// </summary>
    protected static ManipulationsManager m_manipulationManager;
    protected static SceneManager m_sceneManager;
    #endregion

    #region Properties
    public ItemModel Model
    {
        get
        {
            return m_model;
        }
        set
        {
            // A null assignment only clears the field; visibility and deletion state are left as
            // they are.
            m_model = value;
            if (m_model != null)
            {
                m_model.Item = this;
                IsVisible = m_model.IsVisible;
                // Only applied when it differs, so the library entry's reference set is not
                // touched for no change.
                if (m_model.IsDeleted != IsDeleted)
                {
                    IsDeleted = m_model.IsDeleted;
                }
            }
        }
    }

    public virtual bool CanHaveBlisterBehaviour
    {
        get
        {
            // Blisters are only handled for v5
            if (!SessionInfo.Instance.IsV5)
            {
                return false;
            }

            // With no LibEntry the whole left side is null, the test fails and the result is true;
            // only a catalog type in NoHookOption gives false here.
            if (m_model.LibEntry?.CatalogItem.Type != null &&
                ItemTypes.GetInstance().NoHookOption.Contains(Model.LibEntry.CatalogItem.Type))
            {
                return false;
            }

            return true;
        }
    }

    public bool IsLoaded
    {
        get
        {
            return m_isLoaded;
        }
    }

    public override bool IsDeleted
    {
        get
        {
            return base.IsDeleted;
        }

        set
        {
            // Keeps the library entry's NonDeletedReferences in step with this item's state. The
            // model must not be null.
            if (m_model.LibEntry != null)
            {
                if (value)
                {
                    m_model.LibEntry.NonDeletedReferences.Remove(transform);
                }
                else
                {
                    m_model.LibEntry.NonDeletedReferences.Add(transform);
                }
            }
            base.IsDeleted = value;
            m_model.IsDeleted = value;
        }
    }

    public Vector3 AxisSnapAnchorOffset
    {
        get
        {
            // Zero unless the first node object is a Pickable and blister behaviour is allowed.
            if (NodeObjects.Count == 0 || !this.CanHaveBlisterBehaviour ||
                (NodeObjects[0] as Pickable) == null)
            {
                return Vector3.zero;
            }

            Vector3 localOffset = ((Pickable)NodeObjects[0]).GetAxisSnapLocalOffset();
            if (Model.HasStock)
            {
                // Moves the anchor to the middle of a stock row along local forward; for example,
                // StockSize.z 3 and catalog depth 0.2 give 0.5 × 2 × 0.2 = 0.2.
                localOffset += 0.5f * (Model.StockSize.z - 1) * Model.LibEntry.CatalogItem.Size.z * Vector3.forward;
            }

            // Converted as a direction only, with no translation, so it can be added to a world
            // position.
            return Transform.TransformDirection(localOffset);
        }
    }

    public override bool IsVisible
    {
        get
        {
            return base.IsVisible;
        }

        set
        {
            base.IsVisible = value;
            m_model.IsVisible = value;
        }
    }
    #endregion

    #region Methods
    public bool IsG2d()
    {
        return this is G2dItem;
    }

    public override void Awake()
    {
        base.Awake();
        // The manager is fetched only if a GuidelineManager exists; otherwise selection
        // registration later does nothing.
        if (GuidelineManager.GetInstance() != null && m_manipulationManager == null)
        {
            m_manipulationManager = ManipulationsManager.GetInstance();
        }
        if (m_sceneManager == null)
        {
            m_sceneManager = SceneManager.GetInstance();
        }
    }

    //=> Called before the item is loaded, after the data model is loaded
    public virtual void Init(int id, ItemModel itemModel)
    {
        // Returns before Init(id), so a null model leaves the node unset and Model unchanged.
        if (itemModel == null)
        {
            Logger.LogError("Unable to init Item as data model is undefined!\n", null);
            return;
        }

        Init(id);

        Model = itemModel;
    }

    public override void OnPostClone(Node referenceNode)
    {
        base.OnPostClone(referenceNode);
        Item item = referenceNode as Item;
        if (item != null)
        {
            // The clone gets its own model copy and the reference's loaded flag; the model must be
            // set before the library entry registers this transform below.
            CloneModel(item.m_model);
            m_isLoaded = item.m_isLoaded;
        }
        m_model.LibEntry?.AddReference(transform);
    }

    public virtual void CloneModel(ItemModel referenceModel)
    {
        Model = new ItemModel(referenceModel);
    }

    // Called after asset/model loaded in the hierarchy, can be called separately from Load methos, depend on asset loading location 
    public virtual void OnLoaded(bool success)
    {
        // A repeat call is only warned about; the offset and the scene-manager notice still run
        // again.
        if(m_isLoaded)
            Logger.LogWarning("Calling OnLoaded again! " + name, this, Logger.DebugMask.All);

        // Snap axis custom up and down pivot
        if (success && !SceneManager.GetInstance().IsLoadingAnyScene && m_model.DropSnapType == DropSnapType.Axis)
        {
            ApplyAxisSnapLocalOffset();
        }
        m_isLoaded = true;
        m_sceneManager.OnItemLoaded(this, success);
    }
    
    public override void CopyTo(Node node)
    {
        base.CopyTo(node);
        Item item = node as Item;
        if (item != null)
        {
            // Shares this model instance, not a copy, and the setter points the model's Item at
            // the target node.
            item.Model = m_model;
        }
    }

    public void RefreshUpAxis(bool rotateChildrenAxis = false)
    {
        SetUpAxis(m_model.UpAxisMapping, rotateChildrenAxis);
    }

    public void SetUpAxis(UpAxisMapping upAxisMapping, bool rotateChildrenAxis = false)
    {
        if (m_assetTransform == null)
        {
            return;
        }
        // Children positions are stored in asset-local space before the asset moves, so they can
        // be put back at the same spot relative to it.
        List<Vector3> childrenPos = null;
        List<Node> children = AllChildren;
        childrenPos = new List<Vector3>();
        for (int i = 0; i < children.Count; i++)
        {
            Node child = children[i];
            childrenPos.Add(m_assetTransform.InverseTransformPoint(child.Transform.position));
        }



        Vector3 axisXPreviousRotation = m_assetTransform.right;
        Vector3 axisYPreviousRotation = m_assetTransform.up;
        // Undoes the current mapping by resetting the asset's local pose before the new one is
        // applied.
        if (m_model.UpAxisMapping != UpAxisMapping.None)
        {
            m_assetTransform.localPosition = Vector3.zero;
            m_assetTransform.localRotation = Quaternion.identity;
        }
        if (upAxisMapping != UpAxisMapping.None)
        {
            Vector3 worldUp = m_transform.up;
            Bounds assetBounds = MiscUtils.GetHierarchicalBounds(m_assetTransform, m_assetTransform);
            Vector3 assetCenter = assetBounds.center;
            Vector3 assetExtents = assetBounds.extents;
            // World point at the bottom centre of the asset bounds, which the reoriented asset is
            // moved back onto.
            Vector3 worldBasePosition = assetCenter - assetExtents.y * worldUp;

            // Depending on new UpAxisMapping, rotate asset to the right orientation
            Vector3 rotationAxis = Vector3.zero;
            float rotationAngle = 0;
            float translationToBase = 0;
            switch (upAxisMapping)
            {
                case UpAxisMapping.None:
                    break;
                case UpAxisMapping.Bottom:
                    rotationAxis = m_assetTransform.right;
                    rotationAngle = 180;
                    // translationToBase is the half-extent along the axis that becomes vertical
                    // after the turn.
                    translationToBase = assetExtents.y;
                    break;
                case UpAxisMapping.Right:
                    rotationAxis = m_assetTransform.forward;
                    rotationAngle = 90;
                    translationToBase = assetExtents.x;
                    break;
                case UpAxisMapping.Left:
                    rotationAxis = m_assetTransform.forward;
                    rotationAngle = -90;
                    translationToBase = assetExtents.x;
                    break;
                case UpAxisMapping.Backward:
                    rotationAxis = m_assetTransform.right;
                    rotationAngle = 90;
                    translationToBase = assetExtents.z;
                    break;
                case UpAxisMapping.Forward:
                    rotationAxis = m_assetTransform.right;
                    rotationAngle = -90;
                    translationToBase = assetExtents.z;
                    break;
            }
            m_assetTransform.RotateAround(assetCenter, rotationAxis, rotationAngle);

            // Then translate it to respect original bound base position
            Vector3 translatedBoundCenter = assetCenter - translationToBase * worldUp;
            // For example, extents (0.5, 1, 2) with Forward: the bottom was centre − 1·up; after
            // the turn it is centre − 2·up; the asset moves up by 1.
            Vector3 boundTranslation = worldBasePosition - translatedBoundCenter;
            m_assetTransform.Translate(boundTranslation, Space.World);
        }

        if (rotateChildrenAxis)
        {
            Quaternion axisYRotation = Quaternion.FromToRotation(axisYPreviousRotation, m_assetTransform.up);
            
            // FromToRotation has no single axis for opposite vectors, so a turn of 180° about the
            // old right axis is used instead.
            if (Vector3.Dot(axisYPreviousRotation, m_assetTransform.up) < -1 + MathUtils.dotEpsilon)
            {
                axisYRotation = Quaternion.AngleAxis(180f, axisXPreviousRotation);
            }

            // Rotates the old right vector by axisYRotation as a quaternion product q·v·q⁻¹. This
            // finds the remaining twist about the new up axis.
            Quaternion axisXRotationTemp = new Quaternion(axisXPreviousRotation.x, axisXPreviousRotation.y, axisXPreviousRotation.z, 0);
            axisXRotationTemp = axisYRotation * axisXRotationTemp * Quaternion.Inverse(axisYRotation);
            axisXPreviousRotation = new Vector3(axisXRotationTemp.x, axisXRotationTemp.y, axisXRotationTemp.z);
            
            Quaternion axisXRotation = Quaternion.FromToRotation(axisXPreviousRotation, m_assetTransform.right);
            if (Vector3.Dot(axisXPreviousRotation, m_assetTransform.right) < -1 + MathUtils.dotEpsilon)
            {
                axisXRotation = Quaternion.AngleAxis(180f, m_assetTransform.up);
            }

            for (int i = 0; i < children.Count; i++)
            {
                Node child = children[i];
                child.Transform.rotation = axisYRotation * child.Transform.rotation;
                child.Transform.rotation = axisXRotation * child.Transform.rotation;
                // Each child is turned by both rotations, then put back at its stored asset-local
                // position.
                child.Transform.position = m_assetTransform.TransformPoint(childrenPos[i]);
            }
        }
        else
        {
            if (this is G2dItem)
            {
                // Without child rotation, G2d items put back their stored asset offset.
                m_assetTransform.localPosition = m_model.PositionOffset;
            }
        }
        List<NodeObject> nodeObjects = NodeObjects;
        for (int i = 0; i < nodeObjects.Count; i++)
        {
            nodeObjects[i].OnSetUpAxis();
        }
        m_model.UpAxisMapping = upAxisMapping;

        UpdateBoundsFull();
        if (this is G2dItem)
        {
            // The final local position is saved as the new offset for the next call.
            m_model.PositionOffset = m_assetTransform.localPosition;
        }
    }

    /// <summary>
    /// Move this item's transform using the axis snap anchor offset.
    /// </summary>
    private void ApplyAxisSnapLocalOffset()
    {
        m_transform.Translate(AxisSnapAnchorOffset, Space.World);
        UpdateBoundsFull();
    }

    public virtual void OnDropPivotSnap(Node receiver)
    {
        m_model.DropSnapType = DropSnapType.Pivot;
    }

    public virtual void OnDropHangerPivotSnap(Node receiver)
    {
        m_model.DropSnapType = DropSnapType.HangerPivot;
    }
    
    public virtual void OnDrop(Node receiver)
    {
        m_model.DropSnapType = DropSnapType.Default;
    }

    public virtual void OnDropAxisSnap(Node receiver)
    {
        m_model.DropSnapType = DropSnapType.Axis;
    }

    public virtual void OnDropTopEdgeSnap(Node receiver)
    {
        m_model.DropSnapType = DropSnapType.TopEdge;
    }

    public virtual void OnDropVertexSnap(Node receiver)
    {
        m_model.DropSnapType = DropSnapType.Vertex;
    }

    public void OnDrop(DropSnapType dropType, Node receiver)
    {
        // Sends each snap type to its virtual handler, so subclass overrides run; values not
        // listed are ignored.
        switch (dropType)
        {
            case DropSnapType.Default:
                OnDrop(receiver);
                break;
            case DropSnapType.Pivot:
                OnDropPivotSnap(receiver);
                break;
            case DropSnapType.HangerPivot:
                OnDropHangerPivotSnap(receiver);
                break;
            case DropSnapType.Axis:
                OnDropAxisSnap(receiver);
                break;
            case DropSnapType.TopEdge:
                OnDropTopEdgeSnap(receiver);
                break;
            case DropSnapType.Vertex:
                OnDropVertexSnap(receiver);
                break;
            default:
                break;
        }
    }

    public override void DestroyAssetTransformGameobject(bool immediate = false)
    {
        base.DestroyAssetTransformGameobject(immediate);
        if (m_model?.LibEntry == null)
        {
            return;
        }
        // Releases this transform from the library entry, passing the deletion state. The entry is
        // then cleared, so a second call returns early.
        m_model.LibEntry.RemoveReference(transform, IsDeleted);
        m_model.LibEntry = null;
    }

    public override bool OnDragBegin(Node referenceNode)
    {
        m_onDragBeginDropType = m_model.DropSnapType;
        return base.OnDragBegin(referenceNode);
    }

    public override void OnDragEnd()
    {
        base.OnDragEnd();
        if (m_model.DropSnapType != m_onDragBeginDropType)
        {
            // If the drag left a different snap type, the starting type's handler runs again to
            // put it back.
            OnDrop(m_onDragBeginDropType, Parent);
        }
    }

    public override void DragMove(Vector3 dragPosition, Vector3 dragNormal, Snapable receiverSnapable)
    {
        base.DragMove(dragPosition, dragNormal, receiverSnapable);
        if (receiverSnapable != null)
        {
            // Each move over a snap target calls the Default handler, which sets the model's snap
            // type to Default.
            OnDrop(receiverSnapable.Node);
        }
    }

    #region Selection change evenets
    protected virtual void OnSelect(Node node)
    {
        if (node == this)
        {
            OnSelect();
        }
        else
        {
            OnDeselect();
        }
    }

    protected virtual void OnSelectionChanged(List<Node> nodes)
    {
        // An empty or multiple selection counts as deselection, even if this item is part of it.
        if (nodes.Count != 1)
        {
            OnDeselect();
            return;
        }
        if (nodes[0] == this)
        {
            OnSelect();
        }
        else
        {
            OnDeselect();
        }
    }

    protected virtual void OnSelect()
    {
    }

    protected virtual void OnDeselect()
    {
    }

    public void RegisterToSelectionChangeEvents()
    {
        // Does nothing when no manipulation manager was found in Awake.
        if (m_manipulationManager != null)
        {
            m_manipulationManager.AddOnSelectCallback(OnSelect);
            m_manipulationManager.AddOnSelectionChangedCallback(OnSelectionChanged);
        }
    }

    public void UnregisterToSelectionChangeEvents()
    {
        if (m_manipulationManager != null)
        {
            m_manipulationManager.RemoveOnSelectCallback(OnSelect);
            m_manipulationManager.RemoveOnSelectionChangedCallback(OnSelectionChanged);
        }
    }
    #endregion

    public List<NodeReference> GenerateStock(Vector3 stockSize, bool group, Action<ItemLoadInfo> onItemLoaded = null)
    {
        List<NodeReference> res = new List<NodeReference>();

        float itemWidth = Model.LibEntry.CatalogItem.Size.x;
        float itemHeight = Model.LibEntry.CatalogItem.Size.y;
        float itemDepth = Model.LibEntry.CatalogItem.Size.z;
        if ((itemWidth < Mathf.Epsilon && stockSize.x > 1) ||
            (itemHeight < Mathf.Epsilon && stockSize.y > 1) ||
            (itemDepth < Mathf.Epsilon && stockSize.z > 1))
        {
            // A zero catalog size is replaced only when more than one item is needed along that
            // axis. The size then comes from the asset bounds, at least 0.01; for example, a width
            // of 0 with bounds 0.004 gives 0.01.
            Bounds assetWorldSpaceBounds = MiscUtils.GetHierarchicalBounds(AssetTransform);
            itemWidth = itemWidth < Mathf.Epsilon ? Mathf.Max(assetWorldSpaceBounds.size.x, 0.01f) : itemWidth;
            itemHeight = itemHeight < Mathf.Epsilon ? Mathf.Max(assetWorldSpaceBounds.size.y, 0.01f) : itemHeight;
            itemDepth = itemDepth < Mathf.Epsilon ? Mathf.Max(assetWorldSpaceBounds.size.z, 0.01f) : itemDepth;
        }

        for (int j = 0; j < 3; j++)
        {
            // Truncated to an int; the item itself is the first unit, so each axis adds dimSize −
            // 1 copies. A stock of (3, 2, 1) gives 2 + 1 + 0 = 3 dummies, spaced along right and
            // up from this item.
            int dimSize = (int)stockSize[j];
            Vector3 offsetPerItem = Vector3.zero;
            switch (j)
            {
                case 0:
                    offsetPerItem = itemWidth * Transform.right;
                    break;
                case 1:
                    offsetPerItem = itemHeight * Transform.up;
                    break;
                case 2:
                    offsetPerItem = itemDepth * Transform.forward;
                    break;
                default:
                    break;
            }
            List<NodeReference> dimNodes = new List<NodeReference>();

            if (group)
            {
                // When grouping, each axis's group starts with this item, and Group is called
                // again as each dummy is added.
                dimNodes.Add(Reference);
                Group(dimNodes);
            }

            for (int i = 1; i < dimSize; i++)
            {
                GameObject dummyGO = new GameObject("dummy");
                DummyLibItem dummyItem = dummyGO.AddComponent<DummyLibItem>();
                dummyItem.Parent = this;
                dummyItem.Transform.position = Transform.position + i * offsetPerItem;
                dummyItem.Transform.localRotation = Transform.localRotation;

                DummyLibItemModel itemModel = new DummyLibItemModel();
                itemModel.ExternalId = Model.LibEntry.CatalogItem.Id;
                itemModel.UpAxisMapping = Model.UpAxisMapping;

                //some types need additional attribute such as shape
                MultiShapeItemModel multiShapeItemModel = Model as MultiShapeItemModel;
                if (multiShapeItemModel != null)
                {
                    itemModel.Shape = multiShapeItemModel.Shape;
                }

                dummyItem.Init(-1, itemModel);
                if (onItemLoaded != null)
                {
                    dummyItem.AddOnLoadedCallback(onItemLoaded);
                }
                // Counts each dummy as a pending load in the scene manager.
                m_sceneManager.NodesToLoadCount++;

                res.Add(dummyItem.Reference);

                if (group)
                {
                    dimNodes.Add(dummyItem.Reference);
                    dummyItem.Group(dimNodes);
                }
            }
        }
        // The copies now stand for the stock, so the model is set back to a single unit.
        Model.StockSize = Vector3.one;

        return res;
    }
    #endregion
}
