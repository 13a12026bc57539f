/*
 * Deals hands of pick-a-riff text options to players and tracks which options have been seen, so
 * repeats come as late as possible. The constructor builds a deck from every option path. It
 * leaves out options in the saved recently-used list and puts never-dealt options ahead of
 * lifetime-dealt ones. TopOffPlayer fills each hand to PICK_A_RIFF_HAND_SIZE by drawing through
 * GetRandomPickARiff, which loads each riff's subtitle on its first draw and rebuilds the deck
 * once it runs out. RiffWasUsed records a round's submission, RefillPlayersHands replaces it, and
 * the in-hand and per-game sets set the order of a rebuilt deck.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class PickARiffHelper {
    /// <summary>
    /// Every option loaded at construction, including recently used ones; a rebuilt deck is copied
    /// from this list.
    /// </summary>
    private List<PickARiffData> _riffData        = new();
    /// <summary>
    /// The deck: riffs are drawn from index 0 and removed, so the order here is the dealing order.
    /// </summary>
    private List<PickARiffData> _remainingRiffs  = new();
    /// <summary>
    /// Maps each GUID id to its data; the ids are made fresh in the constructor, so they mean
    /// nothing to another instance.
    /// </summary>
    private Dictionary<string, PickARiffData> _riffDataIdLookup =
        new();

    // Playerid -> rifs assigned to him/her.
    private Dictionary<string, List<string>> _playerAssignedData =
        new();
    /// <summary>
    /// Ids held by any player right now; a rebuilt deck puts these last.
    /// </summary>
    private HashSet<string> _riffsInHands = new();
    /// <summary>
    /// Ids a player submitted this game; the second sort key when the deck is rebuilt.
    /// </summary>
    private HashSet<string> _riffsUsedThisGame = new();
    /// <summary>
    /// Ids dealt at any point this game; the third sort key when the deck is rebuilt.
    /// </summary>
    private HashSet<string> _riffsDealtThisGame = new();
    /// <summary>
    /// Player id to the riff id that player submitted this round, at most one per player; a later
    /// RiffWasUsed overwrites the earlier one.
    /// </summary>
    private Dictionary<string, string> _roundSubmittedRiffs = new();

    /// <summary>
    /// One option. subtitleText and audioFilePath stay empty until its first draw, playerId is the
    /// player it was last dealt to, and twitchVoteId is set only when building the Twitch chat
    /// hand.
    /// </summary>
    public class PickARiffData {
        public string id;
        public string playerId;
        public string audioFilePath;
        public string textFilePath;
        public string subtitleText;
        public string twitchVoteId;
    }

    public PickARiffHelper() {
        // Must run first, because the loop below reads both saved lists.
        CheckRecentlyUsedNull();
        var files = Utils.GetPickARiffOptionsFromStreamingAssets();
        List<PickARiffData> allPlayers = new();
        List<PickARiffData> limitedFiles = new();

        for (var i = 0; i < files.Count; i++) {
            var option = files[i];
            var data = new PickARiffData {
                id = System.Guid.NewGuid().ToString(),
                textFilePath = option
            };
            _riffDataIdLookup[data.id] = data;
            _riffData.Add(data);

            // Recently used options stay in _riffData but not in this deck, so they return only
            // when the deck is rebuilt.
            if (!SaveDataManager.Instance.GetSaveData()
                    .recentlyUsedPickARiff.Contains(option)) {
                if (SaveDataManager.Instance.GetSaveData()
                        .lifeTimePickARiff.Contains(option)) {
                    limitedFiles.Add(data);
                }
                else {
                    allPlayers.Add(data);
                }
            }
        }

        limitedFiles.Shuffle();
        allPlayers.Shuffle();
        // Put riffs never dealt before first, then previously dealt ones.
        _remainingRiffs = new List<PickARiffData>();
        // Example: options A, B and C, with A recently used and only B in the lifetime list, give
        // a deck of [C, B].
        _remainingRiffs.AddRange(allPlayers);
        _remainingRiffs.AddRange(limitedFiles);
    }

    /// <summary>
    /// Empties the hands and the deck, so the next draw rebuilds the deck from every option. The
    /// used and dealt sets are not cleared here, so that rebuild still orders riffs seen earlier
    /// toward the end.
    /// </summary>
    public void ResetNewGameSamePlayers() {
        _riffsInHands.Clear();
        _remainingRiffs.Clear();
        _playerAssignedData.Clear();
        Utils.SetRoomProperty("pick_a_riff_hands", null);
    }

    /// <summary>
    /// Creates a missing recently-used list first, so that a missing lifetime list can be seeded
    /// with a copy of it.
    /// </summary>
    private void CheckRecentlyUsedNull() {
        if (SaveDataManager.Instance.GetSaveData()
                .recentlyUsedPickARiff == null) {
            SaveDataManager.Instance.GetSaveData().recentlyUsedPickARiff =
                new List<string>();
        }

        if (SaveDataManager.Instance.GetSaveData().lifeTimePickARiff ==
            null) {
            SaveDataManager.Instance.GetSaveData().lifeTimePickARiff =
                new List<string>(SaveDataManager.Instance.GetSaveData()
                    .recentlyUsedPickARiff);
        }
    }

    /// <summary>
    /// Returns null for an unknown id instead of throwing.
    /// </summary>
    public PickARiffData GetRiffData(string id) {
        if (_riffDataIdLookup.ContainsKey(id)) {
            return _riffDataIdLookup[id];
        }

        return null;
    }

    /// <summary>
    /// The clear must follow the top-offs, because TopOffPlayer reads _roundSubmittedRiffs to find
    /// the card to replace. The save is needed because dealing appends to the saved lists.
    /// </summary>
    public void RefillPlayersHands(List<string> playerIds) {
        for (var i = 0; i < playerIds.Count; i++) {
            TopOffPlayer(playerIds[i]);
        }

        _roundSubmittedRiffs.Clear();
        SaveDataManager.Instance.Save();
    }

    /// <summary>
    /// Copies the ids before clearing the list, then frees them from _riffsInHands. The player
    /// keeps an empty list, and an unknown player is a no-op.
    /// </summary>
    private void ClearPlayerHand(string playerId) {
        List<string> keys = new();

        if (_playerAssignedData.ContainsKey(playerId)) {
            keys.AddRange(_playerAssignedData[playerId]);
            _playerAssignedData[playerId].Clear();
        }

        foreach (var key in keys) {
            _riffsInHands.Remove(key);
        }
    }

    /// <summary>
    /// Deals a full new hand; the discarded riffs are freed but not marked as used.
    /// </summary>
    public void RefreshPlayerHand(string playerId) {
        ClearPlayerHand(playerId);
        TopOffPlayer(playerId);
        SaveDataManager.Instance.Save();
    }

    /// <summary>
    /// Repeats the draw until a riff with a non-blank subtitle comes up; a riff that loads blank is
    /// dropped from the deck.
    /// </summary>
    public PickARiffData GetRandomPickARiff() {
        PickARiffData data = null;

        while (data == null ||
               string.IsNullOrWhiteSpace(
                   data.subtitleText)) {
            // Rebuild: a shuffle and then a stable sort where false sorts before true, with a
            // random key among ties. Example: X in a hand, Y submitted, Z dealt and W fresh give
            // W, Z, Y, X. The recently-used list is emptied because every option is back in play.
            if (_remainingRiffs.Count == 0) {
                _remainingRiffs = new List<PickARiffData>(_riffData);
                _remainingRiffs.Shuffle();
                _remainingRiffs = _remainingRiffs.OrderBy(
                        x => _riffsInHands.Contains(x.id))
                    .ThenBy(x => _riffsUsedThisGame.Contains(x.id))
                    .ThenBy(x => _riffsDealtThisGame.Contains(x.id))
                    .ThenBy(x => Random.Range(0, 1000)).ToList();

                SaveDataManager.Instance.GetSaveData()
                    .recentlyUsedPickARiff.Clear();
            }

            data = _remainingRiffs[0];
            _remainingRiffs.RemoveAt(0);

            if (string.IsNullOrWhiteSpace(data.subtitleText)) {
                data.subtitleText =
                    Utils.GetSubtitlesForPickARiffTextFile(
                        data.textFilePath);

                // Example: a 200-character text keeps its first 150 characters.
                if (data.subtitleText is {Length: > RtConstants.MAX_DUB_LENGTH_CHARACTERS}) {
                    data.subtitleText =
                        data.subtitleText.Substring(0, RtConstants.MAX_DUB_LENGTH_CHARACTERS);
                }

                data.audioFilePath =
                    Utils.GetPickARiffAudioPath(data.textFilePath);
            }
        }

        return data;
    }

    /// <summary>
    /// Fills one hand to PICK_A_RIFF_HAND_SIZE; returns early when there are no options at all, and
    /// the riff bot never gets a hand.
    /// </summary>
    private void TopOffPlayer(string playerId) {
        if (_riffData == null || _riffData.Count == 0) {
            return;
        }

        if (playerId == RtConstants.RIFF_BOT_PLAYER_ID) {
            return;
        }

        // Twitch chat gets a whole new hand each round; other players get one only when the game
        // setting asks for it.
        var refreshHand =
            playerId == RtConstants.TWITCH_CHAT_PLAYER_ID ||
            SaveDataManager.Instance.GetGameSettings()
                .refreshHandEachRound;

        if (!_playerAssignedData.ContainsKey(playerId)) {
            _playerAssignedData[playerId] = new List<string>();
        }

        if (refreshHand) {
            ClearPlayerHand(playerId);
        }
        else {
            // Only deal a new card, if we used one. Take old data.
            if (_roundSubmittedRiffs.ContainsKey(playerId)) {
                // Example: a six-card hand with one submission drops to five and then draws one
                // card.
                var key = _roundSubmittedRiffs[playerId];
                _riffsInHands.Remove(key);
                _playerAssignedData[playerId].Remove(key);
                _riffsUsedThisGame.Add(key);
            }
        }

        while (_playerAssignedData[playerId].Count <
               RtConstants.PICK_A_RIFF_HAND_SIZE) {
            var riff = GetRandomPickARiff();
            // The data object is shared, so this overwrites any earlier owner.
            riff.playerId = playerId;
            _playerAssignedData[playerId].Add(riff.id);
            // Mark this riff as not ok to deal again this round.
            _riffsInHands.Add(riff.id);
            _riffsDealtThisGame.Add(riff.id);

            // Appended by text path with no duplicate check.
            SaveDataManager.Instance.GetSaveData()
                .recentlyUsedPickARiff.Add(riff.textFilePath);
            SaveDataManager.Instance.GetSaveData()
                .lifeTimePickARiff.Add(riff.textFilePath);
        }
    }

    /// <summary>
    /// Returns null if Twitch chat has no hand. Vote ids "1", "2" and so on follow hand order and
    /// are written onto the shared riff objects.
    /// </summary>
    public List<PickARiffData> GetTwitchChatHand() {
        if (!_playerAssignedData.ContainsKey(
                RtConstants.TWITCH_CHAT_PLAYER_ID)) {
            return null;
        }

        var hand = new List<PickARiffData>();
        var voteId = 1;

        foreach (var id in _playerAssignedData[
                     RtConstants.TWITCH_CHAT_PLAYER_ID]) {
            var riff = _riffDataIdLookup[id];
            riff.twitchVoteId = "" + voteId;
            voteId++;
            hand.Add(riff);
        }

        return hand;
    }

    /// <summary>
    /// Builds player id to (riff id to subtitle) for every player with a list; a cleared hand gives
    /// an empty inner map.
    /// </summary>
    public Dictionary<string, Dictionary<string, string>>
        GetPlayerHandJsonData() {
        var info =
            new Dictionary<string, Dictionary<string, string>>();

        foreach (var playerId in _playerAssignedData.Keys) {
            if (!info.ContainsKey(playerId)) {
                info[playerId] =
                    new Dictionary<string, string>();
            }

            foreach (var id in _playerAssignedData[playerId]) {
                var data = _riffDataIdLookup[id];
                info[playerId][data.id] = data.subtitleText;
            }
        }

        return info;
    }

    /// <summary>
    /// Only records the choice; the card leaves the hand at the next top-off.
    /// </summary>
    public void RiffWasUsed(string playerId, string riffID) {
        _roundSubmittedRiffs[playerId] = riffID;
    }
}
