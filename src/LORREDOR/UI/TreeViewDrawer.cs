/*
 * Builds and displays a folder tree for one library type, using the folder list passed in from
 * LibraryContentDrawer. In Awake it sets the base class delegates and registers with the nearest
 * LibraryContentDrawer in its hierarchy, which calls Prepare once the list for this view's key is
 * known. Prepare links folders to their parents, passes the roots to the base Initialize and sets
 * Ready; any later call is ignored. CurrentType reports CatalogSearch while a search folder is
 * open, which other classes use to choose their data source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.UI
{
    // Used to handle the generic UI part of a TreeView
    public class TreeViewDrawer : TreeViewDrawerBase
    {
        public enum ListType { Catalog, UserGuidelines, StoreComponents, CatalogSearch }

        public LibraryResizer resizer;
        public ListType type;

        public bool Ready { get; private set; }

        public ListType CurrentType
        {
            get
            {
                if (_openedFolder != null && _openedFolder.IsSearchFolder)
                    return ListType.CatalogSearch;

                return type;
            }
        }
        
        /// <summary>
        /// The lowercased enum name, for example "catalog", matching the lowercased keys
        /// LibraryContentDrawer stores.
        /// </summary>
        public string GetKey 
        {
            get
            {
                return type.ToString().ToLower();
            }
        }

        public override void Awake()
        {
            base.Awake();

            // A folder counts as a brand only when it is a root and not a search folder, and never
            // in the UserGuidelines tree.
            _methods.isBrand = folder =>
                    folder.parent == null && !folder.IsSearchFolder && type != ListType.UserGuidelines;
            _methods.removeFolder = RemoveFolder;

            InitLib();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Subscribed only while enabled, so a disabled tree does not react to resizes.
            if (resizer != null)
                resizer.onResize += OnResize;
        }

        void OnDisable()
        {
            if (resizer != null)
                resizer.onResize -= OnResize;
        }

        void RemoveFolder(TreeViewFolderDrawer folderDrawer)
        {
            folderDrawer.gameObject.SetActive(false);
            Destroy(folderDrawer.gameObject);
            // Marks the tree as dirty for the base class after a folder is removed.
            _dirty = true;
        }

        void InitLib()
        {
            if (!Ready)
            {
                var ui = GetComponentInParent<LibraryContentDrawer>();
                var trans = transform;
                // Walks the parents with GetComponent, which also finds a controller on an
                // inactive object, where GetComponentInParent may not.
                while (ui == null && trans != null)
                {
                    ui = trans.GetComponent<LibraryContentDrawer>();
                    trans = trans.parent;
                }

                if (ui == null)
                {
                    Debug.LogError(type.ToString() + " - Component <LibraryContentDrawer> not found in the hierarchy, something must be very broken");
                    return;
                }

                ui.Register(this);
            }
        }

        /// <summary>
        /// Ignored once Ready, and also when checkKey is true and the key is not this view's
        /// GetKey.
        /// </summary>
        public void Prepare(string key, List<IFolderItem> folderItems, bool checkKey = true)
        {
            if (Ready || checkKey && key != GetKey)
                return;

            var dict = new Dictionary<string, TreeViewFolder>();
            // Folders with an empty id are skipped; a duplicate id keeps the last folder seen.
            foreach (var f in folderItems)
            {
                if (!string.IsNullOrEmpty(f.Id))
                {
                    var tvf = new TreeViewFolder();
                    tvf.id = f.Id;
                    tvf.name = f.Name;
                    tvf.parentId = f.ParentId;
                    tvf.key = key;

                    dict[tvf.id] = tvf;
                }
            }

            var list = new List<TreeViewFolder>();
            foreach (var kvp in dict)
            {
                // Folders without a parentId become roots; folders whose parentId matches no
                // folder in the list are neither roots nor children, so they are not shown.
                if (string.IsNullOrEmpty(kvp.Value.parentId))
                    list.Add(kvp.Value);
                else if (dict.ContainsKey(kvp.Value.parentId))
                {
                    var parent = dict[kvp.Value.parentId];
                    kvp.Value.parent = parent;
                    dict[kvp.Value.parentId].Children.Add(kvp.Value);
                }
            }

            var queue = new Queue<TreeViewFolder>();

            foreach (var elem in list)
                queue.Enqueue(elem);

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (current.Children != null)
                    for (var i = 0; i < current.Children.Count; ++i)
                        queue.Enqueue(current.Children[i]);
            }

            Initialize(list);
            Ready = true;
        }
    }
}
