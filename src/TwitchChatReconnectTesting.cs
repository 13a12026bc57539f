/*
 * Exercises chat reconnection against a fixed bot account and channel. Every connect goes through
 * a coroutine that disconnects, waits 0.1 s and re-initialises the client. While _retryLoop is
 * true, each successful connection immediately starts another cycle, so the client keeps
 * reconnecting. ConnectButton clears the flag and ForceCycle sets it again.
 */
using System.Collections;
using System.Collections.Generic;
using TwitchChatConnect.Client;
using TwitchChatConnect.Config;
using TwitchChatConnect.Data;
using UnityEngine;

public class TwitchChatReconnectTesting : MonoBehaviour
{
    private bool _retryLoop = true;

    private const string _botUsername = "SampleChatReaderBot";
    private const string _botAccessToken = "YOUR_TWITCH_BOT_ACCESS_TOKEN";

    private void Start()
    {
        ConnectToChannel();
    }

    private void Update()
    {
    }

    public void ConnectButton()
    {
        Debug.Log("Connect Button Pressed");
        Debug.Log("Is Connected ? " + TwitchChatClient.instance.IsConnected());
        Debug.Log("Is Authenticated ? " + TwitchChatClient.instance.IsAuthenticated());
        // When already connected and authenticated there is nothing to do; otherwise the cycle is
        // stopped and a single connect is made.
        if (TwitchChatClient.instance.IsConnected() && TwitchChatClient.instance.IsAuthenticated())
        {
            return;
        }

        _retryLoop = false;
        ConnectToChannel();
    }

    public void ForceCycle()
    {
        _retryLoop = true;
        ConnectToChannel();
    }

    public void ConnectToChannel()
    {
        StartCoroutine(ConnectToChannelDelayed());
    }

    private IEnumerator ConnectToChannelDelayed()
    {
        TwitchChatClient.instance.Disconnect();
        yield return Yielders.Get(0.1f);

        Debug.Log("CONNECTING TO CHANNEL");
        try
        {
            TwitchConnectConfig config = new TwitchConnectConfig(_botUsername, "oauth:" + _botAccessToken, "samplechannel");
            // Exceptions thrown by Init are logged here. Errors reported later arrive through
            // TwitchChatConnectionError, which only logs and does not retry.
            TwitchChatClient.instance.Init(config, TwitchChatConnected, TwitchChatConnectionError);
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    private void TwitchChatConnected()
    {
        Debug.Log("CONNECTED TO TWITCH CHAT");

        if (_retryLoop)
        {
            ConnectToChannel();
        }
    }

    private void TwitchChatConnectionError(string message)
    {
        Debug.LogError("UNABLE TO CONNECT TO TWITCH CHAT: " + message);
    }
}
