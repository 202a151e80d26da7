/*
 * Runs a help panel that shows product, version and guideline details, lets the user switch
 * caption labels on or off, and opens help pages or a support email. Awake captures the caption
 * setting and fills the texts. Start then adds listeners and pushes the captured setting through
 * the toggle. The toggle writes the global setting immediately, and cancel compares it with the
 * captured value to decide on a notification before the panel is destroyed. OnDestroy removes the
 * listeners again.
 */
using System;
using System.Diagnostics;
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    public class UIHelp : MonoBehaviour
    {
        public Toggle displayCaptionLabelsToggle;
        public Button cancel;
        [SerializeField] private Button _linkToShortcut;
        [SerializeField] private Button _linkToHelpCenter;
        [SerializeField] private Button _linkToContactUs;


        /// <summary>
        /// Value of the global caption setting when the panel opened, used to detect a change on
        /// close.
        /// </summary>
        private bool displayCaptionLabels;

        public Text version;
        public Text guidelineName;
        public Text guidelineCampaign;
        
        private void AddListeners()
        {
            this.displayCaptionLabelsToggle.onValueChanged.AddListener(delegate(bool activated) {
                // Changes apply to the global setting at once, not when the panel closes.
                LORREDOR.UI.Interface.UIMainController.Instance.displayCaptionLabels.Value = activated;
            });
            this.cancel.onClick.AddListener(delegate {
                // The change notice is decided before the panel is removed.
                this.SetNotification();
                Destroy(this.gameObject);
            });
            _linkToShortcut.onClick.AddListener(delegate () {
                this.OpenUrl("https://support.vendor.example/hc/en-us/articles/360012665319#h_01EP73NDDFEDDJN8468EE574KS");
            });
            _linkToHelpCenter.onClick.AddListener(delegate () {
                this.OpenUrl("https://support.vendor.example");
            });
            _linkToContactUs.onClick.AddListener(this.ContactUs);
        }

        private void OpenUrl(string url)
        {
            try
            {
                // Shell execute hands the link to the desktop's default handler; any failure is
                // only logged.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });   // handed to the desktop, as under Mono
            }
            catch (Exception ex)
            {
                Logger.LogError("Failed to open url : " + url + "\n" + ex);
            }
        }

        private void SetNotification()
        {
            // A notification appears only if the setting differs from its value when the panel
            // opened, so toggling back and forth shows none.
            if (this.displayCaptionLabels != UIMainController.Instance.displayCaptionLabels.Value)
            {
                NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Info, "guideline.3d.notification.uiSettings.settingChanged", 3f), NotificationSkin.Basic);
            }
        }

        private void SetDefaultValues()
        {
            // The listener is invoked by hand because setting isOn to its current value raises no
            // event; with the captured value, this rewrites the global setting unchanged.
            this.displayCaptionLabelsToggle.onValueChanged.Invoke(this.displayCaptionLabels);
            this.displayCaptionLabelsToggle.isOn = this.displayCaptionLabels;
        }

        private void Awake()
        {
            this.displayCaptionLabels = UIMainController.Instance.displayCaptionLabels.Value;
            SceneInfo sceneInfo = UIMainController.Instance.sceneInfo.Value;

            // Displays the document's external id and the scene name joined by a hyphen.
            this.guidelineName.text = SceneManager.GetInstance().DocumentExternalId + "-" + sceneInfo.name;
            // The label's existing text is used as the localization key and then replaced, with
            // the campaign appended after a colon.
            this.guidelineCampaign.text = UIMainController.Instance.Localize(this.guidelineCampaign.text) + ": " + sceneInfo.campaign;
            // If AppVersion.Instance is null, the version part is empty and the text ends with "v.
            // ".
            this.version.text = Application.productName + " v. " + AppVersion.Instance?.ToString();
        }

        private void Start()
        {
            this.AddListeners();
            this.SetDefaultValues();
        }

        public void ContactUs()
        {
            string to = "support@vendor.example";
            // The subject is percent-escaped so the mail client receives its spaces intact.
            string subject = this.MyEscapeURL("Support Display3D App");


            // open mail box
            Application.OpenURL ("mailto:" + to + "?subject=" + subject);
        }

        private string MyEscapeURL(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }

        private void OnDestroy()
        {
            // Removes the listeners added in AddListeners from every button and the toggle.
            this.cancel.onClick.RemoveAllListeners();
            _linkToShortcut.onClick.RemoveAllListeners();
            _linkToHelpCenter.onClick.RemoveAllListeners();
            _linkToContactUs.onClick.RemoveAllListeners();
            this.displayCaptionLabelsToggle.onValueChanged.RemoveAllListeners();
        }
    }
}
