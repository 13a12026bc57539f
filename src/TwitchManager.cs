/*
 * Connects the chat bot to the configured Twitch channel and turns chat lines into votes for
 * LocalPlayWebGameManager. The token starts as the built-in value, or the saved one if present. A
 * connection error either triggers a one-time download of a fresh token, when the message reports
 * failed authentication, or a delayed retry counted against MAX_CONNECTION_ATTEMPTS. Handlers are
 * subscribed on connect and cleared by Disconnect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TwitchChatConnect.Client;
using TwitchChatConnect.Config;
using TwitchChatConnect.Data;
using UnityEngine;
using UnityEngine.Networking;

public class TwitchManager : Singleton<TwitchManager>
{
    /// <summary>
    /// Compared after incrementing, so connection errors allow ten retries: the eleventh error
    /// gives up, for at most eleven attempts per ConnectToChannel call.
    /// </summary>
    private const int MAX_CONNECTION_ATTEMPTS = 10;
    private const float RECONNECT_WAIT = 0.1f;

    [SerializeField]
    private TwitchConnectData _initTwitchConnectData;

    private int _connectRetryCount = 0;
    private string _channelName = null;
    private string _botAccessToken;
    /// <summary>
    /// Set as soon as the first token download starts and reset nowhere here, so a token is fetched
    /// at most once per manager.
    /// </summary>
    private bool _checkedS3Token;
    private int _receievedMessageCount = 0;

    private void Start()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);

        _botAccessToken = "YOUR_TWITCH_BOT_ACCESS_TOKEN";

        var accessToken = SaveDataManager.Instance.GetSaveData().twitchChatAccessToken;
        if (!String.IsNullOrWhiteSpace(accessToken))
        {
            _botAccessToken = accessToken;
        }
    }

    public void SetTwitchChannel(string channelName)
    {
        // Saves only when the channel actually changes. It does not reconnect, so ConnectToChannel
        // must be called to use the new channel.
        if (SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel == channelName)
        {
            return;
        }

        SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel = channelName;
        SaveDataManager.Instance.Save();
    }

    public void ConnectToChannel()
    {
        // Each public connect starts with a fresh retry budget and message count, using the
        // channel currently in settings.
        _channelName = SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel;
        _connectRetryCount = 0;
        if (!ShouldConnectToChat())
        {
            return;
        }

        _receievedMessageCount = 0;
        ConnectToChannelInternal();
    }

    private bool ShouldConnectToChat()
    {
        if (String.IsNullOrWhiteSpace(_channelName))
        {
            return false;
        }

        return SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup();
    }

    private void ConnectToChannelInternal()
    {
        Debug.Log("Attempting to connect to Twitch channel: " + _channelName);
        try
        {
            TwitchConnectConfig config = new TwitchConnectConfig("SampleChatReaderBot", "oauth:" + _botAccessToken, _channelName.ToLower());
            TwitchChatClient.instance.Init(config, TwitchChatConnected, TwitchChatConnectionError);
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    private IEnumerator ConnectToChannelDelayed()
    {
        yield return Yielders.Get(RECONNECT_WAIT);
        ConnectToChannelInternal();
    }

    private void TwitchChatConnected()
    {
        Debug.Log("Connected to Twitch Chat");
        TwitchChatClient.instance.onChatMessageReceived += MessageReceived;
        TwitchChatClient.instance.onChatCommandReceived += CommandReceived;
    }

    private void TwitchChatConnectionError(string message)
    {
        Debug.LogError("Unable to connect to Twitch Chat: " + message);
        // Authentication failures do not touch the retry counter. The first one starts a token
        // download, which reconnects by itself on success, and later ones just stop.
        if (message != null && message.ToLower().Contains("authentication failed"))
        {
            // Look up updated access token and try again
            if (!_checkedS3Token)
            {
                StartCoroutine(PullTwitchTokenFromS3());
            }
            return;
        }

        _connectRetryCount++;
        if (_connectRetryCount > MAX_CONNECTION_ATTEMPTS)
        {
            return;
        }

        StartCoroutine(ConnectToChannelDelayed());
    }

    private IEnumerator PullTwitchTokenFromS3()
    {
        Debug.Log("Checking for updated token");
        _checkedS3Token = true;

        using var webRequest = UnityWebRequest.Get("https://tokens.example/access.txt");
        yield return webRequest.SendWebRequest();
        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(webRequest.error);
            yield break;
        }

        // A failed or blank download keeps the old token and ends without reconnecting. A good one
        // is saved, then used directly through ConnectToChannelInternal, so the retry count is not
        // reset.
        string newToken = webRequest.downloadHandler.text;
        if (!String.IsNullOrWhiteSpace(newToken))
        {
            _botAccessToken = newToken;
            SaveDataManager.Instance.GetSaveData().twitchChatAccessToken = _botAccessToken;
            SaveDataManager.Instance.Save();
            ConnectToChannelInternal();
        }
    }

    public void CheckAndReconnect()
    {
        try
        {
            if (!SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup())
            {
                return;
            }

            // Reconnects only when integration is set up and the client is not both connected and
            // authenticated. The reconnect disconnects, waits one second, and goes through
            // ConnectToChannel for a fresh retry budget.
            if (TwitchChatClient.instance.IsConnected() && TwitchChatClient.instance.IsAuthenticated())
            {
                return;
            }

            StartCoroutine(DelayedReconnect());
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    private IEnumerator DelayedReconnect()
    {
        Disconnect();
        yield return Yielders.Get(1f);
        ConnectToChannel();
    }

    public void Disconnect()
    {
        if (ShouldConnectToChat())
        {
            Debug.Log("Disconnecting from Twitch Chat. Received " + _receievedMessageCount + " messages.");
        }
        TwitchChatClient.instance.Disconnect();
        // Assigning null drops every subscriber, so the += in TwitchChatConnected does not stack
        // handlers across a disconnect and reconnect.
        TwitchChatClient.instance.onChatMessageReceived = null;
        TwitchChatClient.instance.onChatCommandReceived = null;
    }

    private void MessageReceived(TwitchChatMessage chatMessage)
    {
        _receievedMessageCount++;
        // The text is lowercased and trimmed, then a leading vote and any # are removed. "Vote #3"
        // becomes "#3" and then "3", and "2" stays "2". Any other text is still passed on as a
        // vote.
        string messageText = chatMessage.Message.ToLower().Trim();
        if (messageText.StartsWith("vote"))
        {
            messageText = messageText.Substring(4).Trim();
        }

        messageText = messageText.Replace("#", "").Trim();

        LocalPlayWebGameManager.Instance.OnTwitchChatVote(chatMessage.User, messageText);
    }

    private void CommandReceived(TwitchChatCommand chatCommand)
    {
        _receievedMessageCount++;
        string messageText = chatCommand.Message.ToLower().Trim();
        // Commands count only when they start with !vote; "!VOTE 4" becomes "4" after the
        // five-character prefix is dropped.
        if (!messageText.StartsWith("!vote"))
        {
            return;
        }

        messageText = messageText.Substring(5).Trim();

        LocalPlayWebGameManager.Instance.OnTwitchChatVote(chatCommand.User, messageText);
    }

    public delegate void OnRetrieveTwitchUser(TwitchUserInfo userData);
    public void GetChannelForToken(string token, OnRetrieveTwitchUser callback)
    {
        StartCoroutine(GetChannelForTokenRoutine(token, callback));
    }

    private IEnumerator GetChannelForTokenRoutine(string token, OnRetrieveTwitchUser callback)
    {
        // The callback runs on every path. It gets null for a blank token, a request error, or a
        // reply that fails to parse or has an empty data array (the index throws and is caught);
        // otherwise it gets the first user entry.
        if (String.IsNullOrWhiteSpace(token))
        {
            callback(null);
            yield break;
        }

        Hashtable headers = new Hashtable();
        headers.Add("Authorization", "Bearer " + token.ToLower());
        headers.Add("Client-Id", "YOUR_TWITCH_CLIENT_ID");      // Twitch App Client Id
        using var www = new WWW("https://api.twitch.tv/helix/users/", null, headers);

        yield return www;

        if (www.error != null)
        {
            callback(null);
            yield break;
        }

        try
        {
            TwitchUserData user = JsonUtility.FromJson<TwitchUserData>(www.text);
            callback(user.data[0]);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            callback(null);
        }

        yield break;
    }
}
