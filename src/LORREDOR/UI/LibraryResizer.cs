/*
 * Lets the user drag to change the width of the root RectTransform, keeping the width between
 * minSize and maxSize and raising onResize after each change.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LORREDOR.UI
{
    public class LibraryResizer : UIBehaviour, IBeginDragHandler, IDragHandler {
        
        [SerializeField]
        bool resizeFromLeft = true;
        public RectTransform root;
        public float minSize;
        public float maxSize;
        public event Action onResize;

        float _width;

        public void OnBeginDrag(PointerEventData eventData)
        {
            // The drag is measured from the press position, so the starting width is captured once
            // per drag.
            _width = root.sizeDelta.x;
        }

        public void OnDrag(PointerEventData eventData)
        {
            Vector3 dir;
            
            // When resizing from the left, moving left widens the panel: start width 300, press at
            // x 500, pointer now at 450 gives dir.x 50 and a width of 350 before clamping.
            if (resizeFromLeft)
                dir = eventData.pressPosition - eventData.position;
            else
                dir = eventData.position - eventData.pressPosition;


            root.sizeDelta = new Vector2(Mathf.Clamp(_width + dir.x, minSize, maxSize), root.sizeDelta.y);

            if (onResize != null)
                onResize();
        }
    }
}
