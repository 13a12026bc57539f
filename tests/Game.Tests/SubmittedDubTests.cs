/*
 * Checks how a typed riff becomes its playback pieces, display text and achievements. The
 * constructor resets the engine, points both data paths at test folders and builds the audio
 * objects before each test creates a SubmittedDub. The assertions then read the dub's fields, so
 * the audio objects must exist first.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using PlaybackType = SubmittedDub.DubPlaybackHelper.DubPlaybackType;

public class SubmittedDubTests
{
    public SubmittedDubTests()
    {
        Engine.Reset();
        Application.streamingAssetsPath = Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets");
        // CreateTempSubdirectory makes a new folder on every call, so each test starts with no
        // saved data from an earlier one.
        Application.persistentDataPath = Directory.CreateTempSubdirectory("game-tests").FullName;

        // The audio objects as a loaded scene holds them: their unset references filled, then brought to life.
        var audio = new GameObject("Audio");
        audio.SetActive(false);
        audio.AddComponent<AudioMixerManager>();
        audio.AddComponent<AudioLibraryV2>();
        audio.AddComponent<InlineSfxV2>();
        audio.AddComponent<AudioManager>();
        Engine.FillUnsetReferences(audio);
        audio.SetActive(true);
    }

    [Fact]
    public void ATypedRiffWithAnInlineSfxTagIsSplitIntoSpeechAndEffect()
    {
        // The padding is trimmed from dubText, but the text on either side of the tag keeps its
        // inner spaces: "Hi there " and " run".
        var dub = new SubmittedDub(null, "player-1", "  Hi there (wilhelm) run  ", null);
        Engine.RunFrames(30);

        Assert.Equal(new[] { PlaybackType.TTS, PlaybackType.Sfx, PlaybackType.TTS }, dub.toPlayback.Select(p => p.playbackType));
        Assert.Equal("Hi there ", dub.toPlayback[0].dub);
        Assert.Equal(" run", dub.toPlayback[2].dub);
        Assert.NotNull(dub.toPlayback[1].audioClip);
        Assert.Equal("Hi there (Wilhelm Scream) run", dub.displayText);
        Assert.Equal("Hi there (wilhelm) run", dub.dubText);
        Assert.Contains(Achievement.INLINE_SFX, dub.unlockedAchievements);
        Assert.True(dub.usingTts);
        Assert.False(string.IsNullOrEmpty(dub.id));
        Assert.Equal(new[] { "player-1" }, dub.playerIDs);
    }

    [Fact]
    public void AWholeLineEffectIsPlayedAloneAndABlankRiffHasNothingToPlay()
    {
        // An upper-case tag in asterisks with nothing around it still resolves to the same effect,
        // shown in parentheses as the whole display text.
        var effect = new SubmittedDub("a", "player-1", "*WILHELM*", null);
        Assert.Equal(PlaybackType.Sfx, Assert.Single(effect.toPlayback).playbackType);
        Assert.Equal("(Wilhelm Scream)", effect.displayText);
        Assert.Contains(Achievement.ALL_SFX_SUBMISSION, effect.unlockedAchievements);

        // A riff of only spaces gives no pieces, turns off text-to-speech and gives an empty
        // display text.
        var blank = new SubmittedDub("b", "player-2", "   ", null);
        Assert.Empty(blank.toPlayback);
        Assert.False(blank.usingTts);
        Assert.Equal("", blank.displayText);
    }
}
