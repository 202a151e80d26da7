/*
 * Shows a button for a UI action whose availability is polled from UIMainController every frame.
 * The button's interactable flag follows the result. When an image is assigned, the button's
 * enabled flag and the image colour also switch between the original colour and a half-transparent
 * copy taken in Start.
 */
using LORREDOR.UI;
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

public class ActionActivationButton : ActionButton
{
    [SerializeField] private Image _buttonImage = null;
    private Color _deactivatedButtonColor;
    private Color _activatedButtonColor;

    protected override void Start()
    {
        base.Start();

        if (_buttonImage != null)
        {
            _activatedButtonColor = _buttonImage.color;
            _deactivatedButtonColor = _activatedButtonColor;
            // Only alpha is halved; for example, an opaque colour with alpha 1 becomes 0.5 and RGB
            // stays unchanged.
            _deactivatedButtonColor.a /= 2.0f;
        }
    }

    private void Update()
    {
        UpdateButtonActivation();
    }

    private void UpdateButtonActivation()
    {
        bool activationFlag = LORREDOR.UI.Interface.UIMainController.Instance.CheckActivation(action);
        _button.interactable = activationFlag;

        // The button's enabled flag doubles as the last applied state, so the colour is reassigned
        // only on a change; with no image, enabled is never touched.
        if (activationFlag != _button.enabled && _buttonImage != null)
        {
            _button.enabled = activationFlag;

            if (_button.enabled)
            {
                _buttonImage.color = _activatedButtonColor;
            }
            else
            {
                _buttonImage.color = _deactivatedButtonColor;
            }
        }
    }
}
