/*
 * Measures how long a VideoPlayer takes to prepare. It uses the clip-based player if one is
 * assigned, and otherwise the URL player pointed at a file under streaming assets. After a
 * three-second delay the stopwatch starts and Prepare is called. The prepareCompleted handler
 * shows the texture on the RawImage, starts playback and logs the elapsed milliseconds as an
 * error.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoLoadTimeTest : MonoBehaviour
{
    [SerializeField]
    private VideoPlayer _clipPlayer;

    [SerializeField]
    private VideoPlayer _urlPlayer;

    private Stopwatch _timer;

    private RawImage _rawImage;

    private VideoPlayer _videoPlayer;

    private bool _isClipPlayer;
    private IVideoPlayerWrapper _wrapper;

    void Awake()
    {
        _timer = new Stopwatch();
        _rawImage = GetComponent<RawImage>();
        _rawImage.enabled = false;

        // An assigned clip player takes priority even when a URL player is also assigned.
        _isClipPlayer = _clipPlayer != null;
        _videoPlayer = _isClipPlayer ? _clipPlayer : _urlPlayer;

        // Only the URL player gets its url set here; the clip player plays whatever clip it
        // already holds.
        if ( ! _isClipPlayer )
        {
            _videoPlayer.url = Application.streamingAssetsPath +
                Path.DirectorySeparatorChar + "VideoClips/HorrorExpress_0_06_03-m-1.70-3.8.mp4";
        }

        _videoPlayer.prepareCompleted += PrepareComplete;
        StartCoroutine( DelayStart() );
    }

    IEnumerator DelayStart() {
        yield return Yielders.Get(3f);

        _timer.Start();
        _videoPlayer.Prepare();
    }

    private void PrepareComplete(VideoPlayer vp)
    {
        string mode = _isClipPlayer ? "clip" : "url";
        // The RawImage stays disabled until its texture is assigned, so nothing is shown before
        // playback begins.
        _rawImage.texture = _videoPlayer.texture;
        _videoPlayer.Play();
        _rawImage.enabled = true;
        UnityEngine.Debug.LogError( mode + "  prepared in " + _timer.ElapsedMilliseconds );
    }

    private void WrapperReady(IVideoPlayerWrapper wrapper)
    {
        _wrapper.Play(_rawImage);
        UnityEngine.Debug.LogError( "wrapper  prepared in " + _timer.ElapsedMilliseconds  );
    }
}
