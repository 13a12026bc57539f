using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using EventType = LocalPlayWebGameManager.LocalPlayEventType;
using State = LocalPlayWebGameManager.GameState;

/// <summary>The game with its web services answered by the local replacement (stubs/WebServices), started in-process.</summary>
public class WebServicesTests : GameRun
{
    public WebServicesTests(ITestOutputHelper output) : base(output) { }

    private void AssertNoServiceMissing() => Assert.DoesNotContain(Log, l => l.Contains("no local replacement") || l.Contains("text-to-speech request"));

    [Fact]
    public void AWriteARiffRoundIsSpokenByTheCloudVoiceWithTheDownloadedWordList()
    {
        StartWebServices();
        var phones = StartGame(GameMode.EnterRiff, new[] { "Ana", "Bob", "Cyd", "Dee" }, s => s.profanityFilterType = ProfanityFilterType.Strict);
        var (ana, bob, cyd, dee) = (phones[0], phones[1], phones[2], phones[3]);
        // The phones are offered the languages of the service's voices.
        var languages = (Dictionary<string, string>)ana.CurrentRoom.CustomProperties["languages"];
        Assert.Equal(WebServices.Languages.OrderBy(l => l), languages.Keys.OrderBy(l => l));

        RunTo(State.UserSubmittingDubs);
        Frames(1.5f);
        ana.Riff("blimey the vault is empty");
        bob.Riff("Bonjour mes amis", "male", "fr-FR");
        cyd.Riff("Who ate my sandwich", "female", "en-GB");
        dee.Riff("Konnichiwa minna", "male", "ja-JP");   // no voice for it
        RunTo(State.PlayingBackSubmittedDubs, 10f);
        var dubs = GameDataHelper.Instance.GetApprovedDeduplicatedCurrentRoundDubs().ToDictionary(d => d.playerIDs[0]);
        // "blimey" is only in the downloaded strict list, not in the game's own.
        Assert.DoesNotContain("blimey", dubs[ana.PlayerId()].displayText);
        Assert.Equal("(censored) the vault is empty", dubs[ana.PlayerId()].dubText);

        // Each riff's speech (Riff Bot's too, where not recorded) made by the cloud voice: at the overrides' sample rate, as long as its text; the
        // one in a language it has no voice for is refused, and the round goes on without its sound.
        var pieces = dubs.Values.Where(d => d != dubs[dee.PlayerId()]).SelectMany(d => d.toPlayback.Where(p => p.IsTts())).ToList();
        Assert.True(Engine.RunUntil(() => pieces.All(p => p.audioClip != null), 2f), "the riffs were not spoken");
        foreach (var piece in pieces)
        {
            Assert.Equal(22050, piece.audioClip.frequency);
            Assert.Equal(piece.dub.Length * WebServices.SecondsPerCharacter, piece.audioClip.length, 2);
        }
        var played = new HashSet<string>();
        Assert.True(Engine.RunUntil(() => { played.Add(RoundPhones.Subtitle()); return GameState == State.VotingOnDubs; }, 60f), "no vote: " + GameState);
        Assert.Contains(played, t => t.EndsWith("Bonjour mes amis"));
        Assert.Null(Assert.Single(dubs[dee.PlayerId()].toPlayback).audioClip);
        Assert.Contains(Log, l => l.Contains("text-to-speech request") && l.Contains("400") && l.Contains("ja-JP"));
        Assert.DoesNotContain(Log, l => l.Contains("no local replacement"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void AClipBlockedByTheOverridesIsNeverChosen()
    {
        StartWebServices();
        BootToMainMenu();
        // Blocked up to this version (1.0.0): Heist; up to 0.9 only: Rocket, which plays.
        var finder = new VideoClipFinder();
        var all = Utils.GetClipsFromStreamingAssetsFolder("VideoClips");
        var chosen = Enumerable.Range(0, all.Count * 2).Select(_ => finder.GetClip(null)).ToList();
        Assert.DoesNotContain("Heist-M-2-5.mp4", chosen);
        Assert.Equal(all.Where(c => c != "Heist-M-2-5.mp4").OrderBy(c => c), chosen.Distinct().OrderBy(c => c));
        AssertNoServiceMissing();
        Assert.Empty(Errors);
    }

    [Fact]
    public void AFinishedGamesMetricsAreStored()
    {
        var services = StartWebServices();
        PlayToTheEnd(StartGame(GameMode.EnterRiff, new[] { "Ana", "Bob", "Cyd" }));
        string file = null;
        Assert.True(Engine.RunUntil(() => (file = Directory.Exists(services.MetricsFolder)
            ? Directory.GetFiles(services.MetricsFolder, "*.json", SearchOption.AllDirectories).SingleOrDefault() : null) != null, 5f), "no metrics stored");
        Assert.Equal(Path.Combine(services.MetricsFolder, "release", "mac", DateTime.UtcNow.ToString("yyyy-MM-dd")), Path.GetDirectoryName(file));
        var data = JObject.Parse(File.ReadAllText(file));
        Assert.True((bool)data["gameComplete"]);
        Assert.Equal(3, (int)data["numberOfPlayers"]);
        Assert.InRange((int)data["ttsRequests"], 9, 12);   // three players' riffs in three rounds, and Riff Bot's where not recorded
        Assert.True((long)data["googleCloudAudioContentLength"] > 0);
        AssertNoServiceMissing();
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheTwitchLoginCheckKicksAnUnknownTokenAndNamesAKnownOne()
    {
        StartWebServices();
        string code = HostRoom(GameMode.EnterRiff, s => s.requireTwitchLogin = true);
        var stranger = Phones.Join(code, "Zed");
        var streamer = Phones.Join(code, "Sam");
        Frames(0.5f);
        stranger.Send(EventType.VerifyTwitchAccessToken, "{\"twitchAccessToken\":\"madeuptoken\"}");
        streamer.Send(EventType.VerifyTwitchAccessToken, "{\"twitchAccessToken\":\"streamertoken0002\"}");
        Frames(6f);   // past the time the check waits for a token
        Assert.Single(stranger.Got(EventType.KickPlayerInvalidTwitchLogin));
        Assert.Empty(streamer.Got(EventType.KickPlayerInvalidTwitchLogin));
        Assert.Equal(new[] { "COUCHSTREA" }, streamer.NameList());   // the Twitch name, cut to ten letters
        AssertNoServiceMissing();
        Assert.Empty(Errors);
    }
}
