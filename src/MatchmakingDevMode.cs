/*
 * Watches for a hidden button sequence entered while one of two button pairs is held. When the
 * sequence completes, it turns on the global matchmaking dev-mode flag, plays a sound and shows an
 * alert.
 */
using UnityEngine;

public class MatchmakingDevMode : MonoBehaviour
{
    private readonly int[] _codeInput = new int[] { 2, 2, 3, 3, 4, 5, 4, 5 };
    private int _codeIndex;

    private MenuButtonGroup _menuButtonGroup;

    private void Start()
    {
        _menuButtonGroup = GetComponent<MenuButtonGroup>();
    }

    private void Update()
    {
        if (MatchMakingManager.MATCHMAKING_DEV_MODE)
            return;

        // Holding either pair arms the sequence. Releasing both resets progress to the start.
        var left = InputDeviceManager.Input.GetButton(13) && InputDeviceManager.Input.GetButton(15);
        var right = InputDeviceManager.Input.GetButton(16) && InputDeviceManager.Input.GetButton(14);

        if (!left && !right)
        {
            _codeIndex = 0;
            return;
        }

        // Any wrong press restarts the sequence. Example: after 2, 2, 3 a press of 5, when 3 is
        // expected, falls to the else branch and sets the index to 0.
        if (InputDeviceManager.Input.GetButtonDown(_codeInput[_codeIndex]))
        {
            _codeIndex++;
            // The eighth correct press brings the index to the array length. EnableDevMode then
            // disables this component, so Update never indexes past the end.
            if (_codeIndex >= _codeInput.Length)
                EnableDevMode();
        }
        else if (InputDeviceManager.GetAnyButtonDown())
        {
            _codeIndex = 0;
        }
    }

    private void EnableDevMode()
    {
        var clip = AudioManager.Instance.GetPlayerActivityClips()[5];
        AudioManager.Instance.PlayAudioClip(clip);

        MatchMakingManager.MATCHMAKING_DEV_MODE = true;
        enabled = false;

        // The menu group stays disabled while the alert is open, so menu input cannot act
        // underneath it. OnAlertClosed turns the group back on and removes this component.
        if (_menuButtonGroup != null)
            _menuButtonGroup.enabled = false;

        AlertUi.Instance.Open(AlertUi.AlertType.MatcMakingDevModeActivated, OnAlertClosed);
    }

    private void OnAlertClosed()
    {
        if (_menuButtonGroup != null)
            _menuButtonGroup.enabled = true;

        Destroy(this);
    }
}
