/*
 * Plays a clip for the player to dub, muting its audio and playing static during the parts to be
 * dubbed. PrepareVideo builds a player on a new holder object; PlayVideo prepares if needed and
 * starts WaitForPrepare, which waits for readiness and the pause to end before PrepareComplete
 * sizes the subtitles, restores volumes and starts playback. Dub windows come from subtitle blocks
 * marked for dub (DubPlaybackSubtitles) or from the clip's start and end times
 * (DubPlaybackTimeStuff). At the loop point the clip may replay once after a countdown; otherwise
 * IsVideoComplete becomes true.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;

public class LocalPlayVideoToDub : MonoBehaviour {

    [SerializeField] private RawImage _playbackTarget;
    [SerializeField] private AudioSource _staticAudioSource;
    [SerializeField] private AudioSource _videoAudioSource;
    
    /// <summary>
    /// Recreated for each clip on its own holder object, so disposing it also destroys that object.
    /// </summary>
    private IVideoPlayerWrapper _videoPlayer;
    private RectTransform _playbackRect;
    private string _clipName;
    private bool _videoComplete;
    private GameObject _videoHolder;
    private SRTParser _srtParser;
    /// <summary>
    /// Set after the single repeat, so the next loop point completes the video.
    /// </summary>
    private bool _looped;
    private bool _repeatClip;
    /// <summary>
    /// Set at every loop point to end the subtitle loop and cleared whenever playback starts;
    /// unlike _videoComplete it also turns true before a repeat.
    /// </summary>
    private bool _currentVideoLoopComplete;

    /// <summary>
    /// Static volume used during dub windows.
    /// </summary>
    private const float maxStaticVolume = 0.15f;

    private void Awake() {
        _playbackRect = _playbackTarget.GetComponent<RectTransform>();
    }
    
    public AudioSource GetStaticAudioSource() {
        return _staticAudioSource;
    }

    /// <summary>
    /// A null clip is ignored. The previous player and holder are disposed, and _videoAudioSource
    /// is replaced by the new holder's source, so the inspector value is only used until the first
    /// prepare. Looping is off so each play ends at LoopPointReached.
    /// </summary>
    public void PrepareVideo(string clip, bool isRepeatingPrepare = false) {
        if (clip == null) {
            return;
        }

        DisposeMainVideoPlayer();
        _clipName = clip;
        _videoComplete = false;
        // The target is shown immediately only for the re-prepare done by WaitForPrepare.
        _playbackTarget.enabled = isRepeatingPrepare;
        _videoAudioSource = VideoPlayerHolder.Instance.GetNewChildHolder();
        _videoHolder = _videoAudioSource.gameObject;
        
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(_videoHolder, clip, "VideoClips", 1920, 1080, aspectRatio:VideoAspectRatio.FitInside);
        _videoPlayer.SetLooping(false);
        _videoPlayer.SetLoopPointReachedCallback(LoopPointReached);
        _videoPlayer.Prepare(null);
        _srtParser = new SRTParser(_clipName);
    }
    
    public void PlayVideo(string clip) {
        if (Utils.CheckAndHandleMissingClip(clip)) {
            return;
        }
        
        // Reuses a player already prepared for the same clip; any other clip is prepared now.
        if (_videoPlayer == null || _clipName != clip) {
            PrepareVideo(clip);
        }
        _currentVideoLoopComplete = false;
        _videoComplete = false;
        _looped = false;
        // Ends subtitle and timing coroutines from a previous play before a new one starts.
        StopAllCoroutines();
        _staticAudioSource.Stop();
        _staticAudioSource.time = 0;
        gameObject.SetActive(true);
        StartCoroutine(WaitForPrepare());
        _repeatClip = GameDataHelper.Instance.ShouldRepeatClip();
        Singleton<HeaderRoomInfo>.Instance.SetBlackBarAlpha(HeaderRoomInfo.HEADER_FULL_ALPHA);
    }
    
    private IEnumerator WaitForPrepare() {
        if (_videoPlayer == null) {
            // Recreates the player if it was disposed before this coroutine ran.
            PrepareVideo(_clipName, isRepeatingPrepare: true);
        }
        while (!_videoPlayer.IsPrepared()) {
            yield return null;
        }
        while (LocalPlayWebPauseGame.Instance.IsPausedAndShouldWait()) {
            yield return null;
        }
        PrepareComplete(_videoPlayer);
    }
    
    private void DisposeMainVideoPlayer() {
        if (_videoPlayer != null) {
            _videoPlayer.Dispose();
            _videoPlayer = null;
        }

        if (_videoHolder != null) {
            // Unity's Destroy takes effect at the end of the frame, not at once.
            Destroy(_videoHolder);
            _videoHolder = null;
        }
    }
    
    private void DisposeCountdownVideoPlayer() {
        TwoSecondCountdownAnimation.INSTANCE.Hide();
    }
    
    private void DisposeVideoPlayers() {
        DisposeMainVideoPlayer();
        DisposeCountdownVideoPlayer();
    }

    public bool HasPlayedFirstFrame() {
        // False with no player; true once the player reports a current frame above zero.
        return _videoPlayer != null && _videoPlayer.GetCurrentFrame() > 0;
    }
    
    private void OnEnable() {
        Singleton<VideoPlaybackSubtitles>.Instance.SetText("");
    }

    private void OnDisable() {
        Singleton<VideoPlaybackSubtitles>.Instance.SetText("");
        _playbackTarget.ClearRenderTexture();
        DisposeVideoPlayers();
        _srtParser = null;
        // Restores the mixer volume that a repeat countdown sets to zero.
        ResetVideoClipVolume();
    }

    /// <summary>
    /// With repeating on, a countdown present and no repeat yet, the first end mutes the clip
    /// mixer, plays the countdown and then replays; the next end, or any end without those
    /// conditions, marks the video complete. Example: repeat on gives countdown, replay, then
    /// complete.
    /// </summary>
    private void LoopPointReached(IVideoPlayerWrapper videoPlayer) {
        _currentVideoLoopComplete = true;
        _staticAudioSource.Stop();
        Singleton<VideoPlaybackSubtitles>.Instance.SetText("");
        if (_repeatClip && !_looped && TwoSecondCountdownAnimation.INSTANCE != null) {
            // Stops the subtitle or timing coroutine so it does not run on during the countdown.
            StopAllCoroutines();
            AudioManager.Instance.SetVideoClipVolume(0);
            TwoSecondCountdownAnimation.INSTANCE.Play(CountdownVideoComplete);
            if (_srtParser != null) {
                _srtParser.ResetToOriginal();
            }
        } else {
            _videoComplete = true;    
        }
    }

    private void CountdownVideoComplete() {
        _looped = true;
        // Rewinds without preparing again; PrepareComplete restores the volume muted for the
        // countdown.
        _videoPlayer.SetPlaybackTime(0);
        PrepareComplete(_videoPlayer);
    }

    private void ResetVideoClipVolume() {
        AudioManager.Instance.SetVideoClipVolume(SaveDataManager.Instance.GetGameSettings().videoVolume);
    }
    
    public bool IsVideoComplete() {
        return _videoComplete;
    }
    
    private void PrepareComplete(IVideoPlayerWrapper videoPlayer) {
        _currentVideoLoopComplete = false;
        AdjustSubtitleWidth();
        ResetVideoClipVolume();
        _videoAudioSource.volume = 1;
        Singleton<HeaderRoomInfo>.Instance.GetHeaderClipInfo().UpdateClipName(_clipName);
        _videoPlayer.Play(_playbackTarget, AudioManager.Instance.GetVideoClipMixerGroup());
        TwoSecondCountdownAnimation.INSTANCE.Hide();
        
        if (_srtParser.HasSubtitles()) {
            StartCoroutine(DubPlaybackSubtitles(_srtParser));
        } else {
            StartCoroutine(DubPlaybackTimeStuff());
        }
    }
    
    /// <summary>
    /// Finds the width the video actually occupies under fit-inside scaling. Example: a 1920x1080
    /// target and a 1440x1080 clip give width scale 1.333 and height scale 1, so the width is 1440
    /// x 1 = 1440 before padding; a clip wider than the target keeps the target width.
    /// </summary>
    private void AdjustSubtitleWidth() {
        Vector2 clipDimensions = _videoPlayer.GetClipDimensions();
        Vector2 playbackSizeDelta = _playbackRect.sizeDelta;
        float currentWidth = playbackSizeDelta.x;
        float widthScale = playbackSizeDelta.x / clipDimensions.x;
        float heightScale = playbackSizeDelta.y / clipDimensions.y;
        if (widthScale > heightScale) {
            currentWidth = clipDimensions.x * heightScale;
        }
        Singleton<VideoPlaybackSubtitles>.Instance.UpdateTextWidth(currentWidth - RtConstants.SUBTITLE_PADDING - Utils.GetAdditionalSubtitlePadding(_clipName));
    }

    /// <summary>
    /// Shows subtitles and, for each block marked for dub, sets the round's dub gender, plays
    /// static from 1 s in at 0.15, mutes the clip and shows the text with a placeholder. It then
    /// tracks that block until it ends; audio is restored by the next non-dub block, a gap, or the
    /// end of the loop.
    /// </summary>
    private IEnumerator DubPlaybackSubtitles(SRTParser srtParser) {
        (float startTime, float? endTime) = Utils.GetMovieDubStartAndEndTimes(_clipName);
        float clipLength = endTime ?? _videoPlayer.GetClipLength();
        float stopTime = endTime ?? clipLength;

        Singleton<VideoPlaybackSubtitles>.Instance.SetText("");
        // After a rewind the player may still report a late frame, so this waits for a frame at or
        // below 30 and then for one above zero.
        while (_videoPlayer.GetCurrentFrame() > 30) {
            yield return null;
        }
        while (!HasPlayedFirstFrame()) {
            yield return null;
        }

        SubtitleBlock lastBlock = null;

        while (srtParser.HasSubtitles() && !_currentVideoLoopComplete) {
            float time = _videoPlayer.GetPlaybackTime();
            SubtitleBlock block = srtParser.GetForTime(time);
            if (block == null) {
                // Leaving a dub block into a gap restores the clip audio and stops the static.
                if (lastBlock != null && lastBlock.IsForDub) {
                    _videoAudioSource.volume = 1;
                    _staticAudioSource.Stop();
                }
                Singleton<VideoPlaybackSubtitles>.Instance.SetText("");
                lastBlock = null;
                yield return null;
            } else if (lastBlock != null && block.Index == lastBlock.Index) {
                yield return null;
            } else {
                lastBlock = block;
                if (block.IsForDub) {
                    PunCallbackSingleton<LocalPlayWebGameManager>.Instance.SetCurrentRoundDubGender(block.Gender);
                    _staticAudioSource.time = 1;
                    _staticAudioSource.volume = maxStaticVolume;
                    _staticAudioSource.Play();
                    _videoAudioSource.volume = 0;
                    if (SaveDataManager.Instance.GetGameSettings().showAllSubtitles) {
                        string trimmedText = block.Text.Trim();
                        Singleton<VideoPlaybackSubtitles>.Instance.SetText(trimmedText + "[Insert Riff Here]", isDubText: true);     
                    } else {
                        Singleton<VideoPlaybackSubtitles>.Instance.SetText("");
                    }
                        
                    // Polls every frame until the dub block ends; lastBlock still holds it, so the
                    // next outer pass restores audio.
                    while (block != null && block.IsForDub && !_currentVideoLoopComplete) {
                        yield return null;
                        block = srtParser.GetForTime(_videoPlayer.GetPlaybackTime());
                    }
                } else {
                    _videoAudioSource.volume = 1;
                    _staticAudioSource.Stop();
                    if (SaveDataManager.Instance.GetGameSettings().showAllSubtitles) {
                        Singleton<VideoPlaybackSubtitles>.Instance.SetText(block.Text);
                    } else {
                        Singleton<VideoPlaybackSubtitles>.Instance.SetText("");
                    }
                    yield return null;
                }
            }
        }

        Singleton<VideoPlaybackSubtitles>.Instance.SetText("");
        // The loop ends at the loop point; if that happened inside a dub block, audio is restored
        // here.
        if (lastBlock != null && lastBlock.IsForDub) {
            try {
                _videoAudioSource.volume = 1;
            } catch (Exception) { }
            _staticAudioSource.Stop();
        }
    }

    /// <summary>
    /// Used when the clip has no subtitles. Static starts and the clip is muted once playback is
    /// within one frame of the start time, or at once if playback is already past it. With an end
    /// time audio is restored there; without one the static runs until LoopPointReached stops it.
    /// Example: start 5 s, end 9 s gives static from about 5 s to 9 s.
    /// </summary>
    private IEnumerator DubPlaybackTimeStuff() {
        (float startTime, float? endTime) = Utils.GetMovieDubStartAndEndTimes(_clipName);
        float clipLength = endTime ?? _videoPlayer.GetClipLength();
        float stopTime = endTime ?? clipLength;
        
        if (Mathf.Approximately(0, startTime) || _videoPlayer.GetPlaybackTime() < startTime - Time.deltaTime) {
            if (!Mathf.Approximately(0, startTime)) {
                while (_videoPlayer.GetPlaybackTime() < startTime - Time.deltaTime) {
                    yield return null;
                }
            }
            _staticAudioSource.time = 1;
            _staticAudioSource.volume = maxStaticVolume;
            _staticAudioSource.Play();
            _videoAudioSource.volume = 0;
        }
        else {
            _staticAudioSource.time = 1;
            _staticAudioSource.volume = maxStaticVolume;
            _staticAudioSource.Play();
            _staticAudioSource.volume = maxStaticVolume;
            _videoAudioSource.volume = 0;
        }

        if (endTime != null) {
            while (_videoPlayer.GetPlaybackTime() < endTime.Value) {
                yield return null;
            }
            _videoAudioSource.volume = 1;
            _staticAudioSource.Stop();
        }
    }
}
