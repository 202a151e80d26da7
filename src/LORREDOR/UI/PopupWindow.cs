/*
 * Drives a dialog window from a PopupContext, and Init must be called first. Init can add a
 * dimming click filter behind the window, fills the title and text, and shows the buttons that fit
 * the context's mode, wiring them to Ok, Cancel and CancelAppQuit. Each handler runs its callback,
 * if one is set, and destroys the window. OnDestroy then raises OnDestroyEvent, refreshes the
 * focus controller and removes the filter. Escape acts as Cancel while the cancel button is
 * visible.
 */
using System;
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{

    public class PopupWindow : MonoBehaviour
    {

        public bool getButtonLabelsFromContext = true;
        protected PopupContext _context;
        private GameObject _clickFilter;

        public Button okButton, cancelButton, cancelAppQuitButton;
        public Text title, content;

        readonly Color FILTER_COLOR = new Color(0f, 0f, 0f, 0.5f);

        /// <summary>
        /// Raised from OnDestroy, however the window comes to be destroyed.
        /// </summary>
        public event Action OnDestroyEvent;

        #region Methods

        public virtual void Init(PopupContext context)
        {
            _context = context;

            // Modal logic
            if (_context.isModal)
            {
                // The filter is a sibling, not a child, so it can cover the rest of the parent
                // while staying behind the window.
                _clickFilter = new GameObject("Click Filter");
                Image filterImage = _clickFilter.AddComponent<Image>();
                filterImage.color = FILTER_COLOR;
                _clickFilter.transform.SetParent(transform.parent);
                // Giving the filter the window's sibling index pushes the window one place later,
                // so the window draws above the filter.
                _clickFilter.transform.SetSiblingIndex(transform.GetSiblingIndex());
                filterImage.transform.localScale = Vector3.one;
                filterImage.transform.localPosition = Vector3.zero;
                // Anchors from 0 to 1 with zero offsets stretch the filter over the whole parent
                // rect, and as an Image it also takes clicks aimed at what lies behind it.
                filterImage.rectTransform.anchorMin = Vector2.zero;
                filterImage.rectTransform.anchorMax = Vector2.one;
                filterImage.rectTransform.offsetMin = Vector2.zero;
                filterImage.rectTransform.offsetMax = Vector2.zero;
            }

            if (title)
            {
                // The title is hidden only when labels come from the context and the context title
                // is empty.
                title.gameObject.SetActive(!getButtonLabelsFromContext || !string.IsNullOrEmpty(_context.title));
                if (getButtonLabelsFromContext) title.text = _context.title;
            }

            if (content)
            {
                content.gameObject.SetActive(!string.IsNullOrEmpty(_context.text));
                if (!string.IsNullOrEmpty(_context.text)) content.text = _context.text;
            }

            if (okButton)
            {
                // Ok shows for Ok, OkCancel and YesNo, while Cancel and the app-quit cancel show
                // for OkCancel, YesNo and Cancel.
                okButton.gameObject.SetActive(_context.mode == PopupContext.Mode.Ok || _context.mode == PopupContext.Mode.OkCancel || _context.mode == PopupContext.Mode.YesNo);
                okButton.onClick.AddListener(Ok);
                // These label strings are keys that pass through
                // UIMainController.LocalizeAllTextFields at the end of Init.
                if (getButtonLabelsFromContext) okButton.GetComponentInChildren<Text>().text = _context.mode == PopupContext.Mode.YesNo ? "guideline.3d.dialog.yes" : "guideline.3d.dialog.ok";
            }

            if (cancelButton)
            {
                cancelButton.gameObject.SetActive(_context.mode == PopupContext.Mode.OkCancel ||
                                                  _context.mode == PopupContext.Mode.YesNo ||
                                                  _context.mode == PopupContext.Mode.Cancel);
                cancelButton.onClick.AddListener(Cancel);
                if (getButtonLabelsFromContext) cancelButton.GetComponentInChildren<Text>().text = _context.mode == PopupContext.Mode.YesNo ? "guideline.3d.dialog.no" : "guideline.3d.dialog.cancel";
            }

            if (cancelAppQuitButton)
            {
                cancelAppQuitButton.gameObject.SetActive(_context.mode == PopupContext.Mode.OkCancel ||
                                                  _context.mode == PopupContext.Mode.YesNo ||
                                                  _context.mode == PopupContext.Mode.Cancel);
                cancelAppQuitButton.onClick.AddListener(CancelAppQuit);
                if (getButtonLabelsFromContext) cancelAppQuitButton.GetComponentInChildren<Text>().text = "guideline.3d.dialog.cancel";
            }

            UIMainController.LocalizeAllTextFields(gameObject);
        }

        public void Update()
        {
            // Before Init there is no context for Cancel to read.
            if (_context == null)
                return;

            // Escape counts on key-up and only while the cancel button is active.
            if (cancelButton && cancelButton.gameObject.activeSelf && UnityEngine.Input.GetKeyUp(KeyCode.Escape))
            {
                Cancel();
            }
        }

        /// <summary>
        /// The callback runs before Destroy, and the window closes even when no callback is set.
        /// </summary>
        public virtual void Ok()
        {
            _context.okCallback?.Invoke();

            Destroy(gameObject);
        }

        public virtual void Cancel()
        {
            _context.cancelCallback?.Invoke();

            Destroy(gameObject);
        }

        public virtual void CancelAppQuit()
        {
            _context.cancelQuitCallback?.Invoke();

            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (OnDestroyEvent != null)
                OnDestroyEvent();

            ApplicationFocusController.GetInstance().Refresh();

            // Because the filter is a sibling, destroying the window does not remove it, so it is
            // destroyed here.
            if (_clickFilter != null) Destroy(_clickFilter);
        }

        #endregion
    }

}
