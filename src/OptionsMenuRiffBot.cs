/*
 * Binds the RiffBot options page's controls to the saved game settings. Awake loads the two help
 * texts and wires each control's change handler, OnEnable copies the current settings into the
 * controls, and each handler writes its value straight back into the settings object. Both help
 * refresh methods re-read the settings rather than the controls, so they must run after the write.
 */
using System.Collections.Generic;
using UnityEngine;

public class OptionsMenuRiffBot : OptionsSubMenu
{
    [SerializeField]
    private MenuButtonToggle _riffBot;

    [SerializeField]
    private MenuButtonToggle _riffForMeTts;

    [SerializeField]
    private MenuOptionMultiSelect _writeARiffIQ;

    [SerializeField]
    private MenuOptionMultiSelect _pickARiffIQ;

    private string _riffBotOnHelpText;
    private string _riffBotOffHelpText;

    protected override void Awake()
    {
        base.Awake();

        // Both texts are loaded once here; UpdateRiffBotHelpText only chooses between them.
        _riffBotOnHelpText = Utils.GetHelpTextFromFile("riff-bot");
        _riffBotOffHelpText = Utils.GetHelpTextFromFile("riff-bot-2-player");

        _riffBot.SetOnValueChanged(RiffBotValueChange);
        _riffForMeTts.SetOnValueChanged(RiffForMeTtsChanged);
        _riffForMeTts.SetOnText("TTS");
        _riffForMeTts.SetOffText("VO");

        _writeARiffIQ.SetOnValueChanged(UpdateWriteARiffIq);
        _pickARiffIQ.SetOnValueChanged(UpdatePickARiffIq);
    }

    private void OnEnable()
    {
        var settings = SaveDataManager.Instance.GetGameSettings();

        _riffForMeTts.SetValue(settings.riffForMeTts);
        _riffBot.SetValue(settings.includeRiffBotPlayer);
        SetRiffBotIqOption(_writeARiffIQ, settings.writeARiffIq);
        SetRiffBotIqOption(_pickARiffIQ, settings.pickARiffIq);

        UpdateRiffBotHelpText();
        UpdateRiffIqHelpText();
    }

    private void UpdateRiffIqHelpText()
    {
        var settings = SaveDataManager.Instance.GetGameSettings();
        _writeARiffIQ.SetHelpText(settings.writeARiffIq.GetHelpText());
        _pickARiffIQ.SetHelpText(settings.pickARiffIq.GetHelpText());

        ResetHelpText();
    }

    public static void SetRiffBotIqOption(MenuOptionMultiSelect multiSelect, RiffBotIq currentValue)
    {
        // Values are boxed as object, and the IQ handlers below cast them back to RiffBotIq.
        var options = new List<(object Value, string Display)>
        {
            (RiffBotIq.Low, "BAJ"),
            (RiffBotIq.Med, "MED"),
            (RiffBotIq.Hi, "ALT")
        };

        // The enum's integer value is used as the selected index, so the list order must follow
        // the enum's numbering from zero: Med selects the second entry only if it converts to 1.
        multiSelect.SetOptions(options, (int)currentValue);
    }

    private void UpdateWriteARiffIq(object value)
    {
        SaveDataManager.Instance.GetGameSettings().writeARiffIq = (RiffBotIq)value;
        // Both IQ help texts are refreshed even though only one of them changed.
        UpdateRiffIqHelpText();
    }

    private void UpdatePickARiffIq(object value)
    {
        SaveDataManager.Instance.GetGameSettings().pickARiffIq = (RiffBotIq)value;
        UpdateRiffIqHelpText();
    }

    private void RiffBotValueChange(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().includeRiffBotPlayer = value;
        UpdateRiffBotHelpText();
    }

    private void UpdateRiffBotHelpText()
    {
        // On uses the text loaded from the first file, off the text from the second.
        if (SaveDataManager.Instance.GetGameSettings().includeRiffBotPlayer)
        {
            _riffBot.SetHelpText(_riffBotOnHelpText);
        }
        else
        {
            _riffBot.SetHelpText(_riffBotOffHelpText);
        }

        ResetHelpText();
    }

    private void RiffForMeTtsChanged(bool value)
    {
        // No help text depends on this toggle, so nothing is refreshed.
        SaveDataManager.Instance.GetGameSettings().riffForMeTts = value;
    }
}
