/*
 * Holds the game's audio mixer and its groups, all set on the "AudioMixerManager" prefab that
 * Splash loads from the "audio-mixer" bundle. Audio sources are routed through these groups so
 * the volume settings (exposed mixer parameters) reach music, voice-over, effects, video clips,
 * text-to-speech riffs, riff effects and recorded riffer audio separately.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioMixerManager : Singleton<AudioMixerManager>
{
    [SerializeField] private AudioMixer _mixer;
    [SerializeField] private AudioMixerGroup _musicMixerGroup;
    [SerializeField] private AudioMixerGroup _voiceOverMixerGroup;
    [SerializeField] private AudioMixerGroup _sfxMixerGroup;
    [SerializeField] private AudioMixerGroup _videoClipMixerGroup;
    [SerializeField] private AudioMixerGroup _dubTtsMixerGroup;
    [SerializeField] private AudioMixerGroup _dubSfxMixerGroup;
    [SerializeField] private AudioMixerGroup _rifferAudioMixerGroup;

    public AudioMixer GetMixer()
    {
        return _mixer;
    }

    public AudioMixerGroup GetMusicMixerGroup()
    {
        return _musicMixerGroup;
    }

    public AudioMixerGroup GetVoiceOverMixerGroup()
    {
        return _voiceOverMixerGroup;
    }

    public AudioMixerGroup GetSfxMixerGroup()
    {
        return _sfxMixerGroup;
    }

    public AudioMixerGroup GetVideoClipMixerGroup()
    {
        return _videoClipMixerGroup;
    }

    public AudioMixerGroup GetDubTtsMixerGroup()
    {
        return _dubTtsMixerGroup;
    }

    public AudioMixerGroup GetDubSfxMixerGroup()
    {
        return _dubSfxMixerGroup;
    }

    public AudioMixerGroup GetRifferAudioMixerGroup()
    {
        return _rifferAudioMixerGroup;
    }
}
