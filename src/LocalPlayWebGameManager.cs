/*
 * Runs one networked session of a dubbing party game over Photon: players watch a clip, submit
 * dubs (typed, picked from a hand or generated), watch them played back, vote, see scores, and
 * then get The End video and credits. The host drives the rounds with a chain of coroutines, each
 * starting the next, and broadcasts each step as a Photon event plus room properties. Remote Unity
 * app clients run the same coroutines but are moved forward by those events in OnEvent and
 * HandleStreamingClientEvent. A client that joins mid-game sits in NewClientWaitingForSyncPoint
 * until a countdown or phase event lets it jump in, rebuilding what it missed from room
 * properties. _state, _gameDataHelper and _currentClip are the shared state every phase reads, so
 * the host must set them before it raises the event that moves clients on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Crosstales.RTVoice.Model.Enum;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TwitchChatConnect.Data;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using static AlertUi;
using Player = Photon.Realtime.Player;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Singleton scene manager that gets PUN room callbacks, every raw Photon event through
/// IOnEventCallback, and pause queries through ICanPauseChecker.
/// </summary>
public class LocalPlayWebGameManager : PunCallbackSingleton<LocalPlayWebGameManager>, IOnEventCallback, ICanPauseChecker
{
    /// <summary>
    /// The numeric values matter: UpdateState publishes them as a byte in the "game_state" room
    /// property and CheckWaitForNewClientSyncSpot casts that byte back, so renumbering changes what
    /// a joining client reads. RemoteClientDubInputComplete takes 11 implicitly and
    /// RemoteClientVoteInputComplete shares that value; TheEnd and Credits follow Disconnecting as
    /// 13 and 14.
    /// </summary>
    public enum GameState
    {
        Inactive = -2,
        Connecting = -1,
        WaitingForPlayersToJoin = 0,
        PlayingVideoToDub = 1,
        UserSubmittingDubs = 2,
        PlayingBackSubmittedDubs = 3,
        VotingOnDubs = 4,
        DisplayingVotingResults = 5,
        WaitingForNextGame = 6,
        PlayingIntro = 7,
        NextRound = 8,
        Quitting = 9,
        NewClientWaitingForSyncPoint = 10,
        /// <summary>
        /// Set on clients by both DubInputComplete and VoteInputComplete, which leaves the
        /// VotingOnDubs and UserSubmittingDubs wait loops on either event.
        /// </summary>
        RemoteClientDubInputComplete,
        RemoteClientVoteInputComplete = RemoteClientDubInputComplete,
        Disconnecting = 12,
        TheEnd,
        Credits,
    }

    /// <summary>
    /// Each value is cast to byte and used as the Photon event code, so every member must fit in 0
    /// to 255. The unnumbered members count up from 0 to 42, so inserting one in the middle shifts
    /// the codes of all later members; the explicit ones from 90 up stay fixed.
    /// </summary>
    public enum LocalPlayEventType
    {
        PlayingVideoToDub,
        EnterDubTime,
        DubSubmitted,
        PlayingBackDubs,
        VoteTime,
        VoteSubmitted,
        ShowingRoundScores,
        DisconnectGameOver,
        PlayerNameChange,
        GameOverWinner,
        AudienceNotEnabledKickUser,
        ClientTriggeredStartGame,
        ClientCancelledStartGame,
        ReadyForNextGameEvent,
        ClientTriggeredNewRoom,
        AlreadyJoinedFromBrowserKickPlayer,
        AudienceFullKickUser,
        PlayingGameIntro,
        SkipIntro,
        ServerTriggeredStartGame,
        ServerCancelledStartGame,
        DisplayingIndividualRoundScore,
        NextRound,
        QuitGame,
        RiffForMe, // from client to host only
        PickARiffTime,
        PickARiffSubmitted,
        StartGameNoInstructions,
        DubInputComplete,
        VoteInputComplete,
        PickARiffRefreshHandRequest,
        PickARiffRefreshHandResponse,
        PrepareTheEndClip,
        VerifyTwitchAccessToken,
        ClosePizzaAndStartGame,
        ServerTriggerNewGameCountdown,
        ServerCancelledNewGameCountdown,
        PlayTheEndClip,
        PlayCredits,
        KickPlayerImpersonateRiffBot,
        PlayerAddedToAudience,
        PlayerQueuedForMidGameAdd,
        PlayersAddedMidGame,
        RemoteClientTimingSync = 90,
        RemoteClientWaitingForSync = 91,
        RemoteClientDoneWaitingForSync = 92,
        KickPlayerFromGame = 100,
        AudienceDidNotVoteKickFromGame = 101,
        KickPlayerInvalidTwitchLogin = 102,
        KickAudienceTwitchIntegrationEnabled = 103,
        StreamingClientEvent = 150,
        ModerationEvent = 151,
    }

    /// <summary>
    /// JSON payload of DubSubmitted and RiffForMe events, and the element type of the
    /// "current_submissions" room property. It is read with JsonUtility and JsonHelper, so field
    /// names must match the JSON keys exactly.
    /// </summary>
    [Serializable]
    public class LocalPlayDubSubmission
    {
        public string id;
        public string dub;
        public string playerID;
        public string languageCode;
        public string audioClipPath;
        public bool useTts;
        public string gender;
    }

    /// <summary>
    /// JSON payload of PickARiffSubmitted; gender arrives as a string and OnEvent converts it with
    /// Utils.GetGenderFromString.
    /// </summary>
    [Serializable]
    private class PickARiffSubmission
    {
        public string id;
        public string riffID;
        public string playerID; // riff data playerId
        public string gender;
        public string languageCode;
    }

    /// <summary>
    /// JSON payload of VoteSubmitted: the dub voted for and the voter.
    /// </summary>
    [UnityEngine.SerializeField]
    private class LocalPlayDubVote
    {
        public string dubID;
        public string votingPlayerID;
    }

    /// <summary>
    /// JSON payload of PickARiffRefreshHandRequest, carrying only the requesting player's id.
    /// </summary>
    [Serializable]
    private class PlayerIdData
    {
        public string playerID;
    }

    /// <summary>
    /// Current phase. UpdateState normally writes it, but ReturnToMenu, LoadMenu and
    /// StartingNewGameSamePlayers assign it directly, so those changes never reach the "game_state"
    /// room property.
    /// </summary>
    private GameState _state = GameState.Inactive;

    /// <summary>
    /// Fallback for RaiseEvent when no options are given: everyone but the sender, so the raiser
    /// never handles its own event.
    /// </summary>
    public static RaiseEventOptions DEFAULT_EVENT_OPTIONS = new RaiseEventOptions
    {
        Receivers = ReceiverGroup.Others
    };

    public static RaiseEventOptions SEND_TO_ALL_EVENT_OPTIONS = new RaiseEventOptions
    {
        Receivers = ReceiverGroup.All
    };

    /// <summary>
    /// Used by remote clients for the sync handshake events that only the host acts on.
    /// </summary>
    public static RaiseEventOptions SEND_TO_MASTER_EVENT_OPTIONS = new RaiseEventOptions
    {
        Receivers = ReceiverGroup.MasterClient
    };

    /// <summary>
    /// Seconds used for fades of results, the Twitch vote panel, The End and credits.
    /// </summary>
    private const float ROUND_RESULTS_FADE_TIME = 0.3f;
    /// <summary>
    /// Room property keys. Clients and late joiners read back what the host writes under them.
    /// </summary>
    private const string GAME_MANAGER_ROOM_PROP = "game_manager_id";
    private const string PLAYER_AND_COLOR_PROP = "players_and_color";
    private const string ENTER_DUB_VO_PROP = "enterDubVo";
    private const string VOTE_VO_PROP = "voteVo";
    /// <summary>
    /// These three keys are public so other classes can read the same room properties.
    /// </summary>
    public const string REFRESH_HAND_ROOM_PROP = "refresh_hand_player_counts";
    public const string PICK_A_RIFF_HANDS_PROP = "pick_a_riff_hands";
    public const string SKIP_SCORE_AND_VOTING_PROP = "skip_score_and_voting";

    public delegate void OnPhotonUnityAppPlayerChangedEvent();

    /// <summary>
    /// Raised when a Unity app player passes all join checks in OnPlayerEnteredRoom, and again when
    /// one leaves.
    /// </summary>
    public event OnPhotonUnityAppPlayerChangedEvent onPhotonUnityAppPlayerChangedEvent;

    [SerializeField]
    private GameObject _mainUi;

    [SerializeField]
    private Canvas _gameUi;

    [SerializeField]
    private GameObject _postProcessingUi;

    [SerializeField]
    private Canvas _overlayCanvas;

    [SerializeField]
    private GameIntro _gameIntro;

    [SerializeField]
    private RoundCards _roundCards;

    [SerializeField]
    private LocalPlayVideoToDub _playVideoToDub;

    [SerializeField]
    private LocalPlayDubPlayback _submittedDubPlaybackUi;

    [SerializeField]
    private TheEndVideo _theEndVideo;

    [SerializeField]
    private LocalPlayWebNextGameUi _nextGameUi;

    [SerializeField]
    private SkipUi _skipUi;

    //SET FROM PREFABS
    private LocalPlayWebPauseGame _pauseGame;
    private RoundResultsUi _roundResultsUi;
    private LocalPlayWebWaitForPlayersToJoinProjectorUi _waitingToJoinUi;
    private CreditsUi _creditsUi;
    private TwitchVoteUi _twitchVoteUi;

    /// <summary>
    /// Chooses clips and tracks recently used ones. ResetClipFinder replaces it, which clears that
    /// history.
    /// </summary>
    private VideoClipFinder _videoClipFinder;
    /// <summary>
    /// Name of this round's clip. The host picks it in SetCurrentRoundClip(null); clients take it
    /// from the NextRound or PlayingVideoToDub events or the "currentClip" room property. The
    /// static GetRaiseEventOptionsForClipVersionMismatch also reads it.
    /// </summary>
    private string _currentClip;
    /// <summary>
    /// Set by Quit(true) so OnDisconnected reconnects into a fresh room instead of returning to the
    /// menu.
    /// </summary>
    private bool _createNewRoomOnDisconnect;
    private Gender? _currentRoundDubGender;
    /// <summary>
    /// Remaining input time in seconds; the host loops count it down per frame and OnEvent reads it
    /// for the last-second achievements.
    /// </summary>
    private float _waitingForPlayerCountdown;
    /// <summary>
    /// Full time given for the current input period; minus the countdown it gives the elapsed time
    /// OnEvent uses for the quick-response achievement.
    /// </summary>
    private float _waitingForPlayerTimeAllotted;
    /// <summary>
    /// Marks a disconnect as requested, which suppresses the error log in OnDisconnected and sends
    /// it to LoadMenu.
    /// </summary>
    private bool _intentionalDisconnect;
    /// <summary>
    /// True once a whole dub countdown ran out with nobody submitting, so submissions in the
    /// restarted countdown can't earn the quick-response achievement.
    /// </summary>
    private bool _noDubSubmissionsFirstLoop;
    private GameDataHelper _gameDataHelper;
    private PickARiffHelper _pickARiffHelper;
    /// <summary>
    /// Browser players waiting on a Twitch token; removal before AutoTwitchLoginKick's 5 second
    /// wait ends stops that kick.
    /// </summary>
    private List<Player> _waitingTwitchLogin = new List<Player>();
    /// <summary>
    /// Moderators that joined but haven't sent a valid password yet; HandleModerationEvent removes
    /// them on success.
    /// </summary>
    private List<Player> _waitingModerationLogin = new List<Player>();
    private bool _skipInstructions;
    private bool _startedGameFromTitle;
    private bool _hasInitPrefabs;
    /// <summary>
    /// Reset to true when dub input starts and set to false when the moderation countdown begins,
    /// so with a moderator or streaming clients, submissions arriving after that point are dropped.
    /// </summary>
    private bool _canSubmitRiffForModeration = true;
    /// <summary>
    /// Handle of the running intro coroutine, null when none runs. The NextRound handler uses it to
    /// decide whether to stop the intro.
    /// </summary>
    private Coroutine _playingIntroCoroutine;
    /// <summary>
    /// Voice-over for the next round card. The host picks it in SetNextRoundState, and clients
    /// resolve it by name from the NextRound event.
    /// </summary>
    private AudioClip _nextRoundVoClip;

    /// <summary>
    /// Sets the singleton first so other objects can find it during setup. SetupInitDisplay must
    /// come before the next lines because its InitPrefabs call is what assigns _pauseGame and
    /// _waitingToJoinUi. With no menu instance in the scene, the game starts hosting straight away.
    /// </summary>
    void Awake()
    {
        PunCallbackSingleton<LocalPlayWebGameManager>.instance = this;
        SetupInitDisplay();
        _pauseGame.SetPauseChecker(this);
        ResetClipFinder();
        _waitingToJoinUi.SetStartGameCallback(StartGame);
        _submittedDubPlaybackUi.SetPlaybackCompleteCallback(DubPlaybackComplete);

        if (LocalPlayWebMenu.Instance == null)
        {
            ConnectToServerAndPlayGame();
        }
    }

    /// <summary>
    /// A new finder forgets which clips were recently used.
    /// </summary>
    public void ResetClipFinder()
    {
        _videoClipFinder = new VideoClipFinder();
    }

    /// <summary>
    /// Starts a session. A null joinGameRequest means this device hosts; otherwise it joins that
    /// request as a remote client. All per-session fields are reset and a new GameDataHelper is
    /// made, so nothing from an earlier game leaks in.
    /// </summary>
    public void ConnectToServerAndPlayGame(bool cameFromTitleScreen = true, JoinGameRequest joinGameRequest = null)
    {
        LocalPlayWebPauseGame.Instance.DisposeVideoPlayers();
        LivingRoomUi.Instance.SetLogoVisibility(false);
        bool isHost = joinGameRequest == null;
        _startedGameFromTitle = cameFromTitleScreen;
        _waitingToJoinUi.gameObject.SetActive(false);
        // Drops any stale intro handle so the NextRound handler doesn't treat an old coroutine as
        // still running.
        _playingIntroCoroutine = null;

        ScreenDimmingManager.Instance.PreventSleep();
        _intentionalDisconnect = false;
        _currentRoundDubGender = null;
        _createNewRoomOnDisconnect = false;
        _currentClip = null;
        // A new helper per session; the pick-a-riff helper is taken from it, so that line must
        // come after this one.
        _gameDataHelper = new GameDataHelper();
        _gameDataHelper.SetIsHost(isHost);
        _pickARiffHelper = _gameDataHelper.GetPickARiffHelper();

        SetupInitDisplay();

        _state = GameState.Connecting;
        // Re-enables Update, which switches the component off while the state is Inactive.
        enabled = true;

        _mainUi.SetActive(true);
        // When not coming from the title screen, jumps straight to the TV view without the intro
        // animation.
        if (!cameFromTitleScreen)
        {
            LivingRoomUi.Instance.FromBlackToTv();
            LivingRoomUi.Instance.ShowBlueBgNoAnimation();
        }

        LivingRoomUi.Instance.GetConnectToPhotonUi().ConnectToServer(joinGameRequest);

        // The host prepares the intro and round 1 card while it connects; ConnectedToRoom prepares
        // them again for everyone.
        if (joinGameRequest == null)
        {
            SetupGameIntroVideoPlayer();
            _roundCards.PrepareRoundVideo(1);
        }

        if (isHost)
        {
            TwitchManager.Instance.ConnectToChannel();
            ResetClipFinder();
        }
    }

    public void SetupGameIntroVideoPlayer()
    {
        _gameIntro.SetupVideoPlayer();
    }

    /// <summary>
    /// Runs once per component. It takes the UI instances from the scene's PrefabHolder and parents
    /// them under this manager's canvases; passing false to SetParent keeps each prefab's local
    /// layout instead of its world position.
    /// </summary>
    void InitPrefabs()
    {
        if (_hasInitPrefabs)
        {
            return;
        }
        
        PrefabHolder prefabHolder = FindObjectOfType<PrefabHolder>();
        _waitingToJoinUi = prefabHolder.GetWaitingForPlayersUi();
        _waitingToJoinUi.transform.SetParent(_gameUi.transform, false);

        _creditsUi = prefabHolder.GetCreditsUi();
        _creditsUi.transform.SetParent(_postProcessingUi.transform, false);
        // Moved last among its siblings so the credits draw above the round results under the same
        // parent.
        _creditsUi.transform.SetAsLastSibling();

        _roundResultsUi = prefabHolder.GetRoundResultsUi();
        _roundResultsUi.transform.SetParent(_postProcessingUi.transform, false);

        _pauseGame = prefabHolder.GetPauseGame();
        _pauseGame.transform.SetParent(_overlayCanvas.transform, false);

        _twitchVoteUi = prefabHolder.GetTwitchVoteUi();
        _twitchVoteUi.transform.SetParent(_gameUi.transform, false);
        _twitchVoteUi.Hide();

        TwoSecondCountdownAnimation twoSecondCountdown = prefabHolder.GetTwoSecondCountdown();
        twoSecondCountdown.transform.SetParent(_gameUi.transform, false);
        twoSecondCountdown.Hide();
    }

    /// <summary>
    /// Puts the UI back to its pre-game look. isSamePlayers keeps the room header visible for a
    /// rematch with the same group.
    /// </summary>
    void SetupInitDisplay(bool isSamePlayers = false)
    {
        InitPrefabs();
        // Needs _pauseGame, which InitPrefabs has just assigned.
        _pauseGame.Reset();
        VideoPlaybackSubtitles.Instance.SetText("");
        if (!isSamePlayers)
        {
            HeaderRoomInfo.Instance.Hide();
        }
        else
        {
            HeaderRoomInfo.Instance.Show();
        }

        HeaderRoomInfo.Instance.GetHeaderClipInfo().ClearDisplay();
        _mainUi.SetActive(true);
        _playVideoToDub.gameObject.SetActive(false);
        _submittedDubPlaybackUi.gameObject.SetActive(false);
        _nextGameUi.gameObject.SetActive(false);
        _creditsUi.gameObject.SetActive(false);
        _theEndVideo.Hide();
        WaitingForPlayersUi.Instance.HideCharacters();
    }

    /// <summary>
    /// Only three states do anything here. Inactive switches the component off, so Update stops
    /// until ConnectToServerAndPlayGame sets enabled again; Connecting and PlayingVideoToDub keep
    /// the lobby UI hidden every frame.
    /// </summary>
    void Update()
    {
        switch (_state)
        {
            case GameState.Inactive:
                enabled = false;
                _mainUi.SetActive(false);
                break;
            case GameState.Connecting:
                _waitingToJoinUi.SetActive(false);
                break;
            case GameState.PlayingVideoToDub:
                _waitingToJoinUi.SetActive(false);
                break;
            case GameState.WaitingForPlayersToJoin:
            case GameState.UserSubmittingDubs:
            case GameState.PlayingBackSubmittedDubs:
            case GameState.VotingOnDubs:
            case GameState.DisplayingVotingResults:
            case GameState.WaitingForNextGame:
                break;
        }
    }

    /// <summary>
    /// Called once the room is joined. It prepares the intro and round 1 card, enters the lobby
    /// state (which the host publishes), and shows the lobby only after the camera leaves the TV.
    /// </summary>
    public void ConnectedToRoom()
    {
        _roundCards.PrepareRoundVideo(1);
        SetupGameIntroVideoPlayer();

        UpdateState(GameState.WaitingForPlayersToJoin);
        LivingRoomUi.Instance.HideBlueBg();
        LivingRoomUi.Instance.GetConnectToPhotonUi().gameObject.SetActive(false);
        LivingRoomUi.Instance.BackFromTv(ShowWaitingForPlayers);
    }

    /// <summary>
    /// A fresh session from the title plays the new-game voice-over; one that came from a previous
    /// game plays the new-players one.
    /// </summary>
    private void ShowWaitingForPlayers()
    {
        _waitingToJoinUi.StartWaitingForPlayers();
        if (_startedGameFromTitle)
        {
            Singleton<AudioManager>.Instance.PlayAudioClip(Singleton<AudioManager>.Instance.GetNewGameClip());
        }
        else
        {
            Singleton<AudioManager>.Instance.PlayAudioClip(Singleton<AudioManager>.Instance.GetNewGameNewPlayersClip());
        }
    }

    /// <summary>
    /// Only the host publishes state changes, and only real changes, as a byte in "game_state". A
    /// remote client leaving NewClientWaitingForSyncPoint tells the master it has caught up, so the
    /// host stops waiting on it in sync points. The comparisons use the old _state, so the
    /// assignment must stay last.
    /// </summary>
    private void UpdateState(GameState state)
    {
        if (_state != state && _gameDataHelper.IsHost())
        {
            SetRoomProperty("game_state", (byte)state);
        }

        if (_gameDataHelper.IsRemoteClient())
        {
            if (_state == GameState.NewClientWaitingForSyncPoint && state != _state)
            {
                LivingRoomUi.Instance.FadeOnOverlay(0.2f);
                RaiseEvent(LocalPlayEventType.RemoteClientDoneWaitingForSync, new Dictionary<string, object>
                {
                    { "playerId", PhotonNetwork.LocalPlayer.GetInternalPlayerID() }
                }, SEND_TO_MASTER_EVENT_OPTIONS);
            }
        }

        if (_gameDataHelper.IsRemoteClient() && state != GameState.NewClientWaitingForSyncPoint)
        {
            LivingRoomUi.Instance.GetConnectToPhotonUi().gameObject.SetActive(false);
        }

        _state = state;
    }

    /// <summary>
    /// Lobby start callback, set in Awake. It copies the lobby roster into the helper. The host
    /// publishes the roster and works out the lowest clip patch version it may use; StartNextRound
    /// then returns at once on clients.
    /// </summary>
    public void StartGame()
    {
        _gameDataHelper.SetPlayers(_waitingToJoinUi.GetPlayers(), _waitingToJoinUi.GetAudience(), _waitingToJoinUi.GetPlayerAudioClipMap());
        WaitingForPlayersUi.Instance.InitPlayers(_gameDataHelper.GetPlayers());
        WaitingForPlayersUi.Instance.HideCharacters();
        if (_gameDataHelper.IsHost())
        {
            StoreBeginningOfGameRoomProperties();
            _gameDataHelper.DetermineMinClipPatchVersion();
        }
        StartNextRound();
    }

    /// <summary>
    /// Host only. Publishes the roster, allowed vote count, refresh-hand counts and skip-scoring
    /// flag. The game manager id is written only when the room already has one, so a null is never
    /// stored.
    /// </summary>
    public void StoreBeginningOfGameRoomProperties()
    {
        if (!_gameDataHelper.IsHost())
        {
            return;
        }
        string gameManagerId = PhotonNetwork.CurrentRoom.GetLocalPlayGameManager();
        var roomProp = new Dictionary<string, object>
        {
            { "player_ids", _gameDataHelper.GetPlayerUserIds().ToArray() },
            { "allowed_vote_count", _gameDataHelper.GetAllowedVoteCount() }
        };

        if (gameManagerId != null)
        {
            roomProp[GAME_MANAGER_ROOM_PROP] = gameManagerId;
        }
        roomProp[PLAYER_AND_COLOR_PROP] = PlayerAndColor.Serialize(_gameDataHelper.GetPlayers());
        roomProp[REFRESH_HAND_ROOM_PROP] = _gameDataHelper.GetRefreshHandRemainingCounts();
        roomProp[SKIP_SCORE_AND_VOTING_PROP] = _gameDataHelper.SkipScoreAndVoting();

        SetRoomProperties(roomProp);
    }

    /// <summary>
    /// Host only. A finished game goes straight to credits. The first round with a new group tells
    /// clients to close the pizza box and both sides play the intro. A rematch or any later round
    /// goes straight to the round card.
    /// </summary>
    private void StartNextRound()
    {
        if (!_gameDataHelper.IsHost())
        {
            return;
        }

        if (_gameDataHelper.NextRoundIsGameComplete())
        {
            StartCoroutine(ShowCreditsRoutine(ROUND_RESULTS_FADE_TIME));
            return;
        }

        if (_gameDataHelper.IsFirstRound() && !_gameDataHelper.IsSamePlayers())
        {
            RaiseEvent(LocalPlayEventType.ClosePizzaAndStartGame);
            CloseWaitingForPlayersAndPlayIntro();
            return;
        }

        _waitingToJoinUi.SetActive(false);
        StartCoroutine(ShowNextRoundCard());
    }

    /// <summary>
    /// Runs on all peers through ShowNextRoundCard, but only the host continues past the state
    /// change. The host picks a new clip and the round voice-over, sends both by name with the
    /// round number, and stores round and clip as room properties so a late joiner can read them in
    /// CheckWaitForNewClientSyncSpot.
    /// </summary>
    public void SetNextRoundState()
    {
        UpdateState(GameState.NextRound);

        if (!_gameDataHelper.IsHost())
        {
            return;
        }
        // Null makes SetCurrentRoundClip ask the clip finder for a new clip.
        SetCurrentRoundClip(null);
        _nextRoundVoClip = Singleton<AudioManager>.Instance.GetNextRoundAudioClip(_gameDataHelper.GetCurrentRound());

        var eventParams = new Dictionary<string, object>
        {
            {"roundNumber", _gameDataHelper.GetCurrentRound() },
            {"clip", _currentClip },
            {"vo", _nextRoundVoClip.name }
        };

        RaiseEvent(LocalPlayEventType.NextRound, eventParams);

        var roomParams = new Dictionary<string, object>
        {
            { "current_round", _gameDataHelper.GetCurrentRound() },
            {"currentClip", _currentClip }
        };

        SetRoomProperties(roomParams);
    }

    /// <summary>
    /// Intro chain: lower the pizza box, zoom to black, then start PlayGameIntroRoutine.
    /// </summary>
    private void CloseWaitingForPlayersAndPlayIntro()
    {
        _waitingToJoinUi.LowerPizzaBox(OnPizzaBoxLoweredPlayIntro, false);
    }

    private void OnPizzaBoxLoweredPlayIntro()
    {
        LivingRoomUi.Instance.ZoomToBlack(OnZoomCompletePlayIntro);
    }

    /// <summary>
    /// Does nothing when no intro runs; otherwise stops it and clears the handle so later checks
    /// see it as finished.
    /// </summary>
    private void ForceStopPlayingIntroCoroutine()
    {
        if (_playingIntroCoroutine == null)
        {
            return;
        }
        StopCoroutine(_playingIntroCoroutine);
        _playingIntroCoroutine = null;
    }

    private void OnZoomCompletePlayIntro()
    {
        _playingIntroCoroutine = StartCoroutine(PlayGameIntroRoutine());
    }

    /// <summary>
    /// Runs on the host and on clients. It resets streaming-client sync tracking before any sync
    /// point, shows the intro, and lets the skip UI skip it only while the intro runs. It polls
    /// each frame until the first round may start, then clears the handle before starting the round
    /// card so the NextRound handler sees the intro as over.
    /// </summary>
    public IEnumerator PlayGameIntroRoutine()
    {
        RaiseEvent(LocalPlayEventType.PlayingGameIntro);
        _gameDataHelper.InitWaitingOnStreamingClientUsers();

        UpdateState(GameState.PlayingIntro);

        HeaderRoomInfo.Instance.Show();
        _waitingToJoinUi.gameObject.SetActive(false);

        _gameIntro.ShowIntro();

        _skipUi.SetOnSkipComplete(SkipIntroByHost);

        while (!_gameIntro.CanStartFirstRound())
        {
            yield return null;
        }

        _skipUi.SetOnSkipComplete(null);

        _playingIntroCoroutine = null;
        StartCoroutine(ShowNextRoundCard());
    }

    /// <summary>
    /// Skips locally and forwards the skip to streaming clients, but only when there are any.
    /// </summary>
    private void SkipIntroByHost()
    {
        _gameIntro.SkipIntro();

        if (GameDataHelper.Instance.IsHostWithStreamingClients())
        {
            RaiseEvent(LocalPlayEventType.SkipIntro);
        }
    }

    /// <summary>
    /// A non-null clip equal to the current one returns early so DubForMeManager isn't told twice.
    /// Null means pick a new clip, limited to the minimum patch version the helper worked out. For
    /// example, a client that got the clip from NextRound and then again from PlayingVideoToDub
    /// notifies only once.
    /// </summary>
    private void SetCurrentRoundClip(string clip)
    {
        if (clip != null)
        {
            if (_currentClip == clip)
            {
                return;
            }
        }
        else
        {
            clip = _videoClipFinder.GetClip(_gameDataHelper.GetMinClipPatchVersion());
        }

        _currentClip = clip;
        DubForMeManager.Instance.NewClipSelected(_currentClip);
    }

    /// <summary>
    /// Runs on the host and on clients. It adds queued mid-game players, clears last round's
    /// scores, moves to NextRound and prepares the clip while the round voice-over plays. Results
    /// music fades over 0.75 s and is force-stopped after 1 s. After syncing with remote clients,
    /// only the host starts PlayVideoToDub; clients wait for the PlayingVideoToDub event.
    /// </summary>
    private IEnumerator ShowNextRoundCard()
    {
        _gameDataHelper.ProcessQueuedMidGamePlayers();

        _gameIntro.DisposeVideoPlayer();
        WaitingForPlayersUi.Instance.ShowCharacters();
        _gameDataHelper.StoreRoundScores(null);
        HeaderRoomInfo.Instance.Show();
        _waitingToJoinUi.gameObject.SetActive(false);
        SetNextRoundState();
        _gameIntro.Hide();

        // With fadeBgTime then set to 0, the wait below is 0.5 s in every round, first or not.
        float fadeBgTime = _gameDataHelper.IsFirstRound() ? 0f : ROUND_RESULTS_FADE_TIME;
        // Skip round cards
        fadeBgTime = 0f;
        _roundCards.PlayVideo(fadeBgTime);
        yield return Yielders.Get(fadeBgTime + 0.5f);

        // Fallback for a peer that didn't get the voice-over from the NextRound event.
        if (_nextRoundVoClip == null)
        {
            _nextRoundVoClip = Singleton<AudioManager>.Instance.GetNextRoundAudioClip(_gameDataHelper.GetCurrentRound());
        }
        // Preparing the clip here lets it load during the voice-over and music fade.
        _playVideoToDub.PrepareVideo(_currentClip);
        yield return StartCoroutine(Singleton<AudioManager>.Instance.PlayAudioClipAndWait(_nextRoundVoClip));

        Singleton<ResultsMusic>.Instance.Stop(0.75f);
        yield return Yielders.Get(1f);
        Singleton<ResultsMusic>.Instance.ForceStop();

        yield return StartCoroutine(WaitForSyncWithRemoteClients());

        if (_gameDataHelper.IsHost())
        {
            StartCoroutine(PlayVideoToDub());
        }
    }

    /// <summary>
    /// Sync point. A remote client reports that it got here and returns at once. A host without
    /// streaming clients returns too. Otherwise the host marks itself synced and waits until the
    /// helper no longer waits on anyone, or for maxWaitTime seconds of scaled time. At about 60 fps
    /// the default of 5 gives about 300 frames. A timeout just continues, with no error.
    /// </summary>
    IEnumerator WaitForSyncWithRemoteClients(float maxWaitTime = 5)
    {
        if (_gameDataHelper.IsRemoteClient())
        {
            // The host's handler casts this payload to Dictionary<string, string>, so the type
            // must stay the same on both sides.
            RaiseEvent(LocalPlayEventType.RemoteClientTimingSync, new Dictionary<string, string>
            {
                { "playerId", PhotonNetwork.LocalPlayer.GetInternalPlayerID() }
            });
            yield break;
        }

        if (_gameDataHelper.IsHostWithNoStreamingClients())
        {
            yield break;
        }

        _gameDataHelper.StreamingClientUserSync(PhotonNetwork.LocalPlayer.GetInternalPlayerID());
        float timeout = maxWaitTime;
        while (_gameDataHelper.IsWaitingForStreaminClientUsers())
        {
            timeout -= Time.deltaTime;

            if (timeout <= 0)
            {
                yield break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// The host adds queued mid-game players, sends clip and round (filtered by clip version in
    /// RaiseEvent), and stores the has-riff-for-me flag and the voice-over name for the input
    /// phase. Every peer marks the clip as used and plays it. The round card is hidden only after
    /// the first frame shows, so no blank frame appears between them. When the video ends, the
    /// input phase starts.
    /// </summary>
    private IEnumerator PlayVideoToDub()
    {
        _gameIntro.Hide();
        HeaderRoomInfo.Instance.Show(HeaderRoomInfo.HEADER_FULL_ALPHA);
        UpdateState(GameState.PlayingVideoToDub);

        if (_gameDataHelper.IsHost())
        {
            _gameDataHelper.ProcessQueuedMidGamePlayers();
            RaiseEvent(LocalPlayEventType.PlayingVideoToDub, new Dictionary<string, object>
            {
                {"clip", _currentClip },
                {"roundNumber", _gameDataHelper.GetCurrentRound() }
            });
            SetRoomProperties(new Dictionary<string, object>
            {
                { "has_riff_for_me", _gameDataHelper.AllowRiffForMeInWriteARiff() },
                { ENTER_DUB_VO_PROP, Singleton<AudioManager>.Instance.GetEnterDubClip().name }
            });
        }

        Singleton<JoinGameMusic>.Instance.Stop();
        _waitingToJoinUi.gameObject.SetActive(false);
        _currentRoundDubGender = null;
        _videoClipFinder.SetClipRecentlyUsed(_currentClip);
        _playVideoToDub.PlayVideo(_currentClip);
        while (!_playVideoToDub.HasPlayedFirstFrame())
        {
            yield return null;
        }

        _roundCards.Hide();
        while (!_playVideoToDub.IsVideoComplete())
        {
            yield return null;
        }

        InitServerWaitForDubs();
    }

    public void SetCurrentRoundDubGender(Gender? gender)
    {
        _currentRoundDubGender = gender;
    }

    /// <summary>
    /// The host builds the script HTML from the clip's subtitles and sends it with EnterDubTime.
    /// Pick-a-riff mode sends PickARiffTime instead, with freshly refilled hands for every player.
    /// Both modes store the script (and hands) as room properties so a late joiner can read them.
    /// Submissions are reopened before the event goes out, so none arriving in reply are dropped.
    /// </summary>
    private void InitServerWaitForDubs()
    {
        if (_gameDataHelper.IsHost())
        {
            _canSubmitRiffForModeration = true;
            string scriptHtml = new SRTParser(_currentClip).GetScriptHtml();
            var eventData = new Dictionary<string, object>
            {
                {"script", scriptHtml }
            };
            if (_gameDataHelper.CanTwitchPlay() || _gameDataHelper.TwitchVoteForClipEnabled())
            {
                TwitchManager.Instance.CheckAndReconnect();
            }
            var eventType = LocalPlayEventType.EnterDubTime;

            switch (_gameDataHelper.GetGameMode())
            {
                case GameMode.EnterRiff:
                    SetRoomProperty("script", scriptHtml);
                    break;
                case GameMode.PickARiff:
                    eventType = LocalPlayEventType.PickARiffTime;
                    _pickARiffHelper.RefillPlayersHands(_gameDataHelper.GetPlayerUserIds());
                    eventData["hands"] = _pickARiffHelper.GetPlayerHandJsonData();
                    SetRoomProperties(new Dictionary<string, object>
                    {
                        { "script", scriptHtml },
                        { PICK_A_RIFF_HANDS_PROP, eventData["hands"] }
                    });
                    break;
            }

            RaiseEvent(eventType, eventData);
        }

        UpdateState(GameState.UserSubmittingDubs);
        _playVideoToDub.gameObject.SetActive(false);

        StartCoroutine(ServerWaitForDubs());
    }

    /// <summary>
    /// Input phase on every peer. It sets up the waiting state, shows the Twitch panel when chat
    /// either picks a riff or votes the next clip, and starts wait music and the theatre
    /// transition. The host then runs the countdown and the moderation wait, while clients loop
    /// until DubInputComplete changes their state. Both end in EndServerWaitForDubs.
    /// </summary>
    private IEnumerator ServerWaitForDubs()
    {
        WaitingForPlayersUi.Instance.ShowCharacters();
        HeaderRoomInfo.Instance.Show();
        UpdateState(GameState.UserSubmittingDubs);
        _gameDataHelper.InitWaitingForDubs();

        string twitchChatAudienceText = null;
        List<PickARiffHelper.PickARiffData> twitchChatPickARiffHand = _gameDataHelper.GetTwitchChatPickARiffHand();
        // Chat only picks a riff when it has a non-empty hand; picking a riff takes priority over
        // voting the next clip.
        bool twitchChatPickingARiff = twitchChatPickARiffHand != null && twitchChatPickARiffHand.Count > 0;
        bool twitchChatVotingForClip = false;

        if (twitchChatPickingARiff)
        {
            _twitchVoteUi.SetupPickARiff(twitchChatPickARiffHand);
            _twitchVoteUi.Show(ROUND_RESULTS_FADE_TIME, 0.25f);
            twitchChatAudienceText = "Pick a Riff by entering " + _gameDataHelper.GetTwitchVoteNumbersDisplay(twitchChatPickARiffHand.Count) + " in the chat.";
        }
        else if (_gameDataHelper.CanTwitchSelectNextClip())
        {
            twitchChatVotingForClip = true;
            List<string> twitchChatVoteClips = _gameDataHelper.GetTwitchVoteVideoClips();
            _twitchVoteUi.SetupClipSelectionDisplay(twitchChatVoteClips);
            _twitchVoteUi.Show(ROUND_RESULTS_FADE_TIME, 0.25f);
            twitchChatAudienceText = "Pick the next clip by entering " + _gameDataHelper.GetTwitchVoteNumbersDisplay(twitchChatVoteClips.Count) + " in the chat.";
        }

        // Uses the voice-over named in the room property, falling back to the given getter.
        Singleton<AudioManager>.Instance.PlayVoiceOverFromRoomProperties(ENTER_DUB_VO_PROP, Singleton<AudioManager>.Instance.GetEnterDubClip);
        StoreCurrentRoundDubs();
        Singleton<WaitMusic>.Instance.Play();
        WaitingForPlayersUi.Instance.StartTransition("EnterDub", _gameDataHelper.GetPlayers(), twitchChatAudienceText);
        // The last argument hides the waiting list whenever Twitch text fills that spot.
        WaitingForPlayersUi.Instance.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), false, twitchChatAudienceText == null);
        WaitingForPlayersUi.Instance.UpdateCountdown("");
        _twitchVoteUi.UpdateCountdown("");
        yield return Yielders.Get(1f);

        if (_gameDataHelper.IsHost())
        {
            int lastCountdownBeep = -1;
            int timeRunningOutStart = 10;
            int lastCountdownTime = -1;
            bool firstLoop = true;
            _noDubSubmissionsFirstLoop = false;
            // The outer loop runs at least once and repeats only while every player is still
            // waiting, so a round where nobody submitted restarts the full countdown.
            while (firstLoop || _gameDataHelper.IsWaitingForAllPlayers())
            {
                firstLoop = false;
                // Read each pass, so a restarted countdown gets the full settings time again.
                _waitingForPlayerCountdown = SaveDataManager.Instance.GetGameSettings().enterRiffTime;
                _waitingForPlayerTimeAllotted = _waitingForPlayerCountdown;
                bool playedTimeRunningOut = false;
                // Ends once the countdown passes -1, or when nobody is waiting, unless chat is
                // picking a riff, which always uses the full time.
                while
                (
                    _waitingForPlayerCountdown > -1
                    && (_gameDataHelper.IsWaitingForAPlayer() || twitchChatPickingARiff)
                )
                {
                    AudioManager.UiSfx? sfx = null;
                    AudioClip vo = null;

                    _waitingForPlayerCountdown -= Time.deltaTime;
                    // Ceiling, clamped at 0: 9.3 s shows 10, and anything from 0 down to -1 shows
                    // 0, so the last number stays up about one second before the loop ends.
                    int seconds = Mathf.CeilToInt(_waitingForPlayerCountdown);
                    if (seconds < 0)
                    {
                        seconds = 0;
                    }

                    // One beep per whole second from 10 down to 0; lastCountdownBeep stops repeats
                    // within the same second.
                    if (seconds <= timeRunningOutStart && seconds >= 0 && lastCountdownBeep != seconds)
                    {
                        lastCountdownBeep = seconds;
                        sfx = AudioManager.Instance.PlayCountdownSfx(lastCountdownBeep);
                    }

                    if (twitchChatAudienceText != null)
                    {
                        _twitchVoteUi.UpdateCountdown(Mathf.CeilToInt(seconds).ToString());
                    }
                    else
                    {
                        WaitingForPlayersUi.Instance.UpdateCountdown(Mathf.CeilToInt(seconds).ToString());
                    }
                    WaitingForPlayersUi.Instance.UpdateWaiting(
                        _gameDataHelper.GetWaitingInputForPlayerIds(),
                        true,
                        twitchChatAudienceText == null
                    );

                    // Played once per pass when under 10 s, and only if someone still hasn't
                    // submitted.
                    if (!playedTimeRunningOut && _waitingForPlayerCountdown < timeRunningOutStart)
                    {
                        if (_gameDataHelper.GetWaitingInputForPlayerIds().Count > 0)
                        {
                            vo = AudioManager.Instance.GetTimeRunningOutDubClip();
                            AudioManager.Instance.PlayVoiceOver(vo);
                        }
                        playedTimeRunningOut = true;
                    }

                    // Sent once per displayed second, with the beep and voice-over names, so
                    // streaming clients can mirror the audio and number.
                    if (lastCountdownTime != seconds && _gameDataHelper.HasStreamingClientUsers())
                    {
                        new StreamingClientEvent(
                            StreamingClientEventType.WaitingForDubInputCountdown,
                            new StreamingClientDubInputCountdownEvent
                            {
                                sfx = sfx != null ? (byte?)sfx.Value : null,
                                vo = vo != null ? vo.name : null,
                                countdown = seconds
                            }).RaiseEvent();
                    }

                    lastCountdownTime = seconds;
                    yield return null;
                }

                // if no one wrote a riff in time
                if (_gameDataHelper.IsWaitingForAllPlayers())
                {
                    // Marks this pass as empty so the quick-response achievement is blocked in the
                    // restarted countdown.
                    AudioManager.Instance.PlayVoiceOver(AudioManager.Instance.GetNoDubEnteredClip(), true);
                    _noDubSubmissionsFirstLoop = true;
                }
            }

            // The bot's entry is added only after the human countdown ends.
            if (_gameDataHelper.RiffBotPlaying())
            {
                _gameDataHelper.RiffForMeSubmitted("RIFF_BOT");
            }

            // Chat's pick is final once the countdown ends, before moderation.
            if (twitchChatPickingARiff)
            {
                _gameDataHelper.TwitchChatPickARiffVotingComplete();
                _twitchVoteUi.FadeAway(ROUND_RESULTS_FADE_TIME);
            }

            WaitingForPlayersUi.Instance.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), true, true);

            // Tells the moderator input has closed while entries still await review.
            if (_gameDataHelper.WaitingForModeration()) {
                new ModerationEvent(ModerationEventType.InputTimeExpired, null).RaiseEvent();
            }

            // From here, new submissions are dropped in OnEvent when a moderator or streaming
            // clients are present.
            _canSubmitRiffForModeration = false;

            _waitingForPlayerCountdown = RtConstants.SUBMISSION_MODERATION_COUNTDOWN;
            lastCountdownTime = -1;
            // Waits for pending moderation until the countdown passes -0.5. For example, a
            // constant of 10 gives about 10.5 s before the game moves on without the unreviewed
            // entries.
            while
            (
                _gameDataHelper.WaitingForModeration()
                && _waitingForPlayerCountdown > -0.5f
            )
            {
                _waitingForPlayerCountdown -= Time.deltaTime;
                int seconds = Mathf.CeilToInt(_waitingForPlayerCountdown);
                if (seconds < 0)
                {
                    seconds = 0;
                }

                WaitingForPlayersUi.Instance.UpdateCountdown(Mathf.CeilToInt(seconds).ToString());
                _twitchVoteUi.UpdateCountdown(Mathf.CeilToInt(seconds).ToString());
                WaitingForPlayersUi.Instance.ShowWaitingForModeratorText();

                if (lastCountdownTime != seconds && _gameDataHelper.HasStreamingClientUsers())
                {
                    new StreamingClientEvent(
                        StreamingClientEventType.WaitingForModerationInputCountdown,
                        new StreamingClientDubInputCountdownEvent
                        {
                            countdown = seconds
                        }).RaiseEvent();
                }

                lastCountdownTime = seconds;

                yield return null;
            }

            // The chat clip vote closes only after moderation, so it covers the whole input
            // period.
            if (twitchChatVotingForClip)
            {
                _gameDataHelper.TwitchChatNextClipVotingComplete();
                _twitchVoteUi.FadeAway(ROUND_RESULTS_FADE_TIME);
            }
        }
        else
        {
            // first yield makes sure we don't break here before checking for these events
            yield return null;
            // A client leaves when DubInputComplete sets RemoteClientDubInputComplete.
            while (_state == GameState.UserSubmittingDubs)
            {
                WaitingForPlayersUi.Instance.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), true, true);
                yield return null;
            }
        }

        // Runs on host and clients alike, after the input period fully ends.
        _gameDataHelper.UpdateMissedEntireInputPeriodPlayerIds();

        StartCoroutine(EndServerWaitForDubs());
    }

    /// <summary>
    /// The host tells clients input is over (clip-version filtered) and yields a frame so the event
    /// goes out first. Every peer then fades the countdown and waits 1 s of scaled time, then keeps
    /// waiting while the game is paused (timeScale 0). The close animation gets at most 0.5 s
    /// before playback starts.
    /// </summary>
    private IEnumerator EndServerWaitForDubs()
    {
        if (_gameDataHelper.IsHost())
        {
            RaiseEvent(LocalPlayEventType.DubInputComplete);
            yield return null;
        }

        WaitingForPlayersUi.Instance.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), true, true);
        
        WaitingForPlayersUi.Instance.FadeCountdown();
        if (_twitchVoteUi.IsVisible())
        {
            _twitchVoteUi.FadeAway(ROUND_RESULTS_FADE_TIME);
        }
        yield return new WaitForSeconds(1f);

        while (Mathf.Approximately(Time.timeScale, 0))
        {
            yield return null;
        }

        Singleton<WaitMusic>.Instance.Stop();
        WaitingForPlayersUi.Instance.EndTransition(true);
        float countdown = 0.5f;
        while(!WaitingForPlayersUi.Instance.IsAnimationComplete() && countdown > 0)
        {
            countdown -= Time.deltaTime;
            yield return null;
        }
        StartCoroutine(PlaybackDubs());
    }

    /// <summary>
    /// The host announces playback, stores the vote voice-over name and adds queued mid-game
    /// players when voting will happen. currentPlaybackId lets a late-joining client resume:
    /// leading dubs are dropped until that id. If the id isn't found the list empties and playback
    /// goes straight to DubPlaybackComplete. With skip-scoring or no dubs, the next video is
    /// prepared here because ShowRoundScores won't run.
    /// </summary>
    private IEnumerator PlaybackDubs(string currentPlaybackId = null)
    {
        HeaderRoomInfo.Instance.Show(HeaderRoomInfo.HEADER_FULL_ALPHA);
        Singleton<WaitMusic>.Instance.Stop();
        UpdateState(GameState.PlayingBackSubmittedDubs);
        if (_gameDataHelper.IsHost())
        {
            RaiseEvent(LocalPlayEventType.PlayingBackDubs);
            SetRoomProperty(VOTE_VO_PROP, Singleton<AudioManager>.Instance.GetVoteTimeClip().name);
            TwitchManager.Instance.CheckAndReconnect();
            if (!_gameDataHelper.SkipScoreAndVoting())
            {
                _gameDataHelper.ProcessQueuedMidGamePlayers();
            }
            yield return null;
        }

        List<SubmittedDub> dubs = _gameDataHelper.GetApprovedDeduplicatedCurrentRoundDubs(true);
        if (!string.IsNullOrWhiteSpace(currentPlaybackId))
        {
            while (dubs.Count > 0 && dubs[0].id != currentPlaybackId)
            {
                dubs.RemoveAt(0);
            }
        }
        if (_gameDataHelper.SkipScoreAndVoting() || dubs.Count == 0)
        {
            PrepareNextRoundVideo();
        }
        if (dubs.Count > 0)
        {
            // The playback UI calls DubPlaybackComplete when done, through the callback set in
            // Awake.
            _submittedDubPlaybackUi.PlayDubs(_currentClip, dubs);
        }
        else
        {
            DubPlaybackComplete();
        }
    }

    private void HideDubPlaybackUi()
    {
        _submittedDubPlaybackUi.gameObject.SetActive(false);
        _submittedDubPlaybackUi.DisposeVideoPlayers();
    }

    /// <summary>
    /// InitWaitingForVotes returns the dubs to vote on keyed by id, or null when nothing can be
    /// voted on. In skip-scoring mode a remote client plays The End only if it is already prepared,
    /// and the host either ends the game on the last round or goes to the next round. Without
    /// votable dubs, the host goes to results after the black fade while clients wait for
    /// ShowingRoundScores. Otherwise the host opens voting and every peer waits for votes.
    /// </summary>
    public void DubPlaybackComplete()
    {
        Dictionary<string, Dictionary<string, object>> roundDubsByDubIds = _gameDataHelper.InitWaitingForVotes();
        HideDubPlaybackUi();
        if (_gameDataHelper.SkipScoreAndVoting())
        {
            if (_gameDataHelper.IsRemoteClient())
            {
                if (_theEndVideo.IsVideoPrepared())
                {
                    PlayTheEnd();
                }
                return;
            }
            if (_gameDataHelper.IsLastRound())
            {
                CheckGenerateCastCreditNames();
                PlayTheEnd();
                return;
            }
            else
            {
                Singleton<ResultsMusic>.Instance.Play();
                StartNextRound();
                return;
            }
        }
        if (roundDubsByDubIds == null)
        {
            if (_gameDataHelper.IsHost())
            {
                LivingRoomUi.Instance.BackFromBlack(DisplayVotingResults);
            }
            else
            {
                LivingRoomUi.Instance.BackFromBlack(null);
            }
        }
        else
        {
            if (_gameDataHelper.IsHost())
            {
                RaiseEvent(LocalPlayEventType.VoteTime, roundDubsByDubIds);
                StoreCurrentRoundDubs();
                TwitchManager.Instance.CheckAndReconnect();
            }
            StartCoroutine(ServerWaitForVotes());
        }
    }

    /// <summary>
    /// Thin wrappers so room property writes go through Utils.
    /// </summary>
    public void SetRoomProperty(string name, object value)
    {
        Utils.SetRoomProperty(name, value);
    }

    public void SetRoomProperties(Dictionary<string, object> properties)
    {
        Utils.SetRoomProperties(properties);
    }

    /// <summary>
    /// Publishes the voting dubs as the "current_round_dubs" room property.
    /// </summary>
    private void StoreCurrentRoundDubs()
    {
        SetRoomProperty("current_round_dubs", _gameDataHelper.GetVotingDubs());
    }

    /// <summary>
    /// Voting phase on every peer. A Twitch audience votes through chat, but not on dubs that list
    /// "TWITCH_CHAT" as a player. The host counts down the vote time: it freezes while paused,
    /// beeps from 5, and takes a snapshot of audience ids once the countdown reaches
    /// RtConstants.MIN_VOTE_TIME_KICK_AUDIENCE. Clients loop until VoteInputComplete changes their
    /// state.
    /// </summary>
    private IEnumerator ServerWaitForVotes()
    {
        HideDubPlaybackUi();
        WaitingForPlayersUi.Instance.ShowCharacters();
        HeaderRoomInfo.Instance.Show();
        UpdateState(GameState.VotingOnDubs);
        Singleton<WaitMusic>.Instance.Play();
        string twitchChatAudienceText = null;

        bool twitchAudience = _gameDataHelper.HasTwitchAudience();
        if (twitchAudience)
        {
            var twitchChatDubs = _gameDataHelper.GetApprovedDeduplicatedCurrentRoundDubs(false)
                .Where(x => !x.playerIDs.Contains("TWITCH_CHAT")).ToList();
            _twitchVoteUi.Setup(twitchChatDubs);
            _twitchVoteUi.Show(ROUND_RESULTS_FADE_TIME, 0.25f);
            twitchChatAudienceText = "Vote by entering " + _gameDataHelper.GetTwitchVoteNumbersDisplay(twitchChatDubs.Count) + " in the chat.";
        }

        Singleton<AudioManager>.Instance.PlayVoiceOverFromRoomProperties(VOTE_VO_PROP, Singleton<AudioManager>.Instance.GetVoteTimeClip);
        WaitingForPlayersUi.Instance.StartTransition("Vote", _gameDataHelper.GetPlayers(), twitchChatAudienceText);
        WaitingForPlayersUi.Instance.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), false, !twitchAudience);
        WaitingForPlayersUi.Instance.UpdateCountdown("");
        _twitchVoteUi.UpdateCountdown("");
        List<string> audienceCheckKick = null;

        yield return Yielders.Get(1f);

        if (_gameDataHelper.IsHost())
        {
            _waitingForPlayerCountdown = SaveDataManager.Instance.GetGameSettings().voteTime;
            _waitingForPlayerTimeAllotted = _waitingForPlayerCountdown;
            bool playedTimeRunningOut = false;
            int timeRunningOutStart = 5;
            int lastCountdownBeep = -1;
            int lastCountdownTime = -1;
            while
            (
                _waitingForPlayerCountdown > -1
                && (_gameDataHelper.IsWaitingForAPlayer() || twitchAudience)
            )
            {
                // Unlike the dub countdown, this loop stops counting while the game is paused.
                while (Mathf.Approximately(Time.timeScale, 0))
                {
                    yield return null;
                }

                AudioManager.UiSfx? sfx = null;
                AudioClip vo = null;

                _waitingForPlayerCountdown -= Time.deltaTime;

                // Taken once; if every player votes before that point, the list stays null.
                if (audienceCheckKick == null && _waitingForPlayerCountdown <= RtConstants.MIN_VOTE_TIME_KICK_AUDIENCE)
                {
                    audienceCheckKick = _gameDataHelper.GetAudienceUserIds();
                }

                int seconds = Mathf.CeilToInt(_waitingForPlayerCountdown);
                if (seconds < 0)
                {
                    seconds = 0;
                }

                if (seconds <= timeRunningOutStart && seconds >= 0 && lastCountdownBeep != seconds)
                {
                    lastCountdownBeep = seconds;
                    sfx = AudioManager.Instance.PlayCountdownSfx(lastCountdownBeep);
                }

                if (twitchAudience)
                {
                    _twitchVoteUi.UpdateCountdown(Mathf.CeilToInt(seconds).ToString());
                }
                else
                {
                    WaitingForPlayersUi.Instance.UpdateCountdown(Mathf.CeilToInt(seconds).ToString());
                }
                WaitingForPlayersUi.Instance.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), true, !twitchAudience);

                if (!playedTimeRunningOut && _waitingForPlayerCountdown < timeRunningOutStart)
                {
                    if (_gameDataHelper.GetWaitingInputForPlayerIds().Count > 0)
                    {
                        vo = AudioManager.Instance.GetTimeRunningOutVoteClip();
                        AudioManager.Instance.PlayVoiceOver(vo);
                    }
                    playedTimeRunningOut = true;
                }

                // Includes the ids still waiting, which a late joiner needs to rebuild its waiting
                // list.
                if (lastCountdownTime != seconds && _gameDataHelper.HasStreamingClientUsers())
                {
                    new StreamingClientEvent(
                        StreamingClientEventType.WaitingForVotesCountdown,
                        new StreamingClientVoteCountdownEvent
                        {
                            sfx = sfx != null ? (byte?)sfx.Value : null,
                            vo = vo != null ? vo.name : null,
                            countdown = seconds,
                            playerIDs = _gameDataHelper.GetWaitingInputForPlayerIds()
                        }).RaiseEvent();
                }

                lastCountdownTime = seconds;
                yield return null;
            }
        }
        else
        {
            // first yield makes sure we don't break here before checking for votes
            yield return null;
            while (_state == GameState.VotingOnDubs)
            {
                WaitingForPlayersUi.Instance.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), true, true);
                yield return null;
            }
        }

        _gameDataHelper.UpdateMissedEntireInputPeriodPlayerIds();

        StartCoroutine(EndServerWaitForVotes(audienceCheckKick));
    }

    /// <summary>
    /// audienceCheckKick is null when a late joiner calls this from VoteInputComplete. The host
    /// tells streaming clients voting is over, then everyone fades the countdown and waits 1 s.
    /// Without a Twitch audience the host checks the audience snapshot for members to kick. Only
    /// the host moves to results; clients wait for ShowingRoundScores.
    /// </summary>
    private IEnumerator EndServerWaitForVotes(List<string> audienceCheckKick = null)
    {
        bool twitchAudience = _gameDataHelper.HasTwitchAudience();
        if (_gameDataHelper.IsHostWithStreamingClients())
        {
            RaiseEvent(LocalPlayEventType.VoteInputComplete);
            yield return null;
        }


        WaitingForPlayersUi.Instance.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds(), true, false);
        WaitingForPlayersUi.Instance.FadeCountdown();
        
        if (_twitchVoteUi.IsVisible())
        {
            _twitchVoteUi.FadeAway(ROUND_RESULTS_FADE_TIME);
        }

        yield return new WaitForSeconds(1);

        WaitingForPlayersUi.Instance.EndTransition(false);

        if (!twitchAudience && _gameDataHelper.IsHost())
        {
            _gameDataHelper.CheckWaitingAudienceToKick(audienceCheckKick);
        }

        if (_gameDataHelper.IsHost())
        {
            DisplayVotingResults();
        }
    }

    /// <summary>
    /// Reached by the host directly and by clients through the ShowingRoundScores event.
    /// </summary>
    private void DisplayVotingResults()
    {
        _waitingToJoinUi.gameObject.SetActive(false);
        UpdateState(GameState.DisplayingVotingResults);
        StartCoroutine(ShowRoundScores());
    }

    /// <summary>
    /// Reads the round number first, because the results UI and the last-round branch must use this
    /// round. The host sends scores only when streaming clients exist (null content otherwise) and
    /// yields a frame after sending. Results play, then a normal round zooms to black into
    /// StartNextRound (a no-op on clients), and the last round clears results, waits 0.2 s and
    /// zooms into The End.
    /// </summary>
    private IEnumerator ShowRoundScores()
    {
        _gameDataHelper.ProcessQueuedMidGamePlayers();
        int currentRound = _gameDataHelper.GetCurrentRound();
        HideDubPlaybackUi();
        Singleton<WaitMusic>.Instance.Stop();

        var entries = _gameDataHelper.GetRoundScores();

        if (_gameDataHelper.IsHost())
        {
            Dictionary<string, object>[] streamingClientEntries = null;
            if (_gameDataHelper.HasStreamingClientUsers())
            {
                streamingClientEntries = (from x in entries select x.ToStreamingClientDict()).ToArray();
            }

            PhotonNetwork.RaiseEvent(
                (byte)LocalPlayEventType.ShowingRoundScores,
                streamingClientEntries,
                DEFAULT_EVENT_OPTIONS,
                SendOptions.SendReliable
            );

            if (streamingClientEntries != null)
            {
                yield return null;
            }
        }

        PrepareNextRoundVideo();
        CheckGenerateCastCreditNames();
        yield return StartCoroutine(_roundResultsUi.DisplayResults(entries, currentRound, _gameDataHelper.IsLastRound(currentRound)));

        if (!_gameDataHelper.IsLastRound(currentRound))
        {
            LivingRoomUi.Instance.ZoomToBlack(StartNextRound);
        }
        else
        {
            float fadeOutTime = ROUND_RESULTS_FADE_TIME;
            yield return StartCoroutine(_roundResultsUi.ClearResultsEndOfGame(fadeOutTime));
            yield return Yielders.Get(0.2f);
            LivingRoomUi.Instance.ZoomToBlack(PlayTheEnd);
        }
    }

    /// <summary>
    /// Host only, last round only; the flag leaves scores off the cast credits when scoring was
    /// skipped.
    /// </summary>
    private void CheckGenerateCastCreditNames()
    {
        if (_gameDataHelper.IsLastRound() && _gameDataHelper.IsHost())
        {
            _creditsUi.GenerateCastCreditInfo(_gameDataHelper.GetCurrentLeaderboardEntries(), !_gameDataHelper.SkipScoreAndVoting());
        }
    }

    /// <summary>
    /// On the last round the host picks The End clip, tells streaming clients, and stores it as
    /// "theEndClip" so a late joiner can prepare it from the PlayTheEndClip handler. Otherwise it
    /// prepares the next round card, for example card 3 after round 2.
    /// </summary>
    private void PrepareNextRoundVideo()
    {
        if (_gameDataHelper.IsLastRound())
        {
            if (!_gameDataHelper.IsHost())
            {
                return;
            }
            string theEndClip = _theEndVideo.PrepareVideo();
            if (_gameDataHelper.HasStreamingClientUsers())
            {
                RaiseEvent(LocalPlayEventType.PrepareTheEndClip, new Dictionary<string, object>
                {
                    { "clip", theEndClip }
                });
            }

            Utils.SetRoomProperty("theEndClip", theEndClip);
        }
        else
        {
            _roundCards.PrepareRoundVideo(_gameDataHelper.GetCurrentRound() + 1);
        }
    }

    /// <summary>
    /// The host with streaming clients starts their copy too; the local one uses the standard fade
    /// time.
    /// </summary>
    private void PlayTheEnd()
    {
        LivingRoomUi.Instance.ShowBlack();
        if (_gameDataHelper.IsHostWithStreamingClients())
        {
            RaiseEvent(LocalPlayEventType.PlayTheEndClip);
        }
        PlayTheEnd(ROUND_RESULTS_FADE_TIME);
    }

    private void PlayTheEnd(float transitionTime)
    {
        StartCoroutine(PlayTheEndRoutine(transitionTime));
    }

    /// <summary>
    /// Polls until the video ends, frees its player, then moves to credits.
    /// </summary>
    private IEnumerator PlayTheEndRoutine(float transitionTime = 0.3f)
    {
        _theEndVideo.PlayMovie(transitionTime);
        while (!_theEndVideo.IsVideoComplete())
        {
            yield return null;
        }

        _theEndVideo.Hide();
        _theEndVideo.DisposeVideoPlayer();

        ShowCredits(transitionTime);
    }

    /// <summary>
    /// The host's PlayCredits lets late joiners at a sync point jump straight to credits.
    /// </summary>
    private void ShowCredits(float transitionTime = 0.3f)
    {
        LivingRoomUi.Instance.ShowBlack();
        if (_gameDataHelper.IsHost())
        {
            RaiseEvent(LocalPlayEventType.PlayCredits);
        }
        StartCoroutine(ShowCreditsRoutine(transitionTime));
    }

    /// <summary>
    /// Also reached directly from StartNextRound when the game is complete. It saves pending dub
    /// data, shows credits and polls until the next-game UI may appear. WaitingForNextGame makes
    /// CanPause return false. The host then tells clients it is ready before raising the next-game
    /// UI.
    /// </summary>
    private IEnumerator ShowCreditsRoutine(float fadeBgTime = 0.3f)
    {
        DubForMeManager.Instance.CheckNeedSave();
        _creditsUi.DisplayCredits(_gameDataHelper.GetEndOfGameScores(), fadeBgTime, !_gameDataHelper.SkipScoreAndVoting());
        while (!_creditsUi.CanShowNextGameUi())
        {
            yield return null;
        }

        UpdateState(GameState.WaitingForNextGame);
        if (_gameDataHelper.IsHost())
        {
            PhotonNetwork.RaiseEvent((byte)LocalPlayEventType.ReadyForNextGameEvent, null, DEFAULT_EVENT_OPTIONS, SendOptions.SendReliable);
        }
        _nextGameUi.Raise(_creditsUi);
    }

    /// <summary>
    /// Sends the player's internal id and current nickname to everyone else.
    /// </summary>
    public void PlayerNameChanged(Player player)
    {
        var eventData = new Dictionary<string, string>
        {
            {"playerID", player.GetInternalPlayerID()},
            {"name", player.NickName}
        };

        PhotonNetwork.RaiseEvent((byte)LocalPlayEventType.PlayerNameChange, eventData, DEFAULT_EVENT_OPTIONS, SendOptions.SendReliable);
    }

    /// <summary>
    /// Three routes out. With the lobby showing, the logo reappears and the pizza box lowers; its
    /// callback hides the lobby and calls this again, which now takes a later branch. When
    /// connected, it disconnects and OnDisconnected, seeing the flag set here, loads the menu.
    /// Otherwise it loads the menu directly.
    /// </summary>
    public void ReturnToMenu()
    {
        _intentionalDisconnect = true;
        if (_waitingToJoinUi.gameObject.activeInHierarchy)
        {
            LivingRoomUi.Instance.SetLogoVisibility(true);
            _waitingToJoinUi.LowerPizzaBox(WaitForPizzaBeforeQuitComplete, true);
        }
        else if (PhotonNetwork.IsConnected)
        {
            _mainUi.SetActive(false);
            _state = GameState.Disconnecting;
            PhotonNetwork.Disconnect();
        }
        else
        {
            LoadMenu();
        }
    }

    private void WaitForPizzaBeforeQuitComplete()
    {
        _waitingToJoinUi.gameObject.SetActive(false);
        ReturnToMenu();
    }

    /// <summary>
    /// PUN entry point. It counts as user activity for screen dimming and runs the checks with the
    /// Twitch login requirement on.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        ScreenDimmingManager.Instance.ReportUserActivity();
        OnPlayerEnteredRoom(newPlayer, true);
    }

    /// <summary>
    /// Admission checks in order; each rejection sends a kick or notice and returns. Moderators are
    /// handled first (host only). Unity app players are then checked for streaming allowed,
    /// capacity, online membership, cross-play (a non-"STEAM" platform is rejected when cross-play
    /// is off) and the ban list, and registered on success. Browser players are checked for the
    /// reserved "RIFF_BOT" id, Twitch login, an earlier kick and a duplicate id in the lobby. After
    /// that they join the lobby, or the audience mid-game.
    /// </summary>
    private void OnPlayerEnteredRoom(Player newPlayer, bool checkTwitchLogin)
    {
        if (newPlayer.IsModerator())
        {
            if (_gameDataHelper.IsRemoteClient())
            {
                return;
            }

            // Without the moderator setting enabled, the host sends a NotEnabled moderation event
            // instead of starting the password timer.
            if (!SaveDataManager.Instance.GetGameSettings().AllowModerator())
            {
                var eventData = new ModerationEvent(ModerationEventType.NotEnabled, null);
                eventData.RaiseEvent();
                return;
            }

            StartCoroutine(AutoModeratorLoginKick(newPlayer));
            return;
        }

        string playerId = newPlayer.GetInternalPlayerID();

        if (newPlayer.IsUnityAppPlayer())
        {
            if (!GameDataHelper.Instance.IsHost())
            {
                return;
            }

            // if host user does not allow streaming clients kick here
            if (!GameDataHelper.Instance.AllowStreamingClients())
            {
                new StreamingClientEvent(
                    StreamingClientEventType.KickStreamingClientUser,
                    new StreamingClientKickClientEvent
                    {
                        playerId = playerId,
                        kickType = StreamingClientKickClientType.StreamingClientsNotAllowed
                    }
                ).RaiseEvent();
                return;
            }

            if (GameDataHelper.Instance.HasMaxStreamingClientUsers())
            {
                new StreamingClientEvent(
                    StreamingClientEventType.KickStreamingClientUser,
                    new StreamingClientKickClientEvent
                    {
                        playerId = playerId,
                        kickType = StreamingClientKickClientType.StreamingClientsFull
                    }
                ).RaiseEvent();
                return;
            }
            
            // kick player if not subscribed to online membership service
            if (!MatchMakingManager.Instance.HasOnlineMembership())
            {
                new StreamingClientEvent(
                    StreamingClientEventType.KickStreamingClientUser,
                    new StreamingClientKickClientEvent
                    {
                        playerId = playerId,
                        kickType = StreamingClientKickClientType.ConsoleMultiPlayerBocked
                    }
                ).RaiseEvent();
                return;
            }

            if (!MatchMakingManager.Instance.AllowCrossPlay() && newPlayer.GetPlatformId() != "STEAM")
            {
                new StreamingClientEvent(
                    StreamingClientEventType.KickStreamingClientUser,
                    new StreamingClientKickClientEvent
                    {
                        playerId = playerId,
                        kickType = StreamingClientKickClientType.CrossPlayBlockedByHost
                    }
                ).RaiseEvent();
                return;
            }

            if (GameDataHelper.BANNED_REMOTE_CLIENT_IDS.Contains(playerId))
            {
                new StreamingClientEvent(
                    StreamingClientEventType.KickStreamingClientUser,
                    new StreamingClientKickClientEvent
                    {
                        playerId = playerId,
                        kickType = StreamingClientKickClientType.BlockedByHost
                    }
                ).RaiseEvent();
                return;
            }

            // Accepted: listeners are notified, this device joins the voice channel named after
            // the room, and the player gets a RemoteClientConfirmed event.
            onPhotonUnityAppPlayerChangedEvent?.Invoke();
            VoiceChatManager.Instance.CheckLoginAndConnectToChannel(PhotonNetwork.CurrentRoom.Name);
            new StreamingClientEvent(
                StreamingClientEventType.RemoteClientConfirmed,
                new StreamingClientPlayerSpecificEvent
                {
                    playerId = playerId
                }
            ).RaiseEvent();
            // The second argument is true when the player joins after the lobby, in which case the
            // minimum clip patch version is worked out again since the newcomer may lack newer
            // clips.
            GameDataHelper.Instance.StreamingClientUserJoined(newPlayer, _state != GameState.WaitingForPlayersToJoin);
            if (_state == GameState.WaitingForPlayersToJoin)
            {
                _waitingToJoinUi.UpdateFriendInviteVisible();
            }
            else
            {
                _gameDataHelper.DetermineMinClipPatchVersion();
            }
            return;
        }
        
        if (GameDataHelper.Instance.IsRemoteClient())
        {
            return;
        }

        // "RIFF_BOT" is the bot's own id, so a player claiming it is kicked.
        if (playerId == "RIFF_BOT")
        {
            PhotonNetwork.RaiseEvent((byte)LocalPlayEventType.KickPlayerImpersonateRiffBot, newPlayer.ActorNumber, DEFAULT_EVENT_OPTIONS, SendOptions.SendReliable);
            return;
        }

        // checkTwitchLogin is false only when CheckTwitchLogin re-enters after a verified token,
        // so a player isn't queued twice.
        if (checkTwitchLogin && Utils.RequireTwitchLogin())
        {
            _waitingTwitchLogin.Add(newPlayer);
            StartCoroutine(AutoTwitchLoginKick(newPlayer));
            return;
        }

        if (_gameDataHelper.CheckNewPlayerWasPreviouslyKicked(playerId))
        {
            RaiseKickPlayerEvent(playerId);
            return;
        }

        if (_state == GameState.WaitingForPlayersToJoin)
        {
            // Another actor with the same internal id means the same user joined twice; the newer
            // one is kicked.
            foreach (int key in PhotonNetwork.CurrentRoom.Players.Keys)
            {
                Player player = PhotonNetwork.CurrentRoom.Players[key];
                if (player.ActorNumber == newPlayer.ActorNumber)
                {
                    continue;
                }

                if (player.GetInternalPlayerID() == playerId)
                {
                    PhotonNetwork.RaiseEvent((byte)LocalPlayEventType.AlreadyJoinedFromBrowserKickPlayer, newPlayer.ActorNumber, DEFAULT_EVENT_OPTIONS, SendOptions.SendReliable);
                    return;
                }
            }
            _waitingToJoinUi.PlayerEnteredRoom(newPlayer);
        }
        else
        {
            _gameDataHelper.CheckAddAudienceMember(newPlayer);
        }
    }

    /// <summary>
    /// The player is listed before the 5 s wait. If a valid VerifyPassword hasn't removed it by
    /// then, an InvalidPassword event goes out for that player.
    /// </summary>
    private IEnumerator AutoModeratorLoginKick(Player player)
    {
        _waitingModerationLogin.Add(player);
        yield return Yielders.Get(5);
        if (_waitingModerationLogin.Contains(player))
        {
            _waitingModerationLogin.Remove(player);
            new ModerationEvent(ModerationEventType.InvalidPassword, new ModerationPlayerEvent
                {
                    playerId = player.GetInternalPlayerID()
                }).RaiseEvent();
        }
    }

    /// <summary>
    /// The caller has already listed the player. Either a VerifyTwitchAccessToken event or
    /// CheckTwitchLogin removes it; otherwise the player is kicked after 5 s.
    /// </summary>
    private IEnumerator AutoTwitchLoginKick(Player player)
    {
        yield return Yielders.Get(5);
        if (_waitingTwitchLogin.Contains(player))
        {
            _waitingTwitchLogin.Remove(player);
            RaiseRequireTwitchLoginEvent(player);
        }
    }

    /// <summary>
    /// Removes the player from the pending list first so the 5 s timer can't also kick them. An
    /// empty token, an HTTP error or a response that can't be parsed all lead to a kick; an empty
    /// data array, for example, throws on index 0 and is caught. On success the Twitch display
    /// name, cut to RtConstants.MAX_PLAYER_NAME_LENGTH characters, becomes the nickname, and the
    /// remaining admission checks run.
    /// </summary>
    private IEnumerator CheckTwitchLogin(Player player, string accessToken)
    {
        _waitingTwitchLogin.Remove(player);
        if (string.IsNullOrWhiteSpace(accessToken))
        {
            RaiseRequireTwitchLoginEvent(player);
            yield break;
        }

        System.Collections.Hashtable headers = new System.Collections.Hashtable();
        headers.Add("Authorization", "Bearer " + accessToken);
        headers.Add("Client-Id", "TWITCH_CLIENT_ID");

        // Queries the Twitch Helix users endpoint with the player's bearer token; the first entry
        // in its data array is the token's owner.
        using var www = new WWW("https://api.twitch.tv/helix/users/", null, headers);
        yield return www;

        if (www.error != null)
        {
            RaiseRequireTwitchLoginEvent(player);
            yield break;
        }

        try
        {
            var userData = JsonUtility.FromJson<TwitchUserData>(www.text);
            string twitchDisplayName = userData.data[0].display_name;
            if (twitchDisplayName.Length > RtConstants.MAX_PLAYER_NAME_LENGTH)
            {
                twitchDisplayName = twitchDisplayName.Substring(0, RtConstants.MAX_PLAYER_NAME_LENGTH);
            }
            player.NickName = twitchDisplayName;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            RaiseRequireTwitchLoginEvent(player);
            yield break;
        }

        OnPlayerEnteredRoom(player, checkTwitchLogin: false);
    }

    /// <summary>
    /// Targeted at the player alone, with their internal id as payload.
    /// </summary>
    private void RaiseRequireTwitchLoginEvent(Player player)
    {
        RaiseEvent(LocalPlayEventType.KickPlayerInvalidTwitchLogin, new Dictionary<string, object>
        {
            { "id", player.GetInternalPlayerID() }
        }, player.GetTargetedEventOptions());
    }

    /// <summary>
    /// A remote client whose host left quits with an alert, marking the disconnect as intended and
    /// switching its helper to host mode first. A leaving Unity app player is removed from the
    /// helper on every peer. The remaining cleanup is host-side: moderators, lobby invite
    /// visibility, and leaving voice chat when no streaming clients remain. Browser players leave
    /// the lobby or the audience depending on the phase.
    /// </summary>
    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        ScreenDimmingManager.Instance.ReportUserActivity();
        if (GameDataHelper.Instance.IsRemoteClient() && otherPlayer.IsServer())
        {
            _intentionalDisconnect = true;
            GameDataHelper.Instance.SetIsHost(true);
            AlertUi.Instance.Open(AlertType.RemoteHostDisconnected);
            Quit();
            return;
        }

        bool isUnityAppPlayer = otherPlayer.IsUnityAppPlayer();
        if (isUnityAppPlayer)
        {
            onPhotonUnityAppPlayerChangedEvent?.Invoke();

           GameDataHelper.Instance.StreamingClientUserLeft(otherPlayer);
        }

        if (GameDataHelper.Instance.IsRemoteClient())
        {
            return;
        }

        if (otherPlayer.IsModerator())
        {
            _gameDataHelper.CheckRemoveModerator(otherPlayer);
            return;
        }

        if (isUnityAppPlayer)
        {
            if (_state == GameState.WaitingForPlayersToJoin)
            {
                _waitingToJoinUi.UpdateFriendInviteVisible();
            }

            if (_gameDataHelper.IsHost() && !_gameDataHelper.HasStreamingClientUsers())
            {
                VoiceChatManager.Instance.DisconnectAndLogout();
            }
            return;
        }

        if (_state == GameState.WaitingForPlayersToJoin)
        {
            _waitingToJoinUi.PlayerLeftRoom(otherPlayer);
        }
        else
        {
            _gameDataHelper.CheckRemoveAudienceMember(otherPlayer);
        }
    }

    /// <summary>
    /// Routes every disconnect. Only unexpected ones are logged as errors. A new-room request
    /// reloads the scene when there's no menu, or reconnects as host without the title animation. A
    /// requested disconnect goes to the menu. A dropped connection after joining shows
    /// Disconnected, and a failure before that shows CouldNotConnect. Both alerts call ReturnToMenu
    /// when closed.
    /// </summary>
    public override void OnDisconnected(DisconnectCause cause)
    {
        RemoteViewerInfoUi.Instance.Clear();

        if (!_intentionalDisconnect && !_createNewRoomOnDisconnect)
        {
            Debug.LogError("Disconnected from Photon - cause: " + cause);
        }

        WtdTtsManager.Instance.SilenceAll();
        if (_createNewRoomOnDisconnect)
        {
            if (LocalPlayWebMenu.Instance == null)
            {
                SceneManager.LoadScene("LocalPlayWebMenu");
            }
            else
            {
                ConnectToServerAndPlayGame(false);
            }
        }
        else if (_intentionalDisconnect)
        {
            LoadMenu();
        }
        else if (LivingRoomUi.Instance.GetConnectToPhotonUi().HasConnected())
        {
            DisplayAlertMessage(AlertType.Disconnected);
        }
        else
        {
            DisplayCouldNotConnectMessage();
        }
    }

    public void DisplayCouldNotConnectMessage()
    {
        DisplayAlertMessage(AlertType.CouldNotConnect);
    }

    public void DisplayAlertMessage(AlertType alertType)
    {
        AlertUi.Instance.Open(alertType, ReturnToMenu);
    }

    /// <summary>
    /// Standalone game scenes load the menu scene. Otherwise it frees every video player, stops all
    /// coroutines of this manager, hands control back to the menu and goes Inactive, so the next
    /// Update switches the component off.
    /// </summary>
    private void LoadMenu()
    {
        if (LocalPlayWebMenu.Instance == null)
        {
            SceneManager.LoadScene("LocalPlayWebMenu");
        }
        else
        {
            _gameIntro.DisposeVideoPlayer();
            _roundCards.DisposeVideoPlayer();
            _theEndVideo.DisposeVideoPlayer();
            _creditsUi.DisposeVideoPlayers();
            StopAllCoroutines();
            LocalPlayWebMenu.Instance.ReturnedToMenuFromGame();
            _state = GameState.Inactive;
            _mainUi.SetActive(false);

            AudioManager.Instance.CleanupAudioSources();

            LocalPlayWebPauseGame.Instance.Reset();
            LocalPlayWebPauseGame.Instance.DisposeVideoPlayers();
        }
    }

    /// <summary>
    /// Chat votes count only while this object is active. During input, chat picks a riff when
    /// Twitch can play, otherwise votes the next clip. During voting it votes on dubs. Other phases
    /// ignore chat.
    /// </summary>
    public void OnTwitchChatVote(TwitchUser user, string votedFor)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        switch (_state)
        {
            case GameState.UserSubmittingDubs:
                if (_gameDataHelper.CanTwitchPlay())
                {
                    _gameDataHelper.TwitchChatPickARiffVoteSubmitted(user, votedFor);
                }
                else if (_gameDataHelper.CanTwitchSelectNextClip())
                {
                    _gameDataHelper.TwitchChatNextClipVoteSubmitted(user, votedFor);
                }
                break;
            case GameState.VotingOnDubs:
                _gameDataHelper.TwitchChatVoteSubmitted(user, votedFor);
                break;
        }
    }

    /// <summary>
    /// Only non-hosts react, since the host wrote the values itself, and only to a change in the
    /// roster and colour list.
    /// </summary>
    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        if (_gameDataHelper.IsHost())
        {
            return;
        }

        if (propertiesThatChanged.ContainsKey(PLAYER_AND_COLOR_PROP))
        {
            LoadPlayersAndColorsFromRoomProperties();
        }
    }

    /// <summary>
    /// Replaces the helper's roster and the theatre characters with the host's published list.
    /// </summary>
    public void LoadPlayersAndColorsFromRoomProperties()
    {
        var players = PlayerAndColor.Deserialize(PhotonNetwork.CurrentRoom.CustomProperties.Get(PLAYER_AND_COLOR_PROP));
        _gameDataHelper.SetPlayersAndColors(players);
        WaitingForPlayersUi.Instance.InitPlayers(players);
    }

    /// <summary>
    /// Handles every Photon event this peer receives. Codes that match no case fall through the
    /// switch. Most cases first check whether this peer is host or client and the current state, so
    /// events that arrive late or out of phase are dropped.
    /// </summary>
    public void OnEvent(EventData photonEvent)
    {
        var eventType = (LocalPlayEventType)photonEvent.Code;
        switch (eventType)
        {
            // Host side of a typed dub. It is dropped outside the input phase, on remote clients,
            // and after moderation closed input. The achievement checks run before parsing: with
            // 60 s allotted and 56 left, elapsed is 4, so QUICK_RIFF_RESPONSE unlocks; 2 s or less
            // left unlocks LAST_SECOND_RESPONSE.
            case LocalPlayEventType.DubSubmitted:
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (_state != GameState.UserSubmittingDubs)
                {
                    return;
                }
                if (_gameDataHelper.IsRemoteClient())
                {
                    return;
                }

                if (_gameDataHelper.HasModerator() && !_canSubmitRiffForModeration)
                {
                    return;
                }

                if (_gameDataHelper.IsHostWithStreamingClients() && !_canSubmitRiffForModeration)
                {
                    return;
                }

                if (!_noDubSubmissionsFirstLoop && _waitingForPlayerTimeAllotted - _waitingForPlayerCountdown <= 5)
                {
                    AchievementManager.UnlockAchievement(Achievement.QUICK_RIFF_RESPONSE, true);
                }

                if (_waitingForPlayerCountdown <= 2)
                {
                    AchievementManager.UnlockAchievement(Achievement.LAST_SECOND_RESPONSE, true);
                }

                var dubData = JsonUtility.FromJson<LocalPlayDubSubmission>((string)photonEvent.CustomData);
                _gameDataHelper.WriteARiffSubmitted(dubData);
                break;
            // Same gates and achievements as DubSubmitted, plus a check that pick-a-riff mode is
            // on.
            case LocalPlayEventType.PickARiffSubmitted:
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (_gameDataHelper.IsRemoteClient())
                {
                    return;
                }

                if (_gameDataHelper.GetGameMode() != GameMode.PickARiff)
                {
                    return;
                }

                if (_state != GameState.UserSubmittingDubs)
                {
                    return;
                }

                if (_gameDataHelper.HasModerator() && !_canSubmitRiffForModeration)
                {
                    return;
                }

                if (_gameDataHelper.IsHostWithStreamingClients() && !_canSubmitRiffForModeration)
                {
                    return;
                }

                if (!_noDubSubmissionsFirstLoop && _waitingForPlayerTimeAllotted - _waitingForPlayerCountdown <= 5)
                {
                    AchievementManager.UnlockAchievement(Achievement.QUICK_RIFF_RESPONSE, true);
                }

                if (_waitingForPlayerCountdown <= 2)
                {
                    AchievementManager.UnlockAchievement(Achievement.LAST_SECOND_RESPONSE, true);
                }

                var riffSubData = JsonUtility.FromJson<PickARiffSubmission>((string)photonEvent.CustomData);
                _gameDataHelper.PickARiffSubmitted(riffSubData.id, riffSubData.playerID, riffSubData.riffID, Utils.GetGenderFromString(riffSubData.gender), riffSubData.languageCode);
                break;
            // The host refreshes only the requester's hand, then publishes the new refresh counts
            // and all hands as room properties. The response carries the requester id, all hands
            // and the script, so every client can redraw.
            case LocalPlayEventType.PickARiffRefreshHandRequest:
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (_gameDataHelper.IsRemoteClient())
                {
                    return;
                }

                if (_gameDataHelper.GetGameMode() != GameMode.PickARiff)
                {
                    return;
                }

                if (_state != GameState.UserSubmittingDubs)
                {
                    return;
                }

                string requestPlayerID = JsonUtility.FromJson<PlayerIdData>((string)photonEvent.CustomData).playerID;
                _gameDataHelper.RefreshPlayersHand(requestPlayerID);
                Dictionary<string, Dictionary<string, string>> handData = _pickARiffHelper.GetPlayerHandJsonData();
                SetRoomProperties(new Dictionary<string, object>
                {
                    { REFRESH_HAND_ROOM_PROP, _gameDataHelper.GetRefreshHandRemainingCounts() },
                    { PICK_A_RIFF_HANDS_PROP, handData }
                });

                RaiseEvent(LocalPlayEventType.PickARiffRefreshHandResponse, new Dictionary<string, object>
                {
                    { "playerID", requestPlayerID },
                    { "hands", handData },
                    { "script", new SRTParser(_currentClip).GetScriptHtml() }
                });
                break;
            // Uses the dub gender set for this round, which PlayVideoToDub reset to null at the
            // round's start.
            case LocalPlayEventType.RiffForMe:
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (_state != GameState.UserSubmittingDubs)
                {
                    return;
                }
                if (_gameDataHelper.IsRemoteClient())
                {
                    return;
                }
                var rawDubData = JsonUtility.FromJson<LocalPlayDubSubmission>((string)photonEvent.CustomData);
                _gameDataHelper.RiffForMeSubmitted(rawDubData.playerID, _currentRoundDubGender);
                break;
            // There is no remote-client return here, so every peer in the voting phase records the
            // vote; the last-second achievement is host-only.
            case LocalPlayEventType.VoteSubmitted:
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (_state != GameState.VotingOnDubs)
                {
                    return;
                }

                if (_waitingForPlayerCountdown <= 2 && _gameDataHelper.IsHost())
                {
                    AchievementManager.UnlockAchievement(Achievement.LAST_SECOND_RESPONSE, true);
                }

                var rawVoteData = JsonUtility.FromJson<LocalPlayDubVote>((string)photonEvent.CustomData);
                _gameDataHelper.VoteSubmitted(rawVoteData.dubID, rawVoteData.votingPlayerID);
                break;
            // Ignored unless client management is allowed; it starts the lobby countdown or the
            // rematch countdown depending on the phase.
            case LocalPlayEventType.ClientTriggeredStartGame:
                ScreenDimmingManager.Instance.ReportUserActivity();

                if (!SaveDataManager.Instance.GetGameSettings().allowClientManagement)
                {
                    return;
                }

                if (_state == GameState.WaitingForPlayersToJoin)
                {
                    _waitingToJoinUi.BeginStartGameCountdown();
                }
                else if (_state == GameState.WaitingForNextGame)
                {
                    _nextGameUi.StartGameSamePlayers();
                }

                break;
            case LocalPlayEventType.ClientCancelledStartGame:
                ScreenDimmingManager.Instance.ReportUserActivity();

                if (!SaveDataManager.Instance.GetGameSettings().allowClientManagement)
                {
                    return;
                }

                if (_state == GameState.WaitingForPlayersToJoin)
                {
                    _waitingToJoinUi.CancelStartGameCountdown();
                }
                else if (_state == GameState.WaitingForNextGame)
                {
                    _nextGameUi.CancelStartGameCountdown();
                }
                break;
            // A new room is only possible from the next-game screen.
            case LocalPlayEventType.ClientTriggeredNewRoom:
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (!SaveDataManager.Instance.GetGameSettings().allowClientManagement)
                {
                    return;
                }

                if (_state != GameState.WaitingForNextGame)
                {
                    return;
                }

                StartNewGame(false);
                break;
            // Only skips an intro that is still playing and not already past its skippable part.
            case LocalPlayEventType.SkipIntro:
                ScreenDimmingManager.Instance.ReportUserActivity();
                if (!SaveDataManager.Instance.GetGameSettings().allowClientManagement)
                {
                    return;
                }

                if (_state != GameState.PlayingIntro)
                {
                    return;
                }

                if (!_gameIntro.CanStartFirstRound())
                {
                    _gameIntro.SkipIntro();
                }
                break;
            // The host marks the sender as synced, which lets WaitForSyncWithRemoteClients finish.
            case LocalPlayEventType.RemoteClientTimingSync:
                if (!_gameDataHelper.IsHost())
                {
                    return;
                }

                var remoteClientId = ((Dictionary<string, string>)photonEvent.CustomData)["playerId"];
                _gameDataHelper.StreamingClientUserSync(remoteClientId);
                break;
            // Clients close the lobby and play the intro themselves.
            case LocalPlayEventType.ClosePizzaAndStartGame:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                CloseWaitingForPlayersAndPlayIntro();
                break;
            case LocalPlayEventType.PlayingGameIntro:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }

                // Only a client still showing the lobby starts the intro, so one already in it
                // doesn't restart.
                if (_waitingToJoinUi.gameObject.activeSelf)
                {
                    CloseWaitingForPlayersAndPlayIntro();
                    return;
                }
                break;
            case LocalPlayEventType.StartGameNoInstructions:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                CloseWaitingForPlayersAndPlayIntro();
                break;
            // The client takes the clip, voice-over and round from the host. If this is a new
            // group's first round, the client isn't syncing and no intro runs, it has already
            // started its own round card after the intro, so it stops here. Otherwise, for example
            // when the host finished the intro first, the client's intro is stopped and the card
            // starts.
            case LocalPlayEventType.NextRound:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                var nextRoundData = (Dictionary<string, object>)photonEvent.CustomData;
                SetCurrentRoundClip((string)nextRoundData["clip"]);
                _nextRoundVoClip = AudioManager.Instance.GetVoiceOverAudioClip((string)nextRoundData["vo"]);
                _gameDataHelper.SetCurrentRound((int)nextRoundData["roundNumber"]);
                if (_gameDataHelper.IsFirstRound()
                    && !_gameDataHelper.IsSamePlayers()
                    && _state != GameState.NewClientWaitingForSyncPoint
                    && _playingIntroCoroutine == null)
                {
                    break;
                }

                ForceStopPlayingIntroCoroutine();
                _roundCards.PrepareRoundVideo(_gameDataHelper.GetCurrentRound());
                StartCoroutine(ShowNextRoundCard());
                break;
            // The client stops any intro, takes the clip and round (default 1) and plays the clip;
            // PlayVideoToDub skips its host block here.
            case LocalPlayEventType.PlayingVideoToDub:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }

                ForceStopPlayingIntroCoroutine();
                _gameIntro.Hide();
                var vidToDubData = photonEvent.GetEventDict<object>();
                SetCurrentRoundClip((string)vidToDubData.Get("clip"));
                _gameDataHelper.SetCurrentRound((int)vidToDubData.Get("roundNumber", 1));
                StartCoroutine(PlayVideoToDub());
                break;
            // Host side of a late joiner's sync start; the matching Done case removes the id
            // again.
            case LocalPlayEventType.RemoteClientWaitingForSync:
                if (_gameDataHelper.IsRemoteClient())
                {
                    return;
                }

                _gameDataHelper.AddSyncingClientUserId((string)photonEvent.GetEventDictData<object>("playerId"));

                break;
            // The state must be read before UpdateState overwrites it. The new state ends the
            // client's input loop. A late joiner waiting for sync instead rebuilds submissions
            // from room properties and goes straight to the end-of-input step.
            case LocalPlayEventType.DubInputComplete:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                bool skipWaitingForPlayers = _state == GameState.NewClientWaitingForSyncPoint;
                UpdateState(GameState.RemoteClientDubInputComplete);
                if (skipWaitingForPlayers)
                {
                    _waitingToJoinUi.gameObject.SetActive(false);
                    ParseAndStoreCurrentSubmissionsFromRoomProps();
                    StartCoroutine(EndServerWaitForDubs());
                }
                break;
            // Uses the same state value as the dub case, which ends the client's voting loop; a
            // late joiner jumps straight to the end-of-voting step.
            case LocalPlayEventType.VoteInputComplete:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                bool skipWaitingForPlayers2 = _state == GameState.NewClientWaitingForSyncPoint;
                UpdateState(GameState.RemoteClientDubInputComplete);
                if (skipWaitingForPlayers2)
                {
                    _waitingToJoinUi.gameObject.SetActive(false);
                    StartCoroutine(EndServerWaitForVotes());
                }
                break;
            case LocalPlayEventType.RemoteClientDoneWaitingForSync:
                if (_gameDataHelper.IsRemoteClient())
                {
                    return;
                }
                _gameDataHelper.RemoveSyncingClientUserId((string)photonEvent.GetEventDictData<object>("playerId"));
                break;
            // The client stores scores parsed from the event; DisplayVotingResults then shows them
            // through ShowRoundScores.
            case LocalPlayEventType.ShowingRoundScores:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                _gameDataHelper.StoreRoundScores(LeaderboardEntry.ParsePhotonEvent(photonEvent));
                if (_state == GameState.NewClientWaitingForSyncPoint)
                {
                    _waitingToJoinUi.gameObject.SetActive(false);
                }
                DisplayVotingResults();
                break;
            case LocalPlayEventType.StreamingClientEvent:
                HandleStreamingClientEvent(JsonUtility.FromJson<StreamingClientEvent>((string)photonEvent.CustomData));
                break;
            case LocalPlayEventType.ModerationEvent:
                HandleModerationEvent(photonEvent);
                break;
            // There is no host check because the host raises this for others only. Clients prepare
            // The End and free the round card player, since there is no next round.
            case LocalPlayEventType.PrepareTheEndClip:
                var prepTheEndData = (Dictionary<string, object>)photonEvent.CustomData;
                _theEndVideo.PrepareVideo((string)prepTheEndData["clip"]);
                _roundCards.DisposeVideoPlayer();
                break;
            // Only a late joiner acts; other clients reach The End through their own playback or
            // results flow. The clip comes from the "theEndClip" room property.
            case LocalPlayEventType.PlayTheEndClip:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                if (_state == GameState.NewClientWaitingForSyncPoint)
                {
                    UpdateState(GameState.WaitingForNextGame);
                    _theEndVideo.PrepareVideo(Utils.GetRoomPropertyString("theEndClip"));
                    PlayTheEnd();
                    _roundCards.DisposeVideoPlayer();
                }
                break;
            // A late joiner that arrives during The End or credits jumps straight to credits.
            case LocalPlayEventType.ReadyForNextGameEvent:
            case LocalPlayEventType.PlayCredits:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }

                if (_state == GameState.NewClientWaitingForSyncPoint)
                {
                    UpdateState(GameState.WaitingForNextGame);
                    ShowCredits();
                }
                break;
            case LocalPlayEventType.QuitGame:
                break;
            case LocalPlayEventType.EnterDubTime:
                break;
            case LocalPlayEventType.PlayingBackDubs:
                break;
            case LocalPlayEventType.VoteTime:
                break;
            case LocalPlayEventType.DisconnectGameOver:
                break;
            case LocalPlayEventType.PlayerNameChange:
                break;
            case LocalPlayEventType.GameOverWinner:
                break;
            case LocalPlayEventType.AudienceNotEnabledKickUser:
                break;
            case LocalPlayEventType.AlreadyJoinedFromBrowserKickPlayer:
                break;
            case LocalPlayEventType.AudienceFullKickUser:
                break;
            case LocalPlayEventType.ServerTriggeredStartGame:
                break;
            case LocalPlayEventType.DisplayingIndividualRoundScore:
                break;
            case LocalPlayEventType.PickARiffTime:
                break;
            case LocalPlayEventType.PickARiffRefreshHandResponse:
                break;
            // Ignored if the sender has already left. The coroutine checks the token against
            // Twitch.
            case LocalPlayEventType.VerifyTwitchAccessToken:
                if (!PhotonNetwork.CurrentRoom.Players.ContainsKey(photonEvent.Sender))
                {
                    return;
                }
                var player = PhotonNetwork.CurrentRoom.Players[photonEvent.Sender];
                _waitingTwitchLogin.Remove(player);
                var verifyTokenRequest = JsonUtility.FromJson<VerifyTwitchAccessTokenRequest>((string)photonEvent.CustomData);
                StartCoroutine(CheckTwitchLogin(player, verifyTokenRequest.twitchAccessToken));
                break;
            case LocalPlayEventType.ServerCancelledStartGame:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                _waitingToJoinUi.UpdateClientStartGameCancelled();
                break;
            case LocalPlayEventType.ServerCancelledNewGameCountdown:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                _creditsUi.UpdateCountdownText("");
                break;
            // A client applies a kick the host decided, with the kicked id as payload.
            case LocalPlayEventType.KickPlayerFromGame:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                var data = (Dictionary<string, string>)photonEvent.CustomData;
                KickPlayer(data.Get("id"));
                break;
        }
    }

    /// <summary>
    /// Host only. A valid password promotes the sending actor to moderator and clears its pending
    /// login so the 5 s timer doesn't fire. Approvals count only during the input phase and only
    /// with a valid password.
    /// </summary>
    private void HandleModerationEvent(EventData photonEvent)
    {
        if (_gameDataHelper.IsRemoteClient())
        {
            return;
        }
        
        var eventData = JsonUtility.FromJson<ModerationEvent>((string) photonEvent.CustomData);
        switch (eventData.eventType)
        {
            case ModerationEventType.VerifyPassword:
                VerifyModerationPasswordEvent verifyPasswordEventData = eventData.GetEventObject<VerifyModerationPasswordEvent>();
                if (!verifyPasswordEventData.IsPasswordValid())
                {
                    new ModerationEvent(ModerationEventType.InvalidPassword, new ModerationPlayerEvent {playerId = verifyPasswordEventData.playerId}).RaiseEvent();
                    return;
                }

                Player moderatorPlayer = PhotonNetwork.CurrentRoom.Players[photonEvent.Sender];
                _gameDataHelper.CheckAddModerator(moderatorPlayer);
                _waitingModerationLogin.Remove(moderatorPlayer);
                break;
            case ModerationEventType.ApprovalSubmitted:
                if (_state != GameState.UserSubmittingDubs)
                {
                    return;
                }
                ModerationApprovalEvent submissionEventData = eventData.GetEventObject<ModerationApprovalEvent>();
                if (!submissionEventData.IsPasswordValid())
                {
                    return;
                }
                _gameDataHelper.HandleModerationApprovalEvent(submissionEventData);
                break;
        }
    }

    /// <summary>
    /// Received by every Unity app peer. Most cases are client-only and act on host messages; a
    /// few, such as RemoteClientConfirmed and VoiceChatBlocked, run everywhere.
    /// </summary>
    private void HandleStreamingClientEvent(StreamingClientEvent streamingEvent)
    {
        switch (streamingEvent.eventType)
        {
            // The client unlocks the achievements the host sent, checks the same-players
            // achievements and records a completed game.
            case StreamingClientEventType.EndOfGame:
                if (GameDataHelper.Instance.IsHost())
                {
                    return;
                }
                var endOfGameEventData = streamingEvent.GetEventObject<StreamingClientEndOfGameEvent>();
                if (endOfGameEventData.achievements != null)
                {
                    foreach (var achievement in endOfGameEventData.achievements)
                    {
                        AchievementManager.UnlockAchievement(achievement);
                    }
                }

                GameDataHelper.CheckSamePlayersAchievements(endOfGameEventData.samePlayerCount);
                SaveDataManager.Instance.CompletedGame();
                break;
            case StreamingClientEventType.UnlockAchievement:
                if (GameDataHelper.Instance.IsHost())
                {
                    return;
                }
                var unlockAchievementEventData = streamingEvent.GetEventObject<StreamingClientUnlockAchievementEvent>();
                AchievementManager.UnlockAchievement(unlockAchievementEventData.achievement);
                break;
            // Acts only on the peer named in the event. The connect UI may handle a kick that
            // comes during connection itself. Otherwise the kick type picks the alert, with the
            // membership alert for types not listed, and the client quits.
            case StreamingClientEventType.KickStreamingClientUser:
                if (GameDataHelper.Instance.IsHost())
                {
                    return;
                }
                var kickClientEventData = streamingEvent.GetEventObject<StreamingClientKickClientEvent>();
                if (PhotonNetwork.LocalPlayer.GetInternalPlayerID() != kickClientEventData.playerId)
                {
                    return;
                }

                if (LivingRoomUi.Instance.GetConnectToPhotonUi().CheckHandleRemoteClientKicked())
                {
                    return;
                }

                AlertUi.AlertType alert = AlertType.ConsoleHostNoOnlineMembership;

                switch (kickClientEventData.kickType)
                {
                    case StreamingClientKickClientType.ConsoleMultiPlayerBocked:
                        alert = AlertType.ConsoleHostNoOnlineMembership;
                        break;
                    case StreamingClientKickClientType.StreamingClientsNotAllowed:
                        alert = AlertType.StreamingUsersNotAllowed;
                        break;
                    case StreamingClientKickClientType.StreamingClientsFull:
                        alert = AlertType.MaxStreamingUsersKicked;
                        break;
                    case StreamingClientKickClientType.CrossPlayBlockedByHost:
                        alert = AlertType.CrossPlayBlockedByHost;
                        break;
                    case StreamingClientKickClientType.HostDoesNotAllowUgc:
                        alert = AlertType.RemoteWriteARiffBlockedByHost;
                        break;
                    case StreamingClientKickClientType.KickedByHost:
                        alert = AlertType.KickedByHost;
                        break;
                    case StreamingClientKickClientType.BlockedByHost:
                        alert = AlertType.BlockedByHost;
                        break;
                }

                AlertUi.Instance.Open(alert);
                Quit(false);
                break;
            case StreamingClientEventType.UpdateWaitingForPlayerList:
                if (!GameDataHelper.Instance.IsRemoteClient())
                {
                    return;
                }

                if (!_waitingToJoinUi.gameObject.activeInHierarchy)
                {
                    return;
                }
                _waitingToJoinUi.ProcesUpdatePlayerListEventData(streamingEvent.GetEventObject<StreamingClientUpdateWaitingForPlayerListEvent>());
                break;
            // A late joiner at a sync point hides the lobby and starts ServerWaitForDubs. That
            // coroutine sets UserSubmittingDubs before its first yield, so the state check below
            // passes and this same countdown is applied. Submissions so far are then rebuilt from
            // room properties.
            case StreamingClientEventType.WaitingForDubInputCountdown:
            case StreamingClientEventType.WaitingForModerationInputCountdown:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }

                var countdownEvent = streamingEvent.GetEventObject<StreamingClientDubInputCountdownEvent>();
                if (_state == GameState.NewClientWaitingForSyncPoint)
                {
                    _waitingToJoinUi.gameObject.SetActive(false);
                    StartCoroutine(ServerWaitForDubs());
                    ParseAndStoreCurrentSubmissionsFromRoomProps();
                }
                if (_state != GameState.UserSubmittingDubs)
                {
                    return;
                }
                if (countdownEvent.sfx != null)
                {
                    Singleton<AudioManager>.Instance.PlayUiSfx((AudioManager.UiSfx)countdownEvent.sfx.Value);
                }

                Singleton<AudioManager>.Instance.PlayVoiceOver(countdownEvent.vo);
                WaitingForPlayersUi.Instance.UpdateCountdown(countdownEvent.countdown.ToString());

                if (streamingEvent.eventType == StreamingClientEventType.WaitingForModerationInputCountdown)
                {
                    WaitingForPlayersUi.Instance.ShowWaitingForModeratorText();
                }
                break;
            // A late joiner loads the roster and waiting ids from the event, then starts
            // ServerWaitForVotes, which sets VotingOnDubs before its first yield, so this
            // countdown is already shown.
            case StreamingClientEventType.WaitingForVotesCountdown:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                var voteCountdownEvent = streamingEvent.GetEventObject<StreamingClientVoteCountdownEvent>();
                if (_state == GameState.NewClientWaitingForSyncPoint)
                {
                    LoadPlayersAndColorsFromRoomProperties();
                    if (voteCountdownEvent.playerIDs != null)
                    {
                        _gameDataHelper.SetWaitingForInputPlayerIds(voteCountdownEvent.playerIDs);
                    }
                    else
                    {
                        Debug.Log("waiting for player ids was null");
                    }
                    _waitingToJoinUi.gameObject.SetActive(false);
                    StartCoroutine(ServerWaitForVotes());
                }
                if (_state != GameState.VotingOnDubs)
                {
                    return;
                }
                if (voteCountdownEvent.sfx != null)
                {
                    Singleton<AudioManager>.Instance.PlayUiSfx((AudioManager.UiSfx)voteCountdownEvent.sfx.Value);
                }

                Singleton<AudioManager>.Instance.PlayVoiceOver(voteCountdownEvent.vo);
                WaitingForPlayersUi.Instance.UpdateCountdown(voteCountdownEvent.countdown.ToString());
                break;
            case StreamingClientEventType.PlayVoiceOver:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                var playVoData = streamingEvent.GetEventObject<PlayVoEvent>();
                Singleton<AudioManager>.Instance.PlayVoiceOver(playVoData.vo);
                break;
            // Only a late joiner that already knows this round's dubs resumes playback at the
            // given submission.
            case StreamingClientEventType.SubmissionPlaybackById:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                if (_state != GameState.NewClientWaitingForSyncPoint)
                {
                    return;
                }
                if (_gameDataHelper.GetDeduplicatedCurrentRoundDubs().Count == 0)
                {
                    return;
                }
                _waitingToJoinUi.gameObject.SetActive(false);
                string submissionId = streamingEvent.GetEventObject<RemoteClientPlaySubmissionEvent>().id;
                StartCoroutine(PlaybackDubs(submissionId));
                break;
            // Clients mirror the host's record of generated and picked riffs; only a picked riff
            // unlocks PICK_FIRST_RIFF.
            case StreamingClientEventType.RiffForMeSubmission:
            case StreamingClientEventType.PickARiffSubmission:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                if (streamingEvent.eventType == StreamingClientEventType.PickARiffSubmission)
                {
                    AchievementManager.UnlockAchievement(Achievement.PICK_FIRST_RIFF);
                }
                _gameDataHelper.RiffForMeSubmittedClient(streamingEvent.GetEventObject<RiffForMeSubmissionEvent>().sub);
                break;
            case StreamingClientEventType.WriteARiffSubmission:
                if (_gameDataHelper.IsHost())
                {
                    return;
                }
                if (_state != GameState.UserSubmittingDubs)
                {
                    return;
                }
                AchievementManager.UnlockAchievement(Achievement.WRITE_FIRST_RIFF);
                _gameDataHelper.WriteARiffSubmittedClient(streamingEvent.GetEventObject<WriteARiffSubmissionEvent>().sub);
                break;
            // Sent to everyone. Other peers register the named player as joined. The confirmed
            // client finishes connecting, joins voice chat and flags itself confirmed.
            case StreamingClientEventType.RemoteClientConfirmed:
                var remoteClientConfirmedEvent = streamingEvent.GetEventObject<StreamingClientPlayerSpecificEvent>();
                if (PhotonNetwork.LocalPlayer.GetInternalPlayerID() != remoteClientConfirmedEvent.playerId)
                {
                    var player = PhotonNetwork.CurrentRoom.Players.Values.Where(x => x.GetInternalPlayerID() == remoteClientConfirmedEvent.playerId).FirstOrDefault();
                    if (player != null)
                    {
                        _gameDataHelper.StreamingClientUserJoined(player, false);
                    }
                    return;
                }
                LivingRoomUi.Instance.GetConnectToPhotonUi().FindGameRemoteClientConfirmed();
                VoiceChatManager.Instance.CheckLoginAndConnectToChannel(PhotonNetwork.CurrentRoom.Name);
                MatchMakingManager.Instance.RemoteClientConnectionConfirmed();
                _gameDataHelper.SetRemoteClientConfirmed();
                break;
            case StreamingClientEventType.StartingGameCountdown:
                if (GameDataHelper.Instance.IsHost())
                {
                    return;
                }
                var countdownEventData = streamingEvent.GetEventObject<StreamingStartingGameCountEvent>();
                _waitingToJoinUi.UpdateClientStartGameCountdown(countdownEventData.countdown);
                break;
            // Ignored once the credits transition video has played, so a late tick doesn't
            // overwrite the new game.
            case StreamingClientEventType.NewGameSamePlayersCountdown:
                if (GameDataHelper.Instance.IsHost())
                {
                    return;
                }
                if (_creditsUi.HasPlayedTransitionVideo())
                {
                    return;
                }
                var newGameSamePlayersStartingEventData = streamingEvent.GetEventObject<StreamingStartingGameCountEvent>();
                _creditsUi.UpdateCountdownText(newGameSamePlayersStartingEventData.countdown.ToString());
                AudioManager.Instance.PlayCountdownSfx(newGameSamePlayersStartingEventData.countdown);
                break;
            // The same-players flag must be set before StartNewGame so the rematch skips the
            // intro.
            case StreamingClientEventType.NewGameSamePlayersStarted:
                if (GameDataHelper.Instance.IsHost())
                {
                    return;
                }
                _gameDataHelper.SetRemoteClientWithSamePlayers();
                StartNewGame(true);
                break;
            case StreamingClientEventType.SkipDubPlayback:
                if (GameDataHelper.Instance.IsHost())
                {
                    return;
                }
                if (!_submittedDubPlaybackUi.gameObject.activeSelf)
                {
                    return;
                }
                _submittedDubPlaybackUi.SkipDubPlayback();
                break;
            case StreamingClientEventType.VoiceChatBlocked:
                VoiceChatManager.Instance.HandleVoiceChatBlockedEvent(streamingEvent.GetEventObject<VoiceChatBlockedEvent>());
                break;
            case StreamingClientEventType.RiffRejected:
                if (GameDataHelper.Instance.IsHost())
                {
                    break;
                }
                var riffRejectedEvent = streamingEvent.GetEventObject<RiffRejectedEvent>();
                _gameDataHelper.ModeratorRejectedRiff(riffRejectedEvent.id);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Resets the waiting state, loads rejected ids, then replays the "current_submissions" JSON
    /// through WriteARiffSubmitted as if each had just arrived. Sorting by id gives the same order
    /// on every replay. A missing or blank property leaves no submissions.
    /// </summary>
    private void ParseAndStoreCurrentSubmissionsFromRoomProps(bool updateTheaterTransition = true, string currentPlaybackId = null)
    {
        _gameDataHelper.InitWaitingForDubs();
        _gameDataHelper.LoadRejectedSubmissionIdsFromRoom();
        string currentSubmissionsStr = (string)PhotonNetwork.CurrentRoom.CustomProperties.Get("current_submissions");
        if (!string.IsNullOrWhiteSpace(currentSubmissionsStr))
        {
            List<LocalPlayDubSubmission> submissions = JsonHelper.FromJson<LocalPlayDubSubmission>(currentSubmissionsStr).OrderBy(x => x.id).ToList();
            _gameDataHelper.InitWaitingForDubs();

            foreach (var submission in submissions)
            {
                _gameDataHelper.WriteARiffSubmitted(submission);
            }
        }

        if (updateTheaterTransition)
        {
            WaitingForPlayersUi.Instance.UpdateWaiting(_gameDataHelper.GetWaitingInputForPlayerIds());
        }
    }

    /// <summary>
    /// Returns false when the room is still in the lobby; a missing "game_state" counts as lobby.
    /// Otherwise it sets up a late join: it loads roster, round (default 1), clip and gender from
    /// room properties, enters the sync state, prepares what the current phase needs, and asks the
    /// host to include it in the next sync.
    /// </summary>
    public bool CheckWaitForNewClientSyncSpot()
    {
        // The property must be a boxed byte, as UpdateState writes it, because unboxing needs the
        // exact type.
        var gameState = (GameState)(byte)PhotonNetwork.CurrentRoom.CustomProperties.GetOrElse("game_state", (byte)GameState.WaitingForPlayersToJoin);
        if (gameState == GameState.WaitingForPlayersToJoin)
        {
            return false;
        }

        LoadPlayersAndColorsFromRoomProperties();
        UpdateState(GameState.NewClientWaitingForSyncPoint);

        int round = (int)PhotonNetwork.CurrentRoom.CustomProperties.Get("current_round", 1);
        _gameDataHelper.SetCurrentRound(round);

        string clip = (string)PhotonNetwork.CurrentRoom.CustomProperties.GetOrElse("currentClip", null);
        if (clip != null)
        {
            SetCurrentRoundClip(clip);
        }
        object gender = PhotonNetwork.CurrentRoom.CustomProperties.GetOrElse("gender", null);
        if (gender != null)
        {
            // Also unboxed as a byte, so the property must be stored as one.
            _currentRoundDubGender = (Gender?)(byte)gender;
        }

        switch (gameState)
        {
            // Prepares the next card only if that round exists; for round 3 of 3, 4 is beyond the
            // count, so nothing is prepared.
            case GameState.DisplayingVotingResults:
                if (round + 1 <= _gameDataHelper.GetNumberOfRounds())
                {
                    _roundCards.PrepareRoundVideo(round + 1);
                }
                break;
            case GameState.PlayingBackSubmittedDubs:
                // Submissions are loaded without updating the theatre UI, since playback is
                // underway.
                ParseAndStoreCurrentSubmissionsFromRoomProps(false);
                break;
            case GameState.WaitingForNextGame:
                ShowCredits(ROUND_RESULTS_FADE_TIME);
                _roundCards.PrepareRoundVideo(1);
                break;
            case GameState.NextRound:
            case GameState.PlayingIntro:
                _gameIntro.PrepareToSkipVideos();
                break;
        }

        RaiseEvent(LocalPlayEventType.RemoteClientWaitingForSync, new Dictionary<string, object>
        {
            { "playerId", PhotonNetwork.LocalPlayer.GetInternalPlayerID() }
        }, SEND_TO_MASTER_EVENT_OPTIONS);

        return true;
    }

    public void KickStreamingClientUser(string playerId)
    {
        if (!PhotonNetwork.IsConnected || PhotonNetwork.CurrentRoom == null)
        {
            return;
        }
    }

    /// <summary>
    /// Nothing happens when not in a room. The ban is recorded before the phase check, so even in
    /// Inactive or Connecting the id stays banned. A kick event goes out only when the lobby or
    /// helper actually removed the player.
    /// </summary>
    public void KickPlayer(string playerId)
    {
        if (!PhotonNetwork.IsConnected || PhotonNetwork.CurrentRoom == null)
        {
            return;
        }

        _gameDataHelper.BanPlayer(playerId);
        bool kicked = false;
        switch (_state)
        {
            case GameState.Inactive:
            case GameState.Connecting:
                return;
            case GameState.WaitingForPlayersToJoin:
                kicked = _waitingToJoinUi.KickedPlayer(playerId);
                break;
            default:
                kicked = _gameDataHelper.KickPlayer(playerId);
                break;
        }

        if (kicked)
        {
            RaiseKickPlayerEvent(playerId);
        }
    }

    /// <summary>
    /// Every peer updates the theatre UI; the rest is host-side. If the kicked player was the game
    /// manager, a new one is computed without banned players, and it is written only when one is
    /// found. The roster is republished, the kick broadcast, and the connection closed after a
    /// delay.
    /// </summary>
    private void RaiseKickPlayerEvent(string playerId)
    {
        WaitingForPlayersUi.Instance.PlayerKicked(playerId);

        if (GameDataHelper.Instance.IsRemoteClient())
        {
            return;
        }

        if (PhotonNetwork.CurrentRoom.GetLocalPlayGameManager() == playerId)
        {
            string gameManagerId = PhotonNetwork.CurrentRoom.ComputeGameManager(_gameDataHelper.GetBannedPlayers());
            if (gameManagerId != null)
            {
                SetRoomProperty(GAME_MANAGER_ROOM_PROP, gameManagerId);
            }
        }
        SetRoomProperty(PLAYER_AND_COLOR_PROP, PlayerAndColor.Serialize(_gameDataHelper.GetPlayers()));
        RaiseEvent(LocalPlayEventType.KickPlayerFromGame, new Dictionary<string, string>
        {
            { "id", playerId }
        });
        StartCoroutine(DelayKickPlayerClosedConnection(playerId));
    }

    public void RaiseKickNonVotingAudienceMember(string playerId)
    {
        var playerIds = new List<string> {playerId};
        RaiseKickNonVotingAudienceMember(playerIds);
    }

    /// <summary>
    /// One event kicks any number of audience members; ids go as an array.
    /// </summary>
    public void RaiseKickNonVotingAudienceMember(List<string> playerIds)
    {
        RaiseEvent(LocalPlayEventType.AudienceDidNotVoteKickFromGame, new Dictionary<string, object>
        {
            {"ids", playerIds.ToArray() }
        });
    }

    /// <summary>
    /// The player is looked up by internal id before the delay, and nothing happens if they're
    /// gone. Real-time seconds are used so a pause (timeScale 0) doesn't hold the kick. Exceptions
    /// from CloseConnection are logged, not rethrown.
    /// </summary>
    public IEnumerator DelayKickPlayerClosedConnection(string playerId, float delay = 1.0f)
    {
        Player kickedPlayer = null;
        foreach (Player player in PhotonNetwork.CurrentRoom.Players.Values)
        {
            if (player.GetInternalPlayerID() == playerId)
            {
                kickedPlayer = player;
                break;
            }
        }

        if (kickedPlayer == null)
        {
            yield break;
        }

        yield return new WaitForSecondsRealtime(delay);

        try
        {
            PhotonNetwork.CloseConnection(kickedPlayer);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Quit and the menu's ResetRoomToJoin are passed as the alert's callbacks.
    /// </summary>
    public void ConfirmQuitBeforeAcceptInvite()
    {
        AlertUi.Instance.Open(AlertType.QuitGameViaInvite, null, null, Quit, LocalPlayWebMenu.Instance.ResetRoomToJoin);
    }

    /// <summary>
    /// Parameterless overload so Quit fits callbacks like BackFromBlack and the alert.
    /// </summary>
    public void Quit()
    {
        Quit(false);
    }

    /// <summary>
    /// Unpauses first. The host tells everyone else the game is over. With newGame the disconnect
    /// leads to a new room; without it, to the menu. When already offline, OnDisconnected is called
    /// directly with the default cause so the same routing runs.
    /// </summary>
    public void Quit(bool newGame = false)
    {
        if (LocalPlayWebPauseGame.Instance.IsPaused())
        {
            LocalPlayWebPauseGame.Instance.Unpause();
        }

        if (PhotonNetwork.IsConnected && GameDataHelper.Instance.IsHost())
        {
            PhotonNetwork.RaiseEvent((byte)LocalPlayEventType.DisconnectGameOver, null, DEFAULT_EVENT_OPTIONS, SendOptions.SendReliable);
        }

        _createNewRoomOnDisconnect = newGame;
        if (!newGame)
        {
            _intentionalDisconnect = true;
        }
        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.Disconnect();
        }
        else
        {
            OnDisconnected(default(DisconnectCause));
        }
    }

    public void QuitFromEndOfGameScreen()
    {
        StartCoroutine(QuitFromEndOfGameScreenRoutine());
    }

    /// <summary>
    /// Enters Quitting, lowers the next-game UI and plays the credits transition; the quit itself
    /// waits for that video.
    /// </summary>
    private IEnumerator QuitFromEndOfGameScreenRoutine()
    {
        UpdateState(GameState.Quitting);
        if (_gameDataHelper.IsHost())
        {
            RaiseEvent(LocalPlayEventType.DisconnectGameOver);
        }
        _nextGameUi.Lower();
        _creditsUi.StartTransitionVideo(QuitGamePostCreditsTransition);
        yield return null;
    }

    /// <summary>
    /// Resets the living room visuals behind the credits, then quits once the black fade ends.
    /// </summary>
    private void QuitGamePostCreditsTransition()
    {
        _creditsUi.gameObject.SetActive(false);
        LivingRoomUi.Instance.FadeOffOverlay(0.5f);
        WaitingForPlayersUi.Instance.Reset();
        WaitingForPlayersUi.Instance.HideCharacters();
        LivingRoomUi.Instance.ShowBlueBgNoAnimation();
        LivingRoomUi.Instance.HideBlueBg();
        LivingRoomUi.Instance.BackFromBlack(Quit);
    }

    /// <summary>
    /// New players: the transition video leads to Quit(true), and OnDisconnected then makes a new
    /// room. Same players: streaming clients are told first, the transition leads to
    /// StartingNewGameSamePlayers, and the round 1 card is prepared a few frames later.
    /// </summary>
    public void StartNewGame(bool samePlayers)
    {
        if (!samePlayers)
        {
            _nextGameUi.Lower();
            _creditsUi.StartTransitionVideo(StartNewGameNewPlayers);
        }
        else
        {
            if (_gameDataHelper.IsHostWithStreamingClients())
            {
                new StreamingClientEvent(
                    StreamingClientEventType.NewGameSamePlayersStarted
                ).RaiseEvent();   
            }
            _nextGameUi.Lower();
            _creditsUi.StartTransitionVideo(StartingNewGameSamePlayers);
            StartCoroutine(DelayPrepareFirstRoundVideo());
        }
    }

    private IEnumerator DelayPrepareFirstRoundVideo()
    {
        // wait a few frames for start new game, this will help fix an issue of frame drop
        // in the credits finish transition video
        yield return null;
        yield return null;
        yield return null;
        yield return null;

        _roundCards.PrepareRoundVideo(1);
        yield return null;
    }

    private void StartNewGameNewPlayers()
    {
        Quit(true);
    }

    /// <summary>
    /// The state is set directly, without publishing it. With the helper flagged for same players,
    /// StartNextRound (host only) skips the intro and goes straight to the round card.
    /// </summary>
    private void StartingNewGameSamePlayers()
    {
        _creditsUi.gameObject.SetActive(false);
        _creditsUi.Reset();
        _state = GameState.PlayingVideoToDub;
        SetupInitDisplay(isSamePlayers: true);

        _gameDataHelper.StartingNewGameSamePlayers();
        StartNextRound();
    }

    /// <summary>
    /// Pausing is blocked only on the next-game screen.
    /// </summary>
    public bool CanPause()
    {
        return _state != GameState.WaitingForNextGame;
    }

    /// <summary>
    /// Used only when the host has streaming clients and the current clip's patch version is known.
    /// In that case the caller's options are replaced by a target list: every non-Unity-app player,
    /// plus Unity app players whose clip patch version is at least the clip's. For a clip at patch
    /// 3, a client at 2 is left out and one at 4 gets the event. The list includes the host's own
    /// actor, and each of the three events that use this returns early on the host.
    /// </summary>
    public static RaiseEventOptions GetRaiseEventOptionsForClipVersionMismatch(RaiseEventOptions raiseEventOptions)
    {
        if (GameDataHelper.Instance == null  || !GameDataHelper.Instance.IsHostWithStreamingClients())
        {
            return raiseEventOptions;
        }

        string currentClip = PunCallbackSingleton<LocalPlayWebGameManager>.Instance._currentClip;
        if (string.IsNullOrEmpty(currentClip))
        {
            return raiseEventOptions;
        }

        int? patchVersion = PunCallbackSingleton<LocalPlayWebGameManager>.Instance._videoClipFinder.GetClipPatchVersion(currentClip);
        if (patchVersion == null)
        {
            return raiseEventOptions;
        }

        return new RaiseEventOptions
        {
            TargetActors = (from x in PhotonNetwork.CurrentRoom.Players.Values where !x.IsUnityAppPlayer() || x.GetClipPatchVersion() >= patchVersion.Value select x.ActorNumber).ToArray()
        };
    }

    /// <summary>
    /// Single send path for game events. PlayingVideoToDub, NextRound and DubInputComplete are
    /// limited to peers that have the clip. Null options mean everyone else, and null send options
    /// mean reliable delivery.
    /// </summary>
    public static void RaiseEvent(LocalPlayEventType eventType, object eventContent = null, RaiseEventOptions raiseEventOptions = null, SendOptions? sendOptions = null)
    {
        switch (eventType)
        {
            case LocalPlayEventType.PlayingVideoToDub:
            case LocalPlayEventType.NextRound:
            case LocalPlayEventType.DubInputComplete:
                raiseEventOptions = GetRaiseEventOptionsForClipVersionMismatch(raiseEventOptions);
                break;
        }
        PhotonNetwork.RaiseEvent((byte)eventType, eventContent, raiseEventOptions != null ? raiseEventOptions : DEFAULT_EVENT_OPTIONS, sendOptions != null ? sendOptions.Value : SendOptions.SendReliable);
    }

    /// <summary>
    /// Offline or before the lobby, nobody can be kicked. In the lobby, room players whose internal
    /// id is in the lobby list are returned, sorted by nickname with a white placeholder colour.
    /// Mid-game, the helper's active players are returned.
    /// </summary>
    public List<PlayerAndColor> GetPlayersCanKick()
    {
        if (!PhotonNetwork.IsConnected || PhotonNetwork.CurrentRoom == null)
        {
            return new List<PlayerAndColor>();
        }

        switch (_state)
        {
            case GameState.Inactive:
            case GameState.Connecting:
                return new List<PlayerAndColor>();
            case GameState.WaitingForPlayersToJoin:
                var playerIds = _waitingToJoinUi.GetPlayerIds();
                return PhotonNetwork.CurrentRoom.Players.Values.ToList()
                    .Where(x => playerIds.Contains(x.GetInternalPlayerID()))
                    .OrderBy(x => x.NickName)
                    .Select(x => new PlayerAndColor(x.GetInternalPlayerID(), x.NickName, Color.white)).ToList();
            default:
                return _gameDataHelper.GetActivePlayers();
        }
    }

    /// <summary>
    /// Lobby ids come from the lobby UI until the game starts, then from the helper.
    /// </summary>
    public List<string> GetPlayerIds()
    {
        if (_state == GameState.WaitingForPlayersToJoin)
        {
            return _waitingToJoinUi.GetPlayerIds();
        }
        return _gameDataHelper.GetPlayerUserIds();
    }

    public List<string> GetWaitingOnPlayerIds()
    {
        return _gameDataHelper.GetWaitingInputForPlayerIds();
    }

    public GameState GetGameState()
    {
        return _state;
    }

    /// <summary>
    /// Sent to that player alone, with their internal id as content.
    /// </summary>
    public void RaiseAudienceNotEnabledKickUser(Player player)
    {
        RaiseEvent(LocalPlayEventType.AudienceNotEnabledKickUser, player.GetInternalPlayerID(), player.GetTargetedEventOptions());
    }

    public void RaiseKickAudienceTwitchIntegrationEnabled(Player player)
    {
        RaiseEvent(LocalPlayEventType.KickAudienceTwitchIntegrationEnabled, player.GetInternalPlayerID(), player.GetTargetedEventOptions());
    }

    public GameMode GetGameMode()
    {
        return _gameDataHelper.GetGameMode();
    }

    public SkipUi GetSkipUi()
    {
        return _skipUi;
    }

    public VideoClipFinder GetVideoClipFinder()
    {
        return _videoClipFinder;
    }
}
