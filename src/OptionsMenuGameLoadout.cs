/*
 * Game loadout page, shown as the menu root when OptionsMenu.Open asks for it. Its controls edit
 * game mode, round count, riff input and vote timers, ranked voting, hand refresh and the
 * Christmas clip filter in the saved game settings. OnEnable reads those settings, fills the
 * selectors and lays out the rows. The hand refresh row shows only in PickARiff mode and the
 * Christmas filter row only when Utils.IsChristmasTime is true; the more-options and back buttons
 * then move below whatever is visible. Value handlers write straight to the settings object and
 * refresh help text where it depends on the value.
 */
using System.Collections.Generic;
using UnityEngine;

public class OptionsMenuGameLoadout : OptionsSubMenu
{
    [SerializeField]
    private MenuButtonToggle _gameModeSelect;
    [SerializeField]
    private MenuOptionMultiSelect _roundLength;
    [SerializeField]
    private MenuOptionMultiSelect _dubInputTime;
    [SerializeField]
    private MenuOptionMultiSelect _voteTime;
    [SerializeField]
    private MenuButtonToggle _rankedVoting;
    [SerializeField]
    private MenuButtonToggle _refreshHandEachRound;
    [SerializeField]
    private MenuOptionMultiSelect _christmasClipsFilter;

    [SerializeField]
    private RectTransform _moreOptionsRect;
    [SerializeField]
    private RectTransform _backButtonRect;

    private RectTransform _christmasFilterRect;


    protected override void Awake()
    {
        // Cached once so OnEnable can reposition the filter row every time the page is shown.
        _christmasFilterRect = _christmasClipsFilter.GetComponent<RectTransform>();

        _refreshHandEachRound.SetTitleText("AUTO RIFF REFRESH");
        // On maps to PickARiff and off to EnterRiff, as both GameModeValueChanged and OnEnable
        // assume.
        _gameModeSelect.SetOnText("PICK-A-RIFF");
        _gameModeSelect.SetOffText("WRITE-A-RIFF");
        _gameModeSelect.SetOnValueChanged(GameModeValueChanged);
        _roundLength.SetOnValueChanged(RoundLengthValueChanged);
        _dubInputTime.SetOnValueChanged(EnterDubTimeValueChanged);
        _voteTime.SetOnValueChanged(VoteTimeValueChanged);

        _rankedVoting.SetOnValueChanged(RankedVotingValueChange);

        _refreshHandEachRound.SetOnValueChanged(RefreshHandEachRoundValueChanged);

        _christmasClipsFilter.SetOnValueChanged(ChristmasFilterValueChanged);
    }

    private void OnEnable()
    {
        var gameSettings = SaveDataManager.Instance.GetGameSettings();

        _gameModeSelect.SetValue(gameSettings.gameMode == GameMode.PickARiff);
        SetRoundLengthValues(gameSettings.numberOfRounds);
        SetInputTimeValues(_dubInputTime, gameSettings.enterRiffTime, RtConstants.MIN_DUB_INPUT_TIME, RtConstants.MAX_DUB_INPUT_TIME);
        SetInputTimeValues(_voteTime, gameSettings.voteTime, RtConstants.MIN_VOTE_TIME, RtConstants.MAX_VOTE_TIME);
        _rankedVoting.SetValue(gameSettings.allowRankedVoting);
        _refreshHandEachRound.SetValue(gameSettings.refreshHandEachRound);
        SetRefreshHandHelpText();

        // Layout trace: starting at -240, PickARiff moves it to -320 and Christmas time to -400,
        // putting the back button at -480. With neither, it stays at -240 and the back button sits
        // at -320.
        var anchoredPosition = -240f;       // start position when everything is on

        if (gameSettings.gameMode == GameMode.PickARiff)
        {
            _refreshHandEachRound.gameObject.SetActive(true);
            anchoredPosition -= 80;

            // The filter row sits one 80-unit step lower when the refresh row above it is showing.
            _christmasFilterRect.anchoredPosition = new Vector2(0, -280);
        }
        else
        {
            _refreshHandEachRound.gameObject.SetActive(false);
            _christmasFilterRect.anchoredPosition = new Vector2(0, -200);
        }

        if (Utils.IsChristmasTime())
        {
            _christmasClipsFilter.gameObject.SetActive(true);
            anchoredPosition -= 80;
        }
        else
        {
            _christmasClipsFilter.gameObject.SetActive(false);
        }

        _moreOptionsRect.anchoredPosition = new Vector2(0, anchoredPosition);
        _backButtonRect.anchoredPosition = new Vector2(0, anchoredPosition - 80);

        var christmasClipsFilterValues = new List<(object value, string text)>
        {
            (ChristmasClipsFilterType.On, "ON"),
            (ChristmasClipsFilterType.Only, "ONLY"),
            (ChristmasClipsFilterType.Off, "OFF")
        };
        // The enum's integer value is used as the list index, so the list must stay in the enum's
        // numeric order.
        _christmasClipsFilter.SetOptions(christmasClipsFilterValues, (int)gameSettings.chritmasFilterType);

        UpdateChristmasClipHelpText();

        _menuGroup.StoreButtons(true);
    }

    void UpdateChristmasClipHelpText()
    {
        _christmasClipsFilter.SetHelpText(SaveDataManager.Instance.GetGameSettings().chritmasFilterType.GetHelpText());
        ResetHelpText();
    }


    void SetRefreshHandHelpText()
    {
        if(SaveDataManager.Instance.GetGameSettings().refreshHandEachRound)
            _refreshHandEachRound.SetHelpText("Recibe automaticamente un nuevo conjunto de riffs en cada ronda.");
        else
            _refreshHandEachRound.SetHelpText("Conserva tus riffs no utilizados entre cada ronda con un numero limitado de refrescos.");

        _menuGroup.ResetHelpText();
    }


    void GameModeValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().gameMode = value ? GameMode.PickARiff : GameMode.EnterRiff;
    }

    private void RoundLengthValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().numberOfRounds = (int)value;
    }

    private void EnterDubTimeValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().enterRiffTime = (int)value;
    }

    private void VoteTimeValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().voteTime = (int)value;
    }

    /// <summary>
    /// The selection falls back to the first option if the stored count is outside
    /// MIN_ROUNDS..MAX_ROUNDS.
    /// </summary>
    private void SetRoundLengthValues(int currentValue)
    {
        var roundLengthValues = new List<(object value, string text)>();
        int selected = 0;

        for (int i = RtConstants.MIN_ROUNDS; i <= RtConstants.MAX_ROUNDS; i++)
        {
            roundLengthValues.Add((i, i.ToString()));

            if (currentValue == i) selected = roundLengthValues.Count - 1;
        }

        _roundLength.SetOptions(roundLengthValues, selected);
    }

    /// <summary>
    /// Values step from min by increments (15 by default) up to max. Example: min 30 and max 90
    /// give 30, 45, 60, 75, 90, and a stored 60 selects index 2. A stored value that is not on a
    /// step selects index 0.
    /// </summary>
    private void SetInputTimeValues(MenuOptionMultiSelect option, int currentValue, int min, int max, int increments = 15)
    {
        var timerValues = new List<(object value, string text)>();
        int selected = 0;

        for (int i = min; i <= max; i += increments)
        {
            timerValues.Add((i, i.ToString()));

            if (currentValue == i) selected = timerValues.Count - 1;
        }

        option.SetOptions(timerValues, selected);
    }

    void RankedVotingValueChange(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().allowRankedVoting = value;
    }

    void RefreshHandEachRoundValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().refreshHandEachRound = value;
        // The help text describes the current refresh mode, so it is rewritten after the setting
        // changes.
        SetRefreshHandHelpText();
    }

    void ChristmasFilterValueChanged(object value)
    {
        SaveDataManager.Instance.GetGameSettings().chritmasFilterType = (ChristmasClipsFilterType)value;
        UpdateChristmasClipHelpText();
    }
}
