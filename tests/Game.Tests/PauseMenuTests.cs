using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using State = LocalPlayWebGameManager.GameState;

/// <summary>The pause menu's buttons (quit, options) and the debug console, through the game's own classes on the
/// simulated clock.</summary>
public class PauseMenuTests : GameRun
{
    public PauseMenuTests(ITestOutputHelper output) : base(output) { }

    private static MenuButtonGroup Group(string path) => LocalPlayWebPauseGame.Instance.transform.Find(path).GetComponent<MenuButtonGroup>();

    [Fact]
    public void QuitFromThePauseMenuMidRoundReturnsToTheMainMenu()
    {
        StartGame(GameMode.EnterRiff, new[] { "Ana", "Bob" });

        PauseAndChoose("Quit");
        Choose(Group("PauseUi/QuitConfirm/Buttons"), "Yes");

        Assert.True(Engine.RunUntil(() => GameState == State.Inactive && MainMenuUp(), 30f), "the main menu did not come back (" + GameState + ")");
        Assert.False(PhotonNetwork.InRoom);
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(Errors);
    }

    [Fact]
    public void OptionsOpenFromThePauseMenuAndBackReturnsToIt()
    {
        HostRoom(GameMode.EnterRiff);
        var options = LocalPlayWebPauseGame.Instance.GetComponentInChildren<OptionsMenu>(true);

        PauseAndChoose("Options");
        var top = options.transform.Find("Ui/TopLevel/Group").GetComponent<MenuButtonGroup>();
        Choose(top, "backButtonRect");

        var menu = Group("PauseUi/Menu/Buttons");
        Assert.True(Engine.RunUntil(() => menu.isActiveAndEnabled && !options.gameObject.activeSelf, 2f), "the pause menu did not come back");
        Assert.True(LocalPlayWebPauseGame.Instance.IsPaused());
        Press(RewiredConsts.Action.MenuBack);
        Assert.True(Engine.RunUntil(() => !LocalPlayWebPauseGame.Instance.IsPaused() && Time.timeScale == 1f, 2f), "the game did not unpause");
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheDebugConsoleShowsTheLogAndIsCleared()
    {
        BootToMainMenu();
        var console = DebugConsole.Instance;
        var canvas = console.GetComponent<Canvas>();
        var log = console.transform.Find("Log").GetComponent<TMPro.TMP_Text>();
        Assert.False(canvas.enabled);

        Press(RewiredConsts.Action.ShowDebugConsole);
        Assert.True(canvas.enabled);
        Debug.Log("a line for the console");
        Assert.Contains("a line for the console", log.text);

        Press(RewiredConsts.Action.ClearDebugConsole);
        Assert.DoesNotContain("a line for the console", log.text);
        Press(RewiredConsts.Action.ShowDebugConsole);
        Assert.False(canvas.enabled);
        Assert.Empty(Errors);
    }
}
