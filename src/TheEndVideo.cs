/*
 * Plays clips from the TheEndClips streaming-assets folder onto a raw image in front of a
 * background. PrepareVideo disposes any old player, picks a clip and starts preparing it.
 * PlayMovie waits for preparation, starts playback and fades both graphics in, preparing a clip
 * itself if none was prepared. The loop-point callback sets _videoComplete for callers to poll,
 * and disabling the object disposes the player.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Logger = VivoxUnity.Logger;

public class TheEndVideo : MonoBehaviour
{
    [SerializeField] private Image _bg;
    [SerializeField] private RawImage _playbackTarget;

    private IVideoPlayerWrapper _videoPlayer;
    private List<string> _clips;
    /// <summary>
    /// Starts past any list length, so the first GetClip wraps to 0 and shuffles before the first
    /// pick.
    /// </summary>
    private int _clipIndex = 10000;
    private const string FOLDER_NAME = "TheEndClips";

    private void Awake()
    {
        StoreClips();
    }

    private void OnDisable()
    {
        DisposeVideoPlayer();
    }

    public void DisposeVideoPlayer()
    {
        if (_videoPlayer == null)
        {
            return;
        }
        _videoPlayer.Dispose();
        _videoPlayer = null;
    }

    /// <summary>
    /// Returns true as soon as a player exists, even if it has not finished preparing.
    /// </summary>
    public bool IsVideoPrepared()
    {
        return _videoPlayer != null;
    }

    public string PrepareVideo(string clip = null)
    {
        _videoComplete = false;
        DisposeVideoPlayer();
        
        Hide();

        if (clip == null)
        {
            clip = GetClip();
        }

        // A requested clip whose file is missing is replaced by the next clip in the rotation.
        if (!File.Exists(VideoPlayerHelper.GetMoviePath(clip, FOLDER_NAME)))
        {
            clip = GetClip();
        }
        
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, clip, FOLDER_NAME);
        _videoPlayer.Prepare();
        _videoPlayer.SetLoopPointReachedCallback(VideoComplete);
        return clip;
    }

    public void Hide()
    {
        SetAlpha(0.0f);
    }

    private void SetAlpha(float a)
    {
        _bg.SetAlpha(a);
        _playbackTarget.SetAlpha(a);
    }

    public void PlayMovie(float fadeOnTime = 0.3f)
    {
        _videoComplete = false;
        StartCoroutine(PlayVideoAndFadeOn(fadeOnTime));
    }

    private IEnumerator PlayVideoAndFadeOn(float fadeTime = 0.3f)
    {
        Singleton<HeaderRoomInfo>.Instance.Hide();
        
        if (_videoPlayer == null)
        {
            PrepareVideo();
        }
        
        while (!_videoPlayer.IsPrepared())
        {
            yield return null;
        }
        
        // Kept invisible until Play, then faded from 0 to 1. With fadeOnTime at 0.3 s and 60 fps,
        // the fade takes about 18 frames.
        Hide();
        _videoPlayer.Play(_playbackTarget);

        float elapsed = 0.0f;
        while (elapsed <= fadeTime)
        {
            elapsed += Time.deltaTime;
            SetAlpha(Mathf.Lerp(0.0f, 1.0f, elapsed / fadeTime));
            yield return null;
        }
    }

    private bool _videoComplete;
    public bool IsVideoComplete()
    {
        return _videoComplete;
    }

    private void VideoComplete(IVideoPlayerWrapper vp)
    {
        _videoComplete = true;
    }
    
    private string GetClip()
    {
        StoreClips();
        
        // Select Next Clip
        _clipIndex++;
        // Clips rotate in shuffled order, so each pass through the list plays every clip once
        // before the list is reshuffled.
        if (_clipIndex >= _clips.Count)
        {
            _clipIndex = 0;
            _clips.Shuffle();
        }
        return _clips[_clipIndex];
    }

    private void StoreClips()
    {
        // The folder is read once, and the same list is reused afterwards.
        if (_clips != null)
        {
            return;
        }
        
        _clips = Utils.GetClipsFromStreamingAssetsFolder(FOLDER_NAME);
    }
}
