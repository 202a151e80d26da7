/*
 * Builds a 3D fixture from a 2D guideline XML document and fills it with catalog items. The
 * document is taken from the SceneManager cache or downloaded, then parsed. InitBays counts the
 * bays, averages their centres and fetches any missing bay themes. OnBayThemesAvailable then walks
 * the XML tree through SearchPartsToCreate and GenerateGuideline2dPart, creating bay, shelf and
 * holder geometry and spawning DummyLibItem placeholders that load asynchronously. In mapping mode
 * a first pass (ScanG2dMapping, BayMappingInfo.BuildMapping) ranks bays and shelves, so items are
 * placed onto shelves of a separate mapping item instead of generated geometry. Completion needs
 * both m_isLoadingBay cleared and m_loadingItemsCount back at zero; stock copies are then
 * reparented vertically.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using LORREDOR.Displayer;
using LORREDOR.Displayer.Items;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Resources;
using LORREDOR.Displayer.Themes;
using LORREDOR.UI.Interface;
using LORREDOR.Utils;
using UnityEngine;

/// <summary>
/// Loading starts in Start, or once the parent Item has loaded, and ends in OnLoaded after the bay
/// pass and every spawned item or visual have reported back.
/// </summary>
[AddComponentMenu("LORREDOR/Displayer/Scene/Items/Behaviours/G2dItem")]
public class G2dItem : Item
{
    /// <summary>
    /// Typed view of Model, set by Init or CloneModel; OnPostClone and nearly every loading method
    /// dereference it.
    /// </summary>
    G2dItemModel m_g2dItemModel;
    /// <summary>
    /// Multicast delegate invoked with this item at the very end of OnLoaded, after base.OnLoaded
    /// has run.
    /// </summary>
    System.Action<Item> m_onLoadedCallback;
    /// <summary>
    /// One entry per bay in document order, so it can be indexed by m_currentBayDocumentIndex; each
    /// entry's index field holds the bay's rank by x instead.
    /// </summary>
    List<BayMappingInfo> m_bayMappingInfos;
    /// <summary>
    /// Set whenever an item, visual or canvas box child is spawned; cleared only in EndLoadingItem
    /// when the pending counter returns to zero.
    /// </summary>
    bool m_isLoadingItems;
    /// <summary>
    /// Number of asynchronous loads still pending: one per spawned dummy item or visual, plus
    /// stockSize - 1 per generated stock run. EndLoadingItem decrements it.
    /// </summary>
    int m_loadingItemsCount;
    /// <summary>
    /// Depth in metres available for stock behind each spawned item, keyed by item id;
    /// OnItemLoadedCheckStock divides it by the item's face depth to size the stock run. Allocated
    /// only in import mode.
    /// </summary>
    Dictionary<int, float> m_computedStockItemsStockAreaDepth;
    /// <summary>
    /// Holder type of each top-level spawned item, keyed by item id; items without an entry are
    /// treated as Default in OnItemLoaded.
    /// </summary>
    Dictionary<int, HolderType> m_itemsHolderType;
    /// <summary>
    /// Document size of each pending visual, keyed by the dummy item's id, used by OnVisualLoaded
    /// to rescale the loaded asset.
    /// </summary>
    Dictionary<int, LoadingVisual> m_loadingVisuals;
    /// <summary>
    /// True while bay geometry is being generated. Together with m_isLoadingItems it decides
    /// whether EndLoadingBay or EndLoadingItem makes the final OnLoaded(true) call.
    /// </summary>
    bool m_isLoadingBay;
    /// <summary>
    /// Root "Document" node of the guideline XML, either from the scene cache or freshly parsed.
    /// </summary>
    XmlNode m_xmlDocument;
    /// <summary>
    /// Number of bay nodes seen by InitBays; forced to 1 when a single BayIndex is selected and
    /// found.
    /// </summary>
    int m_baysCount;

    public XmlNode XmlDocument => m_xmlDocument;
    public int BaysCount => m_baysCount;
    /// <summary>
    /// Average of the bay centres in local metres, computed by InitBays; bay transforms are shifted
    /// by its x and z to centre the fixture horizontally.
    /// </summary>
    public Vector3 BaysLocalCenter => m_baysLocalCenter;
    public override bool CanHaveBlisterBehaviour => false;

    /// <summary>
    /// Copies bay count, centre and theme id from a reference G2dItem, then fetches the document
    /// from the scene cache again. m_g2dItemModel is dereferenced even when the reference is not a
    /// G2dItem, so the model must already be set, for example by CloneModel.
    /// </summary>
    public override void OnPostClone(Node referenceNode)
    {
        base.OnPostClone(referenceNode);
        
        G2dItem g2dItem = referenceNode as G2dItem;
        if (g2dItem != null)
        {
            m_baysCount       = g2dItem.m_baysCount;
            m_baysLocalCenter = g2dItem.m_baysLocalCenter;
            m_bayThemeId      = g2dItem.m_bayThemeId;
        }
        m_xmlDocument = SceneManager.GetInstance().GetGuideline2dDocument(m_g2dItemModel.ExternalId, m_g2dItemModel.Index);
    }

    /// <summary>
    /// A model of the wrong type leaves m_g2dItemModel null; the item is then destroyed and the
    /// component disabled, which also stops Unity from calling Start on it.
    /// </summary>
    public override void Init(int id, ItemModel itemModel)
    {
        base.Init(id, itemModel);
        m_g2dItemModel = itemModel as G2dItemModel;
        if (m_g2dItemModel == null)
        {
            Logger.LogError("Unable to init G2dItem as data model is undefined!\n");
            DestroySelf();
            enabled = false;
        }
    }

    /// <summary>
    /// A G2dItemModel reference goes through its copy constructor; any other model type is
    /// converted with a warning. Assigning Model afterwards makes the base class share the same
    /// instance.
    /// </summary>
    public override void CloneModel(ItemModel referenceModel)
    {
        if (referenceModel is G2dItemModel)
        {
            m_g2dItemModel = new G2dItemModel(referenceModel as G2dItemModel);
        }
        else
        {
            Logger.LogWarning("Cloning model whose type is not G2dItemModel\n");
            m_g2dItemModel = new G2dItemModel(referenceModel);
        }
        Model = m_g2dItemModel;
    }

    /// <summary>
    /// The cached guideline document is released only when no ScreenshoterManager exists and the
    /// model has both a non-empty ExternalId and Index, the same key pair used to fetch it.
    /// </summary>
    public override void DestroyAssetTransformGameobject(bool immediate = false)
    {
        base.DestroyAssetTransformGameobject(immediate);
        if (ScreenshoterManager.GetInstance() == null && m_g2dItemModel != null && !string.IsNullOrEmpty(m_g2dItemModel.ExternalId) && !string.IsNullOrEmpty(m_g2dItemModel.Index))
        {
            SceneManager.GetInstance().ReleaseGuideline2dDocument(m_g2dItemModel.ExternalId, m_g2dItemModel.Index);
        }
    }

    /// <summary>
    /// Both branches give the same result, because combining a delegate with null yields the other
    /// operand.
    /// </summary>
    public void AddOnLoadedCallback(System.Action<Item> callback)
    {
        if (m_onLoadedCallback == null)
        {
            m_onLoadedCallback = callback;
        }
        else
        {
            m_onLoadedCallback += callback;
        }
    }

    /// <summary>
    /// Removing a callback that was never added leaves the delegate unchanged.
    /// </summary>
    public void RemoveOnLoadedCallback(System.Action<Item> callback)
    {
        m_onLoadedCallback -= callback;
    }

    #region G2d Mapping

    /// <summary>
    /// Nothing is reloaded if m_isLoaded is already set. A child of an Item that is still loading
    /// waits for it, so the mapping and positioning work sees a loaded parent.
    /// </summary>
    public override void Start()
    {
        base.Start();
        
        if (m_isLoaded)
        {
            return;
        }
        Item parentItem = Parent as Item;
        if (parentItem != null && !parentItem.IsLoaded)
        {
            StartCoroutine(WaitForParentLoaded());
            return;
        }
        StartLoad();
    }

    /// <summary>
    /// Polls once per frame and reads Parent again on every pass, so a reparent during the wait is
    /// followed before StartLoad is called.
    /// </summary>
    IEnumerator WaitForParentLoaded()
    {
        Item parentItem = Parent as Item;
        while (!parentItem.IsLoaded)
        {
            yield return new WaitForEndOfFrame();
            parentItem = Parent as Item;
        }
        StartLoad();
    }

    /// <summary>
    /// Chooses where the document comes from. Import mode allocates the per-load dictionaries, then
    /// downloads when ForceDownload is set or the cache is empty. Otherwise the cache is tried
    /// first, then a download; with no ServicesManager the load fails and the item is destroyed.
    /// </summary>
    void StartLoad()
    {
        if (m_g2dItemModel.MappingMode)
        {
            // Replaced again in OnBayThemesAvailable before the mapping scan fills it.
            m_bayMappingInfos = new List<BayMappingInfo>();
        }
        
        if (m_g2dItemModel.ImportMode)
        {
            // These three dictionaries are used only by CreateItems, CreateVisual and their
            // callbacks, which GenerateGuideline2dPart reaches only in import mode; OnLoaded
            // clears them only in that mode.
            m_computedStockItemsStockAreaDepth = new Dictionary<int, float>();
            m_loadingVisuals = new Dictionary<int, LoadingVisual>();
            m_itemsHolderType = new Dictionary<int, HolderType>();
            m_loadingItemsCount = 0;
            if (m_g2dItemModel.ForceDownload)
            {
                ServicesManager.GetInstance().GetGuidelineSource(m_g2dItemModel.ExternalId, OnG2dXmlReceived);
            }
            else
            {
                XmlNode documentNode = SceneManager.GetInstance().GetGuideline2dDocument(m_g2dItemModel.ExternalId, m_g2dItemModel.Index);
                if (documentNode == null)
                {
                    ServicesManager.GetInstance().GetGuidelineSource(m_g2dItemModel.ExternalId, OnG2dXmlReceived);
                }
                else
                {
                    ImportG2dFromXml(documentNode);
                }
            }
        }
        else
        {
            XmlNode documentNode = SceneManager.GetInstance().GetGuideline2dDocument(m_g2dItemModel.ExternalId, m_g2dItemModel.Index);
            if (documentNode != null)
            {
                ImportG2dFromXml(documentNode);
            }
            else if (ServicesManager.GetInstance() != null)
            {
                ServicesManager.GetInstance().GetGuidelineSource(m_g2dItemModel.ExternalId, OnG2dXmlReceived);
            }
            else
            {
                // The catalog id is reported when the model has a library entry, otherwise the
                // literal "Guideline".
                Logger.LogError("Unable to download G2dItem document for G2d item : " + m_id.ToString() + " type : " + (m_g2dItemModel.LibEntry != null ? m_g2dItemModel.LibEntry.CatalogItem.Id : "Guideline") + ". Destroying item\n", this);
                OnLoaded(false);
                DestroySelf();
            }
        }
    }

    /// <summary>
    /// Refreshes the bounds of the mapping item or of this item, then applies the model's up axis,
    /// then runs base.OnLoaded, then the registered callbacks. In mapping mode the loader destroys
    /// itself two frames later, because its items were parented under the mapping item. Failure
    /// paths call this with false as well.
    /// </summary>
    public override void OnLoaded(bool success)
    {
        if (m_g2dItemModel.MappingItem != null)
        {
            m_g2dItemModel.MappingItem.UpdateBoundsFull();
            if (m_g2dItemModel.MappingMode)
            {
                StartCoroutine(DestroyOnNextFrame());
            }
        }
        else
        {
            UpdateBoundsFull();
            if (m_g2dItemModel.ImportMode)
            {
                // Clearing here drops per-item bookkeeping once every pending load has reported,
                // since this success path runs only after the counter reached zero.
                m_computedStockItemsStockAreaDepth.Clear();
                m_itemsHolderType.Clear();
                m_loadingVisuals.         Clear();
            }
        }
        // Only the first NodeObject is refreshed, and it must be a Pickable.
        if (NodeObjects != null && NodeObjects.Count > 0)
        {
            (NodeObjects[0] as Pickable).RefreshBounds();
        }
        
        // Up is the default orientation, so SetUpAxis runs only for other mappings.
        if (m_g2dItemModel.UpAxisMapping != UpAxisMapping.Up)
        {
            SetUpAxis(m_g2dItemModel.UpAxisMapping);
        }
        
        base.OnLoaded(success);

        if (m_onLoadedCallback != null)
        {
            m_onLoadedCallback.Invoke(this);
        }
    }

    /// <summary>
    /// Waits for two end-of-frame points before destroying, so the destruction never happens in the
    /// frame that scheduled it.
    /// </summary>
    IEnumerator DestroyOnNextFrame()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        DestroySelf();
    }

    /// <summary>
    /// Stores the document and needs a "children" node directly under it to find any bays.
    /// m_isLoadingBay is raised before InitBays so that item loads finishing during generation
    /// cannot trigger OnLoaded early. A document without children reports failure but the item is
    /// not destroyed.
    /// </summary>
    void ImportG2dFromXml(XmlNode documentNode)
    {
        if (documentNode != null)
        {
            m_xmlDocument = documentNode;
            XmlNode baysRootNode = documentNode.GetXmlNode("children");
            if (baysRootNode != null)
            {
                m_isLoadingBay = true;
                InitBays(baysRootNode);
            }
            else
            {
                Logger.LogWarning("Nothing to generate for 2d guideline : " + m_id.ToString() + "\n");
                OnLoaded(false);
            }
        }
        else
        {
            Logger.LogError("Unable to document node!\n");
        }
    }

    /// <summary>
    /// Runs once the bay themes are cached, either directly from InitBays or as the
    /// RequestBayThemes callback. It creates "baysRoot" as the asset transform, using the model's
    /// offset and scale, and prepares mapping data when needed. It then generates every part and
    /// closes the bay pass.
    /// </summary>
    void OnBayThemesAvailable()
    {
        Transform bayRootTransform = new GameObject("baysRoot").transform;
        bayRootTransform.parent = m_transform;
        bayRootTransform.localPosition = m_g2dItemModel.PositionOffset;
        bayRootTransform.localRotation = Quaternion.identity;
        bayRootTransform.localScale = m_g2dItemModel.AssetScale;
        m_assetTransform = bayRootTransform;
        
        XmlNode baysRootNode = m_xmlDocument.GetXmlNode("children");

        // Mapping mode scans the whole tree first, so bay ranks and shelf rows and columns exist
        // before GenerateGuideline2dPart asks GetCurrentShelfMappingInfo for them.
        if (m_g2dItemModel.MappingMode)
        {
            m_bayMappingInfos = new List<BayMappingInfo>();
            ScanG2dMapping(baysRootNode, Vector3.zero);
            for (int bayMappingInfosIndex = 0; bayMappingInfosIndex < m_bayMappingInfos.Count; bayMappingInfosIndex++)
            {
                BayMappingInfo bayMappingInfo = m_bayMappingInfos[bayMappingInfosIndex];
                // Bays that received no shelf during the scan keep null shelf infos and get no
                // mapping.
                if (bayMappingInfo.shelfMappingInfos != null)
                {
                    bayMappingInfo.BuildMapping();
                }
            }

            // GenerateGuideline2dPart advances these counters as it meets bays and shelves, so
            // they must restart at -1 before generation begins.
            m_currentBayDocumentIndex = -1;
            m_currentShelfDocumentIndex = -1;
        }
        else if (m_g2dItemModel.MappingItem != null)
        {
            // When an existing mapping item is supplied, this item sits on it and stays hidden;
            // only invisible shelves are generated, and they serve as parents for the items.
            Transform.position = m_g2dItemModel.MappingItem.Transform.position;
            Transform.rotation = m_g2dItemModel.MappingItem.Transform.rotation;
            IsVisible = false;
        }
        
        SearchPartsToCreate(baysRootNode, bayRootTransform);
        EndLoadingBay();
    }

    /// <summary>
    /// If no item load is pending, the whole load ends here. Otherwise only m_isLoaded is set, and
    /// EndLoadingItem calls OnLoaded(true) when the last item reports.
    /// </summary>
    void EndLoadingBay()
    {
        m_isLoadingBay = false;
        if (!m_isLoadingItems)
        {
            OnLoaded(true);
        }
        else
        {
            m_isLoaded = true;
        }
    }

    /// <summary>
    /// Parses the downloaded XML, takes the first "Document" element at any depth, caches it in the
    /// scene manager and imports it. The try block also wraps the import, which can run bay
    /// generation synchronously, so any exception from that work is logged with the full XML and
    /// ends in failure and destruction.
    /// </summary>
    void OnG2dXmlReceived(string sG2dXml)
    {
        Debug.Log("OnG2dXmlReceived");
        try
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, the parser does not fetch external DTDs or entities the text
            // refers to.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(sG2dXml);

            XmlNodeList rootNodeList = xmlDoc.GetElementsByTagName("Document");
            if (rootNodeList.Count > 0)
            {
                XmlNode rootNode = rootNodeList[0];
                
                // SaveInSceneDocument is passed through to decide how the scene manager keeps this
                // document.
                SceneManager.GetInstance().RegisterGuideline2dDocument(m_g2dItemModel.ExternalId, m_g2dItemModel.Index, rootNode, m_g2dItemModel.SaveInSceneDocument);
                
                m_isLoadingBay = true;
                ImportG2dFromXml(rootNode);
            }
            else
            {
                Logger.LogError("Unable to find document node!\n");
                OnLoaded(false);
                DestroySelf();
            }
        }
        catch (System.Exception e)
        {
            Logger.LogError("Error while loading G2dItem : " + m_id.ToString() + " xml document : " + e + "\nXML :\n" + sG2dXml + "\n");
            OnLoaded(false);
            DestroySelf();
        }
    }

    /// <summary>
    /// Counts direct "bay" children (case-insensitive) and warns about other children, which are
    /// skipped. Theme ids missing from the asset cache are collected once each, and bay centres are
    /// summed. With BayIndex &gt;= 0 only the bay whose ordinal equals BayIndex is considered; if
    /// BayIndex is past the last bay, nothing is summed and no theme is requested.
    /// </summary>
    void InitBays(XmlNode baysRootNode)
    {
        m_baysLocalCenter = Vector3.zero;
        
        Vector3 bayPosition;
        Vector3 baySize;

        List<string> nonCachedThemeIds = new List<string>();
        
        bool hasBayNode = false;
        
        foreach (XmlNode bayNode in baysRootNode.ChildNodes)
        {
            if (bayNode.Name.ToLower().Equals("bay"))
            {
                // m_baysCount holds the ordinal of the current bay here, because it is incremented
                // only after each bay has been handled.
                if (m_g2dItemModel.BayIndex < 0 || m_g2dItemModel.BayIndex == m_baysCount)
                {
                    XmlAttribute themeIdAttribute = bayNode.Attributes["themeId"];
                    if (themeIdAttribute != null)
                    {
                        string themeId = themeIdAttribute.Value;
                        if (!AssetManager.GetInstance().HasBayTheme(themeId))
                        {
                            if (!nonCachedThemeIds.Contains(themeId))
                            {
                                nonCachedThemeIds.Add(themeId);
                            }
                        }
                    }

                    bayPosition = ParseNodePosition(bayNode);
                    baySize     = ParseNodeSize(bayNode);
                    // Centre of a bay in local metres; y comes from the height alone. Example:
                    // x=1000, width=1200, height=2000, depth=600 gives (1.6, 1.0, 0.3).
                    Vector3 localBayCenter = new Vector3(bayPosition.x + 0.5f * baySize.x, 0.5f * baySize.y, bayPosition.z + 0.5f * baySize.z);
                    m_baysLocalCenter += localBayCenter;

                    // The selected bay is found: the count becomes 1 and the centre holds only
                    // this bay, because earlier bays failed the test above and were never summed.
                    if (m_g2dItemModel.BayIndex == m_baysCount)
                    {
                        m_baysCount = 1;
                        hasBayNode = true;
                        break;
                    }
                }
                hasBayNode = true;
                
                m_baysCount++;
            }
            else
            {
                Logger.LogWarning(Model.GetExternalId() + " - Child node is not a bay node : " + bayNode.Name + ". It will be ignored, along with its children\n");
            }
        }

        // With no bay, destruction is scheduled and a notification is shown. EndLoadingBay still
        // runs, and since no item is loading it reports OnLoaded(true).
        if (!hasBayNode)
        {
            Logger.LogWarning("G2dItem: " + Model.GetExternalId() + " does not have any bays, it cannot be imported \n");
            // Destroy G2dItem loader item with no bay. Bays can be invalid canvases (too small, etc.)
            StartCoroutine(DestroyOnNextFrame());
            NotificationFactory.NotificationController?.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Warning, "guideline.3d.notification.canvasNotSupported", 4f), NotificationSkin.Basic);
            EndLoadingBay();

            return;
        }
        
        if (m_baysCount > 1)
        {
            // Example: centres (1.6, 1, 0.3) and (2.8, 1, 0.3) average to (2.2, 1, 0.3).
            m_baysLocalCenter /= (float)m_baysCount;
        }
        
        // Download missing bay themes before continuing theme id is found in themes setup collection but not in downloaded cache
        if (nonCachedThemeIds.Count > 0)
        {
            // Generation continues in OnBayThemesAvailable once the themes arrive; when all themes
            // are already cached it runs synchronously in the else branch.
            AssetManager.GetInstance().RequestBayThemes(nonCachedThemeIds, OnBayThemesAvailable);
        }
        else
        {
            OnBayThemesAvailable();
        }
    }

    #endregion G2d Mapping
    
    #region Parsing Methods

    /// <summary>
    /// Mapping pre-pass that recurses through "children" nodes only, accumulating positions down
    /// the tree. Each bay is recorded with its rank by x, and each shelf is added to the most
    /// recently scanned bay, so a shelf met before any bay would index -1. A shelf's y is made
    /// relative to the scan root by adding the parent position's y.
    /// </summary>
    void ScanG2dMapping(XmlNode rootNode, Vector3 parentPosition)
    {
        foreach (XmlNode childNode in rootNode.ChildNodes)
        {
            string childNodeType = childNode.Name.ToLower();

            Vector3 nodePosition = ParseNodePosition(childNode);

            // Bays and shelves ordering
            if (childNodeType.Equals("bay"))
            {
                // Reorders bay infos as 2D guidelines bays are not always ordered from outside the store to the back.
                // A first generation pass is made to compute the real order of the bays, before generating the items
                int indexToInsert = m_bayMappingInfos.Count;
                // The insertion rank is the smallest rank among already scanned bays whose x is at
                // or above the new x. Example: bays at x 3, 1, 2 in document order end with ranks
                // 2, 0, 1; on equal x the later bay ranks first.
                for (int bayMappingInfosIndex = 0; bayMappingInfosIndex < m_bayMappingInfos.Count; bayMappingInfosIndex++)
                {
                    BayMappingInfo currentBayMappingInfo = m_bayMappingInfos[bayMappingInfosIndex];
                    

                    if (nodePosition.x <= currentBayMappingInfo.bayPosition.x && currentBayMappingInfo.index < indexToInsert)
                    {
                        indexToInsert = currentBayMappingInfo.index;
                    }
                }
                // Every bay at or above the insertion rank moves up one, keeping the ranks a
                // permutation of 0..Count-1.
                if (indexToInsert < m_bayMappingInfos.Count)
                {
                    for (int bayMappingInfosIndex = 0; bayMappingInfosIndex < m_bayMappingInfos.Count; bayMappingInfosIndex++)
                    {
                        BayMappingInfo currentBayMappingInfo = m_bayMappingInfos[bayMappingInfosIndex];
                        if (currentBayMappingInfo.index >= indexToInsert)
                        {
                            currentBayMappingInfo.index++;
                        }
                    }
                }

                // The list itself stays in document order; only the index field carries the sorted
                // rank.
                m_bayMappingInfos.Add(new BayMappingInfo(indexToInsert, nodePosition));
            }
            else if (childNodeType.Equals("shelf"))
            {
                BayMappingInfo currentBayMappingInfo = m_bayMappingInfos[m_bayMappingInfos.Count - 1];
                nodePosition.y += parentPosition.y;
                currentBayMappingInfo.AddShelf(nodePosition);
            }
            
            XmlNode childrenRootNode = childNode.GetXmlNode("children");
            if (childrenRootNode != null)
            {
                ScanG2dMapping(childrenRootNode, parentPosition + nodePosition);
            }
        }
    }

    /// <summary>
    /// Depth-first generation walk. For each node the part itself is generated first, then its
    /// "parts" nodes (shelves), each followed by that shelf's own "children", and finally the
    /// node's "children". A node that generates nothing passes its parent transform down.
    /// GenerateGuideline2dPart advances the bay and shelf counters in exactly this walk order.
    /// </summary>
    void SearchPartsToCreate(XmlNode rootNode, Transform parentTransform)
    {
        foreach (XmlNode childNode in rootNode.ChildNodes)
        {
            Transform generatedTransform = null;
            GenerateGuideline2dPart(childNode, parentTransform, ref generatedTransform);
            if (generatedTransform == null)
            {
                generatedTransform = parentTransform;
            }
            
            XmlNode shelvesRootNode = childNode.GetXmlNode("parts");
            if (shelvesRootNode != null)
            {
                // Declared outside the loop and passed by ref: GenerateGuideline2dPart assigns it
                // only when it creates something, so a later shelf that creates nothing reuses the
                // previous shelf's transform for its children.
                Transform shelfTransform = null;
                foreach (XmlNode shelfNode in shelvesRootNode)
                {
                    GenerateGuideline2dPart(shelfNode, generatedTransform, ref shelfTransform);
                    if (shelfTransform == null)
                    {
                        shelfTransform = generatedTransform;
                    }

                    XmlNode shelfChildrenRootNode = shelfNode.GetXmlNode("children");
                    if (shelfChildrenRootNode != null)
                    {
                        SearchPartsToCreate(shelfChildrenRootNode, shelfTransform);
                    }
                }
            }
            
            XmlNode childrenRootNode = childNode.GetXmlNode("children");
            if (childrenRootNode != null)
            {
                SearchPartsToCreate(childrenRootNode, generatedTransform);
            }
        }
    }

    /// <summary>
    /// Reads x, y and z as millimetres in invariant culture (exponents allowed) and returns metres;
    /// a missing attribute stays 0 and a malformed number makes float.Parse throw. y is negated to
    /// flip the document's vertical axis into Unity's. Example: x="1500" y="200" gives (1.5, -0.2,
    /// 0).
    /// </summary>
    Vector3 ParseNodePosition(XmlNode node)
    {
        Vector3 nodePosition = Vector3.zero;
        
        string nodeXCoordinate;
        if (node.HasAttribute("x", out nodeXCoordinate))
        {
            nodePosition.x = float.Parse(nodeXCoordinate, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
        }

        string nodeYCoordinate;
        if (node.HasAttribute("y", out nodeYCoordinate))
        {
            nodePosition.y = -float.Parse(nodeYCoordinate, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
        }
        
        string nodeZCoordinate;
        if (node.HasAttribute("z", out nodeZCoordinate))
        {
            nodePosition.z = float.Parse(nodeZCoordinate, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
        }
        nodePosition /= 1000f; // convert mm to m
        return nodePosition;
    }

    /// <summary>
    /// Reads width, height and depth in millimetres and returns metres without any sign change;
    /// missing attributes give 0. Example: width="1200" height="300" gives (1.2, 0.3, 0).
    /// </summary>
    Vector3 ParseNodeSize(XmlNode node)
    {
        Vector3 nodeSize = Vector3.zero;
        
        string nodeWidth;
        if (node.HasAttribute("width", out nodeWidth))
        {
            nodeSize.x = float.Parse(nodeWidth, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
        }

        string nodeHeight;
        if (node.HasAttribute("height", out nodeHeight))
        {
            nodeSize.y = float.Parse(nodeHeight, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
        }                    
        string nodeDepth;
        if (node.HasAttribute("depth", out nodeDepth))
        {
            nodeSize.z = float.Parse(nodeDepth, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture);
        }
        nodeSize /= 1000f; // convert mm to m

        return nodeSize;
    }

    /// <summary>
    /// Rotation in whole degrees; a missing attribute gives 0 silently, while a value that is not
    /// an integer (for example "90.5") is logged and also gives 0.
    /// </summary>
    int ParseRotation(XmlNode node)
    {
        string nodeRotation;
        if (node.HasAttribute("rotation", out nodeRotation))
        {
            int rotation;
            if (int.TryParse(nodeRotation, out rotation))
            {
                return rotation;
            }
            else
            {
                Logger.LogError("Unable to parse rotation from : " + nodeRotation + "\n");
            }
        }

        return 0;
    }

    /// <summary>
    /// Only 90, 180 and 270 are mapped; any other value, such as 360 or -90, logs an error and
    /// falls back to Up. Callers pass only positive rotations.
    /// </summary>
    UpAxisMapping GetAxisMappingFromRotation(int rotation)
    {
        switch (rotation)
        {
            case 90:
            {
                return UpAxisMapping.Left;
            }
            case 180:
            {
                return UpAxisMapping.Bottom;
            }
            case 270:
            {
                return UpAxisMapping.Right;
            }
            default:
            {
                Logger.LogError("Unsupported 2D rotation : " + rotation.ToString() + "\n");
                return UpAxisMapping.Up;
            }
        }
    }

    #endregion Parsing

    #region Part generation
    
    /// <summary>
    /// Part types skipped by GenerateGuideline2dPart. The leading and trailing semicolons make the
    /// lookup match whole names only, so "shelf" is not matched by "shelfzone". Visuals and
    /// products in this list are created through CreateItems and CreateVisual instead.
    /// </summary>
    static string m_hideList = ";shelfzone;shelfbackground;zone;cloth;cosmetic;niche;canvas;mannequin;mannequinwoman;visual;accessory;tester;cosmetictester;textileaccessory;product;tobacco;shoes;bottle;factice;";

    /// <summary>
    /// Width and height in metres of the axis snap collider placed under each holder; its depth is
    /// the holder length.
    /// </summary>
    static Vector2 m_defaultHangerSnapColliderDimensions = new Vector2(0.2f, 0.325f);
    
    /// <summary>
    /// Height in metres added to "hangerfront" holders only.
    /// </summary>
    static float m_defaultHangerFrontVerticalOffset = 0.05f;
    /// <summary>
    /// Subtracted, after conversion to this item's orientation, from the snap anchor offset of
    /// items on side hangers; 612 plays the same role for front hangers.
    /// </summary>
    static Vector3 m_defaultHangerSideItemOffset = new Vector3(0f, 0.01f, -0.01f);
    static Vector3 m_defaultHangerFrontItemOffset = new Vector3(-0.005f, 0.004f, 0f);
    
    /// <summary>
    /// Document-order ordinals of the bay and shelf being generated; -1 means none yet. The shelf
    /// ordinal restarts at every bay, and both index m_bayMappingInfos and its shelf lists.
    /// </summary>
    private int m_currentBayDocumentIndex = -1;
    private int m_currentShelfDocumentIndex = -1;
    
    /// <summary>
    /// Stock copies produced by CreateStock, keyed by the original item's transform;
    /// TryReparentStackedStockItems matches an entry to its parent transform's entry.
    /// </summary>
    private readonly Dictionary<Transform, List<NodeReference>> _stockNodeReferencesListByRootTransform = new();

    /// <summary>
    /// mappingIndex[0] is the shelf's column within its row and mappingIndex[1] its row; both stay
    /// -1 until BuildMapping runs.
    /// </summary>
    private class ShelfMappingInfo
    {
        public Vector3 shelfPosition;
        public int[] mappingIndex;
        public ShelfMappingInfo(Vector3 shelfPosition)
        {
            this.shelfPosition = shelfPosition;
            this.mappingIndex = new int[2]{ -1, -1};
        }
    }
    
    /// <summary>
    /// Shelves recorded for one bay during the mapping scan; index is the bay's rank by x among all
    /// bays.
    /// </summary>
    private class BayMappingInfo
    {
        /// <summary>
        /// Shelves whose y differs from a row's running average by at most this value join that
        /// row.
        /// </summary>
        static float m_groupShelvesDistanceThresholdY = 0.05f; // in meter
        
        /// <summary>
        /// If all shelves of a row spread over less than this in x, they are treated as one stacked
        /// column.
        /// </summary>
        static float m_groupShelvesDistanceThresholdX = 0.01f; // in meter

        public List<ShelfMappingInfo> shelfMappingInfos;
        public int index;
        public Vector3 bayPosition;
        public BayMappingInfo(int index, Vector3 bayPosition)
        {
            this.shelfMappingInfos = null;
            this.index = index;
            this.bayPosition = bayPosition;
        }

        public void AddShelf(Vector3 shelfPosition)
        {
            if (shelfMappingInfos == null)
            {
                shelfMappingInfos = new List<ShelfMappingInfo>();
            }
            ShelfMappingInfo newShelfMappingInfo = new ShelfMappingInfo(shelfPosition);
            shelfMappingInfos.Add(newShelfMappingInfo);
        }

        /// <summary>
        /// Assigns each shelf a row, then a column. Rows come from shelves sorted by ascending y,
        /// so row 0 holds the lowest shelves, and each row keeps a running average y. The sorted
        /// list holds the same ShelfMappingInfo objects, so writing mappingIndex updates the bay's
        /// own entries.
        /// </summary>
        public void BuildMapping()
        {
            // Group shelf per common y value

            List<ShelfMappingInfo> sortedMappingInfos = new List<ShelfMappingInfo>(shelfMappingInfos);
            sortedMappingInfos.Sort((s1, s2) => s1.shelfPosition.y > s2.shelfPosition.y ? 1 : (s1.shelfPosition.y < s2.shelfPosition.y ? -1 : 0));

            List<int> shelfPerRowCount = new List<int>();
            List<float> privateAverageYValue = new List<float>();
            for (int sortedMappingInfosIndex = 0; sortedMappingInfosIndex < sortedMappingInfos.Count; sortedMappingInfosIndex++)
            {
                ShelfMappingInfo currentShelfMappingInfo = sortedMappingInfos[sortedMappingInfosIndex];
                bool groupCreated = false;
                for (int privateAverageYValueIndex = 0; privateAverageYValueIndex < privateAverageYValue.Count; privateAverageYValueIndex++)
                {
                    float yValue = privateAverageYValue[privateAverageYValueIndex];
                    if (Mathf.Abs(currentShelfMappingInfo.shelfPosition.y - yValue) <= m_groupShelvesDistanceThresholdY)
                    {
                        groupCreated = true;
                        int shelfCount = shelfPerRowCount[privateAverageYValueIndex];
                        // Incremental mean. Example: a row at -1.00 with one shelf receiving -0.98
                        // becomes 1/2 * (1 * -1.00 - 0.98) = -0.99 with two shelves; a shelf at
                        // -0.50 is 0.49 away and starts row 1.
                        privateAverageYValue[privateAverageYValueIndex] = 1f / (shelfCount + 1) * (((float)shelfCount) * yValue + currentShelfMappingInfo.shelfPosition.y);
                        shelfPerRowCount[privateAverageYValueIndex]++;
                        currentShelfMappingInfo.mappingIndex[1] = privateAverageYValueIndex;
                        break;
                    }
                }
                // Start a new row/floor
                if (!groupCreated)
                {
                    currentShelfMappingInfo.mappingIndex[1] = privateAverageYValue.Count;
                    privateAverageYValue.Add(currentShelfMappingInfo.shelfPosition.y);
                    shelfPerRowCount.Add(1);
                }
            }

            // Group shelf per common x value
            sortedMappingInfos.Sort((s1, s2) => s1.shelfPosition.x > s2.shelfPosition.x ? 1 : (s1.shelfPosition.x < s2.shelfPosition.x ? -1 : 0));
            // Columns are numbered along ascending x within each row. Example: shelves at x 0.0
            // and 0.6 get columns 0 and 1, while shelves at x 0.0 and 0.005 both get column 0.
            for (int indexY = 0; indexY < shelfPerRowCount.Count; indexY++)
            {
                int shelfCountY = shelfPerRowCount[indexY];

                // A step of 1 numbers the shelves 0, 1, 2...; a step of 0 gives every shelf of a
                // stacked row column 0. A single-shelf row always gets column 0.
                int checkPosition = 1;
                if (shelfCountY > 1)
                {
                    float min = float.PositiveInfinity;
                    float max = float.NegativeInfinity;
                    for (int shelfMappingInfosIndex = 0; shelfMappingInfosIndex < sortedMappingInfos.Count; shelfMappingInfosIndex++)
                    {
                        ShelfMappingInfo shelfInfo = sortedMappingInfos[shelfMappingInfosIndex];
                        if (shelfInfo.mappingIndex[1] != indexY) continue;
                        float x = shelfInfo.shelfPosition.x;
                        if (x < min) min = x;
                        if (x > max) max = x;
                    }
                    float deltaX = max - min;
                    if (deltaX < m_groupShelvesDistanceThresholdX)
                    {
                        checkPosition = 0;
                    }
                }
                
                int currentPosition = 0;
                for (int shelfMappingInfosIndex = 0; shelfMappingInfosIndex < sortedMappingInfos.Count; shelfMappingInfosIndex++)
                {
                    ShelfMappingInfo currentShelfMappingInfo = sortedMappingInfos[shelfMappingInfosIndex];
                    if (currentShelfMappingInfo.mappingIndex[1] == indexY)
                    {
                        currentShelfMappingInfo.mappingIndex[0] = currentPosition;
                        currentPosition += checkPosition;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates the scene object for one XML node, or spawns its items. Hidden types and zero-size
    /// parts return first, then the bay and shelf counters advance and the BayIndex filter applies.
    /// Shelf testers, shelf products and shelf fronts only spawn items and only in import mode;
    /// mapping mode creates nothing else. Other parts are built under the bay, and with a mapping
    /// item only invisible shelves are built. generatedTransform is assigned only when something is
    /// created.
    /// </summary>
    public void GenerateGuideline2dPart(XmlNode partNode, Transform parentTransform, ref Transform generatedTransform)
    {
        string partType = partNode.Name.ToLower();
        
        if (m_hideList.Contains(";" + partType + ";"))
        {
            return;
        }

        Vector3 partPosition = ParseNodePosition(partNode);
        Vector3 partSize     = ParseNodeSize(partNode);
        
        // Shelf fronts skip the size test, so a zero-size front can still carry visuals.
        if (!partType.Equals("visual") && !partType.Equals("shelffront"))
        {
            // A zero or negative size on any axis skips the node, and this happens before the
            // counters advance, so such a bay or shelf takes no ordinal.
            if (partSize.x < Mathf.Epsilon || partSize.y < Mathf.Epsilon || partSize.z < Mathf.Epsilon)
            {
                return;
            }
        }
        
        if (partType.Equals("bay"))
        {
            m_currentBayDocumentIndex++;
            m_currentShelfDocumentIndex = -1;
        }
        else if (partType.Equals("shelf"))
        {
            m_currentShelfDocumentIndex++;
        }

        
        // With a single bay selected, parts of other bays are skipped. The counters have already
        // advanced, so ordinals stay those of the whole document.
        if (m_g2dItemModel.BayIndex >= 0 && m_g2dItemModel.BayIndex != m_currentBayDocumentIndex)
        {
            return;
        }

        // Items on a shelf tester are placed relative to the shelf that holds it, found two levels
        // up (the shelf node, then its container). They get a stock depth of 0, so
        // OnItemLoadedCheckStock computes floor(0 / face) = 0 and never adds stock copies.
        if (partType.Equals("shelftester"))
        {
            if (m_g2dItemModel.ImportMode)
            {
                XmlNode shelfChildrenRootNode = partNode.GetXmlNode("children");
                if (shelfChildrenRootNode == null)
                {
                    return;                    
                }
                // Retrieve the size of the parent shelf node = shelf background
                XmlNode parentShelfNode = partNode.ParentNode.ParentNode;
                Vector3 parentShelfSize = ParseNodeSize(parentShelfNode);

                // Global transform and shelfInfo are computed per bay, default is bay as mapping shelves are  children of bays
                Transform parentTransformOverride = parentTransform;
                Vector3 shelfInfoOverride         = Vector3.zero;

                // Offset from the shelf's corner to its centre. Example: shelf size (1.2, 0.4,
                // 0.6) and part position (0.1, -0.05, 0) give positionOverride (-0.5, 0.15, -0.3).
                Vector3 localOffset = new Vector3(0.5f * parentShelfSize.x, -0.5f * parentShelfSize.y, 0.5f * parentShelfSize.z);

                
                // On a mapped shelf, items are parented to the mapped shelf; y is not recentred
                // and depth is centred on half the mapped shelf's depth.
                if (m_g2dItemModel.MappingMode)
                {
                    if (!GetCurrentShelfMappingInfo(out parentTransformOverride, out shelfInfoOverride))
                    {
                        Logger.LogError("Mapping shelf is undefined!\n");
                        return;
                    }
                    
                    {
                        // As these items are children of shelf background (and shelf background mapping is  integer in size)
                        // I must negate some rounding made by background mapping by modifying the calculus that determines the center of the root node of this shelftester
                        float localDepthCompensation = 0.5f * shelfInfoOverride.z;
                        localOffset = new Vector3(0.5f * parentShelfSize.x, 0, localDepthCompensation);
                    }
                }
                
                Vector3 positionOverride = partPosition - localOffset;

                // Then create the items
                CreateItems(shelfChildrenRootNode.ChildNodes, parentTransformOverride, positionOverride, 0f, HolderType.Default);
            }

            return;
        }

        // Same placement as shelf testers, but the product area's depth becomes the stock depth of
        // its items.
        if (partType.Equals("shelfproduct"))
        {
            if (m_g2dItemModel.ImportMode)
            {
                XmlNode shelfChildrenRootNode = partNode.GetXmlNode("children");
                if (shelfChildrenRootNode == null)
                {
                    return;                    
                }
                // Retrieve the size of the parent shelf node = shelf background
                XmlNode parentShelfNode = partNode.ParentNode.ParentNode;
                Vector3 parentShelfSize = ParseNodeSize(parentShelfNode);

                // Global transform and shelfInfo are computed per bay, default is bay as mapping shelves are  children of bays
                Transform parentTransformOverride = parentTransform;
                Vector3 shelfInfoOverride         = Vector3.zero;
                float stockAreaDepthOverride      = partSize.z;
                
                    
                Vector3 localOffset = new Vector3(0.5f * parentShelfSize.x, -0.5f * parentShelfSize.y, 0.5f * parentShelfSize.z);
                    
                if (m_g2dItemModel.MappingMode)
                {
                    if (!GetCurrentShelfMappingInfo(out parentTransformOverride, out shelfInfoOverride))
                    {
                        Logger.LogError("Mapping shelf is undefined!\n");
                        return;
                    }

                    // Scales the document depth to the mapped shelf. Example: product depth 0.4 on
                    // a 0.6 document shelf mapped to 0.45 gives 0.4 * 0.45 / 0.6 = 0.3.
                    stockAreaDepthOverride = partSize.z * shelfInfoOverride.z / parentShelfSize.z;
                    
                    {
                        // As these items are children of shelf background (and shelf background mapping is  integer in size)
                        // I must negate some rounding made by background mapping by modifying the calculus that determines the center of the root node of this shelftester
                        float localDepthCompensation = 0.5f * shelfInfoOverride.z;
                        localOffset = new Vector3(0.5f * parentShelfSize.x, 0, localDepthCompensation);
                    }
                }
                
                Vector3 positionOverride = partPosition - localOffset;
                
                // Then create the items
                CreateItems(shelfChildrenRootNode.ChildNodes, parentTransformOverride, positionOverride, stockAreaDepthOverride, HolderType.Default);
            }

            return;
        }

        // Every child of a shelf front is spawned as a visual, whatever its type; in mapping mode
        // the mapped shelf's transform becomes the parent, and the size it returns is not used.
        if (partType.Equals("shelffront"))
        {
            if (m_g2dItemModel.ImportMode)
            {
                XmlNode childrenRootNode = partNode.GetXmlNode("children");
                if (childrenRootNode == null)
                {
                    return;
                }
                
                // Global transform is override per bay 
                Transform parentTransformOverride = parentTransform;
                Vector3 dummyParameter            = Vector3.zero;
                
                if (m_g2dItemModel.MappingMode &&
                    !GetCurrentShelfMappingInfo(out parentTransformOverride, out dummyParameter))
                {
                    Logger.LogError("Mapping shelf is undefined!\n");
                    return;
                }

                foreach (XmlNode shelfFrontChildNode in childrenRootNode.ChildNodes)
                {
                    CreateVisual(shelfFrontChildNode, parentTransformOverride);
                }
            }

            return;
        }
        
        // Mapping mode builds no geometry; it only places items through the three shelf branches
        // above.
        if (m_g2dItemModel.MappingMode)
        {
            return;
        }

        // Bays are positioned relative to the averaged bay centre in x and z, so the whole fixture
        // is centred on baysRoot horizontally; y is left as in the document.
        if (partType.Equals("bay"))
        {
            generatedTransform = new GameObject("Bay").transform;
            generatedTransform.parent        = parentTransform;
            generatedTransform.localPosition = partPosition + new Vector3(-m_baysLocalCenter.x, 0f, -m_baysLocalCenter.z);
            generatedTransform.localRotation = Quaternion.identity;
            generatedTransform.localScale    = Vector3.one;
            
            // The theme of the current bay applies to every part created after it until the next
            // bay node; "-1" means the default theme.
            m_bayThemeId = "-1";
            XmlAttribute themeIdAttribute = partNode.Attributes["themeId"];
            if (themeIdAttribute != null)
            {
                m_bayThemeId = themeIdAttribute.Value;
            }
        }
        else
        {
            if (m_g2dItemModel.MappingItem == null)
            {
                // An empty transform at the part position; it gets no size or scale, and its
                // descendants are generated under it.
                if (partType.Equals("blisterbox"))
                {
                    GameObject blisterBoxRootNode = new GameObject("BlisterBox");
                    generatedTransform                    = blisterBoxRootNode.transform;
                    generatedTransform.parent        = parentTransform;
                    generatedTransform.localPosition = partPosition;
                    generatedTransform.localRotation = Quaternion.identity;
                }
                else if (partType.Equals("blisterholders"))
                {
                    // Each child except light boxes becomes a front hanger whose length is the
                    // absolute z of the child's position, with zero height. The holder name
                    // "blister" keeps the hanger front vertical offset off.
                    GameObject blisterHoldersRootNode = new GameObject("BlisterHolders");
                    generatedTransform                    = blisterHoldersRootNode.transform;
                    generatedTransform.parent        = parentTransform;
                    generatedTransform.localPosition = partPosition;
                    generatedTransform.localRotation = Quaternion.identity;
                    
                    XmlNode childrenRootNode = partNode.GetXmlNode("children");
                    if (childrenRootNode != null)
                    {
                        float lastHolderDepth = 0f;
                        foreach (XmlNode child in childrenRootNode)
                        {
                            if (!child.Name.ToLower().Equals("lightbox"))
                            {
                                Vector3 childPosition = ParseNodePosition(child);
                                Vector3 childSize     = ParseNodeSize(child);
                                lastHolderDepth = Mathf.Abs(childPosition.z);
                                CreateHolder(generatedTransform, childPosition, new Vector3(childSize.x, 0, lastHolderDepth), HolderType.HangerFront, "blister");
                            }
                        }

                        // Items are parented to the bay-level transform with the part position as
                        // offset, not to BlisterHolders; the last holder's depth becomes their
                        // stock depth.
                        if (m_g2dItemModel.ImportMode)
                        {
                            CreateItems(childrenRootNode.ChildNodes, parentTransform, partPosition, lastHolderDepth, HolderType.HangerFront);
                        }
                    }
                }
                else if (partType.Equals("hangerfront") || partType.Equals("blister"))
                {
                    // Items hang from the holder, and the part depth is their stock depth.
                    CreateHolder(parentTransform, partPosition, partSize, HolderType.HangerFront, partType);
                    if (m_g2dItemModel.ImportMode)
                    {
                        XmlNode childrenRootNode = partNode.GetXmlNode("children");
                        if (childrenRootNode != null)
                        {
                            CreateItems(childrenRootNode.ChildNodes, parentTransform, partPosition, partSize.z, HolderType.HangerFront);
                        }
                    }
                }
                else if (partType.Equals("hangerside"))
                {
                    // Side hangers run along x; their items are not checked for stock.
                    CreateHolder(parentTransform, partPosition, partSize, HolderType.HangerSide, partType);
                    if (m_g2dItemModel.ImportMode)
                    {
                        XmlNode childrenRootNode = partNode.GetXmlNode("children");
                        if (childrenRootNode != null)
                        {
                            CreateItems(childrenRootNode.ChildNodes, parentTransform, partPosition, partSize.z, HolderType.HangerSide);
                        }
                    }
                }
                else
                {
                    // Any other type is built from a theme part named after the node and stretched
                    // to the document size. The shift by scaled half-extents turns the document
                    // corner (minimum x, top, front) into the mesh centre, for a mesh centred on
                    // its origin. Example: size (1.2, 0.3, 0.6) at (0, -0.5, 0) puts the centre at
                    // (0.6, -0.65, 0.3).
                    GameObject partGameObject = null;
                    CreatePartObject(partNode.Name, out partGameObject, IsVisible, parentTransform);
                    generatedTransform = partGameObject.transform;
                    
                    MeshFilter partMeshFilter  = partGameObject.GetComponentInChildren<MeshFilter>();
                    Bounds modelBounds         = partMeshFilter.mesh.bounds; // WARNING : World space bounds are incorrect! Use mesh bounds and compute global bounds by multiplying by scale
                    Vector3 modelBoundsExtents = modelBounds.extents;
                    
                    Vector3 meshScale = new Vector3(partSize.x / modelBounds.size.x, partSize.y / modelBounds.size.y, partSize.z / modelBounds.size.z);
                    generatedTransform.localPosition = partPosition + new Vector3(modelBoundsExtents.x * meshScale.x, -modelBoundsExtents.y * meshScale.y, modelBoundsExtents.z * meshScale.z); 
                    generatedTransform.localRotation = Quaternion.identity;
                    generatedTransform.localScale    = meshScale;
                    
                    if (m_g2dItemModel.ImportMode)
                    {
                        XmlNode childrenRootNode = partNode.GetXmlNode("children");
                        if (childrenRootNode != null)
                        {
                            // Items take the scaled part as their parent, while their positions
                            // are still computed from its world position and rotation.
                            CreateItems(childrenRootNode.ChildNodes, generatedTransform, partPosition, partSize.z, HolderType.HangerFront);
                        }
                    }
                }
            }
            else
            {
                // With a mapping item, only shelves are created, always hidden; they act as
                // parents for their children in later calls.
                if (partType.Equals("shelf"))
                {
                    GameObject shelfGameObject = null;
                    CreatePartObject(partNode.Name, out shelfGameObject, false, parentTransform);
                    generatedTransform = shelfGameObject.transform;

                    MeshFilter shelfMeshFilter  = shelfGameObject.GetComponent<MeshFilter>();
                    Bounds shelfModelBounds     = shelfMeshFilter.mesh.bounds; // WARNING : World space bounds are incorrect! Use mesh bounds and compute global bounds by multiplying by scale
                    Vector3 modelBoundsExtents  = shelfModelBounds.extents;
                    
                    Vector3 shelfMeshScale = new Vector3(partSize.x / shelfModelBounds.size.x, partSize.y / shelfModelBounds.size.y, partSize.z / shelfModelBounds.size.z);
                    generatedTransform.localPosition = partPosition + new Vector3(modelBoundsExtents.x * shelfMeshScale.x, -modelBoundsExtents.y * shelfMeshScale.y, modelBoundsExtents.z * shelfMeshScale.z); 
                    generatedTransform.localRotation = Quaternion.identity;
                    generatedTransform.localScale    = shelfMeshScale;
                }
            }
        }
    }

    /// <summary>
    /// Picks the part model. The current bay theme is tried first, then the default theme; a preset
    /// with the part's name is instantiated, otherwise the G2D template is used. Returns true only
    /// when a preset was found. If the bay theme exists but lacks the part, the template is used
    /// and the default theme is not tried.
    /// </summary>
    bool CreatePartObject(string name, out GameObject partObject, bool visible, Transform parentTransform)
    {
        bool isCustomObject   = false;
        partObject            = null;
        BayThemeEntry themeEntry = null;

        if (m_bayThemeId != "-1")
        {
            themeEntry = AssetManager.GetInstance().GetBayTheme(m_bayThemeId);
            if (themeEntry != null)
            {
                GameObject preset = themeEntry.GetPart(name);
                if (preset != null)
                {
                    partObject = Instantiate(preset);
                    isCustomObject = true;
                }
                else
                {
                    partObject = AssetManager.GetInstance().GetG2DTemplate();
                }
            }
            else
            {
                // An unknown theme id is reset, so later parts of this bay go straight to the
                // default theme.
                m_bayThemeId = "-1";
            }
        }
        
        if (themeEntry == null)
        {
            themeEntry = AssetManager.GetInstance().GetDefaultBayTheme();
            if (themeEntry != null)
            {
                GameObject preset = themeEntry.GetPart(name);
                if (preset != null)
                {
                    partObject = Instantiate(preset);
                    isCustomObject = true;
                }
                else
                {
                    partObject = AssetManager.GetInstance().GetG2DTemplate();
                }
            }
            else
            {
                partObject = AssetManager.GetInstance().GetG2DTemplate();
            }
        }
        
        // The object is named after the part and reparented. If it contains NodeObjects, they are
        // rendered with the requested visibility, and this item's IsVisible takes that value too,
        // so the last such part decides it.
        if (partObject != null)
        {
            partObject.name = name;
            partObject.transform.parent = parentTransform;

            NodeObject[] nodeObjectsInChildren = partObject.GetComponentsInChildren<NodeObject>();
            if (nodeObjectsInChildren != null && nodeObjectsInChildren.Length > 0)
            {
                for (int i = 0; i < nodeObjectsInChildren.Length; i++)
                {
                    nodeObjectsInChildren[i].Render(visible);
                }
                IsVisible = visible;
            }
        }

        return isCustomObject;
    }

    /// <summary>
    /// Creates a hanger bar and its axis snap collider. The length is the z size, or the x size
    /// when the name is "hangerside". The theme part is looked up by the holder type's name. A
    /// template is scaled to 1 cm x 1 cm x length; a theme preset is stretched along the length
    /// axis only.
    /// </summary>
    void CreateHolder(Transform parent, Vector3 localPosition, Vector3 size, HolderType holderType, string holderName)
    {
        float holderLength = size.z;
        if (holderName.Equals("hangerside"))
        {
            holderLength = size.x;
        }

        GameObject holderObject = null;
        bool isCustomObject = CreatePartObject(holderType.ToString(), out holderObject, true, parent);
        Bounds holderMeshBounds = holderObject.GetComponent<MeshFilter>().mesh.bounds;
        Vector3 holderMeshSize  = holderMeshBounds.size;
        Vector3 holderOffset    = Vector3.zero;
        Vector3 holderScale     = Vector3.one;

        if (!isCustomObject)
        {
            Vector3 templateSize = new Vector3(0.01f, 0.01f, holderLength);
            if (holderType == HolderType.HangerSide)
            {
                templateSize = new Vector3(holderLength, 0.01f, 0.01f);
            }
            holderScale.x = templateSize.x / holderMeshSize.x;
            holderScale.y = templateSize.y / holderMeshSize.y;
            holderScale.z = templateSize.z / holderMeshSize.z;
        }
        else if (holderType == HolderType.HangerSide)
        {
            holderScale.x = holderLength / holderMeshSize.x;
        }
        else
        {
            holderScale.z = holderLength / holderMeshSize.z;
        }

        // Centres the holder on its document box; only the name "hangerfront" raises it. Example:
        // size (0.1, 0.02, 0.3) at (0.5, -1.0, 0) gives (0.55, -0.96, 0.15).
        if (holderName.Equals("hangerfront"))
        {
            holderOffset = new Vector3(0.5f * size.x, -0.5f * size.y + m_defaultHangerFrontVerticalOffset, 0.5f * size.z);
        }
        else
        {
            holderOffset = new Vector3(0.5f * size.x, -0.5f * size.y, 0.5f * size.z);
        }

        Transform holderTransform     = holderObject.transform;
        holderTransform.localPosition = localPosition + holderOffset;
        holderTransform.localRotation = Quaternion.identity;
        holderTransform.localScale    = holderScale;

        // The snap collider is built from the template with its Pickable and Snapable removed, and
        // it is registered on the holder's PickableBase.
        GameObject axisSnapObject    = AssetManager.GetInstance().GetG2DTemplate();
        Transform axisSnapTransform  = axisSnapObject.transform;
        DestroyImmediate(axisSnapObject.GetComponent<Pickable>());
        DestroyImmediate(axisSnapObject.GetComponent<Snapable>());
        axisSnapObject.name = holderObject.name + "_AxisSnap";

        AxisSnapCollider axisSnapCollider = axisSnapObject.AddComponent<AxisSnapCollider>();
        axisSnapCollider.m_axisSnapAnchorPosition = AxisSnapColliderAnchorPosition.Top;

        PickableBase holderPickable = holderObject.GetComponent<PickableBase>();
        if (holderPickable != null)
        {
            holderPickable.RegisterSnapColliderWithCollider(axisSnapCollider);
        }
        else
        {
            Logger.LogError("Unable to find holder axis snap parent pickable!\n", axisSnapTransform);
        }

        axisSnapTransform.parent        = parent;
        // Hangs the collider half its 0.325 m height below the holder: -0.96 becomes -1.1225 in
        // the example above. A side holder is turned 90 degrees so its z runs along x.
        axisSnapTransform.localPosition = holderTransform.localPosition + 0.5f * m_defaultHangerSnapColliderDimensions.y * Vector3.down;
        axisSnapTransform.localScale    = new Vector3(m_defaultHangerSnapColliderDimensions.x, m_defaultHangerSnapColliderDimensions.y, holderLength);
        axisSnapTransform.localRotation = Quaternion.identity;
        if (holderType == HolderType.HangerSide)
        {
            axisSnapTransform.localRotation = Quaternion.Euler(0f, 90f, 0f);
        }
    }

    /// <summary>
    /// Creates a "dummy" GameObject under parent and sets its world pose after parenting, then
    /// initialises a DummyLibItem with id -1 and a model carrying the catalog id, shape and up
    /// axis. Callers register their load callbacks right after.
    /// </summary>
    DummyLibItem InstantiateDummyLibItem(string libEntryId, Transform parent, Vector3 worldPosition, Quaternion worldRotation, ShapeType shape = ShapeType.Laid, UpAxisMapping upAxisMapping = UpAxisMapping.Up)
    {
        GameObject dummyGameObject = new GameObject("dummy");
        dummyGameObject.transform.parent   = parent;
        dummyGameObject.transform.position = worldPosition;
        dummyGameObject.transform.rotation = worldRotation;
        DummyLibItem dummyLibItem = dummyGameObject.AddComponent<DummyLibItem>();

        DummyLibItemModel dummyLibItemModel = new DummyLibItemModel();
        dummyLibItemModel.ExternalId    = libEntryId;
        dummyLibItemModel.Shape         = shape;
        dummyLibItemModel.UpAxisMapping = upAxisMapping;
        dummyLibItem.Init(-1, dummyLibItemModel);

        return dummyLibItem;
    }

    /// <summary>
    /// Spawns a catalog visual and counts it as a pending load. Its position is adjusted by the
    /// type of the node two levels up (the container that holds it). Without an externalId nothing
    /// is spawned or counted. An unknown container type is logged, and its raw position is kept.
    /// </summary>
    void CreateVisual(XmlNode visualNode, Transform parentTransform)
    {
        string visualExternalId;
        if (visualNode.HasAttribute("externalId", out visualExternalId))
        {
            m_isLoadingItems = true;
            m_loadingItemsCount++;
            
            Vector3 localPosition = ParseNodePosition(visualNode);
            Vector3 visualSize    = ParseNodeSize(visualNode);

            XmlNode visualParentNode = visualNode.ParentNode.ParentNode;
            string visualParentType = visualParentNode.Name.ToLower();
            // Light and canvas boxes align the visual with the top-left of the box. Its depth
            // offset is half the box depth back, then one visual depth forward.
            if (visualParentType.Equals("lightbox") || visualParentType.Equals("canvasbox"))
            {
                Vector3 visualParentSize = ParseNodeSize(visualParentNode);
                localPosition += new Vector3(-0.5f * (visualParentSize.x - visualSize.x),
                                              0.5f * (visualParentSize.y - visualSize.y),
                                             -0.5f * visualParentSize.z + visualSize.z);
            }
            else if (visualParentType.StartsWith("shelf"))
            {
                // For shelf containers, the size is that of the node two levels above the shelf,
                // and the shelf's own position adds its z; a mapped shelf replaces both the parent
                // and that size.
                Vector3 bayPartSize = ParseNodeSize(visualParentNode.ParentNode.ParentNode);
                Vector3 shelfLocalSize = ParseNodePosition(visualParentNode);
                
                if (m_g2dItemModel.MappingMode)
                {
                    Transform parentTransformOverride = parentTransform;
                    Vector3 shelfInfoOverride         = Vector3.zero;
                    if (GetCurrentShelfMappingInfo(out parentTransformOverride, out shelfInfoOverride))
                    {
                        parentTransform = parentTransformOverride;
                        bayPartSize = shelfInfoOverride;
                    }
                }

                localPosition += new Vector3(-0.5f * bayPartSize.x + 0.5f * visualSize.x,
                                              -0.5f * visualSize.y + 0.5f * bayPartSize.y,
                                              -0.5f * bayPartSize.z + visualSize.z + shelfLocalSize.z);
                
            }
            else if (visualParentType.Equals("bayheader"))
            {
                Vector3 bayPartSize = ParseNodeSize(visualParentNode);
                // Header, footer and side panels all use the same rule. Example: header (1.2, 0.3,
                // 0.05) with a (1.0, 0.2, 0.01) visual at (0.1, -0.05, 0) ends at (0, 0, -0.015).
                localPosition += new Vector3(-0.5f * bayPartSize.x + 0.5f * visualSize.x,
                                              0.5f * bayPartSize.y - 0.5f * visualSize.y,
                                              -0.5f * bayPartSize.z + visualSize.z);
            }
            else if (visualParentType.Equals("bayfooter"))
            {
                Vector3 bayPartSize = ParseNodeSize(visualParentNode);
                localPosition += new Vector3(-0.5f * bayPartSize.x + 0.5f * visualSize.x, 
                                              0.5f * bayPartSize.y - 0.5f * visualSize.y,
                                              -0.5f * bayPartSize.z + visualSize.z);
            }
            else if (visualParentType.Equals("bayleftside"))
            {
                Vector3 bayPartSize     = ParseNodeSize(visualParentNode);
                localPosition += new Vector3(-0.5f * bayPartSize.x + 0.5f * visualSize.x, 
                                              0.5f * bayPartSize.y - 0.5f * visualSize.y,
                                             -0.5f * bayPartSize.z + visualSize.z);
            }
            else if (visualParentType.Equals("bayrightside"))
            {
                Vector3 bayPartSize = ParseNodeSize(visualParentNode);
                localPosition += new Vector3(-0.5f * bayPartSize.x + 0.5f * visualSize.x, 
                                              0.5f * bayPartSize.y - 0.5f * visualSize.y,
                                             -0.5f * bayPartSize.z + visualSize.z);
            }
            else if (visualParentType.Equals("shelffront"))
            {
                Vector3 shelfFrontSize = ParseNodeSize(visualParentNode);
                localPosition += new Vector3(-0.5f * shelfFrontSize.x + 0.5f * visualSize.x, 
                                              0.5f * shelfFrontSize.y - 0.5f * visualSize.y, 
                                             -0.5f * shelfFrontSize.z + visualSize.z);
            }
            else
            {
                Logger.LogError("Unhandled visual parent : " + visualParentNode.Name + "\n");
            }

            // Rotating the offset by q * p * q^-1 is the same as parentRotation * localPosition;
            // the parent's scale is not applied.
            Quaternion parentRotation  = parentTransform.rotation;
            Quaternion positionQuat    = new Quaternion(localPosition.x, localPosition.y, localPosition.z, 0f);
            positionQuat               = parentRotation * positionQuat * Quaternion.Inverse(parentRotation);
            localPosition              = new Vector3(positionQuat.x, positionQuat.y, positionQuat.z);
            Vector3 positionOverride   = parentTransform.position + localPosition;
            
            // Visuals are parented to this item, or to the mapping item when one is used.
            Transform visualRootOverride = Transform;
            if (m_g2dItemModel.MappingMode || m_g2dItemModel.MappingItem != null)
            {
                visualRootOverride = m_g2dItemModel.MappingItem.Transform;
            }
            
            DummyLibItem loadedVisual = InstantiateDummyLibItem(visualExternalId, visualRootOverride, positionOverride, parentTransform.rotation);
            
            // The document size is kept so OnVisualLoaded can fit the real asset to it.
            m_loadingVisuals.Add(loadedVisual.m_id, new LoadingVisual(visualSize));
            loadedVisual.AddOnLoadedCallback(OnVisualLoaded);
        }
        else
        {
            Logger.LogError("Unable to find visual external id!\n");
        }
    }

    /// <summary>
    /// Scales a loaded visual to its document size, then lays it into the guideline axes by turning
    /// it -90 degrees about local x. Axes of the catalog size under 0.1 mm keep scale 1.
    /// EndLoadingItem runs even when the visual is not in the pending list.
    /// </summary>
    void OnVisualLoaded(ItemLoadInfo itemLoadInfo)
    {
        LoadingVisual dummyVisualInfo = null;
        if (m_loadingVisuals.TryGetValue(itemLoadInfo.loadedItem.m_id, out dummyVisualInfo))
        {
            Vector3 realVisualDimensions = itemLoadInfo.loadedItem.Model.LibEntry.CatalogItem.Size; // in m
            // Plans and posters store depth and height the other way round, so y and z of the
            // catalog size are swapped first.
            if (itemLoadInfo.loadedItem.Model.LibEntry.CatalogItem.Model3D?.IsPlanOrPoster ?? false)
            {
                // Y / Z inversion for backdrops and posters!
                realVisualDimensions = new Vector3(realVisualDimensions.x, realVisualDimensions.z, realVisualDimensions.y);
            }

            Vector3 scale = Vector3.one;
            if (realVisualDimensions.x > 0.0001)
            {
                scale.x = dummyVisualInfo.docVisualSize.x / realVisualDimensions.x;
            } 
            if (realVisualDimensions.y > 0.0001)
            {
                // The document height drives the z scale and the document depth the y scale, to
                // match the upcoming -90 degree turn. Example: document (1.0, 0.5, 0.01) against a
                // swapped catalog size (0.5, 0.25, 0.002) gives scale (2, 5, 2).
                scale.z = dummyVisualInfo.docVisualSize.y / realVisualDimensions.y; // Y / Z inversion to match 3D guideline plan/poster specs
            }
            if (realVisualDimensions.z > 0.0001)
            {
                scale.y = dummyVisualInfo.docVisualSize.z / realVisualDimensions.z; 
            }


            // The factors multiply the existing asset scale rather than replacing it.
            Vector3 currentassetScale = itemLoadInfo.loadedItem.AssetTransform.localScale;
            currentassetScale.Scale(scale);
            itemLoadInfo.loadedItem.AssetTransform.localScale = currentassetScale;
            
            // Visual Up axis is set to Bottom in DummyLibItem.
            // Override it to fit 2D guideline axis system!
            itemLoadInfo.loadedItem.Transform.Rotate(Vector3.right, -90f, Space.Self);
            
        }
        else
        {
            Logger.LogError("Unable to find visual node : " + itemLoadInfo.loadedItem.m_id.ToString() + " in loading list!\n");
        }
        EndLoadingItem();
    }

    /// <summary>
    /// Spawns an item inside a canvas box and counts it as a pending load. Its document position is
    /// shifted to the top-left of the canvas box, and z is left unchanged. The offset is added
    /// directly to the parent's world position. Example: box (1.0, 0.8), child (0.2, 0.1) at (0.1,
    /// -0.1) gives (-0.3, 0.25, 0).
    /// </summary>
    void CreateCanvasBoxChild(string id, XmlNode node, Transform parentTransform)
    {
        m_isLoadingItems = true;
        m_loadingItemsCount++;
        
        Vector3 childPosition = ParseNodePosition(node);
        Vector3 childSize     = ParseNodeSize(node);

        float rotation = ParseRotation(node);
        
        Vector3 parentSize   = ParseNodeSize(node.ParentNode.ParentNode);
        childPosition += new Vector3(-0.5f * (parentSize.x - childSize.x), 0.5f * (parentSize.y - childSize.y), 0f);

        
        Vector3 childPositionOverride  = parentTransform.position + childPosition;
        Transform childRootOverride    = Transform;

        
        if (m_g2dItemModel.MappingMode || m_g2dItemModel.MappingItem != null)
        {
            childRootOverride = m_g2dItemModel.MappingItem.Transform;
        }
        
        DummyLibItem childItem = InstantiateDummyLibItem(id, childRootOverride, childPositionOverride, parentTransform.rotation, ShapeType.Laid, 
                                                         UpAxisMapping.Backward);
        // The document rotation turns the item about its local back axis before the -90 degree
        // turn into guideline axes.
        if (rotation != 0f)
        {
            childItem.Transform.Rotate(Vector3.back, rotation, Space.Self);
        }
 
        // Visual Up axis is set to Bottom in DummyLibItem.
        // Override it to fit 2D guideline axis system!
        childItem.Transform.Rotate(Vector3.right, -90f, Space.Self);
            
        // Rotation of -90 degrees on axis X is mandatory to fit 2D guideline axis system!
        childItem.AddOnLoadedCallback(OnCanvasBoxChildLoaded);

        // Nested nodes are created on the canvas child without stock checks, using the child's
        // size as the reference box.
        XmlNode childrenRootNode = node.GetXmlNode("children");
        if (childrenRootNode != null)
        {
            XmlNodeList subNodesList = childrenRootNode.ChildNodes;
            if (subNodesList != null)
            {
                foreach (XmlNode subNode in subNodesList)
                {
                    CreateItemChildItems(subNode, childItem.Transform, childSize, false, 1f);
                }
            }
        }
    }

    /// <summary>
    /// Canvas box children need no fitting; they only release their pending count.
    /// </summary>
    void OnCanvasBoxChildLoaded(ItemLoadInfo loadInfo)
    {
        EndLoadingItem();
    }

    /// <summary>
    /// Each finished load decrements the counter. When it reaches zero, stacked stock copies are
    /// reparented. If bays are still being generated, only that reparenting runs here, and
    /// EndLoadingBay reports completion.
    /// </summary>
    void EndLoadingItem()
    {
        m_loadingItemsCount--;
        if (m_loadingItemsCount == 0)
        {
            m_isLoadingItems = false;
            
            // Reparent stacked stock items as it is needed after all parallel stock items are generated.
            TryReparentStackedStockItems();
            
            if (!m_isLoadingBay)
            {
                OnLoaded(true);
            }
        }
    }

    /// <summary>
    /// For each stock run, looks for the run of the item directly below it, that is the stock run
    /// keyed by its transform's parent. Equal counts pair copies by list position. Otherwise each
    /// copy is attached to the first copy below that a downward ray hits, and copies that hit
    /// nothing keep their parent. Runs with no stock run below are attached to this item.
    /// </summary>
    void TryReparentStackedStockItems()
    {
        foreach (KeyValuePair<Transform, List<NodeReference>> rootNodeReferencePair in _stockNodeReferencesListByRootTransform)
        {
            // If parent also has stock
            if (_stockNodeReferencesListByRootTransform.TryGetValue(rootNodeReferencePair.Key.parent, out List<NodeReference> parentNodeReferences))
            {
                List<NodeReference> nodeReferences = rootNodeReferencePair.Value;
                
                if (nodeReferences.Count == parentNodeReferences.Count)
                {
                    // Use same list order!
                    for (int i = 0; i < nodeReferences.Count; i++)
                    {
                        // Relies on GenerateStock returning copies in the same order for stacked
                        // runs of equal length.
                        nodeReferences[i].Node.Parent = parentNodeReferences[i].Node;
                    }
                }
                else
                {
                    // Reparent first collided node
                    foreach (NodeReference nodeReference in nodeReferences)
                    {
                        int collidedNodeIndex = GetCollidedNodeIndex(nodeReference.Node, parentNodeReferences);
                        
                        if (collidedNodeIndex != -1)
                        {
                            // We verified in GetCollidedNodeIndex that node has 1st node in parentNodeReferences collection
                            nodeReference.Node.Parent = parentNodeReferences[collidedNodeIndex].Node;
                        } 
                    }
                }
            }
            else
            {
                // The item of the rootNodeReferencePair does not have a parent item with stock!
                // It is the lowest stock item on one vertical axis
                foreach (NodeReference nodeReference in rootNodeReferencePair.Value)
                {
                    // This bay is the parent of all stock items on the same vertical axis.
                    nodeReference.Node.Parent = this;
                }
            }
        }
    }

    /// <summary>
    /// Casts a ray from the node's centre along its down axis and returns the index of the first
    /// candidate mesh it hits, or -1 for no hit or an empty list. The ray length is the node's half
    /// height plus the first candidate's full height. Example: half heights 0.1 and 0.15 give 0.4.
    /// </summary>
    private int GetCollidedNodeIndex(Node node, List<NodeReference> collisionTestNodeReferences)
    {
        if (collisionTestNodeReferences != null && collisionTestNodeReferences.Count > 0)
        {
            // Reverse the transform's up-axis in order to get a ray shooting down instead of shooting up.
            Vector3 minusTransformUp = -1f * node.transform.up;
            Ray ray = new Ray(node.GetCenter(), minusTransformUp);
            float rayDistance = node.GetExtents().y + collisionTestNodeReferences[0].Node.GetExtents().y * 2f;
            
            for (int i = 0; i < collisionTestNodeReferences.Count; i++)
            {
                Node collisionTestNode = collisionTestNodeReferences[i].Node;

                // Find mesh to use: use variant mesh for multishapeitems 
                MeshFilter collisionTestMeshFilter = null;
                // Multi-shape items are tested with the mesh of their current variant's first
                // pickable; other nodes use the first MeshFilter found in their children.
                if (collisionTestNode is MultiShapeItem multiShapeItem)
                {
                    Pickable pickable = multiShapeItem.VisualRepresentation.CurrentVariant.Pickables[0];
                    if (pickable != null)
                    {
                        collisionTestMeshFilter = pickable.GetComponent<MeshFilter>();
                    }
                }
                else
                {
                    collisionTestMeshFilter = collisionTestNode.GetComponentInChildren<MeshFilter>();
                }

                if (collisionTestMeshFilter != null)
                {
                    Mesh meshFilterSharedMesh = collisionTestMeshFilter.sharedMesh;
                    Transform meshFilterTransform = collisionTestMeshFilter.transform;
                    if (CollisionManager.RayCast(meshFilterSharedMesh, meshFilterTransform, ray, out _, rayDistance))
                    {
                        return i;
                    }
                }
            }
        }
        
        return -1;
    }
    
    /// <summary>
    /// Spawns items for one list of nodes. Light boxes are skipped, nodes without an externalId are
    /// logged, visuals go to CreateVisual, and children of a part named "canvasbox" go to
    /// CreateCanvasBoxChild. That name works because CreatePartObject names each part after its
    /// node. Every other node becomes a hanging or laid dummy item, with nested nodes created
    /// recursively.
    /// </summary>
    void CreateItems(XmlNodeList itemsNodes, Transform parentTransform, Vector3 localOffset, float stockAreaDepth, HolderType holderType)
    {
        foreach (XmlNode itemNode in itemsNodes)
        {
            string itemType = itemNode.Name.ToLower();
            if (!itemType.Equals("lightbox")) // skip light boxes
            {
                string sExternalId;
                if (!itemNode.HasAttribute("externalId", out sExternalId))
                {
                    Logger.LogError("Invalid external id : " + sExternalId + "\n");
                }
                else if (itemType.Equals("visual"))
                {
                    CreateVisual(itemNode, parentTransform);
                }
                else if (parentTransform.gameObject.name.ToLower().Equals("canvasbox"))
                {
                    CreateCanvasBoxChild(sExternalId, itemNode, parentTransform);
                }
                else
                {
                    m_isLoadingItems = true;
                    DummyLibItem newDummyItem = null;

                    // Side-hanger items are never checked for stock; front-hanger and default
                    // items are.
                    bool checkStockItem = (holderType == HolderType.HangerFront || holderType == HolderType.Default);
                    
                    Vector3 localPosition = ParseNodePosition(itemNode);
                    Vector3 localItemSize = ParseNodeSize(itemNode);

                    UpAxisMapping dummyItemUpAxisMapping = UpAxisMapping.Up;
                    int rotation = ParseRotation(itemNode);

                    if (rotation > 0)
                    {
                        dummyItemUpAxisMapping = GetAxisMappingFromRotation(rotation);
                    }

                   
                    // Moves from the document's top-left corner to the centre-bottom of the item.
                    // Example: position (0.2, -0.1, 0) and size (0.1, 0.3, 0.05) give (0.25, -0.4,
                    // 0).
                    localPosition              = localPosition + new Vector3(0.5f * localItemSize.x, 
                                                                              -localItemSize.y, 
                                                                              0f);

                    Quaternion parentRotation  = parentTransform.rotation;
                    Quaternion positionQuat    = new Quaternion(localPosition.x + localOffset.x,
                                                                localPosition.y + localOffset.y, 
                                                                localPosition.z + localOffset.z, 0f);
                    positionQuat               = parentRotation * positionQuat * Quaternion.Inverse(parentRotation);
                    localPosition              = new Vector3(positionQuat.x, positionQuat.y, positionQuat.z);
                    
                    Vector3 positionOverride = parentTransform.position + localPosition;

                    // A 180 degree document rotation turns the item round about y as well as
                    // giving it the Bottom up axis.
                    if (dummyItemUpAxisMapping == UpAxisMapping.Bottom)
                    {
                        parentRotation *= Quaternion.Euler(0, 180, 0);
                    }

                    
                    Transform itemRootOverride = parentTransform;
                    
                    if (m_g2dItemModel.MappingMode || m_g2dItemModel.MappingItem != null)
                    {
                        itemRootOverride = m_g2dItemModel.MappingItem.Transform;
                    }
                    
                    // Hanging items are raised by their own height, so the anchor sits on their
                    // top edge (y -0.1 in the example above); side-hanger items are also turned 90
                    // degrees to follow the bar.
                    if (holderType == HolderType.HangerFront || holderType == HolderType.HangerSide)
                    {
                        newDummyItem = InstantiateDummyLibItem(sExternalId, itemRootOverride, 
                                                               positionOverride + (localItemSize.y * Vector3.up), parentRotation, 
                                                               ShapeType.Hanging, dummyItemUpAxisMapping);
                        if (holderType == HolderType.HangerSide)
                        {
                            newDummyItem.Transform.Rotate(Vector3.up, 90f, Space.Self);
                        }
                    }
                    else
                    {
                        newDummyItem = InstantiateDummyLibItem(sExternalId, itemRootOverride, positionOverride, parentRotation, ShapeType.Laid, dummyItemUpAxisMapping);
                    }
                    
                    if (checkStockItem)
                    {
                        // Registering the stock depth before the callback is needed, because
                        // OnItemLoadedCheckStock falls back to the catalog stock only when no
                        // depth is registered.
                        m_computedStockItemsStockAreaDepth.Add(newDummyItem.m_id, stockAreaDepth);
                        newDummyItem.AddOnLoadedCallback(OnItemLoadedCheckStock);
                    }
                    else
                    {
                        newDummyItem.AddOnLoadedCallback(OnItemLoaded);
                    }

                    // The holder type is recorded and the pending count raised once per top-level
                    // item; nested items below are counted by CreateItemChildItems.
                    m_itemsHolderType.Add(newDummyItem.m_id, holderType);
                    m_loadingItemsCount++;

                    XmlNode itemChildrenRootNode = itemNode.GetXmlNode("children");
                    if (itemChildrenRootNode != null)
                    {
                        XmlNodeList subNodesList = itemChildrenRootNode.ChildNodes;
                        if (subNodesList != null)
                        {
                            foreach (XmlNode subNode in subNodesList)
                            {
                                CreateItemChildItems(subNode, newDummyItem.Transform, localItemSize, checkStockItem, stockAreaDepth);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Places a nested item relative to its parent item's document box, centring it in x and z and
    /// lifting it by the height difference. Stock settings are inherited from the caller. A node
    /// without an externalId spawns nothing and is not counted, and its descendants are dropped
    /// because they need a spawned parent.
    /// </summary>
    void CreateItemChildItems(XmlNode itemNode, Transform parent, Vector3 parentSize, bool checkStock, float stockAreaDepth)
    {
        DummyLibItem newDummyItem = null;

        Vector3 localPosition = ParseNodePosition(itemNode);
        Vector3 localItemSize = ParseNodeSize(itemNode);
        
        int rotation = ParseRotation(itemNode);

        UpAxisMapping dummyItemUpAxisMapping = UpAxisMapping.Up;
        if (rotation > 0)
        {
            dummyItemUpAxisMapping = GetAxisMappingFromRotation(rotation);
        }
        
        // Example: parent (0.4, 0.3, 0.4) and child (0.2, 0.1, 0.2) at (0, 0, 0) give the offset
        // (-0.1, 0.2, -0.1) before rotation.
        localPosition              = localPosition + new Vector3(0.5f * (localItemSize.x - parentSize.x),
                                                                   parentSize.y - localItemSize.y,
                                                                   0.5f * (localItemSize.z - parentSize.z));
        
        Quaternion positionQuat = new Quaternion(localPosition.x, localPosition.y, localPosition.z, 0);
        Quaternion parentRotation  = parent.rotation;
        positionQuat               = parentRotation * positionQuat * Quaternion.Inverse(parentRotation);
        localPosition              = new Vector3(positionQuat.x, positionQuat.y, positionQuat.z);
        
        string sExternalId;
        if (itemNode.HasAttribute("externalId", out sExternalId))
        {
            Quaternion dummyItemRotation = parent.rotation;
            if (dummyItemUpAxisMapping == UpAxisMapping.Bottom)
            {
                dummyItemRotation *= Quaternion.Euler(0, 180, 0);
            }
            
            newDummyItem = InstantiateDummyLibItem(sExternalId, parent, parent.position + localPosition, dummyItemRotation, ShapeType.Laid, dummyItemUpAxisMapping);
            if (checkStock)
            {
                m_computedStockItemsStockAreaDepth.Add(newDummyItem.m_id, stockAreaDepth);
                newDummyItem.AddOnLoadedCallback(OnItemLoadedCheckStock);
            }
            else
            {
                newDummyItem.AddOnLoadedCallback(OnItemLoaded);
            }
            m_loadingItemsCount++;
        }
        
        XmlNode itemChildrenRootNode = itemNode.GetXmlNode("children");
        if (itemChildrenRootNode != null)
        {
            XmlNodeList subNodesList = itemChildrenRootNode.ChildNodes;
            if (subNodesList != null)
            {
                foreach (XmlNode subNode in subNodesList)
                {
                    if (newDummyItem != null)
                    {
                        CreateItemChildItems(subNode, newDummyItem.Transform, localItemSize, checkStock, stockAreaDepth);
                    }
                }
            }
        }
        
    }
    
    /// <summary>
    /// Final placement for every loaded item and stock copy, always ending in EndLoadingItem. Items
    /// without a registered holder type, such as nested children, count as Default. Side-hanger
    /// items are already oriented and skip the forward push.
    /// </summary>
    void OnItemLoaded(ItemLoadInfo loadInfo)
    {
        if (!m_itemsHolderType.TryGetValue(loadInfo.loadedItem.m_id, out HolderType holderType))
        {
            holderType = HolderType.Default;
        }

        if (holderType != HolderType.HangerSide) // HangerSide rotation must be done so already!
        {
            // Only items directly under this item or under a mapping item are pushed forward by
            // half their depth. The depth comes from the catalog, or else from the bounds, divided
            // by the stock count along z when the item has stock.
            if (loadInfo.loadedItem.Parent == this || loadInfo.loadedItem.Parent is G2dMappingItem)
            {
                float depth = 0f;

                if (loadInfo.loadedItem.Model.LibEntry != null) {
                    depth = loadInfo.loadedItem.Model.LibEntry.CatalogItem.Size.z;
                }
                if (depth < Mathf.Epsilon)
                {
                    Bounds boundingBox = loadInfo.loadedItem.AssetTransform.GetHierarchicalBounds();
                    depth = boundingBox.size.z;
                    if (loadInfo.loadedItem.Model.HasStock)
                    {
                        depth /= loadInfo.loadedItem.Model.StockSize.z;
                    }
                }

                loadInfo.loadedItem.Transform.Translate(0.5f * depth * loadInfo.loadedItem.Transform.forward, Space.World);
            }
        }

        // Hanging items snap along an axis when dropped. They move by their snap anchor offset
        // minus a small per-type offset turned into this item's orientation.
        if (holderType == HolderType.HangerFront || holderType == HolderType.HangerSide)
        {
            loadInfo.loadedItem.Model.DropSnapType = DropSnapType.Axis;
            if (holderType == HolderType.HangerSide)
            {
                loadInfo.loadedItem.Transform.Translate(loadInfo.loadedItem.AxisSnapAnchorOffset - m_transform.TransformDirection(m_defaultHangerSideItemOffset), Space.World);
            }
            else // HangerFront
            {
                loadInfo.loadedItem.Transform.Translate(loadInfo.loadedItem.AxisSnapAnchorOffset - m_transform.TransformDirection(m_defaultHangerFrontItemOffset), Space.World);
            }
        }

        // Moves a laid item without stock along its forward axis until its bounds centre lies
        // where its asset origin was along that axis. An item without an AssetTransform is logged
        // and left where it is.
        if (holderType == HolderType.Default && !loadInfo.loadedItem.Model.HasStock)
        {
            // WARNING : AssetTransform is sometimes null
            // If that happens, this snippet is unable to move the loaded item and it keeps overlapping with items behind it.
            // However the loaded item has no visual problem and the bug is hid by the items ordering selector...
            if (loadInfo.loadedItem.AssetTransform == null)
            {
                Logger.LogCritical("Asset transform of loaded item is null! Item external id: " + loadInfo.loadedItem.Model.GetExternalId());
            }
            else
            {
                // Rough movement to avoid normal overlapping
                Bounds bounds = loadInfo.loadedItem.AssetTransform.GetHierarchicalBounds();
                float dotValue = Vector3.Dot(loadInfo.loadedItem.AssetTransform.position - bounds.center, loadInfo.loadedItem.Transform.forward);
                loadInfo.loadedItem.Transform.Translate(dotValue * loadInfo.loadedItem.Transform.forward, Space.World);
            }
        }

        EndLoadingItem();
    }

    /// <summary>
    /// Decides whether a loaded item gets stock copies, then completes it through OnItemLoaded.
    /// Only unlimited (-1) or stock above 1 qualifies. Glorifiers, items inside a glorifier and
    /// multi-shape items not on a front hanger are excluded. Items missing an asset or library
    /// entry skip the check.
    /// </summary>
    void OnItemLoadedCheckStock(ItemLoadInfo loadInfo)
    {
        if (loadInfo.loadedItem == null || loadInfo.loadedItem.AssetTransform == null || loadInfo.loadedItem.Model?.LibEntry == null)
        {
            OnItemLoaded(loadInfo);
            return;
        }

        Item item          = loadInfo.loadedItem;
        LibEntry libEntry  = item.Model.LibEntry;

        if ((libEntry.CatalogItem.Stock == -1 || libEntry.CatalogItem.Stock > 1)) // generate stock only if the item has "unlimited stock" or stock > 1
        {
            if (libEntry.CatalogItem.IsGlorifier)
            {
                // glorifiers stock cannot be duplicated so far (see asset to understand why...)
                OnItemLoaded(loadInfo);
                return;
            }
            if (item is MultiShapeItem)
            {
                if (!m_itemsHolderType.TryGetValue(item.m_id , out HolderType holderType) || holderType != HolderType.HangerFront)
                {
                    OnItemLoaded(loadInfo);
                    return;
                }
            }
            
            // Face depth comes from the catalog, or else from the bounds, with a minimum of 1 cm.
            float itemFace = libEntry.CatalogItem.Size.z;
            if (itemFace < Mathf.Epsilon)
            {
                itemFace = Mathf.Max(item.AssetTransform.GetHierarchicalBounds().size.z, 0.01f);
            }
            
            if (item.Parent is Item parentItem && parentItem.Model.LibEntry != null && parentItem.Model.LibEntry.CatalogItem.IsGlorifier)
            {
                OnItemLoaded(loadInfo); // item is part of a glorifier and cannot be duplicated
                return;
            }

            int stockSize = libEntry.CatalogItem.Stock;
            if (m_computedStockItemsStockAreaDepth.TryGetValue(item.m_id, out float itemStockDepth))
            {
                // Example: a stock depth of 0.6 and a face of 0.25 give floor(2.4) = 2 copies in
                // total; a catalog stock of 5 leaves 2, and a catalog stock of -1 leaves 2 as
                // well.
                stockSize = Mathf.FloorToInt(itemStockDepth / itemFace);
            }
            if (libEntry.CatalogItem.Stock >= 0 && libEntry.CatalogItem.Stock < stockSize) // if < 0 => infinite stock
            {
                stockSize = libEntry.CatalogItem.Stock;
            }

            if (stockSize > 1)
            {
                // StartCoroutine runs CreateStock up to its first yield before returning, so the
                // extra pending loads are counted before OnItemLoaded below releases this item's
                // own count.
                StartCoroutine(CreateStock(loadInfo, stockSize));
            }
            
            OnItemLoaded(loadInfo);
        }
        else
        {
            OnItemLoaded(loadInfo);
        }
    }

    /// <summary>
    /// Creates the stock run along z for an already loaded item. stockSize - 1 extra loads are
    /// counted before waiting one frame. Each copy completes through OnItemLoaded and so calls
    /// EndLoadingItem. The returned references are kept by the item's transform for
    /// TryReparentStackedStockItems.
    /// </summary>
    IEnumerator CreateStock(ItemLoadInfo loadInfo, int stockSize)
    {
        Vector3 stockSizeVector = new Vector3(1f, 1f, stockSize);
        m_loadingItemsCount += stockSize - 1;
        yield return new WaitForEndOfFrame();
        
        Item item = loadInfo.loadedItem;
        List<NodeReference> stockNodeReferences = item.GenerateStock(stockSizeVector, !(item is MultiShapeItem),
                                                                     OnItemLoaded);
        _stockNodeReferencesListByRootTransform.Add(item.Transform, stockNodeReferences);
    }

    /// <summary>
    /// Gives the mapped shelf for the shelf being generated. The document bay ordinal selects the
    /// bay entry and the shelf ordinal its shelf. The bay's rank and the shelf's column and row are
    /// then passed to the mapping item. Both ordinals must lie within the scanned lists. Returns
    /// false, with a null transform and zero size, for a bay that had no shelves in the scan.
    /// </summary>
    bool GetCurrentShelfMappingInfo(out Transform shelfTransform, out Vector3 mappingShelfSize)
    {
        shelfTransform = null;
        mappingShelfSize = Vector3.zero;
        
        BayMappingInfo currentBayMappingInfo = m_bayMappingInfos[m_currentBayDocumentIndex];
        // This shelf is child of a bay node
        if (currentBayMappingInfo.shelfMappingInfos != null)
        {
            int[] shelfMapping = currentBayMappingInfo.shelfMappingInfos[m_currentShelfDocumentIndex].mappingIndex;

            return m_g2dItemModel.MappingItem.GetShelfInfo(currentBayMappingInfo.index, shelfMapping, out shelfTransform, out mappingShelfSize);
        }
        else
        {
            Logger.LogError("Shelf mapping infos are undefined! Current bay mapping index : " + m_currentBayDocumentIndex.ToString() + " bay mapping info count : " + m_bayMappingInfos.Count.ToString() + "\n");
        }

        return false;
    }

    /// <summary>
    /// "-1" means no bay theme chosen; GenerateGuideline2dPart sets it per bay and OnPostClone
    /// copies it.
    /// </summary>
    string m_bayThemeId = "-1";
    Vector3 m_baysLocalCenter = Vector3.zero;

    /// <summary>
    /// Document size in metres of a visual waiting to load.
    /// </summary>
    class LoadingVisual
    {
        public LoadingVisual(Vector3 docVisualSize)
        {
            this.docVisualSize = docVisualSize;
        }
        public Vector3 docVisualSize;
    }

    /// <summary>
    /// The names of these values double as theme part names, because CreateHolder passes
    /// holderType.ToString() to CreatePartObject.
    /// </summary>
    enum HolderType
    {
        Default       = 0,
        HangerFront   = 1,
        HangerSide    = 2,
    }
    #endregion
}
