/*
 * Keeps one folder list per library key and hands it to every registered tree view, whichever of
 * the two arrives first. It also drives the inspector panel and catalog focusing. Init runs once,
 * on the first time the UI becomes enabled, and subscribes Prepare to GuidelineUIManager's list
 * event and OnSelectionChanged to the manipulation manager. Scene selection changes feed
 * OnSelectItem, which calls Focus on a double click to reveal the item's folder in the catalog
 * tree. The inspector shows one InspectableObject at a time: SynchronizeInspector queues requests
 * while another is shown, and ClearInspector shows the next queued one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORREDOR.UI;
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    public class LibraryContentDrawer : MonoBehaviour, ILibraryController
    {
        /// <summary>
        /// Folder lists keyed by lowercased library key, so a tree view that registers late can
        /// still be prepared from the stored list.
        /// </summary>
        Dictionary<string, List<IFolderItem>> _libs = new Dictionary<string, List<IFolderItem>>();
        List<TreeViewDrawer> _treeViews = new List<TreeViewDrawer>();
        public LibraryResizer resizer;

        /// <summary>
        /// Inspect requests that arrived while _inspected was set, served in arrival order by
        /// ClearInspector.
        /// </summary>
        Queue<InspectableObject> _inspectorRequests = new Queue<InspectableObject>();
        public InspectorContextualToolbar inspectorToolbar;
        public ConditionalTabs inspectorTab;
       
        public string currentlyFocused;
        
        InspectableObject _inspected;

        /// <summary>
        /// Maximum seconds between two selections of the same item for them to count as a double
        /// click; Init replaces it with the manipulation manager's value.
        /// </summary>
        float _doubleClickDelay = .2f;
        Item _lastSelectedItem;
        float _lastSelectedItemTime = 0;

        [SerializeField]
        Toggle _libraryOpener;
        

        void Awake()
        {
            UIMainController.Instance.RegisterLibraryController(this);
            // Init is deferred until the UI is enabled, because it needs the managers it looks up.
            UIMainController.Instance.uiEnabled.OnValueChanged += Init;
        }

        void Init(bool state)
        {
            if (!state)
                return;

            // Unsubscribing here makes the setup below run only once, even if the UI is toggled
            // again.
            UIMainController.Instance.uiEnabled.OnValueChanged -= Init;

            if( GuidelineUIManager.GetInstance() == null )
            {
                Debug.LogError("GuidelineUIManager must be instantiated before UI is enabled");
                return;
            }
            
            GuidelineUIManager.GetInstance().OnListReceived += Prepare;

            var mm = ManipulationsManager.GetInstance();
            if(mm)
            {
                mm.AddOnSelectionChangedCallback(OnSelectionChanged);
                _doubleClickDelay = mm.m_doubleClickDelay;

                if( !CommandManager.GetInstance() ) 
                {
                    Logger.LogError("CommandManager manager is undefined!\n");
                }
                else
                {
                    new NextVariantInspectorPanelDisplayer(
                        MultiVariantItemSelectionValidator.GetInstance(), 
                        this, 
                        CommandManager.GetInstance());
                }
            }
            else
            {
                Debug.LogError("Manipulation manager is undefined!\n");
            }
        }

        /// <summary>
        /// Called by each TreeViewDrawer from its Awake. If the list for its key already arrived,
        /// the view is prepared at once instead of waiting for the event.
        /// </summary>
        public void Register(TreeViewDrawer treeView)
        {
            treeView.resizer = resizer;
            if (!_treeViews.Contains(treeView))
                _treeViews.Add(treeView);

            if (_libs.ContainsKey(treeView.GetKey))
                Prepare(treeView.GetKey, _libs[treeView.GetKey]);
        }

        /// <summary>
        /// Stores the list under the lowercased key and offers it to every view;
        /// TreeViewDrawer.Prepare ignores keys other than its own and any call after it is Ready.
        /// </summary>
        void Prepare(string key, List<IFolderItem> folderItems)
        {
            this._libs[key.ToLower()] = folderItems;

            foreach (var v in _treeViews)
                v.Prepare(key.ToLower(), folderItems);
        }

        /// <summary>
        /// Opens the catalog on the folder of the item's library entry. No notification is shown
        /// when there is no entry or its id is "-1"; an archived or disabled catalog item, or a
        /// folder the tree cannot focus, shows the notInCatalog error.
        /// </summary>
        public void Focus(Item item)
        {
            if (item.Model.LibEntry == null)
                return;
            if (item.Model.LibEntry.CatalogItem.Id == "-1")
            {
                // item is a standalone element without library model
                return;
            }
            if(item.Model.LibEntry.CatalogItem.IsArchived || !item.Model.LibEntry.CatalogItem.IsEnabled)
            {
               //The component that contains this items is not displayed (not buyed) or archived
                NotificationData data = new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.focusItem.notInCatalog", 3);
                NotificationFactory.NotificationController.DisplayNotification(data, NotificationSkin.Basic);
                return;
            }

            currentlyFocused = item.Model.LibEntry.CatalogItem.Id;

            // Expects a registered tree view whose current type is Catalog or CatalogSearch; First
            // throws if there is none.
            var catalogTreeViewDrawer = _treeViews
                .First(treeViewDrawer => treeViewDrawer.CurrentType == TreeViewDrawer.ListType.Catalog 
                    || treeViewDrawer.CurrentType == TreeViewDrawer.ListType.CatalogSearch);

            // The callback opens the library toggle and selects only the ConditionalTabs whose
            // toolbar contains the catalog tree view, deselecting the rest.
            var focused = catalogTreeViewDrawer.Focus(item.Model.LibEntry.CatalogItem.FolderId, () =>
            {
                _libraryOpener.isOn = true;

                foreach (var c in GetComponentsInChildren<ConditionalTabs>())
                    c.Select(catalogTreeViewDrawer.transform.IsChildOf(c.toolbar.transform));
            });
            
            if(!focused)
            {
                //item is not disponible in the library anymore
                NotificationData data = new NotificationDataBasic(CommonEnums.NotificationLevel.Error, "guideline.3d.notification.focusItem.notInCatalog", 3);
                NotificationFactory.NotificationController.DisplayNotification(data, NotificationSkin.Basic);
            }           
        }

        public void RefreshSceneItemsCount()
        {
            foreach(var c in FindObjectsOfType<TreeViewItemDrawer>())
                c.RefreshCount();
        }

        public void SetInspectable(InspectableObject obj)
        {
            inspectorToolbar.SetInspectable(obj);
        }

        public void Bind(Item item, string text, Action onClickCallback)
        {
            inspectorToolbar.Bind(item, text, onClickCallback);
        }

        public void Unbind(Item item)
        {
            inspectorToolbar.Unbind(item);
        }

        /// <summary>
        /// Returns false and queues the object when something else is being inspected; otherwise
        /// shows it, switching to the inspector tab only if the object asks for it and the tab is
        /// active.
        /// </summary>
        public bool SynchronizeInspector(InspectableObject inspectableObject)
        {
            if (_inspected != null)
            {
                _inspectorRequests.Enqueue(inspectableObject);
                return false;
            }

            _inspected = inspectableObject;

            if(inspectableObject.SwitchToInspectorTab)
            {
                if(inspectorTab.gameObject.activeSelf)
                    inspectorTab.Select(true);
            }

            DrawInspector();

            return true;
        }

        /// <summary>
        /// Clears only when the given object is the one currently inspected. After clearing, it
        /// hands the oldest queued request to SynchronizeInspector, so queued objects are shown one
        /// after another.
        /// </summary>
        public bool ClearInspector(InspectableObject inspectableObject)
        {
            if (_inspected != null)
            {
                if (inspectableObject != _inspected)
                {
                    Logger.LogError("Currently inspected object isn't the one we try to clear : don't clear the inspector\n");
                    return false; // Currently inspected object isn't the one we try to clear : don't clear the inspector
                }
            }
            else
                return false; // inspected object is already null

            UIMainController.Instance.InspectorPopupController.ClearInspectorPanel();

            _inspected = null;
            SetInspectable(null);

            if (_inspectorRequests.Count > 0)
            {
                SynchronizeInspector(_inspectorRequests.Dequeue());
            }

            return true;
        }

        /// <summary>
        /// The panel is rebuilt only when something is inspected and the inspector tab is selected;
        /// otherwise only the popup's own refresh runs.
        /// </summary>
        public void RefreshInspector()
        {
            UIMainController.Instance.InspectorPopupController.RefreshInspectorPanel();

            if (_inspected != null && inspectorTab.IsSelected)
            {
                UIMainController.Instance.InspectorPopupController.ClearInspectorPanel();

                DrawInspector();
            }
        }

        /// <summary>
        /// The contextual toolbar is bound only for objects that can be modified.
        /// </summary>
        void DrawInspector()
        {
            if (_inspected != null)
            {
                UIMainController.Instance.InspectorPopupController.CreateInspectorPanel(_inspected);
                if (_inspected.CanBeModified)
                    SetInspectable(_inspected);
            }
        }

        /// <summary>
        /// Returns 0 when this GameObject is inactive or has no RectTransform.
        /// </summary>
        public float GetLibraryWidth()
        {
            if (!gameObject.activeSelf)
                return 0;
            var rect = GetComponent<RectTransform>();
            if (rect != null)
            {
                return rect.sizeDelta.x;
            }
            return 0;
        }

        /// <summary>
        /// Double click detection: with a 0.2 delay, selecting the same item at 10.0 and again at
        /// 10.15 gives 0.15 &lt;= 0.2, so Focus runs. Selecting a different item only remembers it
        /// as the new candidate.
        /// </summary>
        private void OnSelectItem(Node node)
        {
            var item = node as Item;
            if(item != null)
            {
                float time = Time.time;
                if(item == _lastSelectedItem)
                {
                    if(time - _lastSelectedItemTime <= _doubleClickDelay)
                    {
                        // double click
                        Focus(item);
                    }
                }
                else
                {
                    // simple click
                    _lastSelectedItem = item;
                }
                // The time is updated on every click, so each further quick click on the same item
                // also counts as a double click.
                _lastSelectedItemTime = time;
            }
        }

        void OnSelectionChanged(List<Node> nodes)
        {
            // Only single-node selections are considered; multi-selection never triggers a double
            // click.
            if(nodes.Count == 1)
            {
                OnSelectItem(nodes[0]);
            }
        }
    }
}
