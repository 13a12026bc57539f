/*
 * Defines what a video player drawing into a RawImage must offer: preparation with a completion
 * callback, play, pause and stop, seeking with an optional completion callback, frame access,
 * camera render settings and audio source access. The prepare and loop-point callbacks hand back
 * the wrapper that raised them, so one handler can serve several players.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.Video;

public delegate void VideoPrepareCompleteCallback(IVideoPlayerWrapper videoPlayerWrapper);

public delegate void VideoLoopPointReachedCallback(IVideoPlayerWrapper videoPlayerWrapper);

/// <summary>
/// Unlike the other two callbacks, this one gets the playback time reached after the seek, not the
/// wrapper.
/// </summary>
public delegate void VideoSkipCompleteCallback(float videoPlaybackTime);

public interface IVideoPlayerWrapper
{
    // Api
    void Play(RawImage targetRawImage, AudioMixerGroup mixerGroup = null);
    void Stop();
    void Update();
    void Pause();
    void Unpause();
    float GetPlaybackTime();
    void Prepare(VideoPrepareCompleteCallback prepareCompleteCallback = null);
    void SetLoopPointReachedCallback(VideoLoopPointReachedCallback loopPointReachedCallback);
    bool IsPrepared();
    bool IsPlaying();
    void SetLooping(bool looping);
    void Dispose();
    String GetVideoPath();
    String GetName();
    void SetPlaybackTime(float time, VideoSkipCompleteCallback callback = null);
    void UpdateRenderQueue(int renderQueue);
    void StepForward();
    RawImage GetTargetImage();
    bool PlayedFirstFrame();
    void SetCameraSettings(float cameraDepth = 0, VideoRenderMode renderMode = VideoRenderMode.CameraFarPlane);
    void SetMatchViewportCamera(Camera camera);
    void SetFullScreenCamera();
    void GoAway();
    void FitCameraToRect();
    void IncreaseCameraDepth();

    float GetClipLength();
    Vector2 GetClipDimensions();

    /// <summary>
    /// The current frame is a signed long and the total is an unsigned ulong, so comparing them
    /// needs a cast.
    /// </summary>
    long GetCurrentFrame();
    ulong GetTotalFrames();

    void SetCurrentFrame(long frame);

    AudioSource GetAudioSource();
}
