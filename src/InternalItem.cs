/*
 * An Item whose model is an InternalItemModel and whose asset is taken from an internal prefab.
 * Start creates the prefab by name when no asset exists yet. The asset scale is written to both
 * the transform and the model. A model of any other type makes Init log an error and destroy the
 * item.
 */
using UnityEngine;
using LORREDOR.Displayer.Items.Model;

[AddComponentMenu("LORREDOR/Displayer/Scene/Items/InternalItem")]
public class InternalItem : Item
{
    #region Members
    private InternalItemModel m_internalModel;
    private bool m_isBeingCloned;
    #endregion

    #region Properties
    public override bool CanHaveBlisterBehaviour
    {
        get
        {
            return false;
        }
    }
    #endregion

    #region Methods

    public override void Init(int id, ItemModel itemModel)
    {
        base.Init(id, itemModel);
        // The cast yields null for a null or foreign model type; InitLibEntry runs only on a real
        // InternalItemModel before the null check.
        m_internalModel = itemModel as InternalItemModel;      
        m_internalModel?.InitLibEntry();
        if (m_internalModel == null)
        {
            Logger.LogError("Unable to init InternalItem " + id.ToString() + " as data model is undefined!\n", null);
            // Also turns the component off, so Unity does not call its Start or Update while
            // destruction is pending.
            DestroySelf(true);
            enabled = false;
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
            base.AssetLocalScale = value;
            // Writes the scale back to the model as well. This throws if the model is null, for
            // example after a failed Init.
            m_internalModel.AssetScale = value;
        }
    }

    public override void CloneModel(ItemModel referenceModel)
    {
        InternalItemModel internalModel = null;
        if (referenceModel is InternalItemModel)
        {
            // Copies through the copy constructor and prepares its library entry. A reference
            // model of another type leaves both the field and Model null.
            internalModel = new InternalItemModel(referenceModel as InternalItemModel);
            internalModel.InitLibEntry();
        }
        m_internalModel = internalModel;
        Model = internalModel;
    }

    public override void Start()
    {
        base.Start();
        // Marks the item loaded before the asset exists, so OnLoaded's axis-snap step sees no node
        // objects at this point.
        OnLoaded(true);
        if (AssetTransform == null)
        {
            GameObject assetInstance = AssetManager.GetInstance().GetInternalPrefab(m_internalModel.PrefabName);
            // SetParent with worldPositionStays false keeps the prefab's local pose; the local
            // position is then reset to the item's origin.
            assetInstance.transform.SetParent(this.transform, false);
            assetInstance.transform.localPosition = Vector3.zero;
            AssetTransform = assetInstance.transform;
            // Goes through the overridden setter, so the model's stored scale is written back to
            // itself along with the transform.
            AssetLocalScale = m_internalModel.AssetScale;
            RefreshVisibility();
        }
    }
    #endregion
}
