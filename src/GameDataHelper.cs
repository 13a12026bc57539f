/*
 * Keeps the state of one match of a Photon-hosted party game: the seated players (humans plus the
 * optional "RIFF_BOT" and "TWITCH_CHAT" seats), the audience, each round's submitted dubs, the
 * votes, the scores and the achievements. The expected order each round is InitWaitingForDubs,
 * then submissions, then InitWaitingForVotes and the votes, then GetRoundScores and
 * NextRoundIsGameComplete; GetEndOfGameScores closes the game. The host does the deduplication and
 * scoring. It mirrors submissions, rejections, spots and counts into room properties and
 * streaming-client events. Remote clients run the same class but skip most host-only work and read
 * room properties or received events instead. The constructor publishes each new instance through
 * the static Instance field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crosstales.RTVoice.Model.Enum;
using Photon.Pun;
using UnityEngine;
using Random = UnityEngine.Random;

public class GameDataHelper
{
    /// <summary>
    /// Running total per player id. ResetGameScores seeds every seated id with zero, and
    /// GetRoundScores adds each round's score, creating a missing key first.
    /// </summary>
    private Dictionary<string, int> _gameScore = new Dictionary<string, int>();
    /// <summary>
    /// Defaults to false, so an instance acts as a remote client until SetIsHost(true) or
    /// CouldNotFindRoomToJoin runs; IsRemoteClient is simply its negation.
    /// </summary>
    private bool _isHost;
    /// <summary>
    /// Starts at 0 and is incremented by NextRoundIsGameComplete before a round is played, so the
    /// first playable round is 1. It is reset to 0 for a rematch and forced to 1 by
    /// SetRemoteClientWithSamePlayers.
    /// </summary>
    private int _currentRound;
    /// <summary>
    /// Internal ids of joined Unity-app remote clients. Added in StreamingClientUserJoined, removed
    /// in StreamingClientUserLeft, replaced wholesale by SetStreamingClientUsers, and published by
    /// the host under a room property.
    /// </summary>
    private List<string> _streamingClientUserIds = new List<string>();
    /// <summary>
    /// Clients that joined with waitingToSync set; they are removed when they leave or through
    /// RemoveSyncingClientUserId.
    /// </summary>
    private HashSet<string> _syncingClientUserIds = new HashSet<string>();
    /// <summary>
    /// Snapshot of _streamingClientUserIds taken by InitWaitingOnStreamingClientUsers. It shrinks
    /// as each client syncs or leaves, and IsWaitingForStreaminClientUsers is true while it is
    /// non-empty.
    /// </summary>
    private List<string> _waitingOnStreamingClientUserIds = new List<string>();
    /// <summary>
    /// Lets a remote client report IsSamePlayers, since its own _samePlayersGameCount never
    /// advances past 1.
    /// </summary>
    private bool _remoteClientSamePlayers;

    /// <summary>
    /// Only the static reference is dropped; the next constructor call sets it again.
    /// </summary>
    public static void ClearInstance()
    {
        Instance = null;
    }

    /// <summary>
    /// Ids whose input (a dub or a vote) is still expected in the current phase. InitWaitingForDubs
    /// and InitWaitingForVotes rebuild it, and StopWaitingForPlayerInput shrinks it.
    /// </summary>
    private List<string> _waitingForInputPlayerIds = new List<string>();
    /// <summary>
    /// The waiting list minus players in _missedEntireInputPeriodDoNotWaitPlayerIds.
    /// IsWaitingForAPlayer reads this list, so a phase can finish without players who stayed away
    /// for a whole earlier input period.
    /// </summary>
    private List<string> _waitingForInputPlayerIdsAdjustedForMissing = new List<string>();
    /// <summary>
    /// Human players who were not connected when the current input phase began. Only the host fills
    /// it, and only in a visible room.
    /// </summary>
    private List<string> _disconnectedAtStartOfInputPlayerIds = new List<string>();
    /// <summary>
    /// Grows from _disconnectedAtStartOfInputPlayerIds through
    /// UpdateMissedEntireInputPeriodPlayerIds; a returning player is taken out again in
    /// CheckAddAudienceMember.
    /// </summary>
    private List<string> _missedEntireInputPeriodDoNotWaitPlayerIds = new List<string>();
    /// <summary>
    /// True during voting (set by InitWaitingForVotes, cleared by InitWaitingForDubs), so audience
    /// members who join mid-vote are added to the waiting list.
    /// </summary>
    private bool _waitOnNewAudience;
    private bool _riffBotPlaying;


    private bool _twitchChatPlaying;
    /// <summary>
    /// Voter id mapped to a comma-separated list of dub ids in rank order, split apart in
    /// GetRoundScores. The aggregated Twitch ballot is stored here under "TWITCH_CHAT".
    /// </summary>
    private Dictionary<string, string> _currentRoundVotes = new Dictionary<string, string>();
    /// <summary>
    /// Twitch user id mapped to the one dub id that user voted for; a later vote from the same user
    /// replaces the earlier one.
    /// </summary>
    private Dictionary<string, string> _currentRoundTwitchVotes = new Dictionary<string, string>();
    /// <summary>
    /// Twitch user id mapped to the twitchVoteId of the Pick-a-Riff card the user chose.
    /// </summary>
    private Dictionary<string, string> _currentRoundTwitchPickARiffVotes = new Dictionary<string, string>();

    /// <summary>
    /// twitchVoteId mapped to each card in the chat's current hand. Built by
    /// GetTwitchChatPickARiffHand; votes for keys not in it are ignored.
    /// </summary>
    private Dictionary<string, PickARiffHelper.PickARiffData> _currentRoundTwitchPickARiffLookup =
        new Dictionary<string, PickARiffHelper.PickARiffData>();

    /// <summary>
    /// Round number mapped to the ids tied for that round's top positive score. A round where
    /// nobody scored still gets an empty set, which CheckWonAllRounds then cannot satisfy.
    /// </summary>
    private Dictionary<int, HashSet<string>> _roundWinners = new Dictionary<int, HashSet<string>>();
    /// <summary>
    /// Keys of the form "playerId||lowercased trimmed dub" for every round-winning response this
    /// game, used to detect the same text winning twice.
    /// </summary>
    private HashSet<string> _roundWinningPlayerDubs = new HashSet<string>();

    /// <summary>
    /// Copied from the static CURRENT_GAME_MODE at construction. SetGameMode later does not create
    /// _pickARiffHelper; RiffForMeSubmitted creates it lazily when it needs one.
    /// </summary>
    private GameMode _gameMode;
    private PickARiffHelper _pickARiffHelper;
    private int _numberOfRounds;
    private bool _repeatClip;
    private bool _delayBetweenRiffs;
    private ProfanityFilterType _profanityFilterType;

    /// <summary>
    /// Host-side copy of this round's submissions keyed by player id, serialised as JSON into the
    /// "current_submissions" room property by StoreCurrentSubmissions.
    /// </summary>
    private Dictionary<string, LocalPlayWebGameManager.LocalPlayDubSubmission>
        _submissionForRemoteClients = new Dictionary<string, LocalPlayWebGameManager.LocalPlayDubSubmission>();

    /// <summary>
    /// Player id mapped to that player's submission. After DeduplicateCurrentRoundDubs runs, every
    /// author of a merged text maps to the same shared SubmittedDub object.
    /// </summary>
    private Dictionary<string, SubmittedDub> _currentRoundDubs = new Dictionary<string, SubmittedDub>();

    /// <summary>
    /// Sequential number string ("1", "2", ...) mapped to a dub, so Twitch chat can vote by typing
    /// a number.
    /// </summary>
    private Dictionary<string, SubmittedDub>
        _currentRoundDubsTwitchLookup = new Dictionary<string, SubmittedDub>();

    /// <summary>
    /// At most one moderator at a time; see CheckAddModerator.
    /// </summary>
    private Photon.Realtime.Player _moderator;
    /// <summary>
    /// Players whose submission still awaits a moderator verdict. WaitingForModeration is true
    /// while a moderator exists and this list is not empty.
    /// </summary>
    private List<string> _waitingModerationPlayerIds = new List<string>();
    /// <summary>
    /// Submission ids a moderator rejected. The host stores them in a room property; remote clients
    /// reload them before deduplicating.
    /// </summary>
    private List<string> _moderatorRejectedSubmissionIds = new List<string>();

    private List<string> _waitingForFinalRoundApprovalPlayerIds = new List<string>();

    public GameDataHelper()
    {
        // REMOTE_PLAYER_ID is static, so it is read from saved settings only the first time and
        // then kept across instances.
        if (REMOTE_PLAYER_ID == null)
        {
            REMOTE_PLAYER_ID = SaveDataManager.Instance.GetGameSettings().userId;
        }

        // The helper is built only when the mode is Pick-a-Riff at this moment; in other modes
        // GetPickARiffHelper returns null until RiffForMeSubmitted creates one.
        _gameMode = CURRENT_GAME_MODE;
        if (_gameMode == GameMode.PickARiff)
        {
            _pickARiffHelper = new PickARiffHelper();
        }

        // Settings are copied once below; later edits to the saved settings reach these fields
        // only through the setters.
        Instance = this;
        _numberOfRounds = SaveDataManager.Instance.GetGameSettings().numberOfRounds;
        _repeatClip = SaveDataManager.Instance.GetGameSettings().repeatClip;
        _profanityFilterType = SaveDataManager.Instance.GetGameSettings()
            .GetProfanityFilterType(PhotonNetwork.CurrentRoom);
        _delayBetweenRiffs = SaveDataManager.Instance.GetGameSettings().delayBetweenRiffs;
    }

    public void SetProfanityFilterType(ProfanityFilterType filterType)
    {
        _profanityFilterType = filterType;
        // The filter manager is reset in the same call so it and UseBadWordFilter stay in
        // agreement.
        Singleton<ProfanityFilterManager>.Instance.ResetFilterType(filterType);
    }

    public bool UseBadWordFilter()
    {
        return _profanityFilterType.UseBadWordFilter();
    }

    public void SetDelayBetweenRiffs(bool delay)
    {
        _delayBetweenRiffs = delay;
    }

    public bool UseDelayBetweenRiffs()
    {
        return _delayBetweenRiffs;
    }

    public bool ShouldRepeatClip()
    {
        return _repeatClip;
    }

    public void SetShouldRepeatClip(bool repeat)
    {
        _repeatClip = repeat;
    }

    /// <summary>
    /// Read from saved settings on every call rather than cached like the other options.
    /// </summary>
    public bool AllowStreamingClients()
    {
        return SaveDataManager.Instance.GetGameSettings().AllowRemotePlay();
    }

    public void SetIsHost(bool isHost)
    {
        _isHost = isHost;
    }

    public bool IsHost()
    {
        return _isHost;
    }

    public bool IsRemoteClient()
    {
        return !_isHost;
    }


    public PickARiffHelper GetPickARiffHelper()
    {
        return _pickARiffHelper;
    }

    public void SetGameMode(GameMode gameMode)
    {
        _gameMode = gameMode;
    }

    public GameMode GetGameMode()
    {
        return _gameMode;
    }

    public int GetCurrentRound()
    {
        return _currentRound;
    }

    /// <summary>
    /// Meaningful only after NextRoundIsGameComplete has moved _currentRound off its starting value
    /// of 0.
    /// </summary>
    public bool IsFirstRound()
    {
        return _currentRound == 1;
    }
    
    public void SetNumberOfRounds(int numberOfRounds)
    {
        _numberOfRounds = numberOfRounds;
    }

    public int GetNumberOfRounds()
    {
        return _numberOfRounds;
    }

    public bool IsLastRound()
    {
        return IsLastRound(_currentRound);
    }

    /// <summary>
    /// Uses &gt;= so that, with 5 rounds, round 5 and any round past it count as last.
    /// </summary>
    public bool IsLastRound(int round)
    {
        return round >= _numberOfRounds;
    }

    /// <summary>
    /// Advances the round first and then tests it. With 3 rounds and _currentRound at 3, it becomes
    /// 4, the host stores 3 - 4 = -1 as the remaining count, and the method returns true. The first
    /// call of a game moves 0 to 1 and stores numberOfRounds - 1.
    /// </summary>
    public bool NextRoundIsGameComplete()
    {
        _currentRound += 1;

        if (IsHost())
        {
            Utils.SetRoomProperty("rr", _numberOfRounds - _currentRound);
        }

        return _currentRound > _numberOfRounds;
    }

    /// <summary>
    /// Rematch reset: the rosters stay and per-game state is cleared. _samePlayersGameCount rises,
    /// so IsSamePlayers turns true from the second game on. The lifetime audience restarts from
    /// whoever is in the audience now, and kicked audience ids are forgiven.
    /// </summary>
    public void StartingNewGameSamePlayers()
    {
        ResetGameScores();
        _roundWinners.Clear();
        _roundWinningPlayerDubs.Clear();
        _currentRound = 0;
        _riffBotRandomResponseCount = 0;
        _samePlayersGameCount++;

        _kickedAudienceIds.Clear();
        _waitingForInputPlayerIds.Clear();
        ResetCanRefreshPickARiff();
        _pickARiffHelper?.ResetNewGameSamePlayers();
        ResetRiffForMeAchievementTracking();

        _lifetimeAudienceIds.Clear();

        for (int i = 0; i < _audienceUserIds.Count; i++)
        {
            _lifetimeAudienceIds.Add(_audienceUserIds[i]);
        }

        if (IsHost())
        {
            GameBehaviorLogger.Instance.GameStarted(_playerUserIds.Count,
                _audienceUserIds.Count, true, _gameMode);
        }
    }

    /// <summary>
    /// Every human starts on the list, and UpdateSubmittedDubStats removes anyone who skips
    /// riff-for-me in any round. Players still listed at game end earn RIFF_FOR_ME_EVERY_ROUND.
    /// </summary>
    private void ResetRiffForMeAchievementTracking()
    {
        _everyRoundRiffMeForPlayers.Clear();
        _everyRoundRiffMeForPlayers.AddRange(_humanPlayerUserIds);
    }

    public bool IsSamePlayers()
    {
        // Remote clients depend on the flag from SetRemoteClientWithSamePlayers, since their
        // counter stays at 1.
        if (IsRemoteClient() && _remoteClientSamePlayers)
        {
            return true;
        }

        // The counter starts at 1, so a value above 1 means at least the second game with these
        // players.
        return _samePlayersGameCount > 1;
    }

    private void ResetGameScores()
    {
        _gameScore.Clear();

        // Only currently seated ids are seeded, Riff Bot and Twitch chat included. Entries for ids
        // that are no longer seated are dropped by the Clear above.
        foreach (var id in _playerUserIds)
        {
            _gameScore[id] = 0;
        }
    }

    private void CheckRemoteClientHasPlayers()
    {
        if (IsRemoteClient())
        {
            // A remote client fills its roster lazily from room properties the first time it finds
            // the list empty.
            if (_players == null || _players.Count == 0)
            {
                PunCallbackSingleton<LocalPlayWebGameManager>.Instance.LoadPlayersAndColorsFromRoomProperties();
            }
        }
    }

    public List<PlayerAndColor> GetPlayers()
    {
        CheckRemoteClientHasPlayers();

        return _players;
    }

    /// <summary>
    /// Returns the live list, so a caller that changes it changes this object's waiting state.
    /// </summary>
    public List<string> GetWaitingInputForPlayerIds()
    {
        return _waitingForInputPlayerIds;
    }

    public void SetWaitingForInputPlayerIds(List<string> ids)
    {
        _waitingForInputPlayerIds = ids;
    }


    public PlayerAndColor GetPlayerAndColor(string id)
    {
        // An unknown id yields the shared default entry with an empty id and name and the audience
        // color.
        return _playerColorLookup.Get(id, defaultPlayerAndColor);
    }

    /// <summary>
    /// Host only, and only when the kick-inactive-audience setting is on. Any id in usersToCheck
    /// that is still on the waiting list (has not voted yet) is kicked and remembered, so
    /// CheckAddAudienceMember kicks it again on rejoin until the next game.
    /// </summary>
    public void CheckWaitingAudienceToKick(List<string> usersToCheck)
    {
        if (IsRemoteClient())
        {
            return;
        }

        if (usersToCheck == null || usersToCheck.Count == 0)
        {
            return;
        }

        if (!SaveDataManager.Instance.GetGameSettings().kickInactiveAudienceMembers)
        {
            return;
        }

        var toKickUserIds = _waitingForInputPlayerIds.Where(x => usersToCheck.Contains(x)).ToList();
        if (toKickUserIds.Count == 0)
        {
            return;
        }

        _kickedAudienceIds.AddRange(toKickUserIds);

        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.RaiseKickNonVotingAudienceMember(toKickUserIds);
    }

    /// <summary>
    /// Full roster setup at game start. The shared color palette is shuffled and player i takes
    /// color i; prevMaxColorCount tracks the last index used so extra seats take the next colors.
    /// Example: with 2 humans and no Twitch seat, colors 0 and 1 go to the humans, CheckAddRiffBot
    /// adds the bot because the count is 2, and the bot is recolored with index 2.
    /// </summary>
    public void SetPlayers(List<Photon.Realtime.Player> players, List<Photon.Realtime.Player> audience,
        Dictionary<string, AudioClip> audioClips)
    {
        if (IsHost())
        {
            GameBehaviorLogger.Instance.GameStarted(players.Count,
                audience.Count, false, _gameMode);
        }

        _playerUserIds.Clear();
        _audienceUserIds.Clear();
        _lifetimeAudienceIds.Clear();
        _players.Clear();
        // Shuffles the static array in place, so the new order also persists into later games and
        // instances.
        playerColorsOptions.Shuffle();

        int prevMaxColorCount = -1;

        var totalPlayerCount = players.Count;

        for (int i = 0; i < players.Count; i++)
        {
            var player = players[i];
            var userId = player.GetInternalPlayerID();
            _playerUserIds.Add(userId);

            _playerNicknameLookup[userId] = player.NickName;
            audioClips.TryGetValue(userId, out var clip);
            var foundPlayer = new PlayerAndColor(userId, player.NickName, playerColorsOptions[i], clip);
            _playerColorLookup[userId] = foundPlayer;
            _players.Add(foundPlayer);
            prevMaxColorCount = i;
        }

        // Copied before the Twitch and Riff Bot seats are appended, so the human list never
        // contains either.
        _humanPlayerUserIds = new List<string>(_playerUserIds);

        for (int i = 0; i < audience.Count; i++)
        {
            var userId = audience[i].GetInternalPlayerID();
            _audienceUserIds.Add(userId);
            _lifetimeAudienceIds.Add(userId);
        }

        // The Twitch chat seat is added only while there is room for one more local player.
        if (CanTwitchPlay() && totalPlayerCount < RtConstants.MAX_LOCAL_PLAYERS)
        {
            prevMaxColorCount++;
            totalPlayerCount++;
            var twitchId = "TWITCH_CHAT";
            _playerColorLookup[twitchId] = new PlayerAndColor(twitchId, "TWITCH CHAT",
                playerColorsOptions[prevMaxColorCount]);
            _playerNicknameLookup[twitchId] = _playerColorLookup[twitchId].name;
            _playerUserIds.Add(twitchId);
            _players.Add(_playerColorLookup[twitchId]);
            _twitchChatPlaying = true;
        }
        else
        {
            _twitchChatPlaying = false;
        }

        // Returns null, and leaves colors alone, when the bot is already playing or is not added.
        var riffBotPlayer = CheckAddRiffBot();
        if (riffBotPlayer != null)
        {
            prevMaxColorCount++;
            riffBotPlayer.color = playerColorsOptions[prevMaxColorCount];
        }

        ResetCanRefreshPickARiff();

        ResetGameScores();
        UpdateWebsiteLabel();
        ResetRiffForMeAchievementTracking();
        StoreAvailableMatchmakingSpots();
    }

    private PlayerAndColor CheckAddRiffBot()
    {
        if (_riffBotPlaying)
        {
            return null;
        }

        PlayerAndColor riffBotPlayer = null;
        // This count includes the Twitch chat seat when present. So 1 human plus Twitch gives 2,
        // which always adds the bot, while a lone human (count 1) never gets it.
        var totalPlayerCount = _playerUserIds.Count;
        
        //2 non-Riff Bot players -> always add Riff Bot
        //or Riff Bot game setting set
        if (totalPlayerCount == 2 ||
            (totalPlayerCount < RtConstants.MAX_LOCAL_PLAYERS && totalPlayerCount != 1 && SaveDataManager.Instance.GetGameSettings()
                .includeRiffBotPlayer))
        {
            var riffBotId = "RIFF_BOT";
            // Placeholder color from the last palette entry; callers overwrite it when they have a
            // free color.
            riffBotPlayer = new PlayerAndColor(riffBotId, "RIFF BOT",
                playerColorsOptions[playerColorsOptions.Length - 1]);
            _playerColorLookup[riffBotId] = riffBotPlayer;
            _playerNicknameLookup[riffBotId] = _playerColorLookup[riffBotId].name;
            _playerUserIds.Add(riffBotId);
            _players.Add(_playerColorLookup[riffBotId]);

            _riffBotPlaying = true;
        }
        else
        {
            _riffBotPlaying = false;
        }

        return riffBotPlayer;
    }

    /// <summary>
    /// In Pick-a-Riff every seated id, bots included, gets the full refresh allowance; in other
    /// modes the table stays empty. Either way the result is written to the room.
    /// </summary>
    private void ResetCanRefreshPickARiff()
    {
        _remainingRefreshPickARiffHandCount.Clear();
        if (_gameMode == GameMode.PickARiff)
        {
            var maxRefreshCount = GetMaxRefreshCount();
            foreach (var id in _playerUserIds)
            {
                _remainingRefreshPickARiffHandCount[id] = maxRefreshCount;
            }
        }

        StorePickARiffRefreshesInRoomProperties();
    }

    private void StorePickARiffRefreshesInRoomProperties()
    {
        var manager = PunCallbackSingleton<LocalPlayWebGameManager>.Instance;

        manager.SetRoomProperties(new Dictionary<string, object>()
            {{"refresh_hand_player_counts", GetRefreshHandRemainingCounts()}});
    }

    /// <summary>
    /// Zero when hands are refreshed automatically each round; otherwise 1 for games of up to 5
    /// rounds and 2 for longer ones. Example: 8 rounds give 2 refreshes.
    /// </summary>
    public int GetMaxRefreshCount()
    {
        if (SaveDataManager.Instance.GetGameSettings().refreshHandEachRound)
        {
            return 0;
        }

        if (_numberOfRounds <= 5)
        {
            return 1;
        }

        return 2;
    }

    /// <summary>
    /// Ranked voting allows 2 ranked picks with exactly 4 seats and 3 picks with 5 or more;
    /// anything else allows 1. The seat count comes from _players, which includes the Riff Bot and
    /// Twitch entries.
    /// </summary>
    public int GetAllowedVoteCount()
    {
        if (SaveDataManager.Instance.GetGameSettings().allowRankedVoting)
        {
            if (_players.Count == 4)
            {
                return 2;
            }

            if (_players.Count >= 5)
            {
                return 3;
            }
        }

        return 1;
    }

    public bool RiffBotPlaying()
    {
        return _riffBotPlaying;
    }

    public bool TwitchChatPlaying()
    {
        return _twitchChatPlaying;
    }

    public bool SkipScoreAndVoting()
    {
        if (IsHost())
        {
            // The host decides from the seat count; remote clients read the host's decision from
            // the room below.
            return _playerUserIds.Count < RtConstants.MIN_PLAYERS && RtConstants.ALLOW_NO_SCORE_MODE;
        }
        
        // When the property is missing or not a bool, the cast throws and the method falls through
        // to false.
        PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue("skip_score_and_voting", out var skip);
        try
        {
            return (bool)skip;
        }
        catch (System.Exception )
        {
        }

        return false;
    }

    /// <summary>
    /// The label is turned on only when an audience can still join: scoring is active, audience
    /// play is allowed, and the audience is below its cap.
    /// </summary>
    private void UpdateWebsiteLabel()
    {
        Singleton<HeaderRoomInfo>.Instance.UpdateWebsiteLabel(
            !SkipScoreAndVoting()
            && SaveDataManager.Instance.GetGameSettings().ShouldAllowAudiencePlayers()
            && _audienceUserIds.Count < RtConstants.MAX_AUDIENCE);
    }

    private void InitDisconnectedAtWaitingForInputPlayerIds()
    {
        // Computed on every client. The detection of disconnected humans below runs only on the
        // host and only in a visible room; otherwise the previous disconnected list is left as it
        // was.
        _waitingForInputPlayerIdsAdjustedForMissing = _waitingForInputPlayerIds
            .Where(x => !_missedEntireInputPeriodDoNotWaitPlayerIds.Contains(x)).ToList();

        if (IsRemoteClient())
        {
            return;
        }

        if (PhotonNetwork.CurrentRoom == null)
        {
            return;
        }

        if (!PhotonNetwork.CurrentRoom.IsVisible)
        {
            return;
        }

        var connectedPlayerIds = PhotonNetwork.CurrentRoom.Players.Values.Select(x => x.GetInternalPlayerID()).ToList();
        _disconnectedAtStartOfInputPlayerIds = _humanPlayerUserIds.Where(x => !connectedPlayerIds.Contains(x)).ToList();
    }

    /// <summary>
    /// Must run before each submission phase. The two deduplication lists are lazy caches that
    /// rebuild only when empty, so without this reset the previous round's dubs would come back.
    /// Empty rejection and submission lists are also republished to the room, and every human is
    /// expected to submit.
    /// </summary>
    public void InitWaitingForDubs()
    {
        CheckRemoteClientHasPlayers();

        _deduplicatedDubList.Clear();
        _modApprovedDeduplicatedDubList.Clear();
        _waitOnNewAudience = false;
        _currentRoundDubs.Clear();
        _waitingModerationPlayerIds.Clear();
        _currentRoundTwitchPickARiffVotes.Clear();
        _currentRoundTwitchPickARiffLookup.Clear();
        _moderatorRejectedSubmissionIds.Clear();
        StoreRejectedSubmissionIds();
        _submissionForRemoteClients.Clear();
        StoreCurrentSubmissions();
        _currentRoundDubsTwitchLookup.Clear();
        _waitingForInputPlayerIds = new List<string>(_humanPlayerUserIds);
        InitDisconnectedAtWaitingForInputPlayerIds();
    }

    /// <summary>
    /// Voters are all humans plus the audience, and anyone who joins during voting is added.
    /// Returns null when there is no approved dub, or when the first deduplicated group was written
    /// by every seated player. Example: of 3 players, 2 wrote the same text and the third sent
    /// nothing. That gives one group of 2, not 3, so the two authors stop being waited on and the
    /// single dub is returned.
    /// </summary>
    public Dictionary<string, Dictionary<string, object>> InitWaitingForVotes()
    {
        CheckRemoteClientHasPlayers();
        _waitOnNewAudience = true;
        _currentRoundVotes.Clear();
        _currentRoundTwitchVotes.Clear();
        _waitingForInputPlayerIds = new List<string>(_humanPlayerUserIds);
        _waitingForInputPlayerIds.AddRange(_audienceUserIds);
        InitDisconnectedAtWaitingForInputPlayerIds();

        var dubForThisRound = GetApprovedDeduplicatedCurrentRoundDubs();
        if (dubForThisRound.Count <= 1)
        {
            if (dubForThisRound.Count == 0 || _deduplicatedDubList[0].playerIDs.Count == _playerUserIds.Count)
            {
                return null;
            }

            foreach (var id in dubForThisRound[0].playerIDs)
            {
                StopWaitingForPlayerInput(id);
            }
        }

        return GetVotingDubs();
    }

    /// <summary>
    /// Removes the id from both waiting lists; an id that is not present leaves them unchanged.
    /// </summary>
    private void StopWaitingForPlayerInput(string playerId)
    {
        _waitingForInputPlayerIds.Remove(playerId);
        _waitingForInputPlayerIdsAdjustedForMissing.Remove(playerId);
    }

    /// <summary>
    /// Keyed by dub id with each dub's event payload; it is built from the cached approved list, so
    /// rejected dubs are absent.
    /// </summary>
    public Dictionary<string, Dictionary<string, object>> GetVotingDubs()
    {
        Dictionary<string, Dictionary<string, object>> toReturn = new Dictionary<string, Dictionary<string, object>>();
        var votingDubs = GetApprovedDeduplicatedCurrentRoundDubs();
        foreach (var dub in votingDubs)
        {
            toReturn[dub.id] = dub.ToEventData();
        }

        return toReturn;
    }

    public bool IsWaitingForAPlayer()
    {
        // Uses the adjusted list, so players who missed a whole earlier input period do not hold
        // the phase open.
        return _waitingForInputPlayerIdsAdjustedForMissing.Count > 0;
    }

    public bool IsWaitingForAllPlayers()
    {
        // Compares counts only: true while the waiting list is exactly as long as the non-empty
        // human list.
        return _waitingForInputPlayerIds.Count == _humanPlayerUserIds.Count && _humanPlayerUserIds.Count > 0;
    }

    /// <summary>
    /// Lazy cache of merged dubs. Empty means "not computed", so a round with no dubs recomputes on
    /// every call.
    /// </summary>
    private List<SubmittedDub> _deduplicatedDubList = new List<SubmittedDub>();
    /// <summary>
    /// Lazy cache of the merged dubs that were not rejected, with the same empty-means-not-computed
    /// rule.
    /// </summary>
    private List<SubmittedDub> _modApprovedDeduplicatedDubList = new List<SubmittedDub>();
    /// <summary>
    /// Seated humans only: never "RIFF_BOT" or "TWITCH_CHAT".
    /// </summary>
    private List<string> _humanPlayerUserIds = new List<string>();
    /// <summary>
    /// Joiners waiting for ProcessQueuedMidGamePlayers; CheckRemoveAudienceMember drops anyone who
    /// leaves before then.
    /// </summary>
    private List<Photon.Realtime.Player> _joinMidGameToProcessPlayers = new List<Photon.Realtime.Player>();
    /// <summary>
    /// Every seated id, including the Riff Bot and Twitch chat seats.
    /// </summary>
    private List<string> _playerUserIds = new List<string>();
    /// <summary>
    /// Seat entries. A kicked player stays here marked inactive, and a mid-game joiner can take
    /// over that slot.
    /// </summary>
    private List<PlayerAndColor> _players = new List<PlayerAndColor>();
    private List<string> _audienceUserIds = new List<string>();
    /// <summary>
    /// Neither lookup is cleared by SetPlayers, so entries from earlier rosters remain.
    /// </summary>
    private Dictionary<string, string> _playerNicknameLookup = new Dictionary<string, string>();
    private Dictionary<string, PlayerAndColor> _playerColorLookup = new Dictionary<string, PlayerAndColor>();
    /// <summary>
    /// Starts at 1, so the first game is not counted as "same players".
    /// </summary>
    private int _samePlayersGameCount = 1;
    /// <summary>
    /// Every audience id seen this game, passed to the behavior logger next to the current count.
    /// </summary>
    private HashSet<string> _lifetimeAudienceIds = new HashSet<string>();

    /// <summary>
    /// Dubs from these ids are skipped during deduplication, and a returning banned id is kicked
    /// again by CheckNewPlayerWasPreviouslyKicked.
    /// </summary>
    private List<string> _bannedPlayerIds = new List<string>();

    //track kicked non-voting audience
    private List<string> _kickedAudienceIds = new List<string>();

    private string[] DEV_NAMES = new string[]
    {
        "alex", "sam", "robin"
    };

    private List<string> _everyRoundRiffMeForPlayers = new List<string>();

    /// <summary>
    /// Player id mapped to the hand refreshes left. RefreshPlayersHand decrements it, and the table
    /// is published under "refresh_hand_player_counts".
    /// </summary>
    private Dictionary<string, int> _remainingRefreshPickARiffHandCount = new Dictionary<string, int>();

    public Dictionary<string, int> GetRefreshHandRemainingCounts()
    {
        return _remainingRefreshPickARiffHandCount;
    }

    public List<string> GetPlayerUserIds()
    {
        return _playerUserIds;
    }

    /// <summary>
    /// Only active seats are returned; players still being waited on come first, then everyone by
    /// name.
    /// </summary>
    public List<PlayerAndColor> GetActivePlayers()
    {
        return _players.Where(x => x.isActive).OrderByDescending(x => _waitingForInputPlayerIds.Contains(x.playerId))
            .ThenBy(x => x.name)
            .ToList();
    }

    /// <summary>
    /// Walks submissions in id order and merges equal texts case-insensitively; the lowest-id
    /// submission absorbs the other authors. Dubs with a banned author are dropped, and rejected
    /// ones are flagged but still merged. Example: A "Hi" (id a1), B "hi" (id b2) and C "Yo" form
    /// two groups: a1 authored by A and B, and C's dub. The two groups get Twitch numbers 1 and 2.
    /// </summary>
    private void DeduplicateCurrentRoundDubs()
    {
        // Remote clients pull the host's rejection list first, so the flags below match the
        // host's.
        LoadRejectedSubmissionIdsFromRoom();
        var sortedDubs = _currentRoundDubs.Values.OrderBy(x => x.id).ToList();
        Dictionary<string, SubmittedDub> lookup = new Dictionary<string, SubmittedDub>();
        for (int i = 0; i < sortedDubs.Count; i++)
        {
            SubmittedDub x = sortedDubs[i];
            if (_bannedPlayerIds.Count > 0 && x.playerIDs.Any(id => _bannedPlayerIds.Contains(id)))
            {
                continue;
            }

            if (_moderatorRejectedSubmissionIds.Contains(x.id))
            {
                x.moderatorRejected = true;
            }

            // Only case is folded; whitespace differences still keep texts apart.
            var lower = x.displayText.ToLower();
            if (lookup.ContainsKey(lower))
            {
                lookup[lower].AddPlayers(x.playerIDs);
            }
            else
            {
                lookup[lower] = x;
            }
        }

        // The submission map is rebuilt below so every author points at the group object that now
        // holds the merged player list.
        _deduplicatedDubList = lookup.Values.OrderBy(x => x.id).ToList();
        _currentRoundDubs.Clear();
        _currentRoundDubsTwitchLookup.Clear();

        int twitchId = 1;

        foreach (var dub in _deduplicatedDubList)
        {
            if (!dub.moderatorRejected)
            {
                // When the Twitch seat is playing, chat cannot get a number for its own dub, so
                // numbering skips it and the next dub takes that number.
                if (!TwitchChatPlaying() || !dub.playerIDs.Contains("TWITCH_CHAT"))
                {
                    dub.twitchVoteId = twitchId.ToString();
                    _currentRoundDubsTwitchLookup[dub.twitchVoteId] = dub;
                    twitchId++;
                }
            }

            foreach (var playerID in dub.playerIDs)
            {
                _currentRoundDubs[playerID] = dub;
            }
        }
    }

    /// <summary>
    /// Built once from the deduplicated list and then cached until InitWaitingForDubs clears it.
    /// Every call that passes true runs the stats update again.
    /// </summary>
    public List<SubmittedDub> GetApprovedDeduplicatedCurrentRoundDubs(bool updateSubmittedDubStats = false)
    {
        if (_modApprovedDeduplicatedDubList.Count == 0)
        {
            _modApprovedDeduplicatedDubList = GetDeduplicatedCurrentRoundDubs().Where(x => !x.moderatorRejected)
                .ToList();
        }

        if (updateSubmittedDubStats)
        {
            UpdateSubmittedDubStats(_modApprovedDeduplicatedDubList);
        }

        return _modApprovedDeduplicatedDubList;
    }

    /// <summary>
    /// Host only. Each author in the full deduplicated list, rejected groups included, is counted.
    /// Authors of riff-for-me dubs raise the count, others lose their riff-for-me streak, and
    /// seated players who submitted nothing lose it too. The submissions argument is used only for
    /// the Pick-a-Riff tally.
    /// </summary>
    private void UpdateSubmittedDubStats(List<SubmittedDub> submissions)
    {
        if (!IsHost())
        {
            return;
        }

        var remainingPlayers = new List<string>(_playerUserIds);
        int riffForMeCount = 0;
        foreach (var dub in _deduplicatedDubList)
        {
            foreach (var playerId in dub.playerIDs)
            {
                remainingPlayers.Remove(playerId);
                if (dub.isRiffForMe)
                {
                    riffForMeCount += 1;
                }
                else
                {
                    _everyRoundRiffMeForPlayers.Remove(playerId);
                }
            }
        }

        if (_gameMode == GameMode.EnterRiff)
        {
            GameBehaviorLogger.Instance.IncrementRiffForMeCount(riffForMeCount);
        }
        else
        {
            GameBehaviorLogger.Instance.IncrementPickARiffCount(submissions.Count);
        }

        foreach (var playerId in remainingPlayers)
        {
            _everyRoundRiffMeForPlayers.Remove(playerId);
        }
    }

    public List<SubmittedDub> GetDeduplicatedCurrentRoundDubs()
    {
        if (_deduplicatedDubList.Count == 0)
        {
            DeduplicateCurrentRoundDubs();
        }

        return _deduplicatedDubList;
    }

    public string GetTwitchVoteNumbersDisplay()
    {
        var subs = GetApprovedDeduplicatedCurrentRoundDubs();
        return GetTwitchVoteNumbersDisplay(subs.Count);
    }

    /// <summary>
    /// Counts of 0, 1 and anything above 5 all fall to the six-option text.
    /// </summary>
    public string GetTwitchVoteNumbersDisplay(int count)
    {
        switch (count)
        {
            case 2:
                return "1 or 2";
            case 3:
                return "1, 2, or 3";
            case 4:
                return "1, 2, 3, or 4";
            case 5:
                return "1, 2, 3, 4, or 5";
            default:
                return "1, 2, 3, 4, 5, or 6";
        }
    }

    /// <summary>
    /// Remote clients keep the host's round results here, since they do not score rounds
    /// themselves.
    /// </summary>
    private List<LeaderboardEntry> _leaderboardEntries;

    public void StoreRoundScores(List<LeaderboardEntry> scores = null)
    {
        _leaderboardEntries = scores;
    }

    /// <summary>
    /// Host scoring for one round. Each ballot is split into ranks, each dub is scored from a vote
    /// table weighted by rank, audience and Twitch votes are added, and then round multipliers
    /// apply. Each author gets the dub's score added to their total. The results are shuffled
    /// before returning, so callers must sort them for display.
    /// </summary>
    public List<LeaderboardEntry> GetRoundScores()
    {
        if (IsRemoteClient())
        {
            return _leaderboardEntries;
        }

        // Must run before this round's points are added, so it captures standings as they were
        // before the round.
        StoreLowestScorePlayers();

        Dictionary<string, int> currentVoteCountLookup = new Dictionary<string, int>();
        Dictionary<string, int> voteCountTwitchLookup = new Dictionary<string, int>();
        Dictionary<string, List<PlayerVoteInfo>> votesPerDub = new Dictionary<string, List<PlayerVoteInfo>>();

        var playerVotes = new Dictionary<string, LeaderboardEntry>();

        foreach (var playerId in _playerUserIds)
        {
            var foundDub = _currentRoundDubs.Get(playerId);
            // The bot's entry is never marked riff-for-me, though the score penalty below still
            // applies to its dub.
            var isRiffForMe = foundDub != null && foundDub.isRiffForMe && playerId != "RIFF_BOT";
            var displayText = foundDub?.displayText;
            if (foundDub != null && foundDub.moderatorRejected)
            {
                displayText = "[Blocked by Moderator]";
            }

            playerVotes[playerId] = new LeaderboardEntry()
            {
                userId = playerId,
                player = _playerColorLookup.Get(playerId, defaultPlayerAndColor),
                dub = displayText,
                preRoundScore = _gameScore.Get(playerId),
                isRiffForMe = isRiffForMe
            };
        }

        // Counters exist for every deduplicated dub, rejected ones included.
        foreach (var dub in _deduplicatedDubList)
        {
            currentVoteCountLookup[dub.id] = 0;
            voteCountTwitchLookup[dub.id] = 0;
            votesPerDub[dub.id] = new List<PlayerVoteInfo>();
        }

        foreach (var playerId in _currentRoundTwitchVotes.Keys)
        {
            var subId = _currentRoundTwitchVotes[playerId];
            if (!voteCountTwitchLookup.ContainsKey(subId))
            {
                voteCountTwitchLookup[subId] = 0;
            }

            voteCountTwitchLookup[subId]++;
        }

        // When Twitch plays a seat, chat's votes become one ranked ballot for "TWITCH_CHAT": dubs
        // with votes are ordered by count, with ties broken at random. Example: 3 votes for d1 and
        // 2 for d2 give "d1,d2". The tally is then cleared, so the per-dub Twitch audience score
        // below adds nothing.
        var twitchVoteCount = _currentRoundTwitchVotes.Count;
        if (twitchVoteCount > 0 && CanTwitchPlay())
        {
            var twitchRealVote = string.Join(",",
                voteCountTwitchLookup.Select(x => new TwitchVoteCount {submissionId = x.Key, count = x.Value})
                    .Where(x => x.count > 0).OrderByDescending(x => x.count).ThenBy(x => Random.Range(0, 100))
                    .Select(x => x.submissionId));
            _currentRoundVotes["TWITCH_CHAT"] = twitchRealVote;
            voteCountTwitchLookup.Clear();
        }

        int allowedVotes = GetAllowedVoteCount();
        foreach (var playerId in _currentRoundVotes.Keys)
        {
            var foundVotingPlayer = _playerColorLookup.Get(playerId);
            var votingIds = _currentRoundVotes[playerId].Split(',');
            // A seated voter contributes up to allowedVotes ranks. A voter without a seat
            // (audience) counts once, for their first choice, and the break below stops the loop.
            for (int i = 0; i < votingIds.Length && i < allowedVotes; i++)
            {
                var votingId = votingIds[i];
                if (foundVotingPlayer == null)
                {
                    currentVoteCountLookup[votingId]++;
                }
                else
                {
                    var votingPlayerInfo = foundVotingPlayer.ToPlayerVoteInfo();
                    votingPlayerInfo.voteRank = i;
                    // Gold, silver and bronze markers are used only when ranked voting allows more
                    // than one pick.
                    if (allowedVotes > 1)
                    {
                        switch (i)
                        {
                            case 0:
                                votingPlayerInfo.color = RtConstants.goldColor;
                                break;

                            case 1:
                                votingPlayerInfo.color = RtConstants.silverColor;
                                break;
                            default:
                                votingPlayerInfo.color = RtConstants.bronzeColor;
                                break;
                        }
                    }

                    votesPerDub[votingId].Add(votingPlayerInfo);
                }

                if (foundVotingPlayer == null)
                {
                    break;
                }
            }
        }

        // Seven distinct indices are handed out one per author in dub order; authors past the
        // seventh keep their entry's default vhsIndex.
        var vhsIndexes = new List<int> {0, 1, 2, 3, 4, 5, 6};
        vhsIndexes.Shuffle();

        foreach (var dub in _deduplicatedDubList)
        {
            int score = 0;
            var votes = votesPerDub[dub.id].OrderBy(v => v.voteRank).ToList();
            var audienceVotes = currentVoteCountLookup.Get(dub.id);
            // Each rank adds the table score for its vote count times 1, 0.5 or 0.25;
            // Convert.ToInt32 rounds any .5 result to the nearest even number. Example: 2
            // first-rank votes and 1 second-rank vote give 250 + 100 × 0.5 = 300.
            for (int i = 0; i < allowedVotes; i++)
            {
                double multiplierForVoteRank;
                switch (i)
                {
                    case 0:
                        multiplierForVoteRank = 1d;
                        break;
                    case 1:
                        multiplierForVoteRank = 0.5;
                        break;
                    default:
                        multiplierForVoteRank = 0.25;
                        break;
                }

                var playerVotesAtRank = votes.Count(v => v.voteRank == i);
                var votesForRank = GetScoreForVotes(playerVotesAtRank) * multiplierForVoteRank;
                score += System.Convert.ToInt32(votesForRank);
            }

            if (twitchVoteCount > 0)
            {
                var audienceTwitchVotes = voteCountTwitchLookup.Get(dub.id);
                score += GetScoresForTwitchAudienceVotes(audienceTwitchVotes, twitchVoteCount);
                audienceVotes = audienceTwitchVotes;
            }
            else
            {
                // Browser audience votes score at half the table with integer division. Example: 3
                // votes give 450 / 2 = 225, so with the example above the dub has 525.
                score += GetScoreForVotes(audienceVotes) / 2;
            }

            if (SaveDataManager.Instance.GetGameSettings().progressiveScoring)
            {
                // Progressive scoring multiplies by the round number, so 525 in round 3 becomes
                // 1575.
                score *= _currentRound;
            }

            if (dub.isRiffForMe)
            {
                score = Mathf.RoundToInt(score * RtConstants.RIFF_FOR_ME_PENALTY);
            }

            // The same list object as in votesPerDub, so the synthetic "+N Audience" entry also
            // appears in every author's votes.
            var fullVotes = votesPerDub[dub.id];
            if (audienceVotes > 0)
            {
                fullVotes.Add(new PlayerVoteInfo()
                    {name = "+" + audienceVotes + " Audience", color = audienceColor, voteRank = 0});
            }

            foreach (var playerId in dub.playerIDs)
            {
                if (playerVotes.ContainsKey(playerId))
                {
                    var playerVote = playerVotes[playerId];
                    // NO_VOTES needs no player votes and no audience votes; the bot is excluded.
                    if (votes.Count + audienceVotes == 0 && playerId != "RIFF_BOT")
                    {
                        playerVote.unlockedAchievements.Add(Achievement.NO_VOTES);
                    }

                    if (dub.playerIDs.Count > 1)
                    {
                        playerVote.unlockedAchievements.Add(Achievement.MULTIPLE_PEOPLE_SAME_RESPONSE);
                    }

                    // Every author of a merged dub receives the full score; it is not split
                    // between them.
                    playerVote.currentRoundScore = score;
                    if (!_gameScore.ContainsKey(playerId))
                    {
                        _gameScore[playerId] = 0;
                    }

                    _gameScore[playerId] += score;
                    playerVote.totalScore = _gameScore[playerId];
                    playerVote.audienceVotes = audienceVotes;
                    playerVote.votes = fullVotes;
                    if (vhsIndexes.Count > 0)
                    {
                        playerVote.vhsIndex = vhsIndexes[0];
                        vhsIndexes.RemoveAt(0);
                    }
                }
            }
        }

        var entries = playerVotes.Values.ToList();

        // Round achievements are checked on the unsorted entries, before the sort that picks the
        // voice-clip entry.
        CheckEndOfRoundAchievements(entries);
        entries = entries.OrderByDescending(x => x.currentRoundScore).ThenByDescending(x => x.preRoundScore).ToList();

        if (entries[0].currentRoundScore > 0)
        {
            entries[0].voClip = AudioManager.Instance.GetPositiveResultsClip().name;
        }

        var riffBot = entries.FirstOrDefault(x => x.player.playerId == "RIFF_BOT");
        if (riffBot != null && riffBot.currentRoundScore > 0)
        {
            riffBot.unlockedAchievements.Add(Achievement.VOTE_FOR_RIFF_BOT);
        }

        // The returned order is random; the sort above only chooses who gets the positive voice
        // clip.
        entries.Shuffle();

        return entries;
    }

    /// <summary>
    /// Skipped in round 1, when everyone is still at zero. All players tied for the lowest total
    /// are recorded, and WORST_TO_FIRST later checks the game winner against this list.
    /// </summary>
    private void StoreLowestScorePlayers()
    {
        if (_currentRound == 1)
        {
            return;
        }

        _lastPlaceUserIds.Clear();
        var lowestScore = _gameScore.Values.OrderBy(x => x).First();

        foreach (var playerId in _gameScore.Keys)
        {
            if (_gameScore[playerId] == lowestScore)
            {
                _lastPlaceUserIds.Add(playerId);
            }
        }
    }

    private List<string> _lastPlaceUserIds = new List<string>();

    /// <summary>
    /// Points rise faster with each extra vote, and 11 or more votes are capped at 4000. Example: 4
    /// votes give 700, while 2 votes give 250.
    /// </summary>
    private int GetScoreForVotes(int votes)
    {
        switch (votes)
        {
            case 0:
                return 0;
            case 1:
                return 100;
            case 2:
                return 250;
            case 3:
                return 450;
            case 4:
                return 700;
            case 5:
                return 1000;
            case 6:
                return 1350;
            case 7:
                return 1750;
            case 8:
                return 2300;
            case 9:
                return 2800;
            case 10:
                return 3350;
            case 11:
                return 4000;
            default:
                return 4000;
        }
    }

    /// <summary>
    /// Pairs a dub id with its chat vote count so the Twitch ballot can be sorted.
    /// </summary>
    public struct TwitchVoteCount
    {
        public string submissionId;
        public int count;
    }

    /// <summary>
    /// Above 11 chat votes, the score becomes the dub's share of 2500 rounded up. Example: 7 of 30
    /// votes give ceil(583.3) = 584. With 11 or fewer it is half the vote table, so 4 votes give
    /// 350.
    /// </summary>
    private int GetScoresForTwitchAudienceVotes(int votes, int totalVotes)
    {
        if (totalVotes > 11)
        {
            return Mathf.CeilToInt((((float) votes) / totalVotes) * 2500f);
        }

        return GetScoreForVotes(votes) / 2;
    }

    private void CheckEndOfRoundAchievements(List<LeaderboardEntry> entries)
    {
        if (entries.Count == 0)
        {
            return;
        }

        // The winner is the first entry with the highest round score; ties resolve by the order of
        // the input list.
        var sortedEntriesByRoundScore = entries.OrderByDescending(x => x.currentRoundScore).ToList();
        var winner = sortedEntriesByRoundScore[0];

        var voteEntriesCopy = new List<string>(_currentRoundVotes.Keys);
        if (voteEntriesCopy.Contains(winner.userId))
        {
            voteEntriesCopy.Remove(winner.userId);
        }

        // ALL_VOTES needs at least as many other ballots as there are other participants, and the
        // winner's first-rank plus audience votes must reach that figure. Example: 3 humans and 1
        // audience member give 3, so the winner needs 3 other ballots and 3 votes.
        var maxOtherVotes = _audienceUserIds.Count + _humanPlayerUserIds.Count - 1;
        var winnerTotalVotes = winner.GetRankVoteCount(0) + winner.audienceVotes;
        if (maxOtherVotes > 1 && voteEntriesCopy.Count >= maxOtherVotes && winnerTotalVotes >= maxOtherVotes &&
            winner.userId != "RIFF_BOT")
        {
            winner.unlockedAchievements.Add(Achievement.ALL_VOTES);
        }

        // Created even when nobody scores, leaving an empty set for this round.
        _roundWinners[_currentRound] = new HashSet<string>();

        if (winner.currentRoundScore > 0)
        {
            for (int i = 0; i < sortedEntriesByRoundScore.Count; i++)
            {
                var entry = sortedEntriesByRoundScore[i];
                // Every entry tied with the top positive score and holding a response counts as a
                // round winner.
                if (entry.currentRoundScore >= winner.currentRoundScore && entry.dub != null)
                {
                    // The long-response check uses trimmed length of at least 90 characters; the
                    // one-word check means no space remains after trimming.
                    if (entry.dub.Trim().Length >= 90 && entry.userId != "RIFF_BOT")
                    {
                        entry.unlockedAchievements.Add(Achievement.WIN_ROUND_LONG_RESPONSE);
                    }

                    if (!entry.dub.Trim().Contains(" ") && entry.userId != "RIFF_BOT")
                    {
                        entry.unlockedAchievements.Add(Achievement.ONE_WORD_WINNER);
                    }

                    _roundWinners[_currentRound].Add(entry.userId);
                    var playerDub = entry.player.playerId + "||" + entry.dub.ToLower().Trim();

                    if (_roundWinningPlayerDubs.Contains(playerDub))
                    {
                        entry.unlockedAchievements.Add(Achievement.WIN_MULTIPLE_ROUNDS_SAME_RESPONSE);
                    }
                    else
                    {
                        _roundWinningPlayerDubs.Add(playerDub);
                    }
                }
            }
        }
    }

    private LeaderboardEntry GetEndOfGameLeaderboardEntry(string userId)
    {
        var score = _gameScore.ContainsKey(userId) ? _gameScore[userId] : 0;
        var nickname = _playerNicknameLookup[userId];
        return new LeaderboardEntry()
        {
            totalScore = score, userId = userId, player = _playerColorLookup.Get(userId, defaultPlayerAndColor)
        };
    }

    /// <summary>
    /// Lists every seated id by total score, highest first, with missing scores as 0. Each seated
    /// id must also be in _playerNicknameLookup, since the indexer there throws for an unknown key.
    /// </summary>
    public List<LeaderboardEntry> GetCurrentLeaderboardEntries()
    {
        var leaderboardEntries = new List<LeaderboardEntry>();
        foreach (var userId in _playerUserIds)
        {
            var score = _gameScore.ContainsKey(userId) ? _gameScore[userId] : 0;
            var nickname = _playerNicknameLookup[userId];
            leaderboardEntries.Add(new LeaderboardEntry()
            {
                totalScore = score, userId = userId, player = _playerColorLookup.Get(userId, defaultPlayerAndColor)
            });
        }

        leaderboardEntries = leaderboardEntries.OrderByDescending(x => x.totalScore).ToList();
        return leaderboardEntries;
    }

    /// <summary>
    /// Host only; remote clients get an empty list and receive achievements through the streaming
    /// event. NO_VOTES_ALL_GAME is added once when any non-bot player ends at zero or below. The
    /// combined achievements are unlocked locally and sent to streaming clients, with a
    /// same-players count of 0 for solo games. The leaderboard must hold at least one entry.
    /// </summary>
    public List<LeaderboardEntry> GetEndOfGameScores()
    {
        _endOfGameRemoteClientAchievements.Clear();

        if (IsRemoteClient())
        {
            return new List<LeaderboardEntry>();
        }

        var sortedScores = GetCurrentLeaderboardEntries();
        if (!SkipScoreAndVoting())
        {
            for (int i = 0; i < sortedScores.Count; i++)
            {
                LeaderboardEntry entry = sortedScores[i];
                if (entry.totalScore <= 0 && entry.userId != "RIFF_BOT")
                {
                    _endOfGameRemoteClientAchievements.Add(Achievement.NO_VOTES_ALL_GAME);
                    break;
                }
            }
        }

        CheckEndOfGameAchievements(sortedScores[0]);
        foreach (var ach in _endOfGameRemoteClientAchievements)
        {
            AchievementManager.UnlockAchievement(ach, false);
        }

        if (IsHostWithStreamingClients())
        {
            var hostType = StreamingClientEventType.EndOfGame;
            var sendEvent = new StreamingClientEndOfGameEvent() {achievements = _endOfGameRemoteClientAchievements};
            sendEvent.samePlayerCount = _playerUserIds.Count > 1
                ? _samePlayersGameCount
                : 0;

            new StreamingClientEvent(hostType, sendEvent).RaiseEvent();
        }


        GameBehaviorLogger.Instance.EndOfGame();

        return sortedScores;
    }

    /// <summary>
    /// Completion and same-player achievements are granted first. Score-based ones are skipped in
    /// no-score mode, and a Riff Bot win suppresses the all-rounds, double-score and worst-to-first
    /// checks. The win-streak check still runs for a bot win, and there it resets the streak.
    /// </summary>
    private void CheckEndOfGameAchievements(LeaderboardEntry winner)
    {
        SaveDataManager.Instance.CompletedGame();

        CheckSamePlayersAchievements();

        if (!SkipScoreAndVoting())
        {
            if (!CheckRiffBotWon(winner))
            {
                CheckWonAllRounds();
                CheckWinnerDoubledSecondPlace();
                if (winner.totalScore > 0 && _lastPlaceUserIds.Contains(winner.userId))
                {
                    _endOfGameRemoteClientAchievements.Add(Achievement.WORST_TO_FIRST);
                }
            }

            CheckWinStreak(winner);
        }

        CheckRiffForMeEveryRound();

        // MAX_ROUNDS is given only when the round count is exactly 10.
        if (_numberOfRounds == 10)
        {
            _endOfGameRemoteClientAchievements.Add(Achievement.MAX_ROUNDS);
        }

        if (UseBadWordFilter() && _gameMode == GameMode.EnterRiff)
        {
            _endOfGameRemoteClientAchievements.Add(Achievement.BAD_WORD_FILTER);
        }

        if (GetGameMode() == GameMode.EnterRiff)
        {
            _endOfGameRemoteClientAchievements.Add(Achievement.COMPLETE_WRITE_A_RIFF);
        }
        else
        {
            _endOfGameRemoteClientAchievements.Add(Achievement.COMPLETE_PICK_A_RIFF);
        }
    }

    private void CheckRiffForMeEveryRound()
    {
        if (_everyRoundRiffMeForPlayers.Count > 0 && _gameMode == GameMode.EnterRiff)
        {
            _endOfGameRemoteClientAchievements.Add(Achievement.RIFF_FOR_ME_EVERY_ROUND);
        }
    }

    /// <summary>
    /// Compares the two highest totals across every key in _gameScore. Example: 1200 against 600
    /// qualifies, and a positive leader against a second place of 0 also qualifies.
    /// </summary>
    private void CheckWinnerDoubledSecondPlace()
    {
        if (_gameScore.Count == 1)
        {
            return;
        }

        var sortedScore = _gameScore.Values.OrderByDescending(x => x).ToList();
        if (sortedScore[0] > 0 && sortedScore[0] >= sortedScore[1] * 2)
        {
            _endOfGameRemoteClientAchievements.Add(Achievement.WIN_GAME_BY_2X);
        }
    }

    /// <summary>
    /// Static, so the streak survives across games and instances for the life of the process.
    /// </summary>
    private static string _lastWinnerId = null;
    private static int _lastWinnerWinCount = 0;

    /// <summary>
    /// A zero-score winner leaves the streak unchanged and a Riff Bot win clears it. A new winner
    /// starts at 1, and the same winner adds 1. The achievement is added only when the count
    /// reaches exactly 3, so a fourth straight win does not add it again.
    /// </summary>
    private void CheckWinStreak(LeaderboardEntry winner)
    {
        if (winner.totalScore <= 0)
        {
            return;
        }

        if (winner.player.playerId == "RIFF_BOT")
        {
            _lastWinnerWinCount = 0;
            _lastWinnerId = null;
            return;
        }

        var winnerId = winner.userId;
        if (_lastWinnerId == null || !_lastWinnerId.Equals(winnerId))
        {
            _lastWinnerId = winnerId;
            _lastWinnerWinCount = 1;
            return;
        }

        _lastWinnerWinCount += 1;
        if (_lastWinnerWinCount == 3)
        {
            _endOfGameRemoteClientAchievements.Add(Achievement.WIN_3_GAMES_IN_ROW);
        }
    }

    private void CheckSamePlayersAchievements()
    {
        // Solo games never count toward same-player achievements.
        if (_playerUserIds.Count == 1)
        {
            return;
        }

        CheckSamePlayersAchievements(_samePlayersGameCount);
    }

    /// <summary>
    /// Unlocks directly instead of queuing, with thresholds of 2 and 5 games.
    /// </summary>
    public static void CheckSamePlayersAchievements(int samePlayerCount)
    {
        if (samePlayerCount >= 2)
        {
            AchievementManager.UnlockAchievement(Achievement.SAME_PLAYERS_2_GAMES, false);
        }

        if (samePlayerCount >= 5)
        {
            AchievementManager.UnlockAchievement(Achievement.SAME_PLAYERS_5_GAMES, false);
        }
    }

    private bool CheckRiffBotWon(LeaderboardEntry winner)
    {
        if (winner.player.playerId == "RIFF_BOT")
        {
            _endOfGameRemoteClientAchievements.Add(Achievement.RIFFBOT_WINS_GAME);
            return true;
        }

        return false;
    }

    /// <summary>
    /// A non-bot player qualifies only by being in the winner set of every recorded round. The
    /// achievement is added at most once, and with no recorded rounds the first non-bot player
    /// qualifies.
    /// </summary>
    private void CheckWonAllRounds()
    {
        if (SkipScoreAndVoting())
        {
            return;
        }

        var wonAllPlayerIds = _playerUserIds;
        foreach (var playerId in wonAllPlayerIds)
        {
            if (playerId == "RIFF_BOT")
            {
                continue;
            }

            var wonAll = true;
            foreach (var roundWinners in _roundWinners.Keys)
            {
                if (!_roundWinners[roundWinners].Contains(playerId))
                {
                    wonAll = false;
                    break;
                }
            }

            if (wonAll)
            {
                _endOfGameRemoteClientAchievements.Add(Achievement.WIN_EVERY_ROUND);
                break;
            }
        }
    }

    private Dictionary<string, SubmittedDub> _remoteClientSubmissions = new Dictionary<string, SubmittedDub>();
    /// <summary>
    /// Counts the Riff Bot's random Pick-a-Riff answers this game; CheckForceRandomPickARiff
    /// balances against it.
    /// </summary>
    private int _riffBotRandomResponseCount;


    /// <summary>
    /// A submission carrying an audio path is a riff-for-me answer and goes to the client handler,
    /// which does nothing on the host. Written text has newlines replaced and is cut to the length
    /// limit before sanitising. The dub is then recorded, queued for moderation and, on the host,
    /// mirrored to the room and to streaming clients when remote play or moderation is allowed.
    /// </summary>
    public void WriteARiffSubmitted(LocalPlayWebGameManager.LocalPlayDubSubmission submission)
    {
        //store submission to room properties if HOST
        if (!string.IsNullOrEmpty(submission.audioClipPath))
        {
            RiffForMeSubmittedClient(submission);
            return;
        }

        var dub = submission.dub;
        var playerID = submission.playerID;
        var id = submission.id;
        var languageCode = submission.languageCode;
        
        dub = dub.Replace('\n', ' ');
        if (dub.Length > RtConstants.MAX_DUB_LENGTH_CHARACTERS + AudioManager.MAX_SFX_REPLACEMENT_LENGTH + 2)
        {
            dub = dub.Substring(0, RtConstants.MAX_DUB_LENGTH_CHARACTERS + AudioManager.MAX_SFX_REPLACEMENT_LENGTH + 2);
        }

        dub = Utils.SanitizeDubInput(dub);

        StopWaitingForPlayerInput(playerID);
        var gender = Utils.GetGenderFromString(submission.gender);
        _currentRoundDubs[playerID] = new SubmittedDub(id, playerID, dub, gender, languageCode);
        _waitingModerationPlayerIds.Add(playerID);
        AchievementManager.UnlockAchievement(Achievement.WRITE_FIRST_RIFF, false);

        if (IsHost())
        {
            if (AllowStreamingClients() || SaveDataManager.Instance.GetGameSettings().AllowModerator())
            {
                _submissionForRemoteClients[playerID] = new LocalPlayWebGameManager.LocalPlayDubSubmission()
                {
                    id = id, dub = dub, playerID = playerID, languageCode = languageCode, gender = submission.gender
                };
                StoreCurrentSubmissions();

                if (HasStreamingClientUsers())
                {
                    // The outgoing event carries the cleaned text rather than what the player
                    // typed.
                    submission.dub = dub;
                    var hostType = StreamingClientEventType.WriteARiffSubmission;
                    var sendEvent = new WriteARiffSubmissionEvent() {sub = submission};

                    new StreamingClientEvent(hostType, sendEvent).RaiseEvent();
                }
            }
        }
    }

    /// <summary>
    /// Remote clients record the host's already cleaned text as received; nothing is queued for
    /// moderation here.
    /// </summary>
    public void WriteARiffSubmittedClient(LocalPlayWebGameManager.LocalPlayDubSubmission submission)
    {
        if (IsHost())
        {
            return;
        }

        SubmittedDub dubSub = new SubmittedDub(submission.id, submission.playerID, submission.dub,
            Utils.GetGenderFromString(submission.gender), submission.languageCode);
        _currentRoundDubs[submission.playerID] = dubSub;
        StopWaitingForPlayerInput(submission.playerID);
    }

    /// <summary>
    /// Rewrites the whole JSON array each time, so an empty dictionary publishes an empty list.
    /// </summary>
    private void StoreCurrentSubmissions()
    {
        if (IsHost())
        {
            var mngr = PunCallbackSingleton<LocalPlayWebGameManager>.Instance;
            mngr.SetRoomProperty("current_submissions",
                JsonHelper.ToJson(_submissionForRemoteClients.Values.ToArray()));
        }
    }

    /// <summary>
    /// Host only. A card without an audio file is submitted as text for TTS; otherwise the display
    /// text starts empty and the audio is registered with DubForMeManager along with the card's
    /// subtitle. An unknown riff id logs an error and records nothing.
    /// </summary>
    public void PickARiffSubmitted(string id, string playerID, string riffId, Gender? gender, string languageCode = null)
    {
        if (IsRemoteClient())
        {
            return;
        }

        var riffData = _pickARiffHelper.GetRiffData(riffId);
        if (riffData == null)
        {
            Debug.LogError("Count not find the riff");
            return;
        }

        bool useTTS = string.IsNullOrWhiteSpace(riffData.audioFilePath);
        SubmittedDub sub;
        if (useTTS)
        {
            sub = new SubmittedDub(id, playerID, riffData.subtitleText, gender, languageCode);
        }
        else
        {
            sub = new SubmittedDub(id, playerID, string.Empty, gender);
            DubForMeManager.Instance.StoreDub(sub, riffData.audioFilePath, riffData.subtitleText);
        }

        _currentRoundDubs[playerID] = sub;
        StopWaitingForPlayerInput(playerID);
        _waitingModerationPlayerIds.Add(playerID);

        _pickARiffHelper.RiffWasUsed(playerID, riffId);

        AchievementManager.UnlockAchievement(Achievement.PICK_FIRST_RIFF, false);

        if (IsHost())
        {
            if (AllowStreamingClients() || SaveDataManager.Instance.GetGameSettings().AllowModerator())
            {
                LocalPlayWebGameManager.LocalPlayDubSubmission request =
                    new LocalPlayWebGameManager.LocalPlayDubSubmission()
                    {
                        id = id, dub = riffData.subtitleText, playerID = playerID, useTts = useTTS,
                        audioClipPath = riffData.audioFilePath, languageCode = languageCode,
                        gender = Utils.GetStringForGender(gender)
                    };

                _submissionForRemoteClients[playerID] = request;
                StoreCurrentSubmissions();

                // Unlike the write path, the event also goes out when only a moderator is
                // connected.
                if (HasStreamingClientUsers() || HasModerator())
                {
                    var hostType = StreamingClientEventType.PickARiffSubmission;
                    var sendEvent = new RiffForMeSubmissionEvent() {sub = request};

                    new StreamingClientEvent(hostType, sendEvent).RaiseEvent();
                }
            }
        }
    }

    /// <summary>
    /// Remote-client copy of a riff-for-me or picked answer: the text is kept only for TTS, and
    /// otherwise the audio path and subtitle go to DubForMeManager. Every submission that reaches
    /// here is flagged as riff-for-me.
    /// </summary>
    public void RiffForMeSubmittedClient(LocalPlayWebGameManager.LocalPlayDubSubmission submission)
    {
        if (IsHost())
        {
            return;
        }

        string dub = string.Empty;
        if (submission.useTts)
        {
            dub = submission.dub;
        }

        SubmittedDub submittedDub = new SubmittedDub(submission.id, submission.playerID, dub,
            Utils.GetGenderFromString(submission.gender), submission.languageCode);
        submittedDub.isRiffForMe = true;
        if (!submission.useTts)
        {
            DubForMeManager.Instance.StoreDub(submittedDub, submission.audioClipPath, submission.dub);
        }

        _currentRoundDubs[submission.playerID] = submittedDub;
        StopWaitingForPlayerInput(submission.playerID);
    }

    /// <summary>
    /// Only the Riff Bot can be forced, and the IQ setting for the current mode decides. Low always
    /// picks at random. Med keeps random and other answers within one of each other, with a coin
    /// flip when balanced. Example: in round 5 with 3 random answers, 4 earlier rounds leave 1
    /// other answer; 3 exceeds 1 + 1, so it returns false.
    /// </summary>
    private bool CheckForceRandomPickARiff(string playerID)
    {
        if (playerID != "RIFF_BOT")
        {
            return false;
        }


        SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
        RiffBotIq iq = _gameMode == GameMode.EnterRiff ? settings.writeARiffIq : settings.pickARiffIq;
        switch (iq)
        {
            case RiffBotIq.Low:
                return true;
            case RiffBotIq.Med:
                int roundCount = _currentRound - 1;
                int numberOfPickARiffPossible = roundCount - _riffBotRandomResponseCount;
                if (_riffBotRandomResponseCount > numberOfPickARiffPossible + 1)
                {
                    return false;
                }
                else if (numberOfPickARiffPossible > _riffBotRandomResponseCount + 1)
                {
                    return true;
                }

                // Random.Range with ints excludes the upper bound, giving 500 even results out of
                // 1000.
                return Random.Range(0, 1000) % 2 == 0;
            default:
                return false;
        }
    }

    /// <summary>
    /// Host only. Humans need the riff-for-me setting and stored data, while the Riff Bot skips
    /// both checks. A random card is used when no data exists or the bot is forced; TTS in
    /// Write-a-Riff takes the next stored subtitle; otherwise the audio is stored from the card or
    /// from DubForMeManager. The result is not queued for moderation.
    /// </summary>
    public void RiffForMeSubmitted(string playerID, Gender? gender = null)
    {
        if (IsRemoteClient())
        {
            return;
        }

        var dubForDubForMeManager = DubForMeManager.Instance.HasDubForMeData();

        if (!SaveDataManager.Instance.GetGameSettings().allowRiffForMe && playerID != "RIFF_BOT")
        {
            return;
        }

        if (!dubForDubForMeManager && playerID != "RIFF_BOT")
        {
            return;
        }

        var forceRandomPickARiff = CheckForceRandomPickARiff(playerID);

        bool tts = SaveDataManager.Instance.GetGameSettings().riffForMeTts && _gameMode == GameMode.EnterRiff;
        DubForMeManager.DubForMeData? dubForMeData = null;
        PickARiffHelper.PickARiffData pickARiffData = null;
        string subtitle = string.Empty;
        string audioClipPath = string.Empty;

        if (!dubForDubForMeManager || forceRandomPickARiff)
        {
            if (_pickARiffHelper == null)
            {
                _pickARiffHelper = new PickARiffHelper();
            }

            pickARiffData = _pickARiffHelper.GetRandomPickARiff();
            subtitle = pickARiffData.subtitleText;
            audioClipPath = pickARiffData.audioFilePath;

            if (playerID == "RIFF_BOT")
            {
                _riffBotRandomResponseCount += 1;
            }
        }

        if (tts && dubForDubForMeManager)
        {
            dubForMeData = DubForMeManager.Instance.GetNextDubForMeData();
            if (dubForMeData != null)
            {
                subtitle = dubForMeData.Value.subtitle;
            }
        }

        var id = Guid.NewGuid().ToString();
        SubmittedDub sub = new SubmittedDub(id, playerID, subtitle, gender);
        sub.isRiffForMe = true;
        if (!tts)
        {
            if (pickARiffData != null)
            {
                DubForMeManager.Instance.StoreDub(sub, pickARiffData.audioFilePath,
                    pickARiffData.subtitleText);
            }
            else
            {
                dubForMeData = DubForMeManager.Instance.StoreDubForMe(sub);
                if (dubForMeData != null)
                {
                    subtitle = dubForMeData.Value.subtitle;
                    audioClipPath = dubForMeData.Value.audioClipPath;
                }
            }
        }

        _currentRoundDubs[playerID] = sub;
        StopWaitingForPlayerInput(playerID);

        // Only the remote-play setting gates sharing here; a moderator alone does not trigger it.
        if (AllowStreamingClients())
        {
            LocalPlayWebGameManager.LocalPlayDubSubmission request =
                new LocalPlayWebGameManager.LocalPlayDubSubmission()
                {
                    id = id, dub = subtitle, playerID = playerID, useTts = tts, audioClipPath = audioClipPath,
                };

            _submissionForRemoteClients[playerID] = request;
            StoreCurrentSubmissions();

            if (HasStreamingClientUsers())
            {
                var hostType = StreamingClientEventType.RiffForMeSubmission;
                var sendEvent = new RiffForMeSubmissionEvent() {sub = request};

                new StreamingClientEvent(hostType, sendEvent).RaiseEvent();
            }
        }
    }

    /// <summary>
    /// The id may be a comma-separated ranked list, and a later ballot from the same voter replaces
    /// the earlier one.
    /// </summary>
    public void VoteSubmitted(string votedForDubId, string votingPlayerID)
    {
        if (_audienceUserIds.Contains(votingPlayerID))
        {
            AudioManager.Instance.PlayAudienceActivitySfx();
        }

        _currentRoundVotes[votingPlayerID] = votedForDubId;
        StopWaitingForPlayerInput(votingPlayerID);
    }

    /// <summary>
    /// Chat users who hold a seat under the "twitch-" id form are ignored. The trimmed text must be
    /// one of the numbers assigned during deduplication, and the dub id it maps to is stored.
    /// </summary>
    public void TwitchChatVoteSubmitted(TwitchChatConnect.Data.TwitchUser user, string voteForId)
    {
        var twitchId = "twitch-" + user.Id;
        if (_playerUserIds.Contains(twitchId))
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(voteForId))
        {
            return;
        }

        voteForId = voteForId.Trim();
        if (!_currentRoundDubsTwitchLookup.ContainsKey(voteForId))
        {
            return;
        }

        _currentRoundTwitchVotes[user.Id] = _currentRoundDubsTwitchLookup[voteForId].id;
    }

    public void TwitchChatPickARiffVoteSubmitted(TwitchChatConnect.Data.TwitchUser user, string voteForId)
    {
        if (!CanTwitchPlay())
        {
            return;
        }

        var twitchId = "twitch-" + user.Id;
        if (_playerUserIds.Contains(twitchId))
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(voteForId))
        {
            return;
        }

        voteForId = voteForId.Trim();
        if (!_currentRoundTwitchPickARiffLookup.ContainsKey(voteForId))
        {
            return;
        }

        _currentRoundTwitchPickARiffVotes[user.Id] = voteForId;
    }

    /// <summary>
    /// Host only, and only while the chat seat plays with a hand on offer. The card with the most
    /// chat votes wins, ties are broken at random, and with no votes at all the pick is random. It
    /// is then submitted for "TWITCH_CHAT" with a fresh id and no gender.
    /// </summary>
    public void TwitchChatPickARiffVotingComplete()
    {
        if (IsRemoteClient())
        {
            return;
        }

        if (!CanTwitchPlay())
        {
            return;
        }

        if (!TwitchChatPlaying())
        {
            return;
        }

        if (_currentRoundTwitchPickARiffLookup.Count == 0)
        {
            return;
        }

        Dictionary<string, int> totalVotes = new Dictionary<string, int>();
        foreach (var playerId in _currentRoundTwitchPickARiffVotes.Keys)
        {
            var twitchVoteId = _currentRoundTwitchPickARiffVotes[playerId];
            totalVotes[twitchVoteId] = totalVotes.GetOrElse(twitchVoteId, 0) + 1;
        }

        var sortedPickARiffs = _currentRoundTwitchPickARiffLookup.Values.ToList()
            .OrderByDescending(x => totalVotes.GetOrElse(x.twitchVoteId, 0))
            .ThenBy(x => Random.Range(0, 100))
            .ToList();
        var pickARiff = sortedPickARiffs.First();

        PickARiffSubmitted(Guid.NewGuid().ToString(), "TWITCH_CHAT", pickARiff.id, null);
    }

    /// <summary>
    /// Must run before chat votes on a hand, since it resets the card lookup and the votes. Returns
    /// null on remote clients, without a helper, or when chat cannot play.
    /// </summary>
    public List<PickARiffHelper.PickARiffData> GetTwitchChatPickARiffHand()
    {
        if (IsRemoteClient())
        {
            return null;
        }

        if (_pickARiffHelper == null)
        {
            return null;
        }

        if (!CanTwitchPlay())
        {
            return null;
        }

        _currentRoundTwitchPickARiffLookup.Clear();
        _currentRoundTwitchPickARiffVotes.Clear();
        var hand = _pickARiffHelper.GetTwitchChatHand();
        for (int i = 0; i < hand.Count; i++)
        {
            var data = hand[i];
            _currentRoundTwitchPickARiffLookup[data.twitchVoteId] = data;
        }

        return hand;
    }

    private List<string> _twitchVoteNextRoundClipOptions = new List<string>();
    private Dictionary<string, string> _currentRoundTwitchNextClipVotes = new Dictionary<string, string>();

    /// <summary>
    /// Options are filtered by the lowest clip patch version among connected apps, and earlier clip
    /// votes are cleared.
    /// </summary>
    public List<string> GetTwitchVoteVideoClips()
    {
        _twitchVoteNextRoundClipOptions = PunCallbackSingleton<LocalPlayWebGameManager>.Instance.GetVideoClipFinder()
            .GetClipsForTwitchVote(this.GetMinClipPatchVersion());
        _currentRoundTwitchNextClipVotes.Clear();
        return _twitchVoteNextRoundClipOptions;
    }

    public void TwitchChatNextClipVoteSubmitted(TwitchChatConnect.Data.TwitchUser user, string voteForId)
    {
        if (!CanTwitchSelectNextClip())
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(voteForId))
        {
            return;
        }

        voteForId = voteForId.Trim();
        try
        {
            // Chat types 1-based numbers, so "1" selects index 0; out-of-range numbers are
            // ignored, and non-numbers throw and are swallowed.
            int voteId = Int32.Parse(voteForId) - 1;
            if (voteId < 0 || voteId >= _twitchVoteNextRoundClipOptions.Count)
            {
                return;
            }

            _currentRoundTwitchNextClipVotes[user.Id] = _twitchVoteNextRoundClipOptions[voteId];
        }
        catch (System.Exception)
        {
        }
    }

    public void TwitchChatNextClipVotingComplete()
    {
        if (IsRemoteClient())
        {
            return;
        }

        if (!CanTwitchSelectNextClip())
        {
            return;
        }

        Dictionary<string, int> totalVotes = new Dictionary<string, int>();
        foreach (var playerId in _currentRoundTwitchNextClipVotes.Keys)
        {
            var twitchVoteId = _currentRoundTwitchNextClipVotes[playerId];
            totalVotes[twitchVoteId] = totalVotes.GetOrElse(twitchVoteId, 0) + 1;
        }

        var sortedPickARiffs = _twitchVoteNextRoundClipOptions.ToList()
            .OrderByDescending(x => totalVotes.GetOrElse(x, 0))
            .ThenBy(x => Random.Range(0, 100))
            .ToList();
        // The most-voted clip wins, with random tie-breaks; with no options this queues null.
        var clipName = sortedPickARiffs.FirstOrDefault();

        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.GetVideoClipFinder().QueueNextClip(clipName);
    }

    /// <summary>
    /// Returns null for a null or unknown id instead of throwing.
    /// </summary>
    public string GetPlayerNickname(string playerID)
    {
        if (playerID == null)
        {
            return null;
        }

        if (!_playerNicknameLookup.ContainsKey(playerID))
        {
            return null;
        }

        return _playerNicknameLookup[playerID];
    }

    /// <summary>
    /// Host only. The Riff Bot is dropped if seating the queue would pass the maximum, or would
    /// pass 3 while the bot setting is off. Example: 2 humans plus the bot and 1 joiner expect 4,
    /// so the bot leaves. Joiners take unused sounds and colors, reuse an inactive slot if one
    /// exists, and overflow joiners become audience. The bot is re-checked, changes are broadcast,
    /// and the queue is emptied.
    /// </summary>
    public void ProcessQueuedMidGamePlayers()
    {
        if (IsRemoteClient())
        {
            return;
        }

        if (_joinMidGameToProcessPlayers.Count == 0)
        {
            return;
        }

        if (_riffBotPlaying)
        {
            var newExpectedPlayerCount = _playerUserIds.Count + _joinMidGameToProcessPlayers.Count;
            if (newExpectedPlayerCount > RtConstants.MAX_LOCAL_PLAYERS)
            {
                RemoveRiffBotAsPlayer();
            }
            else if (newExpectedPlayerCount > 3 && !SaveDataManager.Instance.GetGameSettings().includeRiffBotPlayer)
            {
                RemoveRiffBotAsPlayer();
            }
        }

        if (_riffBotPlaying && _playerUserIds.Count >= RtConstants.MAX_LOCAL_PLAYERS)
        {
            RemoveRiffBotAsPlayer();
        }

        var usedSfx = _players.Select(x => x.audioClip).ToList();
        var availableSfx = AudioManager.Instance.GetPlayerActivityClips().Where(x => !usedSfx.Contains(x)).ToList();
        availableSfx.Shuffle();

        var usedColors = _players.Select(x => x.color).ToList();
        var availableColors = playerColorsOptions.Where(x => !usedColors.Contains(x)).ToList();
        availableColors.Shuffle();

        var allNames = _players.Select(x => x.name).ToList();
        var needUpdateRefreshHands = false;
        List<string> newPlayerIds = new List<string>();
        foreach (var photonPlayer in _joinMidGameToProcessPlayers)
        {
            if (_playerUserIds.Count >= RtConstants.MAX_LOCAL_PLAYERS)
            {
                // Passing false stops the player from being queued again for a seat.
                CheckAddAudienceMember(photonPlayer, false);
                continue;
            }

            var playerID = photonPlayer.GetInternalPlayerID();
            _playerUserIds.Add(playerID);
            _humanPlayerUserIds.Add(playerID);
            var playerName = Utils.CheckUpdatePlayerNickname(photonPlayer, allNames);
            allNames.Add(playerName);

            // Fallback sound when every player-activity clip is already taken.
            var clip = AudioManager.Instance.GetAudienceActivityClick();
            if (availableSfx.Count > 0)
            {
                clip = availableSfx[0];
                availableSfx.RemoveAt(0);
            }

            // Fallback to the first palette color when all are in use, so two players can share a
            // color.
            var color = playerColorsOptions[0];
            if (availableColors.Count > 0)
            {
                color = availableColors[0];
                availableColors.RemoveAt(0);
            }

            var player = new PlayerAndColor(playerID, playerName, color, clip);
            bool foundInactive = false;
            for (int i = 0; i < _players.Count; i++)
            {
                if (!_players[i].isActive)
                {
                    // The new player keeps the departed player's character slot.
                    player.characterIndex = _players[i].characterIndex;
                    _players[i] = player;
                    foundInactive = true;
                    break;
                }
            }

            if (!foundInactive)
            {
                _players.Add(player);
            }

            _playerNicknameLookup[player.playerId] = player.name;
            _playerColorLookup[player.playerId] = player;
            newPlayerIds.Add(playerID);
            if (_gameMode == GameMode.PickARiff)
            {
                _remainingRefreshPickARiffHandCount[player.playerId] = GetMaxRefreshCount();
                needUpdateRefreshHands = true;
            }
        }

        // Can re-add the bot, for example when the seated count is back at exactly 2.
        var riffBotPlayer = CheckAddRiffBot();
        if (riffBotPlayer != null && availableColors.Count > 0)
        {
            riffBotPlayer.color = availableColors[0];
        }
        
        if (newPlayerIds.Count > 0 || riffBotPlayer != null)
        {
            Singleton<WaitingForPlayersUi>.Instance.InitPlayers(_players, true);
            PunCallbackSingleton<LocalPlayWebGameManager>.Instance.StoreBeginningOfGameRoomProperties();
            LocalPlayWebGameManager.RaiseEvent(
                LocalPlayWebGameManager.LocalPlayEventType.PlayersAddedMidGame,
                new Dictionary<string, object>() {{"playerIDs", newPlayerIds.ToArray()}});
        }

        StoreAvailableMatchmakingSpots();
        if (needUpdateRefreshHands)
        {
            StorePickARiffRefreshesInRoomProperties();
        }

        _joinMidGameToProcessPlayers.Clear();
    }

    /// <summary>
    /// Removes the bot from both seat lists; its lookup entries and any score stay.
    /// </summary>
    private void RemoveRiffBotAsPlayer()
    {
        _riffBotPlaying = false;
        _playerUserIds.Remove("RIFF_BOT");
        _players = _players.Where(x => x.playerId != "RIFF_BOT").ToList();
    }

    /// <summary>
    /// Queues a joiner for a seat when the room allows mid-game joins, the id is not seated, and
    /// humans plus queued joiners are below the maximum, with one seat held back when Twitch chat
    /// plays. The Riff Bot is not counted, since it can be removed. Returns true once queued.
    /// </summary>
    private bool CheckAddPlayerMidGame(Photon.Realtime.Player newPlayer)
    {
        if (PhotonNetwork.CurrentRoom == null)
        {
            return false;
        }

        if (!PhotonNetwork.CurrentRoom.CustomProperties.CanJoinMidGame())
        {
            return false;
        }

        var internalId = newPlayer.GetInternalPlayerID();
        if (_playerUserIds.Contains(internalId))
        {
            return false;
        }

        var maxPlayersMinChattersMinRiffBot = RtConstants.MAX_LOCAL_PLAYERS;
        if (_twitchChatPlaying)
        {
            maxPlayersMinChattersMinRiffBot -= 1;
        }

        if (_humanPlayerUserIds.Count + _joinMidGameToProcessPlayers.Count >= maxPlayersMinChattersMinRiffBot)
        {
            return false;
        }

        _joinMidGameToProcessPlayers.Add(newPlayer);

        LocalPlayWebGameManager.RaiseEvent(
            LocalPlayWebGameManager.LocalPlayEventType.PlayerQueuedForMidGameAdd,
            new Dictionary<string, string>() {{"playerID", internalId}});
        return true;
    }

    /// <summary>
    /// Host only, in a visible room: players absent at the start of the last input period are no
    /// longer waited for in later periods until they reconnect.
    /// </summary>
    public void UpdateMissedEntireInputPeriodPlayerIds()
    {
        if (IsRemoteClient())
        {
            return;
        }

        if (PhotonNetwork.CurrentRoom == null)
        {
            return;
        }

        if (!PhotonNetwork.CurrentRoom.IsVisible)
        {
            return;
        }

        _missedEntireInputPeriodDoNotWaitPlayerIds.AddRange(_disconnectedAtStartOfInputPlayerIds);
    }

    /// <summary>
    /// Handles every joining Photon player. A returning human is cleared from the missed lists and
    /// waited on again if still expected. Then a seat is tried. An unseated joiner becomes audience
    /// if allowed; otherwise it is kicked for a full audience, an earlier kick, a duplicate
    /// audience id, Twitch mode or audience being off. A second session with the same id is also
    /// kicked, except after the audience branches return.
    /// </summary>
    public void CheckAddAudienceMember(Photon.Realtime.Player newPlayer, bool checkAddMidGame = true)
    {
        string userId = newPlayer.GetInternalPlayerID();

        if (_humanPlayerUserIds.Contains(userId))
        {
            _disconnectedAtStartOfInputPlayerIds.Remove(userId);
            _missedEntireInputPeriodDoNotWaitPlayerIds.Remove(userId);
            if (_waitingForInputPlayerIds.Contains(userId) &&
                !_waitingForInputPlayerIdsAdjustedForMissing.Contains(userId))
            {
                _waitingForInputPlayerIdsAdjustedForMissing.Add(userId);
            }
        }

        if (checkAddMidGame && CheckAddPlayerMidGame(newPlayer))
        {
            return;
        }

        if (!_playerUserIds.Contains(userId))
        {
            //non-match-making player has joined
            SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
            if (settings.ShouldAllowAudiencePlayers() && !SkipScoreAndVoting())
            {
                if (_audienceUserIds.Count >= RtConstants.MAX_AUDIENCE)
                {
                    LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.AudienceFullKickUser,
                        userId);
                    return;
                }

                if (_kickedAudienceIds.Contains(userId))
                {
                    PunCallbackSingleton<LocalPlayWebGameManager>.Instance.RaiseKickNonVotingAudienceMember(userId);
                    return;
                }

                if (_audienceUserIds.Contains(userId))
                {
                    LocalPlayWebGameManager.RaiseEvent(
                        LocalPlayWebGameManager.LocalPlayEventType.AlreadyJoinedFromBrowserKickPlayer,
                        newPlayer.ActorNumber);
                    return;
                }

                LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.PlayerAddedToAudience,
                    new Dictionary<string, string>() {{"playerID", userId}});
                _audienceUserIds.Add(userId);
                _lifetimeAudienceIds.Add(userId);

                if (_waitOnNewAudience)
                {
                    _waitingForInputPlayerIds.Add(userId);
                }

                GameBehaviorLogger.Instance.AudienceCountChanged(_audienceUserIds.Count, _lifetimeAudienceIds.Count);

                UpdateWebsiteLabel();
                return;
            }
            else if (!SkipScoreAndVoting() && settings.TwitchIntegrationSetup())
            {
                PunCallbackSingleton<LocalPlayWebGameManager>.Instance.RaiseKickAudienceTwitchIntegrationEnabled(
                    newPlayer);
                return;
            }
            else
            {
                PunCallbackSingleton<LocalPlayWebGameManager>.Instance.RaiseAudienceNotEnabledKickUser(newPlayer);
            }
        }

        foreach (var actorNumber in PhotonNetwork.CurrentRoom.Players.Keys)
        {
            var player = PhotonNetwork.CurrentRoom.Players[actorNumber];
            if (player.ActorNumber != newPlayer.ActorNumber && player.GetInternalPlayerID() == userId)
            {
                LocalPlayWebGameManager.RaiseEvent(
                    LocalPlayWebGameManager.LocalPlayEventType.AlreadyJoinedFromBrowserKickPlayer,
                    newPlayer.ActorNumber,
                    newPlayer.GetTargetedEventOptions());
                break;
            }
        }
    }

    /// <summary>
    /// Removes a pending seat request and any audience membership; the lifetime audience keeps the
    /// id for logging.
    /// </summary>
    public void CheckRemoveAudienceMember(Photon.Realtime.Player player)
    {
        var userId = player.GetInternalPlayerID();
        _joinMidGameToProcessPlayers.Remove(player);
        if (_audienceUserIds.Contains(userId))
        {
            _audienceUserIds.Remove(userId);
            StopWaitingForPlayerInput(userId);
            UpdateWebsiteLabel();
        }
    }

    /// <summary>
    /// Bans first, so deduplication skips the player's dubs, then unseats the id. The
    /// PlayerAndColor entry stays in _players marked inactive so a joiner can reuse it, and the
    /// score remains. Returns whether the id had been seated.
    /// </summary>
    public bool KickPlayer(string playerId)
    {
        var isNewPlayer = _playerUserIds.Contains(playerId);
        BanPlayer(playerId);

        _audienceUserIds.Remove(playerId);
        StopWaitingForPlayerInput(playerId);
        _playerUserIds.Remove(playerId);
        _humanPlayerUserIds.Remove(playerId);
        if (_playerColorLookup.ContainsKey(playerId))
        {
            _playerColorLookup[playerId].isActive = false;
        }

        if (_currentRoundDubs.ContainsKey(playerId))
        {
            _currentRoundDubs.Remove(playerId);
        }

        if (isNewPlayer)
        {
            StoreAvailableMatchmakingSpots();
        }

        return isNewPlayer;
    }

    public void BanPlayer(string playerId)
    {
        if (!_bannedPlayerIds.Contains(playerId))
        {
            _bannedPlayerIds.Add(playerId);
        }
    }

    /// <summary>
    /// Static, so kicked remote clients stay banned across games in this process.
    /// </summary>
    public static HashSet<string> BANNED_REMOTE_CLIENT_IDS = new HashSet<string>();

    /// <summary>
    /// Host only, while connected; ids not on the streaming list are ignored.
    /// </summary>
    public void KickStreamingClientUser(Photon.Realtime.Player player)
    {
        if (!PhotonNetwork.IsConnected)
        {
            return;
        }

        if (PhotonNetwork.CurrentRoom == null)
        {
            return;
        }

        if (IsRemoteClient())
        {
            return;
        }

        var id = player.GetInternalPlayerID();
        if (!_streamingClientUserIds.Contains(id))
        {
            return;
        }

        BANNED_REMOTE_CLIENT_IDS.Add(id);
        var hostType = StreamingClientEventType.KickStreamingClientUser;
        var sendEvent = new StreamingClientKickClientEvent()
            {playerId = id, kickType = StreamingClientKickClientType.KickedByHost};

        new StreamingClientEvent(hostType, sendEvent).RaiseEvent();
    }

    public List<string> GetBannedPlayers()
    {
        return _bannedPlayerIds;
    }

    /// <summary>
    /// A banned id that reappears is run through KickPlayer again.
    /// </summary>
    public bool CheckNewPlayerWasPreviouslyKicked(string playerId)
    {
        if (_bannedPlayerIds.Contains(playerId))
        {
            KickPlayer(playerId);
            return true;
        }

        return false;
    }

    public List<string> GetAudienceUserIds()
    {
        // Returns a copy, unlike most getters here, which return live lists.
        return new List<string>(_audienceUserIds);
    }

    public bool HasMaxStreamingClientUsers()
    {
        return GetStreamingClientUserIds().Count >= RtConstants.MAX_STREAMING_USERS;
    }

    /// <summary>
    /// Counts Unity-app players in the room that are not the server; the result can go negative.
    /// </summary>
    public int GetAvailableStreamingClientSlots()
    {
        var remoteClients = PhotonNetwork.CurrentRoom.Players.Values.Count(x => x.IsUnityAppPlayer() && !x.IsServer());
        return RtConstants.MAX_STREAMING_USERS - remoteClients;
    }

    public void SetStreamingClientUsers(string[] ids)
    {
        _streamingClientUserIds = new List<string>(ids);
    }

    public int GetStreamingClientUserCount()
    {
        return _streamingClientUserIds.Count;
    }

    public bool HasStreamingClientUsers()
    {
        return _streamingClientUserIds.Count > 0;
    }

    public List<string> GetStreamingClientUserIds()
    {
        return _streamingClientUserIds;
    }

    private bool _remoteClientConfirmedByHost;

    public void SetRemoteClientConfirmed()
    {
        _remoteClientConfirmedByHost = true;
    }

    /// <summary>
    /// The host with streaming clients follows the remote-play setting; a remote client answers
    /// true once the host has confirmed it; otherwise false.
    /// </summary>
    public bool NeedUpdatePsPlusStatus()
    {
        if (IsHostWithStreamingClients())
        {
            return SaveDataManager.Instance.GetGameSettings().AllowRemotePlay();
        }

        return IsRemoteClient() && _remoteClientConfirmedByHost;
    }

    public bool IsHostWithStreamingClients()
    {
        return IsHost() && HasStreamingClientUsers();
    }

    public bool IsHostWithNoStreamingClients()
    {
        return IsHost() && !HasStreamingClientUsers();
    }

    public bool HasSyncingClientUserIds()
    {
        return _syncingClientUserIds.Count() > 0;
    }

    public void AddSyncingClientUserId(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        _syncingClientUserIds.Add(id);
    }

    public void InitWaitingOnStreamingClientUsers()
    {
        _waitingOnStreamingClientUserIds = new List<string>(_streamingClientUserIds);
    }

    /// <summary>
    /// Every client updates the UI and its list. Only the host logs the platform, republishes spots
    /// and client ids, and marks the client as syncing when asked.
    /// </summary>
    public void StreamingClientUserJoined(Photon.Realtime.Player player, bool waitingToSync)
    {
        var id = player.GetInternalPlayerID();
        var platformId = player.GetPlatformId();
        Singleton<RemoteViewerInfoUi>.Instance.RemotePlayerJoined(player);
        _streamingClientUserIds.Add(id);
        if (IsRemoteClient())
        {
            return;
        }

        GameBehaviorLogger.Instance.SetRemoteClientCount(_streamingClientUserIds.Count);
        GameBehaviorLogger.Instance.SetRemotePlatformConnected(platformId);
        _remotePlayPlatforms.Add(platformId);

        StoreAvailableMatchmakingSpots();
        StoreRemoteClientUserIds();

        if (waitingToSync)
        {
            AddSyncingClientUserId(id);
        }
    }

    private HashSet<string> _remotePlayPlatforms = new HashSet<string>();

    public HashSet<string> GetRemotePlayPlatforms()
    {
        return _remotePlayPlatforms;
    }

    /// <summary>
    /// The UI is told only if the id was listed. The host also stops waiting on the client and
    /// republishes the room data.
    /// </summary>
    public void StreamingClientUserLeft(Photon.Realtime.Player player)
    {
        var id = player.GetInternalPlayerID();
        var wasClientUser = _streamingClientUserIds.Contains(id);
        _streamingClientUserIds.Remove(id);
        if (wasClientUser)
        {
            Singleton<RemoteViewerInfoUi>.Instance.RemotePlayerLeft(player);
        }

        if (IsRemoteClient())
        {
            return;
        }

        _waitingOnStreamingClientUserIds.Remove(id);
        RemoveSyncingClientUserId(id);

        StoreAvailableMatchmakingSpots();
        StoreRemoteClientUserIds();
    }

    public void StreamingClientUserSync(string playerID)
    {
        _waitingOnStreamingClientUserIds.Remove(playerID);
    }

    public bool IsWaitingForStreaminClientUsers()
    {
        return _waitingOnStreamingClientUserIds.Count > 0;
    }

    public void RemoveSyncingClientUserId(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        _syncingClientUserIds.Remove(id);
    }

    public void SetCurrentRound(int count)
    {
        _currentRound = count;
    }

    /// <summary>
    /// Adopts the given list itself. Only active entries are seated, and humans exclude the bot and
    /// Twitch seats. Remote clients then rebuild their audience from the room.
    /// </summary>
    public void SetPlayersAndColors(List<PlayerAndColor> players)
    {
        _playerUserIds.Clear();
        _humanPlayerUserIds.Clear();
        _players = players;
        for (int i = 0; i < _players.Count; i++)
        {
            var player = _players[i];
            _playerNicknameLookup[player.playerId] = player.name;
            _playerColorLookup[player.playerId] = player;
            if (player.isActive)
            {
                _playerUserIds.Add(player.playerId);
                if (player.playerId != "RIFF_BOT" && player.playerId != "TWITCH_CHAT")
                {
                    _humanPlayerUserIds.Add(player.playerId);
                }
            }
        }

        StoreAvailableMatchmakingSpots();

        if (IsRemoteClient())
        {
            RemoteClientInitAudienceUserIds();
        }
    }

    /// <summary>
    /// Audience means browser players who are not moderators, not seated and not banned.
    /// </summary>
    public void RemoteClientInitAudienceUserIds()
    {
        _audienceUserIds.Clear();
        foreach (var photonPlayer in PhotonNetwork.CurrentRoom.Players.Values)
        {
            if (photonPlayer.IsUnityAppPlayer() || photonPlayer.IsModerator())
            {
                continue;
            }

            var playerId = photonPlayer.GetInternalPlayerID();
            if (!_playerUserIds.Contains(playerId) && !_bannedPlayerIds.Contains(playerId))
            {
                _audienceUserIds.Add(playerId);
            }
        }
    }

    public bool HasTwitchAudience()
    {
        return IsHost() && SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup();
    }

    /// <summary>
    /// Needs a helper and at least one refresh left; each use deducts one refresh and unlocks the
    /// achievement with true, unlike the other unlocks here.
    /// </summary>
    public void RefreshPlayersHand(string playerID)
    {
        if (_pickARiffHelper == null)
        {
            return;
        }

        if (!_remainingRefreshPickARiffHandCount.ContainsKey(playerID) ||
            _remainingRefreshPickARiffHandCount[playerID] <= 0)
        {
            return;
        }

        _pickARiffHelper.RefreshPlayerHand(playerID);
        _remainingRefreshPickARiffHandCount[playerID] -= 1;
        AchievementManager.UnlockAchievement(Achievement.NEW_PICK_A_RIFF_HAND, true);
    }

    /// <summary>
    /// Only one moderator is allowed; the same user logging in again is accepted and replaces the
    /// stored Player, while anyone else gets ModExists.
    /// </summary>
    public void CheckAddModerator(Photon.Realtime.Player player)
    {
        if (_moderator != null && _moderator.GetInternalPlayerID() != player.GetInternalPlayerID())
        {
            var hostType = ModerationEventType.ModExists;
            var sendEvent = new ModerationPlayerEvent() {playerId = player.GetInternalPlayerID()};

            new ModerationEvent(hostType, sendEvent).RaiseEvent();
            return;
        }

        _moderator = player;

        new ModerationEvent(ModerationEventType.ValidLogin,
            new ModerationPlayerEvent() {playerId = player.GetInternalPlayerID()}).RaiseEvent();
    }

    public void CheckRemoveModerator(Photon.Realtime.Player player)
    {
        if (IsModerator(player))
        {
            _moderator = null;
        }
    }

    private bool IsModerator(Photon.Realtime.Player player)
    {
        return _moderator != null && _moderator.GetInternalPlayerID() == player.GetInternalPlayerID();
    }

    public bool IsBeingModerated()
    {
        return HasModerator();
    }

    public bool HasModerator()
    {
        return _moderator != null;
    }

    public bool WaitingForModeration()
    {
        return IsBeingModerated() && _waitingModerationPlayerIds.Count > 0;
    }

    /// <summary>
    /// Remote clients only. A missing property keeps the current list; otherwise the list is
    /// replaced from the JSON array.
    /// </summary>
    public void LoadRejectedSubmissionIdsFromRoom()
    {
        if (_isHost)
        {
            return;
        }

        var rejectedIds = (string) PhotonNetwork.CurrentRoom.CustomProperties.Get("rejected_submission_ids", null);
        if (rejectedIds == null)
        {
            return;
        }

        _moderatorRejectedSubmissionIds = new List<string>(JsonHelper.FromJson<string>(rejectedIds));
    }

    /// <summary>
    /// Rejections are recorded, and in both outcomes the player leaves the moderation queue.
    /// </summary>
    public void HandleModerationApprovalEvent(
        ModerationApprovalEvent approvalEvent)
    {
        if (approvalEvent.rejected)
        {
            ModeratorRejectedRiff(approvalEvent.id);
        }

        _waitingModerationPlayerIds.Remove(approvalEvent.playerID);
    }

    /// <summary>
    /// Streaming clients are told about the rejection, and the host persists the full list so late
    /// readers can reload it.
    /// </summary>
    public void ModeratorRejectedRiff(string id)
    {
        _moderatorRejectedSubmissionIds.Add(id);

        if (IsHostWithStreamingClients())
        {
            var hostType = StreamingClientEventType.RiffRejected;
            var sendEvent = new RiffRejectedEvent() {id = id};

            new StreamingClientEvent(hostType, sendEvent).RaiseEvent();
        }

        if (IsHost())
        {
            StoreRejectedSubmissionIds();
        }
    }

    private void StoreRejectedSubmissionIds()
    {
        if (!_isHost)
        {
            return;
        }

        var mngr = PunCallbackSingleton<LocalPlayWebGameManager>.Instance;
        mngr.SetRoomProperty("rejected_submission_ids", JsonHelper.ToJson(_moderatorRejectedSubmissionIds.ToArray()));
    }

    /// <summary>
    /// A remote client joining a rematch starts at round 1 because it never runs
    /// NextRoundIsGameComplete for the earlier game.
    /// </summary>
    public void SetRemoteClientWithSamePlayers()
    {
        _remoteClientSamePlayers = true;
        _currentRound = 1;
    }

    public bool AllowRiffForMeInWriteARiff()
    {
        return _gameMode == GameMode.EnterRiff
               && SaveDataManager.Instance.GetGameSettings().allowRiffForMe &&
               DubForMeManager.Instance.HasDubForMeData();
    }

    public static string REMOTE_PLAYER_ID = null;
    public static GameDataHelper Instance = null;
    public static GameMode CURRENT_GAME_MODE = GameMode.PickARiff;
    /// <summary>
    /// Six colors, shuffled in place by SetPlayers. The Riff Bot's placeholder is the last entry,
    /// and mid-game joiners draw from unused ones.
    /// </summary>
    public static Color[] playerColorsOptions = new Color[]
    {
        new Color(4f / 255, 139f / 255, 168f / 255, 1),
        new Color(4f / 255, 167f / 255, 119f / 255),
        new Color(228f / 255, 87f / 255, 46f / 255),
        new Color(124f / 255, 180f / 255, 184f / 255, 1),
        new Color(239f / 255, 121f / 255, 138f / 255, 1),
        new Color(125f / 255, 133f / 255, 112f / 255, 1),
    };

    public static Color audienceColor = new Color(45f / 255, 48f / 255, 71f / 255, 1);
    private static PlayerAndColor defaultPlayerAndColor = new PlayerAndColor("", "", audienceColor);

    /// <summary>
    /// DetermineMinClipPatchVersion only lowers this value and never raises it.
    /// </summary>
    private int _minClipPatchVersion = 8;

    private List<Achievement> _endOfGameRemoteClientAchievements = new List<Achievement>();

    public void DetermineMinClipPatchVersion()
    {
        // Minimum over Unity-app players only; browser players do not affect the clip version.
        var min = PhotonNetwork.CurrentRoom.Players.Values.Where(x => x.IsUnityAppPlayer())
            .Min(x => x.GetClipPatchVersion());
        if (min < _minClipPatchVersion)
        {
            _minClipPatchVersion = min;
        }
    }

    public int GetMinClipPatchVersion()
    {
        return _minClipPatchVersion;
    }

    /// <summary>
    /// Chat gets a seat only on the host in Pick-a-Riff with both the chat-play option and Twitch
    /// integration set up.
    /// </summary>
    public bool CanTwitchPlay()
    {
        if (IsRemoteClient())
        {
            return false;
        }

        if (GetGameMode() != GameMode.PickARiff)
        {
            return false;
        }

        if (!SaveDataManager.Instance.GetGameSettings().twitchPlaysPAR)
        {
            return false;
        }

        return SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup();
    }

    public bool TwitchVoteForClipEnabled()
    {
        if (IsRemoteClient())
        {
            return false;
        }

        // Clip voting is off whenever chat plays a seat, so the two Twitch features never run
        // together.
        if (CanTwitchPlay())
        {
            return false;
        }

        var settings = SaveDataManager.Instance.GetGameSettings();
        if (!settings.twitchSelectsNextClip)
        {
            return false;
        }

        return settings.TwitchIntegrationSetup();
    }

    public bool CanTwitchSelectNextClip()
    {
        if (!TwitchVoteForClipEnabled())
        {
            return false;
        }

        // There is no next clip to choose in the last round.
        if (IsLastRound())
        {
            return false;
        }

        return PunCallbackSingleton<LocalPlayWebGameManager>.Instance.GetVideoClipFinder().HasTwitchVoteClips();
    }

    public void CouldNotFindRoomToJoin()
    {
        _isHost = true;
    }

    /// <summary>
    /// Returns the smaller of the free streaming slots and the free local seats, with the bot not
    /// taking a seat. Example: 2 free streaming slots and 3 free seats give 2.
    /// </summary>
    public int GetAvailableMatchmakingSpots()
    {
        var totalPlayerSpots = RtConstants.MAX_STREAMING_USERS - _streamingClientUserIds.Count;
        var matchmakingSpots = RtConstants.MAX_LOCAL_PLAYERS -
                               PunCallbackSingleton<LocalPlayWebGameManager>.Instance.GetPlayerIds()
                                   .Count(x => x != "RIFF_BOT");

        if (matchmakingSpots < totalPlayerSpots)
        {
            return matchmakingSpots;
        }

        return totalPlayerSpots;
    }

    public void StoreAvailableMatchmakingSpots(int? availablePlayerSpots = null)
    {
        if (IsRemoteClient())
        {
            return;
        }

        // Host only; the count is recomputed here rather than taken from the argument.
        var spots = GetAvailableMatchmakingSpots();
        Utils.SetRoomProperty("ams", spots);
    }

    public void StoreRemoteClientUserIds()
    {
        if (IsRemoteClient())
        {
            return;
        }

        // Publishes the current streaming client ids so remote clients can read them.
        Utils.SetRoomProperty("rcui", _streamingClientUserIds.ToArray());
    }
}
