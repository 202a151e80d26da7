/*
 * Feeds its tooltip key to the shared TooltipController while the pointer is over this UI element.
 * Entering sets the UI tooltip slot and the centering from IsTooltipCentered. Leaving clears both,
 * which lets lower-priority tooltip sources show again.
 */
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.EventSystems;

namespace LORREDOR.UI
{

    public class Tooltip : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public string tooltip;
        bool isTooltipCentered;

        public bool IsTooltipCentered
        {
            get
            {
                return isTooltipCentered;
            }
            set
            {
                isTooltipCentered = value;
            }
        }

        #region Public Methods
        public void OnPointerEnter(PointerEventData eventData)
        {
            TooltipController controller = UIMainController.Instance.TooltipController as TooltipController;
            controller.IsCentered = isTooltipCentered;
            controller.UITooltip = tooltip;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            TooltipController controller = UIMainController.Instance.TooltipController as TooltipController;
            controller.IsCentered = false;
            controller.UITooltip = null;
        }
        #endregion
    }
}
