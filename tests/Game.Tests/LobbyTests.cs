using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using EventType = LocalPlayWebGameManager.LocalPlayEventType;
using Object = UnityEngine.Object;

/// <summary>Hosting a room from the main menu and filling its lobby with phones (Photon remote peers), through the
/// game's own classes on the simulated clock.</summary>
public class LobbyTests : GameRun
{
    public LobbyTests(ITestOutputHelper output) : base(output) { }

    // ---- a. hosting a room ----

    [Theory]
    [InlineData(GameMode.EnterRiff, GameVisibility.Public)]
    [InlineData(GameMode.PickARiff, GameVisibility.Private)]
    public void HostingCreatesTheRoomAndShowsItsCodeInTheLobby(GameMode mode, GameVisibility visibility)
    {
        string code = HostRoom(mode, null, visibility);

        Assert.Matches("^[A-HJ-Z]{4}$", code);
        Assert.True(PhotonNetwork.IsMasterClient);
        Assert.Equal(code, RoomCodeText());
        Assert.Equal("Esperando que se unan jugadores...", Lobby.transform.Find("Ui/PizzaBox/Title").GetComponent<TMPro.TMP_Text>().text);
        var room = PhotonNetwork.CurrentRoom;
        Assert.Equal((int)mode, room.CustomProperties["game_mode"]);
        Assert.Equal(2, room.CustomProperties["remote_play_version"]);
        Assert.Equal(5, room.CustomProperties["number_of_rounds"]);
        Assert.Equal(visibility == GameVisibility.Public, room.IsVisible);
        Assert.Equal(mode, GameDataHelper.Instance.GetGameMode());
        Assert.Equal(visibility, SaveDataManager.Instance.GetGameSettings().visibility);
        Assert.Equal(LocalPlayWebGameManager.GameState.WaitingForPlayersToJoin, LocalPlayWebGameManager.Instance.GetGameState());
        Assert.Equal((byte)LocalPlayWebGameManager.GameState.WaitingForPlayersToJoin, room.CustomProperties["game_state"]);
        // A phone finds the room by its code and reads what the page needs.
        var phone = Phones.Join(code, "Ana");
        Assert.Equal((int)mode, phone.CurrentRoom.CustomProperties["game_mode"]);
        Assert.Equal("SERVER", (string)phone.CurrentRoom.GetPlayer(phone.CurrentRoom.MasterClientId).CustomProperties["WTD_PLAYER_ID"]);
        Assert.Empty(Errors);
    }

    // ---- b. players join the lobby ----

    private static Dictionary<string, string> NameChange(EventData e) => (Dictionary<string, string>)e.CustomData;

    [Fact]
    public void PhonesJoinTheLobbyWithFixedNamesJoinSoundsAndAnAudience()
    {
        string code = HostRoom(GameMode.EnterRiff, s => s.badWordFilter = true, GameVisibility.Public);

        var ana = Phones.Join(code, "Ana");
        Engine.Step();
        var clips = AudioManager.Instance.GetPlayerActivityClips();
        var anaClip = Lobby.GetPlayerAudioClipMap()[ana.PlayerId()];
        Assert.Contains(anaClip, clips);
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), a => a.clip == anaClip && a.isPlaying);

        var bob = Phones.Join(code, "Bob");
        var bob2 = Phones.Join(code, "bob");
        var bot = Phones.Join(code, "Riff Bot");
        var max = Phones.Join(code, "Maximiliano Rodriguez");
        var cuss = Phones.Join(code, "darn it");
        Frames(1);

        // The list the phones show: upper case, at most 10 letters, a duplicate numbered, Riff Bot and bad words replaced.
        Assert.Equal(new[] { "ANA", "BOB", "BOB 1", "HUMAN", "MAXIMILIAN", "CENSORED" }, ana.NameList());
        var renamed = ana.Got(EventType.PlayerNameChange).Select(NameChange).ToList();
        Assert.Contains(renamed, d => d["playerID"] == bob2.PlayerId() && d["name"] == "BOB 1");
        Assert.Contains(renamed, d => d["playerID"] == bot.PlayerId() && d["name"] == "HUMAN");
        Assert.Contains(renamed, d => d["playerID"] == cuss.PlayerId() && d["name"] == "CENSORED");
        // Each player gets a join sound of their own while sounds are left.
        var assigned = Lobby.GetPlayerAudioClipMap();
        Assert.Equal(Math.Min(6, clips.Length), assigned.Count);
        Assert.Equal(assigned.Count, assigned.Values.Distinct().Count());
        Assert.Equal(0, PhotonNetwork.CurrentRoom.CustomProperties["ams"]);   // six players: no spot left for matchmaking

        // Past six players, phones join the audience; the players' list stays as it is.
        var gus = Phones.Join(code, "Gus");
        Frames(1);
        Assert.Equal(6, Lobby.GetPlayers().Count);
        Assert.Equal(new[] { gus.PlayerId() }, Lobby.GetAudience().Select(p => p.GetInternalPlayerID()));
        Assert.Equal(6, ana.NameList().Length);

        // A player who drops out and comes back within ten seconds keeps the place.
        ana.Leave();
        Frames(3);
        var anaAgain = Phones.Join(code, "Ana", ana.PlayerId());
        Frames(10);
        Assert.Equal("ANA", anaAgain.NameList()[0]);
        Assert.Single(Lobby.GetAudience());

        // One who stays away longer loses it to the first of the audience.
        bob.Leave();
        Frames(11);
        Assert.Equal(new[] { "ANA", "BOB 1", "HUMAN", "MAXIMILIAN", "CENSORED", "GUS" }, anaAgain.NameList());
        Assert.Empty(Lobby.GetAudience());
        Assert.Empty(Errors);
    }

    [Fact]
    public void ALastJoinerWhoseNameDiffersOnlyInCaseIsNumbered()
    {
        string code = HostRoom(GameMode.EnterRiff);
        var bob = Phones.Join(code, "Bob");
        Frames(1);
        var bob2 = Phones.Join(code, "bOB");
        Frames(1);

        Assert.Equal(new[] { "BOB", "BOB 1" }, bob.NameList());
        Assert.Contains(bob.Got(EventType.PlayerNameChange).Select(NameChange), d => d["playerID"] == bob2.PlayerId() && d["name"] == "BOB 1");
        Assert.Empty(Errors);
    }

    [Fact]
    public void RoomCodesHoldNoBadWord()
    {
        var badWords = (string[])typeof(Utils).GetField("BAD_WORDS", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        UnityEngine.Random.InitState(4);
        for (int i = 0; i < 20000; i++)
        {
            string code = Utils.GetRandomRoomName(4);
            Assert.Matches("^[A-HJ-Z]{4}$", code);
            Assert.DoesNotContain(badWords, w => code.Contains(w));
        }
    }

    /// <summary>Pauses (the Pause button) and picks Kick Player; returns the kick panel and the names on its buttons.</summary>
    private static (KickPlayerPanel panel, List<string> names) OpenKickList()
    {
        PauseAndChoose("KickPlayer");
        var panel = LocalPlayWebPauseGame.Instance.GetComponentInChildren<KickPlayerPanel>(true);
        var list = panel.transform.Find("List/Buttons").GetComponent<MenuButtonGroup>();
        Assert.True(Engine.RunUntil(() => list.isActiveAndEnabled, 2f), "the kick panel did not open");
        return (panel, list.StoreButtons().Select(b => b.GetComponentInChildren<TMPro.TMP_Text>().text).ToList());
    }

    /// <summary>Back from the kick list and out of the pause menu (the Back button twice, as the pad's B).</summary>
    private static void CloseKickListAndUnpause()
    {
        var pause = LocalPlayWebPauseGame.Instance;
        Press(RewiredConsts.Action.MenuBack);
        Assert.True(Engine.RunUntil(() => pause.transform.Find("PauseUi/Menu/Buttons").GetComponent<MenuButtonGroup>().isActiveAndEnabled, 2f));
        Press(RewiredConsts.Action.MenuBack);
        Assert.True(Engine.RunUntil(() => !pause.IsPaused() && Time.timeScale == 1f, 2f), "the game did not unpause");
    }

    [Fact]
    public void TheHostKicksAPlayerFromThePauseMenu()
    {
        string code = HostRoom(GameMode.EnterRiff);
        var ana = Phones.Join(code, "Ana");
        var bob = Phones.Join(code, "Bob");
        var cyd = Phones.Join(code, "Cyd");
        Frames(1);

        var (panel, names) = OpenKickList();
        Assert.Equal(new[] { "ANA", "BOB", "CYD", "BACK" }, names);
        Choose(panel.transform.Find("List/Buttons").GetComponent<MenuButtonGroup>(), "Player2");
        var sure = panel.transform.Find("Sure/Buttons").GetComponent<MenuButtonGroup>();
        Assert.True(Engine.RunUntil(() => sure.isActiveAndEnabled, 2f), "are you sure? did not open");
        Assert.Equal(0, sure.GetSelectedIndex());   // Yes
        Press(RewiredConsts.Action.MenuConfirm);
        Frames(0.5f);

        Assert.Equal(new[] { ana.PlayerId(), cyd.PlayerId() }, Lobby.GetPlayers().Select(p => p.GetInternalPlayerID()));
        Assert.Equal(new[] { "ANA", "CYD" }, ana.NameList());
        foreach (var phone in new[] { ana, bob, cyd })
            Assert.Contains(phone.Got(EventType.KickPlayerFromGame), e => ((Dictionary<string, string>)e.CustomData)["id"] == bob.PlayerId());
        Frames(1f);
        Assert.False(bob.IsConnected);   // the host closed its connection
        Assert.True(ana.InRoom && cyd.InRoom);

        // Back in the room with the same player id, it is kicked again.
        var bobAgain = Phones.Join(code, "Bob", bob.PlayerId());
        Frames(2f);
        Assert.Single(bobAgain.Got(EventType.KickPlayerFromGame));
        Assert.False(bobAgain.IsConnected);
        Assert.Equal(2, Lobby.GetPlayers().Count);

        // Still paused: the kick list opens again with the two players left.
        Choose(LocalPlayWebPauseGame.Instance.transform.Find("PauseUi/Menu/Buttons").GetComponent<MenuButtonGroup>(), "KickPlayer");
        var list = panel.transform.Find("List/Buttons").GetComponent<MenuButtonGroup>();
        Assert.True(Engine.RunUntil(() => list.isActiveAndEnabled, 2f), "the kick list did not open again");
        Assert.Equal(new[] { "ANA", "CYD", "BACK" }, list.StoreButtons().Select(b => b.GetComponentInChildren<TMPro.TMP_Text>().text));
        Assert.Empty(Errors);
    }

    [Fact]
    public void APhoneStartsTheCountdownCancelsItAndStartsTheGame()
    {
        string code = HostRoom(GameMode.EnterRiff);
        var ana = Phones.Join(code, "Ana");
        var bob = Phones.Join(code, "Bob");
        Frames(1);
        var countdown = Lobby.transform.Find("Ui/StartingCountdown").gameObject;
        var roomCode = Lobby.transform.Find("Ui/RoomCodeInfo").gameObject;

        ana.Send(EventType.ClientTriggeredStartGame);
        Frames(0.5f);
        Assert.Single(bob.Got(EventType.ServerTriggeredStartGame));
        Assert.True(countdown.activeInHierarchy);
        Assert.False(roomCode.activeInHierarchy);
        Assert.Equal("3", countdown.GetComponentInChildren<TMPro.TMP_Text>().text);

        bob.Send(EventType.ClientCancelledStartGame);
        Frames(5f);
        Assert.Single(ana.Got(EventType.ServerCancelledStartGame));
        Assert.False(countdown.activeInHierarchy);
        Assert.True(roomCode.activeInHierarchy);
        Assert.Equal(LocalPlayWebGameManager.GameState.WaitingForPlayersToJoin, LocalPlayWebGameManager.Instance.GetGameState());
        Assert.Null(PhotonNetwork.CurrentRoom.CustomProperties["players_and_color"]);

        // Not cancelled, the countdown starts the game with the lobby's players, each in a colour of their own with their
        // join sound (and Riff Bot beside two players).
        var joinSounds = Lobby.GetPlayerAudioClipMap().ToDictionary(kv => kv.Key, kv => kv.Value.name);
        bob.Send(EventType.ClientTriggeredStartGame);
        Assert.True(Engine.RunUntil(() => PhotonNetwork.CurrentRoom.CustomProperties["players_and_color"] != null, 6f), "the game did not start");
        Assert.Empty(Errors);
        var players = PlayerAndColor.Deserialize(bob.CurrentRoom.CustomProperties["players_and_color"]);
        Assert.Equal(new[] { ana.PlayerId(), bob.PlayerId(), "RIFF_BOT" }, players.Select(p => p.playerId));
        Assert.Equal(new[] { "ANA", "BOB", "RIFF BOT" }, players.Select(p => p.name));
        Assert.Equal(3, players.Select(p => p.color).Distinct().Count());
        foreach (var p in players.Where(p => joinSounds.ContainsKey(p.playerId)))
            Assert.Equal(joinSounds[p.playerId], p.audioClip?.name);
        Frames(0.1f);
        Assert.Single(ana.Got(EventType.ClosePizzaAndStartGame));
    }

    [Fact]
    public void TheKickListShowsPlayersWhoJoinedAfterItWasOpenedEmpty()
    {
        string code = HostRoom(GameMode.EnterRiff);
        Assert.Equal(new[] { "BACK" }, OpenKickList().names);
        CloseKickListAndUnpause();

        Phones.Join(code, "Ana");
        Phones.Join(code, "Bob");
        Frames(1);
        Assert.Equal(new[] { "ANA", "BOB", "BACK" }, OpenKickList().names);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheLobbyTurnsAwayImpostorsAndAnAudienceItDoesNotAllow()
    {
        string code = HostRoom(GameMode.EnterRiff, s => { s.allowAudience = false; s.allowClientManagement = false; }, GameVisibility.Private);
        var phones = new[] { "Ana", "Bob", "Cyd", "Dee", "Eve", "Fay" }.Select(n => Phones.Join(code, n)).ToList();
        Frames(1);

        // Seventh phone, no audience allowed: told so, and only that phone.
        var gus = Phones.Join(code, "Gus");
        // The same player id from a second browser, and a phone claiming Riff Bot's id.
        var anaAgain = Phones.Join(code, "Ana", phones[0].PlayerId());
        var fakeBot = Phones.Join(code, "Riff Bot", "RIFF_BOT");
        Frames(1);
        Assert.Equal(gus.PlayerId(), Assert.Single(gus.Got(EventType.AudienceNotEnabledKickUser)).CustomData);
        Assert.Empty(phones[0].Got(EventType.AudienceNotEnabledKickUser));
        Assert.Contains(phones[1].Got(EventType.AlreadyJoinedFromBrowserKickPlayer), e => (int)e.CustomData == anaAgain.ActorNumber);
        Assert.Contains(phones[1].Got(EventType.KickPlayerImpersonateRiffBot), e => (int)e.CustomData == fakeBot.ActorNumber);
        Assert.Equal(phones.Select(p => p.PlayerId()), Lobby.GetPlayers().Select(p => p.GetInternalPlayerID()));
        Assert.Empty(Lobby.GetAudience());

        // Phones may not start the game when the host keeps that to itself.
        phones[1].Send(EventType.ClientTriggeredStartGame);
        Frames(1);
        Assert.Empty(phones[0].Got(EventType.ServerTriggeredStartGame));
        Assert.False(Lobby.transform.Find("Ui/StartingCountdown").gameObject.activeInHierarchy);
        Assert.Empty(Errors);
    }
}
