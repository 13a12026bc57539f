/*
 * Hosts an Enter-a-Riff game for two phones with a chosen Christmas filter, then reads the room's
 * currentClip property to check which clip the first round plays.
 */
using Photon.Pun;
using Xunit;
using Xunit.Abstractions;

/// <summary>Which clip a round plays: the game settings' Christmas filter and the newest clip patches first.</summary>
public class ClipChoiceTests : GameRun
{
    public ClipChoiceTests(ITestOutputHelper output) : base(output) { }

    private string FirstClip(ChristmasClipsFilterType filter)
    {
        StartGame(GameMode.EnterRiff, new[] { "Ana", "Bob" }, s => { s.useNativeTts = true; s.chritmasFilterType = filter; });
        // StartGame has already run to PlayingVideoToDub, so this room property holds the first
        // round's clip.
        return (string)PhotonNetwork.CurrentRoom.CustomProperties["currentClip"];
    }

    [Fact]
    public void TheChristmasOnlyFilterPlaysAChristmasClip()
    {
        Assert.Contains(FirstClip(ChristmasClipsFilterType.Only), VideoClipPatchHelper.CHRISTMAS_CLIPS);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheNewestPatchsClipComesFirst()
    {
        Assert.Equal("Adventures_of_Captain_Marvel_6_Lens_of_Death-Clip001.mp4", FirstClip(ChristmasClipsFilterType.On));
        Assert.Empty(Errors);
    }
}
