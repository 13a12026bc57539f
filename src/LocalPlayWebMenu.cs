/*
 * Drives the local-play title menu: once shown, it prepares and plays an intro video, then slides
 * the menu panel up and gates button input behind _canTakeInput, open alerts and the
 * MenuButtonGroup's enabled flag. Panels such as options, game mode tapes and join game lower the
 * menu and pass a callback that raises it again. A pending JoinGameRequest, stored from an invite
 * or from matchmaking, turns the raise and start flows into a zoom to the TV that ends in
 * StartGame. StartGame then either loads the game scene or hands the request to the existing game
 * manager and hides the menu.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class LocalPlayWebMenu : Singleton<LocalPlayWebMenu>
{
    /// <summary>
    /// Static, so it survives scene reloads. It is set once the first raise animation finishes, and
    /// JoinGameViaMatchMaking waits for it before joining.
    /// </summary>
    private static bool HAS_LOADED_MENU;
    [SerializeField] private GameObject _uiHolder;
    [SerializeField] private MenuButtonGroup _menuOptions;
    [SerializeField] private GameObject _pressA;
    [SerializeField] private AnimationCurve _menuPanelCurve;
    [SerializeField] private RectTransform _menuPanel;
    [SerializeField] private GameObject _discordButton;
    [SerializeField] private GameObject _quitButton;
    [SerializeField] private GameObject _joinGameButton;
    [SerializeField] private GameObject _achievementButton;
    [SerializeField] private RawImage _videoPlaybackTarget;
    [SerializeField] private XboxUsernameMenuPanel _usernamePanel;
    [SerializeField] private GameObject _updatedOptionsMenuLabel;
    [SerializeField] private GameModeSelection _gameModeSelection;
    private IVideoPlayerWrapper _videoPlayer;
    private AchievementUi _achievementUi;
    private bool _canTakeInput;
    private bool _canSkipIntro = true;
    /// <summary>
    /// Pending room to join. Invites and matchmaking set it, StartGameRoutine uses it, and
    /// ResetRoomToJoin or OpenNewGameLoadout clear it.
    /// </summary>
    private JoinGameRequest _joinGameRequest;
    /// <summary>
    /// Kept per instance, so What's New is checked at most once for each menu object.
    /// </summary>
    private bool _hasCheckedWhatsNew;
    
    public static bool HasLoadedMenu()
    {
        return HAS_LOADED_MENU;
    }

    private void Awake()
    {
        // With a splash present, the menu starts hidden and disabled, and ShowMenuAfterSplash is
        // not started here. With no splash, the show sequence starts at once.
        instance = this;
        if (Splash.Instance == null)
        {
            StartCoroutine(ShowMenuAfterSplash());
        }
        else
        {
            _uiHolder.SetActive(false);
            enabled = false;
            FixAspectRatioCamera.UpdateCanvasScaling();

            if (!MatchMakingManager.MATCHMAKING_DEV_MODE)
            {
                _menuOptions.gameObject.AddComponent<MatchmakingDevMode>();
            }
        }
    }

    private void Start()
    {
        _gameModeSelection.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns early when a player already exists. Otherwise the audio comes from VideoPlayerHolder
    /// and is routed to the SFX mixer group, and Prepare starts so that ShowMenuAfterSplash can
    /// wait on it.
    /// </summary>
    public void SetupVideoPlayer()
    {
        if (_videoPlayer != null)
        {
            return;
        }

        AudioSource videoAudio = VideoPlayerHolder.Instance.GetNewChildHolder();
        videoAudio.outputAudioMixerGroup = AudioManager.Instance.GetSfxMixerGroup();
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(videoAudio.gameObject, "title.mp4", "UiVideo", 1920, 1080, null, VideoAspectRatio.FitInside);
        _videoPlayer.Prepare();
    }

    /// <summary>
    /// Setting _videoPlayer to null also ends SyncIntroVoiceOverClip and the playback-start wait,
    /// and it makes ReturnedToMenuFromGame raise the panel directly.
    /// </summary>
    private void DisposeVideoPlayer()
    {
        if (_videoPlayer == null)
        {
            return;
        }
        
        _videoPlaybackTarget.enabled = false;
        _videoPlayer.Dispose();
        _videoPlayer = null;
    }

    public IEnumerator ShowMenuAfterSplash()
    {
        Debug.Log("User Id: " + SaveDataManager.Instance.GetGameSettings().userId);
        RichPresenceHelper.UpdatePresence();
        
        SetupVideoPlayer();
        if (_videoPlayer != null)
        {
            while (!_videoPlayer.IsPrepared())
            {
                yield return null;
            }
        }

        // Re-enables the component after the splash path disabled it in Awake, which makes
        // OnEnable run.
        enabled = true;
        InitPrefabs();
        InitForPlatform();
        // Resets shared services. Because a video player exists at this point, the panel stays
        // down until VideoComplete raises it.
        ReturnedToMenuFromGame();
        
        PhotonNetwork.GameVersion = "v0.1_local_play";
        PhotonNetwork.LocalPlayer.SetIsLocalPlayServer();

        _uiHolder.SetActive(true);

        if (_videoPlayer != null)
        {
            // When the video reaches its end, VideoComplete disposes it and raises the panel.
            _videoPlayer.SetLoopPointReachedCallback(VideoComplete);
            _videoPlayer.Play(_videoPlaybackTarget);
            // Waits until playback time moves past zero, giving up after 2 seconds, before the
            // voice-over sync starts.
            float elapsed = 0f;
            while (_videoPlayer != null && _videoPlayer.GetPlaybackTime() <= 0f && elapsed < 2f)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
        }
        else
        {
            // With no video, goes straight to the raised menu.
            VideoComplete();
        }
        
        StartCoroutine(SyncIntroVoiceOverClip());
    }

    /// <summary>
    /// Polls the current video frame every frame and plays the intro voice-over once the frame
    /// reaches 126 or later. If the player is disposed first, the loop ends and nothing plays.
    /// </summary>
    private IEnumerator SyncIntroVoiceOverClip()
    {
        while (_videoPlayer != null)
        {
            if (_videoPlayer.GetCurrentFrame() >= 126)
            {
                AudioManager.Instance.PlayVoiceOver(AudioManager.Instance.GetIntroClip());
                yield break;
            }

            yield return null;
        }
    }

    private void InitPrefabs()
    {
    }

    /// <summary>
    /// Runs each time the component is enabled: it restarts the title music from the beginning with
    /// Stop then Play, and stops the join-game music.
    /// </summary>
    private void OnEnable()
    {
        TitleScreenMusic.Instance.Stop();
        TitleScreenMusic.Instance.Play();
        JoinGameMusic.Instance.Stop();
        TwitchManager.Instance.Disconnect();
        WaitingForPlayersUi.Instance.HideCharacters();
    }

    /// <summary>
    /// Because the video is disposed here, a re-enabled menu has no video until SetupVideoPlayer
    /// runs again.
    /// </summary>
    private void OnDisable()
    {
        DisposeVideoPlayer();
    }

    /// <summary>
    /// Resets the menu-related singletons and music when the menu is shown again. The button group
    /// stays disabled until a raise animation enables it.
    /// </summary>
    public void ReturnedToMenuFromGame()
    {
        _pressA.SetActive(false);

        ProfanityFilterManager.Instance.Init();
        LivingRoomUi.Instance.SetLogoVisibility(true);
        LivingRoomUi.Instance.ResetToMainHub();
        GameDataHelper.ClearInstance();
        MatchMakingManager.Instance.ReturnedToMenuFromGame();
        VoiceChatManager.Instance.ReturnedToMenuFromGame();
        
        WtdPostProcessingCamera.Instance.Reset();
        WaitMusic.Instance.Stop();
        ResultsMusic.Instance.Stop(0);
        JoinGameMusic.Instance.Stop();
        _menuOptions.UpdateDisplay();
        _menuOptions.enabled = false;

        gameObject.SetActive(true);

        // While a video is still pending, VideoComplete raises the panel instead.
        if (_videoPlayer == null)
        {
            RaiseUpMenuPanel();
        }
        
        GameBehaviorLogger.Instance.ReturnedToMenuFromGame();
    }

    private IEnumerator PlayIntro()
    {
        yield return Yielders.Get(0.05f);
    }

    private void Update()
    {
    }

    private void OnDestroy()
    {
    }

    private void InitForPlatform()
    {
        // The join-game button appears only when random matchmaking is not allowed.
        _joinGameButton.SetActive(!RtConstants.AllowRandomMatchmaking());
        _discordButton.SetActive(true);
        _quitButton.SetActive(true);
        _achievementButton.SetActive(false);
        _menuOptions.AutoLayout();
    }

    private void SkipIntro()
    {
        VideoComplete();
    }

    /// <summary>
    /// The optional parameter lets this method match the loop-point callback signature and also be
    /// called directly.
    /// </summary>
    private void VideoComplete(IVideoPlayerWrapper vp = null)
    {
        LivingRoomUi.Instance.BackFromTv();
        DisposeVideoPlayer();
        _canSkipIntro = false;
        RaiseUpMenuPanel();
    }

    public void RaiseUpMenuPanel()
    {
        ScreenDimmingManager.Instance.AllowSleep();
        _menuOptions.AutoLayout();
        StartCoroutine(RaiseUpMenuPanelRoutine());
    }

    /// <summary>
    /// Slides the panel from y -130 to 0 over 0.6 s along _menuPanelCurve. For example, at elapsed
    /// 0.3 s, t = 0.5 and input opens.
    /// </summary>
    private IEnumerator RaiseUpMenuPanelRoutine()
    {
        // The updated-options label shows while showUpdatedOptionsVersion is below 1.
        // OpenOptionsPanel sets it to 1, which hides the label on later raises.
        _updatedOptionsMenuLabel.gameObject.SetActive(1 > SaveDataManager.Instance.GetGameSettings().showUpdatedOptionsVersion);
        
        float total = 0.6f;
        float elapsed = 0;

        Vector2 start = new Vector2(0, -130);
        Vector2 end = new Vector2(0, 0);
        _menuPanel.anchoredPosition = start;
        _menuPanel.gameObject.SetActive(true);

        while (elapsed <= total)
        {
            elapsed += Time.deltaTime;

            if (elapsed > total / 2f)
            {
                _canTakeInput = true;
            }

            _menuPanel.gameObject.SetActive(true);
            _menuPanel.anchoredPosition = _menuPanelCurve.Lerp(start, end, (float) elapsed / total);

            yield return null;
        }
        
        // The first raise to complete marks the menu as loaded and notifies matchmaking.
        if (!HAS_LOADED_MENU)
        {
            HAS_LOADED_MENU = true;
            MatchMakingManager.Instance.GameLaunched();
        }

        // With a join pending, the panel is lowered and the view zooms to the TV instead of
        // enabling the buttons.
        if (NeedZoomToTvJoinGame())
        {
            yield break;
        }

        _canTakeInput = true;

        // Keeps the buttons disabled while an alert is open.
        if (!AlertUi.Instance.IsOpen())
        {
            _menuOptions.enabled = true;
        }

        CheckShowWhatsNew();
    }

    /// <summary>
    /// Returns true when a request is pending and starts the join flow: the panel lowers, the blue
    /// background shows, and the view zooms to the TV. The zoom callback is JoinGameAfterLoad,
    /// which leads to JoinGameAsClient(request, true) and then StartGame.
    /// </summary>
    private bool NeedZoomToTvJoinGame()
    {
        if (_joinGameRequest == null)
        {
            return false;
        }

        LowerMenuPanel();
        LivingRoomUi.Instance.ShowBlueBg();
        LivingRoomUi.Instance.ZoomToTv(JoinGameAfterLoad);
        return true;
    }

    private void JoinGameAfterLoad()
    {
        JoinGameViaMatchMaking(_joinGameRequest);
    }
    
        private void LowerMenuPanel()
    {
        StartCoroutine(LowerMenuPanelRoutine());
    }

    /// <summary>
    /// Reverses the raise: elapsed counts down from total, so t runs from 1 to 0 and the panel
    /// moves from y 0 to -130. With total 0.5 and 0.25 s left, t = 0.5. Input and buttons stay
    /// blocked throughout, and the panel is deactivated at the end.
    /// </summary>
    private IEnumerator LowerMenuPanelRoutine(float total = 0.5f)
    {
        _canTakeInput = false;
        _menuOptions.enabled = false;
        
        float elapsed = total;

        Vector2 start = new Vector2(0, -130);
        Vector2 end = new Vector2(0, 0);
        _menuPanel.anchoredPosition = start;
        _menuPanel.gameObject.SetActive(true);

        while (elapsed >= 0)
        {
            elapsed -= Time.deltaTime;
            
            _menuPanel.anchoredPosition = _menuPanelCurve.Lerp(start, end, (float) elapsed / total);
            yield return null;
        }

        _menuPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// This overload always forces the start and bypasses the input check.
    /// </summary>
    public void StartGame()
    {
        StartGame(true);
    }

    public void StartGame(bool forceGameStart = false)
    {
        // Unless the start is forced, the call is ignored while input is blocked.
        if (!CanTakeInput() && !forceGameStart)
        {
            return;
        }
        
        LivingRoomUi.Instance.ClearTv();

        // An active blue background means the TV zoom already ran. The second pass, which comes
        // from JoinGameAfterLoad, therefore starts the game instead of zooming again.
        if (_joinGameRequest != null && !LivingRoomUi.Instance.IsBlueBgActive() && NeedZoomToTvJoinGame())
        {
            return;
        }

        GameDataHelper.CURRENT_GAME_MODE = SaveDataManager.Instance.GetGameSettings().gameMode;
        StartCoroutine(StartGameRoutine());
    }

    private IEnumerator StartGameRoutine()
    {
        AlertUi.Instance.ForceCloseStartGameAlerts();
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        TitleScreenMusic.Instance.FadeOutMusic(1);
        _menuOptions.enabled = false;

        // With no game manager, the game scene is loaded. Otherwise the manager connects with the
        // pending request, the request is cleared, and the menu object is hidden, which
        // NeedShowConfirmQuitBeforeAcceptInvite later reads as being in a game.
        if (LocalPlayWebGameManager.Instance == null)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("LocalPlayWebGame");
        }
        else
        {
            AudioManager.Instance.CleanupAudioSources();
            LocalPlayWebGameManager.Instance.ConnectToServerAndPlayGame(true, _joinGameRequest);
            _joinGameRequest = null;
            gameObject.SetActive(false);
        }

        yield break;
    }

    private bool CanTakeInput()
    {
        // Input needs both a raise past its halfway point and no open alert.
        return _canTakeInput && !AlertUi.Instance.IsOpen();
    }

    public void OpenDiscord()
    {
        if (!CanTakeInput())
        {
            return;
        }

        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        Application.OpenURL("https://community.example/invite");
    }

    /// <summary>
    /// Shared gate for panels that replace the menu. It returns false while input is blocked,
    /// except on the loadout path from game mode selection: that path has already lowered the
    /// panel, so it skips both the check and the lowering.
    /// </summary>
    private bool OpeningMenuPanel(bool showingGameLoadout = false)
    {
        if (!CanTakeInput() && !showingGameLoadout)
        {
            return false;
        }

        _canTakeInput = false;

        if (!showingGameLoadout)
        {
            LowerMenuPanel();
        }

        return true;
    }

    public void OpenOptionsPanel()
    {
        OpenOptionsPanel(false);
    }

    public void OpenNewGameLoadout()
    {
        _joinGameRequest = null;
        OpenOptionsPanel(true);
    }

    public void OpenGameModeSelection()
    {
        if (!CanTakeInput())
        {
            return;
        }
        
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        LowerMenuPanel();

        // Under random matchmaking, the VHS options UI takes over and raises the menu again on
        // return to the title. Otherwise the tape-based mode selection is shown with select and
        // cancel callbacks.
        if (RtConstants.AllowRandomMatchmaking())
        {
            PlayGameVhsOptionsUi.Instance.SetOnReturnToTitle(RaiseUpMenuPanel);
            PlayGameVhsOptionsUi.Instance.PlayButtonSelectedFromTitle();
            return;
        }
        
        _gameModeSelection.SetOnGameModeSelected(GameModeSelected);
        _gameModeSelection.SetOnCancelSelection(CancelledGameModeSelection);
        _gameModeSelection.ShowTapes();
    }

    private void CancelledGameModeSelection()
    {
        RaiseUpMenuPanel();
    }

    private void GameModeSelected(GameMode gameMode)
    {
        // Saves the chosen mode, then opens the loadout options with any pending join cleared.
        SaveDataManager.Instance.GetGameSettings().gameMode = gameMode;
        OpenNewGameLoadout();
    }

    private void OpenOptionsPanel(bool showGameLoadout)
    {
        if (OpeningMenuPanel(showGameLoadout))
        {
            // The select sound is skipped only on the loadout path when random matchmaking is
            // allowed.
            if (!showGameLoadout || !RtConstants.AllowRandomMatchmaking())
            {
                AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
            }

            // Closing the options calls CloseOptionsMenuTransition, which raises the menu again.
            LivingRoomUi.Instance.OpenMainMenuOptions(CloseOptionsMenuTransition, showGameLoadout);
            SaveDataManager.Instance.GetGameSettings().showUpdatedOptionsVersion = 1;
        }
    }

    public void CloseOptionsMenuTransition()
    {
        SettingsPanelClosed();
        RaiseUpMenuPanel();
    }

    public void SettingsPanelClosed()
    {
    }

    public void OpenAchievementsPanel()
    {
    }

    private void CloseAchievementPanel()
    {
        LivingRoomUi.Instance.HideBlueBg();
        LivingRoomUi.Instance.BackFromTv();
        RaiseUpMenuPanel();
    }

    public void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Runs at most once per instance. If What's New is displayed, menu input stays off until its
    /// close callback runs; otherwise the callback runs at once and enables input.
    /// </summary>
    private void CheckShowWhatsNew()
    {
        if (_hasCheckedWhatsNew)
        {
            return;
        }

        bool displayingWhatsNew = WhatsNewUi.Instance.CheckDisplayWhatsNew(WhatsNewAlertClosed);
        _hasCheckedWhatsNew = true;

        if (!displayingWhatsNew)
        {
            WhatsNewAlertClosed();
        }
        else
        {
            _menuOptions.enabled = false;
            _canTakeInput = false;
        }
    }

    private void WhatsNewAlertClosed()
    {
        WhatsNewUi.Instance.Destroy();
        _menuOptions.enabled = true;
        _canTakeInput = true;
    }

    public void JoinGameAsClient(JoinGameRequest joinGameRequest)
    {
        JoinGameAsClient(joinGameRequest, false);
    }

    public void OpenJoinGameUi()
    {
        if (OpeningMenuPanel())
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
            ForceOpenJoinGameUi();
        }
    }

    public void ForceOpenJoinGameUi()
    {
        LivingRoomUi.Instance.OpenJoinGameUi(CloseOptionsMenuTransition);
    }

    /// <summary>
    /// True when the menu object or one of its parents is inactive, as after StartGameRoutine hands
    /// off to the game manager.
    /// </summary>
    public bool NeedShowConfirmQuitBeforeAcceptInvite()
    {
        return !gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Ignored when already connected to a room whose name matches the request's room code. The
    /// request is stored before the in-game check, so it stays pending while the quit confirmation
    /// is shown.
    /// </summary>
    public void JoinGameAsClient(JoinGameRequest joinGameRequest, bool forceJoinGame)
    {
        if (PhotonNetwork.IsConnected && PhotonNetwork.CurrentRoom != null &&
            PhotonNetwork.CurrentRoom.Name == joinGameRequest.GetRoomCode())
        {
            return;
        }

        _joinGameRequest = joinGameRequest;

        if (NeedShowConfirmQuitBeforeAcceptInvite())
        {
            LocalPlayWebGameManager.Instance.ConfirmQuitBeforeAcceptInvite();
            return;
        }

        _gameModeSelection.gameObject.SetActive(false);
        StartGame(forceJoinGame);
    }

    /// <summary>
    /// Null requests are ignored. Before the first raise completes, the request is only stored, and
    /// RaiseUpMenuPanelRoutine later routes it through NeedZoomToTvJoinGame.
    /// </summary>
    public void JoinGameViaMatchMaking(JoinGameRequest request)
    {
        if (request == null)
        {
            return;
        }

        _joinGameRequest = request;

        if (!HasLoadedMenu())
        {
            return;
        }

        JoinGameAsClient(request, true);
    }

    public void DisableMenu()
    {
        _menuOptions.enabled = false;
    }

    public void EnableMenu()
    {
        _menuOptions.enabled = true;
    }

    public void ResetRoomToJoin()
    {
        _joinGameRequest = null;
    }
}
