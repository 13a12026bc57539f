/*
 * Wraps a transition Animator. Play fires its Reset trigger and shows the object, and
 * OnAnimationComplete reports back to the CreditsUi given to Init, which must be called first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreditsTransitionAnimator : MonoBehaviour
{
    [SerializeField]
    Animator _animator;
   
    CreditsUi _creditsUi;

    public void Init(CreditsUi creditsUi)
    {
        _creditsUi = creditsUi;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Play()
    {
        _animator.SetTrigger("Reset");
        gameObject.SetActive(true);
    }

    public void OnAnimationComplete()
    {
        _creditsUi.TransitionVideoPlayerComplete();
    }
}
