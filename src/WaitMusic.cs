/*
 * Plays a single looping waiting track. The _playing flag records the last requested state, which
 * can differ from the source while a fade runs. Play and Stop cancel any fade and start a new one
 * from the current volume. Fades use unscaled time, so they still progress when the time scale is
 * zero. ForcePlayFullVolume jumps straight to full volume.
 */
using System.Collections;
using UnityEngine;

public class WaitMusic : Singleton<WaitMusic>
{
    private AudioSource _audioSource;
    private bool _playing;

    private void Awake()
    {
        if (Singleton<WaitMusic>.instance != null && Singleton<WaitMusic>.instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Singleton<WaitMusic>.instance = this;
            _audioSource = GetComponent<AudioSource>();
            _audioSource.playOnAwake = false;
            _audioSource.loop = true;
        }
    }

    /// <summary>
    /// Returns the requested state, not AudioSource.isPlaying. It is true as soon as Play runs and
    /// false as soon as Stop begins the fade-out.
    /// </summary>
    public bool IsPlaying()
    {
        return _playing;
    }

    public void Play()
    {
        // Sometimes the game is quitting and this is being played.
        if (_audioSource == null || (_audioSource.isPlaying && Mathf.Approximately(_audioSource.volume, 1)))
            return;

        // Reached when the source is stopped or playing below full volume, such as mid fade-out. A
        // playing source continues from its current volume instead of restarting.
        _playing = true;
        StopAllCoroutines();
        if (!_audioSource.isPlaying)
            _audioSource.Play();
        StartCoroutine(FadeAudioSource(1));
    }

    public void ForcePlayFullVolume()
    {
        _playing = true;
        StopAllCoroutines();

        if (!_audioSource.isPlaying)
            _audioSource.Play();

        _audioSource.volume = 1;
    }

    public AudioSource GetAudioSource()
    {
        return _audioSource;
    }

    public void Stop()
    {
        // Sometimes the game is quitting and this is being played.
        if (_audioSource == null || !_audioSource.isPlaying)
            return;

        // The guard above returns before this line when the source is already stopped, leaving the
        // flag unchanged.
        _playing = false;
        StopAllCoroutines();
        StartCoroutine(FadeAudioSource(0));
    }

    private IEnumerator FadeAudioSource(float endVolume)
    {
        var startVolume = _audioSource.volume;
        // The fade takes half a second per unit of volume change. Going from 0.6 to 1 takes 0.2 s,
        // and a full swing from 0 to 1 takes 0.5 s.
        var duration = Mathf.Abs(startVolume - endVolume) * 0.5f;
        float elapsed = 0;

        while (elapsed <= duration)
        {
            elapsed += Time.unscaledDeltaTime;
            _audioSource.volume = Mathf.Lerp(startVolume, endVolume, elapsed / duration);
            yield return null;
        }

        // Assigns the target outright so the source ends exactly at endVolume.
        _audioSource.volume = endVolume;

        // A fade to silence stops the source, so the next Play starts the clip again from the
        // beginning.
        if (Mathf.Approximately(0, endVolume))
        {
            _audioSource.Stop();
        }
    }
}
