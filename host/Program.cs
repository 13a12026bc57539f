// The Unity player's part: sets Application's paths, makes the first scene's root object (Splash, from
// StreamingAssets/Scenes/Splash, or the root component a scene name given as the first argument), turns keys into Rewired
// presses, typed keys into Input's (which the selected input field reads), prints a line when the selected control
// changes or a modal, input field or game screen opens, a shown text changes or a video or sound starts (the screen's
// plain stand-in) and runs the frame loop in real time until Application.Quit or Ctrl-C.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Action = RewiredConsts.Action;
using Object = UnityEngine.Object;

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
        Engine.FrameStarted += PrintScreen;
        Debug.Log("Host: " + rootType.Name + " started; data in " + Application.persistentDataPath);
        int code = Engine.RunRealTime();
        Debug.Log("Host: ended with exit code " + code);
        return code;
    }

    // Keys read without waiting, at the start of each frame; each one pressed for that frame. A focused input field
    // takes the typed characters, Backspace and Enter; otherwise letters are the game's actions (Rewired).
    static void ReadKeys()
    {
        // Tab pressed last frame: the selection moves on unless the game's own code (e.g. MainMenu's) moved it.
        if (s_Tabbed && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == s_TabFrom) SelectNext(s_TabFrom);
        s_Tabbed = false;
        while (Console.KeyAvailable)
        {
            var key = Console.ReadKey(true);
            var selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            var field = selected == null ? null : selected.GetComponent<TMP_InputField>();
            bool typing = field != null && field.isFocused;
            switch (key.Key)
            {
                case ConsoleKey.UpArrow: Press(Action.MenuUp, KeyCode.UpArrow); break;
                case ConsoleKey.DownArrow: Press(Action.MenuDown, KeyCode.DownArrow); break;
                case ConsoleKey.LeftArrow: Press(Action.MenuLeft, KeyCode.LeftArrow); break;
                case ConsoleKey.RightArrow: Press(Action.MenuRight, KeyCode.RightArrow); break;
                case ConsoleKey.Escape: Press(Action.MenuBack, KeyCode.Escape); break;
                case ConsoleKey.F1: Press(Action.ShowDebugConsole, KeyCode.F1); break;
                case ConsoleKey.F2: Press(Action.ClearDebugConsole, KeyCode.F2); break;
                case ConsoleKey.Backspace: Input.Type('\b'); break;
                case ConsoleKey.Tab: Input.Type('\t'); s_Tabbed = true; s_TabFrom = selected; break;
                case ConsoleKey.Enter:
                    Input.Type('\n');
                    if (typing) break;
                    ReInput.Press(Action.MenuConfirm);
                    // A plain UI control selected (not one of the game's menu options, which MenuConfirm drives) is submitted.
                    if (selected != null && selected.GetComponent<MenuOption>() == null)
                        ExecuteEvents.Execute(selected, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                    break;
                default:
                    if (key.KeyChar < ' ') break;
                    Input.Type(key.KeyChar);
                    if (typing) break;
                    switch (char.ToLowerInvariant(key.KeyChar))
                    {
                        case 'p': ReInput.Press(Action.Pause); break;
                        case 's': ReInput.Press(Action.Skip); break;
                        case 'h': ReInput.Press(Action.ToggleHideRoomCode); break;
                        case 'v': ReInput.Press(Action.ViewVoiceChatOptions); break;
                        case '[': ReInput.Press(Action.SwitchLeftPoster); break;
                        case ']': ReInput.Press(Action.SwitchRightPoster); break;
                        case ',': ReInput.Press(Action.SwitchLeftPicture); break;
                        case '.': ReInput.Press(Action.SwitchRightPicture); break;
                    }
                    break;
            }
        }
    }

    static bool s_Tabbed;
    static GameObject s_TabFrom;

    static void Press(int action, KeyCode key)
    {
        ReInput.Press(action);
        Input.Type(key);
    }

    // Tab: the next active, interactable UI control after the selected one (in load order) is selected; one of the game's
    // menu options also gets the pointer, so its menu selects it as it does on a mouse hover.
    static void SelectNext(GameObject selected)
    {
        var all = Object.FindObjectsOfType<Selectable>().Where(s => s.IsInteractable()).ToList();
        if (all.Count == 0 || EventSystem.current == null) return;
        int at = all.FindIndex(s => s.gameObject == selected);
        var next = all[(at + 1) % all.Count].gameObject;
        EventSystem.current.SetSelectedGameObject(next);
        ExecuteEvents.Execute(next, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
    }

    // What the screen shows, by the thing that shows it: its state (a line is printed when it changes) and the line.
    static Dictionary<Object, (object state, string line)> s_Shown = new Dictionary<Object, (object, string)>();
    static readonly Type[] s_Modals = { typeof(AlertUi), typeof(TwitchIntegrationModal), typeof(JoinGameUi), typeof(LocalPlayWebPauseGame),
        typeof(KickPlayerPanel), typeof(KickRemoteViewerPanel), typeof(KickPlayerRemoteVsPlayerPanel) };

    // The screen: one line when a menu's (or the UI's) selected item or its text changes (its texts, or its name where it
    // has none), when a modal opens or its texts change (its texts, not an input field's), when an input field is selected,
    // gets the focus or its text changes, when another shown text changes (on enabled canvases; its new lines, at most once
    // a second each, e.g. a countdown; not one that a line above shows), when one of the game's screens shows and when a
    // video or sound starts playing.
    static void PrintScreen()
    {
        var now = new Dictionary<Object, (object, string)>();
        var graphics = Object.FindObjectsOfType<Graphic>();
        foreach (var group in Object.FindObjectsOfType<MenuButtonGroup>())
        {
            if (!group.isActiveAndEnabled) continue;
            var options = group.StoreButtons();
            int i = group.GetSelectedIndex();
            if (i >= 0 && i < options.Length && "> " + Label(options[i].gameObject) is var line) now[group] = ((options[i], line), line);
        }
        // The tapes (the Play menu's, the game modes'): the selected one glows.
        foreach (var glow in graphics.OfType<Image>().Where(i => i.name == "Glow"))
            if (glow.GetComponentInParent<PlayGameVhsOptionTape>() is var t && (t ?? (Component)glow.GetComponentInParent<GameModeSelectionVhs>()) is Component tape)
                now[tape.transform.parent] = (tape, "> " + tape.name + (t != null ? ": " + t.GetHelpText() : ""));
        foreach (var type in s_Modals)
            foreach (var modal in Object.FindObjectsOfType(type))
                if (Texts(((Component)modal).gameObject) is var texts && texts != "") now[modal] = (texts, "[" + type.Name + "] " + texts);
        var selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
        var field = selected == null ? null : selected.GetComponent<TMP_InputField>();
        if (field != null) now[field] = ((field.isFocused, field.text), field.isFocused
            ? "input field " + field.name + ": " + field.text + "_  (type; Enter submits)" : "> input field " + field.name + ": " + field.text);
        else if (selected != null && selected.GetComponent<MenuOption>() == null) now[EventSystem.current] = (selected, "> " + Label(selected));
        var lines = now.Values.Select(v => v.Item2).ToList();
        foreach (var text in graphics.Where(g => g is TMP_Text || g is Text))
        {
            if (!OnCanvas(text) || text.GetComponentInParent<MenuButtonGroup>() != null
                || text.GetComponentInParent<TMP_InputField>() != null || s_Modals.Any(m => text.GetComponentInParent(m) != null)) continue;
            string value = Regex.Replace(text is TMP_Text tmp ? tmp.text : ((Text)text).text, "<.*?>", "").Trim();
            bool covered = value != "" && lines.Any(l => l.Contains(value)), had = s_Shown.TryGetValue(text, out var before);
            var (was, at) = before.state is ValueTuple<string, float> p ? p : default;
            if (had && (value == (was ?? "") || Time.unscaledTime - at < 1 || covered)) now[text] = before;
            else if (had || value != "" && !covered) now[text] = ((value, Time.unscaledTime), NewLines(text, was, value));
        }
        // The game's screens (its components named …Ui but the modals) while they show a graphic.
        foreach (var ui in Object.FindObjectsOfType<MonoBehaviour>())
            if (ui.GetType().Name.EndsWith("Ui") && ui.isActiveAndEnabled && !s_Modals.Contains(ui.GetType())
                && ui.GetComponentsInChildren<Graphic>().Any(g => g.color.a > 0 && OnCanvas(g)))
                now[ui] = (ui, "[" + ui.GetType().Name + "] " + ui.name);
        foreach (var video in Object.FindObjectsOfType<UnityEngine.Video.VideoPlayer>())
            if (video.isPlaying && (video.clip != null ? video.clip.name : Path.GetFileName(video.url)) is var clip) now[video] = (clip, "video " + video.name + ": " + clip);
        foreach (var sound in Object.FindObjectsOfType<AudioSource>())
            if (sound.isPlaying && sound.clip != null) now[sound] = (sound.clip, "sound " + sound.name + ": " + sound.clip.name);
        // Each thing is printed once it has been shown for two frames (a loaded scene's objects are there before their Start).
        foreach (var shown in now.ToList())
            if (!s_Shown.TryGetValue(shown.Key, out var before)) now[shown.Key] = (null, null);
            else if (!Equals(before.state, shown.Value.Item1)) Console.WriteLine("Screen: " + shown.Value.Item2);
        s_Shown = now;
    }

    // A changed text's lines that it didn't show before (all of them when none is new; "(empty)" when it has none), each
    // on its own line with the text's name.
    static string NewLines(Component text, string was, string value)
    {
        var lines = value.Split('\n').Select(l => l.Trim()).Where(l => l != "").ToList();
        var fresh = lines.Except((was ?? "").Split('\n').Select(l => l.Trim())).ToList();
        string name = (text.transform.parent != null ? text.transform.parent.name + "/" : "") + text.name + ": ";
        return lines.Count == 0 ? name + "(empty)" : string.Join("\nScreen: ", (fresh.Count > 0 ? fresh : lines).Select(l => name + l));
    }

    static bool OnCanvas(Component c) => c.GetComponentsInParent<Canvas>().All(canvas => canvas.enabled);

    static string Label(GameObject go) => Texts(go) is var t && t != "" ? t : go.name;

    static string Texts(GameObject go)
    {
        return string.Join(" | ", go.GetComponentsInChildren<TMP_Text>().Where(t => t.GetComponentInParent<TMP_InputField>() == null)
            .Select(t => t.text?.Trim()).Where(t => !string.IsNullOrEmpty(t)));
    }
}
