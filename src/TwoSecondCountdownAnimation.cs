/*
 * Plays a short countdown animation on demand and reports when it ends. Play stores the callback,
 * enables the image and animator and fires "Play". Animation events then call PlayBeep and
 * AnimationComplete, and AnimationComplete invokes the stored callback if there is one. Awake and
 * OnDisable hide the countdown, and Awake also publishes the instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class TwoSecondCountdownAnimation : MonoBehaviour
{
    public delegate void OnCountdownComplete();

    public static TwoSecondCountdownAnimation INSTANCE;

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private Image _image;

    private OnCountdownComplete _onComplete;

    private void Awake()
    {
        Hide();

        INSTANCE = this;
    }

    public void Hide()
    {
        _image.enabled = false;
        _animator.enabled = false;
    }

    private void OnDisable()
    {
        Hide();
    }

    public void Play(OnCountdownComplete onComplete = null)
    {
        _onComplete = onComplete;
        _animator.enabled = true;
        _animator.SetTrigger("Play");

        _image.enabled = true;
    }

    /// <summary>
    /// Animation Event
    /// </summary>
    public void PlayBeep()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.CountdownBeepLow, 0.25f);
    }

    /// <summary>
    /// Animation Event
    /// </summary>
    public void AnimationComplete()
    {
        _onComplete?.Invoke();
    }
}
