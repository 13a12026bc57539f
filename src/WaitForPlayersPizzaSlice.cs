/*
 * Animates one pizza-slice UI element between its starting spot in the box and an offscreen
 * target. A four-state machine ignores moves requested mid-animation or from the wrong end state.
 * The original anchored position is captured on the first Reset, which must run before the move
 * methods because they rely on the rect and position it stores. Moves run at a constant speed
 * along an ease-in-out curve while rotating.
 */
using UnityEngine;
using System.Collections;

public class WaitForPlayersPizzaSlice : MonoBehaviour
{
    private const float speed = 3000f;

    [SerializeField]
    private float _offscreenX;
    [SerializeField]
    private float _offscreenY;

    private RectTransform _rect;
    private Vector2 _originalPosition;

    private AnimationState _animationState;

    private void StoreComponents()
    {
        // The position is captured only once, so every Reset returns to the first recorded spot
        // rather than the current one.
        if (_rect != null) return;
        _rect = GetComponent<RectTransform>();
        _originalPosition = _rect.anchoredPosition;
    }

    public void Reset()
    {
        StoreComponents();
        _rect.anchoredPosition = _originalPosition;
        _rect.SetRotation(0);
        _animationState = AnimationState.InBox;
    }

    public void MoveOutOfBox(bool skipAnimation = false)
    {
        if (_animationState != AnimationState.InBox)
            return;

        // The target is the serialized offset from the original position plus a further 300 units
        // to the right. Example: original (100, 50) with offsets (2000, 0) gives (2400, 50).
        var target = new Vector2(_offscreenX, _offscreenY) + _originalPosition + new Vector2(300, 0);

        if (skipAnimation)
        {
            _animationState = AnimationState.OutOfBox;
            _rect.anchoredPosition = target;
            return;
        }

        _animationState = AnimationState.MovingOutOfBox;
        // The integer Random.Range excludes 100, so the values 0 to 99 split evenly between even
        // and odd. The slice spins half a turn either way with equal chance.
        var randomRotation = Random.Range(0, 100) % 2 == 0 ? -180 : 180f;
        StartCoroutine(MoveToPosition(target, randomRotation, AnimationState.OutOfBox));
    }

    public void MoveBackToBox(bool skipAnimation = false)
    {
        if (_animationState != AnimationState.OutOfBox)
            return;

        if (skipAnimation)
        {
            _animationState = AnimationState.InBox;
            _rect.anchoredPosition = _originalPosition;
            return;
        }

        // The sound plays only for an animated return, not for moving out.
        AudioManager.Instance.PlayPizzaMovementSfx();

        _animationState = AnimationState.MovingBackToBox;
        StartCoroutine(MoveToPosition(_originalPosition, 0, AnimationState.InBox));
    }

    private IEnumerator MoveToPosition(Vector2 target, float targetRotation, AnimationState endAnimationState)
    {
        var start = _rect.anchoredPosition;
        var startRotation = _rect.GetRotation();

        // Duration scales with distance so the speed stays at 3000 units per second. For example,
        // a 1500-unit move takes 0.5 s.
        var totalTime = Vector2.Distance(start, target) / speed;
        var elapsedTime = 0f;
        
        var curve = Singleton<AnimationCurveLibrary>.Instance.easeInAndOut;
        while (elapsedTime <= totalTime)
        {
            elapsedTime += Time.deltaTime;
            _rect.anchoredPosition = curve.Lerp(start, target, elapsedTime / totalTime);
            _rect.SetRotation(curve.Lerp(startRotation, targetRotation, elapsedTime / totalTime));
            yield return null;
        }

        // The state changes only after the loop, so the move methods reject new requests until the
        // motion finishes.
        _animationState = endAnimationState;
    }

    private enum AnimationState
    {
        InBox,
        MovingOutOfBox,
        OutOfBox,
        MovingBackToBox
    }
}
