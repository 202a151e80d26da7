/*
 * One row of the turnover zone list, showing a zone's name, colour and percentage, with buttons
 * that rename, edit or remove the zone in TurnoverController by its id. Renaming swaps in an input
 * field prefilled with the current name; ending the edit hides the field, renames the zone and
 * updates the label. The parent's vertical layout is refreshed when the row starts and when it is
 * destroyed, so the parent must carry a LORREDORWindowVerticalContent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    public class ZoneItemController : MonoBehaviour
    {
        public Text labelName;
        public Text labelPercentage;
        public InputField labelInput;
        public Button rename;
        public Button remove;
        public Button edit;

        public Image color;

        public int id;
        private void Start()
        {
            labelInput.gameObject.SetActive(false);
            labelInput.onEndEdit.AddListener(delegate (string x)
            {
                labelInput.gameObject.SetActive(false);
                Displayer.Turnover.TurnoverController.GetInstance().RenameZone(id, x);
                this.labelName.text = x;
            });

            rename.onClick.AddListener(delegate ()
            {
                labelInput.gameObject.SetActive(true);
                labelInput.Select();
                labelInput.text = this.labelName.text;
            });

            edit.onClick.AddListener(delegate ()
            {
                Displayer.Turnover.TurnoverController.GetInstance().EditZone(id);
            });

            remove.onClick.AddListener(delegate ()
            {
                Displayer.Turnover.TurnoverController.GetInstance().RemoveZone(id);
                // The controller is told about the removal before the row destroys itself.
                Destroy(this.gameObject);
            });

            transform.parent.GetComponent<LORREDORWindowVerticalContent>().Refresh();
        }

        /// <summary>
        /// The percentage is shown with a percent sign appended, e.g. "25" becomes "25%", and the
        /// default empty string shows only "%".
        /// </summary>
        public void Init(int id, string label, Color c, string percentage = "")
        {
            this.id = id;
            this.labelName.text = label;
            this.color.color = c;
            labelPercentage.text = percentage + "%";
        }

        private void OnDestroy()
        {
            if (transform.parent != null)
            {
                transform.parent.GetComponent<LORREDORWindowVerticalContent>().Refresh();
            }
        }
    }
}
