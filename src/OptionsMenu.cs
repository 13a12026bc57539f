/*
 * Runs a stack-based options menu. Open picks either the normal top-level page or the game loadout
 * page as the root of _menuStack. Click handlers push submenus, and BackPressed pops them or, at
 * the root, fades the whole menu out. Every page change runs as a coroutine that fades alpha using
 * unscaled time, and _isCrossFading blocks back input in Update until the fade ends. The caller's
 * OptionsMenuClosed callback fires either at once or after the exit fade, depending on the flag
 * given to Open. Settings are saved when a submenu is left and when this object is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class OptionsMenu : MonoBehaviour
{
    public delegate void OptionsMenuClosed();

    /// <summary>
    /// Callback passed to Open. StartGameSelected clears it, so that exit fade ends without
    /// notifying the caller.
    /// </summary>
    private OptionsMenuClosed _onClosed;

    [SerializeField]
    private Color _normalColor = Color.white;
    [SerializeField]
    private Color _highlightedColor = Color.white;
    [SerializeField]
    private Color _disabledColor = Color.white;

    /// <summary>
    /// When true, the close callback waits until FadeOffTopLevelMenu has hidden the UI. When false,
    /// ExitMenu fires it before the fade starts.
    /// </summary>
    private bool _waitForCloseComplete;
    /// <summary>
    /// Set by every fade coroutine while it runs. While it is true, Update ignores the back button,
    /// so the stack cannot be popped mid-fade.
    /// </summary>
    private bool _isCrossFading;
    private bool _inSubmenu;

    [SerializeField]
    private GameObject _uiElements;
    [SerializeField]
    private TMP_Text _videoMenuLabel;
    [SerializeField]
    private OptionsMenuTopLevel _topLevelMenu;
    [SerializeField]
    private OptionsMenuGameLoadout _gameLoadoutMenu;
    [SerializeField]
    private OptionsSubMenu _gameplayMenu;
    [SerializeField]
    private OptionsSubMenu _streamingMenu;
    [SerializeField]
    private OptionsSubMenu _audioMenu;
    [SerializeField]
    private OptionsSubMenu _videoMenu;
    [SerializeField]
    private OptionsSubMenu _voiceChatMenu;
    [SerializeField]
    private OptionsSubMenu _riffBotMenu;

    private OptionsSubMenu _currentSubMenu;
    /// <summary>
    /// Root page for this opening, either _topLevelMenu or _gameLoadoutMenu. CrossFadeToMenu
    /// compares its target against this to decide whether it is landing in a submenu.
    /// </summary>
    private OptionsSubMenu _currentTopLevelMenu;

    private float _enterExitFadeTime = 0.1f;

    public const float CROSS_FADE_TIME = 0.2f;

    /// <summary>
    /// Navigation stack. After Open or SkipToVoiceChatManager, index 0 is the root page and the
    /// last entry is the visible page, so Count &gt; 1 means a submenu is showing. Example: open,
    /// then choose audio, gives [root, audio]; back pops it to [root].
    /// </summary>
    private List<OptionsSubMenu> _menuStack = new List<OptionsSubMenu>();

    private void Awake()
    {
        UpdateVideoOptionsHeading(_videoMenuLabel, false);
        SetColors();
    }

    #region cross-fading

    public void SetEnterExitCrossFadeTime(float time)
    {
        _enterExitFadeTime = time;
    }

    #endregion // cross-fading

    private void SetColors()
    {
        // The true argument includes inactive children, so submenus that are currently hidden get
        // the colors too.
        var options = gameObject.GetComponentsInChildren<MenuOption>(true);
        foreach (var option in options)
            option.SetColors(_normalColor, _highlightedColor);

        var submenus = gameObject.GetComponentsInChildren<OptionsSubMenu>(true);
        foreach (var submenu in submenus)
            submenu.SetHeaderColor(_normalColor);
    }

    void Update()
    {
        if (_isCrossFading)
            return;

        if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.MenuBack))
            BackPressed();
    }

    private void OnDisable()
    {
        // Deactivating the object at the end of FadeOffTopLevelMenu lands here, so the exit path
        // writes the settings to save data.
        SaveDataManager.Instance.Save();
    }

    public void Open(OptionsMenuClosed optionsMenuClosed, bool waitForCompleteClose = false, bool showGameLoadout = false)
    {
        // Resets navigation so the chosen root is the only entry. The root not chosen is hidden so
        // it cannot show under the other.
        _menuStack.Clear();
        if (showGameLoadout)
        {
            _topLevelMenu.gameObject.SetActive(false);
            _currentTopLevelMenu = _gameLoadoutMenu;
        }
        else
        {
            _gameLoadoutMenu.gameObject.SetActive(false);
            _currentTopLevelMenu = _topLevelMenu;
        }


        _menuStack.Add(_currentTopLevelMenu);

        // Re-enables the component so Update polls the back button again.
        enabled = true;

        _onClosed = optionsMenuClosed;
        _waitForCloseComplete = waitForCompleteClose;

        _uiElements.SetActive(true);
        gameObject.SetActive(true);

        _currentSubMenu = null;
        _isCrossFading = false;
        _inSubmenu = false;

        _currentTopLevelMenu.PrepareForOpening();

        // With exactly one stack entry, this takes the fade-on branch rather than a cross-fade.
        ShowTopLevelMenu();
    }

    public void BackPressed()
    {
        // More than one entry means a submenu is on top, so back returns one level. At the root,
        // back closes the whole menu.
        if (_menuStack.Count > 1)
            BackFromSubmenu();
        else
            ExitMenu();
    }

    /// <summary>
    /// Called by UnityEvent in Unity editor
    /// </summary>
    public void ExitMenu()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);

        // Without the wait flag, the caller is told about the close before the fade-out runs.
        // Otherwise FadeOffTopLevelMenu invokes the callback at the end.
        if (!_waitForCloseComplete)
            _onClosed?.Invoke();

        StartCoroutine(FadeOffTopLevelMenu());
    }

    public void BackFromSubmenu()
    {
        // Saves each time a submenu is left, because the submenu value callbacks change settings
        // without saving them.
        SaveDataManager.Instance.Save();
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);

        ShowTopLevelMenu();
    }

    /// <summary>
    /// Entering the menu directly to use the voice chat manager button on the ready to play screen
    /// </summary>
    public void SkipToVoiceChatManager()
    {
        // Builds the stack [top level, voice chat] directly. A later back press then cross-fades
        // from voice chat to the top-level page as if it had been opened normally.
        _menuStack.Clear();
        _menuStack.Add(_topLevelMenu);
        _menuStack.Add(_voiceChatMenu);
        _currentTopLevelMenu = _topLevelMenu;

        this.gameObject.SetActive(true);
        // Cancels any running fade so it cannot change alpha or active state after the pages are
        // set here.
        StopAllCoroutines();

        _topLevelMenu.gameObject.SetActive(false);
        _voiceChatMenu.gameObject.SetActive(true);

        // No fade here: the voice chat page is shown at full alpha at once.
        _voiceChatMenu.SetAlpha(1f);
        if (_voiceChatMenu is OptionsMenuVoiceChat)
            ((OptionsMenuVoiceChat)_voiceChatMenu).SetOpenedViaDirectLink();

        _topLevelMenu.SetVoiceChatSelected();

        _isCrossFading = false;
        _inSubmenu = true;
    }

    // called by top level menu after it has completed its menu display updates.
    public void EnableVoiceChatMenu()
    {
        _voiceChatMenu.enabled = true;
        _voiceChatMenu.SetMenuEnabled(true);
    }

    private void ShowTopLevelMenu()
    {
        // Hides every submenu first. CrossFadeToMenu reactivates only the two pages it fades
        // between.
        _audioMenu.gameObject.SetActive(false);
        _videoMenu.gameObject.SetActive(false);
        _gameplayMenu.gameObject.SetActive(false);
        _streamingMenu.gameObject.SetActive(false);
        _voiceChatMenu.gameObject.SetActive(false);
        _riffBotMenu.gameObject.SetActive(false);

        if (_menuStack.Count == 1)
        {
            StartCoroutine(FadeOnTopLevelMenu());
            return;
        }

        // Pops the visible page and fades back to the one below it. Example: [root, video] gives
        // from = video and to = root, leaving [root].
        var from = _menuStack[_menuStack.Count - 1];
        var to = _menuStack[_menuStack.Count - 2];

        _menuStack.RemoveAt(_menuStack.Count - 1);

        StartCoroutine(CrossFadeToMenu(to, from));
    }

    #region menu control click handlers

    /// <summary>
    /// Called by unity editor on menu option press
    /// </summary>
    public void ShowAudioMenu()
    {
        ShowSubMenu(_audioMenu);
    }

    /// <summary>
    /// Called by unity editor on menu option press
    /// </summary>
    public void ShowRiffBotMenu()
    {
        ShowSubMenu(_riffBotMenu);
    }


    /// <summary>
    /// Called by unity editor on menu option press
    /// </summary>
    public void ShowVideoMenu()
    {
        ShowSubMenu(_videoMenu);
    }


    /// <summary>
    /// Called by unity editor on menu option press
    /// </summary>
    public void ShowVoiceChatMenu()
    {
        ShowSubMenu(_voiceChatMenu);
    }

    public void ShowGameOptionsMenuFromLoadout()
    {
        // Pushes the normal top-level page as a submenu above the loadout root. Back then returns
        // to the loadout, and CrossFadeToMenu treats this page as a submenu because it is not
        // _currentTopLevelMenu.
        ShowSubMenu(_topLevelMenu);
    }

    /// <summary>
    /// Called by unity editor on menu option press
    /// </summary>
    public void ShowGameplayMenu()
    {
        // This is hacky but this happens the first time the player opens the pause menu before going to the game loadout menu.
        if (_topLevelMenu.IsPauseMenu())
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuError);
            return;
        }

        ShowSubMenu(_gameplayMenu);
    }

    /// <summary>
    /// Called by unity editor on menu option press
    /// </summary>
    public void ShowStreamingMenu()
    {
        // This is hacky but this happens the first time the player opens the pause menu before going to the game loadout menu.
        if (_topLevelMenu.IsPauseMenu())
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuError);
            return;
        }

        ShowSubMenu(_streamingMenu);
    }

    #endregion // menu control click handlers

    private void ShowSubMenu(OptionsSubMenu menu, float? fadeTime = null)
    {
        // The top of the stack is faded out, and the new page is pushed before the fade starts, so
        // the stack already reflects the new page.
        var from = _menuStack[_menuStack.Count - 1];
        _menuStack.Add(menu);

        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);

        menu.PrepareForOpening();

        StartCoroutine(CrossFadeToMenu(menu, from, fadeTime));
    }

    /// <summary>
    /// Fades fadeFrom out and fadeTo in using unscaled time, so it also runs while Time.timeScale
    /// is zero. The loop runs until elapsed passes time, or CROSS_FADE_TIME when no time is given,
    /// and each alpha ratio is taken against CROSS_FADE_TIME; Mathf.Lerp clamps it to 0..1. Both
    /// pages have input disabled for the whole fade, and only fadeTo is re-enabled afterwards.
    /// </summary>
    private IEnumerator CrossFadeToMenu(OptionsSubMenu fadeTo, OptionsSubMenu fadeFrom, float? time = null)
    {
        // Recorded before fading, so that at the end _currentSubMenu is set only when the target
        // is not the root page.
        _inSubmenu = fadeTo != _currentTopLevelMenu;

        fadeTo.UpdateDisplay();

        _isCrossFading = true;

        // The target starts invisible before it is activated, so it does not show at full alpha
        // for a frame.
        fadeTo.SetAlpha(0);

        fadeTo.SetMenuEnabled(false);
        fadeFrom.SetMenuEnabled(false);

        fadeTo.gameObject.SetActive(true);
        fadeFrom.gameObject.SetActive(true);

        float elapsed = 0f;
        while (elapsed <= time.GetValueOrDefault(CROSS_FADE_TIME))
        {
            elapsed += Time.unscaledDeltaTime;

            fadeTo.SetAlpha(Mathf.Lerp(0, 1, elapsed / CROSS_FADE_TIME));
            fadeFrom.SetAlpha(Mathf.Lerp(1, 0, elapsed / CROSS_FADE_TIME));

            yield return null;
        }

        // The page faded out is deactivated; the page faded in stays active.
        fadeFrom.gameObject.SetActive(false);

        fadeTo.SetMenuEnabled(true);

        if (_inSubmenu)
            _currentSubMenu = fadeTo;

        _isCrossFading = false;
    }

    /// <summary>
    /// Fades the root page out, then hides the UI and runs the deferred close callback if Open
    /// asked for one. Last, it deactivates this object, which triggers OnDisable and its save. The
    /// callback runs while this object is still active.
    /// </summary>
    private IEnumerator FadeOffTopLevelMenu()
    {
        _isCrossFading = true;

        _currentTopLevelMenu.SetMenuEnabled(false);
        _currentTopLevelMenu.gameObject.SetActive(true);

        float elapsed = 0f;
        // Example: with the 0.1 default and frames of about 0.016 s, the loop runs seven times.
        // The last pass pushes elapsed to about 0.112, where Lerp clamps alpha to 0.
        while (elapsed <= _enterExitFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _currentTopLevelMenu.SetAlpha(Mathf.Lerp(1, 0, elapsed / _enterExitFadeTime));

            yield return null;
        }

        _isCrossFading = false;

        _uiElements.SetActive(false);

        if (_waitForCloseComplete)
            _onClosed?.Invoke();

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Mirror of the fade-off. It sets the root page to alpha 0, refreshes its display, fades it to
    /// 1, and only then enables its input.
    /// </summary>
    private IEnumerator FadeOnTopLevelMenu()
    {
        _isCrossFading = true;

        _currentTopLevelMenu.SetMenuEnabled(false);
        _currentTopLevelMenu.gameObject.SetActive(true);
        _currentTopLevelMenu.SetAlpha(0);
        _currentTopLevelMenu.UpdateDisplay();

        float elapsed = 0f;
        while (elapsed <= _enterExitFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _currentTopLevelMenu.SetAlpha(Mathf.Lerp(0, 1, elapsed / _enterExitFadeTime));

            yield return null;
        }

        _isCrossFading = false;

        _currentTopLevelMenu.SetMenuEnabled(true);
    }

    /// <summary>
    /// Static, so any caller can write this heading into its own text field. The text is
    /// upper-cased, and when includeDashes is true it is wrapped in "--- " and " ---".
    /// </summary>
    public static void UpdateVideoOptionsHeading(TMP_Text text, bool includeDashes = false)
    {
        string name = "";

        name = "Pantalla/Subtitulos";

        name = name.ToUpper();

        if (includeDashes)
            name = "--- " + name + " ---";

        text.text = name;
    }


    public void StartGameSelected()
    {
        // Clearing the callback means the exit fade ends without calling the caller's close
        // handler. The game start is requested at once, without waiting for the fade.
        _onClosed = null;

        StartCoroutine(FadeOffTopLevelMenu());
        Singleton<LocalPlayWebMenu>.Instance.StartGame(true);
    }
}
