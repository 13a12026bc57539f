/*
 * Lazily created singleton that wraps one Rewired player. It gives static checks for menu confirm
 * and back and for any button on that player's controllers.
 */
using UnityEngine;
using Rewired;

public class InputDeviceManager
{
    #region Singleton
    private static InputDeviceManager _instance;

    public static InputDeviceManager Instance
    {
        get { return _instance ?? (_instance = new InputDeviceManager()); } 
    }

    private InputDeviceManager()
    {
        _instance = this;
        ResetInputDevice();
    }

    #endregion

    private Player _inputDevice;

    public void ResetInputDevice(int playerId = 0)
    {
        // Rewired player IDs start at 0; a different ID changes which player all the static
        // queries read.
        _inputDevice = ReInput.players.GetPlayer(playerId);
    }

    private static bool _switchDefaultMenuConfirmAndBack = false;

    public static bool MenuBackDown()
    {
        // Inside this class, Input is the Rewired player property below, not UnityEngine.Input, so
        // this reads a Rewired action id.
        return Input.GetButtonDown(GetMenuBackAction());
    }

    public static bool MenuConfirmDown()
    {
        return Input.GetButtonDown(GetMenuConfirmAction());
    }

    public static Player Input { get { return Instance._inputDevice; } }
    
    static int GetMenuConfirmAction()
    {
        // When the switch flag is set, confirm and back swap actions; it is false as declared.
        return _switchDefaultMenuConfirmAndBack ? RewiredConsts.Action.MenuBack : RewiredConsts.Action.MenuConfirm;
    }
    static int GetMenuBackAction()
    {
        return _switchDefaultMenuConfirmAndBack ? RewiredConsts.Action.MenuConfirm : RewiredConsts.Action.MenuBack;
    }

    public static bool GetAnyButton()
    {
        // True if any controller assigned to this player has a button held.
        foreach (var controller in Input.controllers.Controllers)
        {
            if (controller.GetAnyButton())
                return true;
        }

        return false;
    }
    
    public static bool GetAnyButtonDown()
    {
        foreach (var controller in Input.controllers.Controllers)
        {
            if (controller.GetAnyButtonDown())
                return true;
        }

        return false;
    }
}
