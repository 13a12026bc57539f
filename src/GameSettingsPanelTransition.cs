/*
 * Shows and hides a full-screen image animated by an Animator for the settings panel transition.
 * Open and Close enable both, set the trigger and keep the caller's callback, which OpenComplete
 * or CloseComplete later invokes. Only one callback is kept per direction, so a newer call
 * replaces one still pending.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameSettingsPanelTransition : Singleton<GameSettingsPanelTransition>
{
    [SerializeField] private Animator _animator;
    [SerializeField] private Image _image;

    private GameSettingsPanel.GamePanelTransitionCompleteEvent _openCompleteCallback;
    private GameSettingsPanel.GamePanelTransitionCompleteEvent _closeCompleteCallback;

    public void Hide()
    {
        _image.enabled = false;
        _animator.enabled = false;
    }

    public void Open(GameSettingsPanel.GamePanelTransitionCompleteEvent callback)
    {
        _openCompleteCallback = callback;
        PlayAnimation("Open");
    }

    public void Close(GameSettingsPanel.GamePanelTransitionCompleteEvent callback)
    {
        _closeCompleteCallback = callback;
        PlayAnimation("Close");

        FilmGrainAnimation.Instance.Hide();
    }

    public void OpenComplete()
    {
        _image.enabled = false;
        _animator.enabled = false;

        _openCompleteCallback?.Invoke();
    }

    public void CloseComplete()
    {
        // Invokes the callback before Hide, so the image is still shown while it runs.
        _closeCompleteCallback?.Invoke();
        Hide();
    }

    public void RaiseMenuPanel()
    {
        LocalPlayWebMenu.Instance.RaiseUpMenuPanel();
    }

    private void PlayAnimation(string trigger)
    {
        _animator.enabled = true;
        _animator.SetTrigger(trigger);
        _image.enabled = true;
    }
}
