/*
 * Shows a toolbar with either one action button bound to an item or apply and cancel buttons for
 * an inspectable object being edited. Bind and SetInspectable both make the toolbar visible. The
 * Visible setter picks which buttons show from whether an inspectable is set. Apply and cancel
 * first re-run SetInspectable, then confirm or cancel the edit, then refresh the library
 * inspector.
 */
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    public class InspectorContextualToolbar : MonoBehaviour
    {
        public Button action;
        public Button apply;
        public Button cancel;
        private Item m_boundItem;
        private System.Action m_onClickCallback;
        private InspectableObject m_inspectable;

        /// <summary>
        /// Write-only. Hiding leaves the child buttons as they were. Showing recomputes them: apply
        /// and cancel when an inspectable is set, action otherwise.
        /// </summary>
        bool Visible
        {
            set
            {
                gameObject.SetActive(value);
                if (value)
                {
                    cancel.gameObject.SetActive(m_inspectable != null);
                    apply.gameObject.SetActive(m_inspectable != null);
                    action.gameObject.SetActive(m_inspectable == null);
                }
            }
        }

        void Awake()
        {
            action.onClick.AddListener(OnAction);
            apply.onClick.AddListener(OnApply);
            cancel.onClick.AddListener(OnCancel);
            // Starts hidden until Bind or SetInspectable is called.
            Visible = false;
        }

        public void SetInspectable(InspectableObject inspectable)
        {
            m_inspectable = inspectable;
            // A null inspectable hides the toolbar.
            Visible = m_inspectable != null;
            if (m_inspectable != null && m_inspectable.IsBeingModified)
            {
                UIMainController.LocalizeAllTextFields(gameObject);
            }
        }

        public void Bind(Item item, string text, System.Action onClickCallback)
        {
            m_boundItem = item;
            m_onClickCallback = onClickCallback;
            // Expects a Text child under the action button; each bind replaces its label.
            action.GetComponentInChildren<Text>().text = text;
            Visible = true;
        }

        public void Unbind(Item item)
        {
            // Only the item bound last can unbind, so an Unbind from an earlier item does not hide
            // a newer binding.
            if (m_boundItem == item)
            {
                m_onClickCallback = null;
                Visible = false;
            }
        }

        void OnAction()
        {
            if (m_onClickCallback != null)
            {
                m_onClickCallback();
            }
        }

        void OnCancel()
        {
            // SetInspectable runs before Cancel, so the text fields are localized only if the
            // object still reports being modified at that moment.
            SetInspectable(m_inspectable);
            m_inspectable.Cancel();
            UIMainController.Instance.LibraryController.RefreshInspector();
        }
        void OnApply()
        {
            SetInspectable(m_inspectable);
            m_inspectable.Confirm();
            UIMainController.Instance.LibraryController.RefreshInspector();
        }
    }
}
