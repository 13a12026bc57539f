/*
 * Runs one online dubbing game over Photon: wait for players, hand out clips to dub, vote on each
 * clip's dubs, show scores, then leave the room. The master client plans the round and moves it
 * on, sending each step as an RPC to the others and then running the same RPC locally. Every
 * client rebuilds the same dub list, vote table and score totals from those RPCs. Update polls
 * only the waiting, dubbing and voting states. The result and score screens are moved on by
 * master-side coroutines. The master also copies the state into a room property.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Player = Photon.Realtime.Player;

public class GameManagerOld : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// One round: the first end-of-round display counts as end of game, since StartGameRPC has
    /// already raised _currentRound to 1.
    /// </summary>
    private const int TOTAL_ROUNDS = 1;

    public static bool SKIP_VIDEO_MODE;
    public static GameManagerOld INSTANCE;
    
    /// <summary>
    /// Room custom-property key; SetState stores the state under it as a byte, and Awake casts it
    /// back.
    /// </summary>
    private const string STATE_PROPERTY = "state";
    private GameState _state;

    [SerializeField] private WaitingForPlayersUi _waitingForPlayersUi;
    [SerializeField] private DubVideoUi _dubVideoUi;
    [SerializeField] private TMP_Text _waitingForDubPlayerList;
    [SerializeField] private VoteOnDubsUi _voteOnDubsUi;
    /// <summary>
    /// Dubs from all players this round, each tagged with a GUID that is the same on every client.
    /// </summary>
    private List<SubmittedDubOld> _submittedDubs = new List<SubmittedDubOld>();
    private List<DubCommand> _currentCommands;
    private bool _submittedAllDubs;

    /// <summary>
    /// Clips still to vote on. Only the master fills it, because SetupNextRound returns early on
    /// other clients.
    /// </summary>
    private List<string> _currentRoundClips = new List<string>();
    /// <summary>
    /// Player list captured when the round starts; vote and score lookups use this list, not the
    /// live one.
    /// </summary>
    private Player[] _players;
    
    /// <summary>
    /// Voter userId to the userId of the dub author they picked; cleared for each clip.
    /// </summary>
    private Dictionary<string, string> _currentClipVoting = new Dictionary<string, string>();
    /// <summary>
    /// Votes received per author, summed over the whole game.
    /// </summary>
    private Dictionary<string, int> _totalScore = new Dictionary<string, int>();
    private List<SubmittedDubOld> _currentClipVotingDubs;
    /// <summary>
    /// Players still expected to vote on the current clip, keyed by userId.
    /// </summary>
    private Dictionary<string, Player> _waitingForVotePlayers = new Dictionary<string, Player>();

    private int _currentRound = 0;
    
    private enum GameState
    {
        WaitingForPlayers,
        UsersSubmittingDubs,
        VotingOnDubs,
        DisplayVotingResults,
        DisplayEndOfRoundScores,
    }

    void Awake()
    {
        INSTANCE = this;
        
        
        // A client that joins mid-game takes the state the master published; without the key it
        // stays on WaitingForPlayers, the enum's zero value.
        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(STATE_PROPERTY))
            _state = (GameState) (byte) PhotonNetwork.CurrentRoom.CustomProperties[STATE_PROPERTY];
        _waitingForDubPlayerList.text = "";
    }

    void OnDestroy()
    {
        // Only clears the static if it still points here, so a newer instance that already
        // registered isn't lost.
        if (this == INSTANCE)
            INSTANCE = null;
    }

    void Start()
    {
        _dubVideoUi.gameObject.SetActive(false);
        _waitingForPlayersUi.gameObject.SetActive(true);
        _voteOnDubsUi.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // DisplayVotingResults and DisplayEndOfRoundScores are not polled; the master's WaitFor
        // coroutines move on from them.
        switch (_state)
        {
            case GameState.WaitingForPlayers:
                UpdateWaitingForPlayers();
                break;
            case GameState.UsersSubmittingDubs:
                UpdateUserSubmittingDubs();
                break;
            case GameState.VotingOnDubs:
                UpdateVotingOnDubs();
                break;
        }
    }

    private void SetState(GameState state)
    {
        _state = state;
        // Every client sets its own state, but only the master writes the room property.
        if (!PhotonNetwork.IsMasterClient)
            return;
        
        ExitGames.Client.Photon.Hashtable stateProperties = new ExitGames.Client.Photon.Hashtable();
        stateProperties.Add(STATE_PROPERTY, (byte) _state);
        PhotonNetwork.CurrentRoom.SetCustomProperties(stateProperties);
    }


    private void UpdateUserSubmittingDubs()
    {
        // Waits until the local player has finished dubbing and at least one dub has arrived.
        if(!_submittedAllDubs || _submittedDubs.Count == 0)
            return;
        
        Dictionary<string, int> userDubCount = new Dictionary<string, int>();
        for (int i = 0; i < _submittedDubs.Count; i++)
        {
            SubmittedDubOld dub = _submittedDubs[i];
            if (!userDubCount.ContainsKey(dub.userId))
                userDubCount[dub.userId] = 0;
            userDubCount[dub.userId]++;
        }

        List<Player> waitingOnPlayers = new List<Player>();
        for (int i = 0; i < _players.Length; i++)
        {
            // Each player gets two clips to dub, so anyone with fewer than two received dubs is
            // still being waited on.
            if(!userDubCount.ContainsKey(_players[i].UserId) || userDubCount[_players[i].UserId] < 2)
                waitingOnPlayers.Add(_players[i]);
        }

        if (waitingOnPlayers.Count == 0)
        {
            _waitingForDubPlayerList.text = "";
            // The master's local call to ShowDubsAndVoteRPC switches the state to VotingOnDubs, so
            // this fires once, not every frame.
            if (PhotonNetwork.IsMasterClient)
            {
                SetupVoteOnNextClip();
            }
        }
        else
        {
            _waitingForDubPlayerList.text = "Waiting on Players:\n";
            for (int i = 0; i < waitingOnPlayers.Count; i++)
                _waitingForDubPlayerList.text += waitingOnPlayers[i].NickName + "\n";
        }
    }
    

    private void UpdateWaitingForPlayers()
    {
        // Each clip is dubbed by two different players: alone in the room, the round waits for one to join.
        if (PhotonNetwork.CurrentRoom.PlayerCount < 2)
            return;
        SetupNextRound();
    }

    private void SetupNextRound()
    {
        // Clients call this every frame while waiting, but only the master plans the round and
        // broadcasts it.
        if (!PhotonNetwork.IsMasterClient)
            return;
        
        _currentRoundClips.Clear();
        
        List<string> allCommands = new List<string>();
        int dubsPerPlayer = 2;
        // Two dubs per player and two players per clip gives one clip per player: 3 players, 3
        // clips.
        List<string> randomVideos = Utils.GetRandomVideos(PhotonNetwork.CurrentRoom.PlayerCount * dubsPerPlayer /  2, "VideoClips");
        List<string> playerIds = Utils.GetPhotonPlayerIds();
        List<string> availablePlayers = new List<string>(playerIds);
        

        // A lone leftover player can't be paired within the pool, so they are carried over and the
        // pool is refilled. With A, B, C: clip 1 takes A and B, clip 2 takes the leftover C plus
        // A, clip 3 takes B and C, so each player dubs twice.
        string lastRepeatPlayer = null;
        while (randomVideos.Count > 0)
        {
            if (availablePlayers.Count == 1)
            {
                lastRepeatPlayer = availablePlayers[0];
                availablePlayers.RemoveAt(0);
            }

            if (availablePlayers.Count == 0)
                availablePlayers = new List<string>(playerIds);
            
            int nextVideoIndex = Random.Range(0, randomVideos.Count);
            string nextVideo = randomVideos[nextVideoIndex];
            randomVideos.RemoveAt(nextVideoIndex);
            _currentRoundClips.Add(nextVideo);

            List<string> usersForClip = new List<string>();
            if (lastRepeatPlayer != null)
            {
                usersForClip.Add(lastRepeatPlayer);
                string otherPlayer = lastRepeatPlayer;
                // Picks again until the partner differs from the carried-over player. The refilled
                // pool holds every player, so a different one exists when there are two or more.
                while (otherPlayer == lastRepeatPlayer && availablePlayers.Count > 1)
                    otherPlayer = availablePlayers[Random.Range(0, availablePlayers.Count)];
                availablePlayers.Remove(otherPlayer);
                usersForClip.Add(otherPlayer);
                lastRepeatPlayer = null;
            }
            else
            {
                for (int i = 0; i < dubsPerPlayer; i++)
                {
                    string user = availablePlayers[Random.Range(0, availablePlayers.Count)];
                    availablePlayers.Remove(user);
                    usersForClip.Add(user);
                }
            }

            for (int i = 0; i < usersForClip.Count; i++)
            {
                allCommands.Add(usersForClip[i]+"|"+nextVideo);
            }
        }
        
        // The master's local call uses a message info with itself as sender, so Others plus the
        // local call reach every client once.
        photonView.RPC("StartGameRPC", RpcTarget.Others, new object[] { allCommands.ToArray() });
        StartGameRPC(allCommands.ToArray(), new PhotonMessageInfo(PhotonNetwork.LocalPlayer, 0, this.photonView));
        
    }

    [PunRPC]
    private void StartGameRPC(string[] dubCommands, PhotonMessageInfo info)
    {
        _players = PhotonNetwork.PlayerList;
        _currentRound++;
        SetState(GameState.UsersSubmittingDubs);
        _waitingForPlayersUi.gameObject.SetActive(false);
        // Each command is "userId|clipPath"; only the local player's clips are passed to the
        // dubbing UI.
        _currentCommands = Extensions.ToCommands(dubCommands);

        string userId = PhotonNetwork.LocalPlayer.UserId;
        List<string> movies = new List<string>();
        for (int i = 0; i < _currentCommands.Count; i++)
        {
            if (_currentCommands[i].userId == userId)
                movies.Add(_currentCommands[i].moviePath);
        }
        // Clears last round's dubs before this round's submissions are expected.
        _submittedDubs.Clear();
        _submittedAllDubs = false;
        _dubVideoUi.DubMovies(movies);
    }

    public void SubmittedAllDubs()
    {
        _submittedAllDubs = true;
    }
    
    public void SubmitDub(string movie, string dub, byte[] voiceOver)
    {
        // The GUID lets every client match the same dub when ShowDubsAndVoteRPC sends just the
        // ids.
        string id = System.Guid.NewGuid().ToString();
        photonView.RPC("SubmitDubRPC", RpcTarget.Others, id, movie, dub, voiceOver);
        SubmitDubRPC(id, movie, dub, voiceOver, new PhotonMessageInfo(PhotonNetwork.LocalPlayer, 0, this.photonView));
    }

    [PunRPC]
    private void SubmitDubRPC(string id, string movie, string dub, byte[] voiceOver, PhotonMessageInfo info)
    {
        // The author is the RPC sender, not a parameter, so a local call needs its own sender in
        // the message info.
        _submittedDubs.Add(new SubmittedDubOld(id, info.Sender.UserId, movie, dub, voiceOver));
    }


    private void SetupVoteOnNextClip()
    {
        // No clips left ends the round and shows the score display.
        if (_currentRoundClips.Count == 0)
        {
            photonView.RPC("DisplayEndOfRoundScoresRPC", RpcTarget.Others);
            DisplayEndOfRoundScoresRPC(new PhotonMessageInfo(PhotonNetwork.LocalPlayer, 0, this.photonView));
            return;
        }
        
        string nextMovieToJudge = _currentRoundClips[Random.Range(0, _currentRoundClips.Count)];
        _currentRoundClips.Remove(nextMovieToJudge);
        
        List<SubmittedDubOld> dubsForMovie = new List<SubmittedDubOld>();
        for (int i = 0; i < _submittedDubs.Count; i++)
            if (_submittedDubs[i].movie == nextMovieToJudge)
                dubsForMovie.Add(_submittedDubs[i]);

        // if no dubs for this movie, then go to next clip
        if (dubsForMovie.Count == 0)
        {
            SetupVoteOnNextClip();
            return;
        }


        string[] ids = new string[dubsForMovie.Count];
        for (int i = 0; i < dubsForMovie.Count; i++)
        {
            ids[i] = dubsForMovie[i].id;
        }
        
        photonView.RPC("ShowDubsAndVoteRPC", RpcTarget.Others, new object[] { ids });
        // ShowDubsAndVoteRPC takes no message info, so the local call passes just the ids.
        ShowDubsAndVoteRPC(ids);
    }

    [PunRPC]
    void ShowDubsAndVoteRPC(string[] ids)
    {
        List<string> problemIds = new List<string>(ids);
        SetState(GameState.VotingOnDubs);
        _waitingForDubPlayerList.text = "";

        List<SubmittedDubOld> dubsForMovie = new List<SubmittedDubOld>();
        _waitingForVotePlayers.Clear();

        // Every player must vote except the authors of this clip's dubs, who are removed below.
        for (int i = 0; i < _players.Length; i++)
            _waitingForVotePlayers[_players[i].UserId] = _players[i];

        string movie = null;
        for (int i = 0; i < _submittedDubs.Count; i++)
        {
            if(problemIds.Contains(_submittedDubs[i].id))
            {
                movie = _submittedDubs[i].movie;
                // Voice-over dubs get text labels numbered in submission order: two voice-overs
                // read "<Entry 1 Voice Over>" and "<Entry 2 Voice Over>".
                if (_submittedDubs[i].encodedVoiceOver != null)
                    _submittedDubs[i].dub = "<Entry " + (dubsForMovie.Count + 1) + " Voice Over>";
                dubsForMovie.Add(_submittedDubs[i]);
                _waitingForVotePlayers.Remove(_submittedDubs[i].userId);
            }
        }

        _currentClipVoting.Clear();
        _currentClipVotingDubs = new List<SubmittedDubOld>(dubsForMovie);
        _voteOnDubsUi.VoteOnDubs(movie, dubsForMovie);
    }

    public void SubmitVote(string votedForUserId)
    {
        photonView.RPC("SubmitVoteRPC", RpcTarget.Others, votedForUserId);
        SubmitVoteRPC(votedForUserId, new PhotonMessageInfo(PhotonNetwork.LocalPlayer, 0, this.photonView));
    }

    [PunRPC]
    private void SubmitVoteRPC(string votedForUserId, PhotonMessageInfo info)
    {
        // Keyed by sender, so a second vote from the same player replaces the first.
        _currentClipVoting[info.Sender.UserId] = votedForUserId;
        _waitingForVotePlayers.Remove(info.Sender.UserId);
    }

    private void UpdateVotingOnDubs()
    {
        // Players who still have to vote see the voting UI, not the waiting list.
        if (_waitingForVotePlayers.ContainsKey(PhotonNetwork.LocalPlayer.UserId))
            return;
        
        
        if (_waitingForVotePlayers.Count == 0)
        {
            _waitingForDubPlayerList.text = "";

            if (PhotonNetwork.IsMasterClient)
            {
                photonView.RPC("DisplayVotingResultsRPC", RpcTarget.Others);
                DisplayVotingResultsRPC(new PhotonMessageInfo(PhotonNetwork.LocalPlayer, 0, this.photonView));
            }
        }
        else
        {
            _waitingForDubPlayerList.text = "Waiting on Players:\n";
            foreach (string userId in _waitingForVotePlayers.Keys)
                _waitingForDubPlayerList.text += _waitingForVotePlayers[userId].NickName + "\n";
        }
    }
    private string GetNicknameForUserId(string userId)
    {
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i].UserId == userId)
                return _players[i].NickName;
        }

        return "<Unknown>";
    }

    [PunRPC]
    void DisplayVotingResultsRPC(PhotonMessageInfo info)
    {
        SetState(GameState.DisplayVotingResults);
        _waitingForDubPlayerList.text = "Voting Results:\n";

        Dictionary<string, int> dubCount = new Dictionary<string, int>();
        
        // Each vote adds one to the author's clip tally and to their game total; if X gets 2 votes
        // and Y gets 1, totals rise by 2 and 1.
        foreach (string key in _currentClipVoting.Keys)
        {
            string votedFor = _currentClipVoting[key];
            if (!dubCount.ContainsKey(votedFor))
                dubCount[votedFor] = 0;
            dubCount[votedFor]++;

            if (!_totalScore.ContainsKey(votedFor))
                _totalScore[votedFor] = 0;
            _totalScore[votedFor]++;
        }


        for (int i = 0; i < _currentClipVotingDubs.Count; i++)
        {
            SubmittedDubOld dub = _currentClipVotingDubs[i];
            _waitingForDubPlayerList.text += "\n";
            _waitingForDubPlayerList.text += GetNicknameForUserId(dub.userId);
            _waitingForDubPlayerList.text += "\n";
            _waitingForDubPlayerList.text += "\"" + dub.dub + "\"";
            _waitingForDubPlayerList.text += "\n";
            // Votes are counted by the author's userId, so each dub shows its author's votes for
            // this clip.
            _waitingForDubPlayerList.text += "Votes: " + (dubCount.ContainsKey(dub.userId) ? dubCount[dub.userId] : 0);
            _waitingForDubPlayerList.text += "\n";
        }

        if (PhotonNetwork.IsMasterClient)
            StartCoroutine(WaitForNextVoting());
    }

    IEnumerator WaitForNextVoting()
    {
        yield return Yielders.Get(3.0f);
        SetupVoteOnNextClip();
    }

    [PunRPC]
    void DisplayEndOfRoundScoresRPC(PhotonMessageInfo info)
    {
        SetState(GameState.DisplayEndOfRoundScores);

        if (_currentRound >= TOTAL_ROUNDS)
        {
            _waitingForDubPlayerList.text = "END OF GAME SCORES:\n";
            // Every client starts its own leave timer, since each must leave the room itself.
            StartCoroutine(EndGame());
        }
        else
        {
            _waitingForDubPlayerList.text = "END OF ROUND SCORE:\n";
            if (PhotonNetwork.IsMasterClient)
                StartCoroutine(WaitAfterEndOfRoundScores());
        }

        for (int i = 0; i < _players.Length; i++)
        {
            _waitingForDubPlayerList.text += "\n";
            _waitingForDubPlayerList.text += _players[i].NickName + ": " + (_totalScore.ContainsKey(_players[i].UserId) ? _totalScore[_players[i].UserId] : 0);
            _waitingForDubPlayerList.text += "\n";
        }
    }

    IEnumerator WaitAfterEndOfRoundScores()
    {
        yield return Yielders.Get(3.0f);
        SetupNextRound();
    }

    IEnumerator EndGame()
    {
        yield return Yielders.Get(5.0f);
        PhotonNetwork.LeaveRoom();
    }

    public override void OnLeftRoom()
    {
        // Leaving the room returns to the first scene in the build list.
        SceneManager.LoadScene(0);
    }
}
