/*
 * Drives the room-code entry screen. Open clears the code, selects the first menu entry and stores
 * the return callback. Edits are normalised to uppercase letters. JoinGame hands a request to
 * LocalPlayWebMenu and hides this screen. The back action and ExitMenu both play a sound and run
 * the stored callback.
 */
using TMPro;
using UnityEngine;

public class JoinGameUi : MonoBehaviour
{
    public delegate void JoinGameReturnToMenu();

    private JoinGameReturnToMenu _onReturnToMenu;

    [SerializeField]
    private MenuButtonGroup _menuGroup;

    [SerializeField]
    private TMP_InputField _roomCodeInput;

    [SerializeField]
    private TMP_Text _infoText;

    [SerializeField]
    private TMP_Text _trophyNoteText;

    private void Awake()
    {
        _trophyNoteText.gameObject.SetActive(false);
    }

    public void Update()
    {
        if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.MenuBack))
        {
            ExitMenu();
        }
    }

    /// <summary>
    /// The callback is stored after the reset; if Open was never called, ExitMenu only plays the
    /// sound.
    /// </summary>
    public void Open(JoinGameReturnToMenu onReturnToMenu)
    {
        _roomCodeInput.text = "";
        _menuGroup.UpdateSelected(0);
        _onReturnToMenu = onReturnToMenu;
    }

    public void ExitMenu()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1);
        _onReturnToMenu?.Invoke();
    }

    public void OnRoomCodeValueChanged()
    {
        var text = _roomCodeInput.text;
        // Strips every non-letter, so "ab-12c" becomes "abc" and then "ABC".
        text = System.Text.RegularExpressions.Regex.Replace(text, "[^a-zA-Z]", string.Empty);

        text = text.ToUpper();

        _roomCodeInput.text = text;
    }

    public void JoinGame()
    {
        JoinGameRequest joinGameRequest;
        // A blank code sends the same boolean request that LivingRoomUi's find-game path sends;
        // otherwise the trimmed code is sent.
        if (string.IsNullOrWhiteSpace(_roomCodeInput.text))
        {
            joinGameRequest = new JoinGameRequest(true);
        }
        else
        {
            joinGameRequest = new JoinGameRequest(_roomCodeInput.text.Trim());
        }
        Singleton<LocalPlayWebMenu>.Instance.JoinGameAsClient(joinGameRequest, true);
        gameObject.SetActive(false);
    }
}
