/*
 * Checks that a bot token can reach chat by connecting to a fixed channel with the username and
 * token from a serialized TwitchConnectData. On any error, not only authentication, it downloads a
 * replacement token and tries once more. The second attempt has its own callbacks that only log,
 * so a failing downloaded token ends the test instead of looping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TwitchChatConnect.Client;
using TwitchChatConnect.Config;
using UnityEngine;
using UnityEngine.Networking;

public class TwitchTokenVerificationTest : MonoBehaviour
{
    [SerializeField]
    private TwitchConnectData _initTwitchConnectData;

    private void Start()
    {
        TwitchConnectConfig config = new TwitchConnectConfig(_initTwitchConnectData.TwitchConnectConfig.Username, "oauth:" + _initTwitchConnectData.TwitchConnectConfig.UserToken, "samplechannel");
        TwitchChatClient.instance.Init(config, StoredTokenConnected, StoredTokenError);
    }

    private void StoredTokenConnected()
    {
        Debug.Log("Connected with prefab token");
    }

    private void StoredTokenError(string message)
    {
        Debug.Log("Prefab Token Failed - " + message);

        // Look up updated access token and try again
        StartCoroutine(PullTwitchTokenFromS3());
    }

    private IEnumerator PullTwitchTokenFromS3()
    {
        Debug.Log("Checking for updated token");

        using (UnityWebRequest webRequest = UnityWebRequest.Get("https://twitch-tokens.example/bot-access-token.txt"))
        {
            yield return webRequest.SendWebRequest();
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(webRequest.error);
                yield break;
            }

            // An empty or whitespace download is ignored and no further attempt is made; only a
            // non-blank body triggers the retry, with the same username and channel.
            string botAccessToken = webRequest.downloadHandler.text;
            if (!String.IsNullOrWhiteSpace(botAccessToken))
            {
                Debug.Log("Got S3 Token");
                TwitchConnectConfig config = new TwitchConnectConfig(_initTwitchConnectData.TwitchConnectConfig.Username, "oauth:" + botAccessToken, "samplechannel");
                TwitchChatClient.instance.Init(config, S3TokenConnected, S3TokenError);
            }
        }
    }

    private void S3TokenConnected()
    {
        Debug.Log("Connected with S3 token");
    }

    private void S3TokenError(string message)
    {
        Debug.Log("S3 Token Failed - " + message);
    }
}
