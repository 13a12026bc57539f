/*
 * Sets up the top-level options page. When it is flagged as the pause menu, it greys out and
 * disables the game, streaming and RiffBot settings buttons, then rebuilds the group's button list
 * and resets the selection.
 */
using UnityEngine;

public class OptionsMenuTopLevel : OptionsSubMenu
{
    [SerializeField]
    private Color _disabledColor;

    [SerializeField]
    private bool _isPauseMenu;

    [SerializeField]
    private MenuButton _gameSettingsButton;

    [SerializeField]
    private MenuButton _rffbotSettingsButton;

    [SerializeField]
    private MenuButton _streamingSettingsButton;

    [SerializeField]
    private RectTransform _voiceButtonRect;

    [SerializeField]
    private RectTransform _backButtonRect;

    protected override void Awake()
    {
        base.Awake();

        if (_isPauseMenu)
        {
            _gameSettingsButton.SetColors(_disabledColor, _disabledColor);
            _streamingSettingsButton.SetColors(_disabledColor, _disabledColor);
            _rffbotSettingsButton.SetColors(_disabledColor, _disabledColor);

            _gameSettingsButton.SetDisabled(true);
            _streamingSettingsButton.SetDisabled(true);
            _rffbotSettingsButton.SetDisabled(true);

            _gameSettingsButton.UpdateDisplay(false);
            _streamingSettingsButton.UpdateDisplay(false);

            // Buttons are re-stored after being disabled, then the selection is reset to the first
            // entry.
            _menuGroup.StoreButtons(true);
            _menuGroup.UpdateSelected(0);
        }
    }

    public bool IsPauseMenu()
    {
        return _isPauseMenu;
    }

    public void SetVoiceChatSelected()
    {
        // Selection is by position, so the voice button must stay second to last in the group's
        // order.
        _menuGroup.SetSecondToLastButtonSelected();
    }
}
