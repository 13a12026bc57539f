/*
 * Test screen for dub muting: the clip typed in the input field plays when Submit or the Up arrow
 * is pressed. Each new clip stops running coroutines and disposes the old player, so timers from
 * the previous clip cannot change volumes. Once the player is prepared, a coroutine swaps the
 * video's audio for static between the clip's dub start and end times, and reaching the loop point
 * stops the static.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

public class SinglePlaybackTest : MonoBehaviour
{
    [SerializeField] private RawImage _playbackTarget;
    [SerializeField] private AudioSource _staticAudioSource;
    [SerializeField] private TMP_Text _clipNameText;
    [SerializeField] private TMP_InputField _freeformInput;
    [SerializeField] private Button _submitButton;

    private AudioSource _videoAudioSource;
    private IVideoPlayerWrapper _videoPlayer;
    private string _clipName;

    private const float fadeUpStaticTime = 0.3f;
    private const float fadeoutStaticTime = 0.2f;
    private const float maxStaticVolume = 0.3f;

    private void Awake()
    {
        _videoAudioSource = GetComponent<AudioSource>();
        _submitButton.onClick.AddListener(PlayNextMovie);
    }

    private void Update()
    {
        CheckSkipClip();
    }

    private void CheckSkipClip()
    {
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            PlayNextMovie();
        }
    }

    private void PlayNextMovie()
    {
        StopAllCoroutines();
        
        if (_videoPlayer != null)
        {
            _videoPlayer.Dispose();
        }

        _staticAudioSource.Stop();
        _staticAudioSource.time = 0;

        this._clipName = _freeformInput.text;
        _clipNameText.text = this._clipName;
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, _clipName, "VideoClips",
            aspectRatio: VideoAspectRatio.FitInside);
        _videoPlayer.SetLoopPointReachedCallback(LoopPointReached);

        // Starts at once if the player is already prepared; otherwise PrepareComplete runs as the
        // prepare callback.
        if (_videoPlayer.IsPrepared())
        {
            PrepareComplete(_videoPlayer);
        }
        else
        {
            _videoPlayer.Prepare(PrepareComplete);
        }
    }

    private void PrepareComplete(IVideoPlayerWrapper videoPlayer)
    {
        _videoAudioSource.volume = 1f;
        _staticAudioSource.time = 0;

        _videoPlayer.Play(_playbackTarget);
        StartCoroutine(DubPlaybackTimeStuff());
    }

    private System.Collections.IEnumerator FadeUpStatic()
    {
        this._staticAudioSource.time = 1;
        this._staticAudioSource.volume = 0f;
        this._staticAudioSource.Play();

        this._videoAudioSource.volume = 1f;

        float elapsed = 0;
        // Lerp clamps its fraction, so the last frame, which may pass 0.3 s, lands exactly on full
        // static and silent video. At 0.15 s the static is at 0.15 and the video at 0.5.
        while (elapsed <= fadeUpStaticTime)
        {
            elapsed += Time.deltaTime;

            this._staticAudioSource.volume = Mathf.Lerp(0, maxStaticVolume, elapsed / fadeUpStaticTime);
            this._videoAudioSource.volume = Mathf.Lerp(1, 0, elapsed / fadeUpStaticTime);

            yield return null;
        }
    }

    private System.Collections.IEnumerator FadeOutStatic()
    {
        float elapsed = 0;
        while (elapsed <= fadeoutStaticTime)
        {
            elapsed += Time.deltaTime;

            this._staticAudioSource.volume = Mathf.Lerp(maxStaticVolume, 0, elapsed / fadeoutStaticTime);
            this._videoAudioSource.volume = Mathf.Lerp(0, 1, elapsed / fadeoutStaticTime);

            yield return null;
        }
    }

    private System.Collections.IEnumerator DubPlaybackTimeStuff()
    {
        var (startTime, endTime) = Utils.GetMovieDubStartAndEndTimes(_clipName);
        var end = endTime ?? _videoPlayer.GetClipLength();
        
        // A dub starting at zero mutes the video straight away without waiting.
        if (Mathf.Approximately(0, startTime))
        {
            this._staticAudioSource.time = 1;
            this._staticAudioSource.volume = maxStaticVolume;
            this._videoAudioSource.volume = 0;
        }
        else
        {
            // Switches one frame early, so the mute lands before the dub begins. Example: start
            // 5.0 with a 0.016 s frame switches once playback reaches 4.984.
            while(_videoPlayer.GetPlaybackTime() < startTime - Time.deltaTime)
            {
                yield return null;
            }

            this._staticAudioSource.time = 1;
            this._staticAudioSource.volume = maxStaticVolume / 2;
            this._staticAudioSource.volume = maxStaticVolume;
            this._videoAudioSource.volume = 0;
        }

        this._staticAudioSource.Play();

        // With no end time, the video stays muted until the clip ends, when LoopPointReached stops
        // the static.
        if (endTime == null)
        {
            yield break;
        }

        while(_videoPlayer.GetPlaybackTime() < endTime)
        {
            yield return null;
        }

        this._videoAudioSource.volume = 1;
        this._staticAudioSource.Stop();
    }

    private void LoopPointReached(IVideoPlayerWrapper videoPlayer)
    {
        this._staticAudioSource.Stop();
    }
}
