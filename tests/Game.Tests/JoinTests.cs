/*
 * Tests joining by room code from the main menu. A helper boots to the menu, opens the join screen
 * and waits for its code input to take focus. The tests type keys into the input, then check that
 * the game joins the hosting peer's room as a remote client and takes the host's game mode, or
 * that an unknown code raises an alert that returns to the menu.
 */
using System;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using State = LocalPlayWebGameManager.GameState;

/// <summary>Play → Join: a room code typed on the join screen.</summary>
public class JoinTests : GameRun
{
    public JoinTests(ITestOutputHelper output) : base(output) { }

    /// <summary>Boots to the main menu and opens the join screen (Play → Join) with its code input focused.</summary>
    private static TMPro.TMP_InputField OpenJoinScreen()
    {
        BootToMainMenu();
        Press(RewiredConsts.Action.MenuConfirm);
        ChooseTape("TopLevel", 2);
        var join = LivingRoomUi.Instance.GetComponentInChildren<JoinGameUi>(true);
        var input = join.GetComponentInChildren<TMPro.TMP_InputField>(true);
        Assert.True(Engine.RunUntil(() => input.isFocused, 10f), "the join screen's code input did not open");
        return input;
    }

    [Fact]
    public void ACodeTypedOnTheJoinScreenJoinsAnotherGamesRoomAsARemoteClient()
    {
        // Another copy of the game hosts room QWER.
        var host = new RemotePeer("Host", Guid.NewGuid().ToString());
        // A separate peer plays the host and creates room QWER.
        Assert.True(host.CreateRoom("QWER", new RoomOptions { MaxPlayers = 20, PublishUserId = true }));
        // The host's room properties include the game mode, which the joining game must take from
        // the room.
        host.CurrentRoom.SetCustomProperties(new Hashtable { { "remote_play_version", 2 }, { "host_platform", "STEAM" }, { "game_mode", (int)GameMode.PickARiff }, { "number_of_rounds", 4 }, { "game_state", (byte)State.WaitingForPlayersToJoin } });

        var input = OpenJoinScreen();
        // Traced keys: q, 3, w, x, backspace, e, r. The digit is dropped and backspace removes x,
        // leaving "qwer", which is upper-cased to QWER; the newline submits.
        Type("q3wx\ber\n");
        Assert.Equal("QWER", input.text);
        Assert.True(Engine.RunUntil(() => PhotonNetwork.InRoom && GameState == State.WaitingForPlayersToJoin, 20f), "the game did not join the room");
        Assert.Equal("QWER", PhotonNetwork.CurrentRoom.Name);
        Assert.True(GameDataHelper.Instance.IsRemoteClient());
        Assert.Equal(GameMode.PickARiff, GameDataHelper.Instance.GetGameMode());
        // The hosting peer stays master client, and the room now holds two players.
        Assert.Equal(host.ActorNumber, PhotonNetwork.MasterClient.ActorNumber);
        Assert.Equal(2, host.CurrentRoom.PlayerCount);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AWrongCodeShowsRoomNotFound()
    {
        OpenJoinScreen();
        Type("zzzz\n");
        Assert.True(Engine.RunUntil(() => AlertUi.Instance.IsOpen(), 20f), "no alert");
        // The typed code is shown upper-cased in the alert.
        Assert.Contains("ZZZZ", string.Join(" ", AlertUi.Instance.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text)));
        Assert.Equal("HOST NOT FOUND!", AlertUi.Instance.transform.Find("Ui/Header").GetComponent<TMPro.TMP_Text>().text);
        Assert.False(PhotonNetwork.InRoom);

        // Got it: the alert closes and the main menu takes the keys again.
        Frames(1f);
        // Confirming closes the alert, and the main menu takes the keys again.
        Press(RewiredConsts.Action.MenuConfirm);
        Assert.True(Engine.RunUntil(() => !AlertUi.Instance.IsOpen() && MainMenuUp(), 20f), "the alert did not close to the main menu");
        Assert.Empty(Errors);
    }
}
