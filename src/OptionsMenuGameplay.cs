/*
 * Gameplay settings page. Awake sets labels and binds every control to a handler, and OnEnable
 * loads the current values from the saved game settings each time the page is shown. Handlers
 * write to the settings object without saving; OptionsMenu saves when the page is left. The
 * profanity and Christmas filter selectors take their help text from the selected enum value and
 * refresh it after each change. This Christmas filter edits the same setting as the one on the
 * loadout page.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class OptionsMenuGameplay : OptionsSubMenu
{
    [SerializeField]
    private MenuOptionMultiSelect _badWordFilterToggle;
    [SerializeField]
    private MenuButtonToggle _repeatClip;
    [SerializeField]
    private MenuButtonToggle _delayBetweenPlayback;
    [SerializeField]
    private MenuButtonToggle _progressiveScoring;
    [SerializeField]
    private MenuButtonToggle _allowRiffForMe;

    [SerializeField]
    private MenuOptionMultiSelect _christmasClipsFilter;

    private MenuButtonGroup _menuButtonGroup;

    protected override void Awake()
    {
        base.Awake();

        _allowRiffForMe.SetTitleText("RIFF FOR ME");
        _allowRiffForMe.SetHelpText("En el modo Write-A-Riff, permite a los jugadores enviar un riff preescrito.");
        _allowRiffForMe.SetOnValueChanged(RiffForMeValueChange);

        _badWordFilterToggle.SetOnValueChanged(BadWordFilterValueChanged);
        _repeatClip.SetOnValueChanged(RepeatClipValueChange);
        _delayBetweenPlayback.SetOnValueChanged(DelayBetweenDubsValueChange);
        _progressiveScoring.SetOnValueChanged(ProgressiveScoringValueChange);
        _christmasClipsFilter.SetOnValueChanged(ChristmasFilterValueChanged);

        _repeatClip.SetOnText("2x");
        _delayBetweenPlayback.SetOnText("2s");

        StoreButtonMenuGroup();

    }

    /// <summary>
    /// Searches the children only when no group is cached yet.
    /// </summary>
    void StoreButtonMenuGroup()
    {
        if (_menuButtonGroup == null)
            _menuButtonGroup = GetComponentInChildren<MenuButtonGroup>();
    }

    private void OnEnable()
    {
        var gameSettings = SaveDataManager.Instance.GetGameSettings();
        
        _delayBetweenPlayback.SetValue(gameSettings.delayBetweenRiffs);
        _repeatClip.SetValue(gameSettings.repeatClip);
        _progressiveScoring.SetValue(gameSettings.progressiveScoring);
        _allowRiffForMe.SetValue(gameSettings.allowRiffForMe);

        var badWordValues = new List<(object value, string text)>
        {
            (ProfanityFilterType.None, "NADA"),
            (ProfanityFilterType.Moderate, "ALGO"),
            (ProfanityFilterType.Strict, "TODO")
        };
        // The enum value doubles as the list index, so the list order has to follow the enum's
        // numeric order. The Christmas filter below relies on the same rule.
        _badWordFilterToggle.SetOptions(badWordValues, (int)gameSettings.profanityFilterType);

        UpdateBadWordFilterHelpText();

        var christmasClipsFilterValues = new List<(object value, string text)>
        {
            (ChristmasClipsFilterType.On, "SI"),
            (ChristmasClipsFilterType.Only, "SOLO"),
            (ChristmasClipsFilterType.Off, "NO")
        };
        _christmasClipsFilter.SetOptions(christmasClipsFilterValues, (int)gameSettings.chritmasFilterType);

        UpdateChristmasClipHelpText();
    }

    void UpdateBadWordFilterHelpText()
    {
        _badWordFilterToggle.SetHelpText(SaveDataManager.Instance.GetGameSettings().profanityFilterType.GetHelpText());
        ResetHelpText();
    }

    void UpdateChristmasClipHelpText()
    {
        _christmasClipsFilter.SetHelpText(SaveDataManager.Instance.GetGameSettings().chritmasFilterType.GetHelpText());
        ResetHelpText();
    }


    void BadWordFilterValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().profanityFilterType = (ProfanityFilterType)value;
        // The help text is tied to the selected filter level, so it is updated after the setting
        // changes.
        UpdateBadWordFilterHelpText();
    }

    void ChristmasFilterValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().chritmasFilterType = (ChristmasClipsFilterType)value;
        UpdateChristmasClipHelpText();
    }

    void RepeatClipValueChange(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().repeatClip = value;
    }

    void DelayBetweenDubsValueChange(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().delayBetweenRiffs = value;
    }

    void RiffForMeValueChange(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().allowRiffForMe = value;
    }

    void ProgressiveScoringValueChange(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().progressiveScoring = value;
    }
}
