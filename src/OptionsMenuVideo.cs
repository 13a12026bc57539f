/*
 * Binds the video options page to Unity's Screen API and the saved subtitle settings. OnEnable
 * rebuilds the resolution list from Screen.resolutions each time the page opens. A chosen
 * resolution is applied when the option is confirmed or deselected, and two frames later every
 * active FixAspectRatioCamera is reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OptionsMenuVideo : OptionsSubMenu
{
    [SerializeField]
    private MenuButtonToggle _fullscreenToggle;

    [SerializeField]
    private MenuButtonToggle _showSubtitlesToggle;

    [SerializeField]
    private MenuButtonToggle _showDubSubtitlesToggle;

    [SerializeField]
    private MenuOptionMultiSelect _resolutionMenuOption;

    [SerializeField]
    private RectTransform _backButtonRect;

    protected override void Awake()
    {
        base.Awake();

        OptionsMenu.UpdateVideoOptionsHeading(_header, true);
        _fullscreenToggle.SetOnValueChanged(FullScreenValueChanged);
        _showSubtitlesToggle.SetOnValueChanged(ShowSubitlesValueChanged);
        _showDubSubtitlesToggle.SetOnValueChanged(ShowDubSubitlesValueChanged);
        _resolutionMenuOption.SetOnMenuConfirmed(UpdateResolution);
        // Both confirming and leaving the option apply it; UpdateResolution returns early for a
        // value already in use, so repeated calls do nothing.
        _resolutionMenuOption.SetOnDeselected(UpdateResolution);
    }

    private void OnEnable()
    {
        var settings = SaveDataManager.Instance.GetGameSettings();
        SetResolutionValues();
        _showSubtitlesToggle.SetValue(settings.showAllSubtitles);
        _showDubSubtitlesToggle.SetValue(settings.showRiffSubtitles);
        _fullscreenToggle.SetValue(Screen.fullScreen);
    }

    private void SetResolutionValues()
    {
        var optionList = new List<(object Value, string Display)>();

        var uniqueDisplays = new HashSet<string>();
        int currentIndex = 0;
        var resolutions = Screen.resolutions;
        for (int i = 0; i < resolutions.Length; i++)
        {
            var res = resolutions[i];
            var display = res.GetDisplay();

            // Drops repeated display strings, keeping the first one, and widths outside 1024 to
            // 5000: 800x600 and 5120x2880 are skipped, 1024x768 is kept.
            if (uniqueDisplays.Contains(display) || res.width < 1024 || res.width > 5000)
                continue;

            uniqueDisplays.Add(display);
            optionList.Add((resolutions[i], display));

            if (res.IsCurrentResolution())
                currentIndex = optionList.Count - 1;
        }

        _resolutionMenuOption.SetOptions(optionList, currentIndex);
    }

    private void FullScreenValueChanged(bool value)
    {
        // Keeps the current size and changes only the fullscreen flag.
        Screen.SetResolution(Screen.width, Screen.height, value);
    }

    private void UpdateResolution(object value)
    {
        // The options were built from Resolution structs, so the boxed value unboxes directly.
        Resolution res = (Resolution)value;

        if (res.IsCurrentResolution())
            return;

        Screen.SetResolution(res.width, res.height, Screen.fullScreen);
        StartCoroutine(ResetAspectRatios());
    }

    private void ShowSubitlesValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().showAllSubtitles = value;
    }

    private void ShowDubSubitlesValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().showRiffSubtitles = value;
    }

    private IEnumerator ResetAspectRatios()
    {
        //the resolution changing on the next couple of frames
        yield return null;
        yield return null;

        // FindObjectsOfType returns only active objects, so cameras that are inactive at this
        // moment are not reset.
        foreach (var fixCamera in FindObjectsOfType<FixAspectRatioCamera>())
        {
            fixCamera.ResetAspectRatio();
        }
    }
}
