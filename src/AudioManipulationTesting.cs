/*
 * Cycles through every mp4 in the streaming assets VideoClips folder and, for each clip, fades the
 * movie's own sound into a static track over the clip's dub window and back afterwards. The arrow
 * keys step or replay, and every change goes through PlayNextMovie, which stops the previous
 * player, static and fades before preparing the next clip; DubPlaybackTimeStuff then watches
 * playback time and starts the fades.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AudioManipulationTesting : MonoBehaviour
{
    [SerializeField] private RawImage _playbackTarget;
    [SerializeField] private AudioSource _staticAudioSource;
    [SerializeField] private TMP_Text _clipNameText;
    
    private AudioSource _videoAudioSource;
    private IVideoPlayerWrapper _videoPlayer;
    private List<string> _clips;
    private int _clipIndex;
    private string _clipName;
    /// <summary>
    /// Fades end on the boundary: a dub starting at 12.0 begins fading up at 11.7, and the fade out
    /// starts 0.2 s before the end time.
    /// </summary>
    private const float fadeUpStaticTime = 0.3f;
    private const float fadeoutStaticTime = 0.2f;
    private const float maxStaticVolume = 0.3f;

    private void Awake()
    {
        _videoAudioSource = GetComponent<AudioSource>();

        // The folder must hold at least one mp4, since PlayNextMovie indexes the list at once.
        _clips = new List<string>(Directory.GetFiles(Application.streamingAssetsPath + Path.DirectorySeparatorChar + "VideoClips", "*.mp4"));
        PlayNextMovie();
    }

    private void Update()
    {
        CheckSkipClip();
    }

    private void CheckSkipClip()
    {
        var skipAmount = 0;

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            skipAmount = -1;
        }
        else if(Input.GetKeyDown(KeyCode.RightArrow))
        {
            skipAmount = 1;
        }
        else if(Input.GetKeyDown(KeyCode.UpArrow))
        {
            // Up replays the current clip without moving the index.
            PlayNextMovie();
            return;
        }
        else
        {
            return;
        }

        _clipIndex += skipAmount;
        PlayNextMovie();
    }

    private void PlayNextMovie()
    {
        // Wraps both ways: Left on the first clip goes to the last, Right on the last goes back to
        // 0.
        if (_clipIndex < 0)
        {
            _clipIndex = _clips.Count - 1;
        }
        else if (_clipIndex >= _clips.Count)
        {
            _clipIndex = 0;
        }

        // Cancels fades and the time watcher of the previous clip, which would otherwise keep
        // changing volumes.
        StopAllCoroutines();
        if (_videoPlayer != null)
        {
            _videoPlayer.Stop();
        }
        _staticAudioSource.Stop();
        _staticAudioSource.time = 0;

        _clipName = _clips[_clipIndex];
        _clipName = _clipName.Substring(_clipName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
        _clipNameText.text = _clipName;
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, _clipName, "VideoClips", 960, 540, false);
        _videoPlayer.SetLoopPointReachedCallback(LoopPointReached);
        // An already prepared player starts at once; otherwise Prepare calls PrepareComplete
        // later.
        if (_videoPlayer.IsPrepared())
        {
            PrepareComplete(_videoPlayer);
            return;
        }

        _videoPlayer.Prepare(PrepareComplete);
    }

    private void PrepareComplete(IVideoPlayerWrapper videoPlayer)
    {
        _videoAudioSource.volume = 1;
        _staticAudioSource.time = 0;
        _videoPlayer.Play(_playbackTarget);
        StartCoroutine(DubPlaybackTimeStuff());
    }

    private IEnumerator FadeUpStatic()
    {
        // place in static noise part of static file...
        _staticAudioSource.time = 1;

        _staticAudioSource.volume = 0;
        _staticAudioSource.Play();
        _videoAudioSource.volume = 1;
        float elapsed = 0.0f;



        while (elapsed <= fadeUpStaticTime)
        {
            elapsed += Time.deltaTime;
            // Lerp clamps its factor to 0..1, so when elapsed passes the fade time the volumes
            // land exactly on their targets.
            _staticAudioSource.volume = Mathf.Lerp(0, maxStaticVolume, elapsed / fadeUpStaticTime);
            _videoAudioSource.volume = Mathf.Lerp(1, 0, elapsed / fadeUpStaticTime);
            yield return null;
        }
    }

    private IEnumerator FadeOutStatic()
    {
        float elapsed = 0.0f;

        while (elapsed <= fadeoutStaticTime)
        {
            elapsed += Time.deltaTime;
            _staticAudioSource.volume = Mathf.Lerp(maxStaticVolume, 0, elapsed / fadeoutStaticTime);
            _videoAudioSource.volume = Mathf.Lerp(0, 1, elapsed / fadeoutStaticTime);
            yield return null;
        }
    }

    private IEnumerator DubPlaybackTimeStuff()
    {
        var (startTime, endTime) = Utils.GetMovieDubStartAndEndTimes(_clipName);

        // A dub starting at zero gets static at once at 0.5 with the movie muted and no fade.
        if (Mathf.Approximately(0, startTime))
        {
            _staticAudioSource.time = 1;
            _staticAudioSource.volume = 0.5f;
            _staticAudioSource.Play();
            _videoAudioSource.volume = 0;
        }
        else
        {
            while (_videoPlayer.GetPlaybackTime() < startTime - fadeUpStaticTime)
            {
                yield return null;
            }

            StartCoroutine(FadeUpStatic());
        }

        // Without an end time the static runs until LoopPointReached stops it.
        if (endTime == null)
        {
            yield break;
        }

        while (_videoPlayer.GetPlaybackTime() < endTime - fadeoutStaticTime)
        {
            yield return null;
        }

        yield return StartCoroutine(FadeOutStatic());

        _videoAudioSource.volume = 1;
        _staticAudioSource.Stop();
    }

    private void LoopPointReached(IVideoPlayerWrapper videoPlayer)
    {
        _staticAudioSource.Stop();
    }
}
