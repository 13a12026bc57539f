/*
 * Runs a modal for linking a Twitch channel. PrepareForOpening takes a snapshot of the saved
 * channel settings, lays out the buttons for whether a channel is linked and sets every graphic to
 * zero alpha; SetAlpha and FadeOnComplete then fade the modal in and enable input. Authorize sends
 * the entered access code to TwitchManager, and the callback either shows an error or stores the
 * channel. PrepareForClosing restores the snapshot unless a new channel was authorized, so a
 * SwitchChannel without a successful authorization is undone on close.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TwitchIntegrationModal : MonoBehaviour
{
    [SerializeField]
    private Color _normalColor;
    [SerializeField]
    private Color _highlightedColor;
    [SerializeField]
    private MenuButtonGroup _menuGroup;
    [SerializeField]
    private TMP_Text _currentChannelText;
    [SerializeField]
    private GameObject _authorizeButton;
    [SerializeField]
    private GameObject _switchChannelButton;
    [SerializeField]
    private GameObject _websiteButton;
    [SerializeField]
    private TMP_InputField _accessCodeInput;
    [SerializeField]
    private TMP_Text _errorText;
    [SerializeField]
    private TMP_Text _authorizingText;
    [SerializeField]
    private OptionsMenuStreaming _streamingOptionsMenu;

    /// <summary>
    /// Created once by SetupTurnOffRemotePlayText as a child of the channel text.
    /// </summary>
    private TMP_Text _turnOfRemotePlayText;
    
    private const float _fadeTime = 0.15f;
    private const float _bgAlpha = 0.75f;
    private List<Graphic> _graphics;
    /// <summary>
    /// Snapshot taken on opening; set to null after a successful authorization so that closing
    /// keeps the new channel.
    /// </summary>
    private string _originalConnectedChannel;
    private bool _originalUseIntegration;

    private void StoreAlphaChangingGraphics()
    {
        if (_graphics != null)
        {
            return;
        }
        // Unlike the sub-menu cache, this includes inactive children, because buttons are shown
        // and hidden after caching; fully transparent graphics are dropped.
        _graphics = new List<Graphic>(gameObject.GetComponentsInChildren<TMP_Text>(true));
        _graphics.AddRange(gameObject.GetComponentsInChildren<Image>(true));
        _graphics = _graphics.Where(x => !Mathf.Approximately(x.color.a, 0)).ToList();
        
        // Colors are applied once, when the cache is first built.
        SetColors();
    }

    public void SetupTurnOffRemotePlayText()
    {
        // Runs only once; later calls return immediately.
        if (_turnOfRemotePlayText != null) return;
        
        _currentChannelText.GetComponent<RectTransform>().SetYPosition(212.7f);
        // The clone is a child of the channel text, so it shows and hides with it.
        _turnOfRemotePlayText = Instantiate(_currentChannelText, _currentChannelText.transform);
        _turnOfRemotePlayText.text =
            "When streaming as Twitch, you can disable voice chat, turn on profanity/moderation and only host private and local multiplayer games."
                .ToUpper();
        _turnOfRemotePlayText.fontSize = 60;
        var rectTransform = _turnOfRemotePlayText.GetComponent<RectTransform>();
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.sizeDelta = new Vector2(1670f, 50);
        rectTransform.anchoredPosition = new Vector2(-835f, -188.8f);
        
        // Added directly if the graphics are already cached; otherwise the first cache finds it as
        // a child.
        _graphics?.Add(_turnOfRemotePlayText);
    }
    
    private void SetColors()
    {
        var options = gameObject.GetComponentsInChildren<MenuOption>(true);
        foreach (var option in options)
        {
            option.SetColors(_normalColor, _highlightedColor);
        }
    }
    
    private void Update()
    {
        // Runs only after FadeOnComplete, because both opening and closing set enabled to false.
        if (InputDeviceManager.MenuBackDown())
        {
            _streamingOptionsMenu.CloseTwitchChat();
        }
    }

    public void OpenWebsite()
    {
        Application.OpenURL("https://party-game.example/twitchchat");
    }

    private bool UpdateDisplayForChannel()
    {
        string channel = SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel;
        // A null, empty or whitespace channel counts as not linked; the return value tells the
        // caller which layout was used.
        bool useChannel = !string.IsNullOrWhiteSpace(channel);
        if (!useChannel)
        {
            _authorizeButton.SetActive(true);
            _switchChannelButton.SetActive(false);
            _currentChannelText.gameObject.SetActive(false);
            _websiteButton.SetActive(true);
            _accessCodeInput.gameObject.SetActive(true);
        }
        else
        {
            _authorizeButton.SetActive(false);
            _switchChannelButton.SetActive(true);
            _currentChannelText.text = "CANAL CONECTADO: " + channel.ToUpper();
            _currentChannelText.gameObject.SetActive(true);
            _websiteButton.SetActive(false);
            _accessCodeInput.gameObject.SetActive(false);
        }

        _menuGroup.StoreButtons(true);

        return useChannel;
    }

    public void SwitchChannel()
    {
        var settings = SaveDataManager.Instance.GetGameSettings();
        settings.useTwitchIntegration = false;
        // Clears the link in saved settings; PrepareForClosing puts the snapshot back unless a new
        // code is authorized first.
        settings.twitchIntegrationChannel = null;
        UpdateDisplayForChannel();
        _menuGroup.UpdateSelected(0);
    }

    public void ResetPlaceholderText(string value = null)
    {
        _errorText.gameObject.SetActive(false);
    }

    public void PrepareForOpening()
    {
        // Active first: the button group finds only the options of an active hierarchy.
        gameObject.SetActive(true);
        _originalConnectedChannel = SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel;
        _originalUseIntegration = SaveDataManager.Instance.GetGameSettings().useTwitchIntegration;
        _menuGroup.enabled = false;
        _accessCodeInput.text = "";
        ResetPlaceholderText();

        // With a channel linked nothing is selected (-1); otherwise the first option is selected.
        if (UpdateDisplayForChannel())
        {
            _menuGroup.UpdateSelected(-1);
        }
        else
        {
            _menuGroup.UpdateSelected(0);
        }
        _authorizingText.gameObject.SetActive(false);
        
        StoreAlphaChangingGraphics();
        
        enabled = false;
        // Starts invisible; the call above guarantees _graphics is set.
        _graphics.SetAlpha(0);
    }

    public void SetAlpha(float a)
    {
        _graphics.SetAlpha(a);
    }

    public void FadeOnComplete()
    {
        enabled = true;
        _menuGroup.enabled = true;
    }

    public void PrepareForClosing()
    {
        // A null snapshot means there was no channel at opening or an authorization succeeded, and
        // in both cases the settings are kept as they are.
        if (_originalConnectedChannel != null)
        {
            SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel = _originalConnectedChannel;
            SaveDataManager.Instance.GetGameSettings().useTwitchIntegration = _originalUseIntegration;
        }
        
        enabled = false;
        _menuGroup.enabled = false;
    }

    public void Authorize()
    {
        string code = _accessCodeInput.text;
        // Blank codes are ignored. For a real code, input stays locked until the callback
        // re-enables it.
        if (string.IsNullOrWhiteSpace(code))
        {
            return;
        }

        code = code.Trim();
        
        _menuGroup.enabled = false;
        _authorizingText.gameObject.SetActive(true);
        _errorText.gameObject.SetActive(false);
        Singleton<TwitchManager>.Instance.GetChannelForToken(code, GetChannelForTokenCallback);
    }

    private void GetChannelForTokenCallback(TwitchUserInfo user)
    {
        _authorizingText.gameObject.SetActive(false);
        _menuGroup.enabled = true;
        // A null user means the lookup failed: the first option is selected and the error is
        // shown.
        if (user == null)
        {
            _menuGroup.UpdateSelected(0);
            
            _errorText.gameObject.SetActive(true);
            return;
        }
        
        Singleton<TwitchManager>.Instance.SetTwitchChannel(user.display_name);
        
        var settings = SaveDataManager.Instance.GetGameSettings();
        settings.useTwitchIntegration = true;
        UpdateDisplayForChannel();
        _menuGroup.UpdateSelected(-1);
        // Clearing the snapshot stops PrepareForClosing from restoring the old channel.
        _originalConnectedChannel = null;
    }
}
