/*
 * Drives one connect-and-join attempt on Photon, for a client that hosts or for a remote client,
 * starting from ConnectToServer with an optional JoinGameRequest. Control runs ConnectToServer →
 * CreateGame → CreateGameInternal. From there it either connects first (OnConnectedToMaster then
 * resumes), creates or joins a room by code, or enters the lobby for random matchmaking, where
 * OnRoomListUpdate feeds TryJoinNextRandomRoom. Photon callbacks share the private flags below to
 * pick the next step, and connection failures are routed through the main-thread dispatcher to
 * reconnect, show an alert or return to the menu. When random search runs out of rooms, the
 * component leaves the lobby and restarts itself as the host of a visible room. An animated status
 * label runs as a coroutine until a join succeeds or the search stops.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class ConnectToPhotonUi : MonoBehaviourPunCallbacks
{
    [SerializeField]
    private TMPro.TMP_Text _text;
    /// <summary>
    /// The request behind the current attempt: null means this client hosts a freshly named room;
    /// otherwise it carries a room code to join or asks for random matchmaking.
    /// </summary>
    private JoinGameRequest _joinGameRequest;
    private bool _isConnecting = false;
    /// <summary>
    /// Guards CreateGame against re-entry; ConnectToServer clears it, and so does the host's
    /// OnJoinedRoom.
    /// </summary>
    private bool _creatingRoom = false;
    private bool _hasConnected = false;
    /// <summary>
    /// Set from a dispatcher coroutine and consumed on the next Update, which schedules the return
    /// to the menu.
    /// </summary>
    private bool _forceReturnToMenu = false;
    private bool _waitingForSyncSpot = false;
    /// <summary>
    /// Counts failed CreateRoom calls. ConnectToServer does not reset it, so the limit in
    /// OnCreateRoomFailed counts failures across every attempt this component makes.
    /// </summary>
    private int _createGameAttemptCount = 0;
    /// <summary>
    /// Names of rooms that refused or dropped this client during the current random search;
    /// TryJoinNextRandomRoom filters them out so the same room is not picked again.
    /// </summary>
    private HashSet<string> _failedToJoinRandomRooms = new HashSet<string>();
    private Coroutine _displayConnectingRoutine;
    private string _roomName;
    /// <summary>
    /// True while a remote client that joined through random search waits up to five seconds for
    /// the host's confirmation; whichever clears it first, the confirmation or the timeout, decides
    /// the outcome.
    /// </summary>
    private bool _findGameWaitingForClientConfirmation;
    /// <summary>
    /// Latest room list from the lobby; TryJoinNextRandomRoom filters it, and the matchmaking logs
    /// report its count.
    /// </summary>
    private List<RoomInfo> _rooms = new List<RoomInfo>();
    /// <summary>
    /// Counts retries after ErrorCode.JoinFailedFoundActiveJoiner, capped by the constant below, so
    /// a room that keeps reporting an active joiner ends in an alert instead of looping.
    /// </summary>
    private int _alreadyInRoomRejoinAttemptCount = 0;
    private const int _maxAlreadyInRoomRejoinAttempts = 10;
    private bool isFirstAttempt = false;
    /// <summary>
    /// One-shot permission for the host path of CreateRoom. It is armed only when there is no join
    /// request, cleared right before PhotonNetwork.CreateRoom, and re-armed after a failed create
    /// so the retry can proceed.
    /// </summary>
    private bool _needCreateRoomAsHost = false;
    private ConnectionProtocol _protocol;

    /// <summary>
    /// Set just before joining the lobby so the first room list received triggers a join attempt;
    /// cleared there so later list updates only refresh _rooms.
    /// </summary>
    private bool _waitingToGetRoomsBeforeJoinRandom = false;
    private bool _joinNewRandomRoomOnLeftRoom;
    private bool _hostCreateGameOnLeaveLobby = false; // fall back to hosting game of our own in case we run out of public rooms to join
    /// <summary>
    /// Counts empty candidate lists in the current search; once it passes the configured retry
    /// count, the search gives up and falls back to hosting.
    /// </summary>
    private int _noRandomRoomRetryCount = 0;
    /// <summary>
    /// Kept until this client's own room is joined, where it opens the alert telling the player a
    /// game is being hosted because none was found.
    /// </summary>
    private bool _autoCreatingRoomAfterMatchmakingFail = false;

    private float _joinLobbyTime;
    //
    // Unity Methods
    //

    // Update is called once per frame
    void Update()
    {
        // The flag is set inside a dispatcher coroutine, so the return to the menu is started here
        // from Update and the flag cleared at once, so it runs only once.
        if (_forceReturnToMenu)
        {
            StartCoroutine(DelayedReturnToMenu());
            _forceReturnToMenu = false;
            return;
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        // Clearing the handle lets the next ConnectToServer start a new label animation; its null
        // check would otherwise skip starting one.
        _waitingForSyncSpot = false;
        _displayConnectingRoutine = null;
    }

    private IEnumerator DelayedReturnToMenu()
    {
        yield return Yielders.Get(0.1f);
        LocalPlayWebGameManager.Instance.ReturnToMenu();
    }

    //
    // Public Methods
    //

    public void ConnectToServer(JoinGameRequest joinGameRequest = null, bool autoCreatingRoomAfterMatchmakingFail = false)
    {
        // Resets all per-attempt search state so a new request starts with empty lists and
        // counters, activates this UI, and treats a null request as hosting. Passing true for
        // autoCreatingRoomAfterMatchmakingFail makes the hosted room visible for matchmaking and
        // later shows the auto-host alert. Example: OnLeftLobby calls ConnectToServer(null, true),
        // so _needCreateRoomAsHost and _hostCreateGameOnLeaveLobby both become true.
        _autoCreatingRoomAfterMatchmakingFail = autoCreatingRoomAfterMatchmakingFail;
        _findGameWaitingForClientConfirmation = false;
        _noRandomRoomRetryCount = 0;
        _failedToJoinRandomRooms.Clear();
        _rooms.Clear();
        _waitingToGetRoomsBeforeJoinRandom = false;
        _alreadyInRoomRejoinAttemptCount = 0;
        this.gameObject.SetActive(true);

        _joinGameRequest = joinGameRequest;

        _needCreateRoomAsHost = joinGameRequest == null;
        _hostCreateGameOnLeaveLobby = autoCreatingRoomAfterMatchmakingFail;
        _creatingRoom = false;
        _hasConnected = false;
        HeaderRoomInfo.Instance.Hide();


        // Starts the animation only when none is running, so repeated calls keep a single
        // coroutine writing the label.
        if (_displayConnectingRoutine == null)
        {
            _text.text = "";
            _displayConnectingRoutine = StartCoroutine(DisplayConnecting());
        }
        
        CreateGame();
    }

    private void CreateGame()
    {
        // The local player's role property is set on every call, even when the _creatingRoom guard
        // below then returns.
        if (GameDataHelper.Instance.IsHost())
        {
            PhotonNetwork.LocalPlayer.SetIsLocalPlayServer();
        }
        else
        {
            PhotonNetwork.LocalPlayer.SetInternalPlayerID(GameDataHelper.REMOTE_PLAYER_ID);
        }


        if (_creatingRoom) // fixes issue where creating room ui is set active twice
        {
            return;
        }

        _creatingRoom = true;

        CreateGameInternal();
    }

    private void CreateGameInternal()
    {
        // Picks the room name: a random one for hosting, or the code from the request. If the
        // request still waits for an invite's code, this method registers itself as the callback
        // and resumes once JoinGameRequest.RoomCodeRetrievedFromInvite supplies it.
        if (_joinGameRequest == null)
        {
            _roomName = Utils.GetRandomRoomName(4);
        }
        else if (_joinGameRequest.NeedWaitBeforeJoin())
        {
            _joinGameRequest.SetOnRoomCodeRetrieveFromInvite(CreateGameInternal);
            return;
        }
        else
        {
            _roomName = _joinGameRequest.GetRoomCode();
        }

        // When Photon is already connected, the lobby (random search) or CreateRoom is reached
        // directly; otherwise OnConnectedToMaster makes the same choice once the connection
        // completes.
        if (PhotonNetwork.IsConnected)
        {
            if (SearchForRandomRoom())
            {
                JoinLobby();
            }
            else
            {
                CreateRoom();
            }
        }
        else
        {
            ConnectToPhoton();
        }
    }

    private void ConnectToPhoton()
    {
        if (CheckWaitingForNextWorkConnection())
        {
            return;
        }

        if (!CanConnect())
        {
            return;
        }
        
        try
        {
            // The return value only says whether the connection request was sent; the result
            // arrives through OnConnectedToMaster or the failure callbacks. The false argument
            // keeps Photon out of offline mode.
            _isConnecting = PhotonNetwork.ConnectUsingSettings(
                new AppSettings
                {
                    AppIdRealtime = "YOUR_PHOTON_APP_ID",
                    AppVersion = "v0.1_local_play",
                    FixedRegion = "us",
                    Protocol = _protocol,
                }, false);
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogException(ex);
            // An exception while starting the connection is reported as CouldNotConnect through
            // the dispatcher, so the alert is handled on the main thread.
            OnCheckedNetworkState(AlertUi.AlertType.CouldNotConnect);
        }

        DebugConsole.Log("Connecting to Photon");
    }

    private bool CheckWaitingForNextWorkConnection()
    {
        return false;
    }

    private bool CanConnect()
    {
        return true;
    }

    private void RetryConnect()
    {
        // Passing null makes HandleCheckedNetworkStateResult call ConnectToPhoton again.
        Debug.Log("\nCalling RetryConnect");
        OnCheckedNetworkState(null);
    }

    private void OnCheckedNetworkState(AlertUi.AlertType? alertType)
    {
        // Queues the handling onto UnityMainThreadDispatcher so the Unity calls in
        // HandleCheckedNetworkStateResult run on the main thread.
        UnityMainThreadDispatcher.Instance().Enqueue(HandleCheckedNetworkStateResult(alertType));
    }

    private IEnumerator HandleCheckedNetworkStateResult(AlertUi.AlertType? alertType)
    {
        DebugConsole.Log("HandleCheckedNetworkStateResult - alertType? " + alertType);

        // Null means no problem and connecting is retried. SwitchTokenError only raises the flag
        // that Update turns into a delayed return to the menu. Any other type opens that alert.
        if (alertType == null)
        {
            // keep going
            ConnectToPhoton();
        }
        else if (alertType == AlertUi.AlertType.SwitchTokenError)
        {
            _forceReturnToMenu = true;
        }
        else
        {
            LocalPlayWebGameManager.Instance.DisplayAlertMessage(alertType.Value);
        }

        yield break;
    }

    private void CreateRoom()
    {
        // Already in a room: nothing to do if it is the target room; otherwise leave it as an
        // inactive player.
        if (PhotonNetwork.InRoom)
        {
            if (_roomName == PhotonNetwork.CurrentRoom.Name)
            {
                return;
            }

            PhotonNetwork.LeaveRoom(true);
        }
        else
        {
            if (GameDataHelper.Instance.IsHost())
            {
                // The host creates a room only once per request and only while this UI is active
                // in the hierarchy; other calls return here.
                if (!_needCreateRoomAsHost)
                {
                    return;
                }

                if (!this.gameObject.activeInHierarchy)
                {
                    return;
                }

                // Base capacity is 7 + 2 = 9 players, and audience and streaming slots are added
                // when enabled. For example, with only audience enabled, MaxPlayers becomes 9 +
                // RtConstants.MAX_AUDIENCE.
                byte maxPlayers = 7;
                maxPlayers += 2;

                // The room is listed for random matchmaking only if matchmaking is allowed, the
                // host has online membership, UGC is not blocked for the mode, and either the
                // saved visibility is Public or this is a fallback host after a failed search.
                bool isVisibleForMatchMaking =
                    RtConstants.AllowRandomMatchmaking()
                    && MatchMakingManager.Instance.HasOnlineMembership()
                    && (SaveDataManager.Instance.GetGameSettings().visibility == GameVisibility.Public || _hostCreateGameOnLeaveLobby)
                    && !Utils.IsPlayingModeWithBlockedUgc()
                    ;

                if (SaveDataManager.Instance.GetGameSettings().ShouldAllowAudiencePlayers())
                {
                    maxPlayers += RtConstants.MAX_AUDIENCE;
                }

                if (GameDataHelper.Instance.AllowStreamingClients())
                {
                    maxPlayers += RtConstants.MAX_STREAMING_USERS;
                }

                // Cleared before the call so a second CreateRoom during the same request cannot
                // create again; OnCreateRoomFailed re-arms it.
                _needCreateRoomAsHost = false;
                PhotonNetwork.CreateRoom(_roomName,
                                        new RoomOptions
                                        {
                                            PublishUserId = true,
                                            MaxPlayers = maxPlayers,
                                            IsVisible = isVisibleForMatchMaking,
                                            CustomRoomPropertiesForLobby = RtConstants.MATCHMAKING_ROOM_PROPERTIES
                                        });
            }
            else
            {
                // Non-hosts join the room named by the code; the result arrives in OnJoinedRoom or
                // OnJoinRoomFailed.
                PhotonNetwork.JoinRoom(_roomName);
            }
        }
    }

    // Observations 
    //  using queue and dispatcher workaround for callbacks not being resulting in changes to Unity methods/object properties 
    //      unless we get the callback on a dispatcher or Unity main thread callback
    //      it seems that all callbacks in this project essentially have that issue

    public override void OnCustomAuthenticationFailed(string debugMessage)
    {
        DebugConsole.Log("OnCustomAuthenticationFailed " + debugMessage);
        // A failed custom authentication ends the attempt with the CouldNotConnect alert.
        OnCheckedNetworkState(AlertUi.AlertType.CouldNotConnect);
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        DebugConsole.Log("OnCreateRoomFailed " + message);
        Debug.LogError("OnCreateRoomFailed " + message);

        // Retries by running CreateGameInternal again, which draws a new random name when hosting.
        // After more than RtConstants.MAX_CREATE_ROOM_ATTEMPTS failures, it shows CouldNotConnect
        // instead.
        _createGameAttemptCount += 1;

        if (_createGameAttemptCount > RtConstants.MAX_CREATE_ROOM_ATTEMPTS)
        {
            OnCheckedNetworkState(AlertUi.AlertType.CouldNotConnect);
            return;
        }

        _needCreateRoomAsHost = true;
        CreateGameInternal();
    }

    public override void OnJoinedLobby()
    {
        // Only marks the start of matchmaking; the join itself waits for the first
        // OnRoomListUpdate.
        if (SearchForRandomRoom())
        {
            GameBehaviorLogger.Instance.MatchMakingStarted();
        }

        _hasConnected = true;
    }

    public override void OnLeftLobby()
    {
        // CouldNotFindRoomToJoin sets this when the search gives up, and
        // RemoteClientJoinedGameConfirmed clears it before leaving the lobby on purpose, so only
        // the give-up case restarts this component as a visible host.
        if (_hostCreateGameOnLeaveLobby)
        {
            GameDataHelper.Instance.CouldNotFindRoomToJoin();
            ConnectToServer(null, true);

        }
    }

    public override void OnConnectedToMaster()
    {
        _hasConnected = true;

        // Same branch as the connected path in CreateGameInternal, taken here once the connection
        // completes.
        if (SearchForRandomRoom())
        {
            JoinLobby();
        }
        else
        {
            CreateRoomInternal();
        }
    }

    private void JoinLobby()
    {
        // Set first so the room list that arrives after joining starts TryJoinNextRandomRoom.
        _waitingToGetRoomsBeforeJoinRandom = true;
        PhotonNetwork.JoinLobby();
    }

    private void CreateRoomInternal()
    {
        _isConnecting = false;
        CreateRoom();
    }

    public void Disconnect()
    {
        // Used as the close action of join-failure alerts, so dismissing them quits.
        LocalPlayWebGameManager.Instance.Quit();
    }

    private IEnumerator DelayJoinRoom()
    {
        // Waits one second before calling CreateRoom again, which for a non-host sends JoinRoom
        // with the same name.
        yield return Yielders.Get(1f);
        CreateRoom();
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        // Retries an active-joiner conflict after a delay; with the limit of 10, the eleventh such
        // failure falls to the last branch and shows CouldNotConnect. For a missing or full room,
        // random search moves on to another room; a join by code stops and alerts.
        if (returnCode == ErrorCode.JoinFailedFoundActiveJoiner && !PhotonNetwork.InRoom && _alreadyInRoomRejoinAttemptCount < _maxAlreadyInRoomRejoinAttempts)
        {
            _alreadyInRoomRejoinAttemptCount++;
            StartCoroutine(DelayJoinRoom());
        }
        else if (returnCode == ErrorCode.GameDoesNotExist)
        {
            if (JoiningCurrentRoomFailed())
            {
                return;
            }

            
            AlertUi.Instance.Open(AlertUi.AlertType.RoomNotFound, Disconnect, _roomName);
        }
        else if (returnCode == ErrorCode.GameFull)
        {
            if (JoiningCurrentRoomFailed())
            {
                return;
            }

            AlertUi.Instance.Open(AlertUi.AlertType.RoomFull, Disconnect, _roomName);

        }
        else
        {
            AlertUi.Instance.Open(AlertUi.AlertType.CouldNotConnect, Disconnect, _roomName);
        }
    }

    /// <summary>
    /// During random search, it records the room as failed and moves on, leaving first if already
    /// inside, otherwise picking the next candidate at once; it returns true so callers skip their
    /// alert. Outside random search, it stops the label animation and returns false so the caller
    /// reports the failure.
    /// </summary>
    private bool JoiningCurrentRoomFailed()
    {
        if (SearchForRandomRoom())
        {
            _findGameWaitingForClientConfirmation = false;
            _failedToJoinRandomRooms.Add(_roomName);

            if (PhotonNetwork.InRoom)
            {
                _joinNewRandomRoomOnLeftRoom = true;
                PhotonNetwork.LeaveRoom(true);
            }
            else
            {
                TryJoinNextRandomRoom(); // kick player if not available slots
            }

            return true; // still searching for a room
        }
        else
        {
            StopConnectingRoutine();
            return false; // stopped search 
        }
    }

    public override void OnJoinedRoom()
    {
        if (GameDataHelper.Instance.IsRemoteClient())
        {

            // A room without remote_play_version reads as this client's own version, so it passes.
            // On a mismatch, a higher room version means this client is too old, and a lower one
            // means the host is.
            int remotePlayerVersion = (int)PhotonNetwork.CurrentRoom.CustomProperties.Get("remote_play_version", RtConstants.REMOTE_PLAY_VERSION);
            if (remotePlayerVersion != RtConstants.REMOTE_PLAY_VERSION)
            {
                if (JoiningCurrentRoomFailed())
                {
                    return;
                }

                // remote player only supports one version of the remote play protocol, this client supports both.  We need to disconnect since there is a remote player version mismatch.
                AlertUi.AlertType alertType = (remotePlayerVersion > RtConstants.REMOTE_PLAY_VERSION) ? AlertUi.AlertType.ClientVersionTooOld : AlertUi.AlertType.HostVersionTooOld;
                AlertUi.Instance.Open(alertType);
                LocalPlayWebGameManager.Instance.Quit(false);
            }
            else
            {
                string hostPlatform = Utils.GetHostPlatform();
                // A host platform other than STEAM is accepted only when cross play is allowed.
                if (!MatchMakingManager.Instance.AllowCrossPlay() && hostPlatform != "STEAM")
                {
                    if (JoiningCurrentRoomFailed())
                    {
                        return;
                    }
                    // this remote client is running on PS4 which means the joining user has cross play disabled.  This should never happen here because we would have searched a room with the same setting.
                    AlertUi.Instance.Open(AlertUi.AlertType.CrossPlayBlockedByLocalSettings);
                    LocalPlayWebGameManager.Instance.Quit(false);
                }
                else
                {
                    // Copies the host's settings from room properties, using the given defaults
                    // when a key is missing.
                    GameMode gameMode = PhotonNetwork.CurrentRoom.CustomProperties.GetGameMode();
                    GameDataHelper.Instance.SetGameMode(gameMode);
                    GameDataHelper.Instance.SetNumberOfRounds((int)PhotonNetwork.CurrentRoom.CustomProperties.Get("number_of_rounds", 5));
                    GameDataHelper.Instance.SetShouldRepeatClip((bool)PhotonNetwork.CurrentRoom.CustomProperties.Get("repeat_clip", false));
                    GameDataHelper.Instance.SetDelayBetweenRiffs((bool)PhotonNetwork.CurrentRoom.CustomProperties.Get("delay_between_riffs", false));
                    GameDataHelper.Instance.SetStreamingClientUsers((string[])PhotonNetwork.CurrentRoom.CustomProperties.Get("rcui", new string[] { })); // remote client user ids
                    // The boolean bad_word_filter gives the fallback (true → Strict, otherwise
                    // None), and profanity_filter overrides it when present.
                    ProfanityFilterType profanityFilterType = ((bool)PhotonNetwork.CurrentRoom.CustomProperties.Get("bad_word_filter", false)) ? ProfanityFilterType.Strict : ProfanityFilterType.None;
                    GameDataHelper.Instance.SetProfanityFilterType((ProfanityFilterType)PhotonNetwork.CurrentRoom.CustomProperties.Get("profanity_filter", profanityFilterType));

                    // Random-search joins wait for the host to confirm this client, while joins by
                    // code count as confirmed at once.
                    if (SearchForRandomRoom())
                    {
                        // We want to be sure that the host client added us to the roster before continuing
                        StartCoroutine(WaitForJoinGameConfirmation());
                    }
                    else
                    {
                        RemoteClientJoinedGameConfirmed();
                    }

                }
            }

        }
        else
        {
            // Host side: registers the room with matchmaking, then publishes its settings for
            // remote clients.
            MatchMakingManager.Instance.PhotonRoomJoined(_roomName, GameDataHelper.Instance.IsHost());

            SaveDataGameSettings gameSettings = SaveDataManager.Instance.GetGameSettings();
            ProfanityFilterType profanityFilterType = gameSettings.GetProfanityFilterType(PhotonNetwork.CurrentRoom);
            GameDataHelper.Instance.SetProfanityFilterType(profanityFilterType);

            // Publishes the keys remote clients read in OnJoinedRoom, such as number_of_rounds,
            // repeat_clip, delay_between_riffs, both profanity keys and remote_play_version.
            ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable() { 
                {"delay_between_riffs", gameSettings.delayBetweenRiffs},
                {"number_of_rounds", gameSettings.numberOfRounds},
                {"repeat_clip", gameSettings.repeatClip },
                {"profanity_filter", (int) profanityFilterType},
                {"bad_word_filter", profanityFilterType == ProfanityFilterType.Strict},
                {"min_players", RtConstants.MIN_PLAYERS},
                {"client_can_manage", gameSettings.allowClientManagement},
                {"js_version", "1"},
                {"inline_sfx", AudioManager.Instance.GetInlineSfxForFrontEnd()},
                {"requires_twitch", Utils.RequireTwitchLogin()},
                {"unity_version", Application.version},
                {"max_dub_length", RtConstants.MAX_DUB_LENGTH_CHARACTERS},
                {"languages", WtdTtsManager.Instance.GetLanguageOptionsForFrontEnd()},
                {"allow_no_score_mode", RtConstants.ALLOW_NO_SCORE_MODE},
                {"game_mode", (int) LocalPlayWebGameManager.Instance.GetGameMode()},
                {"remote_play_version", RtConstants.REMOTE_PLAY_VERSION},
                {"cp", VideoClipPatchHelper.CURRENT_CLIP_VERSION},
                {"mmdv", MatchMakingManager.MATCHMAKING_DEV_MODE},
                {"max_refresh_hand_count", GameDataHelper.Instance.GetMaxRefreshCount()},
                {"host_platform", "STEAM"},
                {"riff_for_me_penalty", RtConstants.RIFF_FOR_ME_PENALTY},
                {"auto_refresh_par", gameSettings.refreshHandEachRound },
                {"can_join_mid_game", gameSettings.allowJoinMidGame && RtConstants.AllowRandomMatchmaking()}, // ALLOW_RANDOM_MATCHMAKING is honored for canJoinMidGame
                {"ams", GameDataHelper.Instance.GetAvailableMatchmakingSpots() },
            };

            if (RtConstants.MAX_INLINE_SFX != null) // only include this key in hash table when it exists
            {
                hashtable.Add("max_inline_sfx", RtConstants.MAX_INLINE_SFX.Value);
            }
            PhotonNetwork.CurrentRoom.SetCustomProperties(hashtable);

            // Clearing the guard here lets a later CreateGame run again.
            _creatingRoom = false;
            LocalPlayWebGameManager.Instance.ConnectedToRoom();

            if (_autoCreatingRoomAfterMatchmakingFail)
            {
                AlertUi.Instance.Open(AlertUi.AlertType.MatchMakingNoGameFoundAutoHost);
            }

            // Cleared after one use so the auto-host alert is not shown for a later room.
            _autoCreatingRoomAfterMatchmakingFail = false;

        }
    }

    private IEnumerator WaitForJoinGameConfirmation()
    {
        _findGameWaitingForClientConfirmation = true;
        // Counts unscaled time so the five-second limit holds whatever the time scale. The loop
        // also ends as soon as FindGameRemoteClientConfirmed clears the flag.
        var time = 0f;

        while (_findGameWaitingForClientConfirmation && time < 5f)
        {
            time += Time.unscaledDeltaTime;
            yield return null;
        }

        // If the flag is still set after the wait, no confirmation came, so the room counts as
        // failed and the search continues.
        CheckHandleRemoteClientKicked();
    }

    public void FindGameRemoteClientConfirmed()
    {
        // Confirmations that arrive after the timeout, or for joins that never waited, are
        // ignored.
        if (!_findGameWaitingForClientConfirmation)
        {
            return;
        }

        StopConnectingRoutine();
        _findGameWaitingForClientConfirmation = false;

        GameBehaviorLogger.Instance.MatchmakingGameFound(_rooms.Count);
        RemoteClientJoinedGameConfirmed();
    }

    /// <summary>
    /// Returns true only when it consumed a pending confirmation and moved the search on to another
    /// room.
    /// </summary>
    public bool CheckHandleRemoteClientKicked()
    {
        if (!_findGameWaitingForClientConfirmation)
        {
            return false;
        }

        _findGameWaitingForClientConfirmation = false;
        JoiningCurrentRoomFailed();
        return true;
    }

    private void RemoteClientJoinedGameConfirmed()
    {
        // Clears the fallback flag before leaving the lobby so OnLeftLobby does not start hosting
        // after a successful join.
        if (PhotonNetwork.InLobby)
        {
            _hostCreateGameOnLeaveLobby = false;
            PhotonNetwork.LeaveLobby();
        }

        // When the game manager says the client must wait for a sync spot, the animation stops and
        // a fixed waiting message and header are shown instead of entering the room.
        if (LocalPlayWebGameManager.Instance.CheckWaitForNewClientSyncSpot())
        {
            StopConnectingRoutine();
            _text.text = "UNIRSE AL JUEGO EN CURSO\n\nPUEDE TARDAR UN MINUTO";

            HeaderRoomInfo.Instance.Show(HeaderRoomInfo.HEADER_FULL_ALPHA);
        }
        else
        {
            LocalPlayWebGameManager.Instance.ConnectedToRoom();
        }
    }

    private void StopConnectingRoutine()
    {
        // Stops the label animation and drops the handle so ConnectToServer can start a new one.
        if (_displayConnectingRoutine != null)
        {
            StopCoroutine(_displayConnectingRoutine);
            _displayConnectingRoutine = null;
        }
    }

    public override void OnLeftRoom()
    {
        
    }

    public bool HasConnected()
    {
        return _hasConnected;
    }

    /// <summary>
    /// True only for a request that asks for random matchmaking; null requests and room-code
    /// requests return false.
    /// </summary>
    public bool SearchForRandomRoom()
    {
        return _joinGameRequest != null && _joinGameRequest.ShouldFindRandomRoom();
    }

    // Coroutines
    private IEnumerator DisplayConnecting()
    {
        // The label is chosen once, when the coroutine starts. The loop cycles four variants where
        // <alpha=#00> hides trailing dots, showing 3, 0, 1 and 2 visible dots in turn, each held
        // just over 0.2 seconds of scaled time.
        string finalLabel = "CONECTANDO";

        if (SearchForRandomRoom())
        {
            finalLabel = "ENCONTRANDO PARTIDA";
        }
        else if (_joinGameRequest != null)
        {
            finalLabel = "UNIENDOSE A PARTIDA";
        }

        string[] connectingStrings = { finalLabel + "...", finalLabel + "<alpha=#00>...", finalLabel + ".<alpha=#00>..", finalLabel + "..<alpha=#00>." };
        int _index = 0;

        while (true)
        {
            if (_index >= connectingStrings.Length)
            {
                _index = 0;
            }

            _text.text = connectingStrings[_index++];

            var elapsed = 0.0f;
            while (elapsed <= 0.2f)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
        }
    }

    private bool ShouldDisplayConnectionMessage()
    {
        // Connection text is wanted while waiting for the first room list or while not in any
        // room.
        if (_waitingToGetRoomsBeforeJoinRandom)
        {
            return true;
        }

        return PhotonNetwork.CurrentRoom == null;
    }

    public override void OnRoomListUpdate(List<RoomInfo> roomList)
    {
        if (roomList == null) // should never happen - see reference
        {
            _rooms.Clear();
        }
        else
        {
            // The received list replaces _rooms as a whole.
            _rooms = roomList;
        }
       
        GameBehaviorLogger.Instance.UpdatePublicRoomCount(_rooms.Count);

        // Only the first list after JoinLobby triggers a join; later updates just refresh the
        // cached rooms.
        if (_waitingToGetRoomsBeforeJoinRandom)
        {
            _waitingToGetRoomsBeforeJoinRandom = false;
            TryJoinNextRandomRoom();
        }
    }

    private void TryJoinNextRandomRoom()
    {
        // A candidate must match the saved game mode, the protocol version and the dev-mode flag.
        // It must not be recently quit or already failed, must have a free slot, and must have
        // more than 10 rounds remaining or allow joining mid-game.
        List<RoomInfo> list = _rooms.Where(x =>
            x.CustomProperties.GetGameMode() == SaveDataManager.Instance.GetGameSettings().gameMode
            && x.CustomProperties.GetRemotePlayVersion() == RtConstants.REMOTE_PLAY_VERSION
            && !MatchMakingManager.GetRecentlyQuitGamesToBlock().Contains(x.Name)
            && !_failedToJoinRandomRooms.Contains(x.Name)
            && x.CustomProperties.GetMatchMakingAvailableSlots() > 0
            && (x.CustomProperties.GetRemainingRounds() > 10 || x.CustomProperties.CanJoinMidGame())
            && x.CustomProperties.IsMatchMakingDevMode() == MatchMakingManager.MATCHMAKING_DEV_MODE).ToList();
        if (list.Count == 0)
        {
            CouldNotFindRoomToJoin();
            return;
        }

        ProfanityFilterType myProfanityFilterType = SaveDataManager.Instance.GetGameSettings().profanityFilterType;
        // Boolean keys sort true first under OrderByDescending. The priority is: compatible clip
        // version, at least 2 rounds remaining, a matching Strict filter, more rounds remaining,
        // more free slots, then random. Example: for two compatible rooms with 12 and 15 rounds
        // left, the 15-round room wins before slots are compared.
        _roomName = list
            .OrderByDescending(x => x.CustomProperties.GetClipPackVersion() <= VideoClipPatchHelper.CURRENT_CLIP_VERSION) // host clip pack version this client supports
            .ThenByDescending(x => x.CustomProperties.GetRemainingRounds() >= 2)
            .ThenByDescending(x => myProfanityFilterType == ProfanityFilterType.Strict && x.CustomProperties.GetProfanityFilter() == ProfanityFilterType.Strict) // match strictness to make two groups
            .ThenByDescending(x => x.CustomProperties.GetRemainingRounds()) // Prefer games with more riffs remaining.
            .ThenByDescending(x => x.CustomProperties.GetMatchMakingAvailableSlots())
            .ThenBy(x => UnityEngine.Random.Range(0, 1000)) // random to offset closed games on same device
            .First().Name;

        // mimic failure
        if (isFirstAttempt)
        {
            _roomName = "FAILURE";
            isFirstAttempt = false;
        }

        // Failure returns through OnJoinRoomFailed, and success through OnJoinedRoom.
        PhotonNetwork.JoinRoom(_roomName);
    }

    private void CouldNotFindRoomToJoin()
    {
        // Example: with MATCHMAKING_NO_ROOM_RETRY_COUNT at 2, the first two empty results wait and
        // retry, and the third leaves the lobby so OnLeftLobby restarts as host.
        _noRandomRoomRetryCount++;

        if (_noRandomRoomRetryCount <= RtConstants.MATCHMAKING_NO_ROOM_RETRY_COUNT)
        {
            StartCoroutine(DelayedLookForRoom()); // temp try to solve back to back failure issue
        }
        else
        {
            // Setting the flag before LeaveLobby is what makes OnLeftLobby host a game.
            _hostCreateGameOnLeaveLobby = true;
            GameBehaviorLogger.Instance.MatchmakingGameNotFound(_rooms.Count);
            PhotonNetwork.LeaveLobby();
        }
    }

    private IEnumerator DelayedLookForRoom()
    {
        // Retries against the cached _rooms, which OnRoomListUpdate may have refreshed during the
        // delay.
        yield return Yielders.Get(RtConstants.MATCHMAKING_NO_ROOM_FOUND_DELAY);
        TryJoinNextRandomRoom();
    }
}
