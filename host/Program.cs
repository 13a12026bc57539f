// The Unity player's part: sets Application's paths, makes the first scene's root object (Splash, from
// StreamingAssets/Scenes/Splash, or the root component a scene name given as the first argument), turns keys into Rewired
// presses and runs the frame loop in real time until Application.Quit or Ctrl-C.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Rewired;
using UnityEngine;
using Action = RewiredConsts.Action;

static class Program
{
    static int Main(string[] args)
    {
        string bin = AppContext.BaseDirectory.TrimEnd('/', '\\');
        Application.dataPath = bin;
        Application.streamingAssetsPath = Path.Combine(bin, "StreamingAssets");
        Application.persistentDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            Application.productName);
        Directory.CreateDirectory(Application.persistentDataPath);

        Type rootType = typeof(Splash);
        if (args.Length > 0)
        {
            rootType = typeof(Splash).Assembly.GetTypes().FirstOrDefault(t => t.Name == args[0] || t.FullName == args[0]);
            if (rootType == null || rootType.IsAbstract || !typeof(MonoBehaviour).IsAssignableFrom(rootType))
            {
                Console.Error.WriteLine("No scene root component named '" + args[0] + "' (a MonoBehaviour of the game, e.g. Launcher, TestCreditsScene, TestRoundResultsScene).");
                return 2;
            }
        }

        // The scene's root objects: from its scene file (StreamingAssets/Scenes/<name>), as every scene loads, else the
        // named component on a new object, inactive, its unset references filled as a loaded scene's are, then activated.
        if (!UnityEngine.SceneManagement.SceneManager.Open(rootType.Name))
        {
            var root = new GameObject(rootType.Name);
            root.SetActive(false);
            root.AddComponent(rootType);
            Engine.FillUnsetReferences(root);
            root.SetActive(true);
        }

        // Ctrl-C (and a plain kill, e.g. from timeout) asks the game to quit, so the frame loop ends cleanly.
        // A second Ctrl-C kills at once.
        bool quitAsked = false;
        Console.CancelKeyPress += (s, e) => { e.Cancel = !quitAsked; quitAsked = true; Application.Quit(); };
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; quitAsked = true; Application.Quit(); });

        if (!Console.IsInputRedirected) Engine.FrameStarted += ReadKeys;
        Debug.Log("Host: " + rootType.Name + " started; data in " + Application.persistentDataPath);
        int code = Engine.RunRealTime();
        Debug.Log("Host: ended with exit code " + code);
        return code;
    }

    // Keys read without waiting, at the start of each frame; each one pressed for that frame.
    static void ReadKeys()
    {
        while (Console.KeyAvailable)
        {
            switch (Console.ReadKey(true).Key)
            {
                case ConsoleKey.UpArrow: ReInput.Press(Action.MenuUp); break;
                case ConsoleKey.DownArrow: ReInput.Press(Action.MenuDown); break;
                case ConsoleKey.LeftArrow: ReInput.Press(Action.MenuLeft); break;
                case ConsoleKey.RightArrow: ReInput.Press(Action.MenuRight); break;
                case ConsoleKey.Enter: ReInput.Press(Action.MenuConfirm); break;
                case ConsoleKey.Escape: ReInput.Press(Action.MenuBack); break;
                case ConsoleKey.P: ReInput.Press(Action.Pause); break;
                case ConsoleKey.S: ReInput.Press(Action.Skip); break;
            }
        }
    }
}
