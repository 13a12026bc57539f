/*
 * Plays one splash video onto a raw image. Awake creates the player and starts preparing it, the
 * caller polls IsPrepared, and PlayVideo then starts playback and makes the image visible. When
 * the clip ends, the loop-point callback sets a flag that IsPlaybackComplete reports.
 */
using UnityEngine;
using UnityEngine.UI;

public class RtSplashLogo : MonoBehaviour
{
    [SerializeField] private RawImage _playbackTarget;

    private IVideoPlayerWrapper _videoPlayer;
    private bool _isComplete;

    private void Awake()
    {
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, "RT_Splash.mp4", "UiVideo", 1920, 1080);
        _videoPlayer.Prepare();
    }

    public void SetAlpha(float a)
    {
        _playbackTarget.SetAlpha(a);
    }

    public bool IsPrepared()
    {
        return _videoPlayer.IsPrepared();
    }

    public bool IsPlaybackComplete()
    {
        return _isComplete;
    }

    public void PlayVideo()
    {
        // The callback is registered before Play so the end of the clip can't be missed. The flag
        // it sets is never cleared, so completion is reported once and stays true.
        _videoPlayer.SetLoopPointReachedCallback(OnPlaybackComplete);
        _videoPlayer.Play(_playbackTarget);
        _playbackTarget.SetAlpha(1.0f);
    }

    private void OnPlaybackComplete(IVideoPlayerWrapper videoPlayer)
    {
        _isComplete = true;
    }

    private void OnDestroy()
    {
        if (_videoPlayer != null)
        {
            _videoPlayer.Dispose();
            _videoPlayer = null;
        }
    }
}
