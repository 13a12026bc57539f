/*
 * Plays credits music as a one-shot intro on one AudioSource followed by a looping track on a
 * second source. Play starts the intro along with a coroutine that polls each frame until the
 * intro ends, then starts the loop at zero volume and fades it in with a second coroutine. FadeOut
 * cancels those coroutines and fades both sources to silence, and Stop then halts both sources and
 * any coroutine still running. Awake has to register the singleton and set the loop flags before
 * Play is used.
 */
using UnityEngine;
using System.Collections;

public class CreditsMusic : Singleton<CreditsMusic>
{
    [SerializeField]
    private AudioSource _mainAudioSource;
    [SerializeField]
    private AudioSource _loopingAudioSource;

    private void Awake()
    {
        // A second instance destroys its whole GameObject, so only the first registered one keeps
        // the sources.
        if (Singleton<CreditsMusic>.instance != null && Singleton<CreditsMusic>.instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Singleton<CreditsMusic>.instance = this;

            _mainAudioSource.volume = 1.0f;
            _mainAudioSource.playOnAwake = false;
            _mainAudioSource.loop = false;

            _loopingAudioSource.volume = 1.0f;
            _loopingAudioSource.playOnAwake = false;
            _loopingAudioSource.loop = true;
        }
    }

    public void Play()
    {
        // A call while either source is audible does nothing, so the music is never restarted
        // mid-track.
        if (_mainAudioSource.isPlaying || _loopingAudioSource.isPlaying)
            return;

        _mainAudioSource.volume = 1.0f;
        _mainAudioSource.time = 0;
        _mainAudioSource.Play();
        StartCoroutine(WaitToPlayLoop());
    }

    private IEnumerator WaitToPlayLoop()
    {
        while (_mainAudioSource.isPlaying)
        {
            yield return null;
        }

        _loopingAudioSource.time = 0;
        _loopingAudioSource.volume = 0;
        _loopingAudioSource.Play();

        // The loop rises from silence to half volume over three seconds, not to the full volume
        // the intro used.
        StartCoroutine(FadeAudioSource(_loopingAudioSource, 0f, 0.5f, 3f));
    }

    public void FadeOut(float duration = 0.5f)
    {
        if (!_mainAudioSource.isPlaying && !_loopingAudioSource.isPlaying)
            return;

        // Cancelling WaitToPlayLoop here stops the loop from starting after the fade-out has
        // begun.
        StopAllCoroutines();
        // Both fades pass stopAtEnd, and they share the same duration. Whichever one finishes
        // first calls Stop, which also cancels the other.
        StartCoroutine(FadeAudioSource(_mainAudioSource, _mainAudioSource.volume, 0, duration, true));
        StartCoroutine(FadeAudioSource(_loopingAudioSource, _loopingAudioSource.volume, 0, duration, true));
    }

    private IEnumerator FadeAudioSource(AudioSource source, float startVolume, float endVolume, float duration, bool stopAtEnd = false)
    {
        var elapsed = 0f;
        // Because the test is <=, the last pass pushes elapsed past duration and Lerp clamps the
        // ratio to 1, so the end volume is reached. Example: duration 0.5 with 0.2 s frames gives
        // ratios 0.4, 0.8, then 1.2 clamped to 1.
        while (elapsed <= duration)
        {
            elapsed += Time.deltaTime;
            source.volume = Mathf.Lerp(startVolume, endVolume, elapsed / duration);
            yield return null;
        }

        if (stopAtEnd)
            Stop();
    }

    public void Stop()
    {
        StopAllCoroutines();
        _mainAudioSource.Stop();
        _loopingAudioSource.Stop();
    }
}
