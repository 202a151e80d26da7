/*
 * Sets up the shared UI state and feeds scene-object tooltips. Awake registers the UI root with
 * UIMainController before any Start runs. Start disables the UI and its canvas, then applies the
 * default interface and edit modes, which reaches the listeners other components subscribed in
 * their Awake. Each LateUpdate fills or clears the scene-object tooltip slot, and the Tab key
 * flips uiEnabled.
 */
using LORREDOR.Displayer.Resources;
using LORREDOR.UI.Interface;
using UnityEngine;

namespace LORREDOR.UI
{
    public class UIInit : MonoBehaviour
    {
        public InterfaceMode defaultMode;
        public EditMode defaultEditMode;

        private bool _toolbarFound = false;

        [Header("UI Root")]
        public Transform uiRootTransform;

        void Awake()
        {
            UIMainController.Instance.RegisterRoot(uiRootTransform);
        }

        void Start()
        {
            UIMainController.Instance.uiEnabled.Value = false;
            UIMainController.Instance.EnableUICanvas(false);

            UIMainController.Instance.interfaceMode.Value = defaultMode;
            UIMainController.Instance.editMode.Value = defaultEditMode;
        }

        void LateUpdate()
        {
            // The scene tooltip is cleared while the pointer is over UI or the feature is off.
            // Otherwise it is the hovered item's text, which may be null.
            UIMainController.Instance.TooltipController.SceneObjectTooltip = UIMainController.Instance.DidAnyPointerHitUI || !UIMainController.Instance.TooltipController.EnableScenePickedItemInfoTooltip ? null : ProcessTooltipsOnSceneItems();

            if (UnityEngine.Input.GetKeyDown(KeyCode.Tab))
            {
                UIMainController.Instance.uiEnabled.Value = !UIMainController.Instance.uiEnabled.Value;
            }
        }

        private string ProcessTooltipsOnSceneItems()
        {
            string tooltip = null;

            // There is no tooltip while dragging is enabled or when no manipulations manager
            // exists.
            if (ManipulationsManager.GetInstance() != null && !ManipulationsManager.GetInstance().IsDragEnabled)
            {
                var pickInfo = ManipulationsManager.GetInstance().GetMouseHoverPickInfo();

                if (pickInfo.pickable != null)
                {
                    Item clickedItem = pickInfo.pickable.Node as Item;

                    // Only a hovered Item with a library entry and a non-empty catalog name gets a
                    // tooltip.
                    if (clickedItem != null && clickedItem.Model.LibEntry != null && !string.IsNullOrEmpty(clickedItem.Model.LibEntry.CatalogItem.Name))
                    {
                        LibEntry sprite = clickedItem.Model.LibEntry;
                        tooltip = sprite.CatalogItem.Name;
                        if (!string.IsNullOrEmpty(sprite.CatalogItem.Code1))
                        {
                            // With name "Chair" and Code1 "A12" the tooltip is "Chair" followed by
                            // a line "# A12", and TooltipController localizes it when it is shown.
                            tooltip += "\n# " + sprite.CatalogItem.Code1;
                        }
                    }
                }
            }

            return tooltip;
        }
    }
}
