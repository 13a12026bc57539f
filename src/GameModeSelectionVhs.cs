/*
 * Drives one selectable tape: a flip animation between front and back, a glow shown while
 * selected, a wobble, and hover reporting. The shown frame is _sprites[_currentSpriteIndex], with
 * the matching _glowSprites frame; index 0 is the front and the last index is the back.
 * AnimateSprites steps one frame at a time toward either end, and the back/front buttons follow
 * whether the last frame is showing. The owning GameModeSelection decides selection and calls
 * ToggleGlow, and while the glow is active Update wobbles the image.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GameModeSelectionVhs : MonoBehaviour, IPointerEnterHandler {
    [SerializeField] private RectTransform _rect;
    [SerializeField] private Image _image;
    [SerializeField] private Image _glowImage;
    [SerializeField] private Graphic[] _fadeGraphics;
    [SerializeField] private Sprite[] _sprites;
    [SerializeField] private Sprite[] _glowSprites;
    [SerializeField] private float _frameRate;

    [SerializeField] private GameModeSelection _gameModeSelection;
    [SerializeField] private GameObject _backButton;
    [SerializeField] private GameObject _frontButton;

    [Header("Wobble")]
    [SerializeField] private RectTransform _imageHolder;
    public float yMovementAmount = 20f;
    public float xMovementAmount = 10f;
    public float xMultiplier = 1f;
    public float yMultiplier = 1f;

    private bool _showingFront = true;
    private int _currentSpriteIndex;
    private float _elapsed;

    private void Awake()
    {
        // Pointer events ignore pixels with alpha below 0.01, so hover registers only over the
        // visible part of the tape.
        _image.alphaHitTestMinimumThreshold = 0.01f;
    }

    private void Update()
    {
        DoWobble();
    }

    private void DoWobble()
    {
        // Wobbles only while glowing, that is, while selected; otherwise the holder keeps its last
        // offset.
        if (!_glowImage.gameObject.activeSelf)
            return;
        
        _elapsed += Time.deltaTime;
        // With the defaults, x swings ±10 and y ±20, each with a period of 2π/multiplier, about
        // 6.28 s at multiplier 1.
        float xValue = Mathf.Sin(_elapsed * xMultiplier) * xMovementAmount;
        float yValue = Mathf.Sin(_elapsed * yMultiplier) * yMovementAmount;
        
        _imageHolder.anchoredPosition = new Vector2(xValue, yValue);
    }

    public RectTransform GetRect()
    {
        return _rect;
    }

    public void SetAlpha(float alpha)
    {
        _fadeGraphics.SetAlpha(alpha);
    }

    public void ToggleGlow(bool on)
    {
        _glowImage.gameObject.SetActive(on);
    }

    public void ShowFront()
    {
        _showingFront = true;
        // Cancels any running flip so it cannot overwrite the snapped frame.
        StopAllCoroutines();
        _currentSpriteIndex = 0;
        ShowCurrentSprite();
    }

    public void ShowBack()
    {
        _showingFront = false;
        StopAllCoroutines();
        _currentSpriteIndex = _sprites.Length - 1;
        ShowCurrentSprite();
    }

    private void ShowCurrentSprite()
    {
        // Clamps the index into range; _glowSprites needs at least as many entries as _sprites.
        if (_currentSpriteIndex < 0)
            _currentSpriteIndex = 0;

        if (_currentSpriteIndex >= _sprites.Length)
            _currentSpriteIndex = _sprites.Length - 1;
        
        _image.sprite = _sprites[_currentSpriteIndex];
        _glowImage.sprite = _glowSprites[_currentSpriteIndex];
        UpdateActiveButton();
    }

    public void AnimateToBack()
    {
        _showingFront = false;
        StopAllCoroutines();
        // The flip starts from the current frame, so reversing mid-flip continues from where the
        // animation was.
        StartCoroutine(AnimateSprites(_sprites.Length - 1));
    }

    public void AnimateToFront()
    {
        _showingFront = true;
        StopAllCoroutines();
        StartCoroutine(AnimateSprites(0));
    }

    public void ToggleAnimation()
    {
        // _showingFront records the target of the last flip, not the frame on screen, so toggling
        // mid-flip reverses direction.
        if (_showingFront)
        {
            AnimateToBack();
        }
        else
        {
            AnimateToFront();
        }
    }

    private IEnumerator AnimateSprites(int targetIndex)
    {
        // Example: from index 0 to 3 the coroutine shows frames 1, 2 and 3, waiting 1/_frameRate
        // between them, about 0.083 s at a rate of 12.
        int direction = _currentSpriteIndex > targetIndex ? -1 : 1;
        while (_currentSpriteIndex != targetIndex)
        {
            _currentSpriteIndex += direction;
            ShowCurrentSprite();
            yield return Yielders.Get(1 / _frameRate);
        }
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover changes the selection only while the cursor is visible.
        if (!Cursor.visible)
            return;
        _gameModeSelection.UpdateSelected(this);
    }

    private void UpdateActiveButton()
    {
        // The back button shows only on the last frame; the front button shows on every other
        // frame, including mid-flip.
        _backButton.SetActive(_currentSpriteIndex == _sprites.Length - 1);
        _frontButton.SetActive(_currentSpriteIndex != _sprites.Length - 1);
    }
}
