/*
 * Moves a pause-menu phone on and off screen with an Animator and runs one-shot callbacks from
 * animation events. Open plays the "Enter" animation or snaps to "OnScreen", and
 * AnimationOnScreenEvent then stops the animator, fixes the position and runs the open callback.
 * Close plays "Exit", and AnimationOffScreenEvent runs the close callback. Each callback is
 * cleared after it runs, so it fires at most once.
 */
using UnityEngine;

public class PausePhone : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private RectTransform _rect;
    public delegate void OnPausePhoneAnimationComplete();
    private OnPausePhoneAnimationComplete _onOpenComplete;
    private OnPausePhoneAnimationComplete _onCloseComplete;

    private void OnDisable()
    {
        DisableAnimator();
        // Can't disable gameobject ever because it can freeze the game
        _rect.anchoredPosition = new Vector2(5000, 0);
    }

    public void AnimationOnScreenEvent()
    {
        DisableAnimator();
        ResetPhonePosition();
        _onOpenComplete?.Invoke();
        _onOpenComplete = null;
    }

    public void AnimationOffScreenEvent()
    {
        _onCloseComplete?.Invoke();
        _onCloseComplete = null;
    }

    public void DisableAnimator()
    {
        _animator.enabled = false;
    }
    public void EnableAnimator()
    {
        _animator.enabled = true;
    }

    public void ResetPhonePosition()
    {
        _rect.anchoredPosition = Vector2.zero;
        _rect.localScale = Vector3.one;
    }

    /// <summary>
    /// Clears leftover triggers so an earlier Enter or Exit request cannot fire after the new one.
    /// </summary>
    private void ResetTriggers()
    {
        _animator.ResetTrigger("Enter");
        _animator.ResetTrigger("OnScreen");
        _animator.ResetTrigger("Exit");
    }

    public void Open(bool playAnimation, OnPausePhoneAnimationComplete onOpenComplete)
    {
        gameObject.SetActive(true);
        SetOnOpenAnimationComplete(onOpenComplete);
        // Drops any pending close callback so a close interrupted by this open does not report
        // completion.
        _onCloseComplete = null;
        ResetTriggers();
        _animator.SetTrigger(playAnimation ? "Enter" : "OnScreen");
        EnableAnimator();
        if (playAnimation)
        {
            AudioManager.Instance.PlayPhoneMovementSfx();
        }
        else
        {
            ResetPhonePosition();
        }
        
    }

    public void SetOnOpenAnimationComplete(OnPausePhoneAnimationComplete onOpenComplete)
    {
        _onOpenComplete = onOpenComplete;
    }

    public void Close(OnPausePhoneAnimationComplete onCloseComplete)
    {
        _onOpenComplete = null; // prevents on complete from being called
        _onCloseComplete = onCloseComplete;
        ResetTriggers();
        _animator.SetTrigger("Exit");
        EnableAnimator();
        AudioManager.Instance.PlayPhoneMovementSfx();
    }
}
