/*
 * Reports a layout size equal to the target's preferred size plus 20 pixels on each axis, so a
 * parent layout sizes this rect around that target. Both layout passes recompute both width and
 * height; the min and preferred values are the same, and the flexible sizes are zero. Separately,
 * setting rebuild makes the next Update copy the target's sizeDelta plus border onto this rect and
 * mark it for a layout rebuild.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class FitWindow : UIBehaviour, ILayoutElement
    {
        public RectTransform target;
        public Vector2 border;
        public bool rebuild;
        float _width;
        float _height;

        public void CalculateLayoutInputHorizontal()
        {
            // A target with preferred width 300 gives _width 320; border plays no part in this
            // calculation.
            _width = LayoutUtility.GetPreferredWidth(target)+20;
            _height = LayoutUtility.GetPreferredHeight(target) + 20;
            Debug.Log("compute " + _width);
        }

        public void CalculateLayoutInputVertical()
        {
            _width = LayoutUtility.GetPreferredWidth(target) + 20;
            _height = LayoutUtility.GetPreferredHeight(target) + 20;        
        }

        public float minWidth
        {
            get { return _width; }
        }

        public float preferredWidth
        {
            get { return _width; }
        }

        public float flexibleWidth
        {
            get { return 0; }
        }

        public float minHeight
        {
            get
            {
                return _height;
            }
        }

        public float preferredHeight
        {
            get
            {
                return _height;
            }
        }

        public float flexibleHeight
        {
            get
            {
                return 0;
            }
        }

        public int layoutPriority
        {
            get
            {
                // Priority 1 lets these values override components on the same object that report
                // priority 0, such as Text and Image.
                return 1;
            }
        }

        private void Update()
        {
            if (rebuild)
            {
                // Cleared first so the resize runs once per request.
                rebuild = false;
                Debug.Log(GetComponent<RectTransform>().sizeDelta.ToString() +"  "+ target.sizeDelta.ToString());
                // Sets this rect's size directly from the target's current size plus border,
                // independent of the preferred sizes above.
                GetComponent<RectTransform>().sizeDelta = target.sizeDelta + border;
                LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
            }
        }
    }
}
