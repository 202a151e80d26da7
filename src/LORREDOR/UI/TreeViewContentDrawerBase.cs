/*
 * Shared base for folder content drawers: it keeps the completion callback from RequestContent,
 * the item count used for sizing, and a flag raised on destroy so late replies can be ignored.
 */
using System;
using UnityEngine;
using Zenject;

namespace LORREDOR.UI
{
    public class TreeViewContentDrawerBase : MonoBehaviour
    {
        protected bool _disposed;
        protected int _itemCount;
        protected Action _onReceived;

        public virtual void RequestContent(Action onReceived, TreeViewFolderDrawer parentFolderDrawer)
        {
            _onReceived = onReceived;
        }

        public virtual void Refresh()
        {
        }

        void OnDestroy()
        {
            _disposed = true;
        }

        /// <summary>
        /// Zenject factory that creates a content drawer from the given Unity object.
        /// </summary>
        public class Factory : PlaceholderFactory<UnityEngine.Object, TreeViewContentDrawerBase>
        {
        }
    }
}
