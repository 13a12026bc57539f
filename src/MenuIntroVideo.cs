/*
 * Shows an animated intro image. RemoveAnimator stops the animator and freezes the image on a hold
 * frame, and SkipIntro does the same and also makes the image visible. RaiseUpMenu asks
 * LocalPlayWebMenu to raise its menu panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuIntroVideo : MonoBehaviour
{
    [SerializeField]
    private Sprite _holdFrame;

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private Image _image;

    private bool _destroyed;

    public void Hide()
    {
        _image.enabled = false;
    }

    public void Show()
    {
        _image.enabled = true;
    }

    public void PlayVideo()
    {
        gameObject.SetActive(true);
        _animator.SetTrigger("Start");
        Show();
    }

    public void RaiseUpMenu()
    {
        Singleton<LocalPlayWebMenu>.Instance.RaiseUpMenuPanel();
    }

    public void RemoveAnimator()
    {
        _image.sprite = _holdFrame;
        _animator.enabled = false;
    }

    public void SkipIntro()
    {
        RemoveAnimator();
        _image.enabled = true;
    }
}
