/*
 * Audio settings page. Awake binds each volume selector and the mute toggle to a handler, and
 * every OnEnable reloads their values from the saved game settings. Each volume handler writes the
 * new level into the settings object and applies it to AudioManager straight away, so changes are
 * heard before they are saved. Volumes are whole steps from 0 to 10, built by the shared
 * SetVolumeOptionValues.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OptionsMenuAudio : OptionsSubMenu
{
    [SerializeField]
    private MenuOptionMultiSelect _masterVolume;
    [SerializeField]
    private MenuOptionMultiSelect _musicVolume;
    [SerializeField]
    private MenuOptionMultiSelect _voiceOverVolume;
    [SerializeField]
    private MenuOptionMultiSelect _sfxVolume;
    [SerializeField]
    private MenuOptionMultiSelect _videoClipVolume;
    [SerializeField]
    private MenuOptionMultiSelect _dubVolume;
    [SerializeField]
    private MenuButtonToggle _muteDuringPlayback;
    [SerializeField]
    private RectTransform _backButtonRect;

    protected override void Awake()
    {
        base.Awake();

        _muteDuringPlayback.SetHelpText("Cuando esta activado, el clip se silencia durante la reproduccion del riff.".ToUpper());
        _muteDuringPlayback.SetOnValueChanged(MuteDuringClipPlaybackChanged);

        _masterVolume.SetOnValueChanged(UpdateMasterVolume);
        _musicVolume.SetOnValueChanged(UpdateMusicVolume);
        _voiceOverVolume.SetOnValueChanged(UpdateVoiceOverVolume);
        _videoClipVolume.SetOnValueChanged(UpdateVideoClipVolume);
        _sfxVolume.SetOnValueChanged(UpdateSfxVolume);
        _dubVolume.SetOnValueChanged(UpdateDubVolume);
    }

    private void OnEnable()
    {
        // Runs each time the page is activated, so the selectors show the stored values even if
        // they were changed elsewhere.
        var gameSettings = SaveDataManager.Instance.GetGameSettings();

        SetVolumeOptionValues(_masterVolume, gameSettings.masterVolume);
        SetVolumeOptionValues(_musicVolume, gameSettings.musicVolume);
        SetVolumeOptionValues(_voiceOverVolume, gameSettings.voiceOverVolume);
        SetVolumeOptionValues(_sfxVolume, gameSettings.sfxVolume);
        SetVolumeOptionValues(_videoClipVolume, gameSettings.videoVolume);
        SetVolumeOptionValues(_dubVolume, gameSettings.riffVolume);

        _muteDuringPlayback.SetValue(gameSettings.muteDuringClipPlayback);
    }

    /// <summary>
    /// Builds eleven options, with values 0 through 10 boxed as int, and selects the one equal to
    /// currentValue. Example: currentValue 7 selects index 7, while a value outside 0..10 leaves
    /// the selection at index 0.
    /// </summary>
    public static void SetVolumeOptionValues(MenuOptionMultiSelect multiSelect, int currentValue)
    {
        var volumeOptions = new List<(object value, string text)>();
        int selected = 0;

        for (int i = 0; i <= 10; i++)
        {
            volumeOptions.Add((i, i.ToString()));

            if (i == currentValue) selected = volumeOptions.Count - 1;
        }

        multiSelect.SetOptions(volumeOptions, selected);
    }


    private void UpdateMasterVolume(object value)
    {
        // The cast relies on the option values being the boxed ints created by
        // SetVolumeOptionValues.
        int volume = (int)value;
        SaveDataManager.Instance.GetGameSettings().masterVolume = volume;
        AudioManager.Instance.SetMasterVolume(volume);
    }

    private void UpdateMusicVolume(object value)
    {
        int volume = (int)value;
        SaveDataManager.Instance.GetGameSettings().musicVolume = volume;
        AudioManager.Instance.SetMusicVolume(volume);
    }

    private void UpdateVoiceOverVolume(object value)
    {
        int volume = (int)value;
        SaveDataManager.Instance.GetGameSettings().voiceOverVolume = volume;
        AudioManager.Instance.SetVoiceOverVolume(volume);
    }

    private void UpdateSfxVolume(object value)
    {
        int volume = (int)value;
        SaveDataManager.Instance.GetGameSettings().sfxVolume = volume;
        AudioManager.Instance.SetSfxVolume(volume);
    }

    private void UpdateVideoClipVolume(object value)
    {
        int volume = (int)value;
        SaveDataManager.Instance.GetGameSettings().videoVolume = volume;
        AudioManager.Instance.SetVideoClipVolume(volume);
    }

    private void UpdateDubVolume(object value)
    {
        int volume = (int)value;
        SaveDataManager.Instance.GetGameSettings().riffVolume = volume;
        AudioManager.Instance.SetTtsVolume(volume);
        // One selector drives two settings: the same level goes to SetTtsVolume and, through
        // UpdateDubSfxVolume, to riffSfxVolume.
        UpdateDubSfxVolume(value);
    }

    private void UpdateDubSfxVolume(object value)
    {
        int volume = (int)value;
        SaveDataManager.Instance.GetGameSettings().riffSfxVolume = volume;
        AudioManager.Instance.SetRiffSfxVolume(volume);
    }

    void MuteDuringClipPlaybackChanged(bool value)
    {
        // Only stored in the settings; nothing here applies it to AudioManager.
        SaveDataManager.Instance.GetGameSettings().muteDuringClipPlayback = value;
    }
}
