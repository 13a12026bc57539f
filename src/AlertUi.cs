/*
 * Shows one modal alert at a time. Open picks the header, body and button text from the alert
 * type, blocks the main menu and pause controls, and asks the phone to animate in. When the phone
 * finishes, its callback OnAlertOpen allows input. Confirm, Yes, No, or the back key in Update
 * runs the stored callback and calls Close. Close either restores everything at once or plays the
 * phone close and overlay fade first. Every entry point checks the shared fields _isOpen,
 * _canConfirm and _currentAlertType.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AlertUi : MonoBehaviour
{
    /// <summary>
    /// Each value selects header and body text. A few values also choose the button label, the
    /// yes/no buttons or a game pause. None marks the state after an animated close.
    /// </summary>
    public enum AlertType
    {
        None,
        Disconnected,
        CouldNotConnect,
        SwitchAccountProblem,
        SwitchTokenError,
        ProfileSignedOut,
        ControllerPairingChanged,
        MaxStreamingUsersKicked,
        StreamingUsersNotAllowed,
        RemoteHostDisconnected,
        RoomNotFound,
        RoomFull,
        QuitGameViaInvite,
        ConsoleHostNoOnlineMembership,
        ConsoleHostNoNintendoSwitchOnline,
        WaitingForSessionConnectionBeforeInvite,
        FailedToJoinSession,
        HostVersionTooOld,
        ClientVersionTooOld,
        CrossPlayBlockedByHost,
        CrossPlayBlockedByLocalSettings,
        RemoteWriteARiffBlockedByHost,
        FailedToJoinGameInvite,
        WhatsNew1,
        MissingClip,
        KickedByHost,
        BlockedByHost,
        MatchMakingNoGameFoundAutoHost,
        MatcMakingDevModeActivated
    }
    private const int WHATS_NEW_VERSION = 1;

    public delegate void OnConfirmCallback();
    public delegate void OnCloseCompleteCallback();
    /// <summary>
    /// Run by the single confirm button and, for the waiting-for-session alert, by the menu back
    /// key. Every Open replaces it.
    /// </summary>
    private OnConfirmCallback _onConfirm = null;
    /// <summary>
    /// Yes/no callbacks; they are only invoked while the current alert type uses the yes/no button
    /// group.
    /// </summary>
    private OnConfirmCallback _onNoClicked = null;
    private OnConfirmCallback _onYesClicked = null;

    /// <summary>
    /// Stored by Close and invoked only at the end of the animated close routine.
    /// </summary>
    private OnCloseCompleteCallback _onCloseComplete = null;
    /// <summary>
    /// Read only by the RoomNotFound body text, where it is inserted as the room name.
    /// </summary>
    private string                 _additionalMessageInfo = null;
    /// <summary>
    /// Duration in seconds of the overlay fade in both directions. It is measured with unscaled
    /// time, so Time.timeScale does not slow it.
    /// </summary>
    private const float            _animationTime = 0.30f;

    private static AlertUi    _instance;
    /// <summary>
    /// Searches the scene lazily when nothing has registered yet. Awake also assigns it, so later
    /// copies find the first instance.
    /// </summary>
    public static AlertUi     Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<AlertUi>();
            }
            return _instance;
        }
    }

    [SerializeField] private GameObject _ui;
    [SerializeField] private Image      _overlay;
    [SerializeField] private PausePhone _phone;

    [SerializeField] private TMPro.TMP_Text _headerText;
    [SerializeField] private TMPro.TMP_Text _alertText;
    [SerializeField] private TMPro.TMP_Text _confirmButtonText;
    [SerializeField] private MenuButtonGroup _confirmButtonGroup;
    [SerializeField] private MenuButtonGroup _yesNoButtonGroup;
    /// <summary>
    /// Cached in Awake. Open resizes or moves these per alert and restores the recorded defaults.
    /// </summary>
    private RectTransform _alertBodyRect;
    private RectTransform _confirmRect;

    /// <summary>
    /// True only between the phone finishing its open animation (OnAlertOpen) and the next Close,
    /// so clicks and back presses during the opening animation are dropped.
    /// </summary>
    private bool           _canConfirm;

    private AlertUi.AlertType _currentAlertType;
    private void Awake()
    {
        // A second AlertUi destroys its whole GameObject, so only one instance drives the shared
        // pause and menu state.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        _ui.SetActive(false);

        _alertBodyRect = _alertText.GetComponent<RectTransform>();
        // Anchoring and pivoting at the top centre makes later sizeDelta changes grow the body
        // downward from a fixed top edge.
        _alertBodyRect.anchorMin = new Vector2(0.5f, 1f);
        _alertBodyRect.anchorMax = new Vector2(0.5f, 1f);
        _alertBodyRect.pivot     = new Vector2(0.5f, 1f);
        _alertBodyRect.anchoredPosition = new Vector2(0f, -328.199f);
        // The defaults are recorded after the anchor change, so Open can return to them after the
        // What's New layout.
        _defaultAlertBodySize = _alertBodyRect.sizeDelta;

        _confirmRect = _confirmButtonGroup.GetComponent<RectTransform>();
        _defaultConfirmY = _confirmRect.anchoredPosition.y;
    }

    private void Update()
    {
        // Back-key handling waits for the same open-animation gate as the buttons.
        if(!_canConfirm)
        {
            return;
        }

        switch(_currentAlertType)
        {
            // Only the waiting-for-session alert reacts to the back key. It cancels by running the
            // confirm callback and closing.
            case AlertType.WaitingForSessionConnectionBeforeInvite:
            {
                if (IsOpen())
                {
                    if(InputDeviceManager.MenuBackDown())
                    {
                        _onConfirm?.Invoke();
                        Close();
                    }
                }
            }
            break;
        }
    }

    /// <summary>
    /// Every alert uses "Got it!" except the waiting alert, whose single button cancels the wait.
    /// </summary>
    private string GetConfirmMessage(AlertType type)
    {
        switch(type)
        {
            case AlertType.WaitingForSessionConnectionBeforeInvite:
            {
                return "Cancel";
            }
        }

        return "Got it!";
    }

    /// <summary>
    /// Several remote-play and cross-play causes share one header and differ only in body text.
    /// Unlisted types, including None, FailedToJoinSession and FailedToJoinGameInvite, fall back to
    /// "Error!".
    /// </summary>
    private string GetHeaderMessage(AlertType type)
    {
        switch (type)
        {
            case AlertType.CouldNotConnect:
                return "Unable to Connect!";
            case AlertType.Disconnected:
                return "Disconnected!";
            case AlertType.SwitchAccountProblem:
                return "Account Issue!";
            case AlertType.ProfileSignedOut:
                return "Profile Signed Out!";
            case AlertType.RemoteHostDisconnected:
                return "Host Disconnected!";
            case AlertType.ControllerPairingChanged:
                return "Controller Pairing Changed!";
            case AlertType.MaxStreamingUsersKicked:
                return "Max Remote Play Connections!";
            case AlertType.StreamingUsersNotAllowed:
            case AlertType.ConsoleHostNoOnlineMembership:
            case AlertType.ConsoleHostNoNintendoSwitchOnline:
            case AlertType.RemoteWriteARiffBlockedByHost:
                return "Remote Play Not Allowed!";
            case AlertType.CrossPlayBlockedByHost:
            case AlertType.CrossPlayBlockedByLocalSettings:
                return "Cross Play Not Allowed!";
            case AlertType.RoomFull:
                return "Game Full!";
            case AlertType.RoomNotFound:
                return "Host Not Found!";
            case AlertType.QuitGameViaInvite:
                return "Join Game?";
            case AlertType.WaitingForSessionConnectionBeforeInvite:
                return "Connecting";
            case AlertType.HostVersionTooOld:
            case AlertType.ClientVersionTooOld:
                return "Game Version Mismatch!";
            case AlertType.WhatsNew1:
                return "What's New!";
            case AlertType.MissingClip:
                return "Missing Clip!";
            case AlertType.KickedByHost:
                return "Kicked by Host!";
            case AlertType.BlockedByHost:
                return "Blocked by Host!";
            case AlertType.MatchMakingNoGameFoundAutoHost:
                return "Game Created!";
            case AlertType.MatcMakingDevModeActivated:
                return "Matchmaking Dev Mode Activated!";
            default:
                return "Error!";
        }
    }

    /// <summary>
    /// Open uppercases every body except What's New, which keeps its case and its TMP indent tags
    /// for the bullet list.
    /// </summary>
    private string GetBodyMessage(AlertType type)
    {
        switch (type)
        {
            case AlertType.CouldNotConnect:
                return "Could not connect to server. Please check your internet settings and try again.";
            case AlertType.Disconnected:
                return "Lost connection to server. Please check your internet settings and try again.";
            case AlertType.SwitchAccountProblem:
                return "There is a problem with your account and it could not connect to the server. Please check your account settings and try again.";
            case AlertType.ControllerPairingChanged:
                return "Your controller has been paired with another profile. Continue playing with the previous profile?";
            case AlertType.RemoteHostDisconnected:
                return "The host disconnected from the server.";
             case AlertType.MaxStreamingUsersKicked:
                return "This game has reached the max number of remote play connections.";
            case AlertType.CrossPlayBlockedByLocalSettings:
                return "Your settings do not allow for cross play.";
            case AlertType.CrossPlayBlockedByHost:
                return "This host does not allow for cross play.";
            case AlertType.RemoteWriteARiffBlockedByHost:
                return "This host does not allow remote play in this game mode.";
            case AlertType.StreamingUsersNotAllowed:
                return "This host does not have remote play enabled.";
            case AlertType.ConsoleHostNoOnlineMembership:
                return "This host does not have the required console online membership for remote play.";
            case AlertType.ConsoleHostNoNintendoSwitchOnline:
                return "This host does not have the required Nintendo Switch Online membership for remote play.";
            case AlertType.RoomFull:
                return "That room is currently full.";
            case AlertType.QuitGameViaInvite:
                return "Are you sure you want to accept the invite and quit the current game?";
            case AlertType.WaitingForSessionConnectionBeforeInvite:
                return "Waiting for game session creation.";
            case AlertType.FailedToJoinSession:
                return "Failed to join game session.";
            case AlertType.HostVersionTooOld:
                return "The host is running an older version of the game. They must update to the latest version.";
            case AlertType.ClientVersionTooOld:
                return "You are running an older version of the game then the host. Please update to the latest version.";
            case AlertType.RoomNotFound:
                // A null additionalMessageInfo concatenates as nothing, leaving the quotes empty.
                return "Room \"" + _additionalMessageInfo + "\" not found.";
            case AlertType.FailedToJoinGameInvite:
                return "Failed to join game session.";
            case AlertType.MissingClip:
                return "The clip the host is playing was not found. This is most likely because the host is playing with custom clips.";
            case AlertType.KickedByHost:
                return "You have been kicked from the game by the host.";
            case AlertType.BlockedByHost:
                return "You have been blocked from joining this game by the host.";
            case AlertType.MatchMakingNoGameFoundAutoHost:
                return "All public games are currently full. Creating a new game with you as the host.";
            case AlertType.WhatsNew1:
                return "\n" +
                "•<indent=1em>MUTE CLIP DURING RIFF PLAYBACK AUDIO OPTION</indent>" + "\n\n" +
                "•<indent=1em>DISABLE RIFF FOR ME GAMEPLAY OPTION</indent>";
            case AlertType.MatcMakingDevModeActivated:
                return "Matchmaking will only occur with other dev mode activated games.";
            default:
                return "Error!";
        }
    }
    /// <summary>
    /// Both groups are re-enabled because Close disables them. The yes/no group also resets its
    /// selection to index 0 on every open.
    /// </summary>
    private void UpdateDisplayedButtonGroup()
    {
        _confirmButtonGroup.enabled = true;
        _yesNoButtonGroup.enabled = true;

        if(CurrentAlertUsesYesNo())
        {
            _confirmButtonGroup.gameObject.SetActive(false);
            _yesNoButtonGroup.gameObject.SetActive(true);
            _yesNoButtonGroup.UpdateSelected(0);
            return;
        }   

        _confirmButtonGroup.gameObject.SetActive(true);
        _yesNoButtonGroup.gameObject.SetActive(false);
    }

    private bool           _isOpen;

    public bool IsOpen()
    {
        return _isOpen;
    }

    public void Open(AlertType type, OnConfirmCallback callback = null, string additionalMessageInfo = null, OnConfirmCallback yesCallback = null, OnConfirmCallback noCallback = null)
    {
        // Reopening the alert that is already open is ignored, so its callbacks are not
        // overwritten. A different type replaces the text and callbacks of the open alert without
        // closing it first.
        if(_isOpen && _currentAlertType == type)
        {
            return;
        }

        //when opening disable main menu controls
        Singleton<LocalPlayWebMenu>.Instance.DisableMenu();
        // Disabled here and re-enabled only in OnPhoneCloseComplete.
        LocalPlayWebPauseGame.Instance.enabled = false;

        _additionalMessageInfo = additionalMessageInfo;

        _isOpen = true;
        _currentAlertType = type;
        _onConfirm = callback;
        _onYesClicked = yesCallback;
        _onNoClicked = noCallback;
        _headerText.text = GetHeaderMessage(type).ToUpper();

        var bodyText = GetBodyMessage(type);
        // What's New uses a fixed, larger top-left body and a moved confirm button. Every other
        // type restores the sizes recorded in Awake, so the enlarged layout never carries over to
        // the next alert.
        if(_currentAlertType == AlertType.WhatsNew1)
        {
            _alertText.alignment = TMPro.TextAlignmentOptions.TopLeft;
            _alertBodyRect.sizeDelta = new Vector2(1150f, 420f);
            _confirmRect.SetYPosition(-168f);
        }
        else
        {
            _alertText.alignment = TMPro.TextAlignmentOptions.Center;
            _alertBodyRect.sizeDelta = _defaultAlertBodySize;
            _confirmRect.SetYPosition(_defaultConfirmY);
            bodyText = bodyText.ToUpper();
        }
        _alertText.text = bodyText;

        _confirmButtonText.text = GetConfirmMessage(type).ToUpper();
        UpdateDisplayedButtonGroup();
        // The overlay starts transparent. It fades up only when the game is not paused; otherwise
        // it jumps to its final alpha in OnAlertOpen.
        _overlay.SetAlpha(0);
        _ui.SetActive(true);
        bool shouldPopFromHud = false;
        // Only an unpaused game gets the overlay fade, and the same flag is passed to the phone's
        // Open.
        if(!LocalPlayWebPauseGame.Instance.IsPaused())
        {
            shouldPopFromHud = true;
            StartCoroutine(OpenRoutine());
        }
        // The phone calls OnAlertOpen when its open animation finishes, and that is what enables
        // input.
        _phone.Open(shouldPopFromHud, OnAlertOpen);
        CheckNeedPause();
    }

    /// <summary>
    /// Only ProfileSignedOut, ControllerPairingChanged and QuitGameViaInvite pause the game. For
    /// them, the pause object is deactivated right away instead of waiting for OnAlertOpen.
    /// </summary>
    void CheckNeedPause()
    {
        if(!CurrentAlertPausesGame()) 
        {
            return;
        }

        LocalPlayWebPauseGame.CheckPause(false);
        LocalPlayWebPauseGame.Instance.gameObject.SetActive(false);
    }

    bool CurrentAlertPausesGame()
    {
        switch(_currentAlertType)
        {
            case AlertType.ProfileSignedOut:
            case AlertType.ControllerPairingChanged:
            case AlertType.QuitGameViaInvite:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Fades the overlay from 0 to 0.85 over 0.30 s of unscaled time. For example, at 60 fps after
    /// nine frames, elapsed is about 0.15 and alpha about 0.425. Lerp clamps its factor, so the
    /// frame that passes 0.30 sets exactly 0.85 and the loop ends.
    /// </summary>
    IEnumerator OpenRoutine()
    {
        float elapsed = 0f;
        while(elapsed <= _animationTime)
        {
            elapsed += Time.unscaledDeltaTime;
            _overlay.SetAlpha(Mathf.Lerp(0f, 0.85f, elapsed/_animationTime));
            yield return null;
        }
    }

    /// <summary>
    /// Forces the overlay to its final alpha, because OpenRoutine does not run when the alert opens
    /// over the pause menu.
    /// </summary>
    private void OnAlertOpen()
    {
        _overlay.SetAlpha(0.85f);
        _canConfirm = true;
        _ui.SetActive(true);
        LocalPlayWebPauseGame.Instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// These two questions are the only alerts answered with yes or no. Confirmed ignores them, and
    /// Yes/No ignore every other alert.
    /// </summary>
    private bool CurrentAlertUsesYesNo()
    {
        switch(_currentAlertType)
        {
            case AlertType.ControllerPairingChanged:
            case AlertType.QuitGameViaInvite:
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Handler for the single confirm button. On yes/no alerts it does nothing, so only
    /// YesButtonClicked or NoButtonClicked can close them.
    /// </summary>
    public void Confirmed()
    {
        if(!_canConfirm)
        {
            return;
        }

        if(CurrentAlertUsesYesNo())
        {
            return;
        }

        _onConfirm?.Invoke();
        Close();
    }

    public void YesButtonClicked()
    {
        if(!_canConfirm || !CurrentAlertUsesYesNo())
        {
            return;
        }

        _onYesClicked?.Invoke();
        Close();
    }
    
    public void NoButtonClicked()
    {
        if(!_canConfirm || !CurrentAlertUsesYesNo())
        {
            return;
        }

        _onNoClicked?.Invoke();
        Close();
    }


    /// <summary>
    /// Stopping coroutines first keeps an unfinished open fade from raising the overlay alpha while
    /// the close runs.
    /// </summary>
    public void Close(OnCloseCompleteCallback onClose = null, bool playSfx = true)
    {
        this.StopAllCoroutines();

        _onCloseComplete = onClose;

        if(playSfx)
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        }

        // Disabling both groups and clearing the flags stops further clicks or back presses from
        // firing callbacks a second time while the close animates.
        _confirmButtonGroup.enabled = false;
        _yesNoButtonGroup.enabled = false;

        _isOpen = false;
        _canConfirm = false;

        // C# evaluates this as (pausing alert and not RemoteHostDisconnected) or game paused. In
        // either case everything is restored at once, without the phone close animation or the
        // overlay fade.
        if(CurrentAlertPausesGame() && _currentAlertType != AlertType.RemoteHostDisconnected ||
            LocalPlayWebPauseGame.Instance.IsPaused())
        {
            LocalPlayWebPauseGame.Instance.ResetPhonePosition();
            OnPhoneCloseComplete();
            return;
        }

        // The type is reset to None right after the routine starts; the routine itself never reads
        // it.
        this.StartCoroutine(CloseRoutine());

        _currentAlertType = AlertType.None;
    }

    /// <summary>
    /// The phone close runs alongside the 0.85-to-0 overlay fade. The phone's callback hides the UI
    /// and frees the menus, and the onClose passed to Close runs only after the fade loop finishes.
    /// </summary>
    IEnumerator CloseRoutine()
    {
        _phone.Close(OnPhoneCloseComplete);

        float elapsed = 0f;
        _overlay.SetAlpha(1f);
        _ui.SetActive(true);
        while(elapsed <= _animationTime)
        {
            elapsed += Time.unscaledDeltaTime;
            _overlay.SetAlpha(Mathf.Lerp(0.85f, 0f, elapsed/_animationTime));
            yield return null;
        }

        _onCloseComplete?.Invoke();
    }

    /// <summary>
    /// Shared teardown for every close path. It hides the alert and phone, re-enables and
    /// reactivates the pause component, and gives the main menu its controls back.
    /// </summary>
    private void OnPhoneCloseComplete()
    {
        _ui.SetActive(false);
        _overlay.SetAlpha(0f);
        _phone.gameObject.SetActive(false);

        LocalPlayWebPauseGame.Instance.enabled = true;
        LocalPlayWebPauseGame.Instance.gameObject.SetActive(true);

        //enable main menu controls when closed
        Singleton<LocalPlayWebMenu>.Instance.EnableMenu();
    }

    /// <summary>
    /// Tears down only the waiting-for-session alert, with no sound, no confirm callback and no
    /// phone animation. Any other alert is left open.
    /// </summary>
    public void ForceClosedForInvite()
    {
        if(_currentAlertType != AlertType.WaitingForSessionConnectionBeforeInvite)
        {
            return;
        }

        this.StopAllCoroutines();
        OnPhoneCloseComplete();

        _isOpen = false;
    }

    /// <summary>
    /// Unlike IsOpen, this stays true during the close fade, because the UI is only deactivated
    /// when the phone finishes closing.
    /// </summary>
    public bool IsVisible()
    {
        return _ui.activeInHierarchy;
    }

    float _defaultConfirmY;
    Vector2 _defaultAlertBodySize;

    /// <summary>
    /// Closes an open single-button alert with the normal sound and animation but without running
    /// its confirm callback. Open yes/no questions are left for the player to answer.
    /// </summary>
    public void ForceCloseStartGameAlerts() 
    {
        if(!IsOpen()) 
        {
            return;
        }

        if(CurrentAlertUsesYesNo()) 
        {
            return;
        }

        Close();
    }
}
