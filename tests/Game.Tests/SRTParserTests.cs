/*
 * Checks SRTParser against a clip's subtitle file under Data/StreamingAssets beside the test
 * binaries. The constructor resets the simulated engine and points Application.streamingAssetsPath
 * there before each test. The parser finds the file from the clip's name and gives the dub block,
 * the first subtitle and the block shown at a given time.
 */
using System.IO;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;
using Xunit;

public class SRTParserTests
{
    public SRTParserTests()
    {
        Engine.Reset();
        // This has to be set before any SRTParser is built, since the parser finds the subtitle
        // file from the clip's name under this path.
        Application.streamingAssetsPath = Path.Combine(System.AppContext.BaseDirectory, "Data", "StreamingAssets");
    }

    [Fact]
    public void ReadsTheClipsSubtitleFileAndFindsTheDubBlock()
    {
        var parser = new SRTParser("Test-M-1-5.mp4");

        Assert.True(parser.HasSubtitles());
        var dub = parser.GetDubBlock();
        Assert.Equal(2, dub.Index);
        Assert.Equal("BOB", dub.Speaker);
        Assert.Equal("Out.", dub.Text);
        Assert.Equal(Gender.MALE, dub.Gender);
        Assert.Equal(2.0, dub.From, 3);
        Assert.Equal(3.5, dub.To, 3);

        var first = parser.GetFirstSubtitle();
        Assert.Equal("ANNA", first.Speaker);
        Assert.Equal("Where were you last night?", first.Text);
        Assert.False(first.IsForDub);
    }

    [Fact]
    public void PlaybackConsumesBlocksAsTimeMovesOnAndResetRestoresThem()
    {
        var parser = new SRTParser("Test-M-1-5.mp4");

        Assert.Equal("Where were you last night?", parser.GetForTime(1.0f).Text);
        // At 1.9 s no block is showing, and the parser returns the shared SubtitleBlock.Blank
        // instance rather than null.
        Assert.Same(SubtitleBlock.Blank, parser.GetForTime(1.9f));
        Assert.Equal("Out.", parser.GetForTime(2.5f).Text);
        Assert.Equal("The door slams.", parser.GetForTime(4.5f).Text);

        parser.ResetToOriginal();
        // After ResetToOriginal the block already played at 1.0 s is found again.
        Assert.Equal("Where were you last night?", parser.GetForTime(1.0f).Text);
    }

    [Fact]
    public void AMissingFileLeavesNoSubtitles()
    {
        var parser = new SRTParser("Nothing-Here.mp4");

        Assert.False(parser.HasSubtitles());
        // Without a file there is no dub block, and GetDubBlock returns null.
        Assert.Null(parser.GetDubBlock());
    }
}
