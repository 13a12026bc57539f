/*
 * Lists the remote viewers in the current Photon room so one can be kicked after a yes/no
 * confirmation. Reset keeps only the room players whose internal ID is among GameDataHelper's
 * streaming client IDs, then rebuilds the buttons. Picking one stores _selectedIndex and fades to
 * the confirmation. Confirming passes that Photon player to GameDataHelper and closes the menu
 * through the pause panel. Fades run on unscaled time and keep both menu groups disabled until
 * they end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KickRemoteViewerPanel : MonoBehaviour
{
    private const float _fadeTime = 0.15f;

    [SerializeField] private GameObject _playerListUi;
    [SerializeField] private GameObject _areYouSureUi;
    [SerializeField] private RectTransform _playerListBackButton;
    [SerializeField] private RectTransform[] _buttonHolders;
    [SerializeField] private MenuOption[] _buttons;
    [SerializeField] private MenuButtonGroup _playerListGroup;
    [SerializeField] private MenuButtonGroup _areYouSureGroup;
    [SerializeField] private TMP_Text _areYouSureHeader;
    [SerializeField] private LocalPlayWebPauseGame _pause;
    [SerializeField] private TMP_Text _subHeaderText;

    private List<Graphic> _playerListGraphics;
    private List<Graphic> _areYouSureGraphics;

    private List<Photon.Realtime.Player> _players;
    private bool _initialized;
    private int _selectedIndex;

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

        _playerListGraphics = Utils.GetAlphaChangingGraphics(_playerListUi);
        _areYouSureGraphics = Utils.GetAlphaChangingGraphics(_areYouSureUi);

        _initialized = true;
    }

    public void Reset()
    {
        var remoteClientIds = GameDataHelper.Instance.GetStreamingClientUserIds();

        // Reads CurrentRoom, so a room must be joined. The list is a snapshot taken here, so
        // viewers who join later appear only after the next Reset.
        _players = Photon.Pun.PhotonNetwork.CurrentRoom.Players.Values
            .Where(x => remoteClientIds.Contains(x.GetInternalPlayerID()))
            .ToList();

        UpdateKickDisplay();
    }

    private void UpdateKickDisplay()
    {
        _subHeaderText.text = _players.Count == 0
            ? "No remote viewers have joined."
            : "Select the remove viewer to kick from the game.";
        _subHeaderText.text = _subHeaderText.text.ToUpper();

        // Buttons and holders are paired by index: with 2 viewers and 4 buttons, holders 2 and 3
        // are hidden.
        for (var i = 0; i < _buttons.Length; i++)
        {
            if (i >= _players.Count)
            {
                _buttonHolders[i].gameObject.SetActive(false);
                continue;
            }

            _buttonHolders[i].gameObject.SetActive(true);
            _buttons[i].gameObject.SetActive(true);
            _buttons[i].SetTitleText(_players[i].GetVoiceDisplayName());
        }

        var backButtonPosition = _playerListBackButton.anchoredPosition;
        // 80 units per row below a -40 offset: 2 viewers place the back button at -200.
        backButtonPosition.y = (_players.Count * -80) - 40;
        _playerListBackButton.anchoredPosition = backButtonPosition;

        // Leaves both views transparent and both groups disabled, with the list object active and
        // its first button selected.
        _playerListGraphics.SetAlpha(0);
        _areYouSureGraphics.SetAlpha(0);

        _playerListUi.SetActive(true);
        _areYouSureUi.SetActive(false);
        _playerListGroup.StoreButtons(true);

        _playerListGroup.UpdateSelected(0);
        _areYouSureGroup.UpdateSelected(0);

        _playerListGroup.enabled = false;
        _areYouSureGroup.enabled = false;
    }

    public void PlayerSelectedToKick(int index)
    {
        // Ignores indexes past the end of the list, including any press when no viewers have
        // joined.
        if (_players == null || index >= _players.Count)
        {
            return;
        }


        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1);
        _selectedIndex = index;
        _areYouSureHeader.text = "Are you sure you want to kick \"" + _players[index].GetVoiceDisplayName() + "\"?";
        _areYouSureHeader.text = _areYouSureHeader.text.ToUpper();

        StartCoroutine(ShowAreYouSure());
    }

    private IEnumerator ShowAreYouSure()
    {
        _playerListGroup.enabled = false;
        _areYouSureGroup.enabled = false;
        _areYouSureGroup.UpdateSelected(0);
        _areYouSureUi.SetActive(true);

        var elapsed = 0f;
        // Unscaled time keeps the 0.15 s fade running while the time scale is zero; Lerp clamps,
        // so the final frame reaches the end alpha.
        while (elapsed <= _fadeTime)
        {
            elapsed += Time.unscaledDeltaTime;
            _areYouSureGraphics.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / _fadeTime));
            _playerListGraphics.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / _fadeTime));
            yield return null;
        }

        _playerListUi.SetActive(false);
        _areYouSureGroup.enabled = true;
    }

    public void AreYouSureYes()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1);
        // Disabled before the kick so a repeated press cannot kick twice; the index is the one
        // stored by PlayerSelectedToKick.
        _areYouSureGroup.enabled = false;
        GameDataHelper.Instance.KickStreamingClientUser(_players[_selectedIndex]);
        _pause.CloseKickRemoteViewerMenu(true);
    }

    public void AreYouSureNo()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1);
        StartCoroutine(HideAreYouSure());
    }

    private IEnumerator HideAreYouSure()
    {
        _playerListGroup.enabled = false;
        _areYouSureGroup.enabled = false;
        _playerListUi.SetActive(true);

        var elapsed = 0f;
        while (elapsed <= _fadeTime)
        {
            elapsed += Time.unscaledDeltaTime;
            _areYouSureGraphics.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / _fadeTime));
            _playerListGraphics.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / _fadeTime));
            yield return null;
        }

        // List input returns only after the confirmation has fully faded out.
        _playerListGroup.enabled = true;
        _areYouSureUi.SetActive(false);
    }
}
