/*
 * Connects to a Twitch channel's chat with a fixed username, token and channel, and logs success
 * or failure. Only after a successful connection does it subscribe to incoming messages. Each
 * message is then logged as the sender's display name followed by the text.
 */
using UnityEngine;

using TwitchChatConnect.Client;
using TwitchChatConnect.Config;
using TwitchChatConnect.Data;

public class TwitchChatTest : MonoBehaviour
{
    void Start()
    {
        Debug.Log("Calling Init");

        var username = "demo_user";
        var token = "oauth:YOUR_OAUTH_TOKEN";
        string channel = "bratavan";

        TwitchConnectConfig config = new TwitchConnectConfig( username, token, channel );
        TwitchChatClient.instance.Init( config, OnSuccess, OnError );
    }

    void OnSuccess()
    {
        Debug.Log("Connected to twitch");
        TwitchChatClient.instance.onChatMessageReceived += MessageReceived;
    }

    void OnError(string message)
    {
        Debug.Log("Error connecting to twitch - " + message );
    }

    void MessageReceived(TwitchChatMessage message)
    {
        Debug.Log(message.User.DisplayName + ": " + message.Message );
    }
}
