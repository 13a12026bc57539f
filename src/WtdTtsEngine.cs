/*
 * What the two speech engines behind WtdTtsManager share: an engine only has to make a clip for
 * a text (Generate). Speaking plays that clip on the engine's own audio source through the riff
 * text-to-speech mixer group, and SilenceAll stops it and drops speech still being made. Each
 * clip made also teaches the engine how much silence its clips end with in that language, which
 * GetTtsEndOfClipCutOffTime reports so playback can stop at the end of the words.
 */
using System.Collections;
using System.Collections.Generic;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;

public abstract class WtdTtsEngine : MonoBehaviour
{
    private class SpeakRequest
    {
        public AudioClip clip;
    }

    private AudioSource _speakingSource;
    private readonly HashSet<SpeakRequest> _speakRequests = new HashSet<SpeakRequest>();
    private readonly Dictionary<string, float> _cutOffTimes = new Dictionary<string, float>();

    /// <summary>
    /// Makes the clip for the text and hands it to done, or null when it could not be made.
    /// </summary>
    protected abstract IEnumerator Generate(string text, Gender? gender, string languageCode, AudioClipGenerated done);

    protected virtual void Awake()
    {
        _speakingSource = gameObject.AddComponent<AudioSource>();
        _speakingSource.playOnAwake = false;
    }

    public bool IsSpeaking()
    {
        return _speakRequests.Count > 0 || _speakingSource.isPlaying;
    }

    public void SilenceAll()
    {
        _speakRequests.Clear();
        _speakingSource.Stop();
    }

    public void Speak(string text, Gender? gender = null, string languageCode = null)
    {
        StartCoroutine(SpeakAndWait(text, gender, languageCode));
    }

    /// <summary>
    /// Ends once the speech has played, was silenced, or could not be made. The clip is made by a
    /// coroutine of this engine, so it is played even if the caller stops waiting.
    /// </summary>
    public IEnumerator SpeakAndWait(string text, Gender? gender = null, string languageCode = null)
    {
        SpeakRequest request = new SpeakRequest();
        _speakRequests.Add(request);
        StartCoroutine(GenerateAndMeasure(text, gender, languageCode, clip => PlaySpeech(request, clip)));

        while (_speakRequests.Contains(request))
        {
            yield return null;
        }

        while (request.clip != null && _speakingSource.clip == request.clip && _speakingSource.isPlaying)
        {
            yield return null;
        }
    }

    public void GenerateAudioClip(string text, Gender? gender, AudioClipGenerated callback, string languageCode = null)
    {
        StartCoroutine(GenerateAndMeasure(text, gender, languageCode, callback));
    }

    /// <summary>
    /// Null until a clip in that language has been made.
    /// </summary>
    public float? GetTtsEndOfClipCutOffTime(string languageCode)
    {
        float cutOffTime;
        if (_cutOffTimes.TryGetValue(GetLanguageKey(languageCode), out cutOffTime))
        {
            return cutOffTime;
        }
        return null;
    }

    private IEnumerator GenerateAndMeasure(string text, Gender? gender, string languageCode, AudioClipGenerated done)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            done(null);
            yield break;
        }

        yield return Generate(text, gender, languageCode, clip =>
        {
            if (clip != null)
            {
                StoreCutOffTime(languageCode, clip);
            }
            done(clip);
        });
    }

    /// <summary>
    /// Keeps the shortest ending silence seen for the language, so no clip loses words; a clip
    /// that is silent throughout tells nothing.
    /// </summary>
    private void StoreCutOffTime(string languageCode, AudioClip clip)
    {
        float silence = AudioUtil.GetTrailingSilenceLength(clip);
        if (silence >= clip.length)
        {
            return;
        }

        string key = GetLanguageKey(languageCode);
        float current;
        if (!_cutOffTimes.TryGetValue(key, out current) || silence < current)
        {
            _cutOffTimes[key] = silence;
        }
    }

    private void PlaySpeech(SpeakRequest request, AudioClip clip)
    {
        // A request no longer listed was silenced while its clip was being made.
        if (!_speakRequests.Remove(request))
        {
            if (clip != null)
            {
                Destroy(clip);
            }
            return;
        }

        if (clip == null)
        {
            return;
        }

        if (_speakingSource.clip != null)
        {
            _speakingSource.Stop();
            Destroy(_speakingSource.clip);
        }

        AudioMixerManager mixerManager = Singleton<AudioMixerManager>.Instance;
        if (mixerManager != null)
        {
            _speakingSource.outputAudioMixerGroup = mixerManager.GetDubTtsMixerGroup();
        }

        request.clip = clip;
        _speakingSource.clip = clip;
        _speakingSource.Play();
    }

    protected static string GetLanguageKey(string languageCode)
    {
        return string.IsNullOrWhiteSpace(languageCode) ? WtdTtsManager.GetDefaultLanguage() : languageCode;
    }
}
