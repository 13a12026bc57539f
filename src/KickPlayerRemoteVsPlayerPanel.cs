/*
 * Routes the choice between kicking a player and kicking a remote viewer to the
 * LocalPlayWebPauseGame singleton, and exposes the child MenuButtonGroup.
 */
using UnityEngine;

public class KickPlayerRemoteVsPlayerPanel : MonoBehaviour
{

    private bool _initialized;
    private int _selectedIndex;
    private MenuButtonGroup _menuButtonGroup;

    private void Awake()
    {
        Initialize();
    }

    private void Initialize()
    {
        if (_initialized)
        {
            return;
        }

        _initialized = true;
        _menuButtonGroup = GetComponentInChildren<MenuButtonGroup>();
    }

    public void ShowPlayerKickPanel()
    {
        LocalPlayWebPauseGame.Instance.OpenKickPlayerMenu();
    }

    public void ShowRemoteClientKickPanel()
    {
        LocalPlayWebPauseGame.Instance.OpenKickRemoteViewerMenu();
    }

    public void BackSelected()
    {
        LocalPlayWebPauseGame.Instance.CloseKickPlayerVsRemotePanel();
    }

    /// <summary>
    /// Calls Initialize itself so the group is found even when requested before Awake has run, for
    /// instance while this object is still inactive.
    /// </summary>
    public MenuButtonGroup GetMenuButtonGroup()
    {
        Initialize();

        return _menuButtonGroup;
    }
}
