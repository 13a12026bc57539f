/*
 * Plays the how-to-play intro before the first round. SetupVideoPlayer picks the video for the
 * current game mode, builds a new child holder with separate voice and music audio sources, and
 * prepares the player, keeping the existing one when the same video is already set up. ShowIntro
 * resets the flags and starts DoTheIntro. DoTheIntro waits for preparation, starts the video and
 * both audio tracks together, then waits for the loop-point callback or a skip. Other code polls
 * CanStartFirstRound, which SkipIntro and Hide also set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class GameIntro : MonoBehaviour
{
	[SerializeField]
	private RawImage _videoPlaybackTarget;

	private const int _zoomInFrame = 424;

	private const int _fadeOutFrame = 412;

	private bool _skipIntro;

	private bool _canStartFirstRound;

	private bool _introComplete;

	private IVideoPlayerWrapper _videoPlayer;

	private GameObject _videoPlayerHolder;

	private string _lastSetupVideo;

	private float _checkSyncCountdown;

	private const float _checkSyncInterval = 1f;

	private AudioSource _voxSource;

	private AudioSource _muxSource;

	private void Awake()
	{
		_videoPlaybackTarget.gameObject.SetActive(value: false);
	}

	private void OnDisable()
	{
		DisposeVideoPlayer();
	}

	public void DisposeVideoPlayer()
	{
		if (_videoPlayer != null)
		{
			_lastSetupVideo = null;
			_videoPlaybackTarget.gameObject.SetActive(value: false);
			_videoPlayer.Dispose();
			_videoPlayer = null;
			// The audio sources live on the holder, so they are cleared together with it and
			// rebuilt on the next holder.
			if (!(_videoPlayerHolder == null))
			{
				Object.Destroy(_videoPlayerHolder);
				_videoPlayerHolder = null;
				_voxSource = null;
				_muxSource = null;
			}
		}
	}

	public void SetupVideoPlayer()
	{
		GameMode gameMode = GameDataHelper.Instance.GetGameMode();
		string text = "HowToWrite.mp4";
		if (gameMode == GameMode.PickARiff)
		{
			text = (Utils.AutoRefreshPickARiffEnabled() ? "HowToPickAutoRefresh.mp4" : "HowToPick.mp4");
		}
		// When the same video is already set up, the prepared player is kept instead of being
		// rebuilt.
		if (_videoPlayer != null && _lastSetupVideo == text)
		{
			return;
		}
		// When a player existed, this destroys its holder and clears both audio sources, so the
		// checks below add fresh ones to the new holder.
		DisposeVideoPlayer();
		_videoPlayerHolder = VideoPlayerHolder.Instance.GetNewChildHolder().gameObject;
		if (_voxSource == null)
		{
			_voxSource = _videoPlayerHolder.AddComponent<AudioSource>();
			_voxSource.playOnAwake = false;
			_voxSource.loop = false;
			_voxSource.outputAudioMixerGroup = AudioManager.Instance.GetVoiceOverMixerGroup();
		}
		_voxSource.clip = AudioManager.Instance.GetHowToPlayVox(gameMode);
		if (_muxSource == null)
		{
			_muxSource = _videoPlayerHolder.AddComponent<AudioSource>();
			_muxSource.playOnAwake = false;
			_muxSource.loop = false;
			_muxSource.outputAudioMixerGroup = AudioManager.Instance.GetMusicMixerGroup();
		}
		_muxSource.clip = AudioManager.Instance.GetHowToPlayMusic(gameMode);
		_videoPlayer = _videoPlayerHolder.SetupVideoPlayer(text, "UiVideo", 1920, 1080, null, VideoAspectRatio.FitInside);
		_videoPlayer.SetLoopPointReachedCallback(IntroVideoComplete);
		_videoPlayer.Prepare(null);
		_lastSetupVideo = text;
	}

	public void ShowIntro()
	{
		Singleton<HeaderRoomInfo>.Instance.Hide();
		_canStartFirstRound = false;
		_introComplete = false;
		_skipIntro = false;
		SetupVideoPlayer();
		PlayIntroVideo();
	}

	public void SkipIntro()
	{
		_skipIntro = true;
		_introComplete = true;
		_canStartFirstRound = true;
	}

	public void PrepareToSkipVideos()
	{
		SkipIntro();
		DisposeVideoPlayer();
	}

	private void PlayIntroVideo()
	{
		StartCoroutine(DoTheIntro());
	}

	private IEnumerator DoTheIntro()
	{
		// Stops waiting if the player is disposed in the meantime, for example by
		// PrepareToSkipVideos; in that case SkipIntro has already set the start flag.
		while (_videoPlayer != null && !_videoPlayer.IsPrepared())
		{
			yield return null;
		}
		if (_videoPlayer == null)
		{
			yield break;
		}
		_videoPlaybackTarget.SetAlpha(0f);
		_videoPlaybackTarget.gameObject.SetActive(value: true);
		_videoPlayer.Play(_videoPlaybackTarget);
		_muxSource.Play();
		_voxSource.Play();
		Singleton<JoinGameMusic>.Instance.FadeOut(0.5f);
		_videoPlaybackTarget.SetAlpha(1f);
		_checkSyncCountdown = _checkSyncInterval;
		// Runs until the loop-point callback marks the intro complete or SkipIntro is called.
		while (!_introComplete && !_skipIntro)
		{
			CheckSync();
			yield return null;
		}
		_canStartFirstRound = true;
	}

	public void CheckSync()
	{
	}

	private void IntroVideoComplete(IVideoPlayerWrapper player = null)
	{
		_introComplete = true;
	}

	public bool CanStartFirstRound()
	{
		return _canStartFirstRound;
	}

	public void Hide()
	{
		if (_videoPlayer != null)
		{
			_videoPlayer.Stop();
		}
		if (_muxSource != null)
		{
			_muxSource.Stop();
		}
		if (_voxSource != null)
		{
			_voxSource.Stop();
		}
		// Hiding always lets the first round start, even when the intro had not finished.
		_canStartFirstRound = true;
		_videoPlaybackTarget.gameObject.SetActive(value: false);
		_videoPlaybackTarget.ClearRenderTexture();
		DisposeVideoPlayer();
	}
}
