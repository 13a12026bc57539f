/*
 * Plays every mp4 in the streaming VideoClips folder in turn and records a rating, three problem
 * flags and free text for each clip in a JSON file under the persistent data path. Awake loads
 * earlier reports, puts unrated clips first and starts the first clip, and the arrow keys then
 * move through the list. Every move saves the reports. The toggle and button handlers all edit one
 * report per file name through _currentReport. While a clip plays, a coroutine mutes its sound and
 * plays static during the part to be dubbed, using either subtitle blocks or stored start and end
 * times.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class ClipReview : MonoBehaviour
{
    [SerializeField]
    private RawImage _playbackTarget;

    [SerializeField]
    private AudioSource _staticAudioSource;

    [SerializeField]
    private TMP_Text _clipNameText;

    [SerializeField]
    private Toggle _dubOffToggle;

    [SerializeField]
    private Toggle _clipTimingOffToggle;

    [SerializeField]
    private Toggle _srtIssueToggle;

    [SerializeField]
    private TMP_InputField _freeformInput;

    [SerializeField]
    private Button _goodButton;

    [SerializeField]
    private Button _mehButton;

    [SerializeField]
    private Button _badButton;

    [SerializeField]
    private TMP_Text _saveOutputText;

    [SerializeField]
    private TMP_Text _progressText;

    [SerializeField]
    private TMP_Text _subtitles;

    [SerializeField]
    private TMP_Text _script;

    private AudioSource _videoAudioSource;

    private IVideoPlayerWrapper _videoPlayer;

    /// <summary>
    /// File names without folders, in review order; _clipIndex points into this list and wraps at
    /// both ends.
    /// </summary>
    private List<string> _clips;

    private int _clipIndex;

    private string _clipName;

    private string _reviewFileName;

    private ClipReports _reports;

    /// <summary>
    /// Report for the clip on screen, and the same object held in _reports.reports, so edits here
    /// reach the saved file. It is null only until the first PlayNextMovie, which is why the
    /// handlers check it.
    /// </summary>
    private ClipReviewReport _currentReport;

    private int _numReviewed;

    private int _goodCount;

    private int _mehCount;

    private int _badCount;

    private SRTParser _srtParser;

    /// <summary>
    /// One entry per clip name. JsonUtility reads and writes these public fields by name, so
    /// renaming one drops that value from files already saved.
    /// </summary>
    [Serializable]
    private class ClipReviewReport
    {
        public string clipName;

        public bool dubTimingOff;

        public bool clipTimingOff;

        public bool srtIssue;

        public ClipReviewApproval approval;

        public string text;
    }

    [Serializable]
    private class ClipReports
    {
        public List<ClipReviewReport> reports = new List<ClipReviewReport>();
    }

    /// <summary>
    /// JsonUtility stores the enum as its integer, so reordering the members changes what saved
    /// ratings mean. None marks a clip that has not been rated.
    /// </summary>
    [Serializable]
    private enum ClipReviewApproval
    {
        None,
        Bad,
        Meh,
        Good,
    }

    /// <summary>
    /// Static fades up over 0.3 s and down over 0.2 s, and its volume never goes above 0.15.
    /// </summary>
    private const float fadeUpStaticTime = 0.3f;

    private const float fadeoutStaticTime = 0.2f;

    private const float maxStaticVolume = 0.15f;

    private void Awake()
    {
        // Set before LoadFile, which reads from this path; the clip name text shows it only until
        // PlayNextMovie overwrites it.
        _reviewFileName = Application.persistentDataPath + "/wtd_clip_review.json";

        _clipNameText.text = "Output at: " + _reviewFileName;

        LoadFile();

        _videoAudioSource = GetComponent<AudioSource>();

        _dubOffToggle.onValueChanged.AddListener(DubOffToggleChanged);
        _clipTimingOffToggle.onValueChanged.AddListener(TimingOffToggleChanged);
        _srtIssueToggle.onValueChanged.AddListener(SrtIssueToggleChanged);

        _badButton.onClick.AddListener(BadButtonClicked);
        _mehButton.onClick.AddListener(MehButtonClicked);
        _goodButton.onClick.AddListener(GoodButtonClicked);

        // Only the file name is kept, because reports, the video player and the subtitle parser
        // all look clips up by it.
        _clips = new List<string>(Directory.GetFiles(Application.streamingAssetsPath + Path.DirectorySeparatorChar + "VideoClips", "*.mp4"));
        _clips = _clips.Select(GetFilename).ToList();

        var reviewedClips = _reports.reports
            .Where(x => x.approval != ClipReviewApproval.None)
            .Select(x => x.clipName)
            .ToList();

        // Counts clips on disk that have any rating; reports for clips no longer in the folder are
        // not counted.
        _numReviewed = _clips.Count(x => reviewedClips.Contains(x));

        var goodClips = _reports.reports
            .Where(x => x.approval == ClipReviewApproval.Good)
            .Select(x => x.clipName)
            .ToList();

        var mehClips = _reports.reports
            .Where(x => x.approval == ClipReviewApproval.Meh)
            .Select(x => x.clipName)
            .ToList();

        var badClips = _reports.reports
            .Where(x => x.approval == ClipReviewApproval.Bad)
            .Select(x => x.clipName)
            .ToList();

        // Sorts only while something is unrated: unrated clips first (false sorts before true),
        // then good, meh and bad, each group by name. For example, a unrated, b bad, c good and d
        // unrated give a, d, c, b. When every clip is rated, the folder order is kept.
        if (_numReviewed != _clips.Count)
        {
            _clips = _clips
                .OrderBy(x => reviewedClips.Contains(x))
                .ThenByDescending(x => goodClips.Contains(x))
                .ThenByDescending(x => mehClips.Contains(x))
                .ThenByDescending(x => badClips.Contains(x))
                .ThenBy(x => x)
                .ToList();
        }

        UpdateProgressText();

        // _clipIndex is still 0, so the first clip in this order plays.
        PlayNextMovie();
    }

    private string GetFilename(string x)
    {
        // Cuts after the last separator, so a path ending in x.mp4 gives x.mp4; with no separator,
        // LastIndexOf returns -1 and the whole string is kept.
        return x.Substring(x.LastIndexOf(Path.DirectorySeparatorChar) + 1);
    }

    private void BadButtonClicked()
    {
        UpdateApproval(ClipReviewApproval.Bad);
    }

    private void MehButtonClicked()
    {
        UpdateApproval(ClipReviewApproval.Meh);
    }

    private void GoodButtonClicked()
    {
        UpdateApproval(ClipReviewApproval.Good);
    }

    private void UpdateApproval(ClipReviewApproval approval)
    {
        if (_currentReport == null)
        {
            return;
        }

        // Only a clip's first rating adds to the reviewed total; changing Good to Bad later leaves
        // the total as it is.
        if (_currentReport.approval == ClipReviewApproval.None)
        {
            _numReviewed++;
            UpdateProgressText();
        }

        _currentReport.approval = approval;

        UpdateProgressText();

        UpdateButtonDisplay();

        // Ratings are saved at once, unlike the toggles, which change only the in-memory report
        // until the next save.
        SaveFile();
    }

    private void UpdateProgressText()
    {
        // Reports for clips missing from the folder are left out, so the counts match the clip
        // list.
        _goodCount = _reports.reports.Count(x => x.approval == ClipReviewApproval.Good && _clips.Contains(x.clipName));
        _mehCount = _reports.reports.Count(x => x.approval == ClipReviewApproval.Meh && _clips.Contains(x.clipName));
        _badCount = _reports.reports.Count(x => x.approval == ClipReviewApproval.Bad && _clips.Contains(x.clipName));

        _progressText.text = "Reviewed " + _numReviewed + " of " + _clips.Count + '\n';
        _progressText.text += "Good Count: " + _goodCount + '\n';
        _progressText.text += "Meh Count: " + _mehCount + '\n';
        _progressText.text += "Ditch Count: " + _badCount + '\n';
    }

    /// <summary>
    /// The three toggle handlers write straight into the current report and do not save.
    /// </summary>
    private void DubOffToggleChanged(bool value)
    {
        if (_currentReport == null)
        {
            return;
        }

        _currentReport.dubTimingOff = value;
    }

    private void TimingOffToggleChanged(bool value)
    {
        if (_currentReport == null)
        {
            return;
        }

        _currentReport.clipTimingOff = value;
    }

    private void SrtIssueToggleChanged(bool value)
    {
        if (_currentReport == null)
        {
            return;
        }

        _currentReport.srtIssue = value;
    }

    private void Update()
    {
        CheckSkipClip();
    }

    private void LoadFile()
    {
        // A missing file starts an empty report list; an existing file replaces the list
        // wholesale.
        if (File.Exists(_reviewFileName))
        {
            _reports = JsonUtility.FromJson<ClipReports>(File.ReadAllText(_reviewFileName));
            return;
        }

        _reports = new ClipReports();
    }

    private void SaveFile()
    {
        // Rewrites the whole file with every report, including unrated ones created just by
        // viewing a clip.
        File.WriteAllText(_reviewFileName, JsonUtility.ToJson(_reports));

        _saveOutputText.text = "Saved to " + _reviewFileName;
    }

    private void CheckSkipClip()
    {
        // Left steps back and Right steps forward. Up leaves the step at 0 and restarts the
        // current clip. With no key pressed this frame, nothing happens, and Left wins if several
        // keys go down together.
        var dirModifier = 0;

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            dirModifier = -1;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            dirModifier = 1;
        }
        else if (!Input.GetKeyDown(KeyCode.UpArrow))
        {
            return;
        }


        _clipIndex += dirModifier;

        PlayNextMovie();
    }

    private void PlayNextMovie()
    {
        _subtitles.text = "";

        if (_currentReport != null)
        {
            // Free text is copied into the outgoing report here, when leaving a clip, just
            // before the save below.
            _currentReport.text = _freeformInput.text;
        }

        SaveFile();

        // Wraps the index: stepping left from 0 gives -1, which becomes the last clip, and
        // stepping past the end returns to 0.
        if (_clipIndex < 0)
        {
            _clipIndex = _clips.Count - 1;
        }
        else if (_clipIndex >= _clips.Count)
        {
            _clipIndex = 0;
        }

        // Ends the previous clip's subtitle or dub-timing coroutine, so it cannot change volumes
        // or text for the new clip.
        StopAllCoroutines();

        if (_videoPlayer != null)
        {
            _videoPlayer.Dispose();
        }

        _staticAudioSource.Stop();
        _staticAudioSource.time = 0;

        _clipName = _clips[_clipIndex];
        _clipNameText.text = _clipName + " | " + HeaderClipInfo.GetClipName(_clipName);

        // Reuses an earlier report for this file name, or creates and registers one so later edits
        // are saved with the rest.
        _currentReport = _reports.reports.Where(x => x.clipName == _clipName).FirstOrDefault();
        if (_currentReport == null)
        {
            _currentReport = new ClipReviewReport
            {
                clipName = _clipName
            };

            _reports.reports.Add(_currentReport);
        }

        // Setting isOn fires the toggle listeners. Because _currentReport was switched first, they
        // write these same values back into the new report.
        _dubOffToggle.isOn = _currentReport.dubTimingOff;
        _clipTimingOffToggle.isOn = _currentReport.clipTimingOff;
        _srtIssueToggle.isOn = _currentReport.srtIssue;
        _freeformInput.text = _currentReport.text;

        UpdateButtonDisplay();

        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, _clipName, "VideoClips", 960, 540, false, VideoAspectRatio.FitInside);
        _videoPlayer.SetLoopPointReachedCallback(LoopPointReached);

        _srtParser = new SRTParser(_clipName);

        // Either way PrepareComplete runs once the player is ready, directly if it already is.
        if (_videoPlayer.IsPrepared())
        {
            PrepareComplete(_videoPlayer);
        }
        else
        {
            _videoPlayer.Prepare(PrepareComplete);
        }
    }

    private void UpdateButtonDisplay()
    {
        _badButton.enabled = false;
        var _badColors = _badButton.colors;
        // Only the chosen rating's button is colored red, yellow or green; the others, and all
        // three when the clip is unrated, are white.
        _badColors.normalColor = _currentReport.approval == ClipReviewApproval.Bad ? Color.red : Color.white;
        _badButton.colors = _badColors;
        _badButton.enabled = true;

        _mehButton.enabled = false;
        var _mehColors = _mehButton.colors;
        _mehColors.normalColor = _currentReport.approval == ClipReviewApproval.Meh ? Color.yellow : Color.white;
        _mehButton.colors = _mehColors;
        _mehButton.enabled = true;

        _goodButton.enabled = false;
        var _goodColors = _goodButton.colors;
        _goodColors.normalColor = _currentReport.approval == ClipReviewApproval.Good ? Color.green : Color.white;
        _goodButton.colors = _goodColors;
        _goodButton.enabled = true;
    }

    private void PrepareComplete(IVideoPlayerWrapper videoPlayer)
    {
        // Restores full clip sound before choosing how dub sections are found: subtitle blocks
        // when the clip has them, otherwise stored start and end times.
        _videoAudioSource.volume = 1;
        _staticAudioSource.time = 0;

        _videoPlayer.Play(_playbackTarget);

        if (_srtParser != null && _srtParser.HasSubtitles())
        {
            StartCoroutine(DubPlaybackSubtitles());
        }
        else
        {
            StartCoroutine(DubPlaybackTimeStuff());
        }
    }

    private IEnumerator FadeUpStatic()
    {
        // Static starts one second into its own audio, as everywhere else it is played.
        _staticAudioSource.time = 1f;
        _staticAudioSource.volume = 0;
        _staticAudioSource.Play();
        _videoAudioSource.volume = 1;

        var elapsed = 0f;
        while (elapsed <= fadeUpStaticTime)
        {
            elapsed += Time.deltaTime;
            // Ramps static from 0 to 0.15 while clip sound goes from 1 to 0. For example, at 0.15
            // s elapsed t is 0.5, giving 0.075 and 0.5. Lerp clamps t, so the last frame, which
            // can overshoot 0.3 s, lands exactly on the end values.
            _staticAudioSource.volume = Mathf.Lerp(0, maxStaticVolume, elapsed / fadeUpStaticTime);
            _videoAudioSource.volume = Mathf.Lerp(1, 0, elapsed / fadeUpStaticTime);
            yield return null;
        }
    }

    private IEnumerator FadeOutStatic()
    {
        var elapsed = 0f;
        while (elapsed <= fadeoutStaticTime)
        {
            elapsed += Time.deltaTime;
            // The reverse ramp over 0.2 s: static goes from 0.15 to 0 and clip sound from 0 to 1.
            _staticAudioSource.volume = Mathf.Lerp(maxStaticVolume, 0, elapsed / fadeoutStaticTime);
            _videoAudioSource.volume = Mathf.Lerp(0, 1, elapsed / fadeoutStaticTime);
            yield return null;
        }
    }

    private IEnumerator DubPlaybackSubtitles()
    {
        var script = _srtParser.GetScript();
        if (string.IsNullOrWhiteSpace(script))
        {
            _script.text = "";
        }
        else
        {
            _script.text = "<align=center>Script\n\n" + script;
        }

        SubtitleBlock lastBlock = null;

        while (_srtParser.HasSubtitles())
        {
            var subBlock = _srtParser.GetForTime(_videoPlayer.GetPlaybackTime());

            // Between blocks: if the previous block was a dub section, its muting is undone before
            // the subtitle is cleared.
            if (subBlock == null)
            {
                if (lastBlock != null && lastBlock.IsForDub)
                {
                    _videoAudioSource.volume = 1;
                    _staticAudioSource.Stop();
                }

                _subtitles.text = "";
                lastBlock = null;
                yield return null;
                continue;
            }

            // Same block as last frame, so its text and audio state are already set.
            if (lastBlock != null && subBlock.Index == lastBlock.Index)
            {
                yield return null;
                continue;
            }

            lastBlock = subBlock;

            // In a dub block the clip is muted, static plays and the line is shown with a marker,
            // then the loop waits frame by frame until playback leaves dub blocks. Back-to-back
            // dub blocks pass through the inner loop, so the first one's text stays. lastBlock
            // remains the dub block, so the next pass restores the sound.
            if (subBlock.IsForDub)
            {
                _staticAudioSource.time = 1f;
                _staticAudioSource.volume = maxStaticVolume;
                _staticAudioSource.Play();
                _videoAudioSource.volume = 0;
                _subtitles.text = subBlock.Text + " [Inserta Riff aqui]";
                while (subBlock != null && subBlock.IsForDub)
                {
                    yield return null;
                    subBlock = _srtParser.GetForTime(_videoPlayer.GetPlaybackTime());
                }
            }
            else
            {
                _videoAudioSource.volume = 1;
                _staticAudioSource.Stop();
                _subtitles.text = subBlock.Text;
                yield return null;
            }
        }

        // Reached only when the parser reports no subtitles left; clears the text and undoes any
        // dub still in effect.
        _subtitles.text = "";

        if (lastBlock != null && lastBlock.IsForDub)
        {
            _videoAudioSource.volume = 1;
            _staticAudioSource.Stop();
        }
    }

    private IEnumerator DubPlaybackTimeStuff()
    {
        // end is null when no end time is stored; the dub then runs to the end of the clip.
        var endTimes = Utils.GetMovieDubStartAndEndTimes(_clipName);

        var startTime = endTimes.start;

        var end = endTimes.end ?? _videoPlayer.GetClipLength();

        if (Mathf.Approximately(0, startTime))
        {
            _staticAudioSource.time = 1f;
            _staticAudioSource.volume = maxStaticVolume;
            _staticAudioSource.Play();
            _videoAudioSource.volume = 0;
        }
        else
        {
            // Waits until playback is within one frame of the start, so static begins on the frame
            // before it rather than after. For example, a start of 5.0 with a 0.016 s frame
            // triggers at 4.984 or later.
            while (_videoPlayer.GetPlaybackTime() < startTime - Time.deltaTime)
            {
                yield return null;
            }

            // Logs how far the actual playback time was from the requested start.
            Debug.Log(_clipName + " waiting for " + startTime + " played at " + _videoPlayer.GetPlaybackTime());

            _staticAudioSource.time = 1f;
            _staticAudioSource.volume = maxStaticVolume;
            _staticAudioSource.Play();
            _staticAudioSource.volume = maxStaticVolume;
            _videoAudioSource.volume = 0;
        }

        // With no end time, static keeps playing until LoopPointReached stops it when the clip
        // finishes.
        if (endTimes.end == null)
        {
            yield break;
        }

        while (_videoPlayer.GetPlaybackTime() < end)
        {
            yield return null;
        }

        _videoAudioSource.volume = 1;
        _staticAudioSource.Stop();
    }

    private void LoopPointReached(IVideoPlayerWrapper videoPlayer)
    {
        // Only the static is stopped; clip volume stays as it was until PrepareComplete for the
        // next clip sets it back to 1.
        _staticAudioSource.Stop();
    }

    private void OnApplicationQuit()
    {
        // Saves the in-memory reports, so toggle changes made since the last save are kept.
        if (_currentReport != null)
        {
            _currentReport.text = _freeformInput.text;
        }

        SaveFile();
    }
}
