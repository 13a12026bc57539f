/*
 * Plays a round's intro video onto a RawImage. PrepareRoundVideo builds the clip name from the
 * round number, using the final clip on the last round, and creates a new player only when that
 * name changes. Once the clip is prepared, it plays hidden and pauses at its opening frames unless
 * PlayVideo has already been called. PlayVideo waits for preparation, plays the clip, and can fade
 * the image in. Disabling the component or calling Hide disposes the player and clears the stored
 * clip name.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class RoundCards : MonoBehaviour
{
    private const bool USE_VIDEOS = true;
    
    [SerializeField] private RawImage _videoPlaybackTarget;

    private IVideoPlayerWrapper _videoPlayer;
    private string _lastPreparedRound;
    private bool _playedCalled;

    public void PrepareRoundVideo(int round)
    {
        string roundString = round.ToString();
        
        // The last round uses the final clip instead of its number: with 5 rounds, round 5 gives
        // Round_Final.mp4 and round 4 gives Round_4.mp4.
        if (round == GameDataHelper.Instance.GetNumberOfRounds())
        {
            roundString = "Final";
        }

        string roundUrl = "Round_" + roundString + ".mp4";
        
        // The player is not rebuilt when the same clip is already prepared or playing.
        if (_lastPreparedRound == roundUrl)
        {
            return;
        }
        
        // DisposeVideoPlayer also resets _playedCalled, so a new clip starts in the state before
        // play.
        DisposeVideoPlayer();
        _lastPreparedRound = roundUrl;

        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(VideoPlayerHolder.Instance.gameObject, roundUrl, "UiVideo", 1920, 1080,
            new bool?(false), VideoAspectRatio.FitOutside);

        _videoPlayer.Prepare(VideoPlayerPrepared);
    }

    private void VideoPlayerPrepared(IVideoPlayerWrapper vp)
    {
        StartCoroutine(WaitForFirstFrame());
    }

    /// <summary>
    /// Playback starts hidden and runs until the frame counter passes 1, then pauses there unless
    /// PlayVideo was called meanwhile, so the clip is ready to start at once.
    /// </summary>
    private IEnumerator WaitForFirstFrame()
    {
        _videoPlaybackTarget.SetAlpha(0f);
        
        _videoPlayer?.Play(_videoPlaybackTarget);

        // The null checks cover a dispose that happens while waiting.
        while (_videoPlayer != null && _videoPlayer.GetCurrentFrame() <= 1)
        {
            yield return null;
        }

        if (!_playedCalled && _videoPlayer != null)
        {
            _videoPlayer.Pause();
        }
    }

    public void PlayVideo(float fadeTime = 0f)
    {
        // Set first, so a WaitForFirstFrame that is still waiting does not pause the clip.
        _playedCalled = true;
        
        Singleton<HeaderRoomInfo>.Instance.GetHeaderClipInfo().ClearDisplay();
        StartCoroutine(Play(fadeTime));
    }
    

    /// <summary>
    /// Disabling stops pending playback coroutines and releases the player.
    /// </summary>
    private void OnDisable()
    {
        StopAllCoroutines();
        Hide();
    }

    private IEnumerator Play(float fadeTime = 0f)
    {
        // With no player yet, one is created for the current round before waiting for it to be
        // prepared.
        if (_videoPlayer == null)
        {
            PrepareRoundVideo(GameDataHelper.Instance.GetCurrentRound());
            yield return null;
        }

        while (!_videoPlayer.IsPrepared())
        {
            yield return null;
        }
        
        _videoPlayer?.Play(_videoPlaybackTarget);

        // With fadeTime 0 the image jumps straight to full alpha; with fadeTime 0.5 the alpha
        // rises over about half a second.
        if (fadeTime > 0f)
        {
            _videoPlaybackTarget.SetAlpha(0f);
            float elapsed = 0f;
            
            while (elapsed <= fadeTime)
            {
                elapsed += Time.deltaTime;
                
                _videoPlaybackTarget.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / fadeTime));
                
                yield return null;
            }
        }

        _videoPlaybackTarget.SetAlpha(1f);
    }
    
    /// <summary>
    /// Clears the state and hides the image even when no player exists; the early return only skips
    /// disposal.
    /// </summary>
    public void DisposeVideoPlayer()
    {
        _playedCalled = false;
        _lastPreparedRound = null;
        _videoPlaybackTarget.SetAlpha(0f);
            
        if (_videoPlayer == null) return;
        
        _videoPlayer.Dispose();
        _videoPlayer = null;
    }
    
    public void Hide()
    {
        DisposeVideoPlayer();
    }
}
