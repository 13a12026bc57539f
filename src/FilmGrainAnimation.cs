/*
 * Keeps one persistent film-grain overlay across scene loads. A duplicate instance destroys
 * itself, and the surviving instance moves to the scene root before DontDestroyOnLoad.
 * PrepareVideoPlayer creates the looping grain video once and plays it as soon as preparation
 * completes. Hide both hides the canvas and disposes the player, so showing the grain again after
 * Hide needs another PrepareVideoPlayer call.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class FilmGrainAnimation : MonoBehaviour
{
	[SerializeField]
	private RawImage _videoPlaybackTarget;

	public static FilmGrainAnimation Instance;

	private Canvas _canvas;

	private IVideoPlayerWrapper _videoPlayer;

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Object.Destroy(base.gameObject);
			return;
		}
		Instance = this;
		base.transform.SetParent(null);
		Object.DontDestroyOnLoad(base.gameObject);
		_canvas = base.gameObject.GetComponentInChildren<Canvas>(includeInactive: true);
		Hide();
	}

	public void PrepareVideoPlayer()
	{
		if (_videoPlayer == null)
		{
			_videoPlayer = VideoPlayerHolder.Instance.gameObject.SetupVideoPlayer("film-grain.mp4", "UiVideo", 1920, 1080, true, VideoAspectRatio.FitOutside);
			_videoPlayer.Prepare(PrepareComplete);
		}
	}

	private void DisposeVideoPlayer()
	{
		if (_videoPlayer != null)
		{
			_videoPlayer.Dispose();
			_videoPlayer = null;
		}
	}

	private void PrepareComplete(IVideoPlayerWrapper vp = null)
	{
		_videoPlayer.Play(_videoPlaybackTarget);
	}

	public void Hide()
	{
		_canvas.gameObject.SetActive(value: false);
		DisposeVideoPlayer();
	}

	public void Show()
	{
		_canvas.gameObject.SetActive(value: true);
	}
}
