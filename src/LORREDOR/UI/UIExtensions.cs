/*
 * Activates its GameObject only when the current application rights pass every check that is
 * switched on, and re-evaluates whenever the rights value changes. Each enabled check requires the
 * matching field of the rights to appear in its list. Checks that are off are ignored, so with all
 * of them off the object stays active.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace LORREDOR.UI
{
    public class LORREDORConditionalUI : MonoBehaviour
    {
        public bool checkAccessModeInList = false;
        public System.Collections.Generic.List<LORREDOR.UI.Interface.AccessMode> accessModeList;
        public bool checkEditContextInList = false;
        public System.Collections.Generic.List<EditContext> editContextList;
        public bool checkCompositeModeInList = false;
        public System.Collections.Generic.List<LORREDOR.UI.Interface.CompositeMode> compositeModeList;
        public bool checkApiVersionInList = false;
        public System.Collections.Generic.List<LORREDOR.UI.Interface.ApiVersion> apiVersionList;

        private void Awake()
        {
            // An event subscription is not per-frame code, so it keeps working while the object is
            // inactive and can switch it back on; the call below evaluates the current value once.
            LORREDOR.UI.Interface.UIMainController.Instance.applicationRights.OnValueChanged += this.Refresh;
            Refresh(LORREDOR.UI.Interface.UIMainController.Instance.applicationRights.Value);
        }

        private void Refresh(LORREDOR.UI.Interface.ApplicationRights rights)
        {
            bool test = true;
            if (checkAccessModeInList)
            {
                // In the && chain, once a check fails the later lists are not consulted; e.g. an
                // enabled access check whose list lacks the current access mode deactivates the
                // object whatever the other lists hold.
                test = test && accessModeList.Contains(rights.accessMode);
            }
            if (checkEditContextInList)
            {
                test = test && editContextList.Contains(rights.editContext);
            }
            if (checkCompositeModeInList)
            {
                test = test && compositeModeList.Contains(rights.compositeMode);
            }
            if (checkApiVersionInList)
            {
                test = test && apiVersionList.Contains(rights.apiVersion);
            }
            gameObject.SetActive(test);
        }
    }
}
