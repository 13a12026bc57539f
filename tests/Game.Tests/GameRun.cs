using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using EventType = LocalPlayWebGameManager.LocalPlayEventType;
using State = LocalPlayWebGameManager.GameState;
using Object = UnityEngine.Object;

/// <summary>Shared setup of the game tests: a fresh engine and save folder, the log collected, the game booted from the
/// first scene to the main menu, a room hosted from the menu and phones (Photon remote peers) in its lobby.</summary>
public abstract class GameRun : IDisposable
{
    protected readonly ITestOutputHelper Output;
    protected readonly List<string> Log = new List<string>();
    protected readonly List<string> Errors = new List<string>();
    private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    private WebServices _webServices;

    protected GameRun(ITestOutputHelper output)
    {
        Output = output;
        Directory.CreateDirectory(_dataDir);
        Restart();
    }

    /// <summary>A fresh engine (as a new start of the program) on the same save folder.</summary>
    protected void Restart()
    {
        Engine.Reset();
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Application.persistentDataPath = _dataDir;
        Application.logMessageReceived += OnLog;
        typeof(SaveDataManager).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        GameDataHelper.ClearInstance();
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        Log.Add(Time.time.ToString("0.00") + " " + type + ": " + condition + (type == LogType.Exception || type == LogType.Error ? "\n" + string.Join("\n", (stackTrace ?? "").Split('\n').Take(6)) : ""));
        if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            Errors.Add(condition + "\n" + stackTrace);
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        foreach (var line in Log) Output.WriteLine(line);
        Engine.Reset();
        if (_webServices != null)
        {
            Engine.FrameStarted -= WaitForWebRequests;
            foreach (var host in WebServices.Hosts) UnityEngine.Networking.UnityWebRequest.HostOverrides.Remove(host);
            _webServices.Dispose();
            ExternalAppOverrides.blockedClips.Clear();
        }
        try { Directory.Delete(_dataDir, true); } catch (IOException) { }
    }

    /// <summary>Starts the local replacement of the game's web services on a free port (metrics stored under the test's
    /// data folder) and points the game's hosts at it, as its printed UNITY_WEB_HOST_OVERRIDES value does.</summary>
    protected WebServices StartWebServices()
    {
        _webServices = new WebServices(Path.Combine(_dataDir, "metrics"));
        foreach (var host in WebServices.Hosts) UnityEngine.Networking.UnityWebRequest.HostOverrides[host] = _webServices.BaseUrl;
        Engine.FrameStarted += WaitForWebRequests;
        return _webServices;
    }

    /// <summary>Each frame waits (in real time, 5 s at most) for the web requests under way to be answered, so that the
    /// simulated clock does not outrun the replacement.</summary>
    private static void WaitForWebRequests() => UnityEngine.Networking.UnityWebRequest.WaitForAnswers(5000);

    protected static LocalPlayWebGameManager Manager => LocalPlayWebGameManager.Instance;
    protected static State GameState => Manager.GetGameState();
    protected static void Frames(float seconds) => Engine.RunFrames(Mathf.CeilToInt(seconds * 60));

    /// <summary>A key press: down for a frame, then up for a frame.</summary>
    protected static void Press(int action)
    {
        Rewired.ReInput.Press(action);
        Engine.RunFrames(2);
    }

    /// <summary>Keys struck one a frame, each with its character ('\n' Return, '\b' Backspace), as the host strikes them.</summary>
    protected static void Type(string keys)
    {
        foreach (char c in keys) { Input.Type(c); Engine.RunFrames(1); }
        Engine.RunFrames(1);
    }

    /// <summary>Runs until the game is in the state (at most seconds of game time).</summary>
    protected static void RunTo(State state, float seconds = 60f) =>
        Assert.True(Engine.RunUntil(() => GameState == state, seconds), "the game did not reach " + state + " (it is " + GameState + ")");

    protected static void ChooseTape(string menu, int index)
    {
        var m = PlayGameVhsOptionsUi.Instance.transform.Find(menu).GetComponent<PlayGameVhsOptionsMenu>();
        Assert.True(Engine.RunUntil(() => m.gameObject.activeInHierarchy && !m.IsAnimating(), 5f), "the " + menu + " tapes did not come up");
        int selected = menu == "TopLevel" ? PlayGameVhsOptionsUi.Instance.GetTopLevelSelectedIndex()
            : menu == "GameMode" ? PlayGameVhsOptionsUi.Instance.GetGameModeSelectedIndex() : PlayGameVhsOptionsUi.Instance.GetVisibilitySelectedIndex();
        for (; selected < index; selected++) Press(RewiredConsts.Action.MenuDown);
        for (; selected > index; selected--) Press(RewiredConsts.Action.MenuUp);
        Press(RewiredConsts.Action.MenuConfirm);
    }

    protected static bool MainMenuUp()
    {
        if (!LocalPlayWebMenu.HasLoadedMenu()) return false;
        var group = LocalPlayWebMenu.Instance.GetComponentsInChildren<MenuButtonGroup>().FirstOrDefault();
        return group != null && group.isActiveAndEnabled && group.StoreButtons().Length > 0;
    }

    /// <summary>Boots as the host does (the first scene, Splash, from its scene file) up to the main menu.</summary>
    protected static void BootToMainMenu()
    {
        Assert.True(UnityEngine.SceneManagement.SceneManager.Open("Splash"));
        var root = Object.FindObjectOfType<Splash>();
        Assert.True(Engine.RunUntil(() => root == null && MainMenuUp(), 60f), "the main menu did not come up");
    }

    /// <summary>Boots to the main menu, sets the game settings, then Play → Host → the mode → the visibility → Start on
    /// the loadout; returns the room code once the lobby shows it.</summary>
    protected string HostRoom(GameMode mode, Action<SaveDataGameSettings> settings = null, GameVisibility visibility = GameVisibility.Private)
    {
        BootToMainMenu();
        settings?.Invoke(SaveDataManager.Instance.GetGameSettings());
        Assert.Equal(0, LocalPlayWebMenu.Instance.GetComponentsInChildren<MenuButtonGroup>().First().GetSelectedIndex());   // Play
        Press(RewiredConsts.Action.MenuConfirm);
        ChooseTape("TopLevel", 0);
        ChooseTape("GameMode", mode == GameMode.EnterRiff ? 0 : 1);
        ChooseTape("Visibility", (int)visibility - 1);
        var loadout = Object.FindObjectsOfType<OptionsMenuGameLoadout>(true).Single(l => l.GetComponentInParent<LivingRoomUi>(true) != null);
        Choose(loadout.GetComponentInChildren<MenuButtonGroup>(true), "StartGame");
        Assert.True(Engine.RunUntil(() => GameState == State.WaitingForPlayersToJoin && PhotonNetwork.InRoom
            && Lobby != null && Lobby.isActiveAndEnabled && RoomCodeText() != "", 10f), "the lobby did not come up");
        Frames(1);
        return PhotonNetwork.CurrentRoom.Name;
    }

    /// <summary>Presses the arrows until the group has the button selected, then confirms it.</summary>
    protected static void Choose(MenuButtonGroup group, string button)
    {
        Assert.True(Engine.RunUntil(() => group.isActiveAndEnabled, 10f), group.name + " did not open");
        int index = group.StoreButtons().Single(b => b.name == button || b.transform.parent.name == button).GetIndex();
        while (group.GetSelectedIndex() < index) { Press(RewiredConsts.Action.MenuDown); Engine.RunFrames(15); }
        while (group.GetSelectedIndex() > index) { Press(RewiredConsts.Action.MenuUp); Engine.RunFrames(15); }
        Press(RewiredConsts.Action.MenuConfirm);
    }

    /// <summary>Pauses (the Pause button) and picks the pause menu's button.</summary>
    protected static void PauseAndChoose(string button)
    {
        Press(RewiredConsts.Action.Pause);
        Assert.True(LocalPlayWebPauseGame.Instance.IsPaused());
        Choose(LocalPlayWebPauseGame.Instance.transform.Find("PauseUi/Menu/Buttons").GetComponent<MenuButtonGroup>(), button);
    }

    protected static LocalPlayWebWaitForPlayersToJoinProjectorUi Lobby => Object.FindObjectOfType<LocalPlayWebWaitForPlayersToJoinProjectorUi>();

    /// <summary>The room code the lobby shows.</summary>
    protected static string RoomCodeText()
    {
        var label = Lobby.GetComponentInChildren<RoomCodeLabel>();
        return label == null ? "" : label.GetComponent<TMPro.TMP_Text>().text;
    }

    /// <summary>Hosts a room, joins the phones and starts the game from the first phone; runs into the first round's
    /// clip.</summary>
    protected List<RemotePeer> StartGame(GameMode mode, string[] names, Action<SaveDataGameSettings> settings = null, GameVisibility visibility = GameVisibility.Private)
    {
        string code = HostRoom(mode, s =>
        {
            s.numberOfRounds = 3; s.enterRiffTime = 30; s.voteTime = 15;
            settings?.Invoke(s);
        }, visibility);
        var phones = names.Select(n => Phones.Join(code, n)).ToList();
        Frames(1);
        phones[0].Send(EventType.ClientTriggeredStartGame);
        RunTo(State.PlayingVideoToDub, 90f);
        return phones;
    }

    /// <summary>One Write-a-Riff round from the riff time on: each phone sends its riff, then all vote for the second
    /// phone's riff (the second for the first's); runs until the round's results are up.</summary>
    protected static void PlayRound(List<RemotePeer> phones, int round)
    {
        RunTo(State.UserSubmittingDubs, 60f);
        Frames(1.5f);
        foreach (var phone in phones) phone.Riff(phone.LocalPlayer.NickName + " riffs in round " + round);
        RunTo(State.VotingOnDubs, 60f);
        Frames(1.5f);
        var voteDubs = (Dictionary<string, Dictionary<string, object>>)phones[0].Got(EventType.VoteTime).Last().CustomData;
        var idOf = voteDubs.Values.ToDictionary(d => ((string[])d["playerIDs"])[0], d => (string)d["id"]);
        for (int i = 0; i < phones.Count; i++) phones[i].Vote(idOf[phones[i == 1 ? 0 : 1].PlayerId()]);
        RunTo(State.DisplayingVotingResults, 5f);
    }

    /// <summary>A three-round game with the phones, up to the end-of-game choices; returns their button group.</summary>
    protected static MenuButtonGroup PlayToTheEnd(List<RemotePeer> phones)
    {
        for (int round = 1; round <= 3; round++) PlayRound(phones, round);
        RunTo(State.WaitingForNextGame, 180f);
        var buttons = Manager.GetComponentInChildren<LocalPlayWebNextGameUi>().transform.Find("Buttons").GetComponent<MenuButtonGroup>();
        Assert.True(Engine.RunUntil(() => buttons.isActiveAndEnabled, 5f));
        Frames(1);
        return buttons;
    }
}

/// <summary>What the phones send during a round, as the page sends it (JSON strings of the payload classes).</summary>
public static class RoundPhones
{
    /// <summary>Sends a typed riff; returns its id.</summary>
    public static string Riff(this RemotePeer phone, string text, string gender = "male", string languageCode = "en-US")
    {
        string id = Guid.NewGuid().ToString();
        phone.Send(EventType.DubSubmitted, JsonConvertString(new Dictionary<string, object>
        {
            { "id", id }, { "dub", text }, { "playerID", phone.PlayerId() }, { "languageCode", languageCode }, { "useTts", true }, { "gender", gender }
        }));
        return id;
    }

    /// <summary>A moderation event (code 151) as the moderator's page sends it: the event type and its object as JSON.</summary>
    public static void Moderate(this RemotePeer phone, ModerationEventType type, object content) =>
        phone.RaiseEvent((byte)EventType.ModerationEvent, JsonConvertString(new Dictionary<string, object> { { "eventType", (int)type }, { "json", JsonConvertString(content) } }),
            new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient });

    /// <summary>The moderation events the phone got, as (type, object JSON).</summary>
    public static List<(ModerationEventType type, string json)> Moderation(this RemotePeer phone) =>
        phone.Got(EventType.ModerationEvent).Select(e => Newtonsoft.Json.Linq.JObject.Parse((string)e.CustomData))
            .Select(o => ((ModerationEventType)(int)o["eventType"], (string)o["json"])).ToList();

    public static void Vote(this RemotePeer phone, string dubId) =>
        phone.Send(EventType.VoteSubmitted, JsonConvertString(new Dictionary<string, object> { { "dubID", dubId }, { "votingPlayerID", phone.PlayerId() } }));

    public static void RiffForMe(this RemotePeer phone) =>
        phone.Send(EventType.RiffForMe, JsonConvertString(new Dictionary<string, object> { { "playerID", phone.PlayerId() } }));

    public static void Pick(this RemotePeer phone, string riffId) =>
        phone.Send(EventType.PickARiffSubmitted, JsonConvertString(new Dictionary<string, object>
        {
            { "id", Guid.NewGuid().ToString() }, { "riffID", riffId }, { "playerID", phone.PlayerId() }, { "gender", "female" }, { "languageCode", "en-US" }
        }));

    public static void RefreshHand(this RemotePeer phone) =>
        phone.Send(EventType.PickARiffRefreshHandRequest, JsonConvertString(new Dictionary<string, object> { { "playerID", phone.PlayerId() } }));

    private static string JsonConvertString(object o) => Newtonsoft.Json.JsonConvert.SerializeObject(o);

    /// <summary>The text the clip's subtitle line shows now.</summary>
    public static string Subtitle() =>
        ((TMPro.TMP_Text)typeof(VideoPlaybackSubtitles).GetField("_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(Singleton<VideoPlaybackSubtitles>.Instance)).text;
}
