/*
 * Plays a movie clip once per submitted dub, then takes the local player's vote between the first
 * two. VoteOnDubs stores the dubs and labels the buttons, and PrepareMovie builds the video
 * player. PrepareComplete plays the clip and starts the current dub after a delay, either as a
 * recorded clip or as text-to-speech with a subtitle. EndOfMovie rewinds the same player for the
 * next dub, and after the last one it shows the buttons or hides the UI. _waitingForDubComplete
 * lets a clip end be held back until the spoken audio finishes.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VoteOnDubsUi : MonoBehaviour
{
    [SerializeField]
    private RawImage _videoPlaybackTarget;

    [SerializeField]
    private GameObject _buttonUi;

    [SerializeField]
    private Button _button1;

    [SerializeField]
    private TMP_Text _button1Text;

    [SerializeField]
    private Button _button2;

    [SerializeField]
    private TMP_Text _button2Text;

    [SerializeField]
    private TMP_Text _subtitleText;

    [SerializeField]
    private AudioSource _voiceOverAudioSource;
    
    private List<SubmittedDubOld> _dubs;

    private int _dubPlaybackIndex;

    private string _movie;

    private IVideoPlayerWrapper _videoPlayer;

    private bool _canVote;

    private bool _videoPlaybackComplete;

    private AudioSource _videoAudioSource;

    private bool _waitingForDubComplete;

    void Awake()
    {
        _videoAudioSource = GetComponent<AudioSource>();

        _buttonUi.SetActive(false);

        _button1.onClick.AddListener(() => { UserVotedForDub(0); });

        _button2.onClick.AddListener(() => { UserVotedForDub(1); });
    }

    public void VoteOnDubs(string movie, List<SubmittedDubOld> dubs)
    {
        _movie = movie;
        _dubs = dubs;
        _dubPlaybackIndex = 0;
        _buttonUi.SetActive(false);
        _subtitleText.text = "";
        _canVote = true;

        // A player whose own dub is in the list may not vote.
        for (var i = 0; i < dubs.Count; i++)
        {
            if (dubs[i].userId == Photon.Pun.PhotonNetwork.LocalPlayer.UserId)
            {
                _canVote = false;
                break;
            }
        }

        // Labels fall back to a placeholder for a null dub and to "<None>" for a missing entry.
        if (dubs.Count > 0)
        {
            _button1Text.text = dubs[0].dub != null ? dubs[0].dub : "<First Entry Voice Over>";
        }
        else
        {
            _button1Text.text = "<None>";
        }

        if (dubs.Count > 1)
        {
            _button2Text.text = dubs[1].dub != null ? dubs[1].dub : "<Second Entry Voice Over>";
        }
        else
        {
            _button2Text.text = "<None>";
        }

        PrepareMovie();
    }

    private void PrepareMovie()
    {
        _subtitleText.gameObject.SetActive(false);

        // The previous wrapper is disposed before one is created for this movie.
        _videoPlayer?.Dispose();
        _videoPlayer = VideoPlayerHelper.SetupVideoPlayer(gameObject, _movie, "VideoClips", 960, 540, false, VideoAspectRatio.FitInside);
        _videoPlayer.SetLoopPointReachedCallback(EndOfMovie);

        gameObject.SetActive(true);

        // A player that is already prepared starts at once; otherwise PrepareComplete runs as the
        // prepare callback.
        if (_videoPlayer.IsPrepared())
        {
            PrepareComplete(_videoPlayer);
        }
        else
        {
            _videoPlayer.Prepare(PrepareComplete);
        }
    }

    private void PrepareComplete(IVideoPlayerWrapper videoPlayer)
    {
        _subtitleText.gameObject.SetActive(false);

        // Skipping calls EndOfMovie, which advances the index and calls back here, so every dub is
        // passed through without playback.
        if (GameManagerOld.SKIP_VIDEO_MODE)
        {
            EndOfMovie(_videoPlayer);
            return;
        }

        // Resets the audio and the completion flag left over from the previous dub before the clip
        // replays.
        _voiceOverAudioSource.Stop();

        _videoAudioSource.volume = 1f;

        _videoPlaybackComplete = false;

        videoPlayer.Play(_videoPlaybackTarget);

        if (_dubPlaybackIndex < _dubs.Count)
            StartCoroutine(WaitAndPlayDub());
    }

    private IEnumerator WaitAndPlayDub()
    {
        // Set before the delay, so a clip end reached in the meantime is held back by EndOfMovie.
        _waitingForDubComplete = true;

        (float startTime, float? endTime) = Utils.GetMovieDubStartAndEndTimes(_movie);

        Debug.Log("Start at " + startTime + " end at " + endTime + " total length " + _videoPlayer.GetClipLength());

        yield return Yielders.Get(startTime);

        // A recorded clip clears the wait flag at once, so the movie end is not held for it.
        // VoiceOverVolume mutes the video audio while the clip plays.
        if (_dubs[_dubPlaybackIndex].decodedVoiceOver != null)
        {
            AudioUtil.Play(_voiceOverAudioSource, _dubs[_dubPlaybackIndex].decodedVoiceOver);
            _subtitleText.gameObject.SetActive(false);
            StartCoroutine(VoiceOverVolume());

            _waitingForDubComplete = false;
        }
        else
        {
            // Without a recorded clip, the dub text is spoken with the "Alex" voice and shown in
            // quotes as a subtitle.
            _videoAudioSource.volume = 0f;

            var voice = Crosstales.RTVoice.Speaker.Instance.VoiceForName("Alex");

            Crosstales.RTVoice.Speaker.Instance.SpeakNative(_dubs[_dubPlaybackIndex].dub, voice);

            _subtitleText.text = "\"" + _dubs[_dubPlaybackIndex].dub + "\"";
            _subtitleText.gameObject.SetActive(true);

            StartCoroutine(AlignTtsAndVideo(endTime));
        }
    }

    /// <summary>
    /// Keeps the video muted while text-to-speech runs. If an end time is known and speech is still
    /// going when playback reaches it, the video pauses until speech stops. For example, an end
    /// time of 4 s and 6 s of speech freezes the frame for about 2 s. Afterwards the video
    /// unpauses, or an EndOfMovie that arrived during speech is run again.
    /// </summary>
    private IEnumerator AlignTtsAndVideo(float? dubEndTime)
    {
        _videoAudioSource.volume = 0f;

        while (!Crosstales.RTVoice.Speaker.Instance.isSpeaking)
            yield return null;

        var pausedVideo = false;

        // With no end time, the video keeps playing muted until speech ends.
        if (dubEndTime != null)
        {
            while (_videoPlayer.GetPlaybackTime() < dubEndTime)
            {
                _videoAudioSource.volume = 0f;

                yield return null;
            }

            if (Crosstales.RTVoice.Speaker.Instance.isSpeaking)
            {
                _videoPlayer.Pause();
                pausedVideo = true;
            }
            else
            {
                _videoAudioSource.volume = 1f;
            }
        }

        while (Crosstales.RTVoice.Speaker.Instance.isSpeaking)
        {
            _videoAudioSource.volume = 0f;

            yield return null;
        }

        _waitingForDubComplete = false;

        if (pausedVideo)
        {
            _videoPlayer.Unpause();
            _videoAudioSource.volume = 1f;
        }
        else if (_videoPlaybackComplete)
        {
            EndOfMovie(_videoPlayer);
        }
    }

    private IEnumerator VoiceOverVolume()
    {
        _videoAudioSource.volume = 0f;

        while (_voiceOverAudioSource.isPlaying)
            yield return null;

        _videoAudioSource.volume = 1f;
    }

    private void EndOfMovie(IVideoPlayerWrapper videoPlayer)
    {
        // Recorded before the early return so that AlignTtsAndVideo can finish the clip later.
        _videoPlaybackComplete = true;

        Debug.Log("End of movie " + _waitingForDubComplete);

        if (_waitingForDubComplete)
            return;

        _voiceOverAudioSource.Stop();

        _subtitleText.gameObject.SetActive(false);

        // With 2 dubs, after the first the index becomes 1 and the clip replays from 0. After the
        // second the index becomes 2 and voting starts.
        _dubPlaybackIndex++;

        if (_dubPlaybackIndex >= _dubs.Count)
        {
            if (_canVote)
            {
                _buttonUi.gameObject.SetActive(true);
            }
            else
            {
                WaitForVotes();
            }

            return;
        }

        _videoPlayer.SetPlaybackTime(0);
        PrepareComplete(_videoPlayer);
    }

    private void UserVotedForDub(int index)
    {
        // Button indexes 0 and 1 map to dubs, and a button with no dub behind it does nothing.
        if (index >= _dubs.Count)
            return;

        GameManagerOld.INSTANCE.SubmitVote(_dubs[index].userId);
        WaitForVotes();
    }

    private void WaitForVotes()
    {
        // Hides the UI and stops any speech still playing.
        gameObject.SetActive(false);

        Crosstales.RTVoice.Speaker.Instance.Silence();
    }

    public string GetCurrentMovie()
    {
        return _movie;
    }
}
