/*
 * Colors a button's child Text and Image from a skin chosen by type. It switches between off,
 * hover and clicked colors as the pointer enters, leaves, presses and releases, and sets the UI
 * cursor while hovering. The _hover flag records whether the pointer is still over the button, so
 * a release restores the matching color.
 */
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    public class LORREDORTextButton : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
        IPointerUpHandler
    {
        public UISkin.ButtonTextType type;

        private UISkin.ButtonText _skin;
        private Text _text;
        private Image _graphic;
        private bool _hover;

        protected override void Start()
        {
            _skin = UISkin.GetButtonTextSkin(type);
            _text = GetComponentInChildren<Text>();
            _graphic = GetComponentInChildren<Image>();
            // Applies the off colors at start; this also resets the UI cursor to null.
            OnPointerExit(null);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            UIMainController.Instance.Cursor.SetUICursor("clickableUi");
            _hover = true;
            // The Text and the Image are each optional, and a missing one is skipped.
            if (_text)
            {
                _text.color = _skin.hoverTextColor;
            }

            if (_graphic)
            {
                _graphic.color = _skin.hoverColor;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            UIMainController.Instance.Cursor.SetUICursor(null);
            _hover = false;
            if (_text)
            {
                _text.color = _skin.offTextColor;
            }

            if (_graphic)
            {
                _graphic.color = _skin.offColor;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_text)
            {
                _text.color = _skin.clickedTextColor;
            }

            if (_graphic)
            {
                _graphic.color = _skin.clickedColor;
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // After a press that ends outside the button, OnPointerExit has already cleared
            // _hover, so the off colors return.
            if (_hover)
                OnPointerEnter(eventData);
            else
                OnPointerExit(eventData);
        }
    }
}
