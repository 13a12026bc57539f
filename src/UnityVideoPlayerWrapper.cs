/*
 * Wraps a Unity VideoPlayer that it adds to a given GameObject and points at a clip path, exposing
 * prepare, play, pause, seek and frame queries. Callers set callbacks and call Prepare. Once the
 * prepare callback fires, they call Play with a RawImage, which takes the player's texture and is
 * sized to fit the maximum box given to the constructor. After Dispose nulls the player, most
 * methods return a neutral value or do nothing. Update must be called each frame for
 * PlayedFirstFrame to report true.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Audio;

public class UnityVideoPlayerWrapper : IVideoPlayerWrapper {

	protected VideoPlayer _videoPlayer;

	protected VideoPrepareCompleteCallback _prepareCompleteCallback;
	protected VideoLoopPointReachedCallback _loopPointReachedCallback;

	protected RawImage _targetRawImage;
	protected string _moviePath;


	/// <summary>
	/// Becomes true the first time Update sees a playback clock above zero, and is never reset
	/// afterwards.
	/// </summary>
	protected bool _playedPastFirstFrame = false;

	/// <summary>
	/// Margin in seconds kept before the clip's end when seeking, or when a pause lands near the
	/// end.
	/// </summary>
	private const float _tooCloseToEndPlaybackTimeCheck = 0.1f;
	protected bool _looping = false;

	private float _maxWidth;
	private float _maxHeight;
	private string _name;


	public UnityVideoPlayerWrapper(GameObject gameObject, string moviePath, float maxWidth, float maxHeight, VideoAspectRatio aspectRatio = VideoAspectRatio.FitInside, string name = null) {
		_moviePath = moviePath;
		_maxWidth = maxWidth;
		_maxHeight = maxHeight;
		_name = name;
		
		// Audio tracks 0 and 1 are enabled and playOnAwake is off, so nothing plays until Play;
		// the url is assigned only after both event handlers are attached.
		_videoPlayer = gameObject.AddComponent<VideoPlayer>();
        _videoPlayer.EnableAudioTrack(0, true);
        _videoPlayer.EnableAudioTrack(1, true);
		
		_videoPlayer.playOnAwake = false;
		_videoPlayer.aspectRatio = aspectRatio;
		
		_videoPlayer.prepareCompleted += VideoPrepareCompleted;
		_videoPlayer.loopPointReached += LoopPointReached;
		
		_videoPlayer.url = moviePath;
	}


	/// <summary>
	/// Reads the size from the player's texture, so it needs a prepared player that has produced a
	/// texture.
	/// </summary>
	public Vector2 GetClipDimensions() {
		return new Vector2(_videoPlayer.texture.width, _videoPlayer.texture.height);
	}


	public void InitFullScreenVideo(Camera camera) {
		_videoPlayer.renderMode = VideoRenderMode.CameraFarPlane;
		_videoPlayer.targetCamera = camera;
	}


	/// <summary>
	/// Stops and destroys the component, removes this wrapper from LocalPlayWebPauseGame when that
	/// instance exists, and forces a collection; a second call only reassigns null.
	/// </summary>
	public virtual void Dispose() {
		if(_videoPlayer != null) {
			_videoPlayer.Stop();

			UnityEngine.Object.Destroy(_videoPlayer);

			if(LocalPlayWebPauseGame.Instance != null) {
				LocalPlayWebPauseGame.Instance.RemoveVideoPlayer(this);
			}

			GC.Collect();
        }

		_videoPlayer = null;
	}


	public float GetPlaybackTime() {
		if(_videoPlayer == null) {
			return 0f;
		}

		return (float)_videoPlayer.clockTime;
	}


	public bool IsPrepared() {
		if(_videoPlayer == null) {
			return false;
		}

		return _videoPlayer.isPrepared;
	}


	public virtual void Play(RawImage targetRawImage, AudioMixerGroup mixerGroup = null) {
		if(_videoPlayer == null) {
			return;
		}
		// The optional mixer group is applied only when the player reports an audio source.
		if(mixerGroup != null) {
			AudioSource source = GetAudioSource();
			if(source != null) {
				source.outputAudioMixerGroup = mixerGroup;
			}
		}

		_targetRawImage = targetRawImage;
		_targetRawImage.texture = _videoPlayer.texture;
		var rt = _targetRawImage.GetComponent<RectTransform>();
		
		var clipSize = GetClipDimensions();
		
		// The box is _maxWidth by _maxHeight. FitOutside takes the larger ratio so the image
		// covers the box; other modes take the smaller so it fits inside. A 1000x1000 clip in a
		// 1920x1080 box scales by 1.08 to 1080x1080, or by 1.92 to 1920x1920 under FitOutside.
		float scale = _videoPlayer.aspectRatio == VideoAspectRatio.FitOutside
			? Mathf.Max(_maxWidth/clipSize.x, _maxHeight/clipSize.y)
			: Mathf.Min(_maxWidth/clipSize.x, _maxHeight/clipSize.y);
		rt.sizeDelta = clipSize * scale;

		_videoPlayer.Play();
		_targetRawImage.enabled = true;
	}


	/// <summary>
	/// The callback is stored before the null check, so it is kept even after Dispose;
	/// VideoPrepareCompleted passes this wrapper to it.
	/// </summary>
	public void Prepare(VideoPrepareCompleteCallback prepareCompleteCallback) {
		this._prepareCompleteCallback = prepareCompleteCallback;
		if(_videoPlayer == null) {
			return;
		}

		_videoPlayer.Prepare();
	}


	public void SetLooping(bool looping) {
		if(_videoPlayer == null) {
			return;
		}

		this._looping = looping;
		_videoPlayer.isLooping = looping;
	}


	public void Stop() {
		if(_videoPlayer == null) {
			return;
		}

		_videoPlayer.Stop();
	}


	public virtual void Update() {
		CheckPlayedFirstFrame();
    }


	private void CheckPlayedFirstFrame() {
		if(_playedPastFirstFrame) {
			return;
		}

		if(GetPlaybackTime() > 0f) {
			_playedPastFirstFrame = true;
		}
	}


	public bool IsPlaying() {
		if(_videoPlayer == null) {
			return false;
		}

		return _videoPlayer.isPlaying;
	}


	private void VideoPrepareCompleted(VideoPlayer player) {
		if(_prepareCompleteCallback != null) {
			_prepareCompleteCallback(this);
		}
	}


	protected virtual void LoopPointReached(VideoPlayer player) {
		if(_loopPointReachedCallback != null) {
			_loopPointReachedCallback(this);
		}
	}


	public void SetLoopPointReachedCallback(VideoLoopPointReachedCallback loopPointReachedCallback) {
		this._loopPointReachedCallback = loopPointReachedCallback;
	}


	public string GetVideoPath() {  
		return _moviePath;
	}


	public void Pause() {
		if(_videoPlayer == null) {
			return;
		}

		_videoPlayer.Pause();
		// After pausing, the position is pulled back only if it lies within the margin of the end;
		// other positions stay where they are.
		SetPlaybackTimeCheckTooCloseToEnd(_videoPlayer.time, true);
	}


	public void Unpause() {
		if(_videoPlayer == null) {
			return;
		}

		_videoPlayer.Play();
	}


	/// <summary>
	/// A time within 0.1 s of the length becomes length minus 0.1: for a 10 s clip, 9.95 seeks to
	/// 9.9. Farther times are applied as given, unless setOnlyIfTooClose is true, in which case
	/// nothing is set.
	/// </summary>
	private void SetPlaybackTimeCheckTooCloseToEnd(double time, bool setOnlyIfTooClose=false) {
		if(Math.Abs(time - _videoPlayer.length) < _tooCloseToEndPlaybackTimeCheck) {
			time = _videoPlayer.length - _tooCloseToEndPlaybackTimeCheck;
		} else if(setOnlyIfTooClose) {
			return;
		}

		_videoPlayer.time = time;
	}


	public virtual void SetPlaybackTime(float time, VideoSkipCompleteCallback callback = null) {
		if(_videoPlayer == null) {
			return;
		}

		SetPlaybackTimeCheckTooCloseToEnd(time);
	}
	

	public void UpdateRenderQueue(int renderQueue) {
	}


	public void StepForward() {
		if(_videoPlayer == null) {
			return;
		}

		_videoPlayer.StepForward();
	}


	public RawImage GetTargetImage() {
		return _targetRawImage;
	}


	public bool PlayedFirstFrame() {
		return _playedPastFirstFrame;
	}
	

	public virtual void SetCameraSettings(float cameraDepth = 0f, VideoRenderMode renderMode = VideoRenderMode.CameraFarPlane) {

	}


	public virtual void SetMatchViewportCamera(Camera camera) {

	}


	public virtual void SetFullScreenCamera() {

	}


	public virtual void GoAway() {

	}


	public virtual void FitCameraToRect() {

	}


	public virtual void IncreaseCameraDepth() {

	}


	public float GetClipLength() {
		if(_videoPlayer == null) {
			return 0f;
		}

		return (float)_videoPlayer.length;
	}


	/// <summary>
	/// Returns -1 once disposed, whereas GetTotalFrames returns 0.
	/// </summary>
	public long GetCurrentFrame() {
		if(_videoPlayer == null) {
			return -1;
		}

		return _videoPlayer.frame;
	}


	public ulong GetTotalFrames() {
		if(_videoPlayer == null) {
			return 0;
		}

		return _videoPlayer.frameCount;
	}


	public void SetCurrentFrame(long frame) {
		if(_videoPlayer == null) {
			return;
		}

		_videoPlayer.frame = frame;
	}


	public AudioSource GetAudioSource() {
		if(_videoPlayer == null) {
			return null;
		}

		return _videoPlayer.GetAudioSource();
	}


	public string GetName() {
		return _name;
	}
}
