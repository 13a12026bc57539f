/*
 * Plays one named movie from the VideoClips folder onto a RawImage once preparation finishes. If
 * the Inspector name lacks the .mp4 extension, it is added: "Intro" becomes "Intro.mp4", while
 * "Intro.mp4" stays as it is.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoPlaybackTest : MonoBehaviour
{
    [SerializeField] private string _movieName;

    [SerializeField]
    private RawImage _playbackTarget;

    private IVideoPlayerWrapper _videoPlayer;

    void Start()
    {
        if ( ! _movieName.EndsWith( ".mp4" ) )
        {
            _movieName += ".mp4";
        }

        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer( gameObject, _movieName, "VideoClips", 1920, 1080 );
        _videoPlayer.Prepare(PrepareComplete);
    }

    private void PrepareComplete(IVideoPlayerWrapper vp)
    {
        _videoPlayer.Play(_playbackTarget);
    }



}
