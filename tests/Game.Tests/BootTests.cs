using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

public class BootTests : IDisposable
{
    private readonly ITestOutputHelper _output;
    private readonly List<string> _log = new List<string>();
    private readonly List<string> _errors = new List<string>();
    private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "boot-test-" + Guid.NewGuid().ToString("N"));

    public BootTests(ITestOutputHelper output)
    {
        _output = output;
        Engine.Reset();
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Directory.CreateDirectory(_dataDir);
        Application.persistentDataPath = _dataDir;
        Application.logMessageReceived += OnLog;
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        _log.Add(type + ": " + condition);
        if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            _errors.Add(condition + "\n" + stackTrace);
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Engine.Reset();
        try { Directory.Delete(_dataDir, true); } catch (IOException) { }
    }

    [Fact]
    public void SplashBootsToTheMainMenu()
    {
        // The first scene, loaded as the host loads it.
        var scene = Path.Combine(Application.streamingAssetsPath, "Scenes", "Splash");
        var root = UnityEngine.Object.Instantiate(AssetBundle.LoadFromFile(scene).LoadAsset<GameObject>("Splash"));

        bool booted = Engine.RunUntil(() => root == null && LocalPlayWebMenu.HasLoadedMenu() && MenuSelectable(), 60f);
        foreach (var line in _log) _output.WriteLine(line);
        Assert.Empty(_errors);
        Assert.True(booted, "the main menu did not come up");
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
        Assert.Empty(_errors);
    }

    private static void Press(int action)
    {
        Rewired.ReInput.Press(action);
        Engine.RunFrames(2);
    }

    private static MenuButtonGroup MenuGroup() => LocalPlayWebMenu.Instance.transform.Find("Buttons").GetComponent<MenuButtonGroup>();

    /// <summary>The menu's button group takes input and holds active buttons.</summary>
    private static bool MenuSelectable() => MenuGroup().isActiveAndEnabled && MenuGroup().StoreButtons().Length > 0;
}
