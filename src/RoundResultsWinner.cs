/*
 * Plays the winner reveal that RoundResultsUi runs after the last round: a drum roll and
 * voice-over, then applause, a winner sting, darkening overlays, the trophy scaling in with the
 * winner's name, and fireworks. A second voice-over follows, then clean-up that slides the trophy
 * aside. SelectVoiceOver runs first so the host can share the chosen clip names through room
 * properties; remote clients clear their clips and look them up by those names inside ShowWinner.
 * GetEndOfGameFaders hands the visible graphics back for the final fade-out.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;
using TMPro;

/// <summary>
///     Script for displaying the ending sequence for displaying who won
/// </summary>
public class RoundResultsWinner : MonoBehaviour
{
    [FormerlySerializedAs("_winnerCard")][SerializeField]
    private RectTransform _trophyRect;
    [FormerlySerializedAs("_ticket")][SerializeField]
    private Image _trophy;
    [SerializeField]
    private TMP_Text _winnerNameText;
    [SerializeField]
    private RoundResultsFireworksSpawner _fireworksSpawner;
    [SerializeField]
    private Image _overlay;
    [SerializeField]
    private Image _vignette;
    /// <summary>
    /// Trophy's layout position, recorded on the first ShowWinner and restored on later ones,
    /// because MoveTrophyToSide leaves the trophy at (-400, 40).
    /// </summary>
    private Vector2? _initialTrophyPosition;
    private const float _overlayMaxAlpha = 0.15f;
    /// <summary>
    /// Besides the vignette's peak alpha, this 0.8 also sets the winner sting's volume before the
    /// closing voice-over and the trophy's shrunken scale in MoveTrophyToSide, so changing it
    /// changes all three.
    /// </summary>
    private const float _vignetteMaxAlpha = 0.8f;
    private AudioClip _drumRollVoClip;
    private AudioClip _endOfGameWinnerClip;

    /// <summary>
    /// On the host, picks both voice-over clips and publishes their names under drum_roll_vo and
    /// end_of_game_winner_vo; on a remote client it only clears the clips so ShowWinner fetches
    /// them from those properties.
    /// </summary>
    public void SelectVoiceOver()
    {
        if (GameDataHelper.Instance.IsRemoteClient())
        {
            _drumRollVoClip = null;
            _endOfGameWinnerClip = null;
            return;
        }

        _drumRollVoClip = AudioManager.Instance.GetDrumRollVoClip();
        _endOfGameWinnerClip = AudioManager.Instance.GetEndOfGameWinnerClip();
        Utils.SetRoomProperties(new Dictionary<string, object>()
        {
            {"drum_roll_vo", _drumRollVoClip.name},
            {"end_of_game_winner_vo", _endOfGameWinnerClip.name}
        });
    }

    /// <summary>
    /// Resets the visuals, puts the trophy at zero scale on its original spot and shows the name,
    /// then plays 0.2 s of drum roll, the drum-roll voice-over and 2 s more. The drum-roll source
    /// is stopped and destroyed before the applause and winner sting start.
    /// </summary>
    public IEnumerator ShowWinner(LeaderboardEntry winner, LeaderboardEntry loser)
    {
        Singleton<WtdPostProcessingCamera>.Instance.Reset();
        _vignette.SetAlpha(0);
        _overlay.SetAlpha(0);
        //set card and label to their starting alpha and position
        if (_initialTrophyPosition.HasValue)
        {
            _trophyRect.anchoredPosition = _initialTrophyPosition.Value;
        }
        else
        {
            _initialTrophyPosition = _trophyRect.anchoredPosition;
        }

        _trophyRect.localScale = Vector3.zero;
        _winnerNameText.SetAlpha(1);
        _winnerNameText.text = $"{winner.player.name}!";
        gameObject.SetActive(true);

        //play drum roll audio
        var drumRoll = AudioManager.Instance.PlayDrumRollSting();

        //wait for drum roll to near conclusion
        yield return Yielders.Get(0.2f);

        //if _drumRollVoClip is null, try one more time to fetch it before playing
        if (_drumRollVoClip == null)
        {
            // A client without the clip resolves it from the room property name, passing the local
            // getter along to GetVoiceOverAudioClip.
            _drumRollVoClip = AudioManager.Instance.GetVoiceOverAudioClip(Utils.GetRoomPropertyString("drum_roll_vo"),
                AudioManager.Instance.GetDrumRollVoClip);
        }
        yield return StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(_drumRollVoClip));
        yield return Yielders.Get(2.0f);

        //stop the drum roll
        drumRoll.Stop();
        Destroy(drumRoll);
        LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.GameOverWinner, winner.userId);
        //play applause & winner audio
        var clapping = AudioManager.Instance.PlaySfx(AudioManager.Instance.crowdClap);
        var winnerSting = AudioManager.Instance.PlayWinnerSting();

        //start background darkening visuals
        StartCoroutine(FadeLabel(_vignette, 0, _vignetteMaxAlpha));
        StartCoroutine(FadeLabel(_overlay, 0, _overlayMaxAlpha));

        //display the trophy with the winners name
        yield return StartCoroutine(ShowTrophy());
        yield return Yielders.Get(0.05f);
        
        //start firework effect
        _fireworksSpawner.StartSpawning();

        // Holds the reveal until the winner sting has played 6.46 s; a missing or unreadable
        // source reads as infinity, ending the wait at once.
        while (winnerSting != null && GetAudioPlaybackTime(winnerSting) < 6.46f)
        {
            yield return null;
        }

        //wait for voiceover to finish
        if (_endOfGameWinnerClip == null)
        {
            _endOfGameWinnerClip = AudioManager.Instance.GetVoiceOverAudioClip(Utils.GetRoomPropertyString("end_of_game_winner_vo"),
                AudioManager.Instance.GetEndOfGameWinnerClip);
        }

        // Lowers the sting to 0.8 volume under the winner voice-over; a failure to set it is
        // ignored.
        try
        {
            if (winnerSting != null)
            {
                winnerSting.volume = _vignetteMaxAlpha;
            }
        }
        catch (System.Exception)
        {
        }
        yield return StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(_endOfGameWinnerClip));
        yield return Yielders.Get(0.25f);
        // Fades the applause over the default 0.5 s before the fireworks stop and the overlays
        // fade out; the trophy move is started without waiting, so ShowWinner returns as it
        // begins.
        yield return StartCoroutine(FadeAudio(clapping));

        //stop firework effect
        _fireworksSpawner.StopSpawning(true);

        //remove the effects
        StartCoroutine(FadeLabel(_vignette, _vignetteMaxAlpha, 0));
        StartCoroutine(FadeLabel(_overlay, _overlayMaxAlpha, 0));

        //move the trophy aside to place for the player details
        StartCoroutine(MoveTrophyToSide());
    }
    
    /// <summary>
    /// Returns the source's playback time, or positive infinity when it is null or reading the time
    /// throws, so a caller waiting for a time stops waiting.
    /// </summary>
    private float GetAudioPlaybackTime(AudioSource source)
    {
        if (source == null)
        {
            return float.PositiveInfinity;
        }

        try
        {
            return source.time;
        }
        catch (System.Exception)
        {
        }

        return float.PositiveInfinity;
    }

    /// <summary>
    /// Ramps volume from 1 to 0 over time seconds, ending early if setting the volume throws.
    /// </summary>
    private IEnumerator FadeAudio(AudioSource source, float time = .5f)
    {
        var elapsed = 0f;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            try
            {
                source.volume = Mathf.Lerp(1f, 0f, elapsed / time);
            }
            catch (System.Exception)
            {
                yield break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Scales the trophy up from zero to full size over 0.3 s with the trophy and name fully
    /// opaque.
    /// </summary>
    private IEnumerator ShowTrophy()
    {
        _trophy.gameObject.SetActive(true);
        _trophy.SetAlpha(1);
        _winnerNameText.SetAlpha(1);
        
        var elapsed = 0f;
        _trophyRect.localScale = Vector3.zero;

        var totalTime = .3f;
        while (elapsed <= totalTime)
        {
            elapsed += Time.deltaTime;
            _trophyRect.localScale = Vector2.Lerp(Vector2.zero, Vector2.one, elapsed / totalTime);
            yield return null;
        }
    }

    /// <summary>
    /// Over 0.3 s, shrinks the trophy to 0.8 scale and slides it from its current spot to (-400,
    /// 40).
    /// </summary>
    private IEnumerator MoveTrophyToSide()
    {
        var startScale = Vector3.one;
        var endScale = startScale * _vignetteMaxAlpha;
        var startPosition = _trophyRect.anchoredPosition;
        var endPosition = new Vector2(-400, 40);
        
        var elapsed = 0f;

        var totalTime = .3f;
        while (elapsed <= totalTime)
        {
            elapsed += Time.deltaTime;
            _trophyRect.localScale = Vector2.Lerp(startScale, endScale, elapsed / totalTime);
            _trophyRect.anchoredPosition = Vector2.Lerp(startPosition, endPosition, elapsed / totalTime);
            yield return null;
        }
    }

    /// <summary>
    /// Sets the start alpha and activates the image, then lerps alpha to endAlpha over 0.3 s; used
    /// to fade the vignette and overlay both in and out.
    /// </summary>
    private IEnumerator FadeLabel(Image label, float startApha = 0f, float endAlpha = 1f)
    {
        label.SetAlpha(startApha);
        label.gameObject.SetActive(true);
        var elapsed = 0f;
        var totalTime = .3f;
        while (elapsed <= totalTime)
        {
            elapsed += Time.deltaTime;
            label.SetAlpha(Mathf.Lerp(startApha, endAlpha, elapsed / totalTime));
            yield return null;
        }
    }

    /// <summary>
    /// Returns the name text, trophy and vignette for ClearResultsEndOfGame to fade; the overlay is
    /// left out, its fade back to 0 having started at the end of ShowWinner.
    /// </summary>
    public List<Graphic> GetEndOfGameFaders()
    {
        var toFade = new List<Graphic>();
        toFade.Add(_winnerNameText);
        toFade.Add(_trophy);
        toFade.Add(_vignette);
        
        return toFade;
    }
}
