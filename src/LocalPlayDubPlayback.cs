/*
 * Plays a queue of submitted dubs over one video clip, one dub for each full play of the clip.
 * PlayDubs copies the list and starts WaitForPrepare, which waits until the player is prepared and
 * the game is not paused, then calls PrepareComplete to start the video. PrepareComplete times the
 * dub either from subtitle blocks marked for dub (WaitAndPlayDubWithSubtitles) or from the clip's
 * configured start and end times (WaitAndPlayDub). AlignTtsAndVideo lowers the video audio, pauses
 * the video if the dub outlasts its slot, and waits for the dub audio to finish. EndOfMovie then
 * removes the head dub and replays the clip for the next one, optionally after a countdown, or
 * invokes the completion callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Profiling;
using Object = UnityEngine.Object;

public class LocalPlayDubPlayback : MonoBehaviour {

    /// <summary>
    /// Signature of the callback run when the queue empties, including straight away when PlayDubs
    /// receives an empty list.
    /// </summary>
    public delegate void SubmittedDubPlaybackComplete();

    /// <summary>
    /// Holds a single listener; SetPlaybackCompleteCallback replaces any earlier one.
    /// </summary>
    public SubmittedDubPlaybackComplete _playbackCompleteCallback;

    [SerializeField] private AudioSource _videoAudioSource;
    /// <summary>
    /// Keeps inspector values that were serialized under the older field name.
    /// </summary>
    [FormerlySerializedAs("_dubAudioSource")]
    [SerializeField] private AudioSource _ttsAudioSource;
    [SerializeField] private RawImage _videoPlaybackTarget;

    /// <summary>
    /// One player is reused for every dub in the queue; each replay rewinds it rather than
    /// preparing it again.
    /// </summary>
    private IVideoPlayerWrapper _videoPlayer;
    /// <summary>
    /// Set by EndOfMovie at the clip's loop point and read by the subtitle loop, the alignment wait
    /// and the fade loop to stop waiting.
    /// </summary>
    private bool _videoPlaybackComplete;
    /// <summary>
    /// Index 0 is the dub now playing; EndOfMovie removes it after each play.
    /// </summary>
    private List<SubmittedDub> _dubsToPlay;
    private string _clipName;
    private SRTParser _srtParser;
    /// <summary>
    /// Set when the current dub's audio ends or is skipped; AlignTtsAndVideo polls it.
    /// </summary>
    private bool _dubAudioPlaybackComplete;
    private AudioSource _submissionSfxAudioSource;
    private AudioSource _rifferAudioSource;
    private bool _countdownBetweenClips;
    /// <summary>
    /// Kept so SkipDubPlayback can stop the dub coroutine; cleared when it ends or is stopped.
    /// </summary>
    private Coroutine _dubPlaybackRoutine;
    /// <summary>
    /// While true, EndOfMovie only records that the video ended; AlignTtsAndVideo calls EndOfMovie
    /// again once the dub audio is done, so the queue never advances mid-dub.
    /// </summary>
    private bool _waitingForDubComplete;
    /// <summary>
    /// Playback time in seconds at or below which the clip counts as rewound to its start; also the
    /// delay before timed dubs start.
    /// </summary>
    private const float WaitForZeroBuffer = 0.2f;
    /// <summary>
    /// Kept so a skip can replace the display text of the dub that is playing.
    /// </summary>
    private SubmittedDub _currentPlaybackDub;
    
    private void Awake() {
        _ttsAudioSource.outputAudioMixerGroup = Singleton<AudioMixerManager>.Instance.GetDubTtsMixerGroup();

        // Added sources share the TTS source's GameObject, each routed to its own mixer group so
        // TTS, sound effects and riffer audio can be mixed separately.
        _submissionSfxAudioSource = _ttsAudioSource.gameObject.AddComponent<AudioSource>();
        _submissionSfxAudioSource.outputAudioMixerGroup = Singleton<AudioMixerManager>.Instance.GetDubSfxMixerGroup();

        _rifferAudioSource = _ttsAudioSource.gameObject.AddComponent<AudioSource>();
        _rifferAudioSource.outputAudioMixerGroup = Singleton<AudioMixerManager>.Instance.GetRifferAudioMixerGroup();
    }

    private void OnEnable() {
        // OnEnable runs after Awake, so the added sources already exist here.
        _ttsAudioSource.playOnAwake = false;
        _submissionSfxAudioSource.playOnAwake = false;
        _rifferAudioSource.playOnAwake = false;
    }

    private void OnDisable() {
        Singleton<VideoPlaybackSubtitles>.Instance.SetText("");
        // Stops any dub in progress along with every other coroutine before the clips and players
        // are released.
        StopAllCoroutines();
        _ttsAudioSource.clip = null;
        _submissionSfxAudioSource.clip = null;
        _rifferAudioSource.clip = null;
        _videoPlaybackTarget.ClearRenderTexture();
        DisposeVideoPlayers();
    }

    private void DisposeMainVideoPlayer() {
        if (_videoPlayer != null) {
            _videoPlayer.Dispose();
            _videoPlayer = null;
        }
    }

    private void DisposeCountdownVideoPlayer() {
        // The countdown is a shared animation, so "disposing" it only hides it.
        TwoSecondCountdownAnimation.INSTANCE.Hide();
    }

    public void DisposeVideoPlayers() {
        DisposeMainVideoPlayer();
        DisposeCountdownVideoPlayer();
    }

    public void SetPlaybackCompleteCallback(SubmittedDubPlaybackComplete callback) {
        _playbackCompleteCallback = callback;
    }
    
    private void PrepareVideoPlayer() {
        DisposeMainVideoPlayer();
        // Renders at 1920x1080 fitted inside the target; preparation is started here but not
        // waited on.
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, _clipName, "VideoClips", 1920, 1080, aspectRatio:VideoAspectRatio.FitInside);
        _videoPlayer.Prepare();
    }

    /// <summary>
    /// Lets a caller start preparing the clip before PlayDubs, so WaitForPrepare can reuse that
    /// player.
    /// </summary>
    public void SetupAndPrepareVideoPlayer(string clipName) {
        _clipName = clipName;
        PrepareVideoPlayer();
    }

    public void PlayDubs(string clipName, List<SubmittedDub> dubs) {
        // For a missing clip nothing plays and the completion callback is not invoked.
        if (Utils.CheckAndHandleMissingClip(clipName)) {
            return;
        }
        _countdownBetweenClips = GameDataHelper.Instance.UseDelayBetweenRiffs();
        _clipName = clipName;
        _srtParser = new SRTParser(clipName);
        // Copied so removing played dubs leaves the caller's list untouched.
        _dubsToPlay = new List<SubmittedDub>(dubs);
        if (_dubsToPlay.Count == 0) {
            _playbackCompleteCallback?.Invoke();
            return;
        }
        
        // The object must be active before StartCoroutine, which Unity rejects on inactive
        // objects.
        gameObject.SetActive(true);
        _videoPlaybackTarget.enabled = false;
        Singleton<VideoPlaybackSubtitles>.Instance.SetText("");
        StartCoroutine(WaitForPrepare());
        Singleton<HeaderRoomInfo>.Instance.GetHeaderClipInfo().UpdateClipName(clipName);
    }
    
    private IEnumerator WaitForPrepare() {
        if (_videoPlayer == null) {
            PrepareVideoPlayer();
        }
        // Polls once per frame, first for preparation and then for the pause to be released.
        while (!_videoPlayer.IsPrepared()) {
            yield return null;
        }

        while (LocalPlayWebPauseGame.Instance.IsPausedAndShouldWait()) {
            yield return null;
        }

        PrepareComplete(_videoPlayer);
    }
    
    private void PrepareComplete(IVideoPlayerWrapper videoPlayer) {
        // A host with syncing clients tells them by id which submission, the head of the queue, is
        // about to play.
        if (GameDataHelper.Instance.IsHost() && GameDataHelper.Instance.HasSyncingClientUserIds()) {
            StreamingClientEvent eventData = new StreamingClientEvent(StreamingClientEventType.SubmissionPlaybackById, new RemoteClientPlaySubmissionEvent {id = _dubsToPlay[0].id});
            eventData.RaiseEvent();
        }
        // Ends the calling WaitForPrepare and any fade, alignment or subtitle coroutine left from
        // the previous dub, so only the new dub's coroutines run.
        StopAllCoroutines();
        Singleton<VideoPlaybackSubtitles>.Instance.SetText("");
        if (_srtParser != null) {
            // Rewinds subtitle lookup so a replay starts from the first block again.
            _srtParser.ResetToOriginal();
        }
        
        _videoAudioSource.volume = 1;
        _videoPlaybackComplete = false;
        // Clears the callback left from the previous play; the subtitle path registers
        // LoopPointReached again only once playback is back near the start.
        _videoPlayer.SetLoopPointReachedCallback(null);
        _videoPlayer.Play(_videoPlaybackTarget, AudioManager.Instance.GetVideoClipMixerGroup());
        TwoSecondCountdownAnimation.INSTANCE.Hide();
        
        if (_srtParser.HasSubtitles()) {
            StartCoroutine(WaitAndPlayDubWithSubtitles());
        } else {
            StartCoroutine(WaitAndPlayDub());
        }
    }

    /// <summary>
    /// Walks the subtitle blocks once per frame, reacting only when the block index changes. On a
    /// block marked for dub it shows the subtitle text, starts the dub audio and yields on
    /// AlignTtsAndVideo, so subtitle polling pauses until the dub audio is done.
    /// </summary>
    private IEnumerator WaitAndPlayDubWithSubtitles() {
        Singleton<VideoPlaybackSubtitles>.Instance.SetText("");
        SubmittedDub dub = _dubsToPlay[0];
        _waitingForDubComplete = true;

        SubtitleBlock lastBlock = null;
        // After a rewind to 0 the player can still report the old time for a few frames; waiting
        // for time at or below 0.2 s keeps the last block of the previous play from being taken as
        // current.
        while (_videoPlayer.GetPlaybackTime() > WaitForZeroBuffer) {
            yield return null;
        }
        _videoPlaybackComplete = false;
        if (!_videoPlayer.IsPlaying()) {
            _videoPlayer.Play(_videoPlaybackTarget);
            while (!_videoPlayer.IsPlaying()) {
                yield return null;
            }
        }

        // Registered only after playback is confirmed near the start, so the end of the previous
        // play cannot trigger it.
        _videoPlayer.SetLoopPointReachedCallback(LoopPointReached);

        while (_srtParser.HasSubtitles() && !_videoPlaybackComplete) {
            float time = _videoPlayer.GetPlaybackTime();
            SubtitleBlock block = _srtParser.GetForTime(time);
            if (block == null) {
                Singleton<VideoPlaybackSubtitles>.Instance.SetText("");
                lastBlock = null;
                yield return null;
            } else if (lastBlock != null && block.Index == lastBlock.Index) {
                yield return null;
            } else {
                lastBlock = block;
                string subtitlesText = "";
                if (block.IsForDub) {
                    float clipLength = _videoPlayer.GetClipLength();
                    // Example: with a 30 s clip, a block ending at 12 s gives 12, so the video
                    // pauses there if the dub is still speaking; a block ending at 29.95 s is
                    // within 0.1 s of the end, gives null, and the clip audio fades out instead.
                    float? maxWaitTimeSeconds =
                    block.To >= clipLength || clipLength - block.To <= 0.1f ? null : (float?) block.To;
                    _videoAudioSource.volume = 1;
                    
                    // The original line shows only with showAllSubtitles and the riff text only
                    // with showRiffSubtitles; the trailing space separates the two.
                    if (string.IsNullOrWhiteSpace(block.Text) || !SaveDataManager.Instance.GetGameSettings().showAllSubtitles) {
                        subtitlesText = "";
                    } else {
                        subtitlesText = $"{block.Text} ";
                    }
                    
                    if (SaveDataManager.Instance.GetGameSettings().showRiffSubtitles) {
                        subtitlesText += $"{dub.displayText}";
                    }
                    Singleton<VideoPlaybackSubtitles>.Instance.SetText(subtitlesText, true);

                    // The dub audio runs in its own coroutine while this one waits for alignment
                    // to finish.
                    _dubPlaybackRoutine = StartCoroutine(PlaySubmittedDub(dub));
                    yield return StartCoroutine(AlignTtsAndVideo(maxWaitTimeSeconds));
                } else {
                    // Non-dub blocks show their text only when showAllSubtitles is on.
                    if (string.IsNullOrWhiteSpace(block.Text)) {
                        subtitlesText = "";
                    } else {
                        subtitlesText = SaveDataManager.Instance.GetGameSettings().showAllSubtitles ? block.Text : "";
                    }

                    Singleton<VideoPlaybackSubtitles>.Instance.SetText(subtitlesText);
                    yield return null;
                }
            }
        }
    }
    
    /// <summary>
    /// Plays the dub's parts in order, each on a source chosen by its type, waiting for each to end
    /// or reach its cut-off point and holding while the game is paused. Parts without a clip are
    /// spoken through WtdTtsManager. Once all parts finish it clears the skip hook, unlocks the
    /// dub's achievements and sets the completion flag.
    /// </summary>
    private IEnumerator PlaySubmittedDub(SubmittedDub dub) {
        _currentPlaybackDub = dub;
        _dubAudioPlaybackComplete = false;

        // Sums the TTS clip lengths, giving 0 when isRiffForMe; if the total exceeds
        // MAX_TTS_PLAYBACK_TIME the loop breaks on its first pass, so no part plays but completion
        // still runs.
        float ttsLength = dub.toPlayback
            .Where(g => g.audioClip != null && g.IsTts() && !dub.isRiffForMe)
            .Sum(i => i.audioClip.length);
        
        for (int i = 0; i < dub.toPlayback.Count; i++) {
            if (ttsLength > RtConstants.MAX_TTS_PLAYBACK_TIME) {
                break;
            }
            SubmittedDub.DubPlaybackHelper playback = dub.toPlayback[i];
            if (playback.audioClip != null) {

                // The 0.1 s delay comes only before the first part, and only when that part has a
                // clip.
                if (i == 0) {
                    yield return Yielders.Get(0.1f);
                }

                // Sound effect clips are kept, while riffer and TTS clips are destroyed once
                // played.
                bool destroyClip = false;
                AudioSource source;
                switch (playback.playbackType) {
                    case SubmittedDub.DubPlaybackHelper.DubPlaybackType.Sfx:
                        source = _submissionSfxAudioSource;
                        break;
                    case SubmittedDub.DubPlaybackHelper.DubPlaybackType.RifferAudio:
                        source = _rifferAudioSource;
                        destroyClip = true;
                        break;
                    default:
                        source = _ttsAudioSource;
                        destroyClip = true;
                        break;
                }

                if (source == null) {
                    source = _ttsAudioSource;
                }
                
                source.clip = playback.audioClip;
                source.Play();

                // One frame passes so Play can take effect before isPlaying is polled.
                yield return null;
                if (playback.cutOffEndAmount.HasValue) {
                    // Example: a 3.0 s clip with a 0.5 s cut-off moves on once the source reaches
                    // 2.5 s; the source is not stopped, so if the next part uses another source
                    // the tail overlaps it.
                    float waitTime = playback.audioClip.length - playback.cutOffEndAmount.Value;
                    while (LocalPlayWebPauseGame.Instance.IsPausedAndShouldWait() || (source.time <= waitTime && source.isPlaying)) {
                        yield return null;
                    }
                } else {
                    while (LocalPlayWebPauseGame.Instance.IsPausedAndShouldWait() || source.isPlaying) {
                        yield return null;
                    }
                }
                
                if (destroyClip) {
                    Object.DestroyImmediate(playback.audioClip);
                }
            } else {
                // Waits until the spoken line, using the dub's gender and language, has finished.
                yield return WtdTtsManager.Instance.SpeakAndWait(playback.dub, dub.gender, dub.languageCode);
            }
        }
        // Reached only when the loop ends; a skip stops the coroutine first, so skipped dubs
        // unlock no achievements and SkipDubPlayback sets the flag itself.
        _currentPlaybackDub = null;
        PunCallbackSingleton<LocalPlayWebGameManager>.Instance.GetSkipUi().SetOnSkipComplete(null);
        _dubPlaybackRoutine = null;
        foreach (Achievement achievement in dub.unlockedAchievements) {
            AchievementManager.UnlockAchievement(achievement);
        }
        _dubAudioPlaybackComplete = true;
    }

    /// <summary>
    /// Stops the dub coroutine and all three sources, marks the dub's text, and sets the completion
    /// flag so AlignTtsAndVideo resumes a paused video or finishes the clip. A host with streaming
    /// clients forwards the skip to them.
    /// </summary>
    public void SkipDubPlayback() {
        if (_dubPlaybackRoutine != null) {
            StopCoroutine(_dubPlaybackRoutine);
            _dubPlaybackRoutine = null;
        }
        _submissionSfxAudioSource.Stop();
        _ttsAudioSource.Stop();
        _rifferAudioSource.Stop();
        if (_currentPlaybackDub != null) {
            _currentPlaybackDub.displayText = "[Skipped By Host]";
        }
        Singleton<VideoPlaybackSubtitles>.Instance.SetText("", true);
        _dubAudioPlaybackComplete = true;
        if (GameDataHelper.Instance.IsHostWithStreamingClients()) {
            new StreamingClientEvent(StreamingClientEventType.SkipDubPlayback).RaiseEvent();
        }
    }

    /// <summary>
    /// Used when the clip has no subtitles: timing comes from the clip's info. The dub text is
    /// shown in quotes through the dub's string form.
    /// </summary>
    private IEnumerator WaitAndPlayDub() {
        SubmittedDub dub = _dubsToPlay[0];
        _waitingForDubComplete = true;

        ClipInfo info = Utils.GetClipInfo(_clipName);
        float startTime = info.startTime;
        float? endTime = info.endTime;
        
        if (!Mathf.Approximately(0,startTime)) {
            // Wait .2 seconds in before starting the dub
            yield return Yielders.Get(WaitForZeroBuffer);
            // Example: start time 4.0 s at a frame time of 0.016 s starts the dub once playback
            // reaches 3.984 s, within one frame of the start.
            while (_videoPlayer.GetPlaybackTime() < startTime - Time.deltaTime) {
                yield return null;
            }
        }
        // Silenced at once; AlignTtsAndVideo then sets the lowered level straight away.
        _videoAudioSource.volume = 0f;
        _dubPlaybackRoutine = StartCoroutine(PlaySubmittedDub(dub));
        Singleton<VideoPlaybackSubtitles>.Instance.SetText($"\"{dub}\"");
        StartCoroutine(AlignTtsAndVideo(endTime));
    }

    /// <summary>
    /// Lowers the clip audio to 0 when muteDuringClipPlayback is set, else to 0.15. With an end
    /// time it holds that level until playback reaches it and then pauses the video if the dub is
    /// still speaking, or restores full volume if not. With no end time the fade coroutine handles
    /// the clip's end. After the dub audio finishes it either finishes the clip or unpauses the
    /// video.
    /// </summary>
    private IEnumerator AlignTtsAndVideo(float? dubEndTime) {
        float audioSourceVolume = SaveDataManager.Instance.GetGameSettings().muteDuringClipPlayback ? 0 : 0.15f;
        _videoAudioSource.volume = audioSourceVolume;
        bool pausedVideo = false;
        if (dubEndTime != null) {
            float clipLength = _videoPlayer.GetClipLength();
            float endTime = dubEndTime.Value;
            while (_videoPlayer.GetPlaybackTime() < endTime && !_videoPlaybackComplete) {
                // Reapplied every frame so the lowered level holds for the whole slot.
                _videoAudioSource.volume = audioSourceVolume;
                yield return null;
            }
            if (!_videoPlaybackComplete) {
                if (!_dubAudioPlaybackComplete) {
                    _videoPlayer.Pause();
                    pausedVideo = true;
                } else {
                    _videoAudioSource.volume = 1;
                }
            }
        } else {
            StartCoroutine(WaitAndFadeOutEndOfVideoClip(audioSourceVolume));
        }

        // Wait until the dub audio playback is complete before continuing
        while (!_dubAudioPlaybackComplete) {
            yield return null;
        }

        _waitingForDubComplete = false;
        // EndOfMovie was deferred while the dub played; calling it now advances the queue.
        if (_videoPlaybackComplete) {
            EndOfMovie(_videoPlayer);
        } else if (pausedVideo) {
            _videoPlayer.Unpause();
            _videoAudioSource.volume = 1;
        }
    }

    /// <summary>
    /// Holds the given level until 1 s remains, fades linearly to 0 between 1.0 s and 0.6 s left,
    /// then stays silent. Example: 0.8 s left at level 0.15 gives (0.8 - 0.6) / 0.4 = 0.5, so
    /// volume 0.075.
    /// </summary>
    private IEnumerator WaitAndFadeOutEndOfVideoClip(float audioSourceVolume) {
        float length = _videoPlayer.GetClipLength();
        while (!_videoPlaybackComplete) {
            float timeLeft = length - _videoPlayer.GetPlaybackTime();
            if (timeLeft <= 0.6f) {
                _videoAudioSource.volume = 0;
            } else if (timeLeft < 1f) {
                _videoAudioSource.volume = Mathf.Lerp(0, audioSourceVolume, (timeLeft - 0.6f)/(0.4f));
            } else {
                _videoAudioSource.volume = audioSourceVolume;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Adapter for the player callback; the player argument is not used.
    /// </summary>
    private void LoopPointReached(IVideoPlayerWrapper videoPlayer) {
        EndOfMovie();
    }
    
    private void EndOfMovie(IVideoPlayerWrapper videoPlayer = null) {
        _videoPlaybackComplete = true;
        if (_waitingForDubComplete) {
            return;
        }
        
        Singleton<VideoPlaybackSubtitles>.Instance.SetText("");
        // The count check keeps a repeat call from removing from an already empty queue.
        if (_dubsToPlay.Count > 0) {
            _dubsToPlay.RemoveAt(0);
        }

        if (_dubsToPlay.Count == 0) {
            _playbackCompleteCallback?.Invoke();
        } else {
            // Without the countdown setting or a countdown instance, the next dub starts at once.
            if (_countdownBetweenClips && TwoSecondCountdownAnimation.INSTANCE != null) {
                TwoSecondCountdownAnimation.INSTANCE.Play(SetupAndPlayNextMovie);
            } else {
                SetupAndPlayNextMovie();
            }
        }
    }

    /// <summary>
    /// Rewinds the same clip and replays it without preparing it again.
    /// </summary>
    private void SetupAndPlayNextMovie() {
        _videoPlayer.SetPlaybackTime(0);
        PrepareComplete(_videoPlayer);
    }
    
    /// <summary>
    /// Pauses the video, starts the countdown, which later calls SetupAndPlayNextMovie, then after
    /// 0.1 s moves the player to frame 0.
    /// </summary>
    private IEnumerator PlayCountdownVideo() {
        _videoPlayer.Pause();
        TwoSecondCountdownAnimation.INSTANCE.Play(SetupAndPlayNextMovie);
        _videoPlayer.Pause();
        yield return Yielders.Get(0.1f);
        _videoPlayer.SetCurrentFrame(0);
    }
}
