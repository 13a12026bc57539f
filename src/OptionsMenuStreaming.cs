/*
 * Drives the streaming options page, mapping toggles onto saved game settings and switching which
 * toggles are shown depending on whether Twitch integration is set up. Awake wires the handlers,
 * OnEnable loads values from settings, and each handler writes back immediately. Turning Twitch
 * integration on starts a fade into a modal while this page, the parent options menu and the menu
 * group are disabled. CloseTwitchChat fades back and re-enables them, which also re-runs OnEnable
 * and reloads every toggle. The moderation toggle is on exactly when a non-blank moderation
 * password is stored.
 */
using System.Collections;
using UnityEngine;

public class OptionsMenuStreaming : OptionsSubMenu
{
    [SerializeField]
    private MenuButtonToggle _startFromAppOnlyToggle;

    [SerializeField]
    private MenuButtonToggle _hideRoomCodeToggle;

    [SerializeField]
    private MenuButtonToggle _kickInactiveAudience;

    [SerializeField]
    private MenuButtonToggle _allowAudience;

    [SerializeField]
    private MenuButtonToggle _requireTwitchLogin;

    [SerializeField]
    private MenuButtonToggle _twitchAudienceIntegration;

    [SerializeField]
    private MenuButtonToggle _moderationToggle;

    [SerializeField]
    private MenuButtonToggle _remotePlay;

    [SerializeField]
    private MenuButtonToggle _twitchPlaysPAR;

    [SerializeField]
    private MenuButtonToggle _twitchSelectsNextClip;

    [SerializeField]
    private TwitchIntegrationModal _twitchIntegrationModal;

    [SerializeField]
    private OptionsMenu _optionsMenu;

    [SerializeField]
    private RectTransform _backRect;

    protected override void Awake()
    {
        base.Awake();

        // One toggle serves two settings: with random matchmaking it controls joining mid-game and
        // gets its own title and help, otherwise it controls remote play. OnEnable reads the
        // matching setting under the same check.
        if (RtConstants.AllowRandomMatchmaking())
        {
            _remotePlay.SetOnValueChanged(AllowJoinMidGameValueChanged);
            _remotePlay.SetTitleText("UNIRSE A MITAD");
            _remotePlay.SetHelpText("Permite a los jugadores unirse a una partida una vez iniciada.");
        }
        else
        {
            _remotePlay.SetOnValueChanged(RemotePlayValueChanged);
        }

        _startFromAppOnlyToggle.SetOnValueChanged(StartFromAppOnlyValueChanged);
        _hideRoomCodeToggle.SetOnValueChanged(HideRoomCodeValueChanged);
        _kickInactiveAudience.SetOnValueChanged(KickInactiveAudienceValueChanged);

        _allowAudience.SetOnValueChanged(AllowAudienceValueChanged);
        _requireTwitchLogin.SetOnValueChanged(RequireTwitchLoginValueChanged);
        _twitchAudienceIntegration.SetOnValueChanged(TwitchIntegrationValueChanged);
        _moderationToggle.SetOnValueChanged(ModerationValueChanged);
        _twitchPlaysPAR.SetOnValueChanged(TwitchPlaysPARValueChanged);
        _twitchSelectsNextClip.SetOnValueChanged(TwitchSelectsNextClipChanged);

        _requireTwitchLogin.SetOnText("REQUERIDO");
        _requireTwitchLogin.SetOffText("OPCIONAL");

        _twitchSelectsNextClip.SetHelpText("Tu chat de Twitch vota por el clip a usar en la siguiente ronda.\n\nNota: Si activas TWITCH JUEGA PAR se desactivara esta opcion en el modo Pick-A-Riff.");
        _twitchPlaysPAR.SetHelpText("EN EL MODO PICK-A-RIFF, TU CHAT DE TWITCH ACTUA COMO UN JUGADOR, VOTANDO COLECTIVAMENTE UN RIFF PARA PRESENTARLO.");

        _twitchIntegrationModal.SetupTurnOffRemotePlayText();
    }

    private void OnEnable()
    {
        var settings = SaveDataManager.Instance.GetGameSettings();

        // The toggle shows the inverse of allowClientManagement, and StartFromAppOnlyValueChanged
        // negates it again on write.
        _startFromAppOnlyToggle.SetValue(!settings.allowClientManagement);
        _hideRoomCodeToggle.SetValue(settings.hideRoomCode);
        _kickInactiveAudience.SetValue(settings.kickInactiveAudienceMembers);

        _allowAudience.SetValue(settings.allowAudience);
        _requireTwitchLogin.SetValue(settings.requireTwitchLogin);
        // Shows whether integration is set up, not the raw useTwitchIntegration flag that its
        // handler writes.
        _twitchAudienceIntegration.SetValue(settings.TwitchIntegrationSetup());
        _twitchPlaysPAR.SetValue(settings.twitchPlaysPAR);
        _twitchSelectsNextClip.SetValue(settings.twitchSelectsNextClip);

        if (RtConstants.AllowRandomMatchmaking())
        {
            _remotePlay.SetValue(settings.allowJoinMidGame);
        }
        else
        {
            _remotePlay.SetValue(settings.allowRemotePlay);
        }

        // This also runs when OnTwitchModalClosed re-enables the component, so the modal ends
        // hidden either way.
        _twitchIntegrationModal.gameObject.SetActive(false);

        UpdateAvailableOptions();
        UpdateModeration();
    }

    public override void PrepareForOpening(int selected = 0)
    {
        base.PrepareForOpening(selected);

        _twitchIntegrationModal.gameObject.SetActive(false);
    }

    private void UpdateAvailableOptions()
    {
        // With Twitch set up, the audience and kick toggles are hidden and the two Twitch chat
        // toggles are shown; otherwise the reverse, so exactly two of these four are active at a
        // time.
        if (SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup())
        {
            _allowAudience.gameObject.SetActive(false);
            _kickInactiveAudience.gameObject.SetActive(false);
            _twitchPlaysPAR.gameObject.SetActive(true);
            _twitchSelectsNextClip.gameObject.SetActive(true);
        }
        else
        {
            _allowAudience.gameObject.SetActive(true);
            _kickInactiveAudience.gameObject.SetActive(true);
            _twitchPlaysPAR.gameObject.SetActive(false);
            _twitchSelectsNextClip.gameObject.SetActive(false);
        }

        // Called after the active set changes so the group's stored buttons match it.
        _menuGroup.StoreButtons(true);
    }

    private void UpdateModeration()
    {
        var pass = SaveDataManager.Instance.GetGameSettings().moderationPassword;

        // Null, empty or whitespace-only counts as no password, so the toggle shows off and the
        // suffix is cleared.
        if (string.IsNullOrWhiteSpace(pass))
        {
            _moderationToggle.SetValue(false);
            _moderationToggle.SetHelpTextSuffix(null);
        }
        else
        {
            _moderationToggle.SetValue(true);
            // The password is appended to the help text so it can be read from this page.
            _moderationToggle.SetHelpTextSuffix("\n\nVE A PARTYGAME.EXAMPLE/MOD E INGRESA LA CLAVE:\n\n" + pass);
        }
    }

    private void HideRoomCodeValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().hideRoomCode = value;
    }

    private void StartFromAppOnlyValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().allowClientManagement = !value;
    }

    private void AllowAudienceValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().allowAudience = value;
    }

    private void RequireTwitchLoginValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().requireTwitchLogin = value;
    }

    private void TwitchPlaysPARValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().twitchPlaysPAR = value;
    }

    private void TwitchSelectsNextClipChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().twitchSelectsNextClip = value;
    }

    private void KickInactiveAudienceValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().kickInactiveAudienceMembers = value;
    }

    private void TwitchIntegrationValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().useTwitchIntegration = value;

        // The modal opens only when switching on; switching off just updates the visible toggles.
        if (value)
        {
            StartCoroutine(OpenTwitchChatRoutine());
        }

        UpdateAvailableOptions();
    }

    private IEnumerator OpenTwitchChatRoutine()
    {
        // Disabling this MonoBehaviour does not stop the running coroutine, because Unity stops
        // coroutines only when the GameObject is deactivated or they are stopped explicitly. The
        // three components stay disabled until OnTwitchModalClosed.
        _optionsMenu.enabled = false;
        _menuGroup.enabled = false;
        enabled = false;

        _twitchIntegrationModal.PrepareForOpening();

        var elapsed = 0f;
        // Fades over 0.2 seconds. Elapsed is increased before use, so the last pass can exceed
        // 0.2: at 0.016 s per frame the thirteenth pass reaches 0.208, Mathf.Lerp clamps t to 1,
        // both alphas land on their targets, and the loop exits after that yield.
        while (elapsed <= 0.2f)
        {
            elapsed += Time.deltaTime;
            _twitchIntegrationModal.SetAlpha(Mathf.Lerp(0, 1f, elapsed / 0.2f));
            SetAlpha(Mathf.Lerp(1f, 0, elapsed / 0.2f));
            yield return null;
        }

        _twitchIntegrationModal.FadeOnComplete();
    }

    public void CloseTwitchChat()
    {
        StartCoroutine(CloseTwitchChatRoutine());
    }

    private IEnumerator CloseTwitchChatRoutine()
    {
        // The modal is prepared for closing and the visible toggles are refreshed before the fade
        // starts, so the page is already correct as it fades back in.
        OnTwitchModelClosing();

        var elapsed = 0f;
        while (elapsed <= 0.2f)
        {
            elapsed += Time.deltaTime;
            SetAlpha(Mathf.Lerp(0, 1f, elapsed / 0.2f));
            _twitchIntegrationModal.SetAlpha(Mathf.Lerp(1f, 0, elapsed / 0.2f));
            yield return null;
        }

        // Runs after the same 0.2 second fade as opening, with the alphas mirrored.
        OnTwitchModalClosed();
    }

    private void OnTwitchModelClosing()
    {
        _twitchIntegrationModal.PrepareForClosing();
        UpdateAvailableOptions();
    }

    private void OnTwitchModalClosed()
    {
        _twitchIntegrationModal.gameObject.SetActive(false);

        // Setting enabled back to true makes Unity call OnEnable again, which reloads all toggles
        // from settings and re-hides the modal.
        enabled = true;
        _optionsMenu.enabled = true;
        _menuGroup.enabled = true;
    }

    private void ModerationValueChanged(bool value)
    {
        if (value)
        {
            // Switching on always asks Utils for a new password, replacing any earlier one;
            // switching off stores null, which UpdateModeration treats as off.
            SaveDataManager.Instance.GetGameSettings().moderationPassword = Utils.GetRandomModerationPassword(5);
        }
        else
        {
            SaveDataManager.Instance.GetGameSettings().moderationPassword = null;
        }

        UpdateModeration();
        // Called after UpdateModeration so the help shown uses the new suffix.
        _menuGroup.ResetHelpText();
    }

    private void RemotePlayValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().allowRemotePlay = value;
    }

    private void AllowJoinMidGameValueChanged(bool value)
    {
        SaveDataManager.Instance.GetGameSettings().allowJoinMidGame = value;
    }
}
