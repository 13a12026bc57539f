/*
 * Plays two looping layers of the join-game music, a full mix and a drum-and-bass part, started
 * together at time 0 so they stay in step. Play starts both muted and fades up only the full mix.
 * TransitionToDrumAndBase crossfades the full mix to silence and the drum layer to half volume
 * over one second. FadeOut cancels pending fades and takes both layers to silence, after which
 * Stop halts everything.
 */
using UnityEngine;
using System.Collections;

public class JoinGameMusic : Singleton<JoinGameMusic>
{
    [SerializeField]
    private AudioSource _fullAudioSource;
    [SerializeField]
    private AudioSource _drumAndBassAudioSource;

    private void Awake()
    {
        if (Singleton<JoinGameMusic>.instance != null && Singleton<JoinGameMusic>.instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Singleton<JoinGameMusic>.instance = this;
            
            _fullAudioSource.playOnAwake = false;
            _fullAudioSource.loop = true;
            
            _drumAndBassAudioSource.playOnAwake = false;
            _drumAndBassAudioSource.loop = true;
        }
    }

    public void Play(float fadeUpTime = 1f)
    {
        // Sometimes the game is quitting and this is being played.
        if (_fullAudioSource == null || _fullAudioSource.isPlaying)
            return;
        
        // Both layers start from position 0 in the same frame, so switching between them later
        // stays in time. The drum layer stays silent until TransitionToDrumAndBase raises it.
        _fullAudioSource.time = 0;
        _fullAudioSource.volume = 0;
        _fullAudioSource.Play();
        
        _drumAndBassAudioSource.time = 0;
        _drumAndBassAudioSource.volume = 0;
        _drumAndBassAudioSource.Play();

        StartCoroutine(FadeAudioSource(_fullAudioSource, 0f, 1f, fadeUpTime));
    }

    /// <summary>
    /// Starts from whatever volumes the sources have at the call. It runs without an isPlaying
    /// check and without cancelling the fades already in progress.
    /// </summary>
    public void TransitionToDrumAndBase()
    {
        StartCoroutine(FadeAudioSource(_fullAudioSource, _fullAudioSource.volume, 0f, 1f));
        StartCoroutine(FadeAudioSource(_drumAndBassAudioSource, _drumAndBassAudioSource.volume, 0.5f, 1f));
    }
    
    public void FadeOut(float duration = 0.5f)
    {
        // Play starts both layers and Stop halts both, so checking the full mix alone stands for
        // the pair.
        if (!_fullAudioSource.isPlaying)
            return;

        // Cancels the fade-up or transition coroutines so they stop writing volumes while the
        // fade-out runs.
        StopAllCoroutines();
        StartCoroutine(FadeAudioSource(_fullAudioSource, _fullAudioSource.volume, 0, duration, true));
        StartCoroutine(FadeAudioSource(_drumAndBassAudioSource, _drumAndBassAudioSource.volume, 0, duration, true));
    }

    private IEnumerator FadeAudioSource(AudioSource source, float startVolume, float endVolume, float duration, bool stopAtEnd = false)
    {
        var elapsed = 0f;
        while (elapsed <= duration)
        {
            elapsed += Time.deltaTime;
            source.volume = Mathf.Lerp(startVolume, endVolume, elapsed / duration);
            yield return null;
        }

        // Stop cancels all coroutines, so the first of the two fades to finish also ends its twin.
        if (stopAtEnd)
            Stop();
    }

    public void Stop()
    {
        StopAllCoroutines();
        _fullAudioSource.Stop();
        _drumAndBassAudioSource.Stop();
    }
}
