/*
 * Opens a color picker popup at the mouse position with one button for each entry in colorChoice.
 * An invisible full-screen button sits just beneath it in the same parent, so a click outside the
 * picker closes it. Choosing a color passes it to OnColorSelected and destroys the picker. The
 * picker's OnDestroy also removes that click filter.
 */
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace LORREDOR.UI
{
    public class LORREDORColorPicker : MonoBehaviour
    {
        public class Factory : PlaceholderFactory<Object, LORREDORColorPicker>
        {
        }

        public class ColorButtonFactory : PlaceholderFactory<Object, Button>
        {
        }

        public Button template;
        public Color[] colorChoice;
        private GameObject _clickFilter;

        public System.Action<Color> OnColorSelected;

        private ColorButtonFactory _colorButtonFactory;

        [UsedImplicitly]
        [Inject]
        private void Init(ColorButtonFactory colorButtonFactory)
        {
            _colorButtonFactory = colorButtonFactory;
        }

        private void Start()
        {
            transform.localPosition = UIMainController.Instance.Cursor.MouseUIPosition;

            _clickFilter = new GameObject("Click Filter");
            Image filter = _clickFilter.AddComponent<Image>();
            // Fully transparent, but as an Image it still catches clicks.
            filter.color = new Color(0, 0, 0, 0);
            Button btn = filter.gameObject.AddComponent<Button>();
            btn.targetGraphic = null;
            btn.onClick.AddListener(() => { Destroy(gameObject); });

            _clickFilter.transform.SetParent(transform.parent, true);
            // Taking the picker's current sibling index moves the picker up one slot, so the
            // picker stays drawn above the filter.
            _clickFilter.transform.SetSiblingIndex(transform.GetSiblingIndex());

            filter.transform.localScale = Vector3.one;
            filter.transform.localPosition = Vector3.zero;
            // Stretches the filter over the whole parent.
            filter.rectTransform.anchorMin = Vector2.zero;
            filter.rectTransform.anchorMax = Vector2.one;
            filter.rectTransform.offsetMin = Vector2.zero;
            filter.rectTransform.offsetMax = Vector2.zero;

            for (int i = 0; i < colorChoice.Length; i++)
            {
                Button button;
                // The template itself becomes the first color button; the other buttons are copies
                // placed in the same parent.
                if (i == 0)
                {
                    button = template;
                }
                else
                {
                    button = _colorButtonFactory.Create(template);
                    button.transform.SetParent(template.transform.parent, false);
                }

                button.GetComponent<Graphic>().color = colorChoice[i];
                // button is declared inside the loop, so each lambda captures its own button.
                button.onClick.AddListener(() => { ReturnValue(button); });
            }
        }

        private void ReturnValue(Button b)
        {
            if (OnColorSelected != null)
                OnColorSelected.Invoke(b.GetComponent<Graphic>().color);

            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Clears the callback and removes the filter, since the filter lives under the parent
            // rather than under the picker.
            OnColorSelected = null;
            Destroy(_clickFilter);
        }
    }
}
