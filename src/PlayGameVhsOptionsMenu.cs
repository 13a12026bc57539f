/*
 * Runs one page of a tape-styled vertical option menu. It raises its tapes into view one after
 * another, moves a highlight that wraps at both ends on up and down input, and passes confirm and
 * back presses on. ShowMenu resets every tape off screen, then DisplayMenu starts RaiseTape
 * coroutines on a stagger and turns input on only near the end of that animation. HideMenu stops
 * those coroutines, and RemoveMenu lowers the tapes in reverse order before deactivating the
 * object. The owner supplies a back callback and a default-selection function, and polls
 * IsAnimating to chain pages; the curve and timing constants come from the PlayGameVhsOptionsUi
 * singleton.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlayGameVhsOptionsMenu : MonoBehaviour
{
    /// <summary>
    /// Returns the tape index to highlight when the menu is reset; ResetDisplay uses 0 when none
    /// has been set.
    /// </summary>
    public delegate int GetDefaultSelection();
    
    
    [SerializeField]
    private PlayGameVhsOptionTape[] _tapes;
    [SerializeField] 
    private TMPro.TMP_Text _headerText;
    [SerializeField] 
    private TMPro.TMP_Text _helpText;
    
    /// <summary>
    /// True from the start of DisplayMenu or RemoveMenu until their final wait ends; owners poll it
    /// through IsAnimating before they switch pages.
    /// </summary>
    private bool _isAnimating;
    /// <summary>
    /// Index into _tapes of the highlighted tape; up and down input wraps it around both ends.
    /// </summary>
    private int _selected;
    /// <summary>
    /// Gates CheckInput, so presses made during the entrance or exit animation are ignored.
    /// </summary>
    private bool _canTakeInput;

    private PlayGameVhsOptionsUi.OnBackPressed _onBackPressed;
    private GetDefaultSelection _defaultSelection;
        
    private void Update()
    {
        CheckInput();
    }

    private void CheckInput()
    {
        if (!_canTakeInput)
        {
            return;
        }

        // Works on a copy, so UpdateSelectedIndex can still compare against the old index and play
        // the movement sound only on a real change.
        int index = _selected;
            
        if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.MenuUp)) // Up
        {
            index--;
            // Wraps from the first tape to the last: with 3 tapes, pressing up at index 0 gives 2.
            if (index < 0)
            {
                index = _tapes.Length - 1;
            }
            
            UpdateSelectedIndex(index);
        }
        else if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.MenuDown)) //Down
        {
            index++;
            // Wraps past the end back to the first tape: with 3 tapes, pressing down at index 2
            // gives 0.
            if (index >= _tapes.Length)
            {
                index = 0;
            }
                
            UpdateSelectedIndex(index);
        }
        else if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.MenuBack) ||
            Input.GetMouseButtonDown(1)) //Action
        {
            // Back can come from the back action or the right mouse button; the owner's callback
            // decides which page comes next.
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
            _onBackPressed?.Invoke();
        }
        else if (InputDeviceManager.MenuConfirmDown())
        {
            // Confirm is handed to the highlighted tape itself.
            _tapes[_selected].Selected();
        }
    }


    public void SetOnBackPressed(PlayGameVhsOptionsUi.OnBackPressed onBackPressed)
    {
        _onBackPressed = onBackPressed;
    }

    public void SetDefaultSelection(GetDefaultSelection defaultSelection)
    {
        _defaultSelection = defaultSelection;
    }
    
    /// <summary>
    /// Puts the page into its hidden starting state: selection taken from the default callback,
    /// each tape parked at the off-screen Y and inactive, both texts transparent, and the object
    /// deactivated. It also gives each tape its owner and its index.
    /// </summary>
    public void ResetDisplay()
    {
        _selected = _defaultSelection != null ? _defaultSelection() : 0;
        SelectionUpdated();
            
        for (int index = 0; index < _tapes.Length; index++)
        {
            _tapes[index].GetRect().SetYPosition(PlayGameVhsOptionsUi.OFF_SCREEN_TAPE_Y);
            _tapes[index].gameObject.SetActive(false);
            _tapes[index].SetMenu(this, index);
        }

        _headerText.SetAlpha(0f);
        _helpText.SetAlpha(0f);

        gameObject.SetActive(false);
    }

    /// <summary>
    /// The object is activated before StartCoroutine because Unity cannot start coroutines on an
    /// inactive GameObject; input stays off until DisplayMenu turns it on.
    /// </summary>
    public void ShowMenu()
    {
        ResetDisplay();
        _canTakeInput = false;
        gameObject.SetActive(true);
        StartCoroutine(DisplayMenu());
    }

    public void HideMenu()
    {
        // Stopping all coroutines cancels a running DisplayMenu, so it cannot turn input back on
        // or clear _isAnimating once the exit has begun.
        StopAllCoroutines();
        _canTakeInput = false;
        StartCoroutine(RemoveMenu());
    }

    /// <summary>
    /// Refreshes the help text from the selected tape and turns the glow on only for that tape.
    /// </summary>
    private void SelectionUpdated()
    {
        _helpText.text = _tapes[_selected].GetHelpText();

        for (int index = 0; index < _tapes.Length; index++)
        {
            _tapes[index].ToggleGlow(index == _selected);
        }
    }

    /// <summary>
    /// The movement sound plays only when the index actually changes; the display is refreshed
    /// either way.
    /// </summary>
    public void UpdateSelectedIndex(int index)
    {
        if (index != _selected)
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuMovement);
        }
        
        _selected = index;
        SelectionUpdated();
    }

    private IEnumerator DisplayMenu()
    {
        SelectionUpdated();
        _isAnimating = true;

        // The header fades in alongside the tapes rather than before them.
        StartCoroutine(FadeGraphics(_headerText, 0f, 1f, PlayGameVhsOptionsUi.FADE_TIME));

        StartCoroutine(RaiseTape(_tapes[0], PlayGameVhsOptionsUi.FADE_TIME));
        
        // The first tape starts at once and each later tape TAPE_MOVEMENT_OFFSET_TIME after the
        // previous one, so with 3 tapes they start at 0, 0.1 and 0.2 seconds.
        for (int index = 1; index < _tapes.Length; index++)
        {
            yield return Yielders.Get(PlayGameVhsOptionsUi.TAPE_MOVEMENT_OFFSET_TIME);
            StartCoroutine(RaiseTape(_tapes[index], PlayGameVhsOptionsUi.FADE_TIME));
        }

        // Waits two thirds of FADE_TIME (0.2 s) after the last tape starts, so input opens while
        // that tape is still settling; with 3 tapes this is at 0.4 s.
        yield return Yielders.Get(PlayGameVhsOptionsUi.FADE_TIME * 2f / 3f);
        _canTakeInput = true;
        _isAnimating = false;

        // The help text fades in only after input is on, and this coroutine ends when that fade
        // ends.
        yield return FadeGraphics(_helpText, 0f, 1f, PlayGameVhsOptionsUi.FADE_TIME);
    }

    private IEnumerator RemoveMenu()
    {
        _isAnimating = true;
        _canTakeInput = false;

        StartCoroutine(FadeGraphics(_headerText, 1f, 0f, PlayGameVhsOptionsUi.FADE_TIME));
        StartCoroutine(FadeGraphics(_helpText, 1f, 0f, PlayGameVhsOptionsUi.FADE_TIME));

        // Mirrors DisplayMenu in reverse: the last tape drops first and the first tape drops last.
        StartCoroutine(LowerTape(_tapes[_tapes.Length - 1], PlayGameVhsOptionsUi.FADE_TIME));

        for (int index = _tapes.Length - 2; index >= 0; index--)
        {
            yield return Yielders.Get(PlayGameVhsOptionsUi.TAPE_MOVEMENT_OFFSET_TIME);
            StartCoroutine(LowerTape(_tapes[index], PlayGameVhsOptionsUi.FADE_TIME));
        }

        yield return Yielders.Get(PlayGameVhsOptionsUi.FADE_TIME * 2f / 3f);
        _isAnimating = false;

        // Deactivating the object ends any coroutines still running on this component, including
        // the final LowerTape.
        gameObject.SetActive(false);
    }

    public bool IsAnimating()
    {
        return _isAnimating;
    }
    
    /// <summary>
    /// Moves a tape from OFF_SCREEN_TAPE_Y (-900) to ON_SCREEN_TAPE_Y (0) over time seconds,
    /// passing progress elapsed/time to the shared curve's Lerp. The last frame can pass 1: with
    /// time 0.3, elapsed going from 0.29 to 0.31 gives about 1.03.
    /// </summary>
    private IEnumerator RaiseTape(PlayGameVhsOptionTape tape, float time = PlayGameVhsOptionsUi.FADE_TIME)
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.Swipe);
        float elapsed = 0f;
        
        // The tape is placed off screen before it is activated, so it never shows for a frame at
        // its old position.
        tape.GetRect().SetYPosition(PlayGameVhsOptionsUi.OFF_SCREEN_TAPE_Y);
        tape.gameObject.SetActive(true);
        
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            
            tape.GetRect().SetYPosition(Singleton<PlayGameVhsOptionsUi>.Instance.GetAnimationCurve().Lerp(
                PlayGameVhsOptionsUi.OFF_SCREEN_TAPE_Y, PlayGameVhsOptionsUi.ON_SCREEN_TAPE_Y, elapsed / time));
            
            yield return null;
        }
    }

    /// <summary>
    /// Plays the raise in reverse: progress counts down from 1 toward 0, and can dip slightly below
    /// 0 on the last frame. The tape is then deactivated.
    /// </summary>
    private IEnumerator LowerTape(PlayGameVhsOptionTape tape, float time = PlayGameVhsOptionsUi.FADE_TIME)
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.Swipe);
        float elapsed = time;

        while (elapsed >= 0f)
        {
            elapsed -= Time.deltaTime;
            
            tape.GetRect().SetYPosition(Singleton<PlayGameVhsOptionsUi>.Instance.GetAnimationCurve().Lerp(
                PlayGameVhsOptionsUi.OFF_SCREEN_TAPE_Y, PlayGameVhsOptionsUi.ON_SCREEN_TAPE_Y, elapsed / time));
            
            yield return null;
        }
        
        tape.gameObject.SetActive(false);
    }

    /// <summary>
    /// Mathf.Lerp clamps its ratio, so the last frame's ratio above 1 lands exactly on end.
    /// </summary>
    private IEnumerator FadeGraphics(Graphic graphic, float start, float end, float time = PlayGameVhsOptionsUi.FADE_TIME)
    {
        float elapsed = 0f;
        
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            
            graphic.SetAlpha(Mathf.Lerp(start, end, elapsed / time));
            
            yield return null;
        }
    }
}
