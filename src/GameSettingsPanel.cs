/*
 * Edits the saved game settings through a top-level menu and two submenus, writing each change
 * straight into SaveDataManager's settings object and calling Save on close. Open plays a panel
 * transition; its completion callback shows the UI and fades the top level in, and only then does
 * back input work. ShowAdvancedMenu and ShowAudioVideoMenu crossfade to a submenu, and back input
 * returns to the top level or, from there, closes the panel. Closing fades the top level out,
 * plays the close transition, then notifies LocalPlayWebMenu and deactivates the panel.
 * _isCrossFading and _canHide together keep fades from overlapping with each other or with back
 * input.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameSettingsPanel : GameSettingsPanelBase {
    public delegate void GamePanelTransitionCompleteEvent();

    [Header("UI")]
    [SerializeField] private GameObject _uiElements;

    [Header("Main Menu Options")]
    [SerializeField] private GameObject _topLevelMenuUi;
    [SerializeField] private GameObject _audioVideoUi;
    
    [SerializeField] private MenuOption _videoTopLevelOption;
    [SerializeField] private MenuButtonGroup _topLevelMenuButtonGroup;


    // Top level menu state
    [SerializeField] private MenuOptionMultiSelect _roundLength;
    [SerializeField] private MenuOptionMultiSelect _dubInputTime;
    [SerializeField] private MenuOptionMultiSelect _voteTime;

    
    [Header("Advanced Menu Options")]
    [SerializeField] private GameObject _advancedUi;
    [SerializeField] private MenuButtonGroup _advancedMenuButtonGroup;

    // Settings from advanced menu
    [SerializeField] private MenuButtonToggle _startFromAppOnlyToggle;
    [SerializeField] private MenuButtonToggle _badWordFilterToggle;
    [SerializeField] private MenuButtonToggle _hideRoomCodeToggle;
    [SerializeField] private MenuButtonToggle _kickInactiveAudience;
    [SerializeField] private MenuButtonToggle _allowAudience;
    [SerializeField] private MenuButtonToggle _requireTwitchLogin;
    
    
    /// <summary>
    /// True while a crossfade or enter/exit fade runs; crossfading menu changes and back input are
    /// ignored while it is set.
    /// </summary>
    private bool _isCrossFading;
    /// <summary>
    /// False until the first top-level fade-in completes and again after Close, so back cannot
    /// close the panel mid-transition or twice.
    /// </summary>
    private bool _canHide = false;
    /// <summary>
    /// Decides whether back returns to the top level or closes the panel.
    /// </summary>
    private bool _inSubMenu = false;

    /// <summary>
    /// Fades advance with unscaledDeltaTime, so they still run when Time.timeScale is 0.
    /// </summary>
    private const float _crossFadeTime = .2f;
    private const float _enterExitFadeTime = .1f;
     
    /// <summary>
    /// Captured once in Awake and reused by every fade.
    /// </summary>
    List<Graphic> _topLevelGraphics;
    List<Graphic> _audioVideoGraphics;
    List<Graphic> _advancedMenuGraphics;
    
    protected override void Awake()
    {
        base.Awake();
        // The UI stays hidden until the open transition completes.
        _uiElements.gameObject.SetActive(false);
        
        _startFromAppOnlyToggle.SetOnValueChanged(StartFromAppOnlyValueChanged);
        _badWordFilterToggle.SetOnValueChanged(BadWordFilterValueChanged);
        _hideRoomCodeToggle.SetOnValueChanged(HideRoomCodeValueChanged);

        _roundLength.SetOnValueChanged(RoundLengthValueChanged);
        _dubInputTime.SetOnValueChanged(EnterDubTimeValueChanged);
        _voteTime.SetOnValueChanged(VoteTimeValueChanged);
        
        _kickInactiveAudience.SetOnValueChanged(KickInactiveAudienceValueChanged);
        _allowAudience.SetOnValueChanged(AllowAudienceValueChanged);
        _requireTwitchLogin.SetOnValueChanged(RequireTwitchLoginValueChanged);

        
        // Only graphics with nonzero alpha at this point are kept, so elements meant to be fully
        // transparent stay hidden when a fade pushes every listed graphic to alpha 1.
        _topLevelGraphics = GetAlphaChangingGraphics(_topLevelMenuUi);
        _audioVideoGraphics = GetAlphaChangingGraphics(_audioVideoUi);
        _advancedMenuGraphics = GetAlphaChangingGraphics(_advancedUi);
    }

    private List<Graphic> GetAlphaChangingGraphics(GameObject obj)
    {
        List<Graphic> graphics = new List<Graphic>(obj.GetComponentsInChildren<TMP_Text>());
        graphics.AddRange(obj.GetComponentsInChildren<Image>());
        return graphics.Where(x => x.color.a > 0f).ToList();
    }
    
    protected override void OnEnable()
    {
        base.OnEnable();
        _isCrossFading = false;
        // Each time the panel is enabled, highlighting returns to the first top-level item and the
        // controls reload from saved settings.
        _topLevelMenuButtonGroup.UpdateSelected(0);

        var saveDataGameSettings = SaveDataManager.Instance.GetGameSettings();
        SetRoundLengthValues(saveDataGameSettings.numberOfRounds);
        SetInputTimeValues(_dubInputTime, saveDataGameSettings.enterRiffTime, RtConstants.MIN_DUB_INPUT_TIME, RtConstants.MAX_DUB_INPUT_TIME);
        SetInputTimeValues(_voteTime, saveDataGameSettings.voteTime, RtConstants.MIN_VOTE_TIME, RtConstants.MAX_VOTE_TIME);
        
        // Inverted: the toggle is on when client management is disallowed, and
        // StartFromAppOnlyValueChanged inverts it back.
        _startFromAppOnlyToggle.SetValue(!saveDataGameSettings.allowClientManagement);
        _badWordFilterToggle.SetValue(saveDataGameSettings.badWordFilter);
        _hideRoomCodeToggle.SetValue(saveDataGameSettings.hideRoomCode);
        _kickInactiveAudience.SetValue(saveDataGameSettings.kickInactiveAudienceMembers);
        _allowAudience.SetValue(saveDataGameSettings.allowAudience);
        
        _requireTwitchLogin.SetValue(saveDataGameSettings.requireTwitchLogin);
    }

    public void BackFromSubMenu()
    {                                
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        ShowTopLevelMenu();
    }
    
    public void ShowTopLevelMenu(bool crossfade = true)
    {
        _inSubMenu = false;
        // The open path fades the top level in from nothing and skips the _isCrossFading guard.
        if (!crossfade)
        {
            StartCoroutine(FadeOnTopLevelMenu()); 
            return;
        }
        
        if (_isCrossFading)
            return;

        // Returns from whichever submenu is active; if the advanced menu is inactive, the
        // audio/video menu is faded out.
        if (_advancedUi.activeSelf)
        {
            StartCoroutine(CrossFadeToTopLevel(_advancedUi, _advancedMenuButtonGroup, _advancedMenuGraphics));
            return;
        }

        StartCoroutine(CrossFadeToTopLevel(_audioVideoUi, _audioVideoSettingsMenuGroup, _audioVideoGraphics));
    }

    private IEnumerator FadeOnTopLevelMenu()
    {
        _isCrossFading = true;
        // Buttons stay disabled until the fade finishes, so the half-visible menu does not take
        // input.
        _topLevelMenuButtonGroup.enabled = false;
        _topLevelMenuUi.SetActive(true);
        _audioVideoUi.SetActive(false);
        _advancedUi.SetActive(false);
        
        float elapsed = 0f;
        while (elapsed <= _enterExitFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;
            _topLevelGraphics.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / _enterExitFadeTime));
            yield return null;
        }

        _topLevelMenuButtonGroup.enabled = true;
        _isCrossFading = false;
        _canHide = true;
    }
    
    private IEnumerator FadeOffTopLevelMenu()
    {
        _isCrossFading = true;
        _topLevelMenuButtonGroup.enabled = false;
        // Submenus are hidden so that only the top level fades out.
        _topLevelMenuUi.SetActive(true);
        _audioVideoUi.SetActive(false);
        _advancedUi.SetActive(false);
        
        float elapsed = 0f;
        while (elapsed <= _enterExitFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;
            _topLevelGraphics.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / _enterExitFadeTime));
            yield return null;
        }
        _isCrossFading = false;

        // When the close transition finishes, it calls CloseTransitionComplete.
        _uiElements.SetActive(false);
        Singleton<GameSettingsPanelTransition>.Instance.Close(CloseTransitionComplete);
    }

    private IEnumerator CrossFadeToTopLevel(GameObject subMenuUi, MenuButtonGroup subMenuButtons, List<Graphic> subMenuGraphics)
    {
        _isCrossFading = true;
        // Both menus stay active during the fade; the submenu is deactivated at the end. Halfway
        // through, at 0.1 of 0.2 s, both sit at 0.5 alpha.
        _topLevelGraphics.SetAlpha(0f);
        subMenuButtons.enabled = false;
        _topLevelMenuButtonGroup.enabled = false;
        _topLevelMenuUi.SetActive(true);
        subMenuUi.SetActive(true);
        
        float elapsed = 0f;

        while (elapsed <= _crossFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;
            _topLevelGraphics.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / _crossFadeTime));
            subMenuGraphics.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / _crossFadeTime));
            yield return null;
        }
        _topLevelMenuButtonGroup.enabled = true;
        subMenuUi.SetActive(false);
        _isCrossFading = false;
    }

    public void ShowAdvancedMenu()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        _inSubMenu = true;
        // Each visit starts highlighting on the submenu's first item.
        _advancedMenuButtonGroup.UpdateSelected(0);
        StartCoroutine(CrossFadeToAdvancedMenu());
    }

    private IEnumerator CrossFadeToAdvancedMenu()
    {
        _isCrossFading = true;
        _audioVideoGraphics.SetAlpha(0f);
        _advancedMenuButtonGroup.enabled = false;
        _topLevelMenuButtonGroup.enabled = false;
        _topLevelMenuUi.SetActive(true);
        _advancedUi.SetActive(true);

        float elapsed = 0f;

        while (elapsed <= _crossFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;
            _advancedMenuGraphics.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / _crossFadeTime));
            _topLevelGraphics.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / _crossFadeTime));
            yield return null;
        }

        _advancedMenuButtonGroup.enabled = true;
        // The top level is deactivated once the fade ends, so only the submenu stays on screen.
        _topLevelMenuUi.SetActive(false);
        _isCrossFading = false;
    }

    public void ShowAudioVideoMenu()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        _inSubMenu = true;
        _audioVideoSettingsMenuGroup.UpdateSelected(0);
        StartCoroutine(CrossFadeToAudioVideoMenu());
    }

    private IEnumerator CrossFadeToAudioVideoMenu()
    {
        _isCrossFading = true;
        _audioVideoGraphics.SetAlpha(0f);
        _audioVideoSettingsMenuGroup.enabled = false;
        _topLevelMenuButtonGroup.enabled = false;
        _topLevelMenuUi.SetActive(true);
        _audioVideoUi.SetActive(true);

        float elapsed = 0f;

        while (elapsed <= _crossFadeTime)
        {
            elapsed += Time.unscaledDeltaTime;
            _audioVideoGraphics.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / _crossFadeTime));
            _topLevelGraphics.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / _crossFadeTime));
            yield return null;
        }

        _audioVideoSettingsMenuGroup.enabled = true;
        _topLevelMenuUi.SetActive(false);
        _isCrossFading = false;
    }

    private void SetRoundLengthValues(int currentValue)
    {
        // Each option pairs a boxed int with its label; if the saved value is outside
        // MIN_ROUNDS..MAX_ROUNDS, index 0 is selected.
        List<(object, string)> options = new List<(object, string)>();
        int currentValueIndex = 0;
        for (int i = RtConstants.MIN_ROUNDS; i <= RtConstants.MAX_ROUNDS; i++)
        {
            options.Add(new(i, i.ToString()));
            if (currentValue == i)
                currentValueIndex = options.Count - 1;

        }
        _roundLength.SetOptions(options, currentValueIndex);
    }
    
    private void SetInputTimeValues(MenuOptionMultiSelect option, int currentValue, int min, int max, int increments = 15)
    {
        List<(object, string)> options = new List<(object, string)>();

        int currentValueIndex = 0;
        // Example: min 30, max 90 and a step of 15 give 30, 45, 60, 75 and 90; a saved 50 matches
        // none of them, so the first option is selected.
        for (int i = min; i <= max; i += increments)
        {
            options.Add(new(i, i.ToString()));
            if (currentValue == i)
                currentValueIndex = options.Count - 1;

        }
        option.SetOptions(options, currentValueIndex);
    }
    
    public void Open()
    {
        // The panel object is activated with its UI hidden, so only the transition shows until
        // OpenTransitionComplete.
        _uiElements.SetActive(false);
        gameObject.SetActive(true);
        Singleton<GameSettingsPanelTransition>.Instance.Open(OpenTransitionComplete);
    }

    public void Close()
    {
        // The fade-out runs while the settings are saved immediately; clearing _canHide blocks
        // further back input.
        StartCoroutine(FadeOffTopLevelMenu());
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        SaveDataManager.Instance.Save();
        _canHide = false;
    }

    private void OpenTransitionComplete()
    {
        _uiElements.SetActive(true);
        ShowTopLevelMenu(false);
        FilmGrainAnimation.Instance.Show();
    }

    private void CloseTransitionComplete()
    {
        // Deactivation happens only after LocalPlayWebMenu has been told the panel closed.
        Singleton<LocalPlayWebMenu>.Instance.SettingsPanelClosed();
        gameObject.SetActive(false);
    }

    private void Update()
    {
        // Back input counts only after the top level has faded in and while no fade is running.
        if (_canHide && !_isCrossFading && InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.MenuBack))
        {
            
            if (_inSubMenu)
            {
                BackFromSubMenu();
            }
            else
            {
                Close();
            }
            
        }
    }

    private void AllowAudienceValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().allowAudience = value;
    }

    private void RequireTwitchLoginValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().requireTwitchLogin = value;
    }

    private void KickInactiveAudienceValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().kickInactiveAudienceMembers = value;
    }

    private void StartFromAppOnlyValueChanged(bool value)
    {
        // Stores the inverse, matching how OnEnable loads this toggle.
        SaveDataManager.Instance.GetGameSettings().allowClientManagement = !value;
    }
    
    private void BadWordFilterValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().badWordFilter = value;
    }

    private void HideRoomCodeValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().hideRoomCode = value;
    }

    private void RoundLengthValueChanged(object value)
    {
        // The value is the boxed int from the options built in SetRoundLengthValues, so the cast
        // matches.
        SaveDataManager.Instance.GetGameSettings().numberOfRounds = (int)value;
    }

    private void EnterDubTimeValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().enterRiffTime = (int)value;
    }
    
    private void VoteTimeValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().voteTime = (int)value;
    }
    
}
