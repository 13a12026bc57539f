/*
 * Drives the lobby screen where players gather before a match. On the host it tracks joined
 * players and a waiting audience by internal player ID, gives each player a distinct activity
 * sound, and publishes the ordered name list both as a room custom property and as
 * streaming-client events. StartWaitingForPlayers resets all state and raises the pizza box.
 * Photon join and leave callbacks then feed PlayerEnteredRoom and PlayerLeftRoom, which end by
 * refreshing through UpdateUi. The start button runs a cancellable countdown coroutine that ends
 * in StartGame. Remote clients track no players and draw from the room property and the list and
 * countdown events handed to them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class LocalPlayWebWaitForPlayersToJoinProjectorUi : ILocalPlayWebWaitForPlayersToJoinUi
{
    [SerializeField] private GameObject _uiHolder;
    [SerializeField] private RectTransform _pizzaBoxTransform;
    [SerializeField] private GameObject _projectorRoomCodeInfo;
    [SerializeField] private GameObject _startingGameCountdownUi;
    [SerializeField] private MenuButtonGroup _menuButtonGroup;

    [SerializeField] private GameObject _startGameButtonHolder;
    [SerializeField] private Button _startGameButton;
    [SerializeField] private Button _cancelGameButton;
    /// <summary>
    /// Indexed in parallel with _slices in UpdatePlayerList, so _slices needs at least as many
    /// entries as this array.
    /// </summary>
    [SerializeField] private TMPro.TMP_Text[] _playerList;
    [SerializeField] private WaitForPlayersPizzaSlice[] _slices;
    [SerializeField] private TMPro.TMP_Text _title;
    [SerializeField] private TMPro.TMP_Text _countdown;
    [SerializeField] private Button _friendInviteButton;
    [SerializeField] private GameObject _twitchRequiredImage;

    /// <summary>
    /// Recomputed by UpdateDisplay only while no countdown runs; BeginStartGameCountdown refuses to
    /// start unless it is true.
    /// </summary>
    private bool _haveEnoughPlayers;
    /// <summary>
    /// Set once the countdown actually begins, after any wait in StartGameCountdown. While true,
    /// leaving players are not queued for removal and UpdatePlayers leaves the shown list as it is.
    /// </summary>
    private bool _countingDownToPlay;

    /// <summary>
    /// Internal player ID to the activity clip assigned to that player; the clip goes back into
    /// _availablePlayerSfx when the player is removed.
    /// </summary>
    private Dictionary<string, AudioClip> _playerAudioMap = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Shuffled pool of clips not yet assigned; AssignPlayerAudioClip always takes from the front.
    /// </summary>
    private List<AudioClip> _availablePlayerSfx;

    /// <summary>
    /// True while LowerPizzaBoxRoutine runs; it ends RaisePizzaBox's loop early and makes
    /// CancelStartGameCountdown return without doing anything.
    /// </summary>
    private bool _lowering;

    private Dictionary<string, Player> _playersMap = new Dictionary<string, Player>();
    /// <summary>
    /// Join order decides display order and which slot a name lands in. It may hold the
    /// "TWITCH_CHAT" entry, which has no matching entry in _playersMap.
    /// </summary>
    private List<string> _playerJoinOrder = new List<string>();
    private Dictionary<string, Player> _audienceMap = new Dictionary<string, Player>();
    /// <summary>
    /// Audience IDs in arrival order; RemovePlayerFromGame promotes the first one into a freed
    /// player slot.
    /// </summary>
    private List<string> _audienceJoinOrder = new List<string>();

    /// <summary>
    /// Pending grace-period removals keyed by internal ID; PlayerEnteredRoom cancels one when the
    /// same ID comes back.
    /// </summary>
    private Dictionary<string, Coroutine> _waitAndRemovePlayerRoutines = new Dictionary<string, Coroutine>();
    private MenuButtonGroup _cancelMenuButtonGroup;
    private Graphic _twitchReqiredGraphic;

    /// <summary>
    /// Time of the last accepted invite-menu open, used by OpenFriendInvite to allow at most one
    /// open every 2 seconds.
    /// </summary>
    public float _lastFriendOpen;

    private void Awake()
    {
        _twitchReqiredGraphic = _twitchRequiredImage.GetComponent<Graphic>();

        _uiHolder.SetActive(false);
        _projectorRoomCodeInfo.SetActive(false);
        _startGameButton.onClick.AddListener(StartGameButtonSelected);

        // The cancel button's parent must carry a MenuButtonGroup, because pause handling enables
        // and disables it together with _menuButtonGroup.
        _cancelMenuButtonGroup = _cancelGameButton.transform.parent.GetComponent<MenuButtonGroup>();
    }

    private void Update()
    {
        // Only the host reacts to input here; clients follow the countdown through events.
        if (GameDataHelper.Instance != null && GameDataHelper.Instance.IsHost())
        {
            CheckInput();
        }
    }

    private void OnDisable()
    {
        _projectorRoomCodeInfo.SetActive(false);

        LocalPlayWebPauseGame.onPause -= DisableButtonGroup;
        LocalPlayWebPauseGame.onUnpause -= EnableButtonGroup;
    }

    private void OnEnable()
    {
        // Subscriptions made here are removed in OnDisable, so pausing only disables menu
        // navigation while this object is enabled.
        EnableButtonGroup();

        LocalPlayWebPauseGame.onPause += DisableButtonGroup;
        LocalPlayWebPauseGame.onUnpause += EnableButtonGroup;
    }

    private void EnableButtonGroup()
    {
        _menuButtonGroup.enabled = true;
        _cancelMenuButtonGroup.enabled = true;
    }

    private void DisableButtonGroup()
    {
        _menuButtonGroup.enabled = false;
        _cancelMenuButtonGroup.enabled = false;
    }

    public void UpdateFriendInviteVisible()
    {
        // Hidden first, so the early return leaves the button hidden when remote play is not
        // allowed.
        _friendInviteButton.gameObject.SetActive(false);
        if (!SaveDataManager.Instance.GetGameSettings().AllowRemotePlay())
        {
            return;
        }

        // Shown only while streaming-client slots remain. The button group is stored again because
        // the set of visible buttons may have changed.
        bool atMax = GameDataHelper.Instance.HasMaxStreamingClientUsers();
        _friendInviteButton.gameObject.SetActive(!atMax);
        ResetMenuButtonGroup();
    }

    public void OpenFriendInvite()
    {
        // For example, after an accepted open at time 10, a call at 11.5 is ignored and a call at
        // 12.1 is accepted.
        if (Time.time < _lastFriendOpen + 2.0f) return;
        if (AlertUi.Instance.IsVisible()) return;
        _lastFriendOpen = Time.time;

        MatchMakingManager.Instance.OpenInviteMenu();
    }

    public override void SetStartGameCallback(ILocalPlayWebWaitForPlayersToJoinUi.StartGameCallback callback)
    {
        _startGameCallback = callback;
    }

    /// <summary>
    /// Refills the pool with every activity clip in shuffled order, so each session hands out
    /// sounds in a new random order.
    /// </summary>
    private void InitAvailablePlayerSfx()
    {
        _availablePlayerSfx = new List<AudioClip>();
        _availablePlayerSfx.AddRange(AudioManager.Instance.GetPlayerActivityClips());
        _availablePlayerSfx.Shuffle();
    }

    public void StartWaitingForPlayers()
    {
        _lowering = false;
        gameObject.SetActive(true);
        RichPresenceHelper.UpdatePresence();
        
        _haveEnoughPlayers = false;
        _countingDownToPlay = false;
        _playersMap.Clear();
        _playerAudioMap.Clear();
        _playerJoinOrder.Clear();
        _audienceMap.Clear();
        _audienceJoinOrder.Clear();
        // Cancels grace timers left from an earlier session so they cannot remove an ID from the
        // fresh state.
        StopAllWaitAndRemovePlayers();

        InitAvailablePlayerSfx();
        // Navigation stays off during the raise animation; RaisePizzaBox turns it back on at the
        // end unless the game is paused.
        DisableButtonGroup();

        for (int i = 0; i < _slices.Length; ++i)
        {
            _slices[i].Reset();
        }
        
        // The Twitch image starts fully transparent and fades in over the raise animation.
        _twitchReqiredGraphic.SetAlpha(0f);
        _twitchRequiredImage.SetActive(Utils.RequireTwitchLogin());

        StartCoroutine(RaisePizzaBox());

        RoomCodeLabel.Reset();
        _uiHolder.SetActive(true);
        HeaderRoomInfo.Instance.Hide();

        _playersMap.Clear();
        _audienceMap.Clear();
        _audienceJoinOrder.Clear();
        
        JoinGameMusic.Instance.Play();
        
        UpdateUi();
        UpdateFriendInviteVisible();
        // Runs after the clears above, so the Twitch chat entry, when added, is first in the join
        // order.
        CheckTwitchPlayersPickARiff();

        if (GameDataHelper.Instance.IsRemoteClient())
        {
            // Remote clients rebuild the list from the property the host writes in
            // DeterminePlayerNames; a missing property hides every entry.
            string[] nameList = (string[])PhotonNetwork.CurrentRoom.CustomProperties.Get("player_name_list");
            UpdatePlayerList(nameList != null ? new List<string>(nameList) : null, true);
        }

    }

    /// <summary>
    /// On a host with Twitch play enabled, reserves a player slot under "TWITCH_CHAT". That slot
    /// counts toward MAX_LOCAL_PLAYERS and MIN_PLAYERS, and the room is told there is one
    /// non-Photon player.
    /// </summary>
    private void CheckTwitchPlayersPickARiff()
    {
        if (!GameDataHelper.Instance.IsHost())
        {
            return;
        }

        if (!GameDataHelper.Instance.CanTwitchPlay())
        {
            return;
        }

        _playerJoinOrder.Add("TWITCH_CHAT");
        StoreAvailableMatchmakingSpots();
        LocalPlayWebGameManager.Instance.SetRoomProperty("non_photon_player_count", 1);
    }

    private void StoreAvailableMatchmakingSpots()
    {
        GameDataHelper.Instance.StoreAvailableMatchmakingSpots();
    }

    /// <summary>
    /// Eases the box from y -1100 up to 0 over 0.5 seconds while fading in the Twitch image. The
    /// loop exits early if lowering begins.
    /// </summary>
    private IEnumerator RaisePizzaBox()
    {
        _title.enabled = false;

        var elapsed = 0.0f;
        var curve = AnimationCurveLibrary.Instance.easeInAndOut;
        LivingRoomUi.Instance.FadeOnOverlay(0.5f);

        while (elapsed <= 0.5f && !_lowering)
        {
            elapsed += Time.deltaTime;
            _pizzaBoxTransform.anchoredPosition = curve.Lerp(new Vector2(0f, -1100), Vector2.zero, elapsed / 0.5f);
            _twitchReqiredGraphic.SetAlpha(Mathf.Lerp(0f, 1f, elapsed/0.5f));
            yield return null;
        }

        _title.enabled = true;

        // When paused, the buttons stay off; the unpause event subscribed in OnEnable re-enables
        // them.
        if (!LocalPlayWebPauseGame.Instance.IsPaused())
        {
            EnableButtonGroup();
        }
        UpdateUi();

        // When the join order already has entries, including the Twitch chat slot, the current
        // list is sent to streaming clients.
        if (_playerJoinOrder.Count > 0)
        {
            RaiseUpdatePlayerListEvent();
        }
    }

    public void LowerPizzaBox(OnLowerComplete onComplete, bool fadeOverlay)
    {
        StartCoroutine(LowerPizzaBoxRoutine(onComplete, fadeOverlay));
    }

    public delegate void OnLowerComplete();
    /// <summary>
    /// Lowers from the box's current y, so a box caught mid-raise goes down from where it is.
    /// Setting _lowering first makes RaisePizzaBox's loop stop on its next check. onComplete runs
    /// after the half-second animation, just before _lowering is cleared.
    /// </summary>
    private IEnumerator LowerPizzaBoxRoutine(OnLowerComplete onComplete, bool fadeOverlay)
    {
        DisableButtonGroup();
        _lowering = true;
        _title.enabled = false;
        var elapsed = 0.0f;
        var curve = AnimationCurveLibrary.Instance.easeInAndOut;
        var start = _pizzaBoxTransform.anchoredPosition.y;
        if (fadeOverlay)
        {
            LivingRoomUi.Instance.FadeOffOverlay(0.5f);
        }

        while (elapsed <= 0.5f)
        {
            elapsed += Time.deltaTime;
            _pizzaBoxTransform.anchoredPosition = curve.Lerp(new Vector2(0f, start), new Vector2(0f, -1100), elapsed / 0.5f);
            _twitchReqiredGraphic.SetAlpha(Mathf.Lerp(1f, 0f, elapsed/0.5f));
            yield return null;
        }

        onComplete?.Invoke();
        _lowering = false;
    }

    private void UpdateTitle(string text)
    {
        _title.text = text;
    }

    private void UpdateCountdown(string text)
    {
        if (_countdown != null)
        {
            _countdown.text = text;
        }
    }

    /// <summary>
    /// Shows label i and moves slice i out of the box for each of the first players.Count names;
    /// the rest are hidden and their slices return. For example, with 2 names and 4 labels, labels
    /// 0 and 1 show and labels 2 and 3 hide. Names beyond the label count are not shown.
    /// </summary>
    private void UpdatePlayerList(List<string> players = null, bool isSyncingClient = false)
    {
        for (int i = 0; i < _playerList.Length; ++i)
        {
            if (players != null && players.Count > i)
            {
                _playerList[i].text = players[i];
                _playerList[i].gameObject.SetActive(true);
                _slices[i].MoveOutOfBox(isSyncingClient);
            }
            else
            {
                _playerList[i].gameObject.SetActive(false);
                _slices[i].MoveBackToBox(isSyncingClient);
            }
        }
    }


    /// <summary>
    /// Picks the first case that holds, in this order: blank during the countdown, waiting text on
    /// remote clients, joining text while player slots are free, audience text while the audience
    /// is allowed and not full, and otherwise the ready text.
    /// </summary>
    private void UpdateTitle()
    {
        if (_countingDownToPlay)
        {
            UpdateTitle("");
        }
        else if (GameDataHelper.Instance.IsRemoteClient())
        {
            UpdateTitle("Esperando a que empiece la partida");
        }
        else if(_playerJoinOrder.Count < RtConstants.MAX_LOCAL_PLAYERS)
        {
            UpdateTitle("Esperando que se unan jugadores...");
        }
        else if (SaveDataManager.Instance.GetGameSettings().ShouldAllowAudiencePlayers() && _audienceJoinOrder.Count < RtConstants.MAX_AUDIENCE)
        {
            UpdateTitle("Unete al publico");
        }
        else
        {
            UpdateTitle("¡¿Estas listo?!");
        }
    }

    public override void PlayerEnteredRoom(Player newPlayer)
    {
        if (!GameDataHelper.Instance.IsHost())
        {
            return;
        }
        if (newPlayer.IsUnityAppPlayer())
        {
            return;
        }

        var internalId = newPlayer.GetInternalPlayerID();

        // A pending grace timer means this player left and came back within 10 seconds. Cancelling
        // the timer keeps their slot and clip, with no new sound or UI update.
        if (_waitAndRemovePlayerRoutines.ContainsKey(internalId))
        {
            StopCoroutine(_waitAndRemovePlayerRoutines[internalId]);
            _waitAndRemovePlayerRoutines.Remove(internalId);
            return;
        }

        if (_playersMap.ContainsKey(internalId))
        {
            UpdateUi();
            return;
        }

        AudioClip chosenClip;
        // Player slots fill first; later arrivals go to the audience, or are kicked when Twitch
        // integration is set up or the audience is off.
        if (_playerJoinOrder.Count < RtConstants.MAX_LOCAL_PLAYERS)
        {
            _playersMap[internalId] = newPlayer;
            _playerJoinOrder.Add(internalId);

            chosenClip = AssignPlayerAudioClip(internalId, true);
            StoreAvailableMatchmakingSpots();
        }
        else
        {
            var gameSettings = SaveDataManager.Instance.GetGameSettings();
            if (gameSettings.TwitchIntegrationSetup())
            {
                LocalPlayWebGameManager.Instance.RaiseKickAudienceTwitchIntegrationEnabled(newPlayer);
                return;
            }

            if (!gameSettings.allowAudience)
            {
                LocalPlayWebGameManager.Instance.RaiseAudienceNotEnabledKickUser(newPlayer);
                return;
            }

            _audienceJoinOrder.Add(internalId);
            _audienceMap[internalId] = newPlayer;

            // Audience members share a general sound. Its clip name goes to streaming clients so
            // they can play the same one.
            var sfx = AudioManager.Instance.PlayAudienceActivitySfx();
            chosenClip = sfx.clip;
        }

        UpdateUi();
        RaiseUpdatePlayerListEvent(chosenClip);
    }

    /// <summary>
    /// Client-side counterpart of RaiseUpdatePlayerListEvent; the clip is looked up by the name the
    /// host sent.
    /// </summary>
    public void ProcesUpdatePlayerListEventData(StreamingClientUpdateWaitingForPlayerListEvent updateEvent)
    {
        UpdatePlayerList(updateEvent.playerNames);
        if (!string.IsNullOrWhiteSpace(updateEvent.clipName))
        {
            AudioManager.Instance.PlaySfx(AudioManager.Instance.GetPlayerActivityClip(updateEvent.clipName));
        }
    }

    private void RaiseUpdatePlayerListEvent(AudioClip sfx = null)
    {
        if (!GameDataHelper.Instance.IsHostWithStreamingClients())
        {
            return;
        }

        // Building the event also writes the room name-list property, through
        // DeterminePlayerNames.
        StreamingClientUpdateWaitingForPlayerListEvent eventData = new StreamingClientUpdateWaitingForPlayerListEvent()
        {
            playerNames = DeterminePlayerNames(),
            clipName = (sfx != null) ? sfx.name : null
        };

        StreamingClientEvent updateEvent = new StreamingClientEvent(StreamingClientEventType.UpdateWaitingForPlayerList, eventData);
        updateEvent.RaiseEvent();
    }

    /// <summary>
    /// Pops the front clip, plays it if asked, and records it for the ID. When the pool is empty it
    /// returns null, so players beyond the number of clips get no sound.
    /// </summary>
    private AudioClip AssignPlayerAudioClip(string internalId, bool playSfx = true)
    {
        if (_availablePlayerSfx == null)
        {
            InitAvailablePlayerSfx();
        }

        if (_availablePlayerSfx.Count > 0)
        {
            var chosenClip = _availablePlayerSfx[0];
            if (playSfx)
            {
                AudioManager.Instance.PlaySfx(chosenClip);
            }

            _playerAudioMap[internalId] = chosenClip;
            _availablePlayerSfx.RemoveAt(0);
            return chosenClip;
        }

        return null;
    }

    public override void PlayerLeftRoom(Player otherPlayer, bool forceKick = false)
    {
        if (!GameDataHelper.Instance.IsHost())
        {
            return;
        }
        if (otherPlayer.IsUnityAppPlayer())
        {
            return;
        }

        var internalId = otherPlayer.GetInternalPlayerID();

        if (_playersMap.ContainsKey(internalId))
        {
            // Unless the ID is in the banned list, another room member carrying the same internal
            // ID makes this call return with no change.
            var playerKeys = PhotonNetwork.CurrentRoom.Players.Keys;
            foreach (var key in playerKeys)
            {
                if (!GameDataHelper.Instance.GetBannedPlayers().Contains(otherPlayer.GetInternalPlayerID()))
                {
                    if (PhotonNetwork.CurrentRoom.Players[key].GetInternalPlayerID() == internalId)
                    {
                        return;
                    }
                }
            }

            // An unforced leave during the countdown keeps the player listed. Otherwise the player
            // gets a 10-second grace timer before removal; forceKick removes them at once.
            if (!forceKick)
            {
                if (_countingDownToPlay)
                {
                    return;
                }

                _waitAndRemovePlayerRoutines[internalId] = StartCoroutine(DelayedRemovePlayerFromGame(internalId));
                return;
            }
            else
            {
                RemovePlayerFromGame(internalId);    
            }
        }
        else if (_audienceMap.ContainsKey(internalId))
        {
            // Audience members are dropped directly; no slot is freed, so no one is promoted.
            _audienceMap.Remove(internalId);
            _audienceJoinOrder.Remove(internalId);
        }

        UpdateUi();
        RaiseUpdatePlayerListEvent();
    }

    private void StopAllWaitAndRemovePlayers()
    {
        foreach (var internalName in _waitAndRemovePlayerRoutines.Keys)
        {
            StopCoroutine(_waitAndRemovePlayerRoutines[internalName]);
        }
        _waitAndRemovePlayerRoutines.Clear();
    }

    /// <summary>
    /// Uses real time, so the 10-second grace period is not stretched by a change in time scale.
    /// The entry is removed before RemovePlayerFromGame runs, so a later rejoin is treated as a new
    /// join.
    /// </summary>
    private IEnumerator DelayedRemovePlayerFromGame(string internalId)
    {
        var randKey = System.Guid.NewGuid().ToString();
        yield return new WaitForSecondsRealtime(10f);
        try
        {
            _waitAndRemovePlayerRoutines.Remove(internalId);
        } catch (Exception)
        {
        }
        RemovePlayerFromGame(internalId);
        UpdateUi();
        RaiseUpdatePlayerListEvent();
    }

    /// <summary>
    /// Returns the clip to the pool and frees the slot, then promotes the earliest audience member
    /// with a new clip and sound. For example, players A, B, C, D and audience E, F: removing B
    /// gives players A, C, D, E and audience F. It then stores open matchmaking spots and may
    /// cancel the countdown.
    /// </summary>
    private void RemovePlayerFromGame(string internalId)
    {
        if (_playerAudioMap.ContainsKey(internalId))
        {
            _availablePlayerSfx.Add(_playerAudioMap[internalId]);
            _playerAudioMap.Remove(internalId);
        }
        _playersMap.Remove(internalId);
        _playerJoinOrder.Remove(internalId);
        
        if (_audienceJoinOrder.Count > 0)
        {
            var newPlayerId = _audienceJoinOrder[0];
            _playersMap[newPlayerId] = _audienceMap[newPlayerId];
            _playerJoinOrder.Add(newPlayerId);

            _audienceJoinOrder.RemoveAt(0);
            _audienceMap.Remove(newPlayerId);

            AssignPlayerAudioClip(newPlayerId);
        }

        StoreAvailableMatchmakingSpots();
        PlayerRemovedCheckStopGameCountdown();
    }

    public void UpdateUi()
    {
        UpdateDisplay();
        UpdateTitle();
        UpdatePlayers();
        // The countdown text is cleared only when no countdown runs, so ticking numbers are not
        // wiped by refreshes during one.
        if (!_countingDownToPlay)
        {
            UpdateCountdown("");
        }
    }

    /// <summary>
    /// Pressing confirm during the countdown cancels it, unless the game is paused.
    /// </summary>
    private void CheckInput()
    {
        if (LocalPlayWebPauseGame.Instance.IsPaused())
        {
            return;
        }

        if (_countingDownToPlay)
        {
            if (InputDeviceManager.MenuConfirmDown())
            {
                CancelStartGameCountdown();
            }
        }
    }

    private void UpdatePlayers()
    {
        if (!GameDataHelper.Instance.IsHost())
        {
            return;
        }

        // The list is frozen during the countdown, so late changes do not reshuffle names while
        // the game is starting.
        if (_countingDownToPlay)
        {
            return;
        }

        if (PhotonNetwork.CurrentRoom.Players.Count == 1 && _playerList.Count() == 0)
        {
            UpdatePlayerList();
            return;
        }

        List<string> playerNameList = DeterminePlayerNames();
        UpdatePlayerList(playerNameList);

        UpdateTitle();
        UpdateDisplay();
    }

    /// <summary>
    /// Lists names in join order and shows the Twitch slot as "TWITCH CHAT". The local player's own
    /// entry is skipped, so an index here can differ from the same index in _playerJoinOrder. Each
    /// nickname is checked against the names gathered so far. The result is also written to the
    /// "player_name_list" room property that remote clients read.
    /// </summary>
    private List<string> DeterminePlayerNames()
    {
        List<string> playerNameList = new List<string>();
        foreach (var playerId in _playerJoinOrder)
        {
            if (playerId == "TWITCH_CHAT")
            {
                playerNameList.Add("TWITCH CHAT");

            }
            else
            {
                var player = _playersMap[playerId];

                if (PhotonNetwork.LocalPlayer.UserId != player.UserId)
                {
                    var name = Utils.CheckUpdatePlayerNickname(player, playerNameList);
                    playerNameList.Add(name);
                }
            }
        }

        var hashtable = new ExitGames.Client.Photon.Hashtable();
        hashtable.Add("player_name_list", playerNameList.ToArray());
        PhotonNetwork.CurrentRoom.SetCustomProperties(hashtable);

        return playerNameList;
    }

    /// <summary>
    /// Returns a new list, so callers cannot change the map; the Twitch slot is not included.
    /// </summary>
    public override List<Player> GetPlayers()
    {
        return new List<Player>(_playersMap.Values);
    }

    public override List<Player> GetAudience()
    {
        return new List<Player>(_audienceMap.Values);
    }

    /// <summary>
    /// Returns the live map, so changes by the caller affect later clip returns.
    /// </summary>
    public Dictionary<string, AudioClip> GetPlayerAudioClipMap()
    {
        return _playerAudioMap; 
    }

    private void UpdateDisplay()
    {
        _cancelGameButton.gameObject.SetActive(GameDataHelper.Instance.IsHost());
        _startingGameCountdownUi.SetActive(_countingDownToPlay);
        _projectorRoomCodeInfo.SetActive(!_countingDownToPlay);
        if (_countingDownToPlay)
        {
            ResetMenuButtonGroup();
            return;
        }
        // Enough players means at least MIN_PLAYERS, or at least one when ALLOW_NO_SCORE_MODE is
        // on. The Twitch chat slot counts toward both.
        _haveEnoughPlayers = _playerJoinOrder.Count >= RtConstants.MIN_PLAYERS || (RtConstants.ALLOW_NO_SCORE_MODE && _playerJoinOrder.Count > 0);

        _startGameButtonHolder.gameObject.SetActive(_haveEnoughPlayers && GameDataHelper.Instance.IsHost());
        _startGameButton.gameObject.SetActive(_haveEnoughPlayers && GameDataHelper.Instance.IsHost());
        ResetMenuButtonGroup();
    }

    /// <summary>
    /// Stores the buttons again after their visibility changes, then restores the last selection.
    /// </summary>
    private void ResetMenuButtonGroup()
    {
        _menuButtonGroup.StoreButtons();
        _menuButtonGroup.SetLastButtonSelected();
    }

    /// <summary>
    /// Silences speech and stops this object's coroutines and grace timers before handing off. The
    /// callback, when set, is used instead of the game manager.
    /// </summary>
    private void StartGame()
    {
        WtdTtsManager.Instance.SilenceAll();
        StopAllCoroutines();
        StopAllWaitAndRemovePlayers();
        if (_startGameCallback != null)
        {
            _startGameCallback();
        }
        else
        {
            LocalPlayWebGameManager.Instance.StartGame();
        }
    }

    private void StartGameButtonSelected()
    {
        if (LocalPlayWebPauseGame.Instance.IsPaused())
        {
            return;
        }
        BeginStartGameCountdown();
    }

    /// <summary>
    /// Ignored when a countdown already runs or too few players are in. Otherwise it tells others
    /// the start was triggered, cancels grace timers so no one is removed mid-countdown, and stops
    /// other coroutines, including a raise in progress.
    /// </summary>
    public override void BeginStartGameCountdown()
    {
        if (_countingDownToPlay || !_haveEnoughPlayers)
        {
            return;
        }
        
        LocalPlayWebGameManager.RaiseEvent(
            LocalPlayWebGameManager.LocalPlayEventType.ServerTriggeredStartGame);
        StopAllWaitAndRemovePlayers();
        StopAllCoroutines();
        StartCoroutine(StartGameCountdown());
    }

    /// <summary>
    /// Waits whenever Utils.ShouldWaitForCountdown holds, both before starting and on each frame.
    /// It counts from START_GAME_COUNTDOWN_TIME down past 0 to -1, showing the ceiling of the time
    /// clamped at 0. For example, from 3 it shows 3, 2, 1, then 0 for about one second, because the
    /// ceiling of -0.2 is 0. The sound and the streaming event fire once per change of that whole
    /// number.
    /// </summary>
    private IEnumerator StartGameCountdown()
    {
        WtdTtsManager.Instance.SilenceAll();

        while(Utils.ShouldWaitForCountdown())
        {
            yield return null;
        }
        
        _countingDownToPlay = true;
        UpdateUi();

        var countdownTime = RtConstants.START_GAME_COUNTDOWN_TIME;
        var prevTimeString = Mathf.CeilToInt(countdownTime).ToString();

        UpdateCountdown(prevTimeString);

        // Starts at a value the countdown never reaches, so the first frame always plays a sound
        // and sends an event.
        var lastSpoke = 10000;
        while (countdownTime > -1f)
        {
            while(Utils.ShouldWaitForCountdown())
            {
                yield return null;
            }

            countdownTime -= Time.deltaTime;
            int iCountdown = Mathf.CeilToInt(countdownTime);

            if (iCountdown < 0)
            {
                iCountdown = 0;
            }
            

            if (lastSpoke != iCountdown)
            {
                if (iCountdown >= 0)
                {
                    AudioManager.Instance.PlayCountdownSfx(iCountdown);
                    lastSpoke = iCountdown;
                }

                if (GameDataHelper.Instance.IsHostWithStreamingClients())
                {
                    StreamingStartingGameCountEvent eventData = new StreamingStartingGameCountEvent();
                    eventData.countdown = iCountdown;
                    StreamingClientEvent startEvent = new StreamingClientEvent(StreamingClientEventType.StartingGameCountdown, eventData);
                    startEvent.RaiseEvent();
                }
            }

            UpdateCountdown(iCountdown.ToString());
            
            yield return null;
        }

        StartGame();
    }

    /// <summary>
    /// Client-side handler for the host's StartingGameCountdown events, which arrive once per
    /// whole-number change.
    /// </summary>
    public void UpdateClientStartGameCountdown(int displayTime)
    {
        _countingDownToPlay = true;
        UpdateUi();
        AudioManager.Instance.PlayCountdownSfx(displayTime);
        UpdateCountdown(displayTime.ToString());
    }

    public void UpdateClientStartGameCancelled()
    {
        _countingDownToPlay = false;
        UpdateUi();
    }

    public void CancelStartGameButtonSelected()
    {
        if (LocalPlayWebPauseGame.Instance.IsPaused())
        {
            return;
        }
        CancelStartGameCountdown();
    }

    /// <summary>
    /// Ignored while the box is lowering. It tells others the start was cancelled, stops the
    /// countdown coroutine, and leaves clearing the flag to StopCountdown once pausing allows.
    /// </summary>
    public override void CancelStartGameCountdown()
    {
        if (_lowering)
        {
            return;
        }
        
        LocalPlayWebGameManager.RaiseEvent(
            LocalPlayWebGameManager.LocalPlayEventType.ServerCancelledStartGame);
        StopAllCoroutines();
        StartCoroutine(StopCountdown());
    }

    private IEnumerator StopCountdown()
    {
        while (LocalPlayWebPauseGame.Instance.IsPausedAndShouldWait())
        {
            yield return null;
        }
        
        _countingDownToPlay = false;
        UpdateUi();
    }

    public override void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }


    /// <summary>
    /// Returns the live join-order list, which may contain "TWITCH_CHAT".
    /// </summary>
    public List<string> GetPlayerIds()
    {
        return _playerJoinOrder;
    }

    /// <summary>
    /// Only IDs in the join order that match a current room member are passed on. It returns true
    /// once it has called PlayerLeftRoom with forceKick. That call still returns early for an ID
    /// that is not banned and is present in the room.
    /// </summary>
    public bool KickedPlayer(string id)
    {
        if (!_playerJoinOrder.Contains(id))
        {
            return false;
        }

        var player = new List<Player>(PhotonNetwork.CurrentRoom.Players.Values).Where(x => x.GetInternalPlayerID() == id).FirstOrDefault();
        if (player == null)
        {
            return false;
        }


        PlayerLeftRoom(player, forceKick: true);
        PlayerRemovedCheckStopGameCountdown();
        UpdateUi();

        return true;
    }

    private void PlayerRemovedCheckStopGameCountdown()
    {
        // Cancels a running countdown when removals drop the player count below MIN_PLAYERS.
        if (_countingDownToPlay && _playerJoinOrder.Count < RtConstants.MIN_PLAYERS)
        {
            CancelStartGameCountdown();
            UpdateUi();
        }
    }
}
