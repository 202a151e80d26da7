/*
 * A top bar that reserves its own height as the top UI margin and shows the current scene's name,
 * campaign and dates. Awake writes the margin and subscribes UpdateSceneInfo to sceneInfo changes,
 * and each field is hidden when its value is empty. DisplayIcon shows only when AppVersion does
 * not report a release build.
 */
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI {

  public class TopBar : MonoBehaviour {
    public Text sceneName;
    public Text campaignName;
    public Text fromDate;
    public Text toDate;
    [SerializeField] private GameObject DisplayIcon;

    void Awake() {
      Margins m = UIMainController.Instance.margins.Value;
      // Only the top margin is replaced, and the other margins keep their values.
      m.top = GetComponent<RectTransform>().rect.height;
      UIMainController.Instance.margins.Value = m;

      UIMainController.Instance.sceneInfo.OnValueChanged += UpdateSceneInfo;

      DisplayIcon.SetActive(!AppVersion.Instance.IsReleaseBuild());
    }

    void UpdateSceneInfo(SceneInfo info) {
      sceneName.text = info.name;
      sceneName.gameObject.SetActive(!string.IsNullOrEmpty(info.name));
      // The campaign and the dates hide their parent object, not just the text.
      campaignName.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(info.campaign));
      campaignName.text = info.campaign;
      fromDate.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(info.startDate));
      fromDate.text = info.startDate;
      toDate.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(info.endDate));
      toDate.text = info.endDate;
    }
  }

}
