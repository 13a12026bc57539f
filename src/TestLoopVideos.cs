/*
 * Plays the videos from two streaming-asset folders one at a time, each looping. The menu left and
 * right actions step backward and forward through them, wrapping at both ends, and the current
 * clip name is shown as text. Confirm stops playback without starting another clip. Every switch
 * disposes the old player before creating a new one, so at most one player exists at a time.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class TestLoopVideos : MonoBehaviour
{
    [SerializeField] private RawImage _playbackTarget;
    [SerializeField] private TMP_Text _text;

    private List<string> _clips;
    private List<string> _theEndClips;

    private int _index;

    private IVideoPlayerWrapper _videoPlayer;

    private void Awake()
    {
        _clips = Utils.GetClipsFromStreamingAssetsFolder("VideoClips");
        _theEndClips = Utils.GetClipsFromStreamingAssetsFolder("TheEndClips");
        _clips.AddRange(_theEndClips);

        PlayNext();
    }


    private void Update()
    {
        if ( InputDeviceManager.Input.GetButtonDown( RewiredConsts.Action.MenuLeft ) ) // rIndexMinus
        {
            _index--;
            // Example: with 10 clips, going left from 0 gives 9, and going right from 9 gives 0.
            if (_index < 0)
            {
                _index = _clips.Count - 1;
            }
        }
        else if (InputDeviceManager.Input.GetButtonDown( RewiredConsts.Action.MenuRight ) ) // rIndexPlus
        {
            _index++;
            if (_index >= _clips.Count)
            {
                _index = 0;
            }
        }
        else if (InputDeviceManager.Input.GetButtonDown( RewiredConsts.Action.MenuConfirm )) // rConfirm
        {
            DisposeVideoPlayer();
            return;
        }
        else
        {
            // Frames with no relevant input return here, so PlayNext runs only after an index
            // change.
            return;
        }

        PlayNext();
    }

    private void DisposeVideoPlayer()
    {
        if (_videoPlayer != null)
        {
            _videoPlayer.Dispose();
        }
        _videoPlayer = null;
    }

    private void PlayNext()
    {
        DisposeVideoPlayer();
        _text.text = _clips[_index];

        // The folder is picked by membership in the end-clip list, so a name found in both folders
        // resolves to TheEndClips.
        string dir = _theEndClips.Contains(_clips[_index]) ? "TheEndClips" : "VideoClips";

        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, _clips[_index], dir, 1920, 1080);
        _videoPlayer.SetLooping(true);
        _videoPlayer.Prepare(PrepareComplete);
    }

    private void PrepareComplete(IVideoPlayerWrapper vp)
    {
        _videoPlayer.Play(_playbackTarget);
    }

}
