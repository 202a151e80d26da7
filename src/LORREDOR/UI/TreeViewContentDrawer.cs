/*
 * Fills a grid with item drawers for one tree folder, fetching the content from ServicesManager
 * according to the parent tree view's current type. Replies go to OnElementsReceived, which builds
 * one TreeViewItemDrawer per element with type-specific handlers and tooltips. Refresh then sizes
 * the grid height from the number of columns that fit its width. The loading wheel placeholder
 * keeps the grid disabled until the first non-null reply, and the reply is dropped if this drawer
 * was destroyed in the meantime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORREDOR.UI;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace LORREDOR.UI
{
    public class TreeViewContentDrawer : TreeViewContentDrawerBase
    {
        [Inject, UsedImplicitly]
        void Init(TreeViewItemDrawer.Factory treeViewItemDrawerFactory)
        {
            _treeViewItemDrawerFactory = treeViewItemDrawerFactory;
        }

        public TreeViewItemDrawer itemTemplate;
        public Transform loadingWheelPosition;

        GridLayoutGroup _grid;
        RectTransform _rect;
        bool _init;
        NodesSelector _nodesSelector;
        TreeViewItemDrawer.Factory _treeViewItemDrawerFactory;

        /// <summary>
        /// Starts with a height of exactly one row so the content has a visible size before items
        /// arrive.
        /// </summary>
        void Awake()
        {
            Initialize();

            var size = _rect.sizeDelta;
            size.y = _grid.cellSize.y + _grid.padding.bottom + _grid.padding.top;
            _rect.sizeDelta = size;

            // While the loading wheel placeholder exists the grid is disabled; OnElementsReceived
            // enables it again.
            if (loadingWheelPosition != null)
                _grid.enabled = false;

            _nodesSelector = new NodesSelector(
                UIMainController.Instance.Cursor,
                InputController.Main,
                CameraController.Main,
                CommandManager.GetInstance(),
                NotificationFactory.NotificationController);
        }

        void Start()
        {
            // Zeroing the horizontal offsets stretches the grid to the full width of its parent.
            _rect = GetComponent<RectTransform>();
            _rect.offsetMin = new Vector2(0, _rect.offsetMin.y);
            _rect.offsetMax = new Vector2(0, _rect.offsetMax.y);
        }

        void OnEnable()
        {
            Refresh();
        }

        void Initialize()
        {
            if (_init)
                return;

            _init = true;

            if (_grid == null)
                _grid = GetComponent<GridLayoutGroup>();
            if (_rect == null)
                _rect = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Counts how many cells fit across the inner width and grows the height to fit all rows.
        /// Example: width 330, cell 100, spacing 10 gives n = 3 (320 &lt; 330, but 430 is not); 7
        /// items give 7 / 3 = 2 rows plus one for the remainder, so height = 3 cells + 2 spacings +
        /// padding.
        /// </summary>
        public override void Refresh()
        {
            Initialize();
            // Forces a layout pass so _rect.rect reflects the current width before it is measured.
            Canvas.ForceUpdateCanvases();
            var space = _rect.rect.size.x - _grid.padding.left - _grid.padding.right;

            var n = 1;

            while (n * _grid.cellSize.x + (n - 1) * _grid.spacing.x < space)
                n++;
            n--;

            // With zero items or no fitting column the height is left unchanged.
            if (n > 0 && _itemCount > 0)
            {
                var vec = _rect.sizeDelta;
                var subColumns = _itemCount / n;
                if (_itemCount > subColumns * n)
                    subColumns += 1;
                vec.y = subColumns * _grid.cellSize.y + (subColumns - 1) * _grid.spacing.y + _grid.padding.bottom + _grid.padding.top;
                _rect.sizeDelta = vec;
            }

            base.Refresh();
        }

        public override void RequestContent(Action onReceived, TreeViewFolderDrawer parentFolderDrawer)
        {
            // The wheel is created at loadingWheelPosition; the whole placeholder object is
            // destroyed when the reply arrives.
            UIMainController.Instance.LoadingWheelController.Create(loadingWheelPosition);
            base.RequestContent(onReceived, parentFolderDrawer);

            switch (transform.GetComponentInParent<TreeViewDrawer>().CurrentType)
            {
                case TreeViewDrawer.ListType.Catalog:
                    ServicesManager.GetInstance().GetCatalogItemsInFolder(parentFolderDrawer.entry.id, OnCatalogItemsReceived);
                    break;
                case TreeViewDrawer.ListType.UserGuidelines:
                    ServicesManager.GetInstance().GetUserGuidelinesInFolder(parentFolderDrawer.entry.id, OnUserGuidelinesReceived);
                    break;
                case TreeViewDrawer.ListType.StoreComponents:
                    ServicesManager.GetInstance().GetStoreComponentsInFolder(parentFolderDrawer.entry.id, OnCatalogItemsReceived);
                    break;
                case TreeViewDrawer.ListType.CatalogSearch:
                    // The search callback also receives the parent folder drawer so its label can
                    // show the result count.
                    ServicesManager.GetInstance().CatalogGetListFromFullTextSearch(parentFolderDrawer.entry.searchString,
                        (items, unavailableItems) =>
                        {
                            OnSearchedCatalogItemsReceived(items, unavailableItems, parentFolderDrawer);
                        });
                    break;
            }
        }

        void OnSearchedCatalogItemsReceived(List<ICatalogItem> items, List<string> unavailableElements,
            TreeViewFolderDrawer parentFolderDrawer)
        {
            OnCatalogItemsReceived(items, unavailableElements);

            // The Unity null check on this skips the label update when this drawer has been
            // destroyed before the reply arrived.
            if (this != null && parentFolderDrawer != null)
            {
                string s;

                // Null and empty results share the noResult text; counts above 1 are prefixed to
                // the localized results word.
                if (items == null)
                    s = UIMainController.Instance.Localize("guideline.3d.search.noResult");
                else if (items.Count == 0)
                    s = UIMainController.Instance.Localize("guideline.3d.search.noResult");
                else if (items.Count == 1)
                    s = UIMainController.Instance.Localize("guideline.3d.search.oneResult");
                else
                    s = items.Count + " " + UIMainController.Instance.Localize("guideline.3d.search.results");

                parentFolderDrawer.label.text = s;
            }
        }

        void OnUserGuidelinesReceived(List<IGuideline> guidelines, List<string> unavailableElements)
        {
            if (guidelines != null)
                OnElementsReceived(guidelines.Cast<IElement>().ToList(), unavailableElements);
        }

        void OnCatalogItemsReceived(List<ICatalogItem> catalogItems, List<string> unavailableElements)
        {
            OnElementsReceived(catalogItems != null ? catalogItems.Cast<IElement>().ToList() : null, unavailableElements);
        }

        /// <summary>
        ///     Refreshes the content with the given elements
        /// </summary>
        /// <param name="elements">The new elements</param>
        /// <param name="unavailableElements">The unavailable elements</param>
        void OnElementsReceived(List<IElement> elements, List<string> unavailableElements)
        {
            // The wheel is removed before the other checks, so it disappears even for destroyed
            // drawers or empty replies.
            if (loadingWheelPosition != null)
                Destroy(loadingWheelPosition.gameObject);

            if (_disposed)
                return;

            // For a null or empty list, nothing is built and _onReceived is not called.
            if (elements == null || elements.Count <= 0)
                return;

            Action<string, string> onSelect = null;
            Action<string, string> onReplace = null;
            Action<string> onInfo = null;
            Action<string> onHighlight = null;

            Initialize();

            _grid.enabled = true;
            _itemCount = elements.Count;

            var treeViewType = transform.GetComponentsInParent<TreeViewDrawer>(true)[0].CurrentType;

            // Catalog and CatalogSearch get select, replace, info and highlight handlers;
            // UserGuidelines only select and replace; StoreComponents only select. Missing
            // handlers stay null.
            switch (treeViewType)
            {
                case TreeViewDrawer.ListType.Catalog:
                    onSelect = GuidelineUIManager.GetInstance().LibraryItemHandler;
                    onReplace = GuidelineUIManager.GetInstance().ReplaceItemHandler;
                    onInfo = GuidelineUIManager.GetInstance().GetItemInfoHandler;
                    onHighlight = HighlightItems;
                    break;

                case TreeViewDrawer.ListType.UserGuidelines:
                    onSelect = GuidelineUIManager.GetInstance().LibraryGuidelineHandler;
                    onReplace = GuidelineUIManager.GetInstance().ReplaceGuideline2dHandler;
                    break;

                case TreeViewDrawer.ListType.StoreComponents:
                    onSelect = GuidelineUIManager.GetInstance().LibraryStoreComponentHandler;
                    break;

                case TreeViewDrawer.ListType.CatalogSearch:
                    onSelect = GuidelineUIManager.GetInstance().LibraryItemHandler;
                    onReplace = GuidelineUIManager.GetInstance().ReplaceItemHandler;
                    onInfo = GuidelineUIManager.GetInstance().GetItemInfoHandler;
                    onHighlight = HighlightItems;
                    break;
            }

            foreach (var elem in elements)
            {
                var treeViewItem = _treeViewItemDrawerFactory.Create(itemTemplate);
                treeViewItem.transform.SetParent(transform, false);

                treeViewItem.itemName = elem.Name;
                treeViewItem.id = elem.Id;
                treeViewItem.type = elem.Type;
                treeViewItem.code1 = string.Empty;

                // code1 is filled only for catalog items that have a non-null thumbnail; otherwise
                // it stays empty.
                var thumb = elem as IElementWithThumbnail;
                if (thumb != null && thumb.Thumbnail != null)
                {
                    treeViewItem.Thumbnail = thumb.Thumbnail;
                    var item = thumb as ICatalogItem;
                    if (item != null)
                        treeViewItem.code1 = item.Code1;
                }

                // tooltip
                var generator = new TextGenerator();
                var generationSettings = treeViewItem.label.GetGenerationSettings(treeViewItem.label.rectTransform.rect.size);
                // Estimates the number of label lines from the preferred text height divided by
                // the font size.
                var nbLines = Mathf.FloorToInt(generator.GetPreferredHeight(elem.Name, generationSettings) / treeViewItem.label.fontSize);

                Tooltip tooltip = null;

                // Names estimated to take more than two lines get a tooltip on the select button.
                if (nbLines > 2)
                {
                    tooltip = treeViewItem.select.gameObject.AddComponent<Tooltip>();
                    tooltip.tooltip = elem.Name;
                    tooltip.IsTooltipCentered = true;
                }

                // The info button always has a tooltip: the name, followed by "# code1" on a
                // second line when a code is known.
                tooltip = treeViewItem.info.gameObject.AddComponent<Tooltip>();
                tooltip.IsTooltipCentered = true;
                if (treeViewItem.code1 == string.Empty)
                    tooltip.tooltip = elem.Name;
                else
                    tooltip.tooltip = elem.Name + "\n # " + treeViewItem.code1;

                // init
                treeViewItem.Init(
                    onSelect == null ? (Action<TreeViewItemDrawer>)null : x => onSelect(x.id, x.type),
                    onReplace == null ? (Action<TreeViewItemDrawer>)null : x => onReplace(x.id, x.type),
                    onInfo == null ? (Action<TreeViewItemDrawer>)null : x => onInfo(x.id),
                    onHighlight == null ? (Action<TreeViewItemDrawer>)null : x => onHighlight(x.id)
                );
            }

            // Runs after _itemCount is set so the grid height matches the new items.
            Refresh();

            if (_onReceived != null)
                _onReceived();
        }

        /// <summary>
        /// Selects the scene nodes matching this library entry id and warns when the selection
        /// includes groups or composites.
        /// </summary>
        void HighlightItems(string libEntryId)
        {
            bool containsGroupOrComposite;
            _nodesSelector.SelectNodesByExternalIds(new List<string> { libEntryId }, out containsGroupOrComposite);

            if (containsGroupOrComposite)
            {
                var data = new NotificationDataBasic(CommonEnums.NotificationLevel.Warning,
                  "guideline.3d.notification.selectionContainsGroupsOrComposites", 4);
                NotificationFactory.NotificationController.DisplayNotification(data, NotificationSkin.Basic);
            }
        }
    }
}
