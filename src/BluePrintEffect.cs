/*
 * Turns the camera's view into a blueprint image with coloured module regions and text labels.
 * Enable hides nodes outside the focus set and switches off background, grid, rulers, notes,
 * icons, anti-aliasing and post-processing. It also swaps each indexed renderer's materials for
 * index materials whose colour packs a module number and a product number, and Disable restores
 * what Enable saved. OnRenderImage treats the camera output as an index buffer, draws an edge pass
 * and a final pass with a module-colour lookup texture, and on request reads the buffer back to
 * find each product's pixel regions by flood fill. A chain of coroutines then groups those regions
 * by shade code and by catalog name, places shade, name and module texts on a canvas, fits them to
 * their regions over several frames, and calls the waiting callback. Init must run before Enable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LORREDOR.Utils;
using LORREDOR.Utils.MER;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

public class BluePrintEffect : MonoBehaviour
{
    /// <summary>
    /// Tilt in degrees applied about the camera's local X axis after SetupCamera has levelled it;
    /// Enable overwrites it on every call.
    /// </summary>
    private float m_viewAngle = 35;

    /// <summary>
    /// Nodes the view is framed on. Enable stores the caller's list, and ConfigureItems may replace
    /// it with the visible module and product nodes it found, or set it to null when it was empty.
    /// </summary>
    private List<Node> m_selectedNodes;

    /// <summary>
    /// Nodes hidden by Enable because they lie outside the selected hierarchies; Disable makes each
    /// one visible again. It is only recreated when focus nodes were given.
    /// </summary>
    private List<Node> m_hiddenNodes;

    /// <summary>
    /// Source of the shaders, prefabs, render configuration and export options; stored once in
    /// Init.
    /// </summary>
    private BlueprintCameraMode m_cameraMode;

    /// <summary>
    /// Cleared when image effects or the ARGB32 render texture format are unavailable, or when
    /// either shader is missing; Enable and OnRenderImage then switch the component off.
    /// </summary>
    private bool m_isSupported = true;

    /// <summary>
    /// Original shared materials of every renderer whose materials were swapped, keyed by renderer,
    /// so ResetMaterials can put them back. A renderer already in the map is never swapped a second
    /// time.
    /// </summary>
    private Dictionary<Renderer, Material[]> m_rendererReplacedMaterials;

    /// <summary>
    /// Node ids of product items in discovery order. A product's position here is the product
    /// number packed into its index colour and the position of its entry in
    /// m_productItemImageInfos.
    /// </summary>
    private List<int> m_productItems;

    /// <summary>
    /// Node ids of module items. A module's position plus one is its module number, because number
    /// 0 is reserved.
    /// </summary>
    private List<int> m_moduleItems;

    /// <summary>
    /// Module colours by module number. Entry 0 is the reserved white, so entry k belongs to
    /// m_moduleItems[k - 1].
    /// </summary>
    private List<Color> m_moduleColors;

    /// <summary>
    /// One-row lookup texture built from m_moduleColors and handed to the blueprint shader; Disable
    /// destroys it.
    /// </summary>
    private Texture2D m_moduleColorLUTTex;

    /// <summary>
    /// One index material per product, created in ConfigureItemRecursively and destroyed in
    /// ResetMaterials.
    /// </summary>
    private List<Material> m_productItemIndexMaterials;

    /// <summary>
    /// Index material with a transparent black _Index colour, shared by every indexed node that is
    /// not handled as a product.
    /// </summary>
    private Material m_defaultIndexMaterial;

    /// <summary>
    /// Blueprint material: pass 0 draws the edge map, and pass 1 or 2 draws the final image. It
    /// also receives the index buffer, edge map and module LUT textures.
    /// </summary>
    private Material m_blueprintEffectMaterial;

    private CameraController m_cameraController;

    private Camera m_camera;

    private GraphicsManager m_graphicsManager;

    private SceneManager m_sceneManager;

    /// <summary>
    /// Factor from render-target pixels to final-image pixels, applied to every rect found in
    /// FindItemsBoundaries; the default 1 leaves rects unchanged.
    /// </summary>
    private float m_finalImageRenderTargetRatio = 1.0f;

    /// <summary>
    /// Request flag read by the next OnRenderImage, which reads the index buffer back and starts
    /// the text layout. Enable, the B key and UpdateTextsOnNextRender set it.
    /// </summary>
    private bool m_updateTextsOnNextRender;

    /// <summary>
    /// When set, shade texts are created as placeholders that a ShadeIndexBuilder renames and
    /// exports as JSON at the end of UpdateItemsTexts.
    /// </summary>
    private bool m_useShadeIndex;

    /// <summary>
    /// True from the start of the UpdateItemsTexts coroutine until its last step.
    /// </summary>
    private bool m_isUpdatingTexts;

    /// <summary>
    /// JSON written by the ShadeIndexBuilder at the end of a text update; it is only refreshed when
    /// the shade index is in use.
    /// </summary>
    public string ShadeIndexJSONString { get; private set; }

    public float FinalImageRenderTargetRatio
    {
        get
        {
            return m_finalImageRenderTargetRatio;
        }

        set
        {
            m_finalImageRenderTargetRatio = value;
        }
    }

    public bool IsUpdatingTexts
    {
        get
        {
            return m_isUpdatingTexts;
        }
    }

    /// <summary>
    /// Callback for the current text update. UpdateItemsTexts calls it and then clears it, while
    /// the no-product path in OnRenderImage calls it without clearing it.
    /// </summary>
    private Action m_onTextsUpdated;

    /// <summary>
    /// Called once item configuration has finished, either inside Enable or later from the catalog
    /// folder reply.
    /// </summary>
    private Action m_onEnabledCallback;

    /// <summary>
    /// The m_onDisable fields hold the display settings and camera colour captured in Enable so
    /// that Disable can restore them; their defaults only matter if Disable runs before any Enable.
    /// </summary>
    private bool m_onDisableShowBackground = true;

    private bool m_onDisableShowGrid = true;

    private bool m_onDisableShowRulers = true;

    private bool m_onDisableShowNotes = true;

    private bool m_onDisableShowStarItemIcons = true;

    private Color m_onDisableCameraBackgroundColor = Color.white;

    /// <summary>
    /// Quality anti-aliasing level captured in Enable, which sets it to 0. Smoothed edge pixels
    /// would mix two index colours and decode to a number that belongs to neither item.
    /// </summary>
    private int m_antiAliasingFactor = 4;

    /// <summary>
    /// Counts modules whose name-text coroutine has finished. UpdateItemsTexts waits until it
    /// reaches the module count and then resets it to zero.
    /// </summary>
    private int m_updatedModulesCounter;

    /// <summary>
    /// Catalog folders by Id. They are fetched once and kept across Enable calls, and
    /// GetFolderColor reads colours from them.
    /// </summary>
    private Dictionary<string, IFolderItem> m_itemCategories;

    /// <summary>
    /// Screen data for one product: every connected pixel region it covers in the index buffer, and
    /// which of them receives its label.
    /// </summary>
    private class ItemImageInfo
    {
        /// <summary>
        /// Module number of the product's module, starting at 1, so it indexes m_moduleColors
        /// directly.
        /// </summary>
        public int moduleIndex;

        /// <summary>
        /// Parallel to pixelCounts: pixelRects[k] is the trimmed bounding rect of one connected
        /// region, and pixelCounts[k] is its pixel count after trimming.
        /// </summary>
        public List<Rect> pixelRects;

        public List<int> pixelCounts;

        /// <summary>
        /// Chosen entry of pixelRects, or -1 when the product has no visible region;
        /// FindItemsBestPixelRect sets it before any text is placed.
        /// </summary>
        public int bestPixelRectIndex;

        public ItemImageInfo(int moduleIndex)
        {
            this.moduleIndex = moduleIndex;
            pixelRects = new List<Rect>();
            pixelCounts = new List<int>();
            bestPixelRectIndex = -1;
        }
    };

    /// <summary>
    /// One entry per product, appended together with m_productItems, so the index decoded from a
    /// pixel colour selects the entry directly.
    /// </summary>
    private List<ItemImageInfo> m_productItemImageInfos;

    /// <summary>
    /// Canvas text paired with the pixel position and rotation that UpdateTextsPosition later
    /// writes into its RectTransform.
    /// </summary>
    private class UIText
    {
        // Used for calulating text rect to avoid proper pixel rect calculations for text since
        // UI text is absolutely not pixel perfect.
        // Calculatated as 14 / 21 which is standard font height/ Liberation Sans font base height.
        private static float m_fontHeightScale = 0.66666667f;

        public RectTransform rectTransform;

        public Text text;

        /// <summary>
        /// Target position in final-image pixels, with the origin at the bottom left as in the
        /// read-back buffer; UpdateTextsPosition converts it to canvas-centred coordinates.
        /// </summary>
        public Vector2 pixelPosition;

        /// <summary>
        /// Z rotation in degrees; labels of tall, narrow regions use 90.
        /// </summary>
        public float rotationAngle;

        /// <summary>
        /// Graphic on the same object as the RectTransform; TextRect uses it to measure the
        /// laid-out text.
        /// </summary>
        private Graphic m_graphic;

        public UIText(RectTransform rectTransform, Text text, Vector2 pixelPosition, float rotationAngle)
        {
            this.rectTransform = rectTransform;
            this.text = text;
            this.pixelPosition = pixelPosition;
            this.rotationAngle = rotationAngle;
            m_graphic = rectTransform.GetComponent<Graphic>();
        }

        /// <summary>
        /// Destroys the whole text GameObject, not only the Text component.
        /// </summary>
        public void Destroy()
        {
            GameObject.Destroy(rectTransform.gameObject);
        }

        /// <summary>
        /// Measures the text from its Graphic's pixel-adjusted rect: the height is scaled by
        /// m_fontHeightScale and the rect is offset by the local position. For example, a 21 px
        /// tall rect becomes 14 px tall, and a local position of (40, -10) moves the rect by that
        /// amount.
        /// </summary>
        public Rect TextRect
        {
            get
            {
                Rect pixelRect = m_graphic.GetPixelAdjustedRect();
                pixelRect.height = pixelRect.height * m_fontHeightScale;

                Vector3 localPos = rectTransform.localPosition;
                pixelRect.position = pixelRect.position + new Vector2(localPos.x, localPos.y);
                return pixelRect;
            }
        }
    }

    /// <summary>
    /// Every text created for the current image, including shade, name, wrapped-line and module
    /// texts. All are destroyed at the start of the next update and in Disable, and the count
    /// numbers new text objects.
    /// </summary>
    private List<UIText> m_uiTexts;

    /// <summary>
    /// Number of LUT pixels written for each module colour.
    /// </summary>
    private const int m_errorMargin = 10;

    private readonly IItemTypes _itemTypes = ItemTypes.GetInstance();

    /// <summary>
    /// Stores the camera mode, checks platform support and builds the blueprint and default index
    /// materials. On an unsupported platform it returns before the camera and lists are set up. A
    /// missing shader only marks the effect unsupported and carries on, so Enable can still switch
    /// the component off.
    /// </summary>
    public void Init(BlueprintCameraMode cameraMode)
    {
        Logger.Log("Init BlueprintEffect\n");

        m_cameraMode = cameraMode;

        if (!SystemInfo.supportsImageEffects || !SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32))
        {
            Logger.Log("Blueprint effect unsupported\n");
            m_isSupported = false;
            enabled = false;
            return;
        }

        if (m_cameraMode.m_blueprintEffectShader != null)
        {
            m_blueprintEffectMaterial = new Material(m_cameraMode.m_blueprintEffectShader);
        }
        else
        {
            Logger.LogError("Blueprint effect shader is undefined\n");
            m_isSupported = false;
        }

        if (m_cameraMode.m_indexBufferShader != null)
        {
            m_defaultIndexMaterial = new Material(m_cameraMode.m_indexBufferShader);
            m_defaultIndexMaterial.SetColor("_Index", new Color(0, 0, 0, 0));
        }
        else
        {
            Logger.LogError("Index buffer shader is undefined\n");
            m_isSupported = false;
        }

        // Controller and camera are cached for Enable, SetupCamera and Disable.
        m_cameraController = CameraController.Main;
        m_camera = m_cameraController.Camera;

        m_productItemImageInfos = new List<ItemImageInfo>();

        m_uiTexts = new List<UIText>();
    }

    /// <summary>
    /// Enables the effect for the given focus nodes. onEnabledCallback runs before Enable returns
    /// when catalog folders are already cached; otherwise it runs later from
    /// OnCatalogFoldersReceived once a catalog request completes.
    /// </summary>
    public void Enable(List<Node> focusNodes, float viewAngle, bool updateTexts, bool useShadeIndex,
        JobUISettings jobUISettings, Action onEnabledCallback)
    {
        Logger.Log("Enable Blueprint effect\n");

        // These are stored before the support check, so even a call that ends unsupported replaces
        // the focus list and the callback.
        m_selectedNodes = focusNodes;

        m_viewAngle = viewAngle;

        m_onEnabledCallback = onEnabledCallback;

        if (!m_isSupported)
        {
            enabled = false;
            return;
        }

        if (m_graphicsManager == null)
        {
            m_graphicsManager = GraphicsManager.GetInstance();
        }

        if (m_sceneManager == null)
        {
            m_sceneManager = SceneManager.GetInstance();
        }

        // Runs after the scene manager is fetched, because hiding walks the scene from its root.
        // It also runs before ConfigureItems, so hidden nodes fail the visibility test when the
        // selection is rebuilt.
        HideAllExceptedSelectedNodes();

        // The blueprint shader gets a depth texture while the effect is on; Disable sets the mode
        // back to None.
        m_camera.depthTextureMode = DepthTextureMode.Depth;

        // Settings are saved first, then switched off, so Disable can restore the user's own
        // choices.
        m_onDisableShowBackground = jobUISettings.ShowBackground;
        m_onDisableShowNotes = jobUISettings.ShowNotes;
        m_onDisableShowRulers = jobUISettings.ShowRulers;
        m_onDisableShowGrid = jobUISettings.ShowGrid;
        m_onDisableShowStarItemIcons = HUDStarItemIconsController.Instance.ShowIcons;

        m_graphicsManager.ShowBackground = false;
        m_graphicsManager.ShowGrid = false;
        HUDRuler.ShowRulers = false;
        HUDNoteV2Manager.Instance.ShowNotes = false;
        HUDStarItemIconsController.Instance.ShowIcons = false;

        // The previous background colour is kept for Disable, and the camera clears to transparent
        // black during the blueprint.
        m_onDisableCameraBackgroundColor = m_camera.backgroundColor;
        m_camera.backgroundColor = new Color(0, 0, 0, 0);

        m_antiAliasingFactor = QualitySettings.antiAliasing;
        QualitySettings.antiAliasing = 0;

        // Post-processing stays off for the whole blueprint and is switched back on in Disable.
        m_camera.GetComponent<PostProcessLayer>().enabled = false;

        m_updateTextsOnNextRender = updateTexts;
        m_useShadeIndex = useShadeIndex;

        // Module colours come from catalog folders, so the first Enable waits for them. Later
        // calls reuse the cache and finish synchronously.
        if (m_itemCategories != null)
        {
            ConfigureItems();

            if (m_onEnabledCallback != null)
            {
                m_onEnabledCallback();
            }

            Logger.Log("Enabled Blueprint effect\n");
        }
        else
        {
            ServicesManager.GetInstance().GetCatalogFolders(OnCatalogFoldersReceived);
        }

        // Set on both paths, so the effect already renders while the catalog request is pending,
        // with the original materials still on the renderers until the reply arrives.
        enabled = true;

    }

    /// <summary>
    /// Hides every visible node with a non-negative id outside the focus hierarchies and records
    /// each one. With no focus nodes it does nothing and leaves m_hiddenNodes as it was.
    /// </summary>
    private void HideAllExceptedSelectedNodes()
    {
        if (m_selectedNodes != null && m_selectedNodes.Count > 0)
        {
            m_hiddenNodes = new List<Node>();
            HideNodeRecursively(m_sceneManager.GetRootNode());
        }
    }

    /// <summary>
    /// Depth-first walk. A node with a negative id is never hidden itself, but its children are
    /// still visited, and children are taken from ChildrenCopy.
    /// </summary>
    private void HideNodeRecursively(Node node)
    {
        if (node.m_id >= 0 && node.IsVisible)
        {
            if (!IsNodeInSelectedNodesHierarchy(node))
            {
                node.IsVisible = false;
                m_hiddenNodes.Add(node);
            }
        }

        List<Node> childrenCopy = node.ChildrenCopy;
        for (int i = 0; i < childrenCopy.Count; i++)
        {
            HideNodeRecursively(childrenCopy[i]);
        }
    }

    /// <summary>
    /// True when any selected node's IsInHierarchy accepts the node; it makes one call per selected
    /// node for every node visited.
    /// </summary>
    private bool IsNodeInSelectedNodesHierarchy(Node node)
    {
        for (int i = 0; i < m_selectedNodes.Count; i++)
        {
            // checking if current node belongs to selected nodes hierarchies
            if (m_selectedNodes[i].IsInHierarchy(node))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds the category cache from folders that are non-null and have a non-empty Id; a repeated
    /// Id makes Dictionary.Add throw. A null or empty reply leaves the cache null, so every module
    /// gets a random colour and the next Enable asks again. It then finishes enabling exactly as
    /// the cached path in Enable does.
    /// </summary>
    private void OnCatalogFoldersReceived(List<IFolderItem> folderItems)
    {
        if (folderItems != null && folderItems.Count > 0)
        {
            m_itemCategories = new Dictionary<string, IFolderItem>();
            for (int i = 0; i < folderItems.Count; i++)
            {
                if (folderItems[i] != null && !string.IsNullOrEmpty(folderItems[i].Id))
                {
                    m_itemCategories.Add(folderItems[i].Id, folderItems[i]);
                }
            }
        }

        ConfigureItems();

        if (m_onEnabledCallback != null)
        {
            m_onEnabledCallback();
        }

        Logger.Log("Enabled Blueprint effect\n");
    }

    /// <summary>
    /// Copies the root node's rotation, then rotates about the cross product of the camera's up and
    /// world up by the angle between them, so the camera is upright but keeps the root's heading.
    /// It then pitches by m_viewAngle about its own X axis, switches to orthographic and lets the
    /// controller fit the selected nodes. It changes nothing when there is no selection.
    /// </summary>
    private void SetupCamera(Node rootNode)
    {
        if (m_selectedNodes == null || m_selectedNodes.Count == 0)
        {
            Logger.Log("No node to focus on\n");
            return;
        }

        m_cameraController.Transform.rotation = rootNode.Transform.rotation;
        float a = Vector3.Angle(m_cameraController.Transform.up, Vector3.up);
        Vector3 axis = Vector3.Cross(m_cameraController.Transform.up, Vector3.up);
        m_cameraController.Transform.Rotate(axis, a, Space.World);
        m_cameraController.Transform.Rotate(new Vector3(m_viewAngle, 0, 0), Space.Self);

        m_camera.orthographic = true;
        m_cameraController.FocusOnScene(CameraController.ViewOrientation.Custom, false, CameraController.FocusFitScheme.AutoFit, m_selectedNodes);
    }

    /// <summary>
    /// Climbs from the first node while its parent is also in the list and returns the topmost one
    /// reached. For example, with [hand, arm, body] where hand is under arm under body, it returns
    /// body; only the first node's chain is examined.
    /// </summary>
    private Node GetFirstRootNodeInList(List<Node> nodes)
    {
        if (nodes == null || nodes.Count == 0)
        {
            return null;
        }

        Node parent = nodes[0];
        while (parent.Parent != null && nodes.Contains(parent.Parent))
        {
            parent = parent.Parent;
        }
        return parent;
    }

    /// <summary>
    /// All index state is rebuilt from scratch here on every Enable; m_productItemImageInfos is the
    /// exception, since Disable clears it so that it lines up with the fresh product list.
    /// </summary>
    private void ConfigureItems()
    {
        // gather all the items eligible to be indexed
        // assign them a color depending on their category
        // replace their original materials by index version

        m_rendererReplacedMaterials = new Dictionary<Renderer, Material[]>();

        m_productItems = new List<int>();
        m_moduleItems = new List<int>();

        // module color with index 0 is reserved so starting with 1
        m_moduleColors = new List<Color>();
        m_moduleColors.Add(Color.white);

        m_productItemIndexMaterials = new List<Material>();

        // With focus nodes, only their subtrees are indexed. Otherwise the whole scene is indexed
        // from its root, and an empty list is turned into null.
        if (m_selectedNodes != null && m_selectedNodes.Count > 0)
        {
            for (int i = 0; i < m_selectedNodes.Count; i++)
            {
                ConfigureItemRecursively(m_selectedNodes[i]);
            }
        }
        else
        {
            m_selectedNodes = null;
            ConfigureItemRecursively(SceneManager.GetInstance().GetRootNode());
        }

        Logger.Log("Created : " + m_productItemIndexMaterials.Count + " index materials\n");

        // the number of different module colors for LUT texture
        // with some margin for better readiong
        if (m_moduleColors.Count > 0)
        {
            // The size of the LUT array must be a power of 2
            // First pixel stores Color.white which is reserved for index 0
            // Color should be placed each m_errorMargin px to avoid color error

            List<Color> LUTColors = new List<Color>();
            // The LUT starts with five white pixels, then holds m_errorMargin copies of each
            // module colour. For example, two modules give 5 + 20 = 25 pixels: module 1 fills
            // pixels 5 to 14 and module 2 fills pixels 15 to 24.
            for (int i = 0; i < 5; i++)
            {
                LUTColors.Add(Color.white);
            }

            for (int i = 1; i < m_moduleColors.Count; i++)
            {
                for (int j = 0; j < m_errorMargin; j++)
                {
                    LUTColors.Add(m_moduleColors[i]);
                }
            }

            // Finds the smallest power of two not below the pixel count and pads with white up to
            // it; 25 pixels become 32, and five pixels with no modules become 8.
            int zeroPixelCount = 1;
            while (zeroPixelCount < LUTColors.Count)
            {
                zeroPixelCount *= 2;
            }
            for (int i = LUTColors.Count; i < zeroPixelCount; i++)
            {
                LUTColors.Add(Color.white);
            }

            // A linear float texture with point filtering and clamping, so a lookup returns one
            // stored colour and never a blend of neighbours.
            m_moduleColorLUTTex = new Texture2D(LUTColors.Count, 1, TextureFormat.RGBAFloat, false, true);
            m_moduleColorLUTTex.filterMode = FilterMode.Point;
            m_moduleColorLUTTex.anisoLevel = 0;
            m_moduleColorLUTTex.wrapMode = TextureWrapMode.Clamp;
            m_moduleColorLUTTex.SetPixels(LUTColors.ToArray());
            m_moduleColorLUTTex.Apply();

            m_blueprintEffectMaterial.SetTexture("_ModuleColorLUT", m_moduleColorLUTTex);
            m_blueprintEffectMaterial.SetFloat("_ModuleColorLUTSize", LUTColors.Count);

            Logger.Log("Module color LUT size : (" + m_moduleColorLUTTex.width + ", " + m_moduleColorLUTTex.height + ")\n");
        }

        // selectedNodes are reduced to 
        // m_moduleItems + m_productItems

        if (m_productItems.Count > 0 && m_moduleItems.Count > 0)
        {
            // The selection is rebuilt from visible module nodes first, then visible products.
            // Each node is skipped when an already added node's hierarchy check accepts it.
            m_selectedNodes = new List<Node>();
            Node node;
            for (int i = 0; i < m_moduleItems.Count; i++)
            {
                node = m_sceneManager.GetNode(m_moduleItems[i]);
                if (node.IsVisible && !IsNodeInSelectedNodesHierarchy(node))
                {
                    m_selectedNodes.Add(node);
                }
            }

            for (int i = 0; i < m_productItems.Count; i++)
            {
                node = m_sceneManager.GetNode(m_productItems[i]);
                if (node.IsVisible && !IsNodeInSelectedNodesHierarchy(node))
                {
                    m_selectedNodes.Add(node);
                }
            }

            // The camera is framed from the topmost listed ancestor of the first rebuilt node; a
            // null result is only logged before SetupCamera is called.
            Node rootNode = GetFirstRootNodeInList(m_selectedNodes);
            if (rootNode == null)
            {
                Logger.LogError("Root node is undefined\n");
            }

            Logger.Log("Root node : " + rootNode + "\n", rootNode);
            SetupCamera(rootNode);
        }
        else
        {
            // A product always adds its module, so this branch means no product was found. The
            // camera is then framed from the first focus node or the scene root.
            Logger.LogError("Invalid product or module count. Render default blueprint\n");
            if (m_selectedNodes != null && m_selectedNodes.Count > 0)
            {
                SetupCamera(m_selectedNodes[0]);
            }
            else
            {
                SetupCamera(m_sceneManager.GetRootNode());
            }
        }
    }

    /// <summary>
    /// A node whose item type is Product, Cosmetic or CosmeticTester, and that has a non-cosmetic
    /// Item ancestor, becomes a product: it gets a number, a module, an image info entry and its
    /// own index material. Every other node with a non-negative id gets the default index material.
    /// The walk then continues into all children.
    /// </summary>
    private void ConfigureItemRecursively(Node node)
    {
        Item item = node as Item;

        bool processedAsItemProduct = false;
        if (item != null
            && item.Model.LibEntry != null
            && !string.IsNullOrEmpty(item.Model.LibEntry.CatalogItem.Type)
            && IsCosmeticProduct(item.Model.LibEntry.CatalogItem.Type))
        {
            // Climbs past ancestors that are themselves cosmetic products. The first Item ancestor
            // that is not one, or that has no LibEntry, is taken as the module; with no such
            // ancestor the node is not handled as a product.
            Item parentItem = item.Parent as Item;
            while (parentItem != null 
                && parentItem.Model.LibEntry != null
                && IsCosmeticProduct(parentItem.Model.LibEntry.CatalogItem.Type))
            {
                parentItem = parentItem.Parent as Item;
            }
            if (parentItem != null)
            {
                processedAsItemProduct = true;

                // The product number is the list position before adding, so the first product is
                // 0.
                int productIndex = m_productItems.Count;
                m_productItems.Add(item.m_id);

                // IndexOf returns -1 for an unseen module, so the +1 gives 0 for a new module and
                // k + 1 for the module at position k.
                int moduleIndex = m_moduleItems.IndexOf(parentItem.m_id) + 1;
                if (moduleIndex <= 0)
                {
                    m_moduleItems.Add(parentItem.m_id);

                    // A random colour is the fallback when no folder colour is found.
                    Color moduleColor = MiscUtils.RandColor(0.85f);

                    // The colour comes from the product's catalog folder, not the module's, and
                    // its alpha is forced to 1 after parsing.
                    string folderColor = GetFolderColor(item.Model.LibEntry.CatalogItem.FolderId);
                    if (!string.IsNullOrEmpty(folderColor))
                    {
                        moduleColor = MiscUtils.ParseColorStringToColor(folderColor);
                        moduleColor.a = 1;
                    }
                    else
                    {
                        Logger.LogError("Unable to find item id : " + item.m_id + " category level 2 color. Setting random color : " + moduleColor + "\n");
                    }

                    m_moduleColors.Add(moduleColor);

                    // A new module's number is the new list length, so the third module found gets
                    // 3.
                    moduleIndex = m_moduleItems.Count;
                }

                m_productItemImageInfos.Add(new ItemImageInfo(moduleIndex));

                // Packs the module number times 10 into the bits from 16 up and the product number
                // times 10 into the low bits; multiplication binds tighter than the shift. For
                // example, module 2 and product 3 give (20 << 16) | 30 = 1310750.
                // ParseItemIndexFromColor keeps only the low 16 bits and returns 3.
                int intColor = moduleIndex * 10 << 16 | productIndex * 10;
                Material productItemIndexMaterial = new Material(m_cameraMode.m_indexBufferShader);
                Color color = GraphicUtils.ParseRGBAColorInteger((uint)intColor);
                productItemIndexMaterial.SetColor("_Index", color);
                m_productItemIndexMaterials.Add(productItemIndexMaterial);
                ReplaceMaterials(item, productItemIndexMaterial);
            }
        }

        // Nodes that are not products still render into the buffer with the default index
        // material, which carries no product number.
        if (!processedAsItemProduct)
        {
            if (node.m_id >= 0)
            {
                ReplaceMaterials(node, m_defaultIndexMaterial);
            }
        }

        // Children are always visited, including the children of products, so nested cosmetic
        // items get their own entries.
        if (node.ChildCount > 0)
        {
            List<Node> children = node.Children;
            for (int i = 0; i < children.Count; i++)
            {
                ConfigureItemRecursively(children[i]);
            }
        }
    }

    /// <summary>
    /// Matches the Product, Cosmetic and CosmeticTester type names; the Tester type that
    /// IsTesterItem also accepts is not in this set.
    /// </summary>
    private bool IsCosmeticProduct(string itemType)
    {
        return (itemType == _itemTypes.Product.Name || 
                itemType == _itemTypes.Cosmetic.Name ||
                itemType == _itemTypes.CosmeticTester.Name);
    }

    /// <summary>
    /// Returns the folder's colour string, or walks to the parent folder when the colour is empty
    /// or parses as 0. For example, a folder with "0" whose parent has a colour returns the
    /// parent's colour. An unknown category gives null, and a non-numeric colour string makes
    /// int.Parse throw.
    /// </summary>
    private string GetFolderColor(string categoryId)
    {
        IFolderItem folderItem = null;
        if (categoryId != null && m_itemCategories != null && m_itemCategories.TryGetValue(categoryId, out folderItem))
        {
            if (string.IsNullOrEmpty(folderItem.Color) || int.Parse(folderItem.Color) == 0)
            {
                if (folderItem.ParentId != null)
                {
                    return GetFolderColor(folderItem.ParentId);
                }
            }

            return folderItem.Color;
        }
        return null;
    }

    /// <summary>
    /// For each renderer on the node, records its shared materials once and assigns an array of the
    /// same length filled with the replacing material, so every submesh draws the index colour. A
    /// renderer that was already swapped only gets an error log and keeps its first replacement.
    /// </summary>
    private void ReplaceMaterials(Node node, Material replacingMaterial)
    {
        List<NodeObject> nodeObjects = node.NodeObjects;
        for (int j = 0; j < nodeObjects.Count; j++)
        {
            NodeObject nodeObject = nodeObjects[j];
            if (nodeObject.Renderer != null)
            {
                Renderer renderer = nodeObject.Renderer;
                if (!m_rendererReplacedMaterials.ContainsKey(renderer))
                {
                    Material[] originalMaterials = renderer.sharedMaterials;
                    m_rendererReplacedMaterials.Add(renderer, originalMaterials);

                    Material[] replacing = new Material[originalMaterials.Length];
                    for (int k = 0; k < replacing.Length; k++)
                    {
                        replacing[k] = replacingMaterial;
                    }
                    renderer.materials = replacing;
                }
                else
                {
                    Logger.LogError("Already processed renderer : " + renderer.name + "\n");
                }
            }
        }
    }

    /// <summary>
    /// Puts back the recorded shared materials and destroys the per-product index materials; the
    /// default index material is kept for the next Enable.
    /// </summary>
    private void ResetMaterials()
    {
        if (m_rendererReplacedMaterials != null && m_rendererReplacedMaterials.Count > 0)
        {
            foreach (KeyValuePair<Renderer, Material[]> keyValuePair in m_rendererReplacedMaterials)
            {
                keyValuePair.Key.sharedMaterials = keyValuePair.Value;
            }
        }

        if (m_productItemIndexMaterials != null && m_productItemIndexMaterials.Count > 0)
        {
            for (int i = 0; i < m_productItemIndexMaterials.Count; i++)
            {
                Destroy(m_productItemIndexMaterials[i]);
            }
        }
    }

    /// <summary>
    /// Undoes Enable and frees the per-run state. It returns at once when the component is already
    /// disabled, which includes every case where Init or Enable found the effect unsupported.
    /// </summary>
    public void Disable()
    {
        Logger.Log("Disable Blueprint effect\n");
        if (!enabled)
        {
            return;
        }

        // When a ScreenshoterManager instance exists, hidden nodes, background, grid, rulers,
        // projection and clip planes are left as the blueprint set them. The remaining settings
        // below are restored in every case.
        if (ScreenshoterManager.GetInstance() == null)
        {
            if (m_hiddenNodes != null && m_hiddenNodes.Count > 0)
            {
                for (int i = 0; i < m_hiddenNodes.Count; i++)
                {
                    m_hiddenNodes[i].IsVisible = true;
                }
            }

            m_graphicsManager.ShowBackground = m_onDisableShowBackground;
            m_graphicsManager.ShowGrid = m_onDisableShowGrid;
            HUDRuler.ShowRulers = m_onDisableShowRulers;

            if (m_camera.orthographic)
            {
                m_camera.orthographic = false;
            }

            // Clip planes go to fixed values of 0.1 and 1000 rather than to values saved in
            // Enable.
            m_camera.nearClipPlane = 0.1f;
            m_camera.farClipPlane = 1000;
        }

        HUDNoteV2Manager.Instance.ShowNotes = m_onDisableShowNotes;
        HUDStarItemIconsController.Instance.ShowIcons = m_onDisableShowStarItemIcons;

        m_camera.backgroundColor = m_onDisableCameraBackgroundColor;

        m_camera.depthTextureMode = DepthTextureMode.None; 

        QualitySettings.antiAliasing = m_antiAliasingFactor;

        m_camera.GetComponent<PostProcessLayer>().enabled = true;

        // Materials are restored before the lists are cleared; m_productItemImageInfos must be
        // emptied here because ConfigureItems only appends to it.
        ResetMaterials();

        if (m_moduleColorLUTTex != null)
        {
            Destroy(m_moduleColorLUTTex);
        }

        if (m_productItems != null)
        {
            m_productItems.Clear();
        }

        if (m_productItemImageInfos != null)
        {
            m_productItemImageInfos.Clear();
        }

        if (m_moduleItems != null)
        {
            m_moduleItems.Clear();
        }

        if (m_moduleColors != null)
        {
            m_moduleColors.Clear();
        }

        // Destroys every label created for the last image, including module stickers.
        if (m_uiTexts != null)
        {
            for (int i = 0; i < m_uiTexts.Count; i++)
            {
                m_uiTexts[i].Destroy();
            }

            m_uiTexts.Clear();
        }

        enabled = false;

        Logger.Log("Disabled Blueprint effect\n");
    }

    /// <summary>
    /// Pressing B requests a fresh text layout on the next rendered frame.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.B))
        {
            // invalidate text if these nodes need to be redrawn
            m_updateTextsOnNextRender = true;
        }
    }

    /// <summary>
    /// The camera's output in srcRT is the index buffer, because the swapped materials drew index
    /// colours. Pass 0 turns it into an edge map in a temporary texture, and pass 1 or 2 draws the
    /// final image into dstRT. When a text update is pending, the buffer is also read back to the
    /// CPU and the layout coroutine is started.
    /// </summary>
    void OnRenderImage(RenderTexture srcRT, RenderTexture dstRT)
    {
        if (!m_isSupported)
        {
            Logger.LogError("Blueprint effect unsupported\n");
            enabled = false;
            Graphics.Blit(srcRT, dstRT);
            return;
        }

        m_blueprintEffectMaterial.SetTexture("_IndexBuffer", srcRT);

        // The temporary texture matches the source size, has no depth buffer and is released at
        // the end of each call.
        RenderTexture edgeMapTex = RenderTexture.GetTemporary(srcRT.width, srcRT.height, 0);
        Graphics.Blit(null, edgeMapTex, m_blueprintEffectMaterial, 0);

        m_blueprintEffectMaterial.SetTexture("_EdgeMapTex", edgeMapTex);

        // Pass 2 is used while a ScreenshoterManager instance exists, and pass 1 otherwise.
        int pass = ScreenshoterManager.GetInstance() == null ? 1 : 2;

        Graphics.Blit(null, dstRT, m_blueprintEffectMaterial, pass);

        if (m_updateTextsOnNextRender)
        {
            long dateStart = DateTime.UtcNow.Ticks;

            Logger.Log("##### Update texts  image w : " + srcRT.width + "  h : " + srcRT.height + "\n");

            // Assuming srcRT format is RGBAFloat

            RenderTexture.active = srcRT;
            
            // ReadPixels copies from the active render texture, which is why srcRT was made active
            // above. The texture is linear RGBAFloat to match the expected source format.
            Texture2D indexBufferTex = new Texture2D(srcRT.width, srcRT.height, TextureFormat.RGBAFloat, false, true);
            indexBufferTex.ReadPixels(new Rect(0, 0, srcRT.width, srcRT.height), 0, 0, false);
            indexBufferTex.Apply();

            // With no products there is nothing to label, so the callback runs at once and is not
            // cleared.
            if (m_productItemImageInfos.Count > 0)
            {
                // Region search finishes within this call, and the coroutine only uses the rects
                // it stored, so the read-back texture can be destroyed right afterwards.
                FindItemsBoundaries(indexBufferTex);
                StartCoroutine(UpdateItemsTexts());
            }
            else if (m_onTextsUpdated != null)
            {
                m_onTextsUpdated();
            }

            Destroy(indexBufferTex);

            RenderTexture.active = null;

            m_updateTextsOnNextRender = false;

            // Ticks are 100 ns units: dividing by 10000 gives milliseconds and then by 1000 gives
            // seconds. For example, 25,000,000 ticks give 2500 ms, which is 2.5 s.
            float duration = (float)((DateTime.UtcNow.Ticks - dateStart) / 10000L) / 1000.0f;
            Logger.Log("Update time : " + duration + "\n");
        }

        RenderTexture.ReleaseTemporary(edgeMapTex);
    }

    /// <summary>
    /// Requests a layout on the next render and replaces any callback still pending.
    /// </summary>
    public void UpdateTextsOnNextRender(Action onDoneCallback)
    {
        Logger.Log("##### ASK m_updateTexts ######\n");

        m_updateTextsOnNextRender = true;
        m_onTextsUpdated = onDoneCallback;
    }

    /// <summary>
    /// Clears every product's regions, then scans the read-back pixels in order. Each unvisited
    /// pixel that decodes to a known product number seeds a flood fill that marks its whole
    /// connected region visited, so each region yields exactly one trimmed rect and pixel count.
    /// Pixels that decode to nothing are skipped without being marked.
    /// </summary>
    private void FindItemsBoundaries(Texture2D indexBufferTex)
    {
        Color[] colors = indexBufferTex.GetPixels();

        bool[] visitedPixels = new bool[colors.Length];
        int colorBufferWidth = indexBufferTex.width;
        int colorBufferHeight = indexBufferTex.height;

        for (int i = 0; i < m_productItemImageInfos.Count; ++i)
        {
            ItemImageInfo imageInfo = m_productItemImageInfos[i];
            imageInfo.pixelCounts.Clear();
            imageInfo.pixelRects.Clear();
        }

        for (int i = 0; i < colors.Length; i++)
        {
            if (!visitedPixels[i])
            {
                int itemIndex = ParseItemIndexFromColor(colors[i]);
                if (itemIndex >= 0 && itemIndex < m_productItemImageInfos.Count)
                {
                    ItemImageInfo imageInfo = m_productItemImageInfos[itemIndex];

                    int minX, maxX, minY, maxY, pixelCount;
                    FindItemBoundaries(colors, visitedPixels, i, colorBufferWidth, colorBufferHeight, itemIndex,
                        out minX, out maxX, out minY, out maxY, out pixelCount);

                    // A row or column must be more than half covered by the product to stop the
                    // trimming.
                    OptimizePixelRect(colors, colorBufferWidth, colorBufferHeight, itemIndex, 0.5f,
                        ref minX, ref maxX, ref minY, ref maxY, ref pixelCount);

                    // Rects are scaled into final-image pixels. For example, with a ratio of 0.5,
                    // a region spanning x 100 to 300 becomes x 50 with width 100. Width is maxX -
                    // minX, so a single-pixel column gives width 0.
                    imageInfo.pixelRects.Add(new Rect(
                        m_finalImageRenderTargetRatio * minX, m_finalImageRenderTargetRatio * minY,
                        m_finalImageRenderTargetRatio * (maxX - minX), m_finalImageRenderTargetRatio * (maxY - minY)));
                    imageInfo.pixelCounts.Add(pixelCount);
                }
            }
        }

    }

    /// <summary>
    /// Shrinks a region's bounding box from each side in turn: bottom, top, left, right. It drops
    /// rows or columns until one holds more than threshold times the current span of matching
    /// pixels, and subtracts each dropped line's matches from pixelCount. A side where no line
    /// qualifies keeps its original bound. The column passes use the already trimmed rows.
    /// </summary>
    private void OptimizePixelRect(Color[] colors, int colorBufferWidth, int colorBufferHeight, int itemIndex,
        float threshold, ref int minX, ref int maxX, ref int minY, ref int maxY, ref int pixelCount)
    {
        // Optimize MinY.
        int y = minY, x = minX;
        int pixelLineCount = 0;
        int deltaX = maxX - minX;
        // For example, with minX 10 and maxX 30, deltaX is 20 and the threshold is 0.5, so the
        // first row holding more than 10 matching pixels becomes the new minY.
        while (y < maxY)
        {
            x = minX;
            pixelLineCount = 0;
            while (x < maxX)
            {
                if (ParseItemIndexFromColor(colors[y * colorBufferWidth + x]) == itemIndex)
                {
                    pixelLineCount++;
                }
                x++;
            }
            if (pixelLineCount > threshold * deltaX)
            {
                minY = y;
                break;
            }
            else
            {
                pixelCount -= pixelLineCount;
            }
            y++;
        }

        // Optimize MaxY
        y = maxY;
        // Scans downward from the inclusive maxY, counting the same columns minX to maxX - 1.
        while (y >= minY)
        {
            x = minX;
            pixelLineCount = 0;
            while (x < maxX)
            {
                if (ParseItemIndexFromColor(colors[y * colorBufferWidth + x]) == itemIndex)
                {
                    pixelLineCount++;
                }
                x++;
            }
            if (pixelLineCount > threshold * deltaX)
            {
                maxY = y;
                break;
            }
            else
            {
                pixelCount -= pixelLineCount;
            }
            y--;
        }


        // Optimize MinX.
        x = minX;
        // For the column passes, deltaX is reused as the row span of the trimmed box.
        deltaX = maxY - minY;
        while (x < maxX)
        {
            y = minY;
            pixelLineCount = 0;
            while (y < maxY)
            {
                if (ParseItemIndexFromColor(colors[y * colorBufferWidth + x]) == itemIndex)
                {
                    pixelLineCount++;
                }
                y++;
            }
            if (pixelLineCount > threshold * deltaX)
            {
                minX = x;
                break;
            }
            else
            {
                pixelCount -= pixelLineCount;
            }
            x++;
        }

        // Optimize MaxX
        x = maxX;
        // Scans leftward from the inclusive maxX over rows minY to maxY - 1.
        while (x >= minX)
        {
            y = minY;
            pixelLineCount = 0;
            while (y < maxY)
            {
                if (ParseItemIndexFromColor(colors[y * colorBufferWidth + x]) == itemIndex)
                {
                    pixelLineCount++;
                }
                y++;
            }
            if (pixelLineCount > threshold * deltaX)
            {
                maxX = x;
                break;
            }
            else
            {
                pixelCount -= pixelLineCount;
            }
            x--;
        }
    }

    /// <summary>
    /// Spreads the layout over frames. Old texts are destroyed and best rects chosen; then, for
    /// each module, shade texts are made, positioned, measured and nudged apart, and a separate
    /// name-text coroutine is started. It waits until every module's name coroutine has reported,
    /// positions everything once more, renames shade placeholders when the shade index is used, and
    /// finally calls and clears the callback.
    /// </summary>
    private IEnumerator UpdateItemsTexts()
    {
        m_isUpdatingTexts = true;

        // Destroy previously computed ui texts

        if (m_uiTexts != null)
        {
            for (int i = 0; i < m_uiTexts.Count; i++)
            {
                m_uiTexts[i].Destroy();
            }
            m_uiTexts.Clear();
        }

        // Reduce weight of small item pixel rects only if several pixel rects are used 

        FindItemsBestPixelRect();

        // updating items texts

        List<int> moduleItemImageInfos = new List<int>();

        // These groups and lists are cleared and refilled for each module by ClassifyModuleItems,
        // so they only ever describe one module.
        Dictionary<string, List<int>> sameNameItemImageInfos = new Dictionary<string, List<int>>();

        Dictionary<string, List<int>> sameShadeItemImageInfos = new Dictionary<string, List<int>>();

        List<UIText> shadeUITexts = null;

        // One builder collects shades from all modules, so Build runs once after the loop.
        ShadeIndexBuilder shadeIndexBuilder = new ShadeIndexBuilder();

        List<UIText> allShadeUITexts = new List<UIText>();

        for (int i = 0; i < m_moduleItems.Count; i++)
        {
            ClassifyModuleItems(i,
                moduleItemImageInfos, sameNameItemImageInfos, sameShadeItemImageInfos);

            UpdateItemShadesTexts(sameShadeItemImageInfos, shadeIndexBuilder,
                out shadeUITexts);
            allShadeUITexts.AddRange(shadeUITexts);

            // Waiting for the end of frame between creating, positioning and measuring texts lets
            // each step see the previous one's result before TextRect is read.
            yield return new WaitForEndOfFrame();

            UpdateTextsPosition();

            yield return new WaitForEndOfFrame();

            // To compare to name text pos, text pos can be directly used
            // but created rects are used to ensure acceptable proximity
            // of name and shade texts
            List<Rect> shadeTextRects = new List<Rect>();
            for (int j = 0; j < shadeUITexts.Count; j++)
            {
                Rect rect = shadeUITexts[j].TextRect;
                // TextRect can come out with yMin above yMax, so the bounds are swapped to keep
                // overlap tests valid.
                float rectYSwap = 0;
                if (rect.yMin > rect.yMax)
                {
                    rectYSwap = rect.yMax;
                    rect.yMax = rect.yMin;
                    rect.yMin = rectYSwap;
                }
                shadeTextRects.Add(rect);
            }
            // Overlapping shade texts are pushed apart vertically, then positions are applied
            // again.
            CorrectItemShadesTextPosition(shadeUITexts, shadeTextRects);
            UpdateTextsPosition();
            yield return new WaitForEndOfFrame();

            // Name texts for this module are laid out in a parallel coroutine that receives the
            // final shade rects to avoid. Each one increments m_updatedModulesCounter when it
            // ends.
            StartCoroutine(UpdateItemNamesTexts(i, moduleItemImageInfos, 
                sameNameItemImageInfos, shadeTextRects));

            // The module label is built from this module's product list right away, outside the
            // name coroutine.
            if (m_cameraMode.m_exportModules)
            {
                UpdateModuleNamesTexts(i, moduleItemImageInfos);
            }
        }

        // Blocks until all name coroutines have finished, including those started for earlier
        // modules.
        while (m_updatedModulesCounter < m_moduleItems.Count)
        {
            yield return new WaitForEndOfFrame();
        }
        m_updatedModulesCounter = 0;
        yield return new WaitForEndOfFrame();

        UpdateTextsPosition();
        yield return new WaitForEndOfFrame();

        // Build's 0.03 argument is passed as given. The first value of each ForEachShade pair
        // indexes allShadeUITexts, which holds one placeholder text per AddShade call in the same
        // order.
        if (m_useShadeIndex)
        {
            shadeIndexBuilder.Build(0.03f);
            shadeIndexBuilder.ForEachShade((origin, name) =>
            {
                allShadeUITexts[origin].text.text = name;
            });

            ShadeIndexJSONString = shadeIndexBuilder.ExportToJSONString();
        }

        if (m_onTextsUpdated != null)
        {
            m_onTextsUpdated();
            m_onTextsUpdated = null;
        }

        m_isUpdatingTexts = false;
    }

    /// <summary>
    /// moduleIndex is zero-based, while image infos store module numbers from 1, hence the + 1.
    /// Each of the module's products is grouped by its trimmed catalog name, and only when that
    /// name is non-empty also by its Code3 shade code. The lists and maps are cleared first because
    /// they are reused for every module.
    /// </summary>
    private void ClassifyModuleItems(int moduleIndex, 
        List<int> moduleItemImageInfos, 
        Dictionary<string, List<int>> sameNameItemImageInfos,
        Dictionary<string, List<int>> sameShadeItemImageInfos)
    {
        moduleItemImageInfos.Clear();

        // classify items depending on their name
        sameNameItemImageInfos.Clear();

        // classify shade texts
        sameShadeItemImageInfos.Clear();

        for (int i = 0; i < m_productItemImageInfos.Count; ++i)
        {
            if (m_productItemImageInfos[i].moduleIndex == moduleIndex + 1)
            {
                moduleItemImageInfos.Add(i);
                Node node = m_sceneManager.GetNode(m_productItems[i]);
                if (node != null && node is Item)
                {
                    Item item = node as Item;
                    string name = item.Model.LibEntry.CatalogItem.Name.Trim();
                    if (!string.IsNullOrEmpty(name))
                    {
                        List<int> itemIndices = null;
                        if (sameNameItemImageInfos.TryGetValue(name, out itemIndices))
                        {
                            itemIndices.Add(i);
                        }
                        else
                        {
                            sameNameItemImageInfos.Add(name, new List<int>() { i });
                        }

                        name = item.Model.LibEntry.CatalogItem.Code3;
                        if (!string.IsNullOrEmpty(name))
                        {
                            if (sameShadeItemImageInfos.TryGetValue(name, out itemIndices))
                            {
                                itemIndices.Add(i);
                            }
                            else
                            {
                                sameShadeItemImageInfos.Add(name, new List<int>() { i });
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each shade in the module, merges that shade's product regions into clusters and creates
    /// one shade text per cluster near its top edge. Products outside the export filter and
    /// products without a best rect start no cluster. createdUITexts receives the new texts in
    /// creation order.
    /// </summary>
    private void UpdateItemShadesTexts(Dictionary<string, List<int>> sameShadeItemImageInfos,
        ShadeIndexBuilder shadeIndexBuilder, out List<UIText> createdUITexts)
    {
        createdUITexts = new List<UIText>();
        List<int> computedIndices = new List<int>();
        int fontSize = m_cameraMode.CurrentRenderConfig.fontSize;

        // Integer arithmetic: a font size of 14 gives 196 / 4 = 49 square pixels as the minimum
        // cluster area.
        int minClusterArea = (int) (fontSize * fontSize / 4);

        foreach (KeyValuePair<string, List<int>> keyValuePair in sameShadeItemImageInfos)
        {
            string shade = keyValuePair.Key;

            List<int> indicesOfItemWithSameShade = keyValuePair.Value;
            List<int> indicesOfItemWithSameShadeWithBestPixelRect = new List<int>(indicesOfItemWithSameShade.Count);

            for (int i = 0; i < indicesOfItemWithSameShade.Count; ++i)
            {
                int imageInfoIndex = indicesOfItemWithSameShade[i];
                ItemImageInfo imageInfo = m_productItemImageInfos[imageInfoIndex];
                if (imageInfo.pixelRects.Count > 0 && imageInfo.bestPixelRectIndex >= 0)
                {
                    indicesOfItemWithSameShadeWithBestPixelRect.Add(imageInfoIndex);
                }
            }

            for (int i = 0; i < indicesOfItemWithSameShade.Count; ++i)
            {
                int productItemImageInfoIndex = indicesOfItemWithSameShade[i];
                if (!computedIndices.Contains(productItemImageInfoIndex))
                {
                    // With productsOnly, testers are skipped; with testersOnly, non-testers are
                    // skipped; any other setting keeps everything.
                    if (!(m_cameraMode.m_exportedItems == BlueprintSettings.BlueprintJobItemTypes.productsOnly && IsTesterItem(productItemImageInfoIndex)) &&
                        !(m_cameraMode.m_exportedItems == BlueprintSettings.BlueprintJobItemTypes.testersOnly && !IsTesterItem(productItemImageInfoIndex)))
                    {
                        ItemImageInfo imageInfo = m_productItemImageInfos[productItemImageInfoIndex];
                        if (imageInfo.pixelRects.Count > 0 && imageInfo.bestPixelRectIndex >= 0)
                        {
                            Rect currentClusterRect = imageInfo.pixelRects[imageInfo.bestPixelRectIndex];
                            Vector2 currentRectSize = currentClusterRect.size;

                            // A region starts a cluster only if its area reaches minClusterArea
                            // and each side reaches a third of the font size. With font 14, that
                            // means 49 square pixels and 4.67 px per side, so a 30 x 4 region is
                            // rejected despite an area of 120.
                            bool isItemWithSameShadeInClusterRect = (int)(currentRectSize.x * currentRectSize.y) >= minClusterArea;

                            // minimum dimensions are too strict and items with same shade with big rects  
                            // are colliding with other rects ( like powder shade )
                            isItemWithSameShadeInClusterRect = isItemWithSameShadeInClusterRect && (currentRectSize.x >= fontSize / 3.0f) && (currentRectSize.y >= fontSize / 3.0f);

                            if (isItemWithSameShadeInClusterRect)
                            {
                                // add current indice in list to not be processed again in next loops
                                computedIndices.Add(productItemImageInfoIndex);

                                // The other same-shade regions are ordered by the distance between
                                // their top-centre points and this region's top centre, so the
                                // nearest ones are tried first.
                                Vector2 refBestRectPos = new Vector2(0.5f * (currentClusterRect.xMin + currentClusterRect.xMax), currentClusterRect.yMax);
                                indicesOfItemWithSameShadeWithBestPixelRect.Sort((a, b) =>
                                {
                                    ItemImageInfo imageInfoA = m_productItemImageInfos[a];
                                    ItemImageInfo imageInfoB = m_productItemImageInfos[b];

                                    Rect rectA = imageInfoA.pixelRects[imageInfoA.bestPixelRectIndex];
                                    Rect rectB = imageInfoB.pixelRects[imageInfoB.bestPixelRectIndex];

                                    float distA = (new Vector2(0.5f * (rectA.xMin + rectA.xMax), rectA.yMax) - refBestRectPos).sqrMagnitude;
                                    float distB = (new Vector2(0.5f * (rectB.xMin + rectB.xMax), rectB.yMax) - refBestRectPos).sqrMagnitude;
                                    if (distA < distB) return -1;
                                    if (distA > distB) return 1;
                                    return 0;
                                });

                                // A region joins the cluster when its horizontal overlap with the
                                // growing cluster exceeds half the narrower width. For example,
                                // widths 40 and 30 with 20 px of overlap join, because 20 > 15.
                                // Joined regions are marked computed and cannot start their own
                                // cluster.
                                for (int j = 0; j < indicesOfItemWithSameShadeWithBestPixelRect.Count; ++j)
                                {
                                    int index = indicesOfItemWithSameShadeWithBestPixelRect[j];
                                    if (index != productItemImageInfoIndex && !computedIndices.Contains(index))
                                    {
                                        ItemImageInfo imageInfoAround = m_productItemImageInfos[index];
                                        Rect rectAround = imageInfoAround.pixelRects[imageInfoAround.bestPixelRectIndex];

                                        float minX = Mathf.Max(currentClusterRect.xMin, rectAround.xMin);
                                        float intersectionXCount = Mathf.Min(currentClusterRect.xMax, rectAround.xMax) - minX;

                                        if (intersectionXCount > 0.5f * Mathf.Min(rectAround.size.x, currentClusterRect.size.x))
                                        {
                                            Vector2 mergeMin = Vector2.Min(new Vector2(rectAround.xMin, rectAround.yMin),
                                                new Vector2(currentClusterRect.xMin, currentClusterRect.yMin));
                                            Vector2 mergeDelta = Vector2.Max(new Vector2(rectAround.xMax, rectAround.yMax),
                                                new Vector2(currentClusterRect.xMax, currentClusterRect.yMax)) - mergeMin;
                                            currentClusterRect.Set(mergeMin.x, mergeMin.y, mergeDelta.x, mergeDelta.y);
                                            computedIndices.Add(index);
                                        }
                                    }
                                }

                                // Create text rect with ClusterRect
                                Vector2 textPixelPos = currentClusterRect.center + (0.5f * currentClusterRect.height - 0.5f * fontSize) * Vector2.up;
                                // no need to compute rotation angle currentRectSize.y > currentRectSize.x

                                if (m_useShadeIndex)
                                {
                                    string itemName = string.Empty;

                                    Item item = null;
                                    // The recorded name and catalog Id come from the product that
                                    // started the cluster; a missing item leaves both null.
                                    if (indicesOfItemWithSameShade.Count > 0 &&
                                        indicesOfItemWithSameShade[0] < m_productItems.Count)
                                    {
                                        item = m_sceneManager.GetNode(m_productItems[productItemImageInfoIndex]) as Item;
                                        itemName = item?.Model.LibEntry.CatalogItem.Name;
                                    }
                                    else
                                    {
                                        Debug.LogWarning($"No product name found for itemShade={shade}");
                                    }

                                    shadeIndexBuilder.AddShade(shade, itemName, item?.Model.LibEntry.CatalogItem.Id,
                                        textPixelPos);
                                    // The text position is half a font height below the cluster's
                                    // top edge; for example, centre y 100, height 40 and font 14
                                    // give y = 100 + 20 - 7 = 113. "000" only reserves the slot
                                    // until the shade index supplies the final name.
                                    createdUITexts.Add(CreateText("000", textPixelPos, 0));
                                }
                                else
                                {
                                    // Without the shade index, the shade code itself is displayed.
                                    createdUITexts.Add(CreateText(shade, textPixelPos, 0));

                                }
                            }
                        }
                    }
                }
            }

            computedIndices.Clear();
        }
    }

    /// <summary>
    /// Visits rects in left-to-right order of their centres. For each one it moves every other rect
    /// it collides with vertically, just far enough that the two touch, and keeps each text's
    /// offset from its rect centre. The outer rect is copied before the inner loop, so moves made
    /// during that pass do not change it.
    /// </summary>
    private void CorrectItemShadesTextPosition(List<UIText> shadeUITexts, List<Rect> shadeTextRects)
    {
        if (shadeUITexts == null || shadeUITexts.Count == 0)
        {
            return;
        }

        List<int> sortedIndices = new List<int>();
        for (int i =0; i< shadeTextRects.Count; ++i)
        {
            sortedIndices.Add(i);
        }

        sortedIndices.Sort((a, b) =>
        {
            float centerA = shadeTextRects[a].center.x;
            float centerB = shadeTextRects[b].center.x;
            if (centerA < centerB) return -1;
            if (centerA > centerB) return 1;
            return 0;
        });

        // Scrolling from left to right in shadeTextRects
        // Check intersection with other items

        float nameAndShadeIntersectionThreshold = -2;
        // The -2 threshold widens the test by 2 px on every side. For example, rects whose edges
        // are 1 px apart still count as colliding.
        for (int i = 0; i < sortedIndices.Count; i++)
        {
            int iIndex = sortedIndices[i];
            Rect rect = shadeTextRects[iIndex];

            for (int j = 0; j < sortedIndices.Count; j++)
            {
                int jIndex = sortedIndices[j];
                if (jIndex == iIndex)
                {
                    continue;
                }
                Rect rect2 = shadeTextRects[jIndex];

                if (rect2.xMin + nameAndShadeIntersectionThreshold < rect.xMax &&
                    rect2.xMax - nameAndShadeIntersectionThreshold > rect.xMin &&
                    rect2.yMin + nameAndShadeIntersectionThreshold < rect.yMax &&
                    rect2.yMax - nameAndShadeIntersectionThreshold > rect.yMin)
                {
                    // text collision!!

                    // defining shift

                    float centerDeltaY = rect2.center.y - rect.center.y; // positive if rect2.y is higher
                    // The shift is the sum of half heights minus the centre gap, in the direction
                    // of the gap. For example, heights 10 and 10 with rect2 centred 4 px higher
                    // move rect2 up by 6 px. Centres less than 2 px apart always push rect2 down.
                    float deltaRectY = 0.5f * (rect2.height + rect.height);
                    float sign = Mathf.Sign(centerDeltaY);
                    if (Mathf.Abs(centerDeltaY) < 2)
                    {
                        sign = -1;
                    }
                    float shiftY = sign * (deltaRectY - Mathf.Abs(centerDeltaY));

                    UIText uiText = (shadeUITexts[jIndex]);

                    Vector2 pos = uiText.pixelPosition - rect2.center;

                    rect2.Set(rect2.xMin, rect2.yMin + shiftY, rect2.width, rect2.height);
                    shadeTextRects[jIndex] = rect2;
                    uiText.pixelPosition = rect2.center + pos;
                }
            }
        }
    }

    /// <summary>
    /// Groups same-name regions into clusters, creates one name text per large enough cluster, fits
    /// it into the space left free of shade texts, and after a frame hands all texts to
    /// CorrectItemNamesTextPosition. The texts are created here without being positioned; the
    /// caller applies positions later.
    /// </summary>
    private IEnumerator UpdateItemNamesTexts(int moduleIndex,
        List<int> moduleItemImageInfos, 
        Dictionary<string, List<int>> sameNameItemImageInfos, List<Rect> shadeTextRects)
    {
        List<Rect> clusterRects = new List<Rect>();
        List<int> sameNameItemImageInfoCounts = new List<int>();
        List<int> computedIndices = new List<int>();

        List<Rect> allClusterRects = new List<Rect>();
        List<UIText> itemNameTexts = new List<UIText>();
        List<UIText> allItemNameTexts = new List<UIText>();

        int fontSize = m_cameraMode.CurrentRenderConfig.fontSize;

        // ITEM NAME AND SHADE DISTRIBUTION

        foreach (KeyValuePair<string, List<int>> keyValuePair in sameNameItemImageInfos)
        {
            string name = keyValuePair.Key;

            List<int> indicesOfItemWithSameName = keyValuePair.Value;
            // use it to loop and sort instead of first index for loop
            List<int> indicesOfItemWithSameNameWithBestPixelRect = 
                new List<int>(indicesOfItemWithSameName.Count);

            // create list that copy indices of items in classified imageInfo list
            // but does not contain infos without valid pixel rect
            for (int i = 0; i < indicesOfItemWithSameName.Count; ++i)
            {
                int imageInfoIndex = indicesOfItemWithSameName[i];
                ItemImageInfo imageInfo = m_productItemImageInfos[imageInfoIndex];
                if (imageInfo.bestPixelRectIndex >= 0 && imageInfo.pixelRects.Count > 0)
                {
                    indicesOfItemWithSameNameWithBestPixelRect.Add(imageInfoIndex);
                }
            }

            clusterRects.Clear();
            sameNameItemImageInfoCounts.Clear();
            computedIndices.Clear();

            // A filtered product that has not been consumed and has a best rect either joins the
            // first existing cluster its rect overlaps, which adds 1 to that cluster's count, or
            // starts a new cluster and absorbs nearby regions.
            for (int i = 0; i < indicesOfItemWithSameName.Count; ++i)
            {
                Vector2 refItemRectCenter;
                int productItemImageInfoIndex = indicesOfItemWithSameName[i];
                if (!(m_cameraMode.m_exportedItems == BlueprintSettings.BlueprintJobItemTypes.productsOnly && IsTesterItem(productItemImageInfoIndex)) &&
                    !(m_cameraMode.m_exportedItems == BlueprintSettings.BlueprintJobItemTypes.testersOnly && !IsTesterItem(productItemImageInfoIndex)))
                {
                    if (!computedIndices.Contains(productItemImageInfoIndex))
                    {
                        // add current indice in list to not be processed again in next loops
                        computedIndices.Add(productItemImageInfoIndex);

                        ItemImageInfo imageInfo = m_productItemImageInfos[productItemImageInfoIndex];
                        if (imageInfo.bestPixelRectIndex >= 0 && imageInfo.pixelRects.Count != 0)
                        {
                            Rect currentClusterRect = imageInfo.pixelRects[imageInfo.bestPixelRectIndex];

                            refItemRectCenter = currentClusterRect.center;

                            // A region overlapping an existing cluster of the same name is merged
                            // into it and gets no cluster of its own.
                            if (clusterRects.Count > 0)
                            {
                                bool isClusterizationChanged = false;
                                for (int j = 0; j < clusterRects.Count; j++)
                                {
                                    Rect clusterRect = clusterRects[j];
                                    if (currentClusterRect.xMin < clusterRect.xMax && currentClusterRect.xMax > clusterRect.xMin &&
                                        currentClusterRect.yMin < clusterRect.yMax && currentClusterRect.yMax > clusterRect.yMin)
                                    {
                                        computedIndices.Add(productItemImageInfoIndex);

                                        Vector2 mergeMin = Vector2.Min(new Vector2(currentClusterRect.xMin, currentClusterRect.yMin),
                                            new Vector2(clusterRect.xMin, clusterRect.yMin));
                                        Vector2 mergeDelta = Vector2.Max(new Vector2(currentClusterRect.xMax, currentClusterRect.yMax),
                                            new Vector2(clusterRect.xMax, clusterRect.yMax)) - mergeMin;
                                        clusterRect.Set(mergeMin.x, mergeMin.y, mergeDelta.x, mergeDelta.y);
                                        clusterRects[j] = clusterRect;
                                        sameNameItemImageInfoCounts[j]++;

                                        isClusterizationChanged = true;
                                        break;
                                    }
                                }
                                // unprocessed item image info
                                if (isClusterizationChanged)
                                {
                                    continue;
                                }
                            }

                            // Candidate regions are tried in order of centre distance from the new
                            // cluster's first region.
                            indicesOfItemWithSameNameWithBestPixelRect.Sort((a, b) =>
                            {
                                ItemImageInfo imageInfoA = m_productItemImageInfos[a];
                                ItemImageInfo imageInfoB = m_productItemImageInfos[b];

                                Rect rectA = imageInfoA.pixelRects[imageInfoA.bestPixelRectIndex];
                                Rect rectB = imageInfoB.pixelRects[imageInfoB.bestPixelRectIndex];

                                float distA = (rectA.center - refItemRectCenter).sqrMagnitude;
                                float distB = (rectB.center - refItemRectCenter).sqrMagnitude;
                                if (distA < distB)
                                {
                                    return -1;
                                }
                                if (distA > distB)
                                {
                                    return 1;
                                }
                                return 0;
                            });

                            // INIT NEW CLUSTER

                            Rect newClusterRect = currentClusterRect;

                            // initial count is 1 because there is always current InfoImage index added
                            int countClusterImageInfo = 1;

                            // A candidate joins when it intersects the growing cluster, or when it
                            // is stacked above or below with horizontal overlap greater than half
                            // the narrower width, or when it sits beside with vertical overlap
                            // greater than half the shorter height. In the last two cases, the gap
                            // strip between them must not touch any other-named product region of
                            // the module.
                            for (int j = 0; j < indicesOfItemWithSameNameWithBestPixelRect.Count; ++j)
                            {
                                int index = indicesOfItemWithSameNameWithBestPixelRect[j];
                                ItemImageInfo imageInfoAround = m_productItemImageInfos[index];
                                bool isInfoAroundValid = false;
                                if (!computedIndices.Contains(index))
                                {
                                    Rect rectAround = imageInfoAround.pixelRects[imageInfoAround.bestPixelRectIndex];

                                    // rectangle intersect
                                    if (rectAround.xMin < newClusterRect.xMax && rectAround.xMax > newClusterRect.xMin &&
                                        rectAround.yMin < newClusterRect.yMax && rectAround.yMax > newClusterRect.yMin)
                                    {
                                        isInfoAroundValid = true;
                                    }
                                    else
                                    {
                                        // For a stacked candidate, the strip spans the union of
                                        // both x ranges and runs vertically from one rect's edge
                                        // to the other's.
                                        float minX = Mathf.Max(rectAround.xMin, newClusterRect.xMin);
                                        float maxX = Mathf.Min(rectAround.xMax, newClusterRect.xMax);
                                        float minY = 0;
                                        float maxY = 0;
                                        float intersectionXCount = maxX - minX;

                                        float shrinkFactor = 0.5f;
                                        if (intersectionXCount > 0 &&
                                            intersectionXCount > shrinkFactor * Mathf.Min(rectAround.size.x, newClusterRect.size.x))
                                        {
                                            minX = Mathf.Min(rectAround.xMin, newClusterRect.xMin);
                                            maxX = Mathf.Max(rectAround.xMax, newClusterRect.xMax);
                                            if (rectAround.yMin > newClusterRect.yMax)
                                            {
                                                minY = newClusterRect.yMax;
                                                maxY = rectAround.yMin;
                                            }
                                            else
                                            {
                                                minY = rectAround.yMax;
                                                maxY = newClusterRect.yMin;
                                            }
                                            isInfoAroundValid = true;
                                        }

                                        if (!isInfoAroundValid)
                                        {
                                            // rectangle slightly shifted
                                            minY = Mathf.Max(rectAround.yMin, newClusterRect.yMin);
                                            maxY = Mathf.Min(rectAround.yMax, newClusterRect.yMax);
                                            // For a side-by-side candidate, the strip spans the
                                            // union of both y ranges and runs horizontally between
                                            // the facing edges.
                                            intersectionXCount = maxY - minY;
                                            shrinkFactor = 0.5f;
                                            if (intersectionXCount > 0 &&
                                                intersectionXCount > shrinkFactor * Mathf.Min(rectAround.size.y, newClusterRect.size.y))
                                            {
                                                minY = Mathf.Min(rectAround.yMin, newClusterRect.yMin);
                                                maxY = Mathf.Max(rectAround.yMax, newClusterRect.yMax);
                                                if (rectAround.xMin > newClusterRect.xMax)
                                                {
                                                    minX = newClusterRect.xMax;
                                                    maxX = rectAround.xMin;
                                                }
                                                else
                                                {
                                                    minX = rectAround.xMax;
                                                    maxX = newClusterRect.xMin;
                                                }
                                                isInfoAroundValid = true;
                                            }
                                        }

                                        // Check if added area does not hide another cluster
                                        if (isInfoAroundValid)
                                        {
                                            // The strip stands for the area the merge would add;
                                            // touching another product's best rect cancels the
                                            // merge.
                                            Rect mergeRectInfo = new Rect(minX, minY, maxX - minX, maxY - minY);

                                            for (int k = 0; k < moduleItemImageInfos.Count; k++)
                                            {
                                                int otherItemData = moduleItemImageInfos[k];
                                                if (!sameNameItemImageInfos[name].Contains(otherItemData))
                                                {
                                                    ItemImageInfo otherItemImageInfo = m_productItemImageInfos[otherItemData];
                                                    if (otherItemImageInfo.bestPixelRectIndex >= 0 && otherItemImageInfo.pixelRects.Count > 0)
                                                    {
                                                        Rect otherItemRect = otherItemImageInfo.pixelRects[otherItemImageInfo.bestPixelRectIndex];
                                                        if (mergeRectInfo.xMin < otherItemRect.xMax && mergeRectInfo.xMax > otherItemRect.xMin &&
                                                            mergeRectInfo.yMin < otherItemRect.yMax && mergeRectInfo.yMax > otherItemRect.yMin)
                                                        {
                                                            isInfoAroundValid = false;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Add item image info to cluster area if valid
                                    // and set delta variables for local view
                                    if (isInfoAroundValid)
                                    {
                                        Vector2 mergeMin = Vector2.Min(new Vector2(rectAround.xMin, rectAround.yMin),
                                            new Vector2(newClusterRect.xMin, newClusterRect.yMin));
                                        Vector2 mergeDelta = Vector2.Max(new Vector2(rectAround.xMax, rectAround.yMax),
                                            new Vector2(newClusterRect.xMax, newClusterRect.yMax)) - mergeMin;
                                        newClusterRect.Set(mergeMin.x, mergeMin.y, mergeDelta.x, mergeDelta.y);
                                        computedIndices.Add(index);
                                        countClusterImageInfo++;
                                    }
                                }
                            }
                            // clusterRects and sameNameItemImageInfoCounts grow together, so entry
                            // i of one matches entry i of the other.
                            clusterRects.Add(newClusterRect);
                            sameNameItemImageInfoCounts.Add(countClusterImageInfo);
                        }
                    }
                }
            }

            // RECTS COMPUTINGS END

            // CREATING CLUSTERED UITEXTS

            if (clusterRects.Count == 0)
            {
                continue;
            }

            itemNameTexts.Clear();
            // Clusters smaller than a quarter of the font size in either direction get no text.
            // For example, with font 14, a cluster 3 px high is skipped.
            for (int i = 0; i < clusterRects.Count; i++)
            {
                Rect clusterRect = clusterRects[i];

                // Prevent from too small clusters
                if (clusterRect.size.x < 0.25f * fontSize ||
                    clusterRect.size.y < 0.25f * fontSize)
                {
                    continue;
                }

                if (shadeTextRects.Count > 0)
                {
                    List<Rect> innerShadeTextRects = new List<Rect>();
                    for (int j = 0; j < shadeTextRects.Count; j++)
                    {
                        Rect shadeTextRect = shadeTextRects[j];

                        if (shadeTextRect.xMin < clusterRect.xMax && shadeTextRect.xMax > clusterRect.xMin &&
                            shadeTextRect.yMin < clusterRect.yMax && shadeTextRect.yMax > clusterRect.yMin)
                        {
                            // A shade rect lying strictly inside the cluster is kept as is; one
                            // that only partly overlaps is cropped to the shared area.
                            if (shadeTextRect.xMin + shadeTextRect.width < clusterRect.xMax && 
                                shadeTextRect.xMax - shadeTextRect.width > clusterRect.xMin && 
                                shadeTextRect.yMin + shadeTextRect.height < clusterRect.yMax && 
                                shadeTextRect.yMax - shadeTextRect.height > clusterRect.yMin )
                            {
                                innerShadeTextRects.Add(shadeTextRect);
                            }
                            else
                            {
                                float minX = Mathf.Max(shadeTextRect.xMin, clusterRect.xMin);
                                float minY = Mathf.Max(shadeTextRect.yMin, clusterRect.yMin);
                                float maxX = Mathf.Min(shadeTextRect.xMax, clusterRect.xMax);
                                float maxY = Mathf.Min(shadeTextRect.yMax, clusterRect.yMax);
                                Rect croppedRect = new Rect(minX, minY, maxX - minX, maxY - minY);
                                innerShadeTextRects.Add(croppedRect);
                            }
                        }
                    }

                    // if cluster area inner rects are used compute the minimum empty rect
                    if (innerShadeTextRects.Count > 0)
                    {
                        // When MERFinder.Find succeeds, the name is placed in the rect it returns.
                        // When it fails, the whole cluster is used and the obstacles are logged.
                        MERFinder merFinder = new MERFinder(clusterRect, innerShadeTextRects);
                        Rect outputMER;
                        if (merFinder.Find(out outputMER))
                        {
                            clusterRect = outputMER;
                        }
                        else
                        {
                            Logger.LogError("UpdateItemNamesTexts Item name : " + name + " did not found MER in : "
                                + clusterRect + "\n");
                            for (int j = 0; j < innerShadeTextRects.Count; j++)
                            {
                                Logger.Log("innerShadeTextRects " + j + " : " + innerShadeTextRects[j] +"\n");
                            }
                        }
                    }
                }

                // For example, a name shared by a cluster of three regions shows as "Lipstick
                // (x3)" when item counts are displayed.
                string sText = name;
                if (m_cameraMode.m_displayItemCount)
                {
                    int countOfMergedClusters = sameNameItemImageInfoCounts[i];
                    if (countOfMergedClusters > 1)
                    {
                        sText = sText +" (x" + countOfMergedClusters+")";
                    }
                }

                Vector2 textPixelPos = clusterRect.center;

                UIText uiText = CreateText(sText, textPixelPos, 0);

                itemNameTexts.Add(uiText);
                allItemNameTexts.Add(uiText);
                allClusterRects.Add(clusterRect);
            }
        }

        // Waits one frame so the new texts can be measured before fitting starts.
        yield return new WaitForEndOfFrame();

        StartCoroutine(CorrectItemNamesTextPosition(moduleIndex, allClusterRects, allItemNameTexts));
    }


    /// <summary>
    /// Fits each name text to its cluster over several frames. A text that overflows is wrapped
    /// word by word into stacked lines, measuring the width after each added word. A single
    /// overflowing word is only shrunk, to no less than 75 %, and a text that fits is scaled
    /// between 75 % and 125 %. Clusters more than 1.5 times taller than wide get 90-degree text.
    /// Ends by counting the module as done.
    /// </summary>
    private IEnumerator CorrectItemNamesTextPosition(int moduleIndex, List<Rect> clusterRects, List<UIText> itemNameTexts)
    {
        for (int k = 0; k < clusterRects.Count; k++)
        {
            Rect clusterRect = clusterRects[k];

            UIText uiText = itemNameTexts[k];
            Rect textRect = uiText.TextRect;
            string sText = uiText.text.text;

            // Use secondary axis orientation for north east bounding box 

            if  (1.5f * clusterRect.width < clusterRect.height)
            {
                uiText.rotationAngle = 90;
            }

            // Wrapping or shrinking starts when a horizontal text is wider than the cluster, or
            // when any text is wider than the cluster's height.
            if ((uiText.rotationAngle == 0 && textRect.width > clusterRect.width) ||
                (textRect.width > clusterRect.height))
            {
                // Split with no arguments breaks on whitespace; empty pieces are dropped below.
                string[] textWords = sText.Split();
                if (textWords != null && textWords.Length > 1)
                {
                    // Removing empty wrting
                    List<string> wordsList = new List<string>(textWords.Length);
                    for (int i = 0; i < textWords.Length; i++)
                    {
                        string word = textWords[i].Trim();
                        if (!string.IsNullOrEmpty(word))
                        {
                            wordsList.Add(word);
                        }
                    }
                    textWords = wordsList.ToArray();


                    // STARTING SPLIT

                    // resetting area width / height. 
                    // Swapping width/height if more longer that widther fist
                    // textAreaWidth is used as column value in char count

                    // Bottom to top text allignement
                    float textAreaWidth = clusterRect.width;
                    // For tall clusters, width and height are swapped so the text area is measured
                    // along the rotated text, and lines then stack to the right instead of
                    // downward.
                    float textAreaHeight = clusterRect.height;

                    // Default item name texts are displayed horizontally
                    float textRotationAngle = 0;
                    Vector2 verticalAxis = new Vector2(0, -1);
                    // prefering width axis to display name in text area longing width
                    if (1.5f * clusterRect.width < clusterRect.height)
                    {
                        textAreaWidth = clusterRect.height;
                        textAreaHeight = clusterRect.width;
                        textRotationAngle = 90;
                        verticalAxis = Vector2.right;
                    }

                    int fontSize = uiText.text.fontSize;
                    // The number of lines that fit, for example floor(50 / 14) = 3 for a 50 px
                    // high area with a 14 px font.
                    int maxSplitCount = (int) (textAreaHeight / fontSize);
                    List <UIText> lineUItexts = new List <UIText>(maxSplitCount) {uiText};
                    string sLineText = textWords[0];
                    uiText.text.text = sLineText;
                    int j = 1;
                    int startJ = j;
                    int lineIndex = 0;
                    // The first line sits half a font below the top of the area. For example, with
                    // an area height of 50 and font 14, it sits 25 - 7 = 18 px above the centre
                    // for horizontal text.
                    Vector2 textPixelPos = clusterRect.center - (0.5f * textAreaHeight - 0.5f * fontSize) * verticalAxis;

                    // Stacking words until text area width is reached
                    uiText.text.text = textWords[0];
                    yield return new WaitForEndOfFrame();
                    // Each pass fills one line. It appends words until the measured width reaches
                    // the area width, waiting a frame after each word so the new width can be
                    // read. The overflowing word is then handed back to start the next line.
                    while (j < textWords.Length && lineIndex < maxSplitCount)
                    {
                        startJ = j;
                        while (j < textWords.Length &&
                               uiText.TextRect.width < textAreaWidth)
                        {
                            sLineText = uiText.text.text;
                            uiText.text.text = sLineText + " " + textWords[j];
                            j++;
                            yield return new WaitForEndOfFrame();
                        }

                        // When the last word was reached, the line keeps everything only if it
                        // still fits; otherwise that word goes to the next line. A line whose
                        // first word alone overflows keeps that word.
                        if (j == textWords.Length)
                        {
                            // no more word => Updating last text pos on new frame
                            if (uiText.TextRect.width < textAreaWidth)
                            {
                                sLineText = uiText.text.text;
                            }
                            else
                            {
                                j--;
                            }
                        }
                        else if (j > startJ || j == textWords.Length)
                        {
                            // Splitting text if area overshooted
                            j--;
                        }

                        if (lineIndex == 0)
                        {
                            uiText.text.text = sLineText;
                            uiText.rotationAngle = textRotationAngle;
                            uiText.pixelPosition = textPixelPos;
                        }
                        else
                        {
                            uiText.text.text = sLineText;
                        }

                        lineIndex++;
                        if (j < textWords.Length)
                        {
                            sLineText = textWords[j];
                            j++;
                            // Each new line is one font size further along the stacking axis and
                            // becomes the text measured next.
                            textPixelPos = textPixelPos + fontSize * verticalAxis;
                            uiText = CreateText(sLineText, textPixelPos, textRotationAngle);

                            if (string.IsNullOrEmpty(sLineText))
                            {
                                Logger.LogError("sLineText is undefined : " + sLineText+ 
                                                " sText : " + sText + "  splits : " +
                                                textWords.Length + "\n");
                            }

                            lineUItexts.Add(uiText);
                            yield return new WaitForEndOfFrame();
                        }
                    }

                    // Resizing text scale depending on in text area is accepttable
                    float columnRatio = textAreaWidth;
                    // finding real max col count
                    for (int i = 0; i < lineUItexts.Count; ++i)
                    {
                        // The widest line sets the shrink factor, and the area width is its lower
                        // bound.
                        columnRatio = Mathf.Max(columnRatio, lineUItexts[i].TextRect.width);
                    }

                    // preventing scale from being too small
                    float scale = Mathf.Max(0.75f, (textAreaWidth / columnRatio));
                    // For example, area width 100 with a 125 px widest line gives 0.8, so font 14
                    // becomes floor(11.2) = 11. All lines are then restacked from the top with the
                    // smaller spacing.
                    if (scale < 1.0f)
                    {
                        fontSize = Mathf.FloorToInt(scale * uiText.text.fontSize);
                        if (fontSize != uiText.text.fontSize)
                        {
                            uiText.text.fontSize = fontSize;

                            textPixelPos = clusterRect.center - (0.5f * textAreaHeight - 0.5f * fontSize) * verticalAxis;
                            // updating children text fonSize and position

                            for (int i = 0; i < lineUItexts.Count; ++i)
                            {
                                UIText childText = lineUItexts[i];
                                childText.pixelPosition = textPixelPos;
                                childText.text.fontSize = fontSize;
                                textPixelPos = textPixelPos + fontSize * verticalAxis;
                            }
                        }
                    }

                    // Words left over after the last allowed line are only logged. When every word
                    // fits and lines remain unused, the block is centred.
                    if (j != textWords.Length)
                    {
                        Logger.LogError("Not all text fit into text area for text : "
                                        + sText + "  displayed text : " + string.Join(" ", textWords, 0, j) + "\n", uiText.text);
                    }
                    else if (lineUItexts.Count < maxSplitCount)
                    {
                        // Vertical centering

                        float centeringOffset = 0.5f * (textAreaHeight - lineUItexts.Count * fontSize);
                        for (int i = 0; i < lineUItexts.Count; ++i)
                        {
                            lineUItexts[i].pixelPosition = lineUItexts[i].pixelPosition + centeringOffset * verticalAxis;
                        }
                    }
                }
                else
                {
                    // Single-word overflow: the smaller of the width and height ratios, raised to
                    // at least 0.75, shrinks the font but never enlarges it.
                    float dw = (uiText.rotationAngle == 0 ? clusterRect.width : clusterRect.height) / textRect.width;
                    float dh = (uiText.rotationAngle == 0 ? clusterRect.height : clusterRect.width) / textRect.height;
                    float scale = Mathf.Min(dw, dh);
                    // preventing scale from being too small
                    scale = Mathf.Max(0.75f, scale);

                    if (scale < 1.0f)
                    {
                        int newFontSize = Mathf.FloorToInt(scale * uiText.text.fontSize);
                        if (newFontSize != uiText.text.fontSize)
                        {
                            uiText.text.fontSize = newFontSize;
                        }
                    }
                }
            }
            else
            {
                // For example, a 200 x 30 cluster and a 100 x 20 text give ratios 2 and 1.5; the
                // result is capped at 1.25, so font 14 becomes floor(17.5) = 17.
                float dw = (uiText.rotationAngle == 0 ? clusterRect.width : clusterRect.height) / textRect.width;
                float dh = (uiText.rotationAngle == 0 ? clusterRect.height : clusterRect.width) / textRect.height;
                float scale = Mathf.Min(dw, dh);
                // preventing scale from being too small
                scale = Mathf.Max(0.75f, Mathf.Min(1.25f, scale));
                int newFontSize = Mathf.FloorToInt(scale * uiText.text.fontSize);
                if (newFontSize != uiText.text.fontSize)
                {
                    uiText.text.fontSize = newFontSize;
                }
            }
        }

        Logger.Log("Finished updating text names\n");
        // UpdateItemsTexts waits on this counter.
        m_updatedModulesCounter++;
    }

    /// <summary>
    /// Labels a module with its catalog Code1 on a sticker coloured with the module colour, placed
    /// at the bottom-left corner of the union of its products' best rects. Modules without Code1
    /// get no label, and a module with no product rect only logs an error.
    /// </summary>
    private void UpdateModuleNamesTexts(int moduleIndex, List<int> itemImageInfos)
    {
        if (itemImageInfos == null || itemImageInfos.Count == 0)
        {
            Logger.LogError("Module index : " + moduleIndex + " items list is invalid\n");
            return;
        }

        Item item = m_sceneManager.GetNode(m_moduleItems[moduleIndex]) as Item;
        if (item == null || item.Model.LibEntry == null || string.IsNullOrEmpty(item.Model.LibEntry.CatalogItem.Code1))
        {
            return;
        }

        // These placeholder bounds are replaced by the first valid product rect before any union
        // is taken.
        Rect rect = new Rect(float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity);

        bool rectValid = false;
        for (int i = 0; i < itemImageInfos.Count; ++i)
        {
            int itemImageInfoIndex = itemImageInfos[i];
            ItemImageInfo imageInfo = m_productItemImageInfos[itemImageInfoIndex];
            if (imageInfo.pixelRects.Count > 0 && imageInfo.bestPixelRectIndex >= 0)
            {
                Rect itemRect = imageInfo.pixelRects[imageInfo.bestPixelRectIndex];
                if (rectValid)
                {
                    Vector2 min = Vector2.Min(new Vector2(itemRect.xMin, itemRect.yMin),
                        new Vector2(rect.xMin, rect.yMin));
                    Vector2 delta = Vector2.Max(new Vector2(itemRect.xMax, itemRect.yMax),
                        new Vector2(rect.xMax, rect.yMax)) - min;
                    rect.Set(min.x, min.y, delta.x, delta.y);
                }
                else
                {
                    rect = itemRect;
                    rectValid = true;
                }
            }
        }

        if (rectValid)
        {
            GameObject stickerTextGameObj = Instantiate(m_cameraMode.m_stickerTextPrefab);
            stickerTextGameObj.name = "module_" + item.m_id + "_text";
            stickerTextGameObj.transform.SetParent(CanvasCameraController.Instance.CanvasRectTransform);
            Text text = stickerTextGameObj.GetComponentInChildren<Text>();
            text.text = item.Model.LibEntry.CatalogItem.Code1;
            text.fontSize = m_cameraMode.CurrentRenderConfig.fontSize;
            text.fontStyle = FontStyle.Bold;

            // The module colour index is moduleIndex + 1 because colour 0 is the reserved white.
            Color col = m_moduleColors[moduleIndex + 1];
            col.a = 1.0f;
            Graphic uiComponent = stickerTextGameObj.GetComponent<Image>();
            uiComponent.color = col;

            // Half a font size below the union's lower edge.
            Vector2 textPixelPosition = new Vector2(rect.xMin, rect.yMin - 0.5f * m_cameraMode.CurrentRenderConfig.fontSize);

            UIText uiText = new UIText(uiComponent.rectTransform, text, textPixelPosition, 0);
            m_uiTexts.Add(uiText);
        }
        else
        {
            Logger.LogError("Module  index : " + moduleIndex + "  item : " +
                m_moduleItems[moduleIndex]+ "  rect is invalid\n", m_sceneManager.GetNode(m_moduleItems[moduleIndex]));
        }
    }

    /// <summary>
    /// Picks each product's label region by weighting width and pixel count relative to its own
    /// widest and fullest regions. For example, region A with width 100 and 2000 pixels and region
    /// B with width 50 and 4000 pixels both score 1.5; the strict comparison keeps A. A product
    /// with no regions gets -1.
    /// </summary>
    private void FindItemsBestPixelRect()
    {
        for (int i = 0; i < m_productItemImageInfos.Count; ++i)
        {
            ItemImageInfo imageInfo = m_productItemImageInfos[i];
            if (imageInfo.pixelRects.Count > 0)
            {
                float maxPixelCount = 0;
                float maxWidth = 0;
                for (int j = 0; j < imageInfo.pixelRects.Count; j++)
                {
                    Rect itemRect = imageInfo.pixelRects[j];
                    int pixelCount = imageInfo.pixelCounts[j];
                    if (itemRect.width > maxWidth)
                    {
                        maxWidth = itemRect.width;
                    }
                    if (pixelCount > maxPixelCount)
                    {
                        maxPixelCount = pixelCount;
                    }
                }

                imageInfo.bestPixelRectIndex = 0;
                float maxWeight = 0;
                for (int j = 0; j < imageInfo.pixelRects.Count; j++)
                {
                    Rect itemRect = imageInfo.pixelRects[j];
                    int pixelCount = imageInfo.pixelCounts[j];
                    float widthRatio = (itemRect.width / maxWidth);
                    float area = (pixelCount / maxPixelCount);
                    float weight = widthRatio + area;
                    if (weight > maxWeight)
                    {
                        imageInfo.bestPixelRectIndex = j;
                        maxWeight = weight;
                    }
                }
            }
            else
            {
                // No valid pixel rect
                imageInfo.bestPixelRectIndex = -1;
            }
        }
    }

    /// <summary>
    /// Instantiates the text prefab under the canvas with the render config's font and size, and
    /// registers it in m_uiTexts so later updates and Disable destroy it. An empty string creates
    /// nothing and returns null.
    /// </summary>
    private UIText CreateText(string sText, Vector2 pixelPosition, float rotationAngle)
    {
        if (string.IsNullOrEmpty(sText))
        {
            Logger.LogError("Text is undefined\n");
            return null;
        }

        GameObject textGameObj = Instantiate(m_cameraMode.m_textPrefab);
        textGameObj.name = "blueprint_text_" + m_uiTexts.Count;
        textGameObj.transform.SetParent(CanvasCameraController.Instance.CanvasRectTransform);
        Text text = textGameObj.GetComponent<Text>();

        text.text = sText;
        text.font = m_cameraMode.CurrentRenderConfig.font;
        text.fontSize = m_cameraMode.CurrentRenderConfig.fontSize;

        UIText uiText = new UIText(text.rectTransform, text, pixelPosition, rotationAngle);
        m_uiTexts.Add(uiText);
        return uiText;
    }

    /// <summary>
    /// Applies each text's pixel position, rounded down, relative to the canvas centre, together
    /// with its rotation and unit scale. For example, on a 1920 x 1080 canvas, pixel (960.7, 100.2)
    /// becomes local position (0, -440).
    /// </summary>
    private void UpdateTextsPosition()
    {
        for (int i = 0; i < m_uiTexts.Count; i++)
        {
            UIText uiText = m_uiTexts[i];

            Vector3 position = new Vector3(Mathf.Floor(uiText.pixelPosition.x), Mathf.Floor(uiText.pixelPosition.y), 0);
            position = position - new Vector3(CanvasCameraController.Instance.CanvasRectTransform.sizeDelta.x * 0.5f, 
                CanvasCameraController.Instance.CanvasRectTransform.sizeDelta.y * 0.5f);
            uiText.rectTransform.localPosition = position;
            uiText.rectTransform.localRotation = Quaternion.Euler(0, 0, uiText.rotationAngle);
            uiText.rectTransform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Scanline flood fill from seed over pixels that decode to referenceItemIndex. Each dequeued
    /// matching pixel is widened left and right into a run that stops at a different or visited
    /// pixel. The run grows the bounds, is marked visited, and queues matching unvisited pixels
    /// directly above and below. The bounds are inclusive, and pixelCount sums run lengths.
    /// </summary>
    private void FindItemBoundaries(Color[] colors, bool[] visitedPixels,
        int seed, int colorBufferWidth, int colorBufferHeight, int referenceItemIndex,
        out int minX, out int maxX, out int minY, out int maxY, out int pixelCount)
    {
        Queue<int> nextSeeds = new Queue<int>();
        nextSeeds.Enqueue(seed);

        // Pixel indices are row-major: with width 640, index 1925 is row 3, column 5.
        int deltaY = seed / colorBufferWidth;
        int deltaX = seed - (deltaY * colorBufferWidth);
        minX = maxX = deltaX;
        minY = maxY = deltaY;
        pixelCount = 0;

        while (nextSeeds.Count > 0)
        {
            int pixelIndex = nextSeeds.Dequeue();
            if (ParseItemIndexFromColor(colors[pixelIndex]) == referenceItemIndex)
            {
                deltaY = pixelIndex / colorBufferWidth;
                deltaX = pixelIndex - (deltaY * colorBufferWidth);

                // go left from deltaX
                int offsetX = -1;
                // The leftward scan stops before column 0.
                int localMinX = deltaX;
                while (deltaX + offsetX > 0)
                {
                    pixelIndex = deltaY * colorBufferWidth + deltaX + offsetX;
                    if (ParseItemIndexFromColor(colors[pixelIndex]) != referenceItemIndex || visitedPixels[pixelIndex])
                    {
                        localMinX = deltaX + offsetX + 1;
                        break;
                    }
                    offsetX--;
                }

                // go right from deltaX
                offsetX = 1;
                int localMaxX = deltaX;
                while (deltaX + offsetX < colorBufferWidth)
                {
                    pixelIndex = deltaY * colorBufferWidth + deltaX + offsetX;
                    if (ParseItemIndexFromColor(colors[pixelIndex]) != referenceItemIndex || visitedPixels[pixelIndex])
                    {
                        localMaxX = deltaX + offsetX - 1;
                        break;
                    }
                    offsetX++;
                }

                if (localMinX < minX)
                {
                    minX = localMinX;
                }

                if (localMaxX > maxX)
                {
                    maxX = localMaxX;
                }

                // Only runs longer than one pixel add to pixelCount.
                if (localMaxX - localMinX > 0)
                {
                    pixelCount += localMaxX - localMinX + 1;
                }

                if (deltaY < minY)
                {
                    minY = deltaY;
                }

                if (deltaY > maxY)
                {
                    maxY = deltaY;
                }

                // look for seeds in up and down neighbour lines
                for (int i = localMinX; i <= localMaxX; i++)
                {
                    // The run is marked visited here, which stops later runs and the outer scan in
                    // FindItemsBoundaries from claiming it again.
                    pixelIndex = deltaY * colorBufferWidth + i;
                    visitedPixels[pixelIndex] = true;

                    // up neighbour
                    if (deltaY > 0)
                    {
                        pixelIndex = (deltaY - 1) * colorBufferWidth + i;
                        if (ParseItemIndexFromColor(colors[pixelIndex]) == referenceItemIndex && !visitedPixels[pixelIndex])
                        {
                            nextSeeds.Enqueue(pixelIndex);
                        }
                    }

                    // down neighbour
                    if (deltaY < colorBufferHeight - 1)
                    {
                        pixelIndex = (deltaY + 1) * colorBufferWidth + i;
                        if (ParseItemIndexFromColor(colors[pixelIndex]) == referenceItemIndex && !visitedPixels[pixelIndex])
                        {
                            nextSeeds.Enqueue(pixelIndex);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeps the low 16 bits of the colour's integer value and rounds them divided by 10, so values
    /// within 5 of a multiple of ten map to that product number; 30 and 32 both give 3. A zero
    /// integer gives -1.
    /// </summary>
    private int ParseItemIndexFromColor(Color color)
    {
        uint red = MiscUtils.RGBAColorToInteger(color);

        if (red > 0)
        {
            red = red & (0x0000ffff);
            return Mathf.RoundToInt(red / 10.0f);
        }

        return -1;
    }

    /// <summary>
    /// True when the product's catalog type is CosmeticTester or Tester; an index whose node is not
    /// an Item counts as no tester.
    /// </summary>
    private bool IsTesterItem(int itemIndex)
    {
        Item item = m_sceneManager.GetNode(m_productItems[itemIndex]) as Item;
        if (item != null)
        {
            string itemType = item.Model.LibEntry.CatalogItem.Type;
            return itemType == _itemTypes.CosmeticTester.Name || itemType == _itemTypes.Tester.Name;
        }

        return false;
    }

    /// <summary>
    /// Each member has an explicit value, so the numbers stay the same if members are reordered.
    /// </summary>
    public enum RenderQuality
    {
        Edition = 0,
        Low = 1,
        Average = 2,
        High = 3
    }
}
