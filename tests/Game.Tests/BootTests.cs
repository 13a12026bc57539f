using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

public class BootTests : GameRun
{
    public BootTests(ITestOutputHelper output) : base(output) { }

    [Fact]
    public void SplashBootsToTheMainMenu()
    {
        BootToMainMenu();
        Assert.Empty(Errors);
        foreach (var prefab in new[] { "AudioLibraryV2", "InlineSfx", "AudioMixerManager", "AudioManager", "AlertDialogue", "TwitchManager",
                     "LivingRoomUi", "LivingRoomUiExpansion", "VideoClipThumbnailHelper", "MainMenu", "LocalPlayGameManager",
                     "WaitingForPlayersProjectorUi", "ResultsScreen", "Credits", "PauseGame", "TwitchVoteUi", "TwoSecondCountdown" })
            Assert.NotNull(UnityEngine.Object.FindObjectsOfType<GameObject>(true).FirstOrDefault(g => g.name == prefab + "(Clone)"));

        // The menu panel has risen into place.
        var panel = (RectTransform)LocalPlayWebMenu.Instance.transform.Find("UiHolder/MenuPanel");
        Assert.True(panel.gameObject.activeInHierarchy);
        Assert.Equal(0f, panel.anchoredPosition.y, 3);

        // The title music plays (its loop, after the intro part).
        Assert.Contains(TitleScreenMusic.Instance.GetComponentsInChildren<AudioSource>(), a => a.isPlaying);

        // The arrows move the selection (down from the first button, up past the top to the last: Quit) and confirm
        // fires the selected button.
        var group = MenuGroup();
        var buttons = group.StoreButtons();
        Assert.Equal(0, group.GetSelectedIndex());
        Press(RewiredConsts.Action.MenuDown);
        Assert.Equal(1, group.GetSelectedIndex());
        Press(RewiredConsts.Action.MenuUp);
        Press(RewiredConsts.Action.MenuUp);
        Assert.Equal("Quit", buttons[group.GetSelectedIndex()].name);
        Engine.RunFrames(120);   // two seconds on the menu, still with no error
        bool quit = false;
        Application.quitting += () => quit = true;
        Press(RewiredConsts.Action.MenuConfirm);
        Assert.True(quit, "the Quit button did not quit");
        Assert.Empty(Errors);
    }

    [Fact]
    public void ASaveFileThatDoesNotParseIsKeptAsItIs()
    {
        BootToMainMenu();
        string file = Directory.GetFiles(Application.persistentDataPath, "save_data.sav", SearchOption.AllDirectories).Single();
        string broken = File.ReadAllText(file).Substring(0, 20);   // cut short, as a write stopped halfway leaves it
        File.WriteAllText(file, broken);

        Restart();
        BootToMainMenu();
        Engine.RunFrames(60);
        Assert.Equal(broken, File.ReadAllText(file));
        Assert.Contains("JsonReaderException", Assert.Single(Errors));   // the parse error, logged
    }

    private static MenuButtonGroup MenuGroup() => LocalPlayWebMenu.Instance.transform.Find("Buttons").GetComponent<MenuButtonGroup>();
}
