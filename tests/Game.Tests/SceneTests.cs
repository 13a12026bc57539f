using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

/// <summary>Scenes started from their files: the older Launcher → MainMenu → Game flow, and the developer test scenes.</summary>
public class SceneTests : GameRun
{
    public SceneTests(ITestOutputHelper output) : base(output) { }

    private static void Click(string path) => GameObject.Find(path).GetComponent<Button>().onClick.Invoke();

    /// <summary>What an older-flow round showed: the clips handed to each player (by user id), the host's riffs, the
    /// riffs spoken, the voting results and the player list's last text; Ended once it showed the end of game scores.</summary>
    private sealed class OlderRound
    {
        public readonly Dictionary<string, int> Clips = new Dictionary<string, int>();
        public readonly List<string> Results = new List<string>();
        public readonly HashSet<string> Spoken = new HashSet<string>();
        public int HostDubs;
        public string List;
        public bool Ended, NoneClicked;
    }

    [Fact]
    public void OlderFlowPlaysARoundWithTwoPhonesToTheVotesResult()
    {
        var round = PlayOlderFlowRound(new[] { "Ann", "Bob" });
        Assert.True(round.Ended, "no end of game; the list shows: " + round.List);
        Assert.Equal(2, round.HostDubs);
        Assert.Equal(6, round.Spoken.Count);   // each clip's two riffs spoken over it, with their subtitle
        // Three clips, each riffed by two and voted on by the third: the phones voted for the host's riffs, the host
        // for the first phone riff it heard.
        var results = round.Results;
        Assert.Equal(3, results.Count);
        Assert.Equal(2, results.Count(r => r.Contains("Host\n\"Host riff") && r.Contains("Votes: 1")));
        Assert.Contains(results, r => !r.Contains("Host") && r.Contains("Votes: 1") && r.Contains("Votes: 0"));
        Assert.Contains("Host: 2", round.List);
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<Launcher>() != null, 10f), "the game did not return to scene 0");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.Empty(Errors);
    }

    [Fact]
    public void OlderFlowGivesEachOfFivePlayersTwoClipsAndEndsTheRound()
    {
        var round = PlayOlderFlowRound(new[] { "Ann", "Bob", "Cid", "Dee" });
        // Five clips, each riffed by two: two for each player, so the round does not wait on anyone's second riff.
        Assert.Equal(5, round.Clips.Count);
        Assert.All(round.Clips.Values, n => Assert.Equal(2, n));
        Assert.True(round.Ended, "no end of game; the list shows: " + round.List);
        Assert.Equal(5, round.Results.Count);
        Assert.Empty(Errors);
    }

    [Fact]
    public void OlderFlowVoteOnAClipWithOneRiffTakesTheVoteForIt()
    {
        // Ann's riff for the clip she shares with the host goes out twice, none for her clip with Bob: that clip has
        // Bob's riff alone, and the host's second button shows <None>.
        var round = PlayOlderFlowRound(new[] { "Ann", "Bob" }, firstPhoneSendsOneRiffTwice: true);
        Assert.True(round.NoneClicked);
        Assert.True(round.Ended, "no end of game; the list shows: " + round.List);
        Assert.Contains(round.Results, r => r.Contains("Bob\n\"Bob riff") && r.Contains("Votes: 1") && !r.Contains("Ann") && !r.Contains("Host"));
        Assert.Empty(Errors);
    }

    /// <summary>The Launcher's Remote game → the main menu → a room created as "Host" with the phones joined; each
    /// phone riffs its clips when the round starts and votes for the host's riff; the host types its riffs and votes
    /// Riff 1 (first trying Riff 2 where it shows &lt;None&gt;); runs until the end of game scores (200 s at most).</summary>
    private OlderRound PlayOlderFlowRound(string[] names, bool firstPhoneSendsOneRiffTwice = false)
    {
        Assert.True(SceneManager.Open("Launcher"));
        Engine.RunFrames(2);
        EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();   // Enter on the selected button
        Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<MainMenu>() != null, 1f), "the main menu did not load");
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);

        GameObject.Find("MainMenu/Canvas/Menu/Name").GetComponent<TMP_InputField>().text = "Host";
        Click("MainMenu/Canvas/Menu/CreateGame");
        Assert.True(Engine.RunUntil(() => GameManagerOld.INSTANCE != null, 5f), "the game scene did not load");
        Frames(0.5f);   // alone in the room, the game waits on its waiting screen
        Assert.NotNull(GameObject.Find("Game/Canvas/Waiting"));
        string hostId = PhotonNetwork.LocalPlayer.UserId;
        var phones = names.Select(n => Phones.Join(PhotonNetwork.CurrentRoom.Name, n)).ToArray();
        var ownDubs = phones.ToDictionary(p => p, p => new List<string>());
        var dub = Object.FindObjectOfType<DubVideoUi>(true);
        var input = dub.transform.Find("Ui/Input").GetComponent<TMP_InputField>();
        var list = GameObject.Find("Game/Canvas/PlayerList").GetComponent<TMP_Text>();
        var round = new OlderRound();
        var voters = new List<RemotePeer>();
        var voteUi = Object.FindObjectOfType<VoteOnDubsUi>(true).gameObject;

        // Each phone riffs its clips when the round starts and, where it may vote, votes for the host's riff once the
        // riffs have played; the host types its riffs after each clip and votes on the clip the two phones riffed.
        bool RoundGoes()
        {
            foreach (var phone in phones)
                foreach (var rpc in phone.ReceivedWithCode(RemotePeer.RpcEventCode).Select(e => (object[])e.CustomData).ToList())
                {
                    var args = (object[])rpc[2];
                    if ((string)rpc[1] == "StartGameRPC" && phone == phones[0])
                        foreach (var command in (string[])args[0])
                            round.Clips[command.Split('|')[0]] = round.Clips.GetValueOrDefault(command.Split('|')[0]) + 1;
                    if ((string)rpc[1] == "StartGameRPC" && ownDubs[phone].Count == 0)
                    {
                        var commands = (string[])args[0];
                        var clips = commands.Where(c => c.StartsWith(phone.UserId + "|")).Select(c => c.Split('|')[1]).ToList();
                        if (firstPhoneSendsOneRiffTwice && phone == phones[0])
                            clips = Enumerable.Repeat(clips.Single(c => commands.Contains(hostId + "|" + c)), 2).ToList();
                        foreach (var clip in clips)
                        {
                            ownDubs[phone].Add(System.Guid.NewGuid().ToString());
                            phone.RPC(1, "SubmitDubRPC", ownDubs[phone].Last(), clip, phone.LocalPlayer.NickName + " riff " + ownDubs[phone].Count, null);
                        }
                    }
                    if ((string)rpc[1] == "ShowDubsAndVoteRPC" && !((string[])args[0]).Any(ownDubs[phone].Contains))
                        voters.Add(phone);
                }
            foreach (var phone in phones) phone.Received.Clear();
            if (!voteUi.activeInHierarchy)   // the riffs have played
            {
                foreach (var phone in voters) phone.RPC(1, "SubmitVoteRPC", hostId);
                voters.Clear();
            }
            if (input.isActiveAndEnabled && dub.transform.Find("Overlay").gameObject.activeInHierarchy && input.text == "")   // the clip has played
            {
                // Enter on the selected riff field (as the host gives it) starts editing it; the riff is typed, Enter sends it.
                Input.Type('\n');
                ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                Engine.RunFrames(1);
                Assert.True(input.isFocused, "Enter did not start editing the riff field");
                Type("Host riff " + ++round.HostDubs + "\n");
            }
            var subtitle = GameObject.Find("Game/Canvas/Vote/Subtitle");
            if (subtitle != null && Crosstales.RTVoice.Speaker.Instance.isSpeaking) round.Spoken.Add(subtitle.GetComponent<TMP_Text>().text);
            var none = GameObject.Find("Game/Canvas/Vote/Buttons/Riff2");
            if (none != null && none.activeInHierarchy && none.GetComponentInChildren<TMP_Text>().text == "<None>")
            {
                none.GetComponent<Button>().onClick.Invoke();
                round.NoneClicked = true;
            }
            var vote = GameObject.Find("Game/Canvas/Vote/Buttons/Riff1");
            if (vote != null && vote.activeInHierarchy) vote.GetComponent<Button>().onClick.Invoke();
            if (list.text.StartsWith("Voting Results:") && !round.Results.Contains(list.text)) round.Results.Add(list.text);
            return list.text.StartsWith("END OF GAME SCORES");
        }
        round.Ended = Engine.RunUntil(RoundGoes, 200f);
        round.List = list.text;
        return round;
    }

    /// <summary>Each developer test scene from its file: text typed into its input field and a key pressed where it
    /// takes them, then its result within 20 s: a file in the data folder with a text, a sound playing on an object (path), a video
    /// playing, a log line, an active object or a picture shown (path), the room's code shown, or a text shown.</summary>
    [Theory]
    [InlineData("ClipReview", "", KeyCode.Return, "file wtd_clip_review.json \"approval\":3")]   // Good
    [InlineData("PickARiffReview", "", KeyCode.RightArrow, "audio PickARiffReview")]
    [InlineData("RiffForMeReview", "", KeyCode.RightArrow, "text Playing 2 of")]
    [InlineData("TtsAudioClipTest", "", KeyCode.None, "audio TtsAudioClipTest")]
    [InlineData("VideoLoadTimeTest", "", KeyCode.None, "log clip  prepared in", "clip  prepared in")]
    [InlineData("VideoPlaybackTest", "", KeyCode.None, "video")]
    [InlineData("SinglePlaybackTest", "Blank-M-1-3.mp4", KeyCode.UpArrow, "video")]
    [InlineData("AudioManipulationTesting", "", KeyCode.RightArrow, "video")]
    [InlineData("LoadAssetBundleTest", "", KeyCode.None, "object LoadAssetBundleTest/Canvas/Child/AssetBundleObject(Clone)")]
    [InlineData("TheaterUiTest", "", KeyCode.Return, "shown TheaterUiTest/Canvas/Ui/Screen")]
    [InlineData("TestCreditsScene", "", KeyCode.None, "text ZZZZZZZZZZ")]
    [InlineData("TestRoundResultsScene", "", KeyCode.None, "text Big gulps eh? Well, See ya!")]
    [InlineData("GameSelectionTestManager", "", KeyCode.None, "object GameSelectionTestManager/Canvas/GameModeSelection")]
    [InlineData("TwitchTokenVerificationTest", "", KeyCode.None, "log Connected with S3 token")]
    [InlineData("TestTwitchDisconnect", "", KeyCode.None, "object TestTwitchDisconnect/Canvas/Token")]
    [InlineData("LocalPlayWebCreateGame", "", KeyCode.None, "room")]
    public void TestSceneDoesItsJob(string scene, string typed, KeyCode key, string result, string ownError = null)
    {
        if (scene == "TwitchTokenVerificationTest") StartWebServices();   // the bot's token
        Assert.True(SceneManager.Open(scene));
        Engine.RunFrames(2);
        if (typed != "") Object.FindObjectOfType<TMP_InputField>().text = typed;
        if (key == KeyCode.Return) EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();   // Enter on the selected button
        else if (key != KeyCode.None) { Input.SetKey(key, true); Engine.RunFrames(1); Input.SetKey(key, false); }
        string arg = result.Substring(result.IndexOf(' ') + 1), file = System.IO.Path.Combine(Application.persistentDataPath, arg.Split(' ')[0]);
        bool Done() => result.Split(' ')[0] switch
        {
            "file" => System.IO.File.Exists(file) && System.IO.File.ReadAllText(file).Contains(arg.Substring(arg.IndexOf(' ') + 1)),
            "audio" => GameObject.Find(arg).GetComponent<AudioSource>().isPlaying,
            "shown" => GameObject.Find(arg).GetComponent<Graphic>().enabled,
            "video" => Object.FindObjectsOfType<UnityEngine.Video.VideoPlayer>().Any(v => v.isPlaying),
            "log" => Log.Any(l => l.Contains(arg)),
            "room" => PhotonNetwork.InRoom && Object.FindObjectsOfType<TMP_Text>().Any(t => t.text == PhotonNetwork.CurrentRoom.Name),
            "object" => GameObject.Find(arg) != null,
            _ => Object.FindObjectsOfType<TMP_Text>().Any(t => t.text.Contains(arg)),
        };
        Assert.True(Engine.RunUntil(Done, 20f), scene + " did not give its result: " + result);
        // No error but the scene's own: VideoLoadTimeTest logs its timing as one.
        Assert.Empty(Errors.Where(e => ownError == null || !e.StartsWith(ownError)));
    }

    [Fact]
    public void ClipReviewKeepsTheNoteTypedForTheClipOnScreenWhenTheAppQuits()
    {
        Assert.True(SceneManager.Open("ClipReview"));
        Engine.RunFrames(2);
        EventSystem.current.SetSelectedGameObject(GameObject.Find("ClipReview/Canvas/Note"));   // Tab to the note: it takes the keys
        Engine.RunFrames(1);
        Type("static starts late");
        Application.Quit();
        Engine.RunFrames(1);
        Assert.Contains("\"text\":\"static starts late\"", System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "wtd_clip_review.json")));
        Assert.Empty(Errors);
    }

    [Fact]
    public void LocalPlayWebCreateGameStartedAgainInARoomCreatesANewRoom()
    {
        bool RoomShown() => PhotonNetwork.InRoom && Object.FindObjectsOfType<TMP_Text>().Any(t => t.text == PhotonNetwork.CurrentRoom.Name);
        Assert.True(SceneManager.Open("LocalPlayWebCreateGame"));
        Assert.True(Engine.RunUntil(RoomShown, 20f), "no first room");
        string first = PhotonNetwork.CurrentRoom.Name;
        SceneManager.LoadScene("LocalPlayWebCreateGame");   // started again from the first room's lobby
        Assert.True(Engine.RunUntil(() => RoomShown() && PhotonNetwork.CurrentRoom.Name != first, 20f), "no new room after leaving " + first);
        Assert.Empty(Errors);
    }
}
