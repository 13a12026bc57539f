/*
 * Wraps a logo image and animator: Play fires the Play trigger, OnAnimationComplete latches a flag
 * that IsAnimationComplete reports, and SetAlpha sets the image's alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class WrLogoSplash : MonoBehaviour
{
    [SerializeField]
    Animator _animator;

    [SerializeField]
    Image _image;

    bool _animationComplete = false;

    public void SetAlpha(float a)
    {
        _image.SetAlpha(a);
    }

    public void Play()
    {
        _animator.SetTrigger("Play");
    }

    public void OnAnimationComplete()
    {
        _animationComplete = true;
    }

    public bool IsAnimationComplete()
    {
        return _animationComplete;
    }
}
