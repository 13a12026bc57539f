/*
 * Runs the in-game pause screen as a singleton that shows a phone-style menu and switches between
 * its submenus (options, voice chat, kick player, kick remote viewer, quit confirm) with
 * cross-fading coroutines. Input from LateUpdate, or a call to the static CheckPause, goes to
 * TogglePause, which calls Pause or Unpause. Unpause only finishes in OnUnpauseAnimationComplete,
 * once the phone's close animation calls back. When CanChangeTimescale holds, Pause sets
 * Time.timeScale to 0 and pauses playing video and audio, recording them in lists that the unpause
 * callback resumes and clears. The submenu routines share _optionsMenuOpen, _pauseMenuGroup and
 * _phoneZoomRect, and every coroutine here uses unscaled time so it still runs while time is
 * stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Photon.Pun;
using TMPro;

public class LocalPlayWebPauseGame : MonoBehaviour
{
    /// <summary>
    /// Invoked first in Pause, before any pause state, overlay or media changes.
    /// </summary>
    public delegate void OnPause();
    public static OnPause onPause;

    /// <summary>
    /// Invoked in OnUnpauseAnimationComplete after the time scale is restored and the pause UI is
    /// hidden, but before paused media is resumed.
    /// </summary>
    public delegate void OnUnpause();
    public static OnUnpause onUnpause;

    /// <summary>
    /// While true, CheckPause calls made with fromBackground set do nothing; Reset clears it.
    /// </summary>
    public static bool IGNORE_BACKGROUND_PAUSE = false;
    /// <summary>
    /// Set by the first instance to run Awake, and cleared in OnDestroy only by that same instance.
    /// </summary>
    static LocalPlayWebPauseGame _instance;

    /// <summary>
    /// Overlay alpha while paused: FadeOnOverlay fades from 0 to this, and Pause without animation
    /// sets it directly.
    /// </summary>
    public const float BLACK_OVERLAY_MAX_ALPHA = 0.85f;

    [SerializeField]
    private GameObject _pauseUi;

    [SerializeField]
    private OptionsMenu _optionsMenu;

    [SerializeField]
    private MenuButtonGroup _pauseMenuGroup;

    [SerializeField]
    private GameObject _menuUi;

    [SerializeField]
    private KickPlayerRemoteVsPlayerPanel _kickPlayerRemoteVsPlayerPanel;

    [SerializeField]
    private RectTransform _phoneRect;

    [SerializeField]
    private AnimationCurve _optionsMenuAnimationCurve;

    [SerializeField]
    private PausePhone _phone;

    [SerializeField]
    private Image _blackOverlay;

    [SerializeField]
    private TMP_Text _pauseHeaderText;

    [SerializeField]
    [Header("Kick Player")]
    private GameObject _kickPlayerUi;

    [SerializeField]
    private GameObject _kickPlayerConfirmUi;

    [SerializeField]
    private KickPlayerPanel _kickPlayerPanel;

    [SerializeField]
    private MenuButtonGroup _kickPlayerMenuGroup;

    [SerializeField]
    private MenuButtonGroup _kickPlayerConfirmMenuGroup;

    [SerializeField]
    [Header("Kick Remote Viewer")]

    private GameObject _kickRemoteViewerUi;

    [SerializeField]
    private GameObject _kickRemoteViewerConfirmUi;

    [SerializeField]
    private KickRemoteViewerPanel _kickRemoteViewerPanel;

    [SerializeField]
    private MenuButtonGroup _kickRemoteViewerMenuGroup;

    [SerializeField]
    private MenuButtonGroup _kickRemoteViewerConfirmMenuGroup;

    [SerializeField]
    [Header("Remote Play Kick Player")]
    private RectTransform _menuButtonHolder;

    [SerializeField]
    private RectTransform _kickPlayerButton;

    [SerializeField]
    private RectTransform _quitButton;

    [SerializeField]
    [Header("Quit Confirm")]
    private GameObject _quitConfirmUi;

    [SerializeField]
    private MenuButtonGroup _quitConfirmMenuGroup;

    [Header("Top Level Buttons")]
    [SerializeField]
    private RectTransform _topLeveKickPlayerButtonRect;

    [SerializeField]
    private RectTransform _topLevelQuitButtonRect;

    /// <summary>
    /// Length in unscaled seconds of every phone zoom and submenu cross-fade; Awake also hands it
    /// to the options menu.
    /// </summary>
    const float _optionsOpenTime = 0.4f;
    /// <summary>
    /// Phone scale while a submenu is open; the zoom routines animate between 1 and this.
    /// </summary>
    const float _ticketMaxScale = 1.51f;

    /// <summary>
    /// Optional. When set, TogglePause refuses to pause while CanPause returns false; unpausing is
    /// never checked.
    /// </summary>
    ICanPauseChecker _iCanPauseChecker;

    private bool _cursorWasVisible;
    /// <summary>
    /// True once a submenu open routine has finished. LateUpdate only lets Pause or Back close a
    /// kick or quit panel while this is true, so presses made mid-animation are ignored.
    /// </summary>
    bool _optionsMenuOpen = false;
    bool _paused = false;
    /// <summary>
    /// Records whether the wait music was already playing at pause, so unpausing either restores it
    /// at full volume or stops the copy that Pause started.
    /// </summary>
    bool _holdMusicAlreadyPlaying;
    /// <summary>
    /// Video wrappers registered through AddVideoPlayer; Pause checks each one for playback.
    /// </summary>
    List<IVideoPlayerWrapper> _currentVideoPlayers = new List<IVideoPlayerWrapper>();

    /// <summary>
    /// These three lists hold what Pause actually paused; OnUnpauseAnimationComplete resumes their
    /// entries and then clears them.
    /// </summary>
    private List<IVideoPlayerWrapper> _pausedVideoPlayers = new List<IVideoPlayerWrapper>();
    private List<VideoPlayer> _pausedOriginalVideoPlayers = new List<VideoPlayer>();
    private List<AudioSource> _pausedAudioSources = new List<AudioSource>();

    /// <summary>
    /// Each list is collected once in Awake from one panel, so that whole panel can be faded with a
    /// single SetAlpha call.
    /// </summary>
    List<Graphic> _menuGraphics;
    List<Graphic> _kickPlayerGraphics;
    List<Graphic> _kickPlayerConfirmGraphics;
    List<Graphic> _quitConfirmGraphics;
    List<Graphic> _kickPlayerRemoteVsPlayerGraphics;
    List<Graphic> _kickRemoteViewerGraphics;
    List<Graphic> _kickRemoteViewerConfirmGraphics;
    RectTransform _phoneZoomRect;
    /// <summary>
    /// Cleared when LateUpdate or UnPauseSelected toggles the pause, and set again when the phone's
    /// open or close animation completes, so a second toggle can't start while the phone is moving.
    /// </summary>
    bool _canTogglePause = true;

    const float _spamOpenVoiceChatTimeoutAmount = 0.3f;

    /// <summary>
    /// Counts down in unscaled seconds in LateUpdate. The voice-chat shortcut and
    /// SkipBackFromVoiceChatToGame are ignored while it is positive; transitions set it to 5 as a
    /// lock and shorten it once they end.
    /// </summary>
    float _spamOpenVoiceChatTimeout;

    /// <summary>
    /// Remembers whether the kick flow went through the remote-vs-player chooser, which decides
    /// where Back from the kick player list returns to.
    /// </summary>
    bool _showedKickPlayerVsRemotePanel;

    /// <summary>
    /// CanChangeTimescale as it was at pause time. Unpause uses this stored value rather than the
    /// current one, so media is resumed only when Pause really paused it.
    /// </summary>
    bool _resetTimeScaleOnUnpause;

    /// <summary>
    /// The quit button's first observed y position, captured once so that moving the button up for
    /// non-hosts can be undone for hosts.
    /// </summary>
    float? _originaQuitPosition = null;

    /// <summary>
    /// Pauses without animation at the request of other code. It returns false and does nothing if
    /// there is no active instance, the game is already paused, Photon is not connected, a
    /// background request arrives while IGNORE_BACKGROUND_PAUSE is set, an invite is being sent, or
    /// time can't be stopped. Otherwise it returns TogglePause's result, which can still be false
    /// if the pause checker refuses.
    /// </summary>
    public static bool CheckPause(bool fromBackground = true)
    {
        if (_instance == null || _instance.IsPaused() || !_instance.gameObject.activeInHierarchy || !Photon.Pun.PhotonNetwork.IsConnected)
            return false;

        if (fromBackground && IGNORE_BACKGROUND_PAUSE)
            return false;

        if (MatchMakingManager.Instance.IsSendingInvite())
            return false;

        if (!_instance.CanChangeTimescale())
            return false;

        return _instance.TogglePause(false);
    }

    public static LocalPlayWebPauseGame Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// A duplicate destroys only this component and leaves its GameObject in place.
    /// </summary>
    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this);
            return;
        }

        _instance = this;

        _menuGraphics = Utils.GetAlphaChangingGraphics(_menuUi);
        _kickPlayerGraphics = Utils.GetAlphaChangingGraphics(_kickPlayerUi);
        _quitConfirmGraphics = Utils.GetAlphaChangingGraphics(_quitConfirmUi);
        _kickPlayerRemoteVsPlayerGraphics = Utils.GetAlphaChangingGraphics(_kickPlayerRemoteVsPlayerPanel.gameObject);
        _kickPlayerConfirmGraphics = Utils.GetAlphaChangingGraphics(_kickPlayerConfirmUi);
        _kickRemoteViewerGraphics = Utils.GetAlphaChangingGraphics(_kickRemoteViewerUi);
        _kickRemoteViewerConfirmGraphics = Utils.GetAlphaChangingGraphics(_kickRemoteViewerConfirmUi);

        _optionsMenu.SetEnterExitCrossFadeTime(_optionsOpenTime);

        _phoneZoomRect = _phoneRect;

        // Keeps the dark overlay from swallowing clicks that are meant for the menu buttons.
        _blackOverlay.raycastTarget = false;
    }

    /// <summary>
    /// Forces the unpaused, hidden state immediately, without the phone animation or the unpause
    /// callbacks. The kick button is shown to the host, or when no GameDataHelper exists, and
    /// StoreButtons then refreshes the menu group so it reflects that visibility.
    /// </summary>
    public void Reset()
    {
        Time.timeScale = 1f;
        _optionsMenuOpen = false;
        _paused = false;
        _pauseUi.gameObject.SetActive(false);
        _optionsMenu.gameObject.SetActive(false);
        _kickPlayerUi.gameObject.SetActive(false);
        _kickPlayerRemoteVsPlayerPanel.gameObject.SetActive(false);
        _kickRemoteViewerUi.gameObject.SetActive(false);
        _quitConfirmUi.gameObject.SetActive(false);
        gameObject.SetActive(true);

        IGNORE_BACKGROUND_PAUSE = false;

        if(GameDataHelper.Instance == null || GameDataHelper.Instance.IsHost())
        {
            _kickPlayerButton.gameObject.SetActive(true);
        }
        else
        {
            _kickPlayerButton.gameObject.SetActive(false);
        }

        _pauseMenuGroup.StoreButtons(true);
    }

    private void OnDestroy()
    {
        if (_instance != null && _instance == this)
        {
            _instance = null;
        }
    }

    public void SetPauseChecker(ICanPauseChecker canPauseChecker)
    {
        _iCanPauseChecker = canPauseChecker;
    }

    /// <summary>
    /// Pause, or Back while paused, closes the innermost open panel first: a remote-viewer kick
    /// confirm, then a player kick confirm, then the chooser, the remote viewer list, the kick list
    /// and the quit confirm. Only when none of these is open does it toggle the pause. Nothing
    /// happens while the options menu is active, because it handles its own input.
    /// </summary>
    void LateUpdate()
    {
        _spamOpenVoiceChatTimeout -= Time.unscaledDeltaTime;


        if(InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.Pause) || (_paused && InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.MenuBack)))
        {
            if (!_optionsMenu.gameObject.activeSelf)
            {
                if (_kickRemoteViewerConfirmMenuGroup.gameObject.activeInHierarchy && _kickRemoteViewerConfirmMenuGroup.enabled)
                {
                    _kickRemoteViewerPanel.AreYouSureNo();
                }
                else if (_kickPlayerConfirmMenuGroup.gameObject.activeInHierarchy && _kickPlayerConfirmMenuGroup.enabled)
                {
                    _kickPlayerPanel.AreYouSureNo();
                }
                else if (_kickPlayerRemoteVsPlayerPanel.gameObject.activeSelf)
                {
                    if(_optionsMenuOpen)
                    {
                        CloseKickPlayerVsRemotePanel();
                    }
                }
                else if (_kickRemoteViewerUi.activeSelf)
                {
                    if(_optionsMenuOpen)
                    {
                        CloseKickRemoteViewerMenu();
                    }
                    
                }
                else if (_kickPlayerUi.activeSelf)
                {
                    if (_optionsMenuOpen)
                    {
                        CloseKickPlayerMenu();
                    }
                }
                else if (_quitConfirmUi.activeSelf)
                {
                    if (_optionsMenuOpen)
                    {
                        CancelQuit();
                    }
                }
                else if (_canTogglePause)
                {
                    // TogglePause returns true for both pausing and unpausing, so the flag is
                    // cleared either way until the open or close animation callback sets it again.
                    // If the checker refuses to pause, the flag stays true.
                    var pausedNow = TogglePause();
                    _canTogglePause = !pausedNow;
                }
            }
        }

        // The voice-chat shortcut works only while unpaused, after the timeout has run out, and
        // only when this session is a host with streaming clients or a remote client.
        if(!_paused && _spamOpenVoiceChatTimeout <= 0f && InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.ViewVoiceChatOptions) && GameDataHelper.Instance != null)
        {
            if (GameDataHelper.Instance.IsHostWithStreamingClients() || GameDataHelper.Instance.IsRemoteClient())
            {
                if (!_optionsMenu.gameObject.activeSelf)
                {
                    SkipToVoiceChat();
                }
            }
        }
    }

    /// <summary>
    /// Sets _paused directly, which bypasses TogglePause and its checker, and then pauses with
    /// animation. The 5-second timeout locks the shortcut until
    /// SkipToVoiceChatOpenAnimationComplete shortens it to 0.3 seconds. The voice-chat setup runs
    /// now and again when the phone's open animation completes.
    /// </summary>
    void SkipToVoiceChat()
    {
        _spamOpenVoiceChatTimeout = 5f;

        _paused = true;

        Pause();

        _phone.SetOnOpenAnimationComplete(SkipToVoiceChatOpenAnimationComplete);

        SkipToVoiceSetup();
    }


    /// <summary>
    /// StartCoroutine runs OpenNewOptionsMenu up to its first yield, and that part re-activates
    /// _menuUi, so hiding the top menu has to come after the call.
    /// </summary>
    void SkipToVoiceSetup()
    {
        OpenOptionsMenu(false);
        _optionsMenu.SkipToVoiceChatManager();
        _menuUi.gameObject.SetActive(false);
    }

    /// <summary>
    /// Repeats the setup once the phone is open, enables the voice chat menu, and then drops the
    /// lock to a short delay so an immediate extra press is still ignored.
    /// </summary>
    void SkipToVoiceChatOpenAnimationComplete()
    {
        SkipToVoiceSetup();
        _optionsMenu.EnableVoiceChatMenu();

        _spamOpenVoiceChatTimeout = _spamOpenVoiceChatTimeoutAmount;

    }

    /// <summary>
    /// Ignored while the timeout is positive, so repeated presses during a voice-chat transition
    /// can't start more than one close.
    /// </summary>
    public void SkipBackFromVoiceChatToGame()
    {
        if(_spamOpenVoiceChatTimeout > 0f)
        {
            return;
        }

        StartCoroutine(SkipBackFromVoiceChatToGameRoutine());
    }

    /// <summary>
    /// The lock stays at 5 seconds while the options menu closes without showing the top menu
    /// again. TogglePause then unpauses, since _paused is still true, and the shortcut stays
    /// blocked for another 0.6 seconds.
    /// </summary>
    IEnumerator SkipBackFromVoiceChatToGameRoutine()
    {

        _spamOpenVoiceChatTimeout = 5f;

        yield return StartCoroutine(CloseNewOptionsMenuRoutine(false));
        TogglePause();

        _spamOpenVoiceChatTimeout = 0.6f;

    }

    /// <summary>
    /// The chooser appears only when random matchmaking is allowed, the room is visible and the
    /// host has streaming clients; otherwise the kick list opens directly. The flag records which
    /// path was taken, for Back navigation.
    /// </summary>
    public void KickPlayerOptionSelectedFromMenu()
    {
        if(RtConstants.AllowRandomMatchmaking() && PhotonNetwork.CurrentRoom.IsVisible && GameDataHelper.Instance.IsHostWithStreamingClients())
        {
            _showedKickPlayerVsRemotePanel = true;
            OpenKickPlayerVsRemotePanel();
        }
        else
        {
            _showedKickPlayerVsRemotePanel = false;
            OpenKickPlayerMenu();
        }
    }

    /// <summary>
    /// The chooser starts fully transparent and cross-fades in over the top menu, which is the
    /// default closing panel, while the phone zooms in.
    /// </summary>
    public void OpenKickPlayerVsRemotePanel()
    {
        _kickPlayerRemoteVsPlayerPanel.gameObject.SetActive(true);
        _kickPlayerRemoteVsPlayerGraphics.SetAlpha(0f);
        StartCoroutine(OpenOptionsMenuRoutine(_kickPlayerRemoteVsPlayerPanel.gameObject, _kickPlayerRemoteVsPlayerPanel.GetMenuButtonGroup(), _kickPlayerRemoteVsPlayerGraphics, true));
    }

    public void CloseKickPlayerVsRemotePanel()
    {
        StartCoroutine(CloseOptionsMenuRoutine(_kickPlayerRemoteVsPlayerPanel.gameObject, _kickPlayerRemoteVsPlayerPanel.GetMenuButtonGroup(), _kickPlayerRemoteVsPlayerGraphics));
    }

    /// <summary>
    /// The remote viewer list replaces the chooser without a zoom, since the phone is already
    /// zoomed from opening the chooser.
    /// </summary>
    public void OpenKickRemoteViewerMenu()
    {
        _kickRemoteViewerUi.SetActive(true);
        _kickRemoteViewerGraphics.SetAlpha(0f);
        _kickRemoteViewerPanel.Reset();
        StartCoroutine(OpenOptionsMenuRoutine(_kickRemoteViewerUi, _kickRemoteViewerMenuGroup, _kickRemoteViewerGraphics, false, _kickPlayerRemoteVsPlayerPanel.gameObject, _kickPlayerRemoteVsPlayerPanel.GetMenuButtonGroup(), _kickPlayerRemoteVsPlayerGraphics));
    }

    /// <summary>
    /// Reached through the chooser, the list cross-fades from the chooser without zooming again;
    /// otherwise it fades in over the top menu and zooms the phone.
    /// </summary>
    public void OpenKickPlayerMenu()
    {
        _kickPlayerUi.SetActive(true);
        _kickPlayerGraphics.SetAlpha(0f);
        _kickPlayerPanel.Reset(LocalPlayWebGameManager.Instance.GetPlayersCanKick());

        GameObject oldMenu = null;
        MenuButtonGroup oldMenuButtonGroup = null;
        List<Graphic> oldGraphics = null;
        bool adjustSize = true;

        if(_showedKickPlayerVsRemotePanel)
        {
            adjustSize = false;
            oldMenu = _kickPlayerRemoteVsPlayerPanel.gameObject;
            oldMenuButtonGroup = _kickPlayerRemoteVsPlayerPanel.GetMenuButtonGroup();
            oldGraphics = _kickPlayerRemoteVsPlayerGraphics;
        }

        StartCoroutine(OpenOptionsMenuRoutine(_kickPlayerUi, _kickPlayerMenuGroup, _kickPlayerGraphics, adjustSize, oldMenu, oldMenuButtonGroup, oldGraphics));
    }

    public void CloseKickPlayerMenu()
    {
        CloseKickPlayerMenu(false);
    }

    public void CloseKickRemoteViewerMenu()
    {
        CloseKickRemoteViewerMenu(false);
    }

    /// <summary>
    /// With resetMenu, the top menu gets its first button selected, the confirm panel fades out and
    /// the phone zooms back to scale 1. Without it, the view cross-fades back to the chooser and
    /// keeps the zoom.
    /// </summary>
    public void CloseKickRemoteViewerMenu(bool resetMenu)
    {
        if(resetMenu)
        {
            _pauseMenuGroup.UpdateSelected(0);
            StartCoroutine(CloseOptionsMenuRoutine(_kickRemoteViewerUi, _kickRemoteViewerConfirmMenuGroup, _kickRemoteViewerConfirmGraphics, true));
        }
        else
        {
            StartCoroutine(OpenOptionsMenuRoutine(_kickPlayerRemoteVsPlayerPanel.gameObject, _kickPlayerRemoteVsPlayerPanel.GetMenuButtonGroup(), _kickPlayerRemoteVsPlayerGraphics, false, _kickRemoteViewerUi, _kickRemoteViewerMenuGroup, _kickRemoteViewerGraphics));

        }
    }


    /// <summary>
    /// With resetMenu set, the view returns to the top menu and zooms out whichever path was taken.
    /// Otherwise Back returns to the chooser if it was shown, or else to the top menu with a
    /// zoom-out.
    /// </summary>
    public void CloseKickPlayerMenu(bool resetMenu)
    {
        if(_showedKickPlayerVsRemotePanel && !resetMenu)
        {
            StartCoroutine(OpenOptionsMenuRoutine(_kickPlayerRemoteVsPlayerPanel.gameObject, _kickPlayerRemoteVsPlayerPanel.GetMenuButtonGroup(), _kickPlayerRemoteVsPlayerGraphics, false, _kickPlayerUi, _kickPlayerMenuGroup, _kickPlayerGraphics));
        }
        else if (resetMenu)
        {
            _pauseMenuGroup.UpdateSelected(0);
            StartCoroutine(CloseOptionsMenuRoutine(_kickPlayerUi, _kickPlayerConfirmMenuGroup, _kickPlayerConfirmGraphics, true));
        }
        else
        {
            StartCoroutine(CloseOptionsMenuRoutine(_kickPlayerUi, _kickPlayerMenuGroup, _kickPlayerGraphics, true));
        }
    }

    /// <summary>
    /// The quit confirm fades in over the top menu without changing the phone's zoom.
    /// </summary>
    public void QuitSelected()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        StartCoroutine(OpenOptionsMenuRoutine(_quitConfirmUi, _quitConfirmMenuGroup, _quitConfirmGraphics, false));
    }

    public void CancelQuit()
    {
        StartCoroutine(CloseOptionsMenuRoutine(_quitConfirmUi, _quitConfirmMenuGroup, _quitConfirmGraphics, false));
    }

    /// <summary>
    /// The overlay fades out while the phone closes, and the return to the menu happens only in the
    /// phone's close callback.
    /// </summary>
    public void EndGame()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        _phone.Close(QuitAndReturnToMenu);
        FadeOffOverlay();
    }

    /// <summary>
    /// Leaves the current Photon room if there is one. The time scale is restored before returning
    /// because Pause may have set it to 0.
    /// </summary>
    void QuitAndReturnToMenu()
    {
        if(PhotonNetwork.CurrentRoom != null)
        {
            MatchMakingManager.QuitFromGame(PhotonNetwork.CurrentRoom.Name);
        }

        MatchMakingManager.Instance.ReturningToMenuFromPauseQuit();

        Time.timeScale = 1f;

        LocalPlayWebGameManager.Instance.ReturnToMenu();
    }

    /// <summary>
    /// Used by the menu's resume button. It is ignored when the game is not paused or while the
    /// phone is still animating.
    /// </summary>
    public void UnPauseSelected()
    {
        if (!_paused)
            return;

        if (!_canTogglePause)
            return;

        _canTogglePause = false;

        TogglePause();

        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
    }

    /// <summary>
    /// The checker is consulted only when pausing. The method returns false only when the checker
    /// refuses; in every other case it flips _paused and returns true. playAnimation affects
    /// pausing only.
    /// </summary>
    public bool TogglePause(bool playAnimation = true)
    {
        if (_iCanPauseChecker != null && !_paused && !_iCanPauseChecker.CanPause())
            return false;

        _paused = !_paused;

        if (_paused)
            Pause(playAnimation);
        else
            Unpause();

        return true;
    }

    /// <summary>
    /// Time may be stopped when no GameDataHelper exists or when the host has no streaming clients;
    /// otherwise the game keeps running behind the menu.
    /// </summary>
    public bool CanChangeTimescale()
    {
        return GameDataHelper.Instance == null || GameDataHelper.Instance.IsHostWithNoStreamingClients();
    }

    /// <summary>
    /// Fades linearly on unscaled time. The last step can push elapsed / time past 1, and
    /// Mathf.Lerp clamps it, so the fade always ends exactly on endAlpha. For example, with time
    /// 0.5 and 0.2-second frames the ratios are 0.4, 0.8 and then 1.2, which is clamped to 1.
    /// </summary>
    IEnumerator FadeBlackOverlay(float startAlpha, float endAlpha, float time = 0.5f)
    {
        float elapsed = 0f;
        while (elapsed <= time)
        {
            elapsed += Time.unscaledDeltaTime;
            _blackOverlay.SetAlpha(Mathf.Lerp(startAlpha, endAlpha, elapsed / time));
            yield return null;
        }
    }

    void FadeOnOverlay()
    {
        StartCoroutine(FadeBlackOverlay(0f, BLACK_OVERLAY_MAX_ALPHA));
    }

    void FadeOffOverlay()
    {
        StartCoroutine(FadeBlackOverlay(BLACK_OVERLAY_MAX_ALPHA, 0f));
    }

    /// <summary>
    /// The cursor's visibility is saved so that OnUnpauseAnimationComplete can restore it. The
    /// header text and the time-scale decision both follow CanChangeTimescale.
    /// </summary>
    public void Pause(bool playAnimation = true)
    {
        onPause?.Invoke();

        _cursorWasVisible = Cursor.visible;

        if(playAnimation)
            FadeOnOverlay();
        else
            _blackOverlay.SetAlpha(BLACK_OVERLAY_MAX_ALPHA);

        _pauseHeaderText.text = CanChangeTimescale() ? "PAUSADO" : "OPCIONES";

        ScreenDimmingManager.Instance.AllowSleep();

        _resetTimeScaleOnUnpause = CanChangeTimescale();

        if (CanChangeTimescale())
        {
            // Instance IDs of the audio sources that belong to paused videos and to the wait
            // music. The general audio sweep below skips them, so video audio stays tied to its
            // video and the wait music keeps playing.
            HashSet<int> exceptionAudioSources = new HashSet<int>();

            _pausedVideoPlayers.Clear();

            for (int i = 0; i < _currentVideoPlayers.Count; i++)
            {
                if (_currentVideoPlayers[i].IsPlaying())
                {
                    _currentVideoPlayers[i].Pause();
                    _pausedVideoPlayers.Add(_currentVideoPlayers[i]);

                    var audioSrc = _currentVideoPlayers[i].GetAudioSource();

                    if(audioSrc != null)
                    {
                        exceptionAudioSources.Add(audioSrc.GetInstanceID());
                    }
                }
            }

            _pausedOriginalVideoPlayers.Clear();

            // Also catches plain VideoPlayer components that were never registered as wrappers,
            // pausing only those that are playing and not already paused.
            var vids = FindObjectsOfType<VideoPlayer>();
            for (int i = 0; i < vids.Length; i++)
            {
                if (vids[i].isPlaying && !vids[i].isPaused)
                {
                    vids[i].Pause();
                    _pausedOriginalVideoPlayers.Add(vids[i]);

                    var audioSrc = vids[i].GetAudioSource();

                    if(audioSrc != null)
                    {
                        exceptionAudioSources.Add(audioSrc.GetInstanceID());
                    }
                }
            }

            // Wait music that is already playing is excluded from the sweep. Otherwise it is
            // started only after the sweep, so the sweep doesn't pause it again.
            _holdMusicAlreadyPlaying = WaitMusic.Instance.IsPlaying();

            if(_holdMusicAlreadyPlaying)
            {
                exceptionAudioSources.Add(WaitMusic.Instance.GetAudioSource().GetInstanceID());
            }

            var audios = FindObjectsOfType<AudioSource>();
            for (int i = 0; i < audios.Length; i++)
            {
                if (audios[i].isPlaying && !exceptionAudioSources.Contains(audios[i].GetInstanceID()))
                {
                    audios[i].Pause();
                    _pausedAudioSources.Add(audios[i]);
                }
            }

            if(!_holdMusicAlreadyPlaying)
            {
                WaitMusic.Instance.Play();
            }

            // The time scale is stopped last, after every media sweep has finished.
            Time.timeScale = 0f;
        }

        // Always opens on the top menu at full alpha, with the phone unzoomed and the first button
        // selected. The phone's open callback, OnOpenAnimationComplete, re-enables input.
        _pauseUi.gameObject.SetActive(true);
        _menuUi.gameObject.SetActive(true);
        _menuGraphics.SetAlpha(1f);
        _optionsMenu.gameObject.SetActive(false);
        _optionsMenuOpen = false;
        UpdateTopLevelMenuButtonDisplay();
        _pauseMenuGroup.UpdateSelected(0);
        _phoneZoomRect.localScale = Vector3.one;
        _phone.Open(playAnimation, OnOpenAnimationComplete);
    }

    /// <summary>
    /// For non-hosts the kick button is hidden and the quit button moves up into its slot; hosts
    /// get the captured original y back. StoreButtons runs after the visibility change so that
    /// navigation matches what is shown.
    /// </summary>
    void UpdateTopLevelMenuButtonDisplay()
    {
        if(_originaQuitPosition == null)
        {
            _originaQuitPosition = _topLevelQuitButtonRect.anchoredPosition.y;
        }

        if (GameDataHelper.Instance == null || GameDataHelper.Instance.IsHost())
        {
            _topLevelQuitButtonRect.SetYPosition((float)_originaQuitPosition);
            _topLeveKickPlayerButtonRect.gameObject.SetActive(true);
        }
        else
        {
            _topLevelQuitButtonRect.SetYPosition(_topLeveKickPlayerButtonRect.anchoredPosition.y);
            _topLeveKickPlayerButtonRect.gameObject.SetActive(false);
        }

        _pauseMenuGroup.StoreButtons(true);
    }

    void OnOpenAnimationComplete()
    {
        _canTogglePause = true;
        _pauseMenuGroup.enabled = true;
    }

    /// <summary>
    /// Nothing is restored until the phone's close animation calls OnUnpauseAnimationComplete. The
    /// object is made active first because StartCoroutine fails on an inactive GameObject.
    /// </summary>
    public void Unpause()
    {
        gameObject.SetActive(true);
        _phone.Close(OnUnpauseAnimationComplete);
        FadeOffOverlay();
    }

    void OnUnpauseAnimationComplete()
    {
        ScreenDimmingManager.Instance.PreventSleep();

        Cursor.visible = _cursorWasVisible;
        Time.timeScale = 1f;
        _optionsMenu.gameObject.SetActive(false);
        _pauseUi.gameObject.SetActive(false);

        onUnpause?.Invoke();

        // If time wasn't stopped at pause, no media was paused, so resuming it is skipped.
        if (!_resetTimeScaleOnUnpause)
        {
            _canTogglePause = true;
            return;       
        }

        for (int i = 0; i < _pausedVideoPlayers.Count; i++)
        {
            // Each entry is resumed inside its own try, so one failing entry, for example a source
            // destroyed while paused, doesn't stop the others from resuming.
            try
            {
                _pausedVideoPlayers[i].Unpause();
            }
            catch (System.Exception) { }
        }

        _pausedVideoPlayers.Clear();

        for (int i = 0; i < _pausedOriginalVideoPlayers.Count; i++)
        {
            _pausedOriginalVideoPlayers[i].Play();
        }

        _pausedOriginalVideoPlayers.Clear();

        for (int i = 0; i < _pausedAudioSources.Count; i++)
        {
            try
            {
                if (!_pausedAudioSources[i].isPlaying)
                {
                    _pausedAudioSources[i].Play();
                }
                    
            }
            catch (System.Exception) { }
        }

        _pausedAudioSources.Clear();

        // Restores wait music that was already playing at pause, or stops the copy that Pause
        // started.
        if(_holdMusicAlreadyPlaying)
        {
            WaitMusic.Instance.ForcePlayFullVolume();
        }
        else
        {
            WaitMusic.Instance.Stop();
        }

        _canTogglePause = true;
    }

    public bool IsPaused()
    {
        return _paused;
    }

    public bool IsPausedAndShouldWait()
    {
        // True only while paused with time actually stopped.
        return IsPaused() && CanChangeTimescale();
    }

    public List<IVideoPlayerWrapper> GetCurrentVideoPlayers()
    {
        // Returns the live list, so changes made by callers affect what Pause checks.
        return _currentVideoPlayers;
    }

    public void AddVideoPlayer(IVideoPlayerWrapper videoPlayer)
    {
        _currentVideoPlayers.Add(videoPlayer);
    }

    public void RemoveVideoPlayer(IVideoPlayerWrapper videoPlayer)
    {
        _currentVideoPlayers.Remove(videoPlayer);
    }

    public void DisposeVideoPlayers()
    {
        var vp = new List<IVideoPlayerWrapper>(_currentVideoPlayers);//use copy because when they destroy themselves they will remove themselves from this list

        foreach(var p in vp)
        {
            p.Dispose();
        }
    }

    public void OpenOptionsMenu()
    {
        OpenOptionsMenu(true);
    }

    public void OpenOptionsMenu(bool playSfx)
    {
        StartCoroutine(OpenNewOptionsMenu(playSfx));
    }

    /// <summary>
    /// Disables the top menu's input, opens the options menu with CloseOptionsMenu as its close
    /// callback, then zooms the phone from 1 to 1.51 and fades the top menu out over 0.4 unscaled
    /// seconds, both shaped by the curve. The top menu is hidden only after the fade ends.
    /// </summary>
    IEnumerator OpenNewOptionsMenu(bool playSfx)
    {
        if(playSfx)
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);

        _pauseMenuGroup.enabled = false;
        _optionsMenu.Open(CloseOptionsMenu);
        _menuUi.gameObject.SetActive(true);

        var start = Vector3.one;
        var end = new Vector3(_ticketMaxScale, _ticketMaxScale, _ticketMaxScale);

        _phoneZoomRect.localScale = start;

        float elapsed = 0f;
        while (elapsed <= _optionsOpenTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _phoneZoomRect.localScale =  _optionsMenuAnimationCurve.Lerp(start, end, elapsed / _optionsOpenTime);
            _menuGraphics.SetAlpha(_optionsMenuAnimationCurve.Lerp(1f, 0f, elapsed / _optionsOpenTime));
            yield return null;
        }

        _menuUi.gameObject.SetActive(false);

        _optionsMenuOpen = true;

    }

    /// <summary>
    /// A generic cross-fade from one panel to another; each closing argument left null defaults to
    /// the top menu. _optionsMenuOpen stays false and the opening group stays disabled, with its
    /// first button selected, until the fade ends, so input during the animation is ignored.
    /// </summary>
    IEnumerator OpenOptionsMenuRoutine(GameObject openingUi, MenuButtonGroup openingMenu, List<Graphic> openingGraphics, bool adjustScale = true, GameObject closingUi = null, MenuButtonGroup closingMenu = null, List<Graphic> closingGraphics = null)
    {
        if (closingUi == null)
            closingUi = _menuUi;

        if (closingMenu == null)
            closingMenu = _pauseMenuGroup;

        if (closingGraphics == null)
            closingGraphics = _menuGraphics;

        _optionsMenuOpen = false;
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);

        closingMenu.enabled = false;
        closingUi.gameObject.SetActive(true);
        openingUi.SetActive(true);
        openingMenu.enabled = false;
        openingMenu.UpdateSelected(0);


        var start = Vector3.one;
        var end = new Vector3(_ticketMaxScale, _ticketMaxScale, _ticketMaxScale);

        // With adjustScale off, the phone keeps whatever zoom it already has, which is what moves
        // between submenus rely on.
        if (adjustScale)
            _phoneZoomRect.localScale = start;

        float elapsed = 0f;
        while (elapsed <= _optionsOpenTime)
        {
            elapsed += Time.unscaledDeltaTime;

            if (adjustScale)
                _phoneZoomRect.localScale = _optionsMenuAnimationCurve.Lerp(start, end, elapsed / _optionsOpenTime);

            closingGraphics.SetAlpha(_optionsMenuAnimationCurve.Lerp(1f, 0f, elapsed / _optionsOpenTime));
            openingGraphics.SetAlpha(_optionsMenuAnimationCurve.Lerp(0f, 1f, elapsed / _optionsOpenTime));

            yield return null;
        }

        closingUi.SetActive(false);
        openingUi.SetActive(true);

        openingMenu.enabled = true;

        _optionsMenuOpen = true;
    }

    public void CloseOptionsMenu()
    {
        StartCoroutine(CloseNewOptionsMenuRoutine());
    }

    /// <summary>
    /// Reverses OpenNewOptionsMenu: the zoom goes from 1.51 back to 1 and the top menu fades in.
    /// Passing false keeps the top menu hidden, which the voice-chat exit uses when it returns
    /// straight to the game. Settings are saved once the animation ends.
    /// </summary>
    IEnumerator CloseNewOptionsMenuRoutine(bool enableMenuUi = true)
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);

        if (enableMenuUi)
        {
            _menuUi.gameObject.SetActive(true);
        }


        var end = Vector3.one;
        var start = new Vector3(_ticketMaxScale, _ticketMaxScale, _ticketMaxScale);

        float elapsed = 0f;
        while (elapsed <= _optionsOpenTime)
        {
            elapsed += Time.unscaledDeltaTime;

            _phoneZoomRect.localScale = _optionsMenuAnimationCurve.Lerp(start, end, elapsed / _optionsOpenTime);
            _menuGraphics.SetAlpha(_optionsMenuAnimationCurve.Lerp(0f, 1f, elapsed / _optionsOpenTime));
            yield return null;
        }

        _pauseMenuGroup.enabled = true;

        _optionsMenuOpen = false;

        if (enableMenuUi)
        {
            _menuUi.gameObject.SetActive(true);
        }

        SaveDataManager.Instance.Save();
    }

    /// <summary>
    /// Closes a submenu back to the top menu: the phone zooms out when adjustScale is set, the top
    /// menu fades in while the closing panel fades out, and only then does the top group regain
    /// input, the panel get hidden and settings get saved.
    /// </summary>
    IEnumerator CloseOptionsMenuRoutine(GameObject closingUi, MenuButtonGroup closingMenu, List<Graphic> closingGraphics, bool adjustScale = true)
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);

        closingMenu.enabled = false;

        _menuUi.gameObject.SetActive(true);
        closingUi.gameObject.SetActive(true);

        var end = Vector3.one;
        var start = new Vector3(_ticketMaxScale, _ticketMaxScale, _ticketMaxScale);

        float elapsed = 0f;
        while (elapsed <= _optionsOpenTime)
        {
            elapsed += Time.unscaledDeltaTime;

            if (adjustScale)
                _phoneZoomRect.localScale = _optionsMenuAnimationCurve.Lerp(start, end, elapsed / _optionsOpenTime);

            _menuGraphics.SetAlpha(_optionsMenuAnimationCurve.Lerp(0f, 1f, elapsed / _optionsOpenTime));
            closingGraphics.SetAlpha(_optionsMenuAnimationCurve.Lerp(1f, 0f, elapsed / _optionsOpenTime));
            yield return null;
        }

        _pauseMenuGroup.enabled = true;

        _optionsMenuOpen = false;
        _menuUi.gameObject.SetActive(true);
        closingUi.gameObject.SetActive(false);

        SaveDataManager.Instance.Save();
    }

    public void ResetPhonePosition()
    {
        _phone.ResetPhonePosition();
    }
}
