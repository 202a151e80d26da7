/*
 * Stacks the active children of this object from the top down, starting at a top margin and adding
 * spacing between them. It then resizes the parent window, or this object when it is not directly
 * under a window, so the height matches the stacked content. It runs on Start, on every enable,
 * and from the context menu.
 */
using UnityEngine;

namespace LORREDOR.UI
{
    public class LORREDORWindowVerticalContent : MonoBehaviour
    {
        RectTransform _rect;
        public int spacing;
        [SerializeField] private int _topMargin;
        public bool snapHorizontal = true;

        private void Start()
        {
            Refresh();
        }

        public void OnEnable()
        {
            Refresh();
        }

        [ContextMenu("Refresh")]
        public void Refresh()
        {
            if (_rect == null)
            {
                _rect = GetComponent<RectTransform>();
            }

            // With no children, nothing is moved or resized.
            if (transform.childCount == 0) return;

            float height = _topMargin;

            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);

                if (child.gameObject.activeInHierarchy)
                {
                    var rectI = child.GetComponent<RectTransform>();

                    // Children stretched across the full width get zero horizontal offsets, so
                    // they fill the width exactly.
                    if (snapHorizontal && rectI.anchorMax.x == 1 && rectI.anchorMin.x == 0)
                    {
                        Vector2 offsetXMin = rectI.offsetMin;
                        offsetXMin.x = 0;
                        rectI.offsetMin = offsetXMin;
                        Vector2 offsetXMax = rectI.offsetMax;
                        offsetXMax.x = 0;
                        rectI.offsetMax = offsetXMax;
                    }

                    Vector3 childPosition = child.localPosition;
                    // Sets the child's pivot at the running height below this object's origin,
                    // with x left unchanged.
                    childPosition.y = -height;

                    // sizeDelta.y equals the child's height only when the child does not stretch
                    // vertically.
                    height += rectI.sizeDelta.y;

                    child.localPosition = childPosition;

                    // Spacing is skipped by child index. If the last child is inactive, the
                    // spacing after the last active child is still counted.
                    if (i != transform.childCount - 1)
                    {
                        height += spacing;
                    }
                }
            }

            var panelHeight = _rect.rect.height;
            // Positive when the panel is taller than its content, and subtracting it shrinks the
            // size by that much. Example: a panel 500 tall with 420 of content gives 80, so
            // sizeDelta.y drops by 80.
            float actualHeight = panelHeight - height;
            LORREDORWindow windowParent = GetComponentInParent<LORREDORWindow>();
            
            // The window is resized only when it is the direct parent. This fits the content only
            // if this panel stretches with the window.
            if (windowParent != null && windowParent.transform == transform.parent)
            {
                var windowRect = windowParent.GetComponent<RectTransform>();
                Vector2 sizeDelta = windowRect.sizeDelta;
                sizeDelta.y -= actualHeight;
                windowRect.sizeDelta = sizeDelta;
            }
            else
            {
                var rectI = transform.GetComponent<RectTransform>();
                Vector2 sizeDelta = rectI.sizeDelta;
                sizeDelta.y -= actualHeight;
                rectI.sizeDelta = sizeDelta;
            }
        } 
    }
}
