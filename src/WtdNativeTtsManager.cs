/*
 * Speech made on this machine by RT-Voice's Speaker. Each clip is generated into an audio source
 * of its own without being played (the Speaker fills the source's clip and reports when it is
 * done), then handed on; the voice is the Speaker's voice for the language and gender.
 */
using System.Collections;
using System.Collections.Generic;
using Crosstales.RTVoice;
using Crosstales.RTVoice.Model;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;

public class WtdNativeTtsManager : WtdTtsEngine
{
    /// <summary>
    /// Sources whose clip the Speaker is still generating.
    /// </summary>
    private readonly HashSet<AudioSource> _generatingSources = new HashSet<AudioSource>();

    protected override void Awake()
    {
        base.Awake();
        Speaker.Instance.OnSpeakAudioGenerationComplete += SpeakAudioGenerationComplete;
        Speaker.Instance.OnErrorInfo += ErrorInfo;
    }

    private void OnDestroy()
    {
        if (Speaker.Instance != null)
        {
            Speaker.Instance.OnSpeakAudioGenerationComplete -= SpeakAudioGenerationComplete;
            Speaker.Instance.OnErrorInfo -= ErrorInfo;
        }
    }

    protected override IEnumerator Generate(string text, Gender? gender, string languageCode, AudioClipGenerated done)
    {
        string culture = GetLanguageKey(languageCode);
        Voice voice = gender.HasValue
            ? Speaker.Instance.VoiceForGender(gender.Value, culture)
            : Speaker.Instance.VoiceForCulture(culture);

        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        // Listed before asking, in case the Speaker reports at once.
        _generatingSources.Add(source);
        Speaker.Instance.Speak(text, source, voice, false);

        while (_generatingSources.Contains(source))
        {
            yield return null;
        }

        AudioClip clip = source.clip;
        Destroy(source);
        done(clip);
    }

    private void SpeakAudioGenerationComplete(Wrapper wrapper)
    {
        if (wrapper != null)
        {
            _generatingSources.Remove(wrapper.Source);
        }
    }

    /// <summary>
    /// A failed generation leaves its source without a clip.
    /// </summary>
    private void ErrorInfo(Wrapper wrapper, string info)
    {
        Debug.LogWarning("Native text-to-speech failed: " + info);
        if (wrapper != null && wrapper.Source != null && _generatingSources.Remove(wrapper.Source))
        {
            wrapper.Source.clip = null;
        }
    }
}
