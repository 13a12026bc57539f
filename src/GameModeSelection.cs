/*
 * Shows two tapes for choosing between the write-a-riff and pick-a-riff game modes, and reports
 * the choice or a cancel through callbacks. ShowTapes resets positions and alphas, activates the
 * object, and runs TurnOnDisplay, which raises both tapes one after the other before enabling
 * input. Update then reads menu input, and tape hover events arrive through UpdateSelected; both
 * only ever swap which tape is _selected. Confirm or back runs TurnOffDisplay, which lowers the
 * tapes in reverse order, fades the overlay and header, and finally deactivates the GameObject.
 * The two callbacks must be registered through their setters beforehand, or the choice is dropped
 * silently.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GameModeSelection : MonoBehaviour {
    [SerializeField] private GameModeSelectionVhs _writeARiffVhs;
    [SerializeField] private GameModeSelectionVhs _pickARiffVhs;
    [SerializeField] private Graphic _overlay;
    [SerializeField] private Graphic _header;
    [SerializeField] private AnimationCurve _animateOnCurve;
    [Header("ToggleInfo")]
    [SerializeField] private Image _toggleImage;
    [SerializeField] private Sprite _toggleXbox;
    [SerializeField] private Sprite _togglePs;
    [SerializeField] private Sprite _toggleSwitch;
    public delegate void OnCancelGameModeSelection();

    public delegate void OnGameModeSelected(GameMode gameMode);
    
    /// <summary>
    /// After ResetDisplay these two always hold the two tapes, one each; selection changes only
    /// swap them.
    /// </summary>
    private GameModeSelectionVhs _selected;
    private GameModeSelectionVhs _notSelected;
    /// <summary>
    /// Gates Update: false until both tapes have risen, and cleared at the start of TurnOffDisplay
    /// so input during the exit animation is ignored.
    /// </summary>
    private bool _canSelect = false;

    /// <summary>
    /// Anchored Y values that the raise and lower coroutines ease between.
    /// </summary>
    private const float onScreenTapeY = 0.0f;
    private const float offScreenTapeY = -900.0f;
    /// <summary>
    /// The overlay stops at 0.86 alpha rather than fully opaque.
    /// </summary>
    private const float overlayMaxAlpha = .86f;
    /// <summary>
    /// Stagger between the first and second tape's movement.
    /// </summary>
    private const float tapeMovementOffsetTime = .1f;
    
    private OnCancelGameModeSelection _onCancel;
    private OnGameModeSelected _onGameModeSelected;
    
    
    private void Awake()
    {
        ResetDisplay();
    }

    private void Update()
    {
        if (!_canSelect)
            return;

        // The else-if chain handles at most one action per frame, with the info toggle taking
        // priority.
        if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.ToggleHideRoomCode))
        {
            ToggleInfo();
        }
        else if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.MenuLeft) ||
                 InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.MenuRight))
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuMovement);
            // After the swap, _notSelected is the tape that just lost focus; flipping it back to
            // its front undoes any info toggle left on it.
            var temp = _selected;
            _selected = _notSelected;
            _notSelected = temp;
            _notSelected.AnimateToFront();
            UpdateSelectedGlow();
            
        }
        else if (InputDeviceManager.MenuConfirmDown())
        {
            GameModeSelected();
        }
        else if (InputDeviceManager.MenuBackDown())
        {
            // Back fires the cancel callback and then hides the tapes.
            StartCoroutine(ReturnToMenu());
        }
    }

    public void ToggleInfo()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        // Only the focused tape flips between its front and back frames.
        _selected.ToggleAnimation();
    }
    
    public void UpdateSelected(GameModeSelectionVhs vhs)
    {
        // Any tape other than _writeARiffVhs is treated as the pick-a-riff tape.
        if (vhs == _writeARiffVhs)
        {
            // The sound plays only when the selection actually changes, so repeated hover events
            // over the same tape stay silent.
            if(_selected != _writeARiffVhs)
                AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuMovement);
            
            _selected = _writeARiffVhs;
            _notSelected = _pickARiffVhs;
        }
        else
        {
            if(_selected != _pickARiffVhs)
                AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuMovement);

            _selected = _pickARiffVhs;
            _notSelected = _writeARiffVhs;
        }
        
        _notSelected.AnimateToFront();
        UpdateSelectedGlow();
    }

    private IEnumerator ReturnToMenu()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        // The cancel callback runs before the exit animation begins, not after it.
        _onCancel?.Invoke();
        yield return StartCoroutine(TurnOffDisplay());
    }
    
    private void GameModeSelected()
    {
        // The write-a-riff tape maps to GameMode.EnterRiff; the other tape maps to PickARiff.
        var gameMode = _selected == _writeARiffVhs ? GameMode.EnterRiff : GameMode.PickARiff;
        StartGame(gameMode);
    }

    private void StartGame(GameMode gameMode)
    {
        // The callback runs immediately, while the hide animation plays on in parallel.
        _onGameModeSelected?.Invoke(gameMode);
        StartCoroutine(TurnOffDisplay());
    }

    private IEnumerator TurnOffDisplay()
    {
        _canSelect = false;
        // The unselected tape drops first; the three 0.3 s fades run alongside it.
        StartCoroutine(LowerTape(_notSelected.GetRect()));
        StartCoroutine(FadeGraphics(_toggleImage, 1.0f, 0f));
        StartCoroutine(FadeGraphics(_header, 1.0f, 0.0f));
        StartCoroutine(FadeGraphics(_overlay, overlayMaxAlpha, 0.0f));
        // Timing: fades end at 0.3 s, and the selected tape starts at 0.1 s and ends near 0.4 s.
        // Deactivation therefore comes after every animation, which matters because deactivating
        // the GameObject stops its coroutines.
        yield return Yielders.Get(tapeMovementOffsetTime);
        yield return StartCoroutine(LowerTape(_selected.GetRect()));
        gameObject.SetActive(false);
    }

    public void ResetDisplay()
    {
        _pickARiffVhs.GetRect().SetYPosition(offScreenTapeY);
        _writeARiffVhs.GetRect().SetYPosition(offScreenTapeY);
        _header.SetAlpha(0.0f);
        _overlay.SetAlpha(0.0f);

        // The initial focus follows the saved game mode; any value other than EnterRiff focuses
        // pick-a-riff.
        if (SaveDataManager.Instance.GetGameSettings().gameMode == GameMode.EnterRiff)
        {
            _selected = _writeARiffVhs;
            _notSelected = _pickARiffVhs;
        }
        else
        {
            _notSelected = _writeARiffVhs;
            _selected = _pickARiffVhs;
        }
        
        // Both tapes snap to their front frame with no animation.
        _selected.ShowFront();
        _notSelected.ShowFront();
        UpdateSelectedGlow();
        // Input stays off until TurnOnDisplay has raised both tapes.
        _canSelect = false;
        _toggleImage.SetAlpha(0);
        _toggleImage.sprite = _toggleXbox;
    }

    private void UpdateSelectedGlow()
    {
        _selected.ToggleGlow(true);
        _notSelected.ToggleGlow(false);
    }

    public void ShowTapes()
    {
        ResetDisplay();
        // The object must be active before StartCoroutine, because Unity cannot start coroutines
        // on an inactive GameObject.
        gameObject.SetActive(true);
        StartCoroutine(TurnOnDisplay());
    }
    
    private IEnumerator TurnOnDisplay()
    {
        ResetDisplay();
        StartCoroutine(FadeGraphics(_header, 0.0f, 1.0f));
        StartCoroutine(FadeGraphics(_overlay, 0.0f, overlayMaxAlpha));
        // The selected tape rises first, the reverse of the exit order.
        StartCoroutine(RaiseTape(_selected.GetRect()));
        yield return Yielders.Get(tapeMovementOffsetTime);
        yield return StartCoroutine(RaiseTape(_notSelected.GetRect()));
        // Input opens only after the second tape has finished rising; the toggle prompt fades in
        // afterwards.
        _canSelect = true;
        StartCoroutine(FadeGraphics(_toggleImage, 0.0f, 1f));
    }
    
    /// <summary>
    /// Progress is elapsed/time eased through _animateOnCurve; with time 0.3 at about 60 fps the
    /// loop runs roughly 19 frames.
    /// </summary>
    private IEnumerator RaiseTape(RectTransform rect, float time = 0.3f)
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.Swipe);
        float elapsed = 0.0f;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            rect.SetYPosition(_animateOnCurve.Lerp(offScreenTapeY, onScreenTapeY, elapsed / time));
            yield return null;
        }
    }

    /// <summary>
    /// Runs the same curve backwards: elapsed counts down from time past zero, so the tape retraces
    /// its rise to the off-screen Y.
    /// </summary>
    private IEnumerator LowerTape(RectTransform rect, float time = 0.3f)
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.Swipe);
        float elapsed = time;
        while (elapsed >= 0.0f)
        {
            elapsed -= Time.deltaTime;
            rect.SetYPosition(_animateOnCurve.Lerp(offScreenTapeY, onScreenTapeY, elapsed / time));
            yield return null;
        }
    }

    /// <summary>
    /// Mathf.Lerp clamps t to 0..1, so the last step, where elapsed/time slightly exceeds 1, lands
    /// exactly on end.
    /// </summary>
    private IEnumerator FadeGraphics(Graphic graphic, float start, float end, float time = 0.3f)
    {
        float elapsed = 0.0f;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            graphic.SetAlpha(Mathf.Lerp(start, end, elapsed / time));
            yield return null;
        }
    }

    /// <summary>
    /// Fades both tapes' graphics from 0 to 1 over 0.5 s and only then enables selection.
    /// </summary>
    private IEnumerator FadeOnTapes(float time = .5f)
    {
        float elapsed = 0.0f;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            _writeARiffVhs.SetAlpha(Mathf.Lerp(0.0f, 1.0f, elapsed / time));
            _pickARiffVhs.SetAlpha(Mathf.Lerp(0.0f, 1.0f, elapsed / time));
            yield return null;
        }

        _canSelect = true;
    }

    /// <summary>
    /// Each setter replaces the previous callback rather than adding to it.
    /// </summary>
    public void SetOnCancelSelection(OnCancelGameModeSelection onCancel)
    {
        _onCancel = onCancel;
    }
    
    public void SetOnGameModeSelected(OnGameModeSelected onSelected)
    {
        _onGameModeSelected = onSelected;
    }
    
    /// <summary>
    /// Starts a mode directly, without checking _canSelect or which tape is selected.
    /// </summary>
    public void StartWriteARiffGame()
    {
        StartGame(GameMode.EnterRiff);
    }

    public void StartPickARiffGame()
    {
        StartGame(GameMode.PickARiff);
    }
}
