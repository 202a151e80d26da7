/*
 * Imports a pasted list of items. On import it splits the text into lines, reads the two toggles
 * as the import type and option, and passes these with callbacks to ItemImportUtil, then destroys
 * the panel. The callbacks show and hide a loading notification, and for missing items they open a
 * popup and fill in its header.
 */
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    public class PanelImportItemsController : MonoBehaviour
    {
        public InputField listInput;
        public Button import;
        public Toggle code1Toggle;
        public Toggle slabToggle;
        private ItemImportUtil _import;
        private NotificationManager m_notificationImporting;

        void Start()
        {
            import.onClick.AddListener(Import);
        }

        void Import()
        {
            if (!string.IsNullOrEmpty(listInput.text))
            {
                // A toggle that is on maps to enum value 0, and one that is off maps to 1.
                ItemImportUtil.ImportType type =
                    (ItemImportUtil.ImportType) (code1Toggle.isOn ? 0 : 1);
                ItemImportUtil.ImportOption option =
                    (ItemImportUtil.ImportOption) (slabToggle.isOn ? 0 : 1);
                // Splits only on '\n', so a trailing '\r' from Windows line endings stays on each
                // line.
                _import = new ItemImportUtil(listInput.text.Split('\n'), type, option, ShowLoadingWheel, HideLoadingWheel, OnFinished, OnMissing);
            }

            // The panel closes even when the input is empty.
            Destroy(gameObject);
        }

        private void OnFinished()
        {
            _import = null;
        }

        private void OnMissing(string title, string header, string message)
        {
            // The popup text is translated (mustTranslate), while the header is set here as given.
            PanelMissingItemsController panel = UIMainController.Instance.DisplayPopup(new PopupContext(title, message, PopupContext.Mode.Ok, mustTranslate: true), PopupSkin.MissingItems).GetComponent<PanelMissingItemsController>();
            if (panel != null)
            {
                panel._header.text = header;
            }

            _import = null;
        }

        private void ShowLoadingWheel()
        {
            m_notificationImporting = NotificationFactory.NotificationController.DisplayNotification(new NotificationDataLoading("guideline.3d.notification.importingItems", false), NotificationSkin.Loading);
        }
        private void HideLoadingWheel()
        {
            // Expects ShowLoadingWheel to have stored the notification first.
            Destroy(m_notificationImporting.gameObject);
        }
    }
}
