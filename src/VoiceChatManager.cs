/*
 * Keeps one persistent manager that connects the local player to voice chat for the current
 * networked room, using the VivoxUnity client. CheckConnectToCurrentRoomVoiceChannel and
 * CheckLoginAndConnectToChannel check settings, membership and login state, then either log in
 * first or join at once. Login state comes from the session's PropertyChanged callback, and the
 * join callback is stored in OnUserLoggedInEvent. Joining a channel subscribes participant,
 * message and state handlers; they are removed when the local player leaves or both audio and text
 * disconnect. Muting, block tracking and output volume operate on the current channel's
 * participants and on the client's audio devices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Photon.Pun;
using Rewired;
using UnityEngine;
using VivoxUnity;
using Rewired.Integration.UnityUI;

/// <summary>
/// Reached through the static Instance accessor, which finds or creates the single component and
/// keeps it across scene loads.
/// </summary>
public class VoiceChatManager : MonoBehaviour
{
    private const string _server = "https://mt1p.www.vivox.com/api2";
    private const string _domain = "mt1p.vivox.com";
    private const string _tokenIssuer = "YOUR_VIVOX_TOKEN_ISSUER";
    private const string _tokenKey = "YOUR_VIVOX_TOKEN_KEY";

    /// <summary>
    /// Stored by Login so that the participant-removed and channel-state handlers can fetch the
    /// same login session again when they delete a channel session.
    /// </summary>
    private AccountId _accountId;
    public ILoginSession LoginSession;
    private string _displayName;
    private IChannelSession _currentChannel;
    /// <summary>
    /// One lifetime, used for both the login token and the channel connect token.
    /// </summary>
    private TimeSpan _tokenExpiration = TimeSpan.FromSeconds(90);
    /// <summary>
    /// Set by PartyChangeStatusChanged; while true, CheckLoginAndConnectToChannel returns without
    /// connecting.
    /// </summary>
    private bool _inOsLevelPartyChat;
    /// <summary>
    /// Channel to join once login finishes; ConnectToChannelAfterLogin reads it when it runs, and
    /// disconnecting or logging out clears it.
    /// </summary>
    private string _channelName;
    private Client _client = new Client();
    /// <summary>
    /// Starts as a random GUID so a voice chat id exists even if SetPlatformAccountId is never
    /// called.
    /// </summary>
    private string _platformAccountId = Guid.NewGuid().ToString();
    /// <summary>
    /// A participant sits in at most one of these two sets; a running force-mute or force-unmute
    /// coroutine stops once its participant leaves its set.
    /// </summary>
    private HashSet<IParticipant> _shouldMuteParticipants = new HashSet<IParticipant>();
    private HashSet<IParticipant> _shouldUnmuteParticipants = new HashSet<IParticipant>();
    /// <summary>
    /// Voice chat ids of users who blocked the local player, filled by HandleVoiceChatBlockedEvent
    /// and emptied on logout.
    /// </summary>
    private HashSet<string> _blockedVoiceChatIds = new HashSet<string>();
    
    /// <summary>
    /// Becomes false after Cleanup, because Cleanup sets _client to null.
    /// </summary>
    public bool IsInitialized { get { return _client != null && _client.Initialized; } }
    
    // Settings
    private Uri _serverUri { get { return new Uri(_server); } }
    public LoginState LoginState { get; private set; }
    /// <summary>
    /// Null before any Login call, so callers must check for null before counting.
    /// </summary>
    public IReadOnlyDictionary<ChannelId, IChannelSession> ActiveChannels { get { return LoginSession?.ChannelSessions; } }
    public IAudioDevices AudioInputDevices { get { return _client.AudioInputDevices; } }
    public IAudioDevices AudioOutputDevices { get { return _client.AudioOutputDevices; } }
        
    public event ParticipantValueChangedHandler OnSpeechDetectedEvent;
    public event ParticipantValueChangedHandler OnAudioEnergyChangedEvent;
    public event ParticipantStatusChangedHandler OnParticipantAddedEvent;
    public event ParticipantStatusChangedHandler OnParticipantRemovedEvent;
    public event ChannelTextMessageChangedHandler OnTextMessageLogReceivedEvent;
    public event SessionStateChangedHandler OnSessionStateChanged;
    public event LoginStatusChangedHandler OnUserLoggedInEvent;
    public event LoginStatusChangedHandler OnUserLoggedOutEvent;
    public event LoginStatusChangedHandler OnDisconnectedFromChannel;
    public event LoginStatusChangedHandler OnConnectedToChannel;

    public enum ChatCapability
    {
        TextOnly,
        AudioOnly,
        TextAndAudio
    }

    public enum ChangedProperty
    {
        None,
        Speaking,
        Typing,
        Muted
    }

    /// <summary>
    /// Prefixes joined to the platform account id to form the voice chat id.
    /// </summary>
    public const string XBOX_PLATFORM_IDENT = "__XBOX__";
    public const string SWITCH_PLATFORM_IDENT = "__SWITCH__";
    public const string PS_PLATFORM_IDENT = "__PS__";
    public const string STEAM_PLATFORM_IDENT = "__STEAM__";
    
    /// <summary>
    /// A failed Initialize is only logged, so InitPlatformSpecific still runs and IsInitialized
    /// stays false.
    /// </summary>
    public void Init()
    {
        try
        {
            VivoxLog("Initialize client");
            _client.Initialize();
        }
        catch (Exception e)
        {
            Debug.LogError("Vivox error initializing");
            Debug.LogException(e);
        }
        InitPlatformSpecific();
    }

    private void InitPlatformSpecific()
    {
    }

    /// <summary>
    /// Joining an OS-level party drops every channel, and leaving it tries to rejoin the current
    /// room's channel.
    /// </summary>
    private void PartyChangeStatusChanged(bool inChat)
    {
        _inOsLevelPartyChat = inChat;
        if (_inOsLevelPartyChat)
        {
            DisconnectAllChannels();
        }
        else
        {
            CheckConnectToCurrentRoomVoiceChannel();
        }
    }

    /// <summary>
    /// Runs the static Client.Cleanup first, then uninitializes this client and ignores any error.
    /// Nulling _client turns IsInitialized false.
    /// </summary>
    private void Cleanup()
    {
        Client.Cleanup();

        if (_client != null)
        {
            VivoxLog("Uninitializing client.");
            try
            {
                _client.Uninitialize();
            }
            catch (Exception)
            {
            }

            _client = null;
        }
    }

    /// <summary>
    /// Joins a channel named after the Photon room only when voice chat is enabled and this machine
    /// is a host with streaming clients or a remote client.
    /// </summary>
    public void CheckConnectToCurrentRoomVoiceChannel()
    {
        VivoxLog("CheckConnectToCurrentRoomVoiceChannel");
        if (!SaveDataManager.Instance.GetGameSettings().voiceChatEnabled)
        {
            return;
        }

        if (PhotonNetwork.CurrentRoom == null) return;
        if (GameDataHelper.Instance == null) return;
        if (GameDataHelper.Instance.IsHostWithStreamingClients() || GameDataHelper.Instance.IsRemoteClient())
        {
            CheckLoginAndConnectToChannel(PhotonNetwork.CurrentRoom.Name);
        }
    }

    private void OnDestroy()
    {
        Cleanup();
    }

    private void OnApplicationQuit()
    {
        Cleanup();
    }
    
    /// <summary>
    /// Each guard returns silently. If the player is already logged in and in a channel with this
    /// name, nothing happens; any other case drops all channels before joining the new one.
    /// </summary>
    public void CheckLoginAndConnectToChannel(string channelName)
    {
        VivoxLog("CheckLoginAndConnectToChannel - " + channelName);
        
        if (!SaveDataManager.Instance.GetGameSettings().voiceChatEnabled)
            return;
        
        if (_inOsLevelPartyChat)
        {
            return;
        }
        
        if (!IsInitialized)
        {
            return;
        }

        if (!MatchMakingManager.Instance.HasOnlineMembership())
        {
            return;
        }

        if (LoginState == LoginState.LoggedIn && IsConnectedToChannel() && _channelName == channelName)
        {
            return;
        }
        
        DisconnectAllChannels();
        
        _channelName = channelName;
        // LoggedOut and LoggingOut start a new login that joins when it completes. LoggedIn joins
        // now. LoggingIn replaces the login callback, so the join runs when the pending login
        // reports LoggedIn.
        switch (LoginState)
        {
            case LoginState.LoggedOut:
            case LoginState.LoggingOut:
               Login(ConnectToChannelAfterLogin);
                break;
            case LoginState.LoggedIn:
                ConnectToChannelAfterLogin();
                break;
            case LoginState.LoggingIn:
                OnUserLoggedInEvent = ConnectToChannelAfterLogin;
                break;
            default:
                break;
        }
    }
    
    /// <summary>
    /// Always joins as non-positional, audio-only, with transmission switched to this channel.
    /// </summary>
    private void ConnectToChannelAfterLogin()
    {
        JoinChannel(_channelName, ChannelType.NonPositional, ChatCapability.AudioOnly, true);
    }

    public void SetDisplayName(string displayName)
    {
        _displayName = displayName;
    }

    public void SetPlatformAccountId(string uid)
    {
        // A null uid gets a fresh GUID, so the voice chat id is never built from null.
        if (uid == null) uid = Guid.NewGuid().ToString();
        _platformAccountId = uid;
    }

    public static string GetPlatformIdent()
    {
        return STEAM_PLATFORM_IDENT;
    }

    /// <summary>
    /// For example, account id "abc" gives "__STEAM__abc". This string becomes the Vivox account
    /// name, which HandleVoiceChatBlockedEvent compares with participant account names.
    /// </summary>
    public string GetVoiceChatId()
    {
        if (_platformAccountId == null) _platformAccountId = Guid.NewGuid().ToString();
        return GetPlatformIdent() + _platformAccountId;
    }

    public string GetVoiceChatDisplayName()
    {
        if (!string.IsNullOrWhiteSpace(_displayName)) return _displayName;
        
        // With no display name set, each call makes a new random four-part suffix, so repeated
        // calls can return different names.
        return "Anonymous Player " + Utils.GetRandomRoomName(4);
    }

    /// <summary>
    /// Assigns the handler with = rather than adding it, so only this login callback stays
    /// attached. PropertyChanged is hooked before BeginLogin so the state changes that set
    /// LoginState are not missed. A failed EndLogin unhooks the handler and resets the state to
    /// LoggedOut.
    /// </summary>
    public void Login(LoginStatusChangedHandler onLoginHandler = null)
    {
        OnUserLoggedInEvent = onLoginHandler;
        _accountId = new AccountId(_tokenIssuer, GetVoiceChatId(),_domain, GetVoiceChatDisplayName());
        LoginSession = _client.GetLoginSession(_accountId);
        LoginSession.PropertyChanged += OnLoginSessionPropertyChanged;
        LoginSession.BeginLogin(_serverUri, LoginSession.GetLoginToken(_tokenKey, _tokenExpiration), SubscriptionMode.Accept, null, null, null, ar =>
        {
            try
            {
                LoginSession.EndLogin(ar);
            }
            catch (Exception e)
            {
                VivoxLogError("Login failed: " + e.Message);
                LoginSession.PropertyChanged -= OnLoginSessionPropertyChanged;
                LoginState = LoginState.LoggedOut;
            }
        });
    }

    /// <summary>
    /// Requires LoggedIn. Handlers are attached before BeginConnect so no early participants or
    /// messages are missed. TextOnly connects text only, AudioOnly connects audio only, and
    /// TextAndAudio connects both. On success the speakers UI is shown and OnConnectedToChannel
    /// fires; a failed EndConnect only clears _currentChannel.
    /// </summary>
    private void JoinChannel(string channelName, ChannelType channelType = ChannelType.NonPositional, ChatCapability chatCapability = ChatCapability.AudioOnly, bool switchTransmission = true, Channel3DProperties properties = null)
    {
        if (LoginState != LoginState.LoggedIn)
        {
            VivoxLogError("Cannot join a channel when not logged in.");
            return;
        }
        
        VivoxLog("JoinChannel " + channelName);
        
        var newChannelId = new ChannelId(_tokenIssuer, channelName, _domain, channelType, properties);
        _currentChannel = LoginSession.GetChannelSession(newChannelId);
        _currentChannel.PropertyChanged += OnChannelPropertyChanged;

        _currentChannel.Participants.AfterKeyAdded += OnParticipantAdded;
        _currentChannel.Participants.BeforeKeyRemoved += OnParticipantRemoved;
        _currentChannel.Participants.AfterValueUpdated += OnParticipantValueUpdated;
        _currentChannel.MessageLog.AfterItemAdded += OnMessageLogReceived;

        _currentChannel.BeginConnect(chatCapability != ChatCapability.TextOnly, chatCapability != ChatCapability.AudioOnly, switchTransmission, _currentChannel.GetConnectToken(_tokenKey, _tokenExpiration), result =>
        {
            try
            {
                _currentChannel.EndConnect(result);
                VoiceChatSpeakersUi.INSTANCE.gameObject.SetActive(true);
                OnConnectedToChannel?.Invoke();
            }
            catch (Exception e)
            {
                VivoxLogError("Could not connect to voice channel: " + e.Message);
                _currentChannel = null;
            }
        });
    }
    
    /// <summary>
    /// Counts channel sessions held by the login session, whatever their connection state.
    /// </summary>
    public bool IsConnectedToChannel()
    {
        return ActiveChannels != null && ActiveChannels.Count > 0;
    }

    public void ReturnedToMenuFromGame()
    {
        DisconnectAndLogout();
    }

    public void DisconnectAndLogout()
    {
        DisconnectAllChannels();
        Logout();
    }

    /// <summary>
    /// Errors from Disconnect are ignored. Afterwards the channel fields are always cleared and
    /// OnDisconnectedFromChannel is always raised, even when no channel existed.
    /// </summary>
    public void DisconnectAllChannels()
    {
        if(VoiceChatSpeakersUi.INSTANCE != null)
            VoiceChatSpeakersUi.INSTANCE.gameObject.SetActive(false);
        
        try
        {
            if (ActiveChannels?.Count > 0)
            {
                foreach (var channel in ActiveChannels)
                {
                    channel?.Disconnect();
                }
            }
        }
        catch (Exception)
        {
        }

        _channelName = null;
        _currentChannel = null;
        OnDisconnectedFromChannel?.Invoke();
    }

    public void ClearBlockedUser()
    {
        _blockedVoiceChatIds.Clear();
    }

    /// <summary>
    /// Raises OnUserLoggedOutEvent before logging out, then unhooks the state handler. Because the
    /// later LoggedOut change is no longer seen, LoginState is set here directly.
    /// </summary>
    public void Logout()
    {
        VivoxLog("Logout");
        ClearBlockedUser();
        if (LoginSession != null)
        {
            OnUserLoggedOutEvent?.Invoke();
            LoginSession.Logout();
            LoginSession.PropertyChanged -= OnLoginSessionPropertyChanged;
        }

        LoginState = LoginState.LoggedOut;

        _channelName = null;
        _currentChannel = null;
    }
    
    // range between -50 and 20;
    private int GetDecibelVolume(int volume)
    {
        if (volume <= 0) return -50;
        switch (volume)
        {
            case 1:
                return -10;
            case 2:
                return -6;
            case 3:
                return -3;
            case 4:
                return -1;
            case 5:
                return 0;
            case 6:
                return 2;
            case 7:
                return 5;
            case 8:
                return 9;
            case 9:
                return 14;
            case 10:
                return 20;
        }
        
        return 20;
    }

    /// <summary>
    /// Returns in any of the three states that are not logged in. The decibel value is computed now
    /// and applied in the BeginRefresh callback, once the device list has refreshed.
    /// </summary>
    public void UpdateVolume(int volume)
    {
        if (LoginState == LoginState.LoggingOut || LoginState == LoginState.LoggingIn || LoginState == LoginState.LoggedOut)
        {
            return;
        }

        if (AudioOutputDevices == null)
        {
            return;
        }
        var decibelVolume = GetDecibelVolume(volume);
        AudioOutputDevices.BeginRefresh(result =>
        {
            VivoxLog("Setting Vivox Volume: " + decibelVolume);
            AudioOutputDevices.VolumeAdjustment = decibelVolume;
        });
    }

    /// <summary>
    /// Returns an empty list when no channel is current. Otherwise it puts the local player first,
    /// then sorts the others by display name.
    /// </summary>
    public List<IParticipant> GetParticipants()
    {
        List<IParticipant> channelParticipants = new List<IParticipant>();
        if (_currentChannel != null)
        {
            foreach (var key in _currentChannel.Participants.Keys)
            {
                channelParticipants.Add(_currentChannel.Participants[key]);
            }

            channelParticipants = channelParticipants.OrderByDescending(x => x.IsSelf).ThenBy(x => x.Account.DisplayName).ToList();
        }

        return channelParticipants;
    }

    /// <summary>
    /// Moving the participant between the two sets makes any running coroutine for the opposite
    /// state stop at its next check. For the local player, the microphone mute follows as well.
    /// </summary>
    public void SetParticipantMute(IParticipant participant, bool muted)
    {
        if (participant == null)
            return;

        if (muted)
        {
            _shouldMuteParticipants.Add(participant);
            _shouldUnmuteParticipants.Remove(participant);
            StartCoroutine(ForceMuteParticipant(participant));
        }
        else
        {
            _shouldMuteParticipants.Remove(participant);
            _shouldUnmuteParticipants.Add(participant);
            StartCoroutine(ForceUnMuteParticipant(participant));
        }
        
        if (!participant.IsSelf)
            return;

        if (AudioInputDevices == null)
        {
            return;
        }

        AudioInputDevices.Muted = muted;
    }

    /// <summary>
    /// Sets the mute at once, waits one frame, then sets it again up to 20 times, waiting
    /// Yielders.Get(0.1f) between passes. It stops early if the participant is no longer in
    /// _shouldMuteParticipants.
    /// </summary>
    private IEnumerator ForceMuteParticipant(IParticipant participant)
    {
        participant.LocalMute = true;
        yield return null;
        for (int i = 0; i < 20; i++)
        {
            if (!_shouldMuteParticipants.Contains(participant))
            {
                yield break;
            }
            participant.LocalMute = true;
            yield return Yielders.Get(0.1f);
        }
    }
    
    /// <summary>
    /// Same as ForceMuteParticipant but for unmuting, and it watches _shouldUnmuteParticipants
    /// instead.
    /// </summary>
    private IEnumerator ForceUnMuteParticipant(IParticipant participant)
    {
        participant.LocalMute = false;
        yield return null;
        for (int i = 0; i < 20; i++)
        {
            if (!_shouldUnmuteParticipants.Contains(participant))
            {
                yield break;
            }
            participant.LocalMute = false;
            yield return Yielders.Get(0.1f);
        }
    }

    /// <summary>
    /// Writes LocalMute only when it differs and ignores errors from that write, so the microphone
    /// mute for the local player is still applied.
    /// </summary>
    private void SetParticipantMuteInternal(IParticipant participant, bool muted)
    {
        if (participant == null)
            return;

        try
        {
            if (participant.LocalMute != muted)
            {
                participant.LocalMute = muted;
            }
        }
        catch (Exception)
        {
            
        }
        
        if (!participant.IsSelf)
            return;

        if (AudioInputDevices == null)
        {
            return;
        }

        AudioInputDevices.Muted = muted;
    }

    /// <summary>
    /// Reports not muted when no input devices are available.
    /// </summary>
    public bool IsSelfMuted()
    {
        if(AudioInputDevices == null)
        {
            VivoxLogError("Audio Input Devices is null");
            return false;
        }
        
        return AudioInputDevices.Muted;
    }

    /// <summary>
    /// Forwards each new channel text message together with its sender's display name.
    /// </summary>
    private void OnMessageLogReceived(object sender, QueueItemAddedEventArgs<IChannelTextMessage> textMessage)
    {
        ValidateArgs(new object[] { sender, textMessage });
        var channelTextMessage = textMessage.Value;
        OnTextMessageLogReceivedEvent?.Invoke(channelTextMessage.Sender.DisplayName, channelTextMessage);
    }

    /// <summary>
    /// Mirrors the session's State into LoginState. On LoggedIn it runs the stored login callback
    /// first, then applies the saved voice volume. On LoggedOut it unhooks itself.
    /// </summary>
    private void OnLoginSessionPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        // We only care about state changes:
        if (propertyChangedEventArgs.PropertyName != "State")
            return;

        ILoginSession loginSession = (ILoginSession)sender;
        LoginState = loginSession.State;

        VivoxLog("Detecting login session change " + LoginState);
        switch (LoginState)
        {
            case LoginState.LoggingIn:
                VivoxLog("OnLoginSessionPropertyChanged - Logging in");
                break;
            case LoginState.LoggedIn:
                VivoxLog("OnLoginSessionPropertyChanged - Connected to voice server and logged in.");
                OnUserLoggedInEvent?.Invoke();
                UpdateVolume(SaveDataManager.Instance.GetGameSettings().voiceChatVolume);
                break;
            case LoginState.LoggingOut:
                VivoxLog("OnLoginSessionPropertyChanged - Logging out");
                break;           
            case LoginState.LoggedOut:
                VivoxLog("OnLoginSessionPropertyChanged - Logged out");
                LoginSession.PropertyChanged -= OnLoginSessionPropertyChanged;
                break;
        }
    }

    /// <summary>
    /// Participants for which IsBlocked() returns true are muted as soon as they join, before
    /// listeners hear about them.
    /// </summary>
    private void OnParticipantAdded(object sender, KeyEventArg<string> keyEventArg)
    {
        ValidateArgs(new object[] { sender, keyEventArg });
        var source = (IReadOnlyDictionary<string, IParticipant>)sender;
        var participant = source[keyEventArg.Key];
        var username = participant.Account.Name;
        var channel_id = participant.ParentChannelSession.Key;
        var channel = participant.ParentChannelSession;
                        
        VivoxLog("Participant Added " + username);

        if(participant.IsBlocked())
        {
            SetParticipantMute(participant, true);
        }

        OnParticipantAddedEvent?.Invoke(username, channel_id, participant);
    }

    /// <summary>
    /// Hooked to BeforeKeyRemoved, so the key can still be read here. When the local player is the
    /// one leaving, every channel handler is removed and the channel session is deleted.
    /// </summary>
    private void OnParticipantRemoved(object sender, KeyEventArg<string> keyEventArg)
    {
        ValidateArgs(new object[] { sender, keyEventArg });
        var source = (IReadOnlyDictionary<string, IParticipant>)sender;
        var participant = source[keyEventArg.Key];
        var username = participant.Account.Name;
        var channel_id = participant.ParentChannelSession.Key;
        var channel = participant.ParentChannelSession;

        VivoxLog("Participant Removed " + username);

        if (participant.IsSelf)
        {
            VivoxLog("Unsubscribing from: " + channel.Key.Name);
            channel.PropertyChanged -= OnChannelPropertyChanged;
            channel.Participants.AfterKeyAdded -= OnParticipantAdded;
            channel.Participants.BeforeKeyRemoved -= OnParticipantRemoved;
            channel.Participants.AfterValueUpdated -= OnParticipantValueUpdated;
            channel.MessageLog.AfterItemAdded -= OnMessageLogReceived;
            _client.GetLoginSession(_accountId).DeleteChannelSession(channel.Channel);
        }

        OnParticipantRemovedEvent?.Invoke(username, channel_id, participant);
    }

    /// <summary>
    /// Throws on the first null entry. The exception always names the array parameter, not the
    /// actual argument.
    /// </summary>
    private static void ValidateArgs(object[] objs)
    {
        foreach (var obj in objs)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(objs), "Specify a non-null/non-empty argument.");
        }
    }

    /// <summary>
    /// Only SpeechDetected changes are forwarded to listeners; other property names produce no
    /// event.
    /// </summary>
    private void OnParticipantValueUpdated(object sender, ValueEventArg<string, IParticipant> valueEventArg)
    {
        ValidateArgs(new object[] { sender, valueEventArg });
        _ = ((IReadOnlyDictionary<string, IParticipant>)sender)[valueEventArg.Key];

        string username = valueEventArg.Value.Account.Name;
        var channelId = valueEventArg.Value.ParentChannelSession.Key;
        switch (valueEventArg.PropertyName)
        {
            case "SpeechDetected":
                OnSpeechDetectedEvent?.Invoke(username, channelId, valueEventArg.Value.SpeechDetected);
                break;
            case nameof(valueEventArg.Value.AudioEnergy):
                
                break;
        }
    }

    /// <summary>
    /// When audio drops, every participant is reported as not speaking. When audio and text are
    /// both disconnected, the handlers are removed and the session is deleted. Every AudioState
    /// change is passed to OnSessionStateChanged.
    /// </summary>
    private void OnChannelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        ValidateArgs(new object[] { sender, propertyChangedEventArgs });
        var channel = (IChannelSession)sender;

        if (propertyChangedEventArgs.PropertyName == "AudioState" && channel.AudioState == ConnectionState.Disconnected)
        {
            VivoxLog("Audio disconnected from: " + channel.Key.Name);

            foreach (var participant in channel.Participants)
            {
                OnSpeechDetectedEvent?.Invoke(participant.Account.Name, channel.Channel, false);
            }
        }

        if (propertyChangedEventArgs.PropertyName == "AudioState" || propertyChangedEventArgs.PropertyName == "TextState")
        {
            if (channel.AudioState == ConnectionState.Disconnected && channel.TextState == ConnectionState.Disconnected)
            {
                VivoxLog("Unsubscribing from: " + channel.Key.Name);
                channel.PropertyChanged -= OnChannelPropertyChanged;
                channel.Participants.AfterKeyAdded -= OnParticipantAdded;
                channel.Participants.BeforeKeyRemoved -= OnParticipantRemoved;
                channel.Participants.AfterValueUpdated -= OnParticipantValueUpdated;
                channel.MessageLog.AfterItemAdded -= OnMessageLogReceived;
                _client.GetLoginSession(_accountId).DeleteChannelSession(channel.Channel);
            }
        }

        if (propertyChangedEventArgs.PropertyName == "AudioState")
        {
            switch (channel.AudioState)
            {
                case ConnectionState.Connecting:
                    VivoxLog("Audio connecting in " + channel.Key.Name);
                    break;
                case ConnectionState.Connected:
                    VivoxLog("Audio connected in " + channel.Key.Name);
                    break;
                case ConnectionState.Disconnecting:
                    VivoxLog("Audio disconnecting in " + channel.Key.Name);
                    break;
                case ConnectionState.Disconnected:
                    VivoxLog("Audio disconnected in " + channel.Key.Name);
                    break;
            }

            OnSessionStateChanged?.Invoke(channel.AudioState);
        }
    }

    /// <summary>
    /// Acts only when the local player is the blocked one. It remembers the blocker's id and mutes
    /// any current participant whose account name equals that id, which matches the GetVoiceChatId
    /// format.
    /// </summary>
    public void HandleVoiceChatBlockedEvent(VoiceChatBlockedEvent blockedEvent)
    {
        if (GetVoiceChatId() != blockedEvent.blockedChatId)
            return;

        _blockedVoiceChatIds.Add(blockedEvent.blockedByChatId);
        IList<IParticipant> participants = GetParticipants();
        foreach (var participant in participants)
        {
            if (participant.Account.Name == blockedEvent.blockedByChatId)
            {
                SetParticipantMute(participant, true);
            }
        }
    }

    public bool IsGenericBlocked(string voiceChatId)
    {
        return _blockedVoiceChatIds.Contains(voiceChatId);
    }
    
    private void VivoxLog(string msg)
    {
    }

    /// <summary>
    /// Prefixes the message with Time.time so errors can be ordered within a run.
    /// </summary>
    private void VivoxLogError(string msg)
    {
        Debug.LogError(Time.time + " <color=red>VivoxVoice: </color>: " + msg);
    }

    /// <summary>
    /// Guards the lazy lookup and creation in Instance.
    /// </summary>
    private static object m_Lock = new object();
    
    /// <summary>
    /// Signatures of the events this manager raises; usernames are Vivox account names, which are
    /// voice chat ids.
    /// </summary>
    public delegate void SessionStateChangedHandler(ConnectionState state);
    
    public delegate void ParticipantValueChangedHandler(string username, ChannelId channel, bool value);
    
    public delegate void ParticipantStatusChangedHandler(string username, ChannelId channel, IParticipant participant);
    
    public delegate void LoginStatusChangedHandler();
    
    public delegate void ChannelTextMessageChangedHandler(string sender, IChannelTextMessage channelTextMessage);

    private static VoiceChatManager m_Instance;

    /// <summary>
    /// If no instance is set, it searches the scene and creates a new GameObject only when none is
    /// found. DontDestroyOnLoad runs on every access, not just on creation.
    /// </summary>
    public static VoiceChatManager Instance
    {
        get
        {
            lock (m_Lock)
            {
                if (m_Instance == null)
                {
                    m_Instance = (VoiceChatManager) FindObjectOfType(typeof(VoiceChatManager));
                    
                    if (m_Instance == null)
                    {
                        GameObject go = new GameObject();
						
                        m_Instance = go.AddComponent<VoiceChatManager>();
						
                        go.name = typeof(VoiceChatManager).ToString() + " (Singleton)";
                    }
                }
				
                DontDestroyOnLoad(m_Instance.gameObject);
                return m_Instance;
            }
        }
    }
    
    /// <summary>
    /// Lets a component placed in the scene claim the singleton before anything reads Instance;
    /// later duplicates do not replace it.
    /// </summary>
    private void Awake()
    {
        if (m_Instance == null)
            m_Instance = this;
    }
}
