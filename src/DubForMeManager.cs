/*
 * Serves the "Riff for me" riffs: ready-made lines recorded for one clip, kept as
 * StreamingAssets/RiffForMe/<clip name>/<riff>.wav with the line's text in <riff>.txt beside it.
 * NewClipSelected lists the current clip's riffs, least used first (the save data counts each
 * use); GetNextDubForMeData hands them out in that order, starting over once all were given.
 * StoreDub turns a submission into a recorded riff: it shows the riff's text and plays its audio,
 * which is loaded in the background. CheckNeedSave writes the use counts once a game ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class DubForMeManager : MonoBehaviour
{
    public struct DubForMeData
    {
        public string subtitle;
        /// <summary>
        /// Relative to the StreamingAssets folder, so it names the same file on every machine.
        /// </summary>
        public string audioClipPath;
    }

    private static DubForMeManager _instance;

    public static DubForMeManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject gameObj = new GameObject("DubForMeManager");
                DontDestroyOnLoad(gameObj);
                _instance = gameObj.AddComponent<DubForMeManager>();
            }
            return _instance;
        }
    }

    private List<string> _riffPaths = new List<string>();
    private int _nextRiffIndex;
    private bool _needSave;

    public void NewClipSelected(string clip)
    {
        _riffPaths = new List<string>();
        _nextRiffIndex = 0;
        if (string.IsNullOrWhiteSpace(clip))
        {
            return;
        }

        string noExtension = clip.Contains(".") ? clip.Substring(0, clip.LastIndexOf(".")) : clip;
        string folder = Application.streamingAssetsPath + Path.DirectorySeparatorChar + "RiffForMe" +
                        Path.DirectorySeparatorChar + noExtension;
        if (!Directory.Exists(folder))
        {
            return;
        }

        // Only riffs with their text file count; shuffled first so riffs used equally often come
        // in a new order each time, since the sort keeps the order of equal keys.
        List<string> paths = Directory.GetFiles(folder, "*.wav")
            .Where(x => File.Exists(Path.ChangeExtension(x, ".txt")))
            .Select(x => x.Replace(Application.streamingAssetsPath + Path.DirectorySeparatorChar, ""))
            .ToList();
        paths.Shuffle();

        Dictionary<string, int> counts = SaveDataManager.Instance.GetSaveData().riffForMeCounts;
        _riffPaths = paths.OrderBy(x => counts.GetOrElse(GetCountKey(x), 0)).ToList();
    }

    public bool HasDubForMeData()
    {
        return _riffPaths.Count > 0;
    }

    /// <summary>
    /// Null when the current clip has no riffs. Each riff handed out counts as one use.
    /// </summary>
    public DubForMeData? GetNextDubForMeData()
    {
        if (_riffPaths.Count == 0)
        {
            return null;
        }

        string path = _riffPaths[_nextRiffIndex % _riffPaths.Count];
        _nextRiffIndex++;

        SaveDataManager.Instance.GetSaveData().IncrementRiffForMeCount(GetCountKey(path));
        _needSave = true;

        string subtitle = Utils.GetSubtitlesForAudioFile(path);
        return new DubForMeData()
        {
            subtitle = subtitle == null ? string.Empty : subtitle.Trim(),
            audioClipPath = path
        };
    }

    /// <summary>
    /// Gives the submission the next riff of the current clip; null when the clip has none, and the
    /// submission is then left as it was.
    /// </summary>
    public DubForMeData? StoreDubForMe(SubmittedDub sub)
    {
        DubForMeData? data = GetNextDubForMeData();
        if (data != null)
        {
            StoreDub(sub, data.Value.audioClipPath, data.Value.subtitle);
        }
        return data;
    }

    /// <summary>
    /// The riff's text becomes the submission's text, and its audio (a path relative to
    /// StreamingAssets, or a full one) a RifferAudio piece to play. Until the audio is loaded, or
    /// if it cannot be, the piece has no clip and playback speaks its text instead.
    /// </summary>
    public void StoreDub(SubmittedDub sub, string audioPath, string subtitle)
    {
        sub.dubText = subtitle;
        sub.displayText = subtitle;

        SubmittedDub.DubPlaybackHelper playback = new SubmittedDub.DubPlaybackHelper((AudioClip) null,
            SubmittedDub.DubPlaybackHelper.DubPlaybackType.RifferAudio);
        playback.dub = subtitle;
        sub.toPlayback.Add(playback);

        if (!string.IsNullOrWhiteSpace(audioPath))
        {
            StartCoroutine(LoadRifferAudio(audioPath, playback));
        }
    }

    /// <summary>
    /// Writes the use counts if any riff was handed out since the last save.
    /// </summary>
    public void CheckNeedSave()
    {
        if (!_needSave)
        {
            return;
        }

        _needSave = false;
        SaveDataManager.Instance.Save();
    }

    private IEnumerator LoadRifferAudio(string audioPath, SubmittedDub.DubPlaybackHelper playback)
    {
        string path = audioPath;
        if (!path.StartsWith(Application.streamingAssetsPath))
        {
            path = Application.streamingAssetsPath + Path.DirectorySeparatorChar + path;
        }

        using (UnityWebRequest uwr = Utils.GetAudioClipWebRequest(Utils.FormatFilePath(path)))
        {
            yield return uwr.SendWebRequest();

            if (uwr.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Could not load riff audio " + path + ": " + uwr.error);
            }
            else
            {
                playback.audioClip = DownloadHandlerAudioClip.GetContent(uwr);
            }
        }
    }

    /// <summary>
    /// Uses are counted per riff under its text file's path, as pick-a-riff uses are.
    /// </summary>
    private static string GetCountKey(string audioPath)
    {
        return audioPath.Replace(".wav", ".txt");
    }
}
