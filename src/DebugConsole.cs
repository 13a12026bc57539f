/*
 * Shows Unity log output in an on-screen TextMeshPro console and reads memory counters through
 * ProfilerRecorders. Awake subscribes LogCallback to Application.logMessageReceived, so every
 * logged message flows through LogToConsole into _logItems, and UpdateConsoleDisplay then rebuilds
 * the text and drops the oldest lines until it fits. The recorders start when the fields are
 * initialized and are disposed in OnDestroy, while LogMemory formats their latest values into
 * _memoryText. Static Log reaches the console through _instance, which is only set once Awake has
 * run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TMPro;
using Unity.Profiling;
using Unity.Profiling.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DebugConsole : Singleton<DebugConsole>
{
    /// <summary>
    /// Set in Awake and read by static Log; while it is null, Log falls back to Debug.Log.
    /// </summary>
    private static DebugConsole _instance;
    
    [SerializeField] private Canvas _canvas;
    [SerializeField] private TMP_Text _text;
    [SerializeField] private TMP_Text _memoryText;

    /// <summary>
    /// Each entry is one message, already prefixed with its color tag, and the oldest entry is at
    /// index 0.
    /// </summary>
    private List<string> _logItems = new List<string>();
    /// <summary>
    /// Replaced in Awake by the text box height minus 10, so a 810-unit box allows 800 units of
    /// text before trimming.
    /// </summary>
    private float _maxConsoleHeight = 800;

    [StructLayout(LayoutKind.Sequential)]
    private struct StatInfo
    {
        public ProfilerCategory Cat;
        public string Name;
        public ProfilerMarkerDataUnit Unit;
    }

    ProfilerRecorder systemUsedMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "System Used Memory");
    ProfilerRecorder totalUsedMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "Total Used Memory");
    ProfilerRecorder totalReservedMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "Total Reserved Memory");
    ProfilerRecorder gfxUsedMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "Gfx Used Memory");
    ProfilerRecorder gfxReservedMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "Gfx Reserved Memory");
    ProfilerRecorder gcUsedMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "GC Used Memory");
    ProfilerRecorder gcReservedMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "GC Reserved Memory");
    ProfilerRecorder videoUsedMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "Video Used Memory");
    ProfilerRecorder videoReservedMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "Video Reserved Memory");
    ProfilerRecorder renderTextureBytesRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "Render Textures Bytes");
    ProfilerRecorder audioMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "Audio Used Memory");

    /// <summary>
    /// The canvas starts hidden, but logging still fills _logItems, so messages written before the
    /// console is opened are shown once it is toggled on.
    /// </summary>
    private void Awake() {
        _instance = this;
        _canvas.enabled = false;
        Application.logMessageReceived += LogCallback;
        _maxConsoleHeight = _text.GetComponent<RectTransform>().sizeDelta.y - 10;
    }

    private void OnDestroy() {
        systemUsedMemoryRecorder.Dispose();
        totalUsedMemoryRecorder.Dispose();
        totalReservedMemoryRecorder.Dispose();
        gfxUsedMemoryRecorder.Dispose();
        gfxReservedMemoryRecorder.Dispose();
        gcUsedMemoryRecorder.Dispose();
        gcReservedMemoryRecorder.Dispose();
        videoUsedMemoryRecorder.Dispose();
        videoReservedMemoryRecorder.Dispose();
        renderTextureBytesRecorder.Dispose();
        audioMemoryRecorder.Dispose();
    }

    /// <summary>
    /// Lists every available profiler stat, sorted by category name and then by stat name, and logs
    /// the names of those measured in bytes, pausing with Yielders.Get(1) after each one.
    /// </summary>
    IEnumerator EnumerateProfilerStats()
    {
        var availableStatHandles = new List<ProfilerRecorderHandle>();
        ProfilerRecorderHandle.GetAvailable(availableStatHandles);

        var availableStats = new List<StatInfo>(availableStatHandles.Count);
        foreach (var h in availableStatHandles)
        {
            var statDesc = ProfilerRecorderHandle.GetDescription(h);
            var statInfo = new StatInfo
            {
                Cat = statDesc.Category,
                Name = statDesc.Name,
                Unit = statDesc.UnitType
            };

            availableStats.Add(statInfo);
        }

        availableStats.Sort(
            (a, b) =>
            {
                var result = String.Compare(a.Cat.ToString(), b.Cat.ToString());
                return result != 0 ? result : String.Compare(a.Name, b.Name);
            });

        foreach (var s in availableStats)
        {
            if((s.Unit == ProfilerMarkerDataUnit.Bytes)) {
                Debug.Log(s.Name);
                yield return Yielders.Get(1);
            }
        }
    }

    /// <summary>
    /// Returns the recorder's most recent sample; it reads nothing new by itself.
    /// </summary>
    public long GetSystemUsedMemory() {
        return systemUsedMemoryRecorder.LastValue;
    }

    /// <summary>
    /// Rebuilds the memory summary from the recorders' last values, then waits Yielders.Get(0.05f)
    /// before the next refresh, looping for as long as the coroutine runs.
    /// </summary>
    private IEnumerator LogMemory() {
        while(true) {
            string text = "System Used: " + Utils.FormatBytes(systemUsedMemoryRecorder.LastValue);
            text += "\nTotal Reserved: " + Utils.FormatBytes(totalReservedMemoryRecorder.LastValue) + " |  Used: " + Utils.FormatBytes(totalUsedMemoryRecorder.LastValue);
            text += "\nGfx Reserved:  " + Utils.FormatBytes(gfxReservedMemoryRecorder.LastValue) + " |  Used: " + Utils.FormatBytes(gfxUsedMemoryRecorder.LastValue);
            text += "\nGc Reserved:  " + Utils.FormatBytes(gcReservedMemoryRecorder.LastValue) + " |  Used: " + Utils.FormatBytes(gcUsedMemoryRecorder.LastValue);
            text += "\nVideo Reserved:  " + Utils.FormatBytes(videoReservedMemoryRecorder.LastValue) + " |  Used: " + Utils.FormatBytes(videoUsedMemoryRecorder.LastValue);
            text += "\nRender Texture: " + Utils.FormatBytes(renderTextureBytesRecorder.LastValue);
            text += "\nAudio: " + Utils.FormatBytes(audioMemoryRecorder.LastValue);

            _memoryText.text = text;

            yield return Yielders.Get(0.05f);
        }
    }

    /// <summary>
    /// Polls the number of VideoPlayer components in the scene and logs only when it changes;
    /// because lastCount starts at 0, nothing is logged until at least one player exists.
    /// </summary>
    IEnumerator LogVideoPlayers() {
        int lastCount = 0;
        while(true) {
            yield return Yielders.Get(0.05f);

            int count = UnityEngine.Object.FindObjectsOfType<UnityEngine.Video.VideoPlayer>()?.Length ?? 0;
            if(count != lastCount) {
                Debug.Log("Total Video Players Changed: " + (UnityEngine.Object.FindObjectsOfType<UnityEngine.Video.VideoPlayer>()?.Length ?? 0));
            }

            lastCount = count;

        }
    }

    private void Update() {
        if(InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.ShowDebugConsole)) {
            _canvas.enabled = !_canvas.enabled;
        }

        // Clearing works only while the console is visible, so the clear button has no effect on a
        // hidden console.
        if(_canvas.enabled && InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.ClearDebugConsole)) {
            _logItems.Clear();
            UpdateConsoleDisplay();
        }
    }

    /// <summary>
    /// Joins all items into one string and forces a mesh update so textBounds shows the new height.
    /// If the text is taller than _maxConsoleHeight, the oldest item is removed and the method
    /// calls itself again, repeating until the text fits or the list is empty. Any exception during
    /// this is caught and ignored.
    /// </summary>
    private void UpdateConsoleDisplay() {
        try {
            string text = "";
            for(int i = 0; i < _logItems.Count; i++) {
                text += _logItems[i] + "\n";
            }

            _text.text = text;
            _text.ForceMeshUpdate();

            if(_logItems.Count > 0) {
                if(_text.textBounds.size.y > _maxConsoleHeight) {
                _logItems.RemoveAt(0);
                UpdateConsoleDisplay();
                }
            }
        }
        catch(Exception) {

        }

    }

    /// <summary>
    /// The message is always added; for errors and exceptions, a non-empty stack trace is added as
    /// a second, separate item in the same color.
    /// </summary>
    public void LogCallback(string condition, string stackTrace, LogType type) {
        LogToConsole(condition, type);

        if(type == LogType.Exception || type == LogType.Error) {
            if(stackTrace != null && stackTrace.Length > 0) {
                LogToConsole(stackTrace, type);
            }
        }
    }

    /// <summary>
    /// Errors and exceptions are red, and every other type, including warnings, is white. Each item
    /// starts with its own color tag, so the next item's tag resets the color.
    /// </summary>
    private void LogToConsole(string text, LogType type = LogType.Log) {
        string color = "#FFFFFF";
        if(type == LogType.Error || type == LogType.Exception) {
            color = "#FF0000";
        }

        string logItem = "<color=" + color + ">" + text;
        _logItems.Add(logItem);

        UpdateConsoleDisplay();
    }

    /// <summary>
    /// When an instance exists, the text goes only to the on-screen console and not to the Unity
    /// log.
    /// </summary>
    public static void Log(string text)
    {
        if (_instance != null)
        {
            _instance.LogToConsole(text);
        }
        else
        {
            Debug.Log(text);
        }
    }
}
