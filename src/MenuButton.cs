/*
 * Activating the button refreshes its components. If the button is disabled it plays an error
 * sound; otherwise it fires the button's click handlers.
 */
using UnityEngine;

public class MenuButton : MenuOption
{
    public override void Selected()
    {
        StoreComponents();
        if (_disabled)
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuError, 1);
            return;
        }
        _button.onClick.Invoke();
    }
}
