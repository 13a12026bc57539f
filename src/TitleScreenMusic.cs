/*
 * Title music uses an intro-then-loop pattern. The intro plays once on the main source, and a
 * coroutine waits for it to end. The looping source then starts silent and fades to full volume
 * over three seconds. When Utils.IsChristmasTime reports true, the intro clip is swapped before
 * playing. FadeOutMusic cancels the pending loop start and fades both sources, stopping them when
 * the loop's fade ends.
 */
using UnityEngine;
using System.Collections;

public class TitleScreenMusic : Singleton<TitleScreenMusic>
{
    [SerializeField]
    private AudioSource _mainAudioSource;
    [SerializeField]
    private AudioSource _loopingAudioSource;

    private void Awake()
    {
        if (Singleton<TitleScreenMusic>.instance != null && Singleton<TitleScreenMusic>.instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            Singleton<TitleScreenMusic>.instance = this;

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
        if (_mainAudioSource.isPlaying || _loopingAudioSource.isPlaying)
            return;

        // The swap is never undone in this class, so later Play calls keep the holiday clip.
        if (Utils.IsChristmasTime())
        {
            _mainAudioSource.clip = Singleton<AudioLibraryV2>.Instance.christmasMusic;
        }

        _mainAudioSource.time = 0;
        _mainAudioSource.volume = 1;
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

        // Unlike the credits loop, this one fades up to full volume.
        StartCoroutine(FadeAudioSource(_loopingAudioSource, 0, 1f, 3f));
    }

    public void FadeOutMusic(float fadeTime)
    {
        // Cancelling WaitToPlayLoop keeps the loop from starting once the fade has begun.
        StopAllCoroutines();
        StartCoroutine(FadeAudioSource(_mainAudioSource, _mainAudioSource.volume, 0, fadeTime));
        // Only the loop's fade stops playback. Both fades share fadeTime and so finish together,
        // and its Stop also halts the main source.
        StartCoroutine(FadeAudioSource(_loopingAudioSource, _loopingAudioSource.volume, 0, fadeTime, true));
    }

    IEnumerator FadeAudioSource(AudioSource source, float startVolume, float endVolume, float duration, bool stopAtEnd = false)
    {
        float elapsed = 0;
        // Example: fadeTime 1 with 0.25 s frames gives ratios 0.25, 0.5, 0.75 and 1, then one more
        // pass at 1.25 clamped to 1.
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
