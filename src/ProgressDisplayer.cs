/*
 * Displays progress for an operation supplied by the caller, who passes delegates through
 * SetProgressDelegates. Every frame, Update polls those delegates to fill a slider and a status
 * text. Awake places a loading wheel in a placeholder, which is destroyed once progress reaches 1.
 * A focus controller injected by Zenject through Init is refreshed every frame.
 */
using System;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ProgressDisplayer : MonoBehaviour
{
    [SerializeField] private Slider _slider = null;
    [SerializeField] private Text _status = null;
    [SerializeField] private RectTransform _loadingWheelPlaceHolder = null;

    private IApplicationFocusController _applicationFocusController = null;

    /// <summary>
    /// Both delegates stay null until SetProgressDelegates runs, and Update skips the matching
    /// widget while they are null.
    /// </summary>
    private Func<float> _getProgress = null;
    private Func<string> _getStatus = null;
    
    public void SetProgressDelegates(Func<float> getProgress, Func<string> getStatus)
    {
        _getProgress = getProgress;
        _getStatus = getStatus;
    }

    private void Awake()
    {
        if (_loadingWheelPlaceHolder != null)
        {
            LORREDOR.UI.Interface.UIMainController.Instance.LoadingWheelController.Create(_loadingWheelPlaceHolder);

            // Rebuilds the placeholder's layout right away so the newly created wheel is laid out
            // in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_loadingWheelPlaceHolder);
        }
    }

    private void Update()
    {
        _applicationFocusController.Refresh();

        if (_slider != null && _getProgress != null)
        {
            float progress = _getProgress();
            
            _slider.value = progress;

            // Progress is read on the slider's 0 to 1 scale: 0.99 keeps the wheel, and 1.0 or more
            // destroys the placeholder. After destruction, Unity's null check makes this condition
            // false on later frames.
            if (_loadingWheelPlaceHolder != null && progress >= 1.0f)
            {
                Destroy(_loadingWheelPlaceHolder.gameObject);
            }
        }
        
        if (_status != null && _getStatus != null)
        {
            _status.text = _getStatus();
        }
    }

    // ReSharper disable once UnusedMember.Local
    [Inject, UsedImplicitly]
    private void Init(IApplicationFocusController applicationFocusController)
    {
        _applicationFocusController = applicationFocusController;
    }
}
