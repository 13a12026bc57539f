/*
 * Drives whole rounds and games end to end, with remote peers acting as the players' phones. Each
 * test starts or hosts a game, then steps the game on the simulated clock until a given state is
 * reached. In between, the phones send riffs, picks and votes, and the test checks room
 * properties, the events the phones received, the game's data and the on-screen UI. The steps
 * follow the game's states in order: riff time, playback, voting, results, then the next round or
 * the end of the game. Every wait has a limit in seconds, so a state that never comes fails the
 * test instead of hanging, and each test ends by asserting that no errors were logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using EventType = LocalPlayWebGameManager.LocalPlayEventType;
using State = LocalPlayWebGameManager.GameState;
using Object = UnityEngine.Object;
using static SubmittedDub.DubPlaybackHelper.DubPlaybackType;

/// <summary>Whole rounds and games, from the main menu, through the game's own classes on the simulated clock, with
/// Photon remote peers as the players' phones.</summary>
public class GameTests : GameRun
{
    public GameTests(ITestOutputHelper output) : base(output) { }

    [Fact]
    public void AWriteARiffRound()
    {
        // The three names become phones in that order. The settings lambda turns on native
        // text-to-speech and the strict profanity filter, which the later checks on Ana's riff
        // depend on.
        var phones = StartGame(GameMode.EnterRiff, new[] { "Ana", "Bob", "Cyd" }, s => { s.useNativeTts = true; s.profanityFilterType = ProfanityFilterType.Strict; });
        var (ana, bob, cyd) = (phones[0], phones[1], phones[2]);

        // The clip plays with its subtitles, the line to riff marked.
        string clip = (string)PhotonNetwork.CurrentRoom.CustomProperties["currentClip"];
        // The room publishes the chosen clip, which must be one of the files in the VideoClips
        // streaming assets folder; its subtitle file then supplies the expected lines.
        Assert.Contains(clip, Utils.GetClipsFromStreamingAssetsFolder("VideoClips"));
        var srt = new SRTParser(clip);
        var shown = new HashSet<string>();
        // Each line is shown only for a while, so the subtitle is sampled on every step and
        // collected into a set. Sampling stops when riff time begins, and the test fails if that
        // takes more than 30 seconds.
        Assert.True(Engine.RunUntil(() => { shown.Add(RoundPhones.Subtitle()); return GameState == State.UserSubmittingDubs; }, 30f), "no riff time");
        Assert.Contains(srt.GetFirstSubtitle().Text, shown);
        // The line to riff is shown with the placeholder appended, so the match is by prefix plus
        // containment rather than by equality.
        Assert.Contains(shown, t => t.StartsWith(srt.GetDubBlock().Text) && t.Contains("[Insert Riff Here]"));
        // Ana gets exactly one riff-time event, so riff time is announced once.
        Assert.Single(ana.Got(EventType.EnterDubTime));

        // Each phone's riff is taken: the bad word hidden, the inline effect split out, the rest spoken by the TTS.
        Frames(1.5f);
        // Ana's riff holds one word the strict filter catches and one inline effect in
        // parentheses, so it exercises both the filter and the splitting into playback pieces.
        ana.Riff("darn it, the vault (honk) is empty");
        bob.Riff("I brought snacks");
        cyd.Riff("Who ate my sandwich");
        RunTo(State.PlayingBackSubmittedDubs, 10f);
        var dubs = GameDataHelper.Instance.GetApprovedDeduplicatedCurrentRoundDubs().ToDictionary(d => d.playerIDs[0]);
        // Besides the three phones, the approved dubs include one from RIFF_BOT. The keys are
        // sorted because the order of submission is not fixed.
        Assert.Equal(new[] { ana.PlayerId(), bob.PlayerId(), cyd.PlayerId(), "RIFF_BOT" }.OrderBy(x => x), dubs.Keys.OrderBy(x => x));
        var anaDub = dubs[ana.PlayerId()];
        Assert.DoesNotContain("darn", anaDub.displayText);
        // The display text drops the filtered word and capitalises the effect name.
        Assert.EndsWith("it, the vault (Honk) is empty", anaDub.displayText);
        // The spoken text instead keeps the effect in lower case and replaces the filtered word
        // with "(censored)".
        Assert.Equal("(censored) it, the vault (honk) is empty", anaDub.dubText);   // the hidden word bleeped
        // Traced through "(censored) it, the vault (honk) is empty", the pieces are: the bleep
        // effect, the speech "it, the vault", the honk effect, then the speech "is empty".
        Assert.Equal(new[] { Sfx, TTS, Sfx, TTS }, anaDub.toPlayback.Select(p => p.playbackType));
        // The audio clips are filled in after the dubs are created. The test therefore waits up to
        // two seconds for every piece of every dub to have one.
        Assert.True(Engine.RunUntil(() => dubs.Values.All(d => d.toPlayback.All(p => p.audioClip != null)), 2f), "the riffs were not spoken");
        // Bob's riff has no effect, so it is a single speech piece, and its length shows that real
        // speech was made.
        Assert.True(dubs[bob.PlayerId()].toPlayback.Single().audioClip.length > 0.5f);

        // Played back over the clip, each riff in the subtitle line after the clip's own line and heard (an active source).
        var played = new HashSet<string>();
        // Keeping Bob's clip lets the loop below look for an AudioSource that is playing exactly
        // that clip.
        var bobClip = dubs[bob.PlayerId()].toPlayback.Single().audioClip;
        bool heard = false;
        Assert.True(Engine.RunUntil(() =>
        {
            played.Add(RoundPhones.Subtitle());
            // The flag is or-ed so that a brief playback, once seen, stays counted.
            heard |= Object.FindObjectsOfType<AudioSource>().Any(a => a.clip == bobClip && a.isPlaying);
            return GameState == State.VotingOnDubs;
        }, 60f), "no vote: " + GameState);
        Assert.True(heard, "Bob's riff was not heard");
        foreach (var dub in dubs.Values)
            Assert.Contains(srt.GetDubBlock().Text + " " + dub.displayText, played);

        // Votes: Bob's riff gets two, Cyd's one.
        Frames(1.5f);
        // VoteTime carries one dictionary per dub, holding its authors in "playerIDs" and its vote
        // id in "id". Mapping the first author to the id lets each phone vote for a player.
        var voteDubs = (Dictionary<string, Dictionary<string, object>>)Assert.Single(ana.Got(EventType.VoteTime)).CustomData;
        var idOf = voteDubs.Values.ToDictionary(d => ((string[])d["playerIDs"])[0], d => (string)d["id"]);
        // Ana and Cyd vote for Bob and Bob votes for Cyd, giving Bob two votes, Cyd one and Ana
        // none.
        ana.Vote(idOf[bob.PlayerId()]);
        bob.Vote(idOf[cyd.PlayerId()]);
        cyd.Vote(idOf[bob.PlayerId()]);
        RunTo(State.DisplayingVotingResults, 5f);

        // The round's scores shown on the cards and sent to the room, one by one.
        var results = Object.FindObjectOfType<RoundResultsUi>();
        // Scores are shown one event per dub, four counting Riff Bot's, so the wait counts the
        // events.
        Assert.True(Engine.RunUntil(() => ana.Got(EventType.DisplayingIndividualRoundScore).Count == 4, 60f), "the scores were not all shown");
        Assert.Equal("Round 1 Results", results.transform.Find("Ui/Header").GetComponent<TMPro.TMP_Text>().text);
        var scores = ana.Got(EventType.DisplayingIndividualRoundScore).Select(e => (Dictionary<string, object>)e.CustomData)
            .ToDictionary(d => (string)d["userId"], d => ((int)d["score"], (int)d["numVotes"]));
        Assert.Equal(2, scores[bob.PlayerId()].Item2);
        Assert.Equal(1, scores[cyd.PlayerId()].Item2);
        Assert.Equal(0, scores[ana.PlayerId()].Item2);
        // Points follow the vote counts: Bob's two beat Cyd's one, which beats Ana's none.
        Assert.True(scores[bob.PlayerId()].Item1 > scores[cyd.PlayerId()].Item1 && scores[cyd.PlayerId()].Item1 > scores[ana.PlayerId()].Item1);
        // Inactive cards are included, since a card may not be shown yet when the text is read.
        var cardTexts = results.GetComponentsInChildren<RoundResultsCard>(true).Select(c => c.transform.Find("Dub").GetComponent<TMPro.TMP_Text>().text).ToList();
        Assert.Contains("I brought snacks", cardTexts);

        // And on to the next round.
        RunTo(State.NextRound, 60f);
        Assert.Equal(2, GameDataHelper.Instance.GetCurrentRound());
        // The round counter moves to 2 in the game's data and reaches Ana's copy of the room
        // within a second.
        Assert.True(Engine.RunUntil(() => 2.Equals(ana.CurrentRoom.CustomProperties["current_round"]), 1f));
        Assert.Empty(Errors);
    }

    [Fact]
    public void AWholeGameFromTheMenuToTheCreditsAndBack()
    {
        var phones = StartGame(GameMode.EnterRiff, new[] { "Ana", "Bob", "Cyd" }, s => s.useNativeTts = true);
        // Three rounds are played in a row, and the game ends after the third.
        for (int round = 1; round <= 3; round++) PlayRound(phones, round);
        // The final results and the winner, The End clip, the credits with the players in the cast.
        var results = Object.FindObjectOfType<RoundResultsUi>();
        // The winner event arrives once the final results are up, and the header then reads "Final
        // Results".
        Assert.True(Engine.RunUntil(() => phones[0].Got(EventType.GameOverWinner).Count > 0, 60f), "no winner");
        Assert.Equal("Final Results", results.transform.Find("Ui/Header").GetComponent<TMPro.TMP_Text>().text);
        var scores = GameDataHelper.Instance.GetEndOfGameScores();
        // The highest total score belongs to the second phone, and the winner event sent to the
        // third phone names the same player.
        Assert.Equal(phones[1].PlayerId(), scores.OrderByDescending(e => e.totalScore).First().userId);
        Assert.Equal(phones[1].PlayerId(), (string)phones[2].Got(EventType.GameOverWinner).Single().CustomData);
        string theEnd = (string)phones[0].CurrentRoom.CustomProperties["theEndClip"];
        // The closing clip comes from the TheEndClips folder and, like the round clip, is
        // published as a room property.
        Assert.Contains(theEnd, Utils.GetClipsFromStreamingAssetsFolder("TheEndClips"));
        var theEndVideo = Object.FindObjectOfType<TheEndVideo>();
        Assert.True(Engine.RunUntil(() => theEndVideo.IsVideoPrepared(), 30f), "The End did not play");
        Assert.True(Engine.RunUntil(() => phones[0].Got(EventType.PlayCredits).Count > 0, 30f), "no credits");
        // The credits event must come only after The End video has finished.
        Assert.True(theEndVideo.IsVideoComplete(), "the credits came before The End was over");
        var cast = Object.FindObjectOfType<CreditsUi>().transform.Find("Ui/Scroll/Cast/Names").GetComponent<TMPro.TMP_Text>();
        RunTo(State.WaitingForNextGame, 120f);
        // The cast is read after the wait for the next game, and the names appear there in
        // capitals.
        foreach (var name in new[] { "ANA", "BOB", "CYD" }) Assert.Contains(name, cast.text);
        // Only one ready-for-next-game event is sent.
        Assert.Single(phones[2].Got(EventType.ReadyForNextGameEvent));

        // Quit to the menu from the end-of-game buttons.
        var buttons = Manager.GetComponentInChildren<LocalPlayWebNextGameUi>().transform.Find("Buttons").GetComponent<MenuButtonGroup>();
        Assert.True(Engine.RunUntil(() => buttons.isActiveAndEnabled, 5f));
        // One more frame passes before the key press, once the buttons are active.
        Frames(1);
        Press(RewiredConsts.Action.MenuUp);
        // One step up from the default selection lands on the Quit button.
        Assert.Equal("Quit", buttons.StoreButtons()[buttons.GetSelectedIndex()].name);
        Press(RewiredConsts.Action.MenuConfirm);
        // Quitting leaves the Photon room as well as returning to the main menu.
        Assert.True(Engine.RunUntil(() => MainMenuUp() && !PhotonNetwork.InRoom, 30f), "not back at the menu");
        Assert.NotEmpty(phones[0].Got(EventType.DisconnectGameOver));   // told at the quit, and again as the host leaves
        Assert.Equal(State.Inactive, GameState);
        Frames(2);
        Assert.Empty(Errors);
    }

    /// <summary>
    /// Uses the most recent VoteTime event, so it also works in later rounds. Last throws if the
    /// phone has had no VoteTime yet, so call it only after voting has begun.
    /// </summary>
    private static Dictionary<string, string> VoteIds(RemotePeer phone) =>
        ((Dictionary<string, Dictionary<string, object>>)phone.Got(EventType.VoteTime).Last().CustomData).Values
            .ToDictionary(d => ((string[])d["playerIDs"])[0], d => (string)d["id"]);

    [Fact]
    public void ABlankRiffIsKeptWithNothingToPlayAndTheRoundGoesOn()
    {
        // (With the two-second countdown between riffs.)
        var phones = StartGame(GameMode.EnterRiff, new[] { "Ana", "Bob", "Cyd" }, s => { s.useNativeTts = true; s.delayBetweenRiffs = true; });
        RunTo(State.UserSubmittingDubs);
        Frames(1.5f);
        // A riff of only spaces is submitted as a blank riff.
        phones[0].Riff("   ");
        phones[1].Riff("Ready when you are");
        phones[2].Riff("Not me");
        // The blank riff counts as submitted, so playback starts without a timeout.
        RunTo(State.PlayingBackSubmittedDubs, 5f);   // all three taken: no one is waited for
        // This reads the deduplicated dubs, not only the approved ones.
        var blank = GameDataHelper.Instance.GetDeduplicatedCurrentRoundDubs().Single(d => d.playerIDs[0] == phones[0].PlayerId());
        // The blank riff is trimmed to an empty display text, has no playback pieces and makes no
        // text-to-speech request.
        Assert.Equal("", blank.displayText);
        Assert.Empty(blank.toPlayback);
        Assert.False(blank.usingTts);
        var countdown = Object.FindObjectOfType<TwoSecondCountdownAnimation>();
        int countdowns = 0;
        bool was = false;
        // Countdowns are counted on rising edges of the countdown image's enabled flag, so one
        // countdown held over many frames counts once.
        Assert.True(Engine.RunUntil(() =>
        {
            bool on = countdown.GetComponent<UnityEngine.UI.Image>().enabled;
            if (on && !was) countdowns++;
            was = on;
            return GameState == State.VotingOnDubs;
        }, 60f));
        Assert.Equal(3, countdowns);   // before each riff after the first (Riff Bot's too)
        Frames(1.5f);
        var ids = VoteIds(phones[1]);
        // Bob votes for Cyd and every other phone votes for Bob, so no phone votes for its own
        // riff.
        foreach (var phone in phones) phone.Vote(ids[phones[phone == phones[1] ? 2 : 1].PlayerId()]);
        RunTo(State.DisplayingVotingResults, 5f);
        RunTo(State.NextRound, 60f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void APlayerWhoDropsMidRoundIsWaitedForUntilHeHasMissedAWholeInputTime()
    {
        var phones = StartGame(GameMode.EnterRiff, new[] { "Ana", "Bob", "Cyd" }, s => s.useNativeTts = true, GameVisibility.Public);
        var (ana, bob, cyd) = (phones[0], phones[1], phones[2]);
        RunTo(State.UserSubmittingDubs);
        Frames(1.5f);
        // Bob leaves after riff time has begun.
        bob.Leave();
        ana.Riff("Where did Bob go");
        cyd.Riff("He took the snacks");
        Frames(5f);
        // Bob was there when the riff time began: he is waited for until it is up.
        Assert.Equal(State.UserSubmittingDubs, GameState);
        // Only Bob is still awaited, because Ana and Cyd have riffed.
        Assert.Equal(new[] { bob.PlayerId() }, GameDataHelper.Instance.GetWaitingInputForPlayerIds());
        // For twenty more seconds the state stays at riff time, because Bob is still awaited.
        Assert.False(Engine.RunUntil(() => GameState != State.UserSubmittingDubs, 20f));
        RunTo(State.PlayingBackSubmittedDubs, 10f);
        RunTo(State.VotingOnDubs, 60f);
        Frames(1.5f);
        var ids = VoteIds(ana);
        // Bob submitted nothing, so the vote offers no riff of his.
        Assert.False(ids.ContainsKey(bob.PlayerId()));
        ana.Vote(ids[cyd.PlayerId()]);
        cyd.Vote(ids[ana.PlayerId()]);
        // Gone when the vote began, he is still waited for until its time is up ...
        Assert.False(Engine.RunUntil(() => GameState != State.VotingOnDubs, 10f));
        RunTo(State.DisplayingVotingResults, 10f);
        // ... but having missed a whole input time, not in the next round.
        RunTo(State.UserSubmittingDubs, 90f);
        Frames(1.5f);
        ana.Riff("Still no Bob");
        cyd.Riff("More snacks for us");
        // Playback begins within two seconds of their riffs, so Bob is no longer waited for.
        RunTo(State.PlayingBackSubmittedDubs, 2f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void RiffForMeAndTheRiffBotPlayTheClipsRecordedRiffs()
    {
        // Only two phones play, with riff-for-me allowed.
        var phones = StartGame(GameMode.EnterRiff, new[] { "Ana", "Bob" }, s => { s.useNativeTts = true; s.allowRiffForMe = true; });
        var (ana, bob) = (phones[0], phones[1]);
        string clip = (string)PhotonNetwork.CurrentRoom.CustomProperties["currentClip"];
        // The clip's recorded riffs are in a folder named after the clip without ".mp4". Each .txt
        // file holds one riff's text and is trimmed before comparison.
        var folder = System.IO.Path.Combine(Application.streamingAssetsPath, "RiffForMe", clip.Replace(".mp4", ""));
        var recorded = System.IO.Directory.GetFiles(folder, "*.txt").Select(f => System.IO.File.ReadAllText(f).Trim()).ToList();
        RunTo(State.UserSubmittingDubs);
        // The room tells the phones that riff-for-me is available for this clip.
        Assert.Equal(true, ana.CurrentRoom.CustomProperties["has_riff_for_me"]);
        Frames(1.5f);
        // Ana asks the game to riff for her instead of typing.
        ana.RiffForMe();
        bob.Riff("I wrote this one myself");
        RunTo(State.PlayingBackSubmittedDubs, 5f);

        // Ana's riff and Riff Bot's (beside two players) are the clip's recorded riffs, played from their sound files.
        var dubs = GameDataHelper.Instance.GetDeduplicatedCurrentRoundDubs().ToDictionary(d => d.playerIDs[0]);
        foreach (var id in new[] { ana.PlayerId(), "RIFF_BOT" })
        {
            var dub = dubs[id];
            Assert.True(dub.isRiffForMe);
            Assert.Contains(dub.displayText, recorded);
            // A recorded riff plays as a single piece from its sound file rather than through
            // text-to-speech.
            var piece = Assert.Single(dub.toPlayback);
            Assert.Equal(RifferAudio, piece.playbackType);
            Assert.True(Engine.RunUntil(() => piece.audioClip != null, 1f), "the riff's sound was not loaded");
            // The loaded length is compared to two decimal places.
            Assert.Equal(0.1f, piece.audioClip.length, 2);
        }
        Assert.False(dubs[bob.PlayerId()].isRiffForMe);
        // Ana and Riff Bot get different recorded riffs. The card lookup below relies on that,
        // because ToDictionary throws on duplicate texts.
        Assert.NotEqual(dubs[ana.PlayerId()].displayText, dubs["RIFF_BOT"].displayText);

        // The riffs are voted on as any other; the results show Ana's as riffed for her.
        RunTo(State.VotingOnDubs, 60f);
        Frames(1.5f);
        var ids = VoteIds(ana);
        // Three dubs are offered: the two players' and Riff Bot's.
        Assert.Equal(3, ids.Count);
        ana.Vote(ids["RIFF_BOT"]);
        bob.Vote(ids[ana.PlayerId()]);
        RunTo(State.DisplayingVotingResults, 5f);
        Assert.True(Engine.RunUntil(() => ana.Got(EventType.DisplayingIndividualRoundScore).Count == 3, 60f));
        // Only shown cards are kept, keyed by their dub text, with a flag for whether the card's
        // RiffForMe marker is on.
        var cards = Object.FindObjectOfType<RoundResultsUi>().GetComponentsInChildren<RoundResultsCard>(true).Where(c => c.gameObject.activeSelf)
            .ToDictionary(c => c.transform.Find("Dub").GetComponent<TMPro.TMP_Text>().text, c => c.transform.Find("RiffForMe").gameObject.activeSelf);
        Assert.True(cards[dubs[ana.PlayerId()].displayText]);
        Assert.False(cards[dubs["RIFF_BOT"].displayText]);   // Riff Bot's riffs are always its own
        Assert.False(cards["I wrote this one myself"]);
        RunTo(State.NextRound, 60f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void APickARiffRoundDealsHandsRefreshesOneAndPlaysThePicks()
    {
        var phones = StartGame(GameMode.PickARiff, new[] { "Ana", "Bob", "Cyd" }, s => s.useNativeTts = true);
        var (ana, bob, cyd) = (phones[0], phones[1], phones[2]);
        RunTo(State.UserSubmittingDubs);
        Frames(0.5f);

        // A hand for each player, of riffs from PickARiff/, none dealt twice.
        var riffTexts = System.IO.Directory.GetFiles(System.IO.Path.Combine(Application.streamingAssetsPath, "PickARiff"), "*.txt")
            .Select(f => System.IO.File.ReadAllText(f)).ToList();
        // The PickARiffTime data maps each player id to a hand, and each hand maps a card id to
        // the card's text.
        var hands = (Dictionary<string, Dictionary<string, string>>)((Dictionary<string, object>)Assert.Single(ana.Got(EventType.PickARiffTime)).CustomData)["hands"];
        Assert.Equal(new[] { ana.PlayerId(), bob.PlayerId(), cyd.PlayerId() }.OrderBy(x => x), hands.Keys.OrderBy(x => x));
        // Each hand holds at least three cards.
        Assert.All(hands.Values, h => Assert.True(h.Count >= 3));
        Assert.All(hands.Values.SelectMany(h => h.Values), t => Assert.Contains(t, riffTexts));
        // The total card count equals the number of distinct card ids, so no card id is in two
        // hands.
        Assert.Equal(hands.Values.Sum(h => h.Count), hands.Values.SelectMany(h => h.Keys).Distinct().Count());

        // Ana asks for a new hand: she gets other riffs, the others keep theirs.
        ana.RefreshHand();
        Frames(0.5f);
        // The refresh response also reaches Bob and carries every player's hand.
        var refreshed = (Dictionary<string, Dictionary<string, string>>)((Dictionary<string, object>)Assert.Single(bob.Got(EventType.PickARiffRefreshHandResponse)).CustomData)["hands"];
        // Ana's new hand shares no card id with her old one, while Bob's keys are unchanged.
        Assert.Empty(refreshed[ana.PlayerId()].Keys.Intersect(hands[ana.PlayerId()].Keys));
        Assert.Equal(hands[bob.PlayerId()].Keys, refreshed[bob.PlayerId()].Keys);

        // The picks are taken and played back over the clip, each with its recording (PickARiff/*.wav).
        var picks = new Dictionary<string, string>
        {
            { ana.PlayerId(), refreshed[ana.PlayerId()].Keys.First() }, { bob.PlayerId(), hands[bob.PlayerId()].Keys.First() }, { cyd.PlayerId(), hands[cyd.PlayerId()].Keys.Last() }
        };
        // Ana picks from her new hand, Bob his first card and Cyd his last.
        foreach (var phone in phones) phone.Pick(picks[phone.PlayerId()]);
        RunTo(State.PlayingBackSubmittedDubs, 5f);
        var dubs = GameDataHelper.Instance.GetDeduplicatedCurrentRoundDubs().ToDictionary(d => d.playerIDs[0]);
        foreach (var phone in phones)
        {
            // The picked texts are looked up in the refreshed hands, which hold Ana's new cards
            // and the others' current hands.
            var text = refreshed[phone.PlayerId()][picks[phone.PlayerId()]];
            Assert.Equal(text.Trim(), dubs[phone.PlayerId()].displayText);
            Assert.Equal(RifferAudio, Assert.Single(dubs[phone.PlayerId()].toPlayback).playbackType);
        }
        var played = new HashSet<string>();
        Assert.True(Engine.RunUntil(() => { played.Add(RoundPhones.Subtitle()); return GameState == State.VotingOnDubs; }, 60f));
        // Each pick is shown at the end of a subtitle line during playback.
        foreach (var dub in dubs.Values) Assert.Contains(played, t => t.EndsWith(dub.displayText));
        Frames(1.5f);
        var ids = VoteIds(ana);
        // Bob votes for Ana and every other phone votes for Bob.
        foreach (var phone in phones) phone.Vote(ids[(phone == bob ? ana : bob).PlayerId()]);
        RunTo(State.DisplayingVotingResults, 5f);
        RunTo(State.NextRound, 60f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AModeratorApprovesAndRejectsRiffsAndTheAudienceVotes()
    {
        // The game is hosted with a moderation password, and nobody has started it yet.
        string code = HostRoom(GameMode.EnterRiff, s => { s.useNativeTts = true; s.moderationPassword = "secret"; });
        var phones = new[] { "Ana", "Bob", "Cyd", "Dee", "Eve", "Fay" }.Select(n => Phones.Join(code, n)).ToList();
        // The seventh phone to join becomes the audience.
        var gus = Phones.Join(code, "Gus");   // past six players: the audience
        var mod = new RemotePeer("Mod", Guid.NewGuid().ToString());
        // The moderator's peer marks itself as moderator through its player properties before
        // joining.
        mod.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "WTD_PLAYER_ID", "moderator-1" }, { "MODERATOR", true } });
        Assert.True(mod.JoinRoom(code));
        Frames(1);

        // The moderator logs in with the room's password (a wrong one first).
        mod.Moderate(ModerationEventType.VerifyPassword, new { password = "guess", playerId = "moderator-1" });
        Frames(0.5f);
        // A wrong password is answered with InvalidPassword.
        Assert.Contains(mod.Moderation(), m => m.type == ModerationEventType.InvalidPassword);
        mod.Moderate(ModerationEventType.VerifyPassword, new { password = "secret", playerId = "moderator-1" });
        Frames(0.5f);
        // The valid login echoes the moderator's player id.
        Assert.Contains(mod.Moderation(), m => m.type == ModerationEventType.ValidLogin && m.json.Contains("moderator-1"));
        Assert.True(GameDataHelper.Instance.HasModerator());
        Assert.True(mod.InRoom);
        // Only Gus is listed as audience.
        Assert.Equal(new[] { gus.PlayerId() }, Object.FindObjectOfType<LocalPlayWebWaitForPlayersToJoinProjectorUi>().GetAudience().Select(p => p.GetInternalPlayerID()));

        phones[0].Send(EventType.ClientTriggeredStartGame);
        RunTo(State.UserSubmittingDubs, 90f);
        Frames(1.5f);
        // Riff returns each riff's id, which the approvals below must name.
        var ids = phones.ToDictionary(p => p.PlayerId(), p => p.Riff(p.LocalPlayer.NickName + " says hi"));
        Frames(1f);
        // The riffs wait for the moderator; Bob's is rejected, the rest approved.
        Assert.True(GameDataHelper.Instance.WaitingForModeration());
        Assert.Equal(State.UserSubmittingDubs, GameState);
        // Each approval repeats the password and names the player and riff id; only Bob's is
        // marked rejected.
        foreach (var p in phones)
            mod.Moderate(ModerationEventType.ApprovalSubmitted, new { password = "secret", rejected = p == phones[1], playerID = p.PlayerId(), id = ids[p.PlayerId()] });
        RunTo(State.PlayingBackSubmittedDubs, 5f);
        var approved = GameDataHelper.Instance.GetApprovedDeduplicatedCurrentRoundDubs().Select(d => d.playerIDs[0]).ToList();
        Assert.DoesNotContain(phones[1].PlayerId(), approved);
        // Five riffs are approved and Bob's is not among them.
        Assert.Equal(5, approved.Count);

        // The players vote, and so does the audience.
        RunTo(State.VotingOnDubs, 90f);
        Frames(1.5f);
        var voteIds = VoteIds(gus);
        Assert.False(voteIds.ContainsKey(phones[1].PlayerId()));
        // Ana votes for Dee and the other five vote for Ana, which gives Ana five votes.
        foreach (var p in phones) p.Vote(voteIds[(p == phones[0] ? phones[3] : phones[0]).PlayerId()]);
        // Gus's vote for Cyd is counted separately as an audience vote.
        gus.Vote(voteIds[phones[2].PlayerId()]);
        RunTo(State.DisplayingVotingResults, 5f);
        // Six score events are shown, one per player.
        Assert.True(Engine.RunUntil(() => phones[0].Got(EventType.DisplayingIndividualRoundScore).Count == 6, 90f));
        var scores = phones[0].Got(EventType.DisplayingIndividualRoundScore).Select(e => (Dictionary<string, object>)e.CustomData).ToDictionary(d => (string)d["userId"]);
        Assert.Equal(1, scores[phones[2].PlayerId()]["audienceVotes"]);
        Assert.Equal(5, scores[phones[0].PlayerId()]["numVotes"]);
        // Bob's rejected riff scores nothing, and his card shows the blocked text.
        Assert.Equal(0, scores[phones[1].PlayerId()]["score"]);
        var cards = Object.FindObjectOfType<RoundResultsUi>().GetComponentsInChildren<RoundResultsCard>(true).Select(c => c.transform.Find("Dub").GetComponent<TMPro.TMP_Text>().text);
        Assert.Contains("[Blocked by Moderator]", cards);
        RunTo(State.NextRound, 90f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ANewGameWithTheSamePlayers()
    {
        var phones = StartGame(GameMode.EnterRiff, new[] { "Ana", "Bob", "Cyd" }, s => s.useNativeTts = true);
        string code = PhotonNetwork.CurrentRoom.Name;
        // The player list is captured once the game has ended.
        var players = (string)null;
        var buttons = PlayToTheEnd(phones);
        // The player ids come from the room property, in order, for comparison with the new game.
        players = string.Join(",", PlayerAndColor.Deserialize(PhotonNetwork.CurrentRoom.CustomProperties["players_and_color"]).Select(p => p.playerId));
        // The end screen selects SAME PLAYERS by default.
        Assert.Equal("SAME PLAYERS", buttons.StoreButtons()[buttons.GetSelectedIndex()].GetComponentInChildren<TMPro.TMP_Text>().text);
        Press(RewiredConsts.Action.MenuConfirm);
        Frames(0.5f);
        // Choosing it sends one countdown event to the phones, and the count on screen starts at
        // "3".
        Assert.Single(phones[0].Got(EventType.ServerTriggerNewGameCountdown));
        Assert.Equal("3", Object.FindObjectOfType<CreditsUi>().transform.Find("Ui/NextGame/Count").GetComponent<TMPro.TMP_Text>().text);

        // After the countdown, round 1 of a new game in the same room, with the same players and fresh scores.
        RunTo(State.UserSubmittingDubs, 60f);
        // The new game starts at round 1 in the same room with the same players in the same order.
        Assert.Equal(1, GameDataHelper.Instance.GetCurrentRound());
        Assert.Equal(code, PhotonNetwork.CurrentRoom.Name);
        Assert.Equal(players, string.Join(",", PlayerAndColor.Deserialize(PhotonNetwork.CurrentRoom.CustomProperties["players_and_color"]).Select(p => p.playerId)));
        // Every leaderboard total is reset to zero.
        Assert.All(GameDataHelper.Instance.GetCurrentLeaderboardEntries(), e => Assert.Equal(0, e.totalScore));
        PlayRound(phones, 1);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ANewGameWithNewPlayers()
    {
        var phones = StartGame(GameMode.EnterRiff, new[] { "Ana", "Bob", "Cyd" }, s => s.useNativeTts = true);
        string code = PhotonNetwork.CurrentRoom.Name;
        var buttons = PlayToTheEnd(phones);
        // One step down from the default selection is NewPlayers.
        Press(RewiredConsts.Action.MenuDown);
        Assert.Equal("NewPlayers", buttons.StoreButtons()[buttons.GetSelectedIndex()].name);
        Press(RewiredConsts.Action.MenuConfirm);

        // A new room with a new code; its lobby fills with new phones.
        Assert.True(Engine.RunUntil(() => PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name != code && GameState == State.WaitingForPlayersToJoin, 30f), "no new lobby");
        // The old phones are told once that the game is over.
        Assert.Single(phones[0].Got(EventType.DisconnectGameOver));
        Frames(1);
        var newPhones = new[] { "Hal", "Ivy" }.Select(n => Phones.Join(PhotonNetwork.CurrentRoom.Name, n)).ToList();
        Frames(1);
        // The new lobby lists only the new players, in capitals and in order of joining.
        Assert.Equal(new[] { "HAL", "IVY" }, newPhones[0].NameList());
        newPhones[0].Send(EventType.ClientTriggeredStartGame);
        RunTo(State.UserSubmittingDubs, 90f);
        // The new game's players are the two new phones followed by RIFF_BOT.
        Assert.Equal(new[] { newPhones[0].PlayerId(), newPhones[1].PlayerId(), "RIFF_BOT" },
            PlayerAndColor.Deserialize(PhotonNetwork.CurrentRoom.CustomProperties["players_and_color"]).Select(p => p.playerId));
        Assert.Empty(Errors);
    }
}
