/*
 * Runs a single firework effect. Setup places it with a random size and animation speed, colour
 * changes apply only when _canSetColor is on, and the object destroys itself when its animation
 * completes.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoundResultsFireworks : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private RectTransform _rect;
    [SerializeField] private Image _image;
    [SerializeField] private bool _canSetColor;

    public void Setup(Vector2 position)
    {
        _rect.anchoredPosition = position;
        // Scale is picked between 0.5 and 1.5, and speed between 1 and 2.5.
        _rect.localScale = Vector3.one * Random.Range(0.5f, 1.5f);
        _animator.speed = Random.Range(1f, 2.5f);
    }

    public void SetColor(Color c)
    {
        if (!_canSetColor) return;
        _image.color = c;
    }

    public bool CanSetColor()
    {
        return _canSetColor;
    }

    public void AnimationComplete()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Disabling the object, for example when a parent is hidden, destroys the firework too.
    /// </summary>
    private void OnDisable()
    {
        Destroy(gameObject);
    }
}
