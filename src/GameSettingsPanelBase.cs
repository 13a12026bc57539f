/*
 * Drives the audio and video settings menu. Awake binds each menu control to its handler once.
 * Every OnEnable rebuilds the option lists from the saved game settings and the current Screen
 * state, so the menu shows live values each time it opens. Volume handlers write the chosen level
 * into the settings object from SaveDataManager and apply it through AudioManager, while the
 * toggle handlers write their flag or switch the screen mode. A resolution change goes through
 * Screen.SetResolution, followed by a coroutine that has every FixAspectRatioCamera recompute once
 * the new size is in effect.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GameSettingsPanelBase : MonoBehaviour
{
    /// <summary>
    /// Inclusive width bounds: entries from Screen.resolutions narrower than 1024 or wider than
    /// 5000 pixels are not offered.
    /// </summary>
    private const int MinResolutionWidth = 1024;
    private const int MaxResolutionWidth = 5000;

    [Header("Base")]
    [SerializeField] protected MenuButtonGroup _audioVideoSettingsMenuGroup;
    [SerializeField] private MenuButtonToggle _fullscreenToggle;
    [SerializeField] private MenuOptionMultiSelect _resolutionMenuOption;    
    [SerializeField] private MenuOptionMultiSelect _masterVolume;
    [SerializeField] private MenuOptionMultiSelect _musicVolume;
    [SerializeField] private MenuOptionMultiSelect _voiceOverVolume;
    [SerializeField] private MenuOptionMultiSelect _sfxVolume;
    [SerializeField] private MenuOptionMultiSelect _videoClipVolume;
    [SerializeField] private MenuButtonToggle _showSubtitlesToggle;
    [SerializeField] private RectTransform _audioVideoBackButton;
    [SerializeField] private TMP_Text _audioVideoMenuHeader;
    [SerializeField] private MenuButtonToggle _disableAutoSleep;

    protected virtual void Awake()
    {
        _masterVolume.SetOnValueChanged(UpdateMasterVolume);
        _musicVolume.SetOnValueChanged(UpdateMusicVolume);
        _voiceOverVolume.SetOnValueChanged(UpdateVoiceOverVolume);
        _videoClipVolume.SetOnValueChanged(UpdateVideoClipVolume);
        _sfxVolume.SetOnValueChanged(UpdateSfxVolume);

        _fullscreenToggle.SetOnValueChanged(FullScreenValueChanged);
        _disableAutoSleep.SetOnValueChanged(DisableAutoSleepValueChanged);
        _showSubtitlesToggle.SetOnValueChanged(ShowSubitlesValueChanged);
        
        // Resolution is applied both on confirm and when focus leaves the option, so scrolling to
        // a value and moving away still changes the screen. UpdateResolution returns early when
        // the value already matches the current resolution, so the second call does nothing.
        _resolutionMenuOption.SetOnMenuConfirmed(UpdateResolution);
        _resolutionMenuOption.SetOnDeselected(UpdateResolution);

        // The auto-sleep toggle is hidden here, yet its handler stays bound and OnEnable still
        // sets its value.
        _disableAutoSleep.gameObject.SetActive(false);
    }

    protected virtual void OnEnable()
    {
        // Reads the settings before the lists are rebuilt; the resolution list and the fullscreen
        // toggle come from Screen rather than from saved data.
        var settings = SaveDataManager.Instance.GetGameSettings();

        SetResolutionValues();
        SetVolumeValues(settings);

        _showSubtitlesToggle.SetValue(settings.showAllSubtitles);
        _fullscreenToggle.SetValue(Screen.fullScreen);
        _disableAutoSleep.SetValue(settings.allowSleepDisable);
    }

    private void SetVolumeValues(SaveDataGameSettings settings)
    {
        SetVolumeOptionValues(_masterVolume, settings.masterVolume);
        SetVolumeOptionValues(_musicVolume, settings.musicVolume);
        SetVolumeOptionValues(_voiceOverVolume, settings.voiceOverVolume);
        SetVolumeOptionValues(_sfxVolume, settings.sfxVolume);
        SetVolumeOptionValues(_videoClipVolume, settings.videoVolume);
    }

    /// <summary>
    /// Builds 11 options, 0 through 10, each carrying its int boxed as the value that the
    /// Update*Volume handlers cast back. The saved level picks the selected entry: 7 selects index
    /// 7, and a value outside 0–10 matches nothing and leaves index 0.
    /// </summary>
    private void SetVolumeOptionValues(MenuOptionMultiSelect multiSelect, int currentValue)
    {
        var values = new List<(object, string)>();
        var selectedIndex = 0;

        for (var i = 0; i <= 10; i++)
        {
            values.Add((i, i.ToString()));

            if (i == currentValue)
            {
                selectedIndex = values.Count - 1;
            }
        }

        multiSelect.SetOptions(values, selectedIndex);
    }

    private void SetResolutionValues()
    {
        var values = new List<(object, string)>();
        var added = new HashSet<string>();
        var selectedIndex = 0;

        var resolutions = Screen.resolutions;

        for (var i = 0; i < resolutions.Length; i++)
        {
            var display = resolutions[i].GetDisplay();

            // Entries are deduplicated by display string, keeping the first, and sizes outside the
            // width bounds are dropped. If the current resolution was dropped, the selection stays
            // at the first entry.
            if (added.Contains(display) || resolutions[i].width < MinResolutionWidth || resolutions[i].width > MaxResolutionWidth) continue;

            added.Add(display);
            values.Add((resolutions[i], display));

            if (resolutions[i].IsCurrentResolution())
            {
                selectedIndex = values.Count - 1;
            }
        }

        _resolutionMenuOption.SetOptions(values, selectedIndex);
    }
    
    private void DisableAutoSleepValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().allowSleepDisable = value;
    }
    
    /// <summary>
    /// Keeps the current window size and changes only the fullscreen flag.
    /// </summary>
    private void FullScreenValueChanged(bool value)
    {
        Screen.SetResolution(Screen.width, Screen.height, value);
    }

    private void UpdateResolution(object value)
    {
        // The cast holds because SetResolutionValues stored Resolution structs as the option
        // values.
        var resolution = (Resolution)value;

        if (resolution.IsCurrentResolution()) return;
        
        Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
        StartCoroutine(ResetAspectRatios());
    }

    /// <summary>
    /// Casts back the boxed int from SetVolumeOptionValues, stores it in the shared settings object
    /// and applies it to the audio at once.
    /// </summary>
    private void UpdateMasterVolume(object value)
    {
        var volume = (int)value;
        
        SaveDataManager.Instance.GetGameSettings().masterVolume = volume;
        AudioManager.Instance.SetMasterVolume(volume);
    }

    private void UpdateMusicVolume(object value)
    {
        var volume = (int)value;
        
        SaveDataManager.Instance.GetGameSettings().musicVolume = volume;
        AudioManager.Instance.SetMusicVolume(volume);
    }

    private void UpdateVoiceOverVolume(object value)
    {
        var volume = (int)value;
        
        SaveDataManager.Instance.GetGameSettings().voiceOverVolume = volume;
        AudioManager.Instance.SetVoiceOverVolume(volume);
    }

    private void UpdateSfxVolume(object value)
    {
        var volume = (int)value;
        
        SaveDataManager.Instance.GetGameSettings().sfxVolume = volume;
        AudioManager.Instance.SetSfxVolume(volume);
    }

    private void UpdateVideoClipVolume(object value)
    {
        var volume = (int)value;
        
        SaveDataManager.Instance.GetGameSettings().videoVolume = volume;
        AudioManager.Instance.SetVideoClipVolume(volume);
    }

    private void ShowSubitlesValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().showAllSubtitles = value;
    }

    /// <summary>
    /// Waits two frames because Screen.SetResolution does not take effect immediately, so the
    /// cameras recompute against the new screen size. FindObjectsOfType returns only active
    /// objects.
    /// </summary>
    private IEnumerator ResetAspectRatios()
    {
        yield return null;
        yield return null;

        foreach (var fixAspectRatio in FindObjectsOfType<FixAspectRatioCamera>())
        {
            fixAspectRatio.ResetAspectRatio();
        }
    }
}
