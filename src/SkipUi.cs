/*
 * A hold-to-skip indicator. Registering a callback activates the object, and while the skip button
 * is held past 0.1 s, Update sets the animator's Skipping flag. A call to AnimationComplete fires
 * the callback and hides the object. Disabling clears the callback and resets the timer and
 * visuals, so each skip needs a fresh registration.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class SkipUi : MonoBehaviour
{
    [SerializeField] private Image _image;
    [SerializeField] private Animator _animator;

    public delegate void OnSkipComplete();

    public OnSkipComplete _onSkipComplete;

    private float _heldTime;

    private void Awake()
    {
        _animator.speed = 2.0f;
        _image.raycastTarget = false;
    }

    private void Update()
    {
        // With no callback registered there is nothing to skip, so the object turns itself off.
        if (_onSkipComplete == null)
        {
            gameObject.SetActive(false);
            return;
        }
        
        if (LocalPlayWebPauseGame.Instance.IsPaused())
        {
            return;
        }
        
        if (InputDeviceManager.Input.GetButton(RewiredConsts.Action.Skip))
        {
            _heldTime += Time.deltaTime;
            // Taps shorter than 0.1 s don't start the skip animation. Releasing the button resets
            // the timer, so the hold must be continuous.
            if (_heldTime >= 0.1f)
            {
                _animator.SetBool("Skipping", true);
            }
        }
        else
        {
            _heldTime = 0.0f;
            _animator.SetBool("Skipping", false);
        }
    }

    private void OnDisable()
    {
        _onSkipComplete = null;
        _animator.SetBool("Skipping", false);
        _image.SetAlpha(0);
        _heldTime = 0.0f;
    }

    public void SetOnSkipComplete(OnSkipComplete onSkipComplete)
    {
        // Remote clients never show the skip prompt, and the callback is not stored for them.
        if (GameDataHelper.Instance.IsRemoteClient())
        {
            gameObject.SetActive(false);
            return;
        }
        _onSkipComplete = onSkipComplete;
        _image.SetAlpha(0.0f);
        if (_onSkipComplete != null)
        {
            gameObject.SetActive(true);
        }
    }

    public void AnimationComplete()
    {
        _onSkipComplete?.Invoke();
        gameObject.SetActive(false);
    }
}
