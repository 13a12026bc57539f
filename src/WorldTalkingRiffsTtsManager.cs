/*
 * Describes a clip's time span and speaker gender, and declares the text-to-speech service: speak
 * at once or as a waitable coroutine, silence, generate clips and query per-language cut-off
 * times.
 */
using System.Collections;
using Crosstales.RTVoice;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;
using UnityEngine.Networking;

public struct ClipInfo {
    public float startTime;
    /// <summary>
    /// Nullable, so a clip may have no end time.
    /// </summary>
    public float? endTime;
    public Gender gender;
}

public interface IWtdTtsManager {
    IEnumerator SpeakAndWait(string text, Gender? gender = null, string languageCode = null);
    void Speak(string text, Gender? gender = null, string languageCode = null);
    void SilenceAll();
    bool IsSpeaking();
    void GenerateAudioClip(string text, Gender? gender, AudioClipGenerated callback, string languageCode = null);
    float? GetTtsEndOfClipCutOffTime(string languageCode);
    void SetSampleRate(double sampleRate);
}
