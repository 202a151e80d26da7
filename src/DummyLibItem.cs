using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORREDOR.Displayer.Resources;
using LORREDOR.UI.Interface;
using UnityEngine;

/// <summary>
/// Behaviour attached to a dummy object that will
/// use the library entry defined by the model to generate
/// the object. Another method for generating objects
/// is to use the <see cref="SceneManager.Read"/> function
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Scene/Items/Behaviours/DummyLibItem")]
public class DummyLibItem : Item
{
    /// <summary>
    /// Data model used to create an item
    /// </summary>
    private LORREDOR.Displayer.Items.Model.DummyLibItemModel m_dummyLibItemModel;

    /// <summary>
    /// Callback used to module parenting
    /// </summary>
    private Action<LORREDOR.Displayer.Items.ItemLoadInfo> m_onLoadedCallback;

    /// <summary>
    /// Interface to the item types
    /// </summary>
    private readonly IItemTypes _itemTypes = ItemTypes.GetInstance();

    /// <summary>
    /// We keep a ref to the newly created item for copying and
    /// destroying purposes
    /// </summary>
    private Item m_createdItem;

    /// <summary>
    /// something for awakening the Update function
    /// </summary>
    private bool m_waitingForParentToLoad;

    /// <summary>
    /// Temporary structure that contains information about the loaded 3D model
    /// </summary>
    private enum Tag
    {
        /// <summary>
        /// The values are bit flags so that several tags can be combined with |=. CreateItem still
        /// picks only one of them.
        /// </summary>
        None = 0,
        Blister = 1,
        G2dMapping = 2,
        ModularItem = 4,       
    }

    /// <summary>
    /// temporary storage for the tag
    /// </summary>
    private Tag m_tag = Tag.None;

    /// <summary>
    /// The scale of the related asset supplied in the data model
    /// </summary>
    public Vector3 Scale
    {
        get
        {
            return m_dummyLibItemModel.AssetScale;
        }
    }

    /// <summary>
    /// Init the item with the supplied model and id
    /// </summary>
    /// <param name="id">unity id of the item</param>
    /// <param name="itemModel">data structure</param>
    public override void Init(int id, LORREDOR.Displayer.Items.Model.ItemModel itemModel)
    {
        m_dummyLibItemModel = itemModel as LORREDOR.Displayer.Items.Model.DummyLibItemModel;
        // Any other model type destroys this item, and base.Init is skipped.
        if(m_dummyLibItemModel == null)
        {
            Logger.LogError("Unable to init DummyLibItem as data model is undefined!\n");
            DestroySelf();
            return;
        }

        base.Init(id, itemModel);
    }

    /// <summary>
    /// Execute a callback once the item is loaded
    /// </summary>
    public void AddOnLoadedCallback(Action<LORREDOR.Displayer.Items.ItemLoadInfo> callback)
    {
        // Callbacks are chained, and all of them run on each load notification.
        if (m_onLoadedCallback == null)
        {
            m_onLoadedCallback = callback;
            return;
        }

        m_onLoadedCallback += callback;
    }

    /// <summary>
    /// Remove the given callback from the onLoad callbacks
    /// </summary>
    public void RemoveOnLoadedCallback(Action<LORREDOR.Displayer.Items.ItemLoadInfo> callback)
    {
        if (m_onLoadedCallback != null)
        {
            m_onLoadedCallback -= callback;
        }
    }

    #region Unity Method

    /// <summary>
    /// Start
    /// </summary>
    public override void Start()
    {
        base.Start();

        // There are three paths: an entry already on the model, an entry from the cache, or a
        // request to the AssetManager.
        if (m_dummyLibItemModel.LibEntry != null)
        {
            m_dummyLibItemModel.LibEntry.CreateVisualRepresentation(Finish);
        }
        else
        {
            var libEntry = LibEntry.GetLibEntry(m_dummyLibItemModel.ExternalId);
            if (libEntry == null)
            {
                // The ExternalId "-1" skips the request. A known composite then gets a locally
                // built catalog entry, and anything else goes down the failure path of
                // OnLibEntryAvailable.
                if (m_dummyLibItemModel.ExternalId != "-1")
                {
                    Logger.Log("DummyLibItem : " + m_id + " request lib entry : " + m_dummyLibItemModel.ExternalId + "\n", m_transform, Logger.DebugMask.ItemDebug);

                    AssetManager.GetInstance().RequestLibEntry(m_dummyLibItemModel.ExternalId, m_dummyLibItemModel.TopmostCompositeRootExternalId, OnLibEntryAvailable);
                }
                else
                {
                    if (m_dummyLibItemModel.IsKnownComposite3DItem)
                    {
                        LibEntry fakeLibEntry = new LibEntry(new LORREDOR.Displayer.Items.Fake.POSWithOpeningCatalogItem(m_dummyLibItemModel.ExternalId));
                        Finish(fakeLibEntry);
                    }
                    else
                    {
                        // This is a genuine 3d item that doesn't have a bundle url
                        OnLibEntryAvailable(null);
                    }
                }
            }
            else
            {
                Finish(libEntry);
            }
        }
    }
    #endregion


    /// <summary>
    /// Look for tag defined by the user
    /// </summary>
    private void LookForTags()
    {
        // The tag is reset on every call. Only direct children of the asset are scanned.
        m_tag = Tag.None;

        if (m_assetTransform != null)
        {
            for(var i=0; i<m_assetTransform.childCount; i++)
            {
                // Names are lowercased first, so a child named "TAG_Blister" also matches.
                var childName = m_assetTransform.GetChild(i).name.ToLower();
                
                if(childName.Equals("tag_blister"))
                {
                    m_tag |= Tag.Blister;
                }
                else if(childName.Equals("tag_g2dmapping"))
                {
                    m_tag |= Tag.G2dMapping;
                }
                else if(childName.Equals("tag_modularpointofsale") || childName.Equals("tag_modularobject"))
                {
                    m_tag |= Tag.ModularItem;
                }
            }
        }
    }

    /// <summary>
    /// Unregister itself from references
    /// </summary>
    private void UnregisterItem()
    {
        SceneManager.GetInstance().UnregisterNode(this);
    }

    /// <summary>
    /// Check whether we have a furniture document
    /// </summary>
    private bool IsFurnitureDocument()
    {
        // A Furniture or Fixture entry without a 3D asset URL is built by CreateFurnitureItem
        // instead of from a bundle.
        if ((m_dummyLibItemModel.LibEntry.CatalogItem.Type == _itemTypes.Furniture.Name || m_dummyLibItemModel.LibEntry.CatalogItem.Type == _itemTypes.Fixture.Name ) && string.IsNullOrEmpty(m_dummyLibItemModel.LibEntry.CatalogItem.Model3D?.Asset?.Url))
        {
            return true;
        }

        return false;
    }

    private Item CreateModularItem()
    {
        ModularItem modularItem = gameObject.AddComponent<ModularItem>();

        // Prepare model
        LORREDOR.Displayer.Items.Model.ModifiableItemModel model = new LORREDOR.Displayer.Items.Model.ModifiableItemModel(m_dummyLibItemModel);
        // With no modifiers in the data, a default modular modifier is added so the item still
        // behaves as modular.
        if (m_dummyLibItemModel.Modifiers == null || m_dummyLibItemModel.Modifiers.Count == 0)
        {
            model.AddModifier(new LORREDOR.Displayer.Modifier.ModularItemModifier());
        }
        else
        {
            model.Modifiers = m_dummyLibItemModel.Modifiers;
        }

        // Init model
        modularItem.Init(m_id, model);

        return modularItem;
    }

    private Item CreateG2dMappingItem()
    {
        G2dMappingItem g2dMapping = gameObject.AddComponent<G2dMappingItem>();

        LORREDOR.Displayer.Items.Model.G2dItemModel model = new LORREDOR.Displayer.Items.Model.G2dItemModel(m_dummyLibItemModel);
        model.ExternalId = m_dummyLibItemModel.ExternalId;
        model.Index = "0";
        g2dMapping.Init(m_id, model);

        return g2dMapping;
    }

    /// <summary>
    /// Create a blister
    /// </summary>
    private Item CreateBlisterItem(bool isMultiShape, MeshFilter[] meshFilters)
    {
        int meshFilterCount = 0;
        if (meshFilters != null)
        {
            meshFilterCount = meshFilters.Length;
        }

        // With one mesh filter the item is a blister. With several, it becomes a multi-shape item
        // if variants exist, otherwise a blister. With none it is null, and CreateItem then
        // destroys this item.
        if (meshFilterCount == 1)
        {
            BlisterItem blister = gameObject.AddComponent<BlisterItem>();
            var model = new LORREDOR.Displayer.Items.Model.ItemModel(m_dummyLibItemModel);

            blister.Init(m_id, model);
            return blister;
        }
        else if (meshFilterCount > 1)
        {
            if(isMultiShape)
            {
                return CreateMultiShapeItem();
            }

            BlisterItem blister = gameObject.AddComponent<BlisterItem>();
            var model = new LORREDOR.Displayer.Items.Model.ItemModel(m_dummyLibItemModel);

            blister.Init(m_id, model);
            return blister;
        }
        else
        {
            Logger.LogError("Unable to find any mesh filter !\n");
        }

        return null;
    }

    /// <summary>
    /// Create a visual
    /// </summary>
    private Item CreateVisualItem()
    {
        VisualItem visual = gameObject.AddComponent<VisualItem>();
        var model = new LORREDOR.Displayer.Items.Model.ItemModel(m_dummyLibItemModel);

        visual.Init(m_id, model);
        return visual;
    }

    /// <summary>
    /// Create a composite item
    /// </summary>
    private Item CreateCompositeItem()
    {
        // When thumbnails are generated, the screenshoter is told that the item is a composite.
        if (ScreenshoterManager.GetInstance() != null && ScreenshoterManager.GetInstance().JobType == JobType.Thumbnails)
        {
            ScreenshoterManager.GetInstance().IsCompositeItem = true;
        }

        Composite3dItem composite = gameObject.AddComponent<Composite3dItem>();

        LORREDOR.Displayer.Items.Model.Composite3dItemModel model = new LORREDOR.Displayer.Items.Model.Composite3dItemModel(m_dummyLibItemModel);
        model.IsBreakable = m_dummyLibItemModel.IsCompositeBreakable;

        composite.Init(m_id, model);
        composite.IsPOSWithOpening = m_dummyLibItemModel.IsPOSWithOpening;

        // A known composite is returned at once. Otherwise the composite source loads
        // asynchronously and null is returned, which CreateItem does not treat as an error.
        if (m_dummyLibItemModel.IsKnownComposite3DItem)
        {
            return composite;
        }
        else
        {
            // The count is raised before the asynchronous load starts.
            SceneManager.GetInstance().NodesToLoadCount++;
            LoadCompositeItem(composite, m_dummyLibItemModel.LibEntry.CatalogItem.Id, Transform.localPosition);
        }

        return null;
    }

    /// <summary>
    /// Create a furniture in a specific way
    /// </summary>
    private void CreateFurnitureItem()
    {
        // The furniture lives on a new GameObject and nothing is returned, so m_createdItem stays
        // null. OnFurnitureLoaded later hands over the children and destroys this item.
        var newItemTransform = new GameObject(m_id.ToString()).transform;
        var g2dItem = newItemTransform.gameObject.AddComponent<G2dItem>();
        g2dItem.Parent = Parent;

        newItemTransform.localPosition = m_transform.localPosition;
        newItemTransform.localRotation = m_transform.localRotation;

        LORREDOR.Displayer.Items.Model.G2dItemModel model = new LORREDOR.Displayer.Items.Model.G2dItemModel(m_dummyLibItemModel);
        model.ExternalId = m_dummyLibItemModel.LibEntry.CatalogItem.Id;
        model.Index = "0";
        // Import mode and forced download apply only to items added while no scene is loading.
        model.ImportMode = !SceneManager.GetInstance().IsLoadingAnyScene;
        model.ForceDownload = !SceneManager.GetInstance().IsLoadingAnyScene;
        model.SaveInSceneDocument = true;
        model.AssetScale = m_dummyLibItemModel.AssetScale;

        g2dItem.Init(m_id, model);
        g2dItem.AddOnLoadedCallback(OnFurnitureLoaded);
    }

    /// <summary>
    /// If the object contains animation variants
    /// </summary>
    private Item CreateAnimatedItem()
    {
        // Create animated item
        AnimatedItem animItem = gameObject.AddComponent<AnimatedItem>();

        LORREDOR.Displayer.Items.Model.AnimatedItemModel model = new LORREDOR.Displayer.Items.Model.AnimatedItemModel(m_dummyLibItemModel);
        // An out-of-range index falls back to 0. For example, AnimIndex 3 with 2 variants gives 0.
        if (m_dummyLibItemModel.AnimIndex < VisualRepresentation.VariantCountForCurrentShape())
        {
            model.AnimIndex = m_dummyLibItemModel.AnimIndex;
        }
        else
        {
            model.AnimIndex = 0;
        }
                
        // Init animated object
        animItem.Init(m_id, model);

        return animItem;
    }

    /// <summary>
    /// If the object contains several possibilities if its shape
    /// </summary>
    private Item CreateMultiShapeItem()
    {
        // Create multishape item
        MultiShapeItem multiShapeItem = gameObject.AddComponent<MultiShapeItem>();
                
        // Prepare model
        LORREDOR.Displayer.Items.Model.MultiShapeItemModel model = new LORREDOR.Displayer.Items.Model.MultiShapeItemModel(m_dummyLibItemModel);
        model.SetVariant(m_dummyLibItemModel.Shape, m_dummyLibItemModel.VariantId);

        // Init multishape object
        multiShapeItem.Init(m_id, model);

        return multiShapeItem;
    }

    private Item CreateGenericItem()
    {
        // Create generic item
        GenericItem genericItem = gameObject.AddComponent<GenericItem>();
        var model = new LORREDOR.Displayer.Items.Model.ItemModel(m_dummyLibItemModel);
        genericItem.Init(m_id, model);

        return genericItem;
    }

    /// <summary>
    /// Create the item
    /// </summary>
    private IEnumerator CreateItem() 
    {
        MeshFilter[] meshFilters = null;

        var visualItemType = _itemTypes.Visual.Name;
        var compositeObjectType = _itemTypes.CompositeObject3D.Name;
        var isFurnitureDocument = IsFurnitureDocument();
        var catalogType = m_dummyLibItemModel.LibEntry.CatalogItem.Type;
               

        // Unregister item
        UnregisterItem();

        // Look for tag
        LookForTags();

        // We can't extract mesh filters if there is no asset transform
        // We continue anyway as dummy lib might create items out of 3d representation
        // for instance POWWithOpening
        if (m_assetTransform != null)
        {
            // With no asset transform, meshFilters stays null and the blister path counts zero
            // filters.
            meshFilters = m_assetTransform.GetComponentsInChildren<MeshFilter>();
        }

        // Create                
        if ((m_tag & Tag.ModularItem) != 0)
        {
            // The order of these checks sets the precedence. Modular wins over G2dMapping, which
            // wins over blister, then visual, composite, furniture, animated, multi-shape and
            // finally generic.
            m_createdItem = CreateModularItem();
        }
        else if ((m_tag & Tag.G2dMapping) != 0)
        {
            m_createdItem = CreateG2dMappingItem();
        }
        else if (m_dummyLibItemModel.LibEntry.CatalogItem.IsBlister
                 || (m_tag & Tag.Blister) != 0)
        {
            m_createdItem = CreateBlisterItem(VisualRepresentation?.HasMultipleVariants ?? false, meshFilters);
        }
        else if (m_dummyLibItemModel.LibEntry.CatalogItem.IsShelfTalker
            || catalogType == visualItemType)
        {
            // Across profiles, visuals are tagged as Visual, ShelfTalker, ShelfPushers, ShelfPusher, and Placard. 
            // So, use ShelfTalker property to cover all mentioned above types
            m_createdItem = CreateVisualItem();
        }
        else if (catalogType == compositeObjectType)
        {
            m_createdItem = CreateCompositeItem();
        }
        else if (isFurnitureDocument)
        {
            CreateFurnitureItem();
        }
        else if (VisualRepresentation != null &&
            VisualRepresentation.ContainsOnlyAnimatedVariants)
        {
            m_createdItem = CreateAnimatedItem();
        }
        else if (VisualRepresentation?.HasMultipleVariants ?? false)
        {
            m_createdItem = CreateMultiShapeItem();
        }
        else
        {
            m_createdItem = CreateGenericItem();
        }

        // Everything below runs only for items built on this GameObject.
        if (m_createdItem != null)
        {
            // Wait for module to be initialized
            yield return new WaitForEndOfFrame();

            // Set the model reference or the copy function will not copy anything
            Model = m_createdItem.Model;
            // Copy data
            CopyTo(m_createdItem);

            // The composite-part flag is dropped when there is no root node to belong to.
            if (m_createdItem.Model.IsCompositePart && m_createdItem.Model.CompositeRootNode == null)
            {
                m_createdItem.Model.IsCompositePart = false;
            }

            // Reparent, set local pos, etc. We order this call so ti is invisible for the
            // 3d object.
            if (IsInGroup)
            {
                m_createdItem.Group(GroupNodeRefs);
            }

            if (m_dummyLibItemModel.IsCompositePart)
            {
                // Composite parts hide the 3D representation of the item
                // as DummyLibItems is only concerned with data extraction
                foreach (var nodeObject in NodeObjects)
                {
                    nodeObject.Renderer.enabled = false;
                }
            }
            else
            {
                // The up axis is applied only to items that are not composite parts.
                m_createdItem.SetUpAxis(m_dummyLibItemModel.UpAxisMapping, false);
            }

            // Destroy unnecessary components
            DestroyComponent(false, true);

            // In some cases, like blister, loaded callback might have been executed already
            if (!m_createdItem.IsLoaded)
            {
                // Execute loaded callback
                Logger.Log("Loading created item " + m_createdItem.name, m_createdItem, Logger.DebugMask.ItemDebug);

                m_createdItem.OnLoaded(true);
            }

            // Import in scene could be executed only when item is loaded so ...
            if (m_onLoadedCallback != null)
            {
                m_onLoadedCallback.Invoke(new LORREDOR.Displayer.Items.ItemLoadInfo(m_createdItem));
            }

            // Special case to copy stock.
            // We can't copy stock generated in awake cause the latter is executed before
            // copying data cause of the previous unity engine behaviour !
            if (m_dummyLibItemModel.HasStock)
            {
                // Use copy as we must work with prefabs !
                m_createdItem.GenerateStock(m_createdItem.Model.StockSize, !(m_createdItem is MultiShapeItem));
            }
        }
        else if ((catalogType != compositeObjectType || m_dummyLibItemModel.IsKnownComposite3DItem) && (!isFurnitureDocument))
        {
            // Reached only when no item was created and the item is neither an unknown composite
            // nor a furniture document. Those two finish asynchronously and must not be destroyed
            // here.
            Logger.LogError("Created item is null!\n");
            DestroySelf(false);
        }
    }

    /// <summary>
    /// Composite item loading
    /// </summary>
    private void LoadCompositeItem(Composite3dItem item, string externalId, Vector3 localPosition)
    {
        Logger.Log("Loading composite item " + externalId , item, Logger.DebugMask.ItemDebug);

        // An inline composite source is used directly. Otherwise it is fetched from
        // CompositeSourceUrl.
        if(! string.IsNullOrEmpty(Model.LibEntry.CatalogItem.CompositeSource))
        {
            OnCompositeItemSourceAvailable(item, Model.LibEntry.CatalogItem.CompositeSource, localPosition);
        }
        else
        {
            AssetManager.GetInstance().RequestItemCompositeSource(externalId, Model.LibEntry.CatalogItem.CompositeSourceUrl, (source)=>{OnCompositeItemSourceAvailable(item, source, localPosition);});
        }
    }

    /// <summary>
    /// Once the item library item is available, download the source
    /// </summary>
    /// <param name="source">XML definition of the composite item</param>
    private void OnCompositeItemSourceAvailable(Composite3dItem item, string source, Vector3 localPosition)
    {
        // Load the object content
        SceneManager.GetInstance().ReadCompositeDocument(source, item, localPosition);

        // Do not call CompositeChildrenLoaded this line or you'll end up with 2 calls
        item.ChildrenDummyCreated = true;
        OnCompositeItemLoaded(new LORREDOR.Displayer.Items.ItemLoadInfo(item));
    }

    /// <summary>
    /// This item will be replaced so we redirect the loaded callback
    /// to the actual composite item
    /// </summary>
    /// <param name="loadInfo">Info provided when this item is fully loaded</param>
    private void OnCompositeItemLoaded(LORREDOR.Displayer.Items.ItemLoadInfo loadInfo)
    {
        Composite3dItem compositeItem = loadInfo.loadedItem as Composite3dItem;

        Logger.Log("OnCompositeItemLoaded : " + loadInfo.loadedItem.m_id + "\n" , loadInfo.loadedItem );

        // As we don't need to keep the lib entry as the composite
        // item has his own implementation
        Model.LibEntry = null;

        // We need to destroy immediately this component so it won't be serialized
        // That also leads to a null problem
        // Destroy unnecessary components
        DestroyComponent(false, true);

        // As the current item will be completely destroyed
        // we immediately execute the loaded callback 
        loadInfo.loadedItem.OnLoaded(true);

        // If the loaded item is not a composite, CompositeChildrenLoaded runs at once so that
        // listeners are still notified.
        if (compositeItem != null)
        {
            compositeItem.AddOnChildrenLoadedCallBack(CompositeChildrenLoaded);
        }
        else
        {
            Logger.LogError("Loaded item is not a composite");
            // We do not attach callback to execute one-time functions defined
            // in old composite...
            CompositeChildrenLoaded(loadInfo);
        }
    }

    /// <summary>
    /// Once composite children are completely loaded, execute one-time functions
    /// defined in old composite
    /// </summary>
    private void CompositeChildrenLoaded(LORREDOR.Displayer.Items.ItemLoadInfo loadInfo)
    {
        Logger.Log("Composite children loaded for " + loadInfo.loadedItem.name, loadInfo.loadedItem, Logger.DebugMask.ItemDebug);

        Composite3dItem composite = loadInfo.loadedItem as Composite3dItem;
        if (composite != null)
        {
            // The callback removes itself so it runs once per composite.
            composite.RemoveOnChildrenLoadedCallBack(CompositeChildrenLoaded);
        }

        if (loadInfo.loadedItem.Children.Count == 1)
        {
            // If a composite has a single composite children, it is highly probable that the
            // it is a big mistake !
            var child = loadInfo.loadedItem.Children[0];

            if (child is Composite3dItem)
            {
                Logger.LogWarning("3D composite item : " + loadInfo.loadedItem.m_id + " has only one 3D composite child item. Transferring contents\n", loadInfo.loadedItem);

                // The root is transferred before the children move up, and the emptied child
                // composite is then destroyed.
                var childCompositeItem = child as Composite3dItem;
                childCompositeItem.TransferCompositeRootRecursively(loadInfo.loadedItem.Reference);
                child.TransferChildrenTo(loadInfo.loadedItem);
                child.DestroySelf(true);
            }
        }

        // Listeners are notified only after a single nested composite has been flattened.
        if (m_onLoadedCallback != null)
        {
            m_onLoadedCallback(loadInfo);
        }
    }

    /// <summary>
    /// Once a furniture is loaded, let Dummylib node loaded callback parent the furniture node
    /// </summary>
    private void OnFurnitureLoaded(Item item)
    {
        // Listeners parent the furniture first, and only then are the children moved and this item
        // destroyed.
        if(m_onLoadedCallback != null)
        {
            m_onLoadedCallback(new LORREDOR.Displayer.Items.ItemLoadInfo(item));
        }

        // Will never happen as this function is always called at the beginning of the import process
        if (AllChildren.Count > 0)
        {
            TransferChildrenTo(item);
        }
        
        DestroySelf(false);
    }

    /// <summary>
    /// Execute once a referenced lib element is available
    /// </summary>
    private void OnLibEntryAvailable(LibEntry libEntry)
    {
        if (libEntry != null)
        {
            Logger.Log("DummyLibItem : " + m_id + " lib entry : " + m_dummyLibItemModel.ExternalId + " received\n", Logger.DebugMask.ItemDebug);
            Finish(libEntry);
        }
        else
        {
            // On failure the item is marked as wrongly loaded, and listeners get a null item
            // before the destroy.
            Logger.LogError("Lib entry : " + m_dummyLibItemModel.ExternalId + " unavailable! Destroying item : " + m_id + "\n", this);

            // Change item status to wrong
            OnLoaded(false);

            if(m_onLoadedCallback != null)
            {
                m_onLoadedCallback(new LORREDOR.Displayer.Items.ItemLoadInfo((Item)null));
            }

            DestroySelf();
        }
    }

    /// <summary>
    /// Called once the asset containing the 3D of the lib item containing this item
    /// is downloaded
    /// </summary>
    private void OnContentLoaded()
    {
        // A missing asset transform is an error only when a 3D URL exists. Furniture and
        // composites without 3D continue to CreateItem.
        if(m_assetTransform == null)
        {
            if (!string.IsNullOrEmpty(m_dummyLibItemModel.LibEntry.CatalogItem.Model3D?.Asset?.Url))
            {
                Logger.LogError("Unable to create item as asset transform is undefined. Lib id : " + m_dummyLibItemModel.LibEntry.CatalogItem.Id + "\n", this);

                // Notification not displayed when loading scene
                if (!SceneManager.GetInstance().IsLoadingAnyScene && GuidelineManager.GetInstance() != null)
                {
                    NotificationFactory.NotificationController.DisplayNotification(
                    new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "Item #" + m_dummyLibItemModel.LibEntry.CatalogItem.Id + " 3D content is not valid", 2.0f),
                        NotificationSkin.Basic);
                }
                
                // Change item status to wrong
                OnLoaded(false);

                if (m_onLoadedCallback != null)
                {
                    m_onLoadedCallback(new LORREDOR.Displayer.Items.ItemLoadInfo((Item)null));
                }

                DestroySelf();

                return;
            }
        }

        // Creation runs as a coroutine because CreateItem waits for the end of the frame.
        StartCoroutine(CreateItem());
    }

    private void Update()
    {
        // Update polls only while waiting for the parent and otherwise disables itself, so it
        // costs nothing per frame.
        if(! m_waitingForParentToLoad)
        {
            enabled = false;
            return;
        }
        
        if(Parent != null)
        {
            if(!IsAboutToBeDestroyed)
            {
                Item parentItem = Parent as Item;
                // A parent whose id is -1 counts as ready. This is the same condition Finish uses.
                if (parentItem != null && (parentItem.IsLoaded || parentItem.m_id == -1))
                {
                    // Now we can safely query the asset manager
                    AssetManager.GetInstance().RequestLoadItemContent(this, OnContentLoaded);
                    m_waitingForParentToLoad = false;
                    enabled = false;
                }
            }
        }
        else
        {
            // With no parent yet, FindParent is retried every frame until one is found.
            FindParent();
        }
    }

    private void Finish(LibEntry libEntry)
    {       
        Logger.Log("Finish dummyLib Item " + libEntry.CatalogItem.Type, m_transform, Logger.DebugMask.ItemDebug);

        m_dummyLibItemModel.LibEntry = libEntry;

        // Composite entries skip the parent wait and go straight to OnContentLoaded.
        if (libEntry.CatalogItem.Type != _itemTypes.CompositeObject3D.Name)
        {
            if(libEntry.HasVisualRepresentation)
            {
                // If the parent is a splitter node we will parent this to its future big brother
                FindParent();

                Item parentItem = null;
                if (Parent != null)
                {
                    parentItem = Parent as Item;
                }

                // Content is requested only once the parent has loaded. Otherwise Update takes
                // over the wait.
                if (parentItem != null && (parentItem.IsLoaded || parentItem.m_id == -1))
                {
                    // Now we can safely query the asset manager
                    AssetManager.GetInstance().RequestLoadItemContent(this, OnContentLoaded);
                }
                else
                {
                    // Otherwise wait for parent to load
                    m_waitingForParentToLoad = true;
                    enabled = true;
                }
            }
            // special case for furnitures which are not linked to an asset bundle
            else if (libEntry.CatalogItem.Type != _itemTypes.Furniture.Name && libEntry.CatalogItem.Type != _itemTypes.Fixture.Name)
            {
                // Log error to inform that we couldn't find the 3D content to create the item
                // Most of the time this error is due to an incoherency from dispatch XML
                // either the item type is not in the correct item type table or the item doesn't belong to the correct category
                Logger.LogError("Unable to load content of item " + m_id + " of type : " + libEntry.CatalogItem.Type + " and libId : " + libEntry.CatalogItem.Id + " as asset bundle url is undefined!\n");

                // Notification not displayed when loading scene
                if (!SceneManager.GetInstance().IsLoadingAnyScene && !(bool)ScreenshoterManager.GetInstance())
                {
                    // The cast to bool uses Unity's object check, so the notification is skipped
                    // whenever a ScreenshoterManager exists.
                    NotificationFactory.NotificationController?.DisplayNotification(
                        new LORREDOR.UI.Interface.NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "Item #" + m_id + ", id: " + libEntry.CatalogItem.Id + " 3D content is undefined (Check asset bundle in database)", 2.0f),
                        NotificationSkin.Basic);
                }                

                // Change item status to wrong
                OnLoaded(false);

                // As the current item will be completely destroyed
                // We destroy the parenting in order to leave its children
                // orphan and search new parents !
                DestroySelf();

                // This callback runs after DestroySelf and receives this item, not null as in the
                // other failure paths.
                if (m_onLoadedCallback != null)
                {
                    m_onLoadedCallback(new LORREDOR.Displayer.Items.ItemLoadInfo(this));
                }
            }
            else
            {
                // furniture are not related to any asset bundle to download so they can be created
                OnContentLoaded();
            }
        }
        else
        {
            OnContentLoaded();
        }
    }
}
