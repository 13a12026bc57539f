/*
 * Drives the pause menu, its options, the debug console and remote viewers through the game's own
 * menus. Each test hosts a room or starts a game, presses Rewired actions or picks buttons by
 * name, and then runs the simulated clock until a condition holds or a time limit passes. The
 * checks cover game state, the Photon room, Time.timeScale, saved settings and the events that
 * peers received, and every test ends with no logged errors. Remote viewers are RemotePeer
 * instances whose player properties mark them as game apps rather than phones. Their confirmations
 * and kicks come back as JSON strings on event code 150, which StreamingEvents decodes.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using State = LocalPlayWebGameManager.GameState;

/// <summary>The pause menu's buttons (quit, options, kicking a remote viewer), a remote viewer's voice chat and the
/// debug console, through the game's own classes on the simulated clock.</summary>
public class PauseMenuTests : GameRun
{
    public PauseMenuTests(ITestOutputHelper output) : base(output) { }

    /// <summary>
    /// Paths are relative to the pause object; a wrong path makes Find return null and the
    /// GetComponent call throw.
    /// </summary>
    private static MenuButtonGroup Group(string path) => LocalPlayWebPauseGame.Instance.transform.Find(path).GetComponent<MenuButtonGroup>();

    [Fact]
    public void QuitFromThePauseMenuMidRoundReturnsToTheMainMenu()
    {
        // Two phones are enough to get past the lobby, so the quit happens mid-round rather than
        // from the lobby.
        StartGame(GameMode.EnterRiff, new[] { "Ana", "Bob" });

        PauseAndChoose("Quit");
        Choose(Group("PauseUi/QuitConfirm/Buttons"), "Yes");

        // The failure message carries the current GameState, which shows where the return to the
        // menu stopped.
        Assert.True(Engine.RunUntil(() => GameState == State.Inactive && MainMenuUp(), 30f), "the main menu did not come back (" + GameState + ")");
        Assert.False(PhotonNetwork.InRoom);
        // A timeScale back at 1 shows that the pause's time freeze was undone on the way out.
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(Errors);
    }

    [Fact]
    public void OptionsOpenFromThePauseMenuAndBackReturnsToIt()
    {
        HostRoom(GameMode.EnterRiff);
        // Passing true lets GetComponentInChildren find the options menu while it is still
        // inactive, before the pause menu opens it.
        var options = LocalPlayWebPauseGame.Instance.GetComponentInChildren<OptionsMenu>(true);

        PauseAndChoose("Options");
        var menu = Group("PauseUi/Menu/Buttons");
        Assert.Equal(new[] { "RESUME", "OPTIONS", "KICK PLAYER", "QUIT" }, menu.StoreButtons().Select(b => b.GetComponentInChildren<TMPro.TMP_Text>().text));
        // Audio: Left on the master volume lowers it; Back returns to the options' top level.
        var top = options.transform.Find("Ui/TopLevel/Group").GetComponent<MenuButtonGroup>();
        Choose(top, "Audio");
        Choose(Group("Options/Ui/Audio/Group"), "masterVolume");
        Press(RewiredConsts.Action.MenuLeft);
        // The assertion comes right after the single Left press and before Back, so the new value
        // must already be in the save data while the options menu is still open.
        Assert.Equal(9, SaveDataManager.Instance.GetGameSettings().masterVolume);
        Press(RewiredConsts.Action.MenuBack);
        Choose(top, "backButtonRect");

        // The options menu hides itself (activeSelf false) as the pause menu's group becomes
        // active again, so both conditions are awaited together.
        Assert.True(Engine.RunUntil(() => menu.isActiveAndEnabled && !options.gameObject.activeSelf, 2f), "the pause menu did not come back");
        Assert.True(LocalPlayWebPauseGame.Instance.IsPaused());
        // Back on the pause menu's own top level resumes the game, undoing the time freeze.
        Press(RewiredConsts.Action.MenuBack);
        Assert.True(Engine.RunUntil(() => !LocalPlayWebPauseGame.Instance.IsPaused() && Time.timeScale == 1f, 2f), "the game did not unpause");

        // After a restart the main menu's audio options show it.
        Restart();
        // The restart drops the in-memory state, so a 9 seen in the main menu's options can only
        // come from the saved settings.
        BootToMainMenu();
        Choose(LocalPlayWebMenu.Instance.GetComponentInChildren<MenuButtonGroup>(), "Options");
        var living = LivingRoomUi.Instance.GetComponentInChildren<OptionsMenu>(true).transform;
        Choose(living.Find("Ui/TopLevel/Group").GetComponent<MenuButtonGroup>(), "Audio");
        Assert.True(Engine.RunUntil(() => living.Find("Ui/Audio/Group").GetComponent<MenuButtonGroup>().isActiveAndEnabled, 2f), "the audio options did not open");
        Assert.Equal("9", living.Find("Ui/Audio/Group/masterVolume/Value").GetComponent<TMPro.TMP_Text>().text);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheDebugConsoleShowsTheLogAndIsCleared()
    {
        BootToMainMenu();
        var console = DebugConsole.Instance;
        var canvas = console.GetComponent<Canvas>();
        var log = console.transform.Find("Log").GetComponent<TMPro.TMP_Text>();
        // The console starts hidden; the same ShowDebugConsole action both shows and hides it.
        Assert.False(canvas.enabled);

        Press(RewiredConsts.Action.ShowDebugConsole);
        Assert.True(canvas.enabled);
        Debug.Log("a line for the console");
        // No frames run between the log call and the check, so the line must reach the console's
        // text as soon as it is logged.
        Assert.Contains("a line for the console", log.text);

        Press(RewiredConsts.Action.ClearDebugConsole);
        Assert.DoesNotContain("a line for the console", log.text);
        Press(RewiredConsts.Action.ShowDebugConsole);
        Assert.False(canvas.enabled);
        Assert.Empty(Errors);
    }

    // ---- remote viewers (a second copy of the game joined as a remote client) ----

    /// <summary>A viewer as the game's find path joins: a Photon peer with the game app's player properties, in the
    /// room by its code; returns once the host confirmed it.</summary>
    private RemotePeer JoinViewer(string code, string name)
    {
        var viewer = new RemotePeer(name, System.Guid.NewGuid().ToString());
        // UNITY_APP_PLAYER, which phones do not set, marks the peer as a game app. A Guid in
        // WTD_PLAYER_ID keeps two viewers with the same name apart. VOICE_CHAT_ID is the same
        // "__STEAM__" + name id that the voice chat test logs in with and marks as speaking.
        viewer.SetCustomProperties(new Hashtable { { "WTD_PLAYER_ID", "app-" + name + "-" + System.Guid.NewGuid().ToString("N") }, { "UNITY_APP_PLAYER", true }, { "PLATFORM_ID", "STEAM" },
            { "VOICE_CHAT_DISPLAY_NAME", name }, { "VOICE_CHAT_ID", "__STEAM__" + name }, { "CLIP_PATCH_VERSION", 8 } });
        Assert.True(viewer.JoinRoom(code));
        // The host's RemoteClientConfirmed on code 150 is the only sign that the viewer was
        // accepted, so the join waits for it (2 s at most).
        Assert.True(Engine.RunUntil(() => StreamingEvents(viewer).Any(e => e.eventType == StreamingClientEventType.RemoteClientConfirmed), 2f), "the viewer was not confirmed");
        return viewer;
    }

    /// <summary>
    /// Each code-150 event carries one JSON string, and ToList takes a snapshot of what has arrived
    /// so far.
    /// </summary>
    private static List<StreamingClientEvent> StreamingEvents(RemotePeer peer) =>
        peer.ReceivedWithCode(150).Select(e => JsonUtility.FromJson<StreamingClientEvent>((string)e.CustomData)).ToList();

    [Fact]
    public void TheHostKicksARemoteViewerFromThePauseMenu()
    {
        string code = HostRoom(GameMode.EnterRiff, null, GameVisibility.Public);
        var viewer = JoinViewer(code, "Vic");
        Frames(1);

        PauseAndChoose("KickPlayer");
        // With a remote viewer in the room, Kick Player first asks whether to kick viewers or
        // players.
        Choose(Group("KickRemoteVsPlayer/Buttons"), "Viewers");
        var panel = LocalPlayWebPauseGame.Instance.GetComponentInChildren<KickRemoteViewerPanel>(true);
        var list = panel.transform.Find("List/Buttons").GetComponent<MenuButtonGroup>();
        Assert.True(Engine.RunUntil(() => list.isActiveAndEnabled, 2f), "the viewers' list did not open");
        Assert.Equal(new[] { "VIC", "BACK" }, list.StoreButtons().Select(b => b.GetComponentInChildren<TMPro.TMP_Text>().text));
        Choose(list, "Viewer1");
        Choose(panel.transform.Find("Sure/Buttons").GetComponent<MenuButtonGroup>(), "Yes");

        Assert.True(Engine.RunUntil(() => Group("PauseUi/Menu/Buttons").isActiveAndEnabled, 2f), "the pause menu did not come back");
        // Single also proves the viewer got exactly one kick event.
        var kick = StreamingEvents(viewer).Single(e => e.eventType == StreamingClientEventType.KickStreamingClientUser).GetEventObject<StreamingClientKickClientEvent>();
        string id = (string)viewer.LocalPlayer.CustomProperties["WTD_PLAYER_ID"];
        Assert.Equal((id, StreamingClientKickClientType.KickedByHost), (kick.playerId, kick.kickType));
        // The kicked id goes into the static banned list, so the same app id would be refused
        // later.
        Assert.Contains(id, GameDataHelper.BANNED_REMOTE_CLIENT_IDS);

        // The kicked viewer leaves and two others join: the slot that the list of one hid shows again.
        viewer.Leave();
        // Back leaves the pause so that PauseAndChoose can open it afresh.
        Press(RewiredConsts.Action.MenuBack);
        JoinViewer(code, "Val");
        JoinViewer(code, "Wes");
        PauseAndChoose("KickPlayer");
        Choose(Group("KickRemoteVsPlayer/Buttons"), "Viewers");
        Assert.True(Engine.RunUntil(() => list.isActiveAndEnabled, 2f), "the viewers' list did not open again");
        // The list is rebuilt from the viewers in the room now, so two entries show where only one
        // slot showed before.
        Assert.Equal(new[] { "VAL", "WES", "BACK" }, list.StoreButtons().Select(b => b.GetComponentInChildren<TMPro.TMP_Text>().text));
        Assert.Empty(Errors);
    }

    [Fact]
    public void AViewerJoinsTheVoiceChatAndTheHostMutesItAndSetsTheVolume()
    {
        string code = HostRoom(GameMode.EnterRiff, null, GameVisibility.Public);
        JoinViewer(code, "Vic");
        // The viewer's game logs in to the voice server and joins the room's channel, as the host's did on confirming it.
        var login = new VivoxUnity.Client();
        // The login and channel calls use the viewer's account id "__STEAM__Vic" and the room code
        // as channel name, the same ids the host uses on confirming it.
        login.Initialize();
        var session = login.GetLoginSession(new VivoxUnity.AccountId("YOUR_VIVOX_TOKEN_ISSUER", "__STEAM__Vic", "mt1p.vivox.com", "Vic"));
        session.BeginLogin(null, session.GetLoginToken("", System.TimeSpan.FromMinutes(1)), VivoxUnity.SubscriptionMode.Accept, null, null, null, session.EndLogin);
        Frames(0.1f);
        var channel = session.GetChannelSession(new VivoxUnity.ChannelId("YOUR_VIVOX_TOKEN_ISSUER", code, "mt1p.vivox.com"));
        channel.BeginConnect(true, false, true, channel.GetConnectToken("", System.TimeSpan.FromMinutes(1)), channel.EndConnect);
        Frames(0.1f);
        // Two members: the host and the viewer.
        Assert.Equal(2, VivoxUnity.VivoxServer.Members(code).Count);

        // Who speaks shows over the game.
        VivoxUnity.VivoxServer.SetSpeechDetected("__STEAM__Vic", true);
        Frames(0.2f);
        var speakers = VoiceChatSpeakersUi.INSTANCE;
        Assert.True(speakers.gameObject.activeInHierarchy);
        Assert.Equal("Vic", speakers.transform.Find("Name1/Name").GetComponent<TMPro.TMP_Text>().text);

        // The voice chat options (their own button): the viewer muted, the volume one step up.
        Press(RewiredConsts.Action.ViewVoiceChatOptions);
        var group = Group("Options/Ui/VoiceChat/Group");
        Choose(group, "chatParticipant2");
        // The viewer is picked as the single participant that is not the host itself, and
        // LocalMute is then awaited for up to 1 s.
        var vic = VoiceChatManager.Instance.GetParticipants().Single(p => !p.IsSelf);
        Assert.True(Engine.RunUntil(() => vic.LocalMute, 1f), "the viewer was not muted");
        // The volume is read before the press, so the check holds whatever value was saved.
        int volume = SaveDataManager.Instance.GetGameSettings().voiceChatVolume;
        Choose(group, "voiceChatVolume");
        Press(RewiredConsts.Action.MenuRight);
        Frames(0.1f);
        Assert.Equal(volume + 1, SaveDataManager.Instance.GetGameSettings().voiceChatVolume);
        // The volume change reaches the output device's adjustment as well, not just the saved
        // settings.
        Assert.NotEqual(0, VoiceChatManager.Instance.AudioOutputDevices.VolumeAdjustment);
        Assert.Empty(Errors);
    }
}
