/*
 * Runs the dubbing step for a queue of video paths: each clip is played with its audio muted
 * during a dub window, and then the player types a line, or sends a recorded voice-over, within a
 * 45-second limit. DubMovies starts the queue, and DubNextMovie takes the first path and hands it
 * to PrepareVideoPlayer. Preparation leads to PrepareComplete, which starts playback and
 * AdjustAudioPlayback, and reaching the loop point calls MovieComplete, which opens the input UI
 * and starts the countdown. SubmitDub sends the result to GameManagerOld and moves on, and it is
 * called by the button, by Return, or by Update when the countdown expires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class DubVideoUi : MonoBehaviour
{
    private const bool _canRecordVoiceover = false;
    private AudioSource _videoPlaybackAudioSource;
    [SerializeField] private RawImage _playbackTarget;
    [SerializeField] private GameObject _ui;
    [SerializeField] private GameObject _videoOverlay;
    [SerializeField] private TMP_InputField _dubInput;
    [SerializeField] private Button _submitButton;
    [SerializeField] private TMP_Text _timeRemainingText;

    [SerializeField] private TMP_Text _recordingDisplayText;
    [SerializeField] private Button _recordButton;
    [SerializeField] private AudioSource _recordingAudioSource;


    /// <summary>
    /// Replaced for each movie; the previous wrapper is disposed first in PrepareVideoPlayer.
    /// </summary>
    private IVideoPlayerWrapper _videoPlayer;
    private int _videoWidth;
    private int _videoHeight;

    /// <summary>
    /// Set by ReplayVideo so that MovieComplete does not reset the countdown or reopen the input UI
    /// after a replay.
    /// </summary>
    private bool _replaying;
    private float _timeRemaining;
    private bool _shouldCountdown;
    private List<string> _moviesToDub;

    private string _currentMovie;
    private byte[] _encodedVoiceOver;

    private void Awake() {
        _videoPlaybackAudioSource = GetComponent<AudioSource>();
        _videoOverlay.SetActive(false);
        Vector2 videoSize = _playbackTarget.GetComponent<RectTransform>().sizeDelta;
        _videoWidth = (int) videoSize.x;
        _videoHeight = (int) videoSize.y;
        _recordingDisplayText.gameObject.SetActive(false);
        _recordButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// The submit button shows only when there is non-blank text or an encoded voice-over.
    /// _timeRemaining counts down on every frame, but it only triggers a submit while
    /// _shouldCountdown is set. On timeout the input is cleared first, so an empty string is
    /// submitted unless a voice-over exists.
    /// </summary>
    private void Update() {
        _submitButton.gameObject.SetActive(_dubInput.text.Trim() != "" || _encodedVoiceOver != null);
        if(_dubInput.text.Trim() != "" && Input.GetKeyDown(KeyCode.Return)) {
            SubmitDub();
        }

        _timeRemaining -= Time.deltaTime;
        UpdateTimeRemainingText();
        if(_shouldCountdown && _timeRemaining <= 0) {
            _dubInput.text = "";
            _ui.SetActive(false);
            SubmitDub();
        }
    }

    /// <summary>
    /// Keeps a reference to the caller's list, not a copy, so the caller's list is emptied as the
    /// movies are used.
    /// </summary>
    public void DubMovies(List<string> moviePaths) {
        _moviesToDub = moviePaths;
        DubNextMovie();
    }

    /// <summary>
    /// With an empty queue, the component deactivates itself and reports completion. Otherwise it
    /// clears any previous voice-over and replay state, then dequeues the first path.
    /// </summary>
    private void DubNextMovie() {
        if(_moviesToDub.Count == 0) {
            gameObject.SetActive(false);
            GameManagerOld.INSTANCE.SubmittedAllDubs();
            return;
        }

        _recordingAudioSource.clip = null;
        _recordingDisplayText.gameObject.SetActive(false);
        _encodedVoiceOver = null;
        _replaying = false;
        gameObject.SetActive(true);
        PrepareVideoPlayer(_moviesToDub[0]);
        _moviesToDub.RemoveAt(0);
        _ui.gameObject.SetActive(false);
        _shouldCountdown = false; 
        _dubInput.Select();
    }    

    void PrepareVideoPlayer(string videoFileName) {
        _videoOverlay.SetActive(false);
        _currentMovie = videoFileName;
        _ui.SetActive(false);
        _dubInput.text = "";
        _videoPlayer?.Dispose();
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, videoFileName, "VideoClips", _videoWidth, _videoHeight, false, VideoAspectRatio.FitInside);
        _videoPlayer.SetLoopPointReachedCallback(MovieComplete);

        // A player that is already prepared goes straight to PrepareComplete; otherwise
        // PrepareComplete runs as the callback once preparation finishes.
        if (_videoPlayer.IsPrepared()) {
            PrepareComplete(_videoPlayer);
        }
        else {
            _videoPlayer.Prepare(PrepareComplete);
        }
    }

    public void RecordVoiceOver() {
        StartCoroutine(RecordVoiceOverRoutine());
    }

    /// <summary>
    /// Records for the clip length minus the dub start time, after a 3-second countdown. For
    /// example, a 20-second clip with a start of 5 gives a 15-second recording window. The encoded
    /// bytes are handed to UnityMainThreadDispatcher, which runs EncodeComplete as a coroutine.
    /// </summary>
    private IEnumerator RecordVoiceOverRoutine() {
        _recordButton.gameObject.SetActive(false);
        float voiceoverTime = _videoPlayer.GetClipLength() - Utils.GetMovieDubStartAndEndTimes(_currentMovie).Item1;
        float countdown = 3;
        while(countdown > 0) {
            _recordingDisplayText.gameObject.SetActive(true);
            countdown -= Time.deltaTime;
            _recordingDisplayText.text = "Recording in: " + Mathf.CeilToInt(countdown);
            yield return null;
        }

        countdown = voiceoverTime;
        while(countdown > 0) {
            countdown -= Time.deltaTime;
            _recordingDisplayText.text = "Time Remaining: " + Mathf.CeilToInt(countdown);
            yield return null;
        }

        AudioUtil.Encode(_recordingAudioSource, bytes => UnityMainThreadDispatcher.Instance().Enqueue(EncodeComplete(bytes)));
    }

    IEnumerator EncodeComplete(byte[] encoded) {
        _recordButton.gameObject.SetActive(false);
        _recordingDisplayText.gameObject.SetActive(false);
        _encodedVoiceOver = encoded;

        yield return null;
    }

    /// <summary>
    /// In skip-video mode, playback is bypassed and the input stage opens at once.
    /// </summary>
    void PrepareComplete(IVideoPlayerWrapper videoPlayer) {
        if(GameManagerOld.SKIP_VIDEO_MODE) {
            MovieComplete(_videoPlayer);
            return;
        }

        _videoPlaybackAudioSource.volume = 1;
        _videoPlayer.Play(_playbackTarget);
        StartCoroutine(AdjustAudioPlayback());
    }

    /// <summary>
    /// Mutes the video's audio source while playback time is between the start and end of the dub
    /// window, and uses the clip length when no end is given. For example, with a start of 5 and no
    /// end on a 20-second clip, sound plays from 0 to 5 and is muted from 5 to 20. The loop ends
    /// when playback stops, so each play must start it again.
    /// </summary>
    IEnumerator AdjustAudioPlayback() {
        (float startTime, float? endTimeNullable) = Utils.GetMovieDubStartAndEndTimes(_currentMovie);
        float endTime = endTimeNullable ?? _videoPlayer.GetClipLength();

        Debug.Log("Start at " + startTime + " end at " + endTime + " total length " + _videoPlayer.GetClipLength());
        while(_videoPlayer.IsPlaying()) {
            float currTime = _videoPlayer.GetPlaybackTime();
            _videoPlaybackAudioSource.volume = startTime <= currTime && currTime <= endTime ? 0 : 1;
            yield return null;
        }

    }

    private void MovieComplete(IVideoPlayerWrapper videoPlayer) {
        if(!_replaying) {
            _timeRemaining = 45;
            UpdateTimeRemainingText();
            _shouldCountdown = true;
            _ui.SetActive(true); 
            _dubInput.Select();
        }
        _videoOverlay.SetActive(true);
    }

    private void UpdateTimeRemainingText() {
        // Rounds up and clamps at zero, so 2.3 shows 3 and -1.2 shows 0.
        int seconds = Mathf.CeilToInt(_timeRemaining);
        if(seconds < 0) {
            seconds = 0;
        }
        _timeRemainingText.text = "Time Remaining: " + seconds;
    }

    public void SubmitDub() {
        _videoPlayer.Stop();
        _shouldCountdown = false;
        // A recorded voice-over takes precedence, and the text is sent as null whenever one
        // exists.
        string dub = _encodedVoiceOver != null ? null : _dubInput.text.Trim();
        GameManagerOld.INSTANCE.SubmitDub(_currentMovie, dub, _encodedVoiceOver);
        DubNextMovie();
    }

    /// <summary>
    /// Rewinds and replays without touching the countdown, and restarts AdjustAudioPlayback because
    /// the previous loop exits when playback stops.
    /// </summary>
    public void ReplayVideo() {
        _videoPlayer.SetPlaybackTime(0);
        _videoPlayer.Play(_playbackTarget);
        _videoOverlay.SetActive(false);
        _replaying = true;
        StartCoroutine(AdjustAudioPlayback());
    }
}
