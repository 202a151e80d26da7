/*
 * Builds inspector views for objects: a fixed panel that lists one template instance per inspected
 * object, and one floating popup window at a time. Each view gets its template from FindTemplate,
 * which matches the object's runtime type name against the serialized list. The view is then
 * instantiated through the injected Zenject factory and bound to a new ObjectInspector that wraps
 * the object. The panel keeps the last inspectable so RefreshInspectorPanel can rebuild it, and
 * the popup is held in _currentPopup so a new one replaces the old.
 */
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;
using LORREDOR.Displayer;

namespace LORREDOR.UI
{
    public class InspectorPopupController : MonoBehaviour, IInspectorPopupController
    {

        /// <summary>
        /// One serialized pairing of a type-name key with the template prefab to instantiate for
        /// objects of that type; keys are compared case-insensitively.
        /// </summary>
        [Serializable]
        public class InspectorPrefab
        {
            public string key;
            public BindingContext template;
        }

        public List<InspectorPrefab> list;

        public ConditionalTabs inspectorTab;

        // fixed popup
        public LORREDORWindowVerticalContent inspectorContent;

        // floating popup
        private BindingContext _currentPopup;

        private InspectableObject _inspected;

        /// <summary>
        /// Zenject factory that takes a prefab and returns the BindingContext on the created
        /// instance.
        /// </summary>
        public class InspectorFactory : PlaceholderFactory<UnityEngine.Object, BindingContext>
        {
        }

        protected InspectorFactory _inspectorFactory;

        [Inject]
        [UsedImplicitly]
        private void Init(InspectorFactory inspectorFactory)
        {
            _inspectorFactory = inspectorFactory;
        }

        /// <summary>
        /// Zeroes only the vertical local position of the panel content, keeping its x and z.
        /// </summary>
        public void Start()
        {
            Vector3 p = inspectorContent.transform.localPosition;
            p.y = 0;
            inspectorContent.transform.localPosition = p;
        }

        public void CreateInspectorPanel(InspectableObject inspectable)
        {
            // Clearing comes first because ClearInspectorPanel sets _inspected to null, so the
            // assignment below has to follow it.
            ClearInspectorPanel();
            _inspected = inspectable;
            if (inspectable == null)
            {
                return;
            }
            if (inspectable.SwitchToInspectorTab)
            {
                inspectorTab.Select(true);
            }
            // Views are built only while the inspectable is being modified or cannot be modified
            // at all; otherwise the panel stays empty but is still refreshed and localized.
            if (inspectable.IsBeingModified || !inspectable.CanBeModified)
            {
                for (int i = 0; i < inspectable.InspectedObjects.Length; ++i)
                {
                    BindingContext t = FindTemplate(inspectable.InspectedObjects[i]);
                    if (t == null)
                    {
                        // Objects without a template are skipped; FindTemplate has already logged
                        // the error.
                        continue;
                    }
                    BindingContext go = _inspectorFactory.Create(t);
                    go.transform.SetParent(inspectorContent.transform, false);
                    ObjectInspector oi = new ObjectInspector();
                    oi.Init(inspectable.InspectedObjects[i]);
                    go.target = oi;
                }
            }
            inspectorContent.Refresh();
            UIMainController.LocalizeAllTextFields(inspectorContent.gameObject);
        }

        public void ClearInspectorPanel()
        {
            _inspected = null;
            Transform root = inspectorContent.transform;
            // Each child is detached before Destroy because Unity destroys objects only at the end
            // of the frame; without SetParent(null) childCount would not drop and this loop would
            // not end.
            while (root.childCount > 0)
            {
                Transform child = root.GetChild(0);
                child.SetParent(null);
                Destroy(child.gameObject);
            }
        }

        public void RefreshInspectorPanel()
        {
            CreateInspectorPanel(_inspected);
        }

        /// <summary>
        /// objectToInspect must not be null. The key is the runtime type's short name in lower
        /// case, so an object of type Foo matches a list key of "FOO" or "foo". The loop does not
        /// stop at the first match, so with duplicate keys the last entry wins.
        /// </summary>
        private BindingContext FindTemplate(object objectToInspect)
        {
            BindingContext t = null;
            string key = objectToInspect.GetType().Name.ToLower();
            for (int i = 0; i < list.Count; ++i)
            {
                if (list[i].key.ToLower() == key)
                {
                    t = list[i].template;
                }
            }
            if (t == null)
            {
                Debug.LogError("InspectorPopupController error: template not found for key=" + key);
            }
            return t;
        }

        public ObjectInspector CreateInspectorPopup(Vector2 screenPosition, int width, string title, object objectToInspect, System.Action onDestroy = null, System.Action onValidate = null, bool modal = false)
        {
            // Only one floating popup exists at a time; any previous one is destroyed first.
            DisposeInspectorPopup();
            BindingContext t = FindTemplate(objectToInspect);
            if (t == null)
            {
                return null;
            }
            BindingContext go = _inspectorFactory.Create(t);
            go.transform.SetParent(UIMainController.Instance.MainCanvas.transform, false);
            go.transform.localScale = Vector3.one;
            // Turns a screen point measured from the bottom-left corner into an offset from the
            // screen centre, e.g. on a 1920×1080 screen (1160, 540) becomes (200, 0).
            go.transform.localPosition = screenPosition - new Vector2(Screen.width, Screen.height) / 2f;
            LORREDORWindow win = go.gameObject.GetComponent<LORREDORWindow>();
            if (win != null && onDestroy != null)
            {
                win.AddOnCloseCallback(onDestroy);
            }
            if (win != null && onValidate != null)
            {
                win.AddOnValidateCallback(onValidate);
            }
            // The title goes into the first Text found in the window's hierarchy.
            go.GetComponentInChildren<UnityEngine.UI.Text>().text = title;
            ObjectInspector oi = new ObjectInspector();
            oi.Init(objectToInspect);
            go.target = oi;
            _currentPopup = go;
            // A Modal component makes the popup block input to everything behind it.
            if (modal)
            {
                _currentPopup.gameObject.AddComponent<Modal>();
            }
            return oi;
        }

        public void DisposeInspectorPopup()
        {
            if (_currentPopup != null)
            {
                Destroy(_currentPopup.gameObject);
            }
            _currentPopup = null;
        }

        /// <summary>
        /// Registers this instance with UIMainController when the component awakes.
        /// </summary>
        private void Awake()
        {
            UIMainController.Instance.RegisteInspectorPopupController(this);
        }
    }
}
