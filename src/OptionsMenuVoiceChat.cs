/*
 * Shows the voice chat options: an on/off toggle, a volume selector and up to six per-player mute
 * toggles. Awake caches help texts and wires each control to a handler. OnEnable loads the saved
 * settings, builds the player list and subscribes to channel, participant and room-player events,
 * and OnDisable removes those subscriptions. Each of these events rebuilds the list by pairing
 * every room player who passes IsUnityAppPlayer with the voice participant whose account name
 * equals that player's voice chat id; UpdatePlayerList then redraws the toggles. The toggle at
 * position i shows _players[i], and its UpdateMutedN handler reads the same index.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using VivoxUnity;
using Random = UnityEngine.Random;

public class OptionsMenuVoiceChat : OptionsSubMenu
{
    [SerializeField]
    private MenuButtonToggle _voiceChatEnabledToggle;
    [SerializeField]
    private MenuOptionMultiSelect _voiceChatVolume;
    [SerializeField]
    private MenuButtonToggle _chatParticipant1;
    [SerializeField]
    private MenuButtonToggle _chatParticipant2;
    [SerializeField]
    private MenuButtonToggle _chatParticipant3;
    [SerializeField]
    private MenuButtonToggle _chatParticipant4;
    [SerializeField]
    private MenuButtonToggle _chatParticipant5;
    [SerializeField]
    private MenuButtonToggle _chatParticipant6;
    [SerializeField]
    private RectTransform _backButtonRect;

    /// <summary>
    /// Holds the six participant toggles in screen order, so index i matches _players[i] in both
    /// UpdatePlayerList and UpdateMuted.
    /// </summary>
    private MenuButtonToggle[] _chatParticipantToggles;
    /// <summary>
    /// Y position of the first participant row, the base from which the back button's position is
    /// computed.
    /// </summary>
    private RectTransform _chatParicipant1Rect;
    /// <summary>
    /// Set by SetOpenedViaDirectLink and cleared in OnDisable; while true, Update lets the voice
    /// chat button leave this menu and go straight back to the game.
    /// </summary>
    private bool _openedViaDirectLink;
    
    
    /// <summary>
    /// Players to show, local player first; emptied when only one remains, so a lone player gets no
    /// rows.
    /// </summary>
    private List<PlayerAndParticipant> _players = new List<PlayerAndParticipant>();
    /// <summary>
    /// Voice participants keyed by account name, rebuilt on every list refresh.
    /// </summary>
    private Dictionary<string, IParticipant> _participants = new Dictionary<string, IParticipant>();
    
    private string _muteSelfHelpText;
    private string _muteOthersHelpText;
    private string _blockedUserHelpText;
    private string _otherUserNotConnectedHelpText;
    private string _selfNotConnectedHelpText;
    private string _defaultChatHelpText;

    protected override void Awake()
    {
        base.Awake();

        // The help text set on the toggle in the editor is kept as the default that IsChatEnabled
        // restores.
        _defaultChatHelpText = _voiceChatEnabledToggle.GetHelpText();
        _muteSelfHelpText = Utils.GetHelpTextFromFile("voice-chat-mute-self");
        _muteOthersHelpText = Utils.GetHelpTextFromFile("voice-chat-mute-other");
        _blockedUserHelpText = Utils.GetHelpTextFromFile("voice-chat-blocked");
        _otherUserNotConnectedHelpText = Utils.GetHelpTextFromFile("voice-chat-other-not-connected");
        _selfNotConnectedHelpText = Utils.GetHelpTextFromFile("voice-chat-self-not-connected");
        _voiceChatEnabledToggle.SetOnValueChanged(UpdateVoiceChatEnabled);
        _voiceChatVolume.SetOnValueChanged(UpdateVoiceChatVolume);

        _chatParticipant1.SetOnValueChanged(UpdateMuted1);
        _chatParticipant2.SetOnValueChanged(UpdateMuted2);
        _chatParticipant3.SetOnValueChanged(UpdateMuted3);
        _chatParticipant4.SetOnValueChanged(UpdateMuted4);
        _chatParticipant5.SetOnValueChanged(UpdateMuted5);
        _chatParticipant6.SetOnValueChanged(UpdateMuted6);

        _chatParticipantToggles = new[]
        {
            _chatParticipant1, _chatParticipant2, _chatParticipant3, _chatParticipant4, _chatParticipant5, _chatParticipant6
        };

        _chatParicipant1Rect = _chatParticipant1.GetComponent<RectTransform>();

        // Default labels; UpdatePlayerList relabels each shown toggle according to its
        // participant's state.
        foreach (var toggle in _chatParticipantToggles)
        {
            toggle.SetOnText("MUTED");
            toggle.SetOffText("ENABLED");
        }
    }
    
    private void Update()
    {
        if (_openedViaDirectLink)
        {
            // The menu group is disabled before returning to the game, so this menu takes no
            // further input.
            if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.ViewVoiceChatOptions))
            {
                _menuGroup.enabled = false;
                LocalPlayWebPauseGame.Instance.SkipBackFromVoiceChatToGame();
            }
        }
    }

    private void OnEnable()
    {
        UpdateChatEnabledDisplay();
        // Puts the saved volume on the selector; the voice chat manager gets a new volume from
        // UpdateVoiceChatVolume when the user changes it.
        OptionsMenuAudio.SetVolumeOptionValues(_voiceChatVolume, SaveDataManager.Instance.GetGameSettings().voiceChatVolume);
        
        // The list is built once before subscribing, and each later event rebuilds it in full.
        GetAndUpdatePlayerList();
        VoiceChatManager.Instance.OnParticipantAddedEvent += OnParticipantAdded;
        VoiceChatManager.Instance.OnParticipantRemovedEvent += OnParticipantRemoved;
        VoiceChatManager.Instance.OnDisconnectedFromChannel += GetAndUpdatePlayerList;
        VoiceChatManager.Instance.OnConnectedToChannel += GetAndUpdatePlayerList;
        LocalPlayWebGameManager.Instance.onPhotonUnityAppPlayerChangedEvent += GetAndUpdatePlayerList;
    }

    /// <summary>
    /// Returns the saved enabled setting combined with availability, and also sets the enabled
    /// toggle's help text to match, so every caller refreshes that text as well.
    /// </summary>
    private bool IsChatEnabled()
    {
        var allowed = SaveDataManager.Instance.GetGameSettings().voiceChatEnabled;
        
        bool available = true;

        if (available)
        {
            _voiceChatEnabledToggle.SetHelpText(_defaultChatHelpText);
        }
        else
        {
            _voiceChatEnabledToggle.SetHelpText("Voice chat is blocked by your platform or account settings.");
        }

        return allowed & available;
    }

    private void UpdateChatEnabledDisplay()
    {
        _voiceChatEnabledToggle.SetValue(IsChatEnabled());
    }

    private void OnDisable()
    {
        // Once the flag is cleared, the direct-link behaviour applies on a later opening only if
        // SetOpenedViaDirectLink is called again; removing the handlers stops the hidden menu from
        // rebuilding its list.
        _openedViaDirectLink = false;
        VoiceChatManager.Instance.OnParticipantAddedEvent -= OnParticipantAdded;
        VoiceChatManager.Instance.OnParticipantRemovedEvent -= OnParticipantRemoved;
        VoiceChatManager.Instance.OnDisconnectedFromChannel -= GetAndUpdatePlayerList;
        VoiceChatManager.Instance.OnConnectedToChannel -= GetAndUpdatePlayerList;
        LocalPlayWebGameManager.Instance.onPhotonUnityAppPlayerChangedEvent -= GetAndUpdatePlayerList;
    }

    private void OnParticipantAdded(string username, ChannelId channel, IParticipant participant)
    {
        // Any participant change rebuilds the whole list rather than editing one entry.
        GetAndUpdatePlayerList();
    }

    private void OnParticipantRemoved(string username, ChannelId channel, IParticipant participant)
    {
        GetAndUpdatePlayerList();
    }

    private void GetAndUpdatePlayerList()
    {
        // Keyed by account name so it can be matched against GetVoiceChatId below; ToDictionary
        // throws if two participants share an account name.
        _participants = VoiceChatManager.Instance.GetParticipants().ToDictionary(x => x.Account.Name, x => x);
        _players.Clear();
        if (PhotonNetwork.CurrentRoom != null)
        {
            foreach (var key in PhotonNetwork.CurrentRoom.Players.Keys)
            {
                var player = PhotonNetwork.CurrentRoom.Players[key];
                // Only players passing IsUnityAppPlayer get a row. The paired participant may be
                // null, and UpdatePlayerList shows that case as not connected.
                if (player.IsUnityAppPlayer())
                {
                    var participant = _participants.Get(player.GetVoiceChatId());
                    _players.Add(new PlayerAndParticipant()
                    {
                        player = player,
                        participant = participant
                    });
                }
            }
        }
        // order would look like your name (you), then other users
        _players = _players.OrderByDescending(x => x.player.IsLocal).ThenBy(x => x.player.GetVoiceDisplayName()).ToList();
        // A list of one is emptied, so every toggle hides and the back button takes the first
        // row's position.
        if (_players.Count == 1) _players.Clear(); 
        UpdatePlayerList();
    }

    private void UpdatePlayerList()
    {
        // The back button goes 80 units below the first row per player, plus a 40-unit gap. For
        // three players it ends at first-row y minus 280; with no players it sits at the first
        // row's y.
        float backButtonPos = _chatParicipant1Rect.anchoredPosition.y;
        if (_players.Count > 1)
        {
            backButtonPos -= _players.Count * 80;
            backButtonPos -= 40;
        }

        _backButtonRect.SetYPosition(backButtonPos);
        
        // Toggles past the player count are hidden; the others are relabelled from their player's
        // state.
        for (int ii = 0; ii < _chatParticipantToggles.Length; ii++)
        {
            var toggle = _chatParticipantToggles[ii];
            if (_players.Count <= ii)
            {
                toggle.gameObject.SetActive(false);
                continue;
            }
            
            var player = _players[ii];
            toggle.SetTitleText(player.player.IsLocal ? "ME" : player.player.GetVoiceDisplayName().ToUpper());
            var participant = player.participant;

            // No matching participant: if this client has chat enabled and is connected, the other
            // player is shown as disabled; otherwise the labels are blanked and the help text says
            // this client is not connected. The toggle's value is left unchanged in both cases.
            if (participant == null)
            {
                if (IsChatEnabled() && VoiceChatManager.Instance.IsConnectedToChannel())
                {
                    toggle.SetOffText("DISABLED");
                    toggle.SetOnText("DISABLED");
                    toggle.SetHelpText(_otherUserNotConnectedHelpText);
                }
                else
                {
                    toggle.SetOffText("");
                    toggle.SetOnText("");
                    toggle.SetHelpText(_selfNotConnectedHelpText);
                }
            }
            else if (participant.IsSelf)
            {
                // The local participant's toggle shows the manager's self-mute state rather than
                // LocalMute.
                toggle.SetHelpText(_muteSelfHelpText);
                toggle.SetValue(VoiceChatManager.Instance.IsSelfMuted());
                toggle.SetOnText("MUTED");
                toggle.SetOffText("ENABLED");
            }
            else
            {
                // A blocked user shows BLOCKED in both states, and UpdateMuted keeps that user
                // muted whatever the toggle says.
                if (participant.IsBlocked())
                {
                    toggle.SetHelpText(_blockedUserHelpText);
                    toggle.SetOnText("BLOCKED");
                    toggle.SetOffText("BLOCKED");
                }
                else
                {
                    toggle.SetHelpText(_muteOthersHelpText);
                    toggle.SetOnText("MUTED");
                    toggle.SetOffText("ENABLED");
                }

                // For other participants, blocked or not, LocalMute drives the toggle.
                toggle.SetValue(participant.LocalMute);
            }
            
            toggle.gameObject.SetActive(true);
        }
        
        // Rebuilds the group's button list because toggles were shown or hidden above.
        _menuGroup.StoreButtons(true);
    }

    private void UpdateVoiceChatEnabled(bool enabled)
    {
        // Saves the choice, then reads it back through IsChatEnabled so the toggle shows the
        // combined result.
        SaveDataManager.Instance.GetGameSettings().voiceChatEnabled = enabled;
        UpdateChatEnabledDisplay();
        if (!enabled)
        {
            // Disconnecting clears the participant map and redraws at once, without waiting for
            // channel events.
            VoiceChatManager.Instance.DisconnectAllChannels();
            _participants.Clear();
            UpdatePlayerList();
        }
        else
        {
            // Enabling asks the manager to join the current room's channel; the list then
            // refreshes through the channel events subscribed in OnEnable.
            VoiceChatManager.Instance.CheckConnectToCurrentRoomVoiceChannel();
        }
    }

    private void UpdateVoiceChatVolume(object value)
    {
        // The selector passes its value boxed, and the cast requires an int; the same number is
        // saved and sent to the voice chat manager.
        int intValue = (int)value;
        SaveDataManager.Instance.GetGameSettings().voiceChatVolume = intValue;
        VoiceChatManager.Instance.UpdateVolume(intValue);
    }

    /// <summary>
    /// Here enabled means muted, matching the toggle's MUTED on-text. Rows with no player or no
    /// participant are ignored. Example: the third toggle calls UpdateMuted(2, true), which mutes
    /// _players[2]'s participant.
    /// </summary>
    private void UpdateMuted(int index, bool enabled)
    {
        if (_players.Count <= index || _players[index].participant == null)
        {
            return;
        }
        
        var participant = _players[index].participant;
        // Blocked participants are forced to muted, so unmuting a blocked user has no effect.
        if (participant != null && participant.IsBlocked())
        {
            enabled = true;
        }
        
        VoiceChatManager.Instance.SetParticipantMute(participant, enabled);
    }
    /// <summary>
    /// Fixed-index handlers wired in Awake, one for each toggle.
    /// </summary>
    public void UpdateMuted1(bool enabled)
    {
        UpdateMuted(0, enabled);
    }
    public void UpdateMuted2(bool enabled)
    {
        UpdateMuted(1, enabled);
    }
    public void UpdateMuted3(bool enabled)
    {
        UpdateMuted(2, enabled);
    }
    public void UpdateMuted4(bool enabled)
    {
        UpdateMuted(3, enabled);
    }
    public void UpdateMuted5(bool enabled)
    {
        UpdateMuted(4, enabled);
    }
    public void UpdateMuted6(bool enabled)
    {
        UpdateMuted(5, enabled);
    }

    /// <summary>
    /// Call this before showing the menu; the flag lasts until OnDisable.
    /// </summary>
    public void SetOpenedViaDirectLink()
    {
        _openedViaDirectLink = true;
    }
    
    /// <summary>
    /// Pairs a room player with that player's voice participant, which may be null.
    /// </summary>
    private struct PlayerAndParticipant
    {
        public Player player;
        public IParticipant participant;
    }
}
