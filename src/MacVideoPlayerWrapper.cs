/*
 * Plays a movie through a Unity VideoPlayer onto a dedicated orthographic camera placed on a
 * RawImage's GameObject, rather than drawing into the image itself. The setter methods only store
 * depth, render mode and viewport choices. Play applies them: it finds the image's Canvas, reuses
 * or adds the camera, sizes its viewport with FitCameraToRect and starts playback. Update refits
 * the viewport for several frames after the screen size changes.
 */
using System;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UI;
using Video = UnityEngine.Video;

public class MacVideoPlayerWrapper : UnityVideoPlayerWrapper {
  protected Camera _camera;
  private Camera _matchViewportRectCamera;
  private Video.VideoRenderMode _videoRenderMode;
  private float _cameraDepth;
  private int _screenWidth;
  private int _screenHeight;
  private Canvas _canvas;
  private bool _isFullScreen;
  /// <summary>
  /// Frames left on which Update refits the viewport; it is set to 5 whenever the screen size
  /// differs from the one cached by FitCameraToRect.
  /// </summary>
  private int _updateAfterResolutionChangeCounter;

#region Constructor

  public MacVideoPlayerWrapper(GameObject gameObject, string moviePath,
      float maxWidth, float maxHeight) : base(
    gameObject, moviePath, maxHeight, maxWidth, Video.VideoAspectRatio.FitInside) {}

#endregion Constructor

  /// <summary>
  /// Values are only stored here and take effect on the next Play, so call this before Play.
  /// </summary>
  public override void SetCameraSettings(
      float cameraDepth = 0f, Video.VideoRenderMode renderMode = Video.VideoRenderMode.CameraFarPlane
  ) {
    _videoRenderMode = renderMode;
    _cameraDepth = cameraDepth;
  }

  public override void SetMatchViewportCamera(Camera camera) {
    _matchViewportRectCamera = camera;
  }

  public override void SetFullScreenCamera() {
    _isFullScreen = true;
  }

  public override void Dispose() {
    base.Dispose();

    if (_camera != null) {
      _camera.enabled = false;
    }

    if (_targetRawImage != null) {
      _targetRawImage.enabled = false;
    }
  }

  /// <summary>
  /// Pauses rather than stops, and detaches the camera so a later Play can attach it again.
  /// </summary>
  public override void GoAway() {
    if (_camera != null) {
      _camera.enabled = false;
    }

    if (_targetRawImage != null) {
      _targetRawImage.enabled = false;
    }

    if (_videoPlayer != null) {
      _videoPlayer.Pause();
      _videoPlayer.targetCamera = null;
    }
  }

  /// <summary>
  /// Picks the first option that applies: full-screen letterbox, then a copy of another camera's
  /// rect, then a rect computed from the image's corners.
  /// </summary>
  public override void FitCameraToRect() {
    if (_targetRawImage == null) {
      return;
    }

    if (_isFullScreen) {
      _camera.LetterboxCamera(true);
      return;
    }

    if (_matchViewportRectCamera != null) {
      _camera.rect = _matchViewportRectCamera.rect;
      return;
    }

    _screenWidth = Screen.width;
    _screenHeight = Screen.height;

    Vector3[] vectors = new Vector3[4];
    // Each of the four world corners is projected through the canvas camera, and the min/max of
    // the results gives the screen-space bounding box.
    _targetRawImage.GetComponent<RectTransform>().GetWorldCorners(vectors);

    float minScreenPosX = Single.PositiveInfinity;
    float maxScreenPosX = Single.NegativeInfinity;
    float minScreenPosY = Single.PositiveInfinity;
    float maxScreenPosY = Single.NegativeInfinity;

    for (int i = 0; i < vectors.Length; ++i) {
      // Relies on _canvas and its worldCamera, both set by Play before its first call here.
      var screenPos = _canvas.worldCamera.WorldToScreenPoint(vectors[i]);

      if (screenPos.x < minScreenPosX) {
        minScreenPosX = screenPos.x;
      }

      if (screenPos.x > maxScreenPosX) {
        maxScreenPosX = screenPos.x;
      }

      if (screenPos.y < minScreenPosY) {
        minScreenPosY = screenPos.y;
      }

      if (screenPos.y > maxScreenPosY) {
        maxScreenPosY = screenPos.y;
      }
    }

    // Camera.rect is normalized, so pixel values are divided by the screen size. For example, on a
    // 1920x1080 screen an image spanning x 480..1440 gives x 0.25 and width 0.5.
    _camera.rect = new Rect(
      minScreenPosX / _screenWidth,
      minScreenPosY / _screenHeight,
      (maxScreenPosX - minScreenPosX) / _screenWidth,
      (maxScreenPosY - minScreenPosY) / _screenHeight
    );
  }

  /// <summary>
  /// Does nothing until Play has created the camera.
  /// </summary>
  public override void Update() {
    if (_camera == null) {
      return;
    }

    base.Update();

    // Refits once per frame while the counter is positive, so five frames in a row follow a
    // detected resize.
    if (_updateAfterResolutionChangeCounter > 0) {
      FitCameraToRect();
      _updateAfterResolutionChangeCounter--;
    }

    if (Screen.width != _screenWidth ||
        Screen.height != _screenHeight) {
      _updateAfterResolutionChangeCounter = 5;  // Update again in 5 frames
    }
  }

  /// <summary>
  /// Returns without playing if there is no video player or no Canvas above the image.
  /// </summary>
  public override void Play(RawImage targetRawImage,
      UnityEngine.Audio.AudioMixerGroup mixerGroup = null) {
    if (_videoPlayer == null) {
      return;
    }

    // Set up audio source, which we don't use VideoAudioOutputMode.AudioSource for
    if (mixerGroup != null) {
      AudioSource audioSource = _videoPlayer.GetTargetAudioSource(0);

      if (audioSource != null) {
        audioSource.outputAudioMixerGroup = mixerGroup;
      }
    }

    _canvas = targetRawImage.GetComponentInParent<Canvas>();

    // GetComponentInParent skips inactive objects, so an inactive canvas needs this second search.
    if (_canvas == null) {
      // Canvas is inactive by default in Riff.
      _canvas = targetRawImage.GetComponentInParentIncludeInactive<Canvas>();

      if (_canvas == null) {
        return;
      }
    }

    if (_canvas.worldCamera == null) {
      _canvas.worldCamera = Camera.main;
    }

    _targetRawImage = targetRawImage;
    _camera = targetRawImage.gameObject.GetComponent<Camera>();

    if (_camera == null) {
      _camera = targetRawImage.gameObject.AddComponent<Camera>();
    }

    _camera.orthographic = true;
    // Matching the canvas camera's orthographic size keeps world scale consistent between the two
    // cameras.
    _camera.orthographicSize = _canvas.worldCamera.orthographicSize;

    FitCameraToRect();

    _camera.depth = _cameraDepth;
    // Clearing only depth keeps what lower-depth cameras drew, so the video draws over the scene.
    _camera.clearFlags = CameraClearFlags.Depth;

    // This is sort of unclear but you can use a render texture or a raw image for this, we are just
    // using the RawImage as a target, but we disable it since we set camera's target texture instead.
    // This works great for now.  The target raw image also gets updated with the player like a texture.
    targetRawImage.enabled = false;

    _videoPlayer.targetCamera = _camera;
    _videoPlayer.renderMode = _videoRenderMode;
    _videoPlayer.Play();

    _camera.enabled = true;
  }

  /// <summary>
  /// Raises the depth by 0.5 per call; it is a no-op before Play.
  /// </summary>
  public override void IncreaseCameraDepth() {
    if (_camera == null) {
      return;
    }

    _camera.depth += 0.5f;
  }
}
