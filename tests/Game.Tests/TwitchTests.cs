/*
 * Drives whole games with Twitch turned on and plays the viewers' part by injecting chat lines.
 * The first test goes through the options menu to enter the access code. The others switch Twitch
 * on through the settings callback of StartGame. Then they read the vote cards on screen and
 * answer them in chat. Results are checked through the phones' events, the round's dubs and the
 * room properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using EventType = LocalPlayWebGameManager.LocalPlayEventType;
using State = LocalPlayWebGameManager.GameState;
using Object = UnityEngine.Object;

/// <summary>Twitch: turned on from the options menu; its chat (lines injected into the chat client stand-in) plays
/// Pick-a-Riff, votes on the riffs and picks the next clip.</summary>
public class TwitchTests : GameRun
{
    public TwitchTests(ITestOutputHelper output) : base(output) { }

    [Fact]
    public void TwitchIsTurnedOnInTheOptionsWithAnAccessCodeAndStaysOnAfterARestart()
    {
        StartWebServices();   // Twitch's user check: the accounts of its twitch-users.txt
        BootToMainMenu();
        Choose(LocalPlayWebMenu.Instance.GetComponentInChildren<MenuButtonGroup>(), "Options");
        var options = LivingRoomUi.Instance.GetComponentInChildren<OptionsMenu>(true);
        Choose(options.transform.Find("Ui/TopLevel/Group").GetComponent<MenuButtonGroup>(), "streamingSettingsButton");
        Choose(options.transform.Find("Ui/Streaming/Group").GetComponent<MenuButtonGroup>(), "twitchAudienceIntegration");

        // The modal opens with its code input focused; a wrong code shows the error, the right one connects the channel.
        var modal = options.GetComponentInChildren<TwitchIntegrationModal>(true);
        var input = modal.GetComponentInChildren<TMPro.TMP_InputField>(true);
        Assert.True(Engine.RunUntil(() => input.isFocused, 5f), "the Twitch modal's code input did not open");
        // The newline submits the code, just as Enter would.
        Type("nope\n");
        var error = modal.transform.Find("Error").gameObject;
        Assert.True(Engine.RunUntil(() => error.activeSelf, 5f), "a wrong code showed no error");
        Assert.False(SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup());
        // The four backspaces erase "nope", which is still in the field, before the right code is
        // typed.
        Type("\b\b\b\bstreamertoken0002\n");
        Assert.True(Engine.RunUntil(() => SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup(), 5f), "the channel was not connected");
        Assert.False(error.activeSelf);
        // The modal shows the channel in capitals, while the stored setting keeps its own casing.
        Assert.Equal("CANAL CONECTADO: COUCHSTREAMERSUPREME", modal.transform.Find("Channel").GetComponent<TMPro.TMP_Text>().text);

        // Back to the streaming options (now with Twitch's own options) and out of the menu; after a restart it is on.
        Press(RewiredConsts.Action.MenuBack);
        var streaming = options.transform.Find("Ui/Streaming/Group").GetComponent<MenuButtonGroup>();
        Assert.True(Engine.RunUntil(() => !modal.gameObject.activeSelf && streaming.isActiveAndEnabled, 5f), "the modal did not close");
        Assert.Contains(streaming.StoreButtons(), b => b.name == "twitchPlaysPAR");
        Choose(streaming, "backRect");
        Choose(options.transform.Find("Ui/TopLevel/Group").GetComponent<MenuButtonGroup>(), "backButtonRect");
        Assert.True(Engine.RunUntil(MainMenuUp, 10f), "the options did not close");
        // After the restart, the settings come only from what was saved.
        Restart();
        BootToMainMenu();
        Assert.True(SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup());
        Assert.Equal("CouchStreamerSupreme", SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel);
        Assert.Empty(Errors);
    }

    /// <summary>
    /// Settings callback for StartGame; each test adds the Twitch option it needs on top.
    /// </summary>
    private static void TwitchOn(SaveDataGameSettings s)
    {
        s.useNativeTts = true;
        s.useTwitchIntegration = true;
        s.twitchIntegrationChannel = "RiffChannel";
    }

    /// <summary>Chat lines, one viewer each.</summary>
    private static void Chat(params string[] lines)
    {
        // Every line comes from a different viewer ("viewer0", "viewer1", ...), so each line
        // counts as a separate vote.
        for (int i = 0; i < lines.Length; i++) TwitchChatConnect.Client.TwitchChatClient.instance.InjectChatMessage("viewer" + i, "Viewer" + i, lines[i]);
        // The wait gives the game time to read the injected lines before the test checks anything.
        Frames(0.2f);
    }

    /// <summary>The vote cards shown now: (vote label, riff text shown, tape sprite).</summary>
    private static List<(string label, string text, string sprite)> Cards()
    {
        var ui = Object.FindObjectOfType<TwitchVoteUi>();
        Assert.True(Engine.RunUntil(() => ui.IsVisible(), 3f), "no vote cards");
        // Cards with no Dub text, as clip cards have, give "" in place of the riff.
        return ui.GetComponentsInChildren<TwitchVoteCard>().Select(c => (c.transform.Find("Vote").GetComponent<TMPro.TMP_Text>().text,
            c.GetComponentsInChildren<TMPro.TMP_Text>().SingleOrDefault(t => t.name == "Dub")?.text ?? "", c.transform.Find("Vhs").GetComponent<UnityEngine.UI.Image>().sprite?.name)).ToList();
    }

    [Fact]
    public void TwitchChatPlaysPickARiffAndItsVotesAreCountedFromTheCards()
    {
        var phones = StartGame(GameMode.PickARiff, new[] { "Ana", "Bob" }, s => { TwitchOn(s); s.twitchPlaysPAR = true; });
        var (ana, bob) = (phones[0], phones[1]);
        RunTo(State.UserSubmittingDubs);

        // The chat's hand on the cards; most of the chat picks the second.
        var hand = Cards();
        Assert.True(hand.Count >= 3);
        Assert.Equal(Enumerable.Range(1, hand.Count).Select(i => "vote " + i), hand.Select(c => c.label));
        // Three lines name card 2 ("vote 2", "#2", "2") and one names card 1, so card 2 wins 3 to
        // 1. The chat's riff must then be hand[1].
        Chat("vote 2", "#2", "!vote 1", "2");
        // Each phone's hand is read from Ana's PickARiffTime event, keyed by player ID.
        var hands = (Dictionary<string, Dictionary<string, string>>)((Dictionary<string, object>)Assert.Single(ana.Got(EventType.PickARiffTime)).CustomData)["hands"];
        foreach (var phone in phones) phone.Pick(hands[phone.PlayerId()].Keys.First());
        RunTo(State.PlayingBackSubmittedDubs, 40f);
        // Dubs are keyed by their first player ID; the chat's riff is listed as "TWITCH_CHAT".
        var dubs = GameDataHelper.Instance.GetDeduplicatedCurrentRoundDubs().ToDictionary(d => d.playerIDs[0]);
        Assert.Equal(hand[1].text, dubs["TWITCH_CHAT"].displayText);

        // The players' riffs on the cards; the chat's votes count as one vote, for the riff most of it chose.
        RunTo(State.VotingOnDubs, 60f);
        // Maps each riff text to its bare number, so "vote 2" becomes "2".
        var riffs = Cards().ToDictionary(c => c.text, c => c.label.Replace("vote ", ""));
        Assert.Equal(dubs.Values.Where(d => d.playerIDs[0] != "TWITCH_CHAT").Select(d => d.displayText).OrderBy(x => x), riffs.Keys.OrderBy(x => x));
        // Two lines back Bob's riff, once as "N" and once as "vote N", and one backs Ana's. Bob's
        // wins 2 to 1 and gets the chat's single vote, so Bob 1, Ana 0.
        Chat(riffs[dubs[bob.PlayerId()].displayText], "vote " + riffs[dubs[bob.PlayerId()].displayText], riffs[dubs[ana.PlayerId()].displayText]);
        var ids = ((Dictionary<string, Dictionary<string, object>>)ana.Got(EventType.VoteTime).Last().CustomData).Values
            .ToDictionary(d => ((string[])d["playerIDs"])[0], d => (string)d["id"]);
        ana.Vote(ids["TWITCH_CHAT"]);
        // Both players vote for the chat's riff, which gives it 2.
        bob.Vote(ids["TWITCH_CHAT"]);
        // The wait ends only once one score event per dub has arrived.
        Assert.True(Engine.RunUntil(() => ana.Got(EventType.DisplayingIndividualRoundScore).Count == dubs.Count, 60f), "the scores were not all shown");
        var votes = ana.Got(EventType.DisplayingIndividualRoundScore).Select(e => (Dictionary<string, object>)e.CustomData).ToDictionary(d => (string)d["userId"], d => (int)d["numVotes"]);
        Assert.Equal(1, votes[bob.PlayerId()]);
        Assert.Equal(0, votes[ana.PlayerId()]);
        Assert.Equal(2, votes["TWITCH_CHAT"]);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheChatPicksTheNextClipFromTheCards()
    {
        var phones = StartGame(GameMode.EnterRiff, new[] { "Ana", "Bob" }, s => { TwitchOn(s); s.twitchSelectsNextClip = true; });
        RunTo(State.UserSubmittingDubs);
        var clips = Cards();
        // The clip cards are labelled "Vote" with a capital and number six, unlike the riff cards.
        Assert.Equal(new[] { "Vote 1", "Vote 2", "Vote 3", "Vote 4", "Vote 5", "Vote 6" }, clips.Select(c => c.label));
        Assert.All(clips, c => Assert.True(VideoClipThumbnailHelper.Instance.HasThumbnail(c.sprite + ".mp4")));
        // Clip 3 gets two votes and clip 1 one, so clips[2] must be the next clip.
        Chat("3", "vote 3", "1");
        Frames(1.5f);
        foreach (var phone in phones) phone.Riff("a riff");
        RunTo(State.VotingOnDubs, 60f);
        RunTo(State.PlayingVideoToDub, 120f);
        Assert.Equal(clips[2].sprite + ".mp4", (string)phones[0].CurrentRoom.CustomProperties["currentClip"]);
        RunTo(State.UserSubmittingDubs);   // the next clip's cards, after the chat's riff vote: the clips alone
        Assert.All(Cards(), c => Assert.Equal("", c.text));
        Assert.Empty(Errors);
    }
}
