/*
 * Builds a scrollable folder browser that shows one opened folder at a time. TreeViewFolder nodes
 * hold the tree, folder drawers show them, and TreeViewDrawerBase owns the scroll content and the
 * header. The base drawer gives every folder drawer a shared TreeViewDrawerMethods bundle. Opening
 * a folder sets TreeViewFolder.Open, and its event makes the folder's drawer add child rows and a
 * content grid back through those delegates. Any change marks the layout dirty, and the next
 * Update stacks the active rows and sizes the content. TreeViewItemDrawer shows one library item
 * with its thumbnail, buttons, reference counter and exclusive selection.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace LORREDOR.UI
{
    /// <summary>
    /// Awake leaves _methods.isBrand and _methods.removeFolder unset, yet adding closed rows and
    /// removing rows call them, so the owner must assign both first.
    /// </summary>
    public class TreeViewDrawerBase : MonoBehaviour
    {
        #region Private variables

        /// <summary>
        /// Open folders use the open template and go in the header; closed rows use the brand or
        /// folder template and go into the scroll content.
        /// </summary>
        [SerializeField]
        private TreeViewFolderDrawer _closedFolderTemplate;
        [SerializeField]
        private TreeViewFolderDrawer _closedBrandTemplate;
        [SerializeField]
        private TreeViewFolderDrawer _openFolderTemplate;
        [SerializeField]
        private TreeViewContentDrawerBase _gridTemplate;
        [SerializeField]
        private ScrollRect _scrollView;
        [SerializeField]
        private Transform _header;

        /// <summary>
        /// Every closed folder row and content grid is a direct child of this, and Refresh lays
        /// them out in sibling order.
        /// </summary>
        private RectTransform _contents;
        private List<TreeViewFolder> _roots = new List<TreeViewFolder>();
        protected TreeViewDrawerMethods _methods;
        /// <summary>
        /// Null means the root list is the current view.
        /// </summary>
        protected TreeViewFolder _openedFolder;
        /// <summary>
        /// True while the root rows are in _contents, so OpenFolder(null) does not add them a
        /// second time.
        /// </summary>
        private bool _rootFoldersOpen;

        /// <summary>
        /// Starts true so the first Update lays out the content.
        /// </summary>
        protected bool _dirty = true;
        private TreeViewContentDrawerBase.Factory _treeViewContentDrawerFactory;
        private TreeViewFolderDrawer.Factory _treeViewFolderDrawerFactory;
        #endregion

        /// <summary>
        /// Zenject calls this; both factories must be set before any row is added.
        /// </summary>
        [Inject, UsedImplicitly]
        private void Init(TreeViewContentDrawerBase.Factory treeViewContentDrawerFactory, TreeViewFolderDrawer.Factory treeViewFolderDrawerFactory)
        {
            _treeViewContentDrawerFactory = treeViewContentDrawerFactory;
            _treeViewFolderDrawerFactory = treeViewFolderDrawerFactory;
        }

        /// <summary>
        /// Folder drawers reach this drawer only through this bundle, so it must be built before
        /// Initialize adds any folder.
        /// </summary>
        public virtual void Awake()
        {
            _contents = _scrollView.content;

            _methods = new TreeViewDrawerMethods();
            _methods.addFolder = AddFolder;
            _methods.addContent = AddContent;
            _methods.removeContent = RemoveContent;
            _methods.initRootFolders = InitRootFolders;
            _methods.openFolder = OpenFolder;
        }

        protected virtual void OnEnable()
        {
            SetDirty();
        }

        /// <summary>
        /// Changes are batched, so any number of them in one frame cost a single Refresh.
        /// </summary>
        protected virtual void Update()
        {
            if (_dirty)
            {
                Refresh();
            }
        }

        protected void Initialize(List<TreeViewFolder> rootFolders)
        {
            // Goes backwards because detaching a child shifts the indices of the ones after it.
            for (int i = _contents.childCount - 1; i >= 0; i--)
            {
                var child = _contents.GetChild(i);
                // Destroy is deferred to the end of the frame, and detaching first removes the
                // child at once, so childCount and Refresh no longer count it.
                child.SetParent(null);
                Destroy(child.gameObject);
            }

            // The caller's list is kept by reference, so later changes the caller makes to it show
            // up the next time roots are built.
            _roots = rootFolders;
            InitRootFolders();
        }

        /// <summary>
        /// Removes the previous folder or every root, then shows the new folder in the header with
        /// its children in the content; null returns to the root list.
        /// </summary>
        public void OpenFolder(TreeViewFolder folderToOpen)
        {
            if (_openedFolder != null)
            {
                // Remove closes the folder, which removes its child rows and content, then fires
                // OnRemoved so its own row goes too.
                _openedFolder.Remove();
            }
            else
            {
                //hide roots
                foreach (var rootFolder in _roots)
                {
                    rootFolder.Remove();
                }
            }

            _openedFolder = folderToOpen;

            if (folderToOpen != null)
            {
                _rootFoldersOpen = false;
                // The row must exist before Open is set, because Prepare subscribes it to
                // OnOpenChanged; in the other order the children would never be added.
                AddFolder(0, folderToOpen, true);
                folderToOpen.Open = true;
            }
            else if (!_rootFoldersOpen)
            {
                InitRootFolders();
            }

            // always move to top
            _scrollView.verticalNormalizedPosition = 1;

            // The header holds only the open folder row, so it is hidden on the root view.
            _header.gameObject.SetActive(_openedFolder != null);
        }

        /// <summary>
        /// Opens the first folder found with folderId; if none matches it returns false without
        /// calling onFolderToFocusFound.
        /// </summary>
        public bool Focus(string folderId, Action onFolderToFocusFound)
        {
            TreeViewFolder folderToFocus = null;
            // Being a stack, it searches depth-first from the last item pushed: with roots A then
            // B, B and its whole subtree are checked before A.
            var folderFiFoPath = new Stack<TreeViewFolder>();
            foreach (var treeViewFolderRoot in _roots)
            {
                folderFiFoPath.Push(treeViewFolderRoot);
            }

            while (folderFiFoPath.Count > 0)
            {
                var folder = folderFiFoPath.Pop();

                if (folder.id == folderId)
                {
                    folderToFocus = folder;
                    break;
                }

                // IsLeaf checks first, so leaves are not given an empty Children list here.
                if (!folder.IsLeaf)
                {
                    for (int i = 0; i < folder.Children.Count; i++)
                    {
                        folderFiFoPath.Push(folder.Children[i]);
                    }
                }
            }

            if (folderToFocus == null)
            {
                return false;
            }

            // The callback runs while the current view is still showing.
            onFolderToFocusFound?.Invoke();

            OpenFolder(folderToFocus);
            return true;
        }

        public void ScrollToTarget(RectTransform target)
        {
            _scrollView.VerticalScrollTo(target, UIExtensions.ScrollAnchor.CENTER);
        }

        #region Callbacks

        /// <summary>
        /// Open rows are parented to the header, which Refresh never lays out; closed rows go into
        /// _contents at insertIndex.
        /// </summary>
        private void AddFolder(int insertIndex, TreeViewFolder c, bool open = false)
        {
            var parent = open ? _header : _contents;
            var prefab = open
                ? _openFolderTemplate
                : (_methods.isBrand(c) ? _closedBrandTemplate : _closedFolderTemplate);

            TreeViewFolderDrawer fd = _treeViewFolderDrawerFactory.Create(prefab);
            // Passing false keeps the prefab's local layout instead of its world position.
            fd.transform.SetParent(parent, false);
            fd.transform.localPosition = Vector3.zero;
            fd.transform.SetSiblingIndex(insertIndex);

            // Set width from parent
            var rect = fd.GetComponent<RectTransform>();
            var size = rect.sizeDelta;
            size.x = 0;
            rect.sizeDelta = size;

            _dirty = true;

            // Prepare runs last and subscribes the row to the folder's events; a folder that is
            // already open does not fire until Open changes.
            fd.Prepare(c, _methods);
        }

        private void AddContent(int contentSiblingIndex, TreeViewFolderDrawer folderDrawer)
        {
            TreeViewContentDrawerBase contentDrawer = _treeViewContentDrawerFactory.Create(_gridTemplate);
            contentDrawer.transform.SetParent(_contents, false);
            contentDrawer.transform.localPosition = Vector3.zero;
            contentDrawer.transform.SetSiblingIndex(contentSiblingIndex);

            _dirty = true;
            // This link is how the folder drawer later removes its grid on close.
            folderDrawer.ContentDrawer = contentDrawer;
            // SetDirty is handed to the content drawer so it can mark the layout dirty later.
            contentDrawer.RequestContent(SetDirty, folderDrawer);
        }

        private void SetDirty()
        {
            _dirty = true;
        }

        private void RemoveContent(TreeViewContentDrawerBase contentDrawer)
        {
            if (contentDrawer != null)
            {
                // It is hidden before the deferred Destroy so the next Refresh, which skips
                // inactive children, closes the gap at once.
                contentDrawer.gameObject.SetActive(false);
                _dirty = true;
                Destroy(contentDrawer.gameObject);
            }
        }

        /// <summary>
        /// Appends every root at the end without checking for rows already present, which is why
        /// OpenFolder consults _rootFoldersOpen.
        /// </summary>
        private void InitRootFolders()
        {
            _rootFoldersOpen = true;
            foreach (var rootFolder in _roots)
            {
                AddFolder(_contents.childCount, rootFolder);
            }
        }
        #endregion

        /// <summary>
        /// Lets each content grid rebuild for the new size, then schedules a relayout.
        /// </summary>
        protected void OnResize()
        {
            for (int i = 0; i < _contents.childCount; i++)
            {
                var contentDrawer = _contents.GetChild(i).GetComponent<TreeViewContentDrawerBase>();
                if (contentDrawer != null)
                    contentDrawer.Refresh();

                SetDirty();
            }
        }

        /// <summary>
        /// For example, heights 40, an inactive 30, then 100 give y positions 0 and -40 and a
        /// content height of 140.
        /// </summary>
        private void Refresh()
        {
            // Cleared first, so changes made later in the same frame set it again for the next
            // Update.
            _dirty = false;

            float y = 0;
            for (int i = 0; i < _contents.childCount; i++)
            {
                var child = _contents.GetChild(i);
                if (child.gameObject.activeInHierarchy)
                {
                    var childPos = child.localPosition;
                    childPos.y = -y;
                    // This equals the row height only if the row's anchors do not stretch
                    // vertically.
                    y += child.GetComponent<RectTransform>().sizeDelta.y;
                    child.localPosition = childPos;
                }
            }

            var size = _contents.sizeDelta;
            size.y = y;
            _contents.sizeDelta = size;
        }
    }

    /// <summary>
    /// Delegate bundle shared by one tree drawer and all its folder rows.
    /// </summary>
    public class TreeViewDrawerMethods
    {
        public Action<int, TreeViewFolder, bool> addFolder;
        public Action<TreeViewFolderDrawer> removeFolder;
        public Action<int, TreeViewFolderDrawer> addContent;
        public Action<TreeViewContentDrawerBase> removeContent;
        public Action initRootFolders;
        public Action<TreeViewFolder> openFolder;
        /// <summary>
        /// Selects the brand template for closed rows and rules out content for brand folders in V5
        /// sessions.
        /// </summary>
        public Predicate<TreeViewFolder> isBrand;
    }

    public class TreeViewFolder
    {
        public string key = "undefined";
        public string parentId;
        public string id;
        public string name;
        public string searchString;
        /// <summary>
        /// This is what a row opens when its toggle turns off; a null parent returns to the root
        /// list.
        /// </summary>
        public TreeViewFolder parent;
        private List<TreeViewFolder> _children;
        private bool _open;

        public bool IsSearchFolder => !string.IsNullOrEmpty(searchString);
        /// <summary>
        /// Created on first read, so reading Children gives a leaf an empty list; IsLeaf does not.
        /// </summary>
        public List<TreeViewFolder> Children
        {
            get
            {
                if (_children == null)
                {
                    _children = new List<TreeViewFolder>();
                }
                return _children;
            }
        }

        public bool Open
        {
            get => _open;
            set
            {
                // Events fire only on a real change, so setting the same value twice does not add
                // or remove rows twice.
                if (_open != value)
                {
                    _open = value;
                    OnOpenChanged?.Invoke();
                }
            }
        }

        public bool IsLeaf => _children == null || _children.Count == 0;
        public event Action OnOpenChanged;
        public event Action OnRemoved;

        /// <summary>
        /// It closes before OnRemoved because the row unsubscribes in its OnRemoved handler;
        /// reversed, the child rows and content would be left behind.
        /// </summary>
        public void Remove()
        {
            if (_open)
            {
                Open = false;
            }

            OnRemoved?.Invoke();
        }
    }

    /// <summary>
    /// Prepare must run before the toggle changes, because the listener uses entry and _methods.
    /// </summary>
    [RequireComponent(typeof(Toggle))]
    public class TreeViewFolderDrawer : MonoBehaviour
    {
        public TreeViewFolder entry;
        public Text label;
        public TreeViewContentDrawerBase ContentDrawer { get; set; }

        private Toggle _toggle;
        private TreeViewDrawerMethods _methods;

        private void Awake()
        {
            _toggle = GetComponent<Toggle>();
            _toggle.onValueChanged.AddListener(open =>
            {
                if (open)
                {
                    // This skips reopening a folder that is already open.
                    if (!entry.Open)
                    {
                        _methods.openFolder.Invoke(entry);
                    }
                }
                else
                {
                    // Turning the toggle off goes up one level.
                    _methods.openFolder.Invoke(entry.parent);
                }
            });
        }

        public void Prepare(TreeViewFolder c, TreeViewDrawerMethods methods)
        {
            _methods = methods;

            entry = c;
            if (label != null)
            {
                label.text = entry.name;
            }
            entry.OnOpenChanged += OnOpenChanged;
            entry.OnRemoved += OnRemoved;
        }

        private void OnRemoved()
        {
            // It unsubscribes before removeFolder so later Open changes on this folder no longer
            // reach this row.
            entry.OnOpenChanged -= OnOpenChanged;
            entry.OnRemoved -= OnRemoved;
            _methods.removeFolder(this);
        }

        private void OnOpenChanged()
        {
            if (entry.Open)
            {
                OpenFolder();
            }
            else
            {
                CloseFolder();
            }
        }

        private void OpenFolder()
        {
            // Child rows take sibling indices 0 to n-1, the top of _contents.
            for (int i = 0; i < entry.Children.Count; i++)
            {
                _methods.addFolder(i, entry.Children[i], false);
            }

            if (CanHaveContent)
            {
                // This index places the grid after the child rows.
                _methods.addContent(entry.Children.Count + 1, this);
            }
        }

        private void CloseFolder()
        {
            if (CanHaveContent)
            {
                _methods.removeContent(ContentDrawer);
            }

            if (entry.Children != null)
            {
                foreach (var folder in entry.Children)
                {
                    // Each child's Remove also closes it if it is open, so the teardown cascades
                    // down.
                    folder.Remove();
                }
            }
        }

        private bool IsBrand => _methods.isBrand(entry);
        /// <summary>
        /// Leaves always get a grid; folders with children get one only in V5 sessions and only
        /// when they are not brands.
        /// </summary>
        private bool CanHaveContent => entry.IsLeaf || (SessionInfo.Instance.IsV5 && !IsBrand);

        /// <summary>
        /// Takes the prefab as its argument; AddFolder passes one of the three templates.
        /// </summary>
        public class Factory : PlaceholderFactory<UnityEngine.Object, TreeViewFolderDrawer>
        {
        }
    }

    /// <summary>
    /// Row for one library item with a counter of its non-deleted references, highlighted when all
    /// of them are selected.
    /// </summary>
    public class TreeViewItemDrawer : TreeViewItemDrawerBase
    {
        public Text label;
        public Button replace, info, select;
        public GameObject counter;
        public Button counterBtn;
        public Image counterHighlight;
        public Text count;
        public Text hightlightedCount;
        public RawImage img;

        /// <summary>
        /// Thumbnail, itemName, id and type are read by Init, so they must be set before it.
        /// </summary>
        public IImageAsset Thumbnail { get; set; }
        public string itemName;
        public string id;
        public string type;
        public string code1;

        private ManipulationsManager m_manipulationManager;
        private bool _selected;

        private void Awake()
        {
            counter.SetActive(false);
            m_manipulationManager = ManipulationsManager.GetInstance();
            // OnDestroy removes this callback.
            m_manipulationManager.AddOnSelectionChangedCallback(OnSelectionChanged);
        }

        public void Init(Action<TreeViewItemDrawer> onSelect, Action<TreeViewItemDrawer> onReplace, Action<TreeViewItemDrawer> onInfo, Action<TreeViewItemDrawer> onHighlight)
        {
            if (onSelect == null)
            {
                select.gameObject.SetActive(false);
            }
            else
            {
                select.onClick.AddListener(() =>
                {
                    // Selected is set first, so onSelect already sees this row as the only
                    // selected one.
                    Selected = true;
                    onSelect(this);
                });
            }

            // Replace is also hidden for guideline3D items.
            if (onReplace == null || type == Guideline_Type.guideline3D)
            {
                replace.gameObject.SetActive(false);
            }
            else
            {
                replace.onClick.AddListener(() =>
                {
                    onReplace(this);
                });
            }

            if (onInfo == null)
            {
                info.gameObject.SetActive(false);
            }
            else
            {
                info.onClick.AddListener(() =>
                {
                    onInfo(this);
                });
            }

            if(onHighlight == null)
            {
                counter.SetActive(false);
            }
            else
            {
                counterBtn.onClick.AddListener(() =>
                {
                    Selected = true;
                    HighlightCounter(true);
                    onHighlight(this);
                });
            }

            label.text = itemName;

            // A cached low-definition texture is shown at once; otherwise it is requested, and
            // OnReceivedThumbnail shows it when it arrives.
            if (!string.IsNullOrEmpty(Thumbnail?.LodefURL))
            {
                img.texture = AssetManager.GetInstance().GetLDTexture(Thumbnail?.Id)?.texture;

                if (img.texture == null)
                {
                    AssetManager.GetInstance().RequestLDTexture(Thumbnail?.Id, Thumbnail?.LodefURL, OnReceivedThumbnail, false, false);
                }
                else
                {
                    img.enabled = true;
                    Resize();
                }
            }

            RefreshCount();

            // Computed once here, then kept current by OnSelectionChanged.
            HighlightCounter(AreAllRefsSelected(ManipulationsManager.GetInstance().SelectedNodes));

            LibraryContentDrawer lcd = GetComponentInParent<LibraryContentDrawer>();
            if (lcd != null && lcd.currentlyFocused == id)
            {
                Selected = true;
                // Resetting the id to "-1" means only this row takes the pending focus.
                lcd.currentlyFocused = "-1";

                // StartCoroutine cannot run on an inactive GameObject, so an inactive row is
                // selected but not scrolled to.
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(ScrollOnSelected());
                }
            }
        }

        private System.Collections.IEnumerator ScrollOnSelected()
        {
            // Waiting lets this frame's layout changes apply before the target's position is used.
            yield return new WaitForEndOfFrame();

            var n = GetComponentInParent<TreeViewDrawer>();
            if (n != null)
            {
                n.ScrollToTarget(transform.GetComponent<RectTransform>());
            }

            yield break;
        }

        private void HighlightCounter(bool state)
        {
            counterHighlight.gameObject.SetActive(state);
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                if (value == Selected)
                {
                    return;
                }

                _selected = value;

                select.image.color = value
                    ? colors.pressedColor
                    : colors.normalColor;

                // Selection is exclusive under one TreeViewDrawer, and since deselecting never
                // reaches this loop, the calls do not recurse.
                if (value)
                {
                    var parent = GetComponentInParent<TreeViewDrawer>();
                    if(parent == null)
                    {
                        // Outside a TreeViewDrawer, only the tint changes.
                        return;
                    }

                    var drawers = parent.GetComponentsInChildren<TreeViewItemDrawer>();
                    for (int i = 0; i < drawers.Length; i++)
                    {
                        if (drawers[i] != this)
                        {
                            drawers[i].Selected = false;
                        }
                    }
                }
            }
        }

        private void OnReceivedThumbnail(Displayer.Resources.Texture2DResource textureResource, string url)
        {
            // The texture may arrive after the row is destroyed; it is ignored then.
            if (!_disposed)
            {
                if (textureResource?.texture == null)
                {
                    Logger.LogError($"thumbnail not received from {url}");
                    return;
                }

                if (img != null)
                {
                    img.texture = textureResource.texture;
                    img.enabled = true;

                    Resize();
                }
            }
        }

        private void Resize()
        {
            RectTransform rect = img.GetComponent<RectTransform>();
            // The box is the rect's current sizeDelta.
            Vector2 size = rect.sizeDelta;
            // A texture that fits both ways is shown at pixel size, so 64x64 in a 128x96 box stays
            // 64x64.
            if (img.texture.width <= size.x && img.texture.height <= size.y)
            {
                rect.sizeDelta = new Vector2(img.texture.width, img.texture.height);
            }
            else
            {
                float availableRatio = size.x / size.y;
                float imgRatio = (float)img.texture.width / img.texture.height;
                if (imgRatio >= availableRatio)
                {
                    rect.sizeDelta = new Vector2(size.x, size.y / imgRatio);
                }
                else
                {
                    rect.sizeDelta = new Vector2(imgRatio * size.x, size.y);
                }
            }
            ApplicationFocusController.GetInstance().Refresh();
        }

        public void RefreshCount()
        {
            var entry = Displayer.Resources.LibEntry.GetLibEntry(id);
            // If the entry is unknown, the counter stays as it was.
            if(entry != null)
            {
                var hasReferences = entry.NonDeletedReferences.Count > 0;
                counter.SetActive(hasReferences);
                if (hasReferences)
                {
                    count.text = entry.NonDeletedReferences.Count.ToString();
                    hightlightedCount.text = count.text;

                    var tooltip = counter.GetComponent<Tooltip>();
                    // The tooltip is added once and reused on later refreshes.
                    if (tooltip == null)
                    {
                        tooltip = counter.AddComponent<Tooltip>();
                    }
                    tooltip.tooltip = "Select these\n" + count.text + " items";
                    tooltip.IsTooltipCentered = true;
                    ApplicationFocusController.GetInstance().Refresh();
                }
            }
        }

        /// <summary>
        /// Returns false when the counter is hidden and true when the id has no entry; otherwise
        /// every reference must be a selected node or a child of one.
        /// </summary>
        private bool AreAllRefsSelected(List<Node> selectedNodes)
        {
            if (selectedNodes == null) throw new ArgumentNullException(nameof(selectedNodes));
            if (!counter.activeInHierarchy)
            {
                return false;
            }

            var entry = Displayer.Resources.LibEntry.GetLibEntry(id);
            if (entry != null)
            {
                var allSelectNodesAndChildren = new List<Node>();
                foreach (var selectedNode in selectedNodes)
                {
                    var childrenOfSelected = GetChildrenOfNodes(selectedNode);
                    allSelectNodesAndChildren.AddRange(childrenOfSelected);
                    allSelectNodesAndChildren.Add(selectedNode);
                }

                foreach (var transformNodeEntry in entry.NonDeletedReferences)
                {
                    if (IsTransformNodeNotInList(transformNodeEntry, allSelectNodesAndChildren))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private List<Node> GetChildrenOfNodes(Node node)
        {
            var childrenNodes = new List<Node>();
            node.GetChildren(ref childrenNodes, false, false);
            return childrenNodes;
        }

        private bool IsTransformNodeNotInList(Transform t, List<Node> nodes)
        {
            var n = t.GetComponent<Node>();
            // A reference without a Node component counts as not selected.
            return n == null || nodes.Contains(n) == false;
        }

        private void OnSelectionChanged(List<Node> selectedNodes)
        {
            HighlightCounter(AreAllRefsSelected(selectedNodes));
        }

        /// <summary>
        /// It sets _disposed itself instead of calling the base, so late thumbnail callbacks are
        /// ignored.
        /// </summary>
        protected override void OnDestroy()
        {
            AssetManager.GetInstance().RemoveReferenceOnLDTexture(Thumbnail?.Id);
            m_manipulationManager.RemoveOnSelectionChangedCallback(OnSelectionChanged);
            _disposed = true;
        }
        
        public class Factory : PlaceholderFactory<UnityEngine.Object, TreeViewItemDrawer>
        {
        }
    }

    /// <summary>
    /// Tracks destruction so derived rows can ignore callbacks that arrive late.
    /// </summary>
    public class TreeViewItemDrawerBase : Selectable
    {
        protected bool _disposed;

        protected virtual void OnDestroy()
        {
            _disposed = true;
        }
    }
}
