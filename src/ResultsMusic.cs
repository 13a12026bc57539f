/*
 * Plays a single looping results track with fades in and out, keeping the source's configured
 * volume as the fade-in target. Play, Stop and FadeToVolume each start a coroutine that lerps the
 * volume every frame. Play and Stop cancel earlier coroutines first, and the _isFadingOut flag
 * lets Play interrupt a fade-out. ForceStop cuts the sound at once.
 */
using System.Collections;
using UnityEngine;

public class ResultsMusic : Singleton<ResultsMusic>
{
    private AudioSource _audioSource;
    private float _maxVolume;
    private bool _isFadingOut;

    private void Awake()
    {
        if (Singleton<ResultsMusic>.instance != null && Singleton<ResultsMusic>.instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Singleton<ResultsMusic>.instance = this;
            _audioSource = GetComponent<AudioSource>();
            _audioSource.playOnAwake = false;
            _audioSource.loop = true;
            
            // We want to set the initial volume, but still be able to fade back up back to full.
            _maxVolume = _audioSource.volume;
        }
    }

    public void Play()
    {
        // Sometimes the game is quitting and this is being played.
        if (_audioSource == null || (_audioSource.isPlaying && !_isFadingOut))
            return;
    
        // Reached when the track is idle or fading out. Cancelling first keeps the old fade from
        // lowering the volume during the new fade-in.
        StopAllCoroutines();
        StartCoroutine(FadeMusic(true));
    }

    public void ForceStop()
    {
        // Sometimes the game is quitting and this is being played.
        if (_audioSource == null)
            return;
    
        StopAllCoroutines();
        _audioSource.Stop();
    }
    
    public void Stop(float fadeTime = 0.3f)
    {
        if (_audioSource == null || !_audioSource.isPlaying)
            return;

        StopAllCoroutines();
        StartCoroutine(FadeMusic(false, fadeTime));
    }

    private IEnumerator FadeMusic(bool play, float time = 0.3f)
    {
        float elapsed = 0;
        // Set at the start so a Play during the fade-out can take over. A finished fade-out leaves
        // the flag true, but by then the source is stopped.
        _isFadingOut = !play;
        var currentVolume = _audioSource.volume;
        var endVolume = play ? _maxVolume : 0;

        if (play)
        {
            // A fade-in always starts from silence and calls Play. In Unity this restarts a
            // playing clip from the beginning, so interrupting a fade-out restarts the track.
            currentVolume = 0;
            _audioSource.volume = currentVolume;
            _audioSource.Play();
        }
    
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            _audioSource.volume = Mathf.Lerp(currentVolume, endVolume, elapsed / time);
            yield return null;
        }

        if (!play)
            _audioSource.Stop();
    }

    /// <summary>
    /// Does not cancel other coroutines, so it runs alongside any Play or Stop fade. A later Play
    /// or Stop does cancel it.
    /// </summary>
    public void FadeToVolume(float volume, float fadeTime = 0.3f)
    {
        StartCoroutine(FadeToVolumeRoutine(volume, fadeTime));
    }

    private IEnumerator FadeToVolumeRoutine(float volume, float fadeTime = 0.3f)
    {
        float elapsed = 0;
        var start = _audioSource.volume;

        while (elapsed <= fadeTime)
        {
            elapsed += Time.deltaTime;
            _audioSource.volume = Mathf.Lerp(start, volume, elapsed / fadeTime);
            yield return null;
        }
    }
}
