/*
 * A toggle whose help text follows its value, read from one file for on and one for off. It asks
 * its group to redisplay help whenever the value is set.
 */
using UnityEngine;

public class MenuButtonToggleHelpText : MenuButtonToggle
{
    [SerializeField] private string _enabledHelpFile;
    [SerializeField] private string _disabledHelpFile;

    private string _enabledHelpText;
    private string _disabledHelpText;

    /// <summary>
    /// Replaces the base loader, so the single help file field is not read here. Both texts load
    /// once.
    /// </summary>
    protected override void StoreHelpText()
    {
        if (_enabledHelpText != null)
        {
            return;
        }
        _enabledHelpText = Utils.GetHelpTextFromFile(_enabledHelpFile);
        _disabledHelpText = Utils.GetHelpTextFromFile(_disabledHelpFile);
    }

    public override string GetHelpText()
    {
        StoreHelpText();
        return GetValue() ? _enabledHelpText : _disabledHelpText;
    }

    public override void SetValue(bool value)
    {
        base.SetValue(value);
        if (_buttonGroup != null)
        {
            _buttonGroup.ResetHelpText();
        }
    }
}
