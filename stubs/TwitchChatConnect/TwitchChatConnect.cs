// Stand-in for TwitchChatConnect (Twitch chat over IRC): no network. Init keeps the config and reports the connection
// on the next frame (refused when the token is not "oauth:<token>" or the channel is empty); chat lines that a test or
// run injects (InjectChatMessage) are delivered on the next frame while connected, "!..." lines as commands.
using System;
using System.Collections.Generic;
using TwitchChatConnect.Config;
using TwitchChatConnect.Data;
using UnityEngine;

namespace TwitchChatConnect.Config
{
    public class TwitchConnectConfig
    {
        public string Username { get; }
        public string UserToken { get; }
        public string ChannelName { get; }
        public TwitchConnectConfig(string username, string userToken, string channelName)
        {
            Username = username; UserToken = userToken; ChannelName = channelName;
        }
    }

    /// <summary>The connection settings kept as an asset.</summary>
    public class TwitchConnectData : ScriptableObject
    {
        [SerializeField] private string username;
        [SerializeField] private string userToken;
        [SerializeField] private string channelName;
        public TwitchConnectConfig TwitchConnectConfig => new TwitchConnectConfig(username, userToken, channelName);
    }
}

namespace TwitchChatConnect.Data
{
    public class TwitchUser
    {
        public string Id { get; }
        public string Username { get; }
        public string DisplayName { get; }
        public TwitchUser(string id, string username, string displayName) { Id = id; Username = username; DisplayName = displayName; }
    }

    public class TwitchChatMessage
    {
        public TwitchUser User { get; }
        public string Message { get; }
        public TwitchChatMessage(TwitchUser user, string message) { User = user; Message = message; }
    }

    public class TwitchChatCommand
    {
        public TwitchUser User { get; }
        /// <summary>The whole line, e.g. "!vote 3".</summary>
        public string Message { get; }
        /// <summary>The first word, e.g. "!vote".</summary>
        public string Command { get; }
        public string[] Parameters { get; }
        public TwitchChatCommand(TwitchUser user, string message)
        {
            User = user; Message = message;
            var parts = message.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Command = parts.Length > 0 ? parts[0] : "";
            Parameters = parts.Length > 1 ? parts[1..] : new string[0];
        }
    }
}

namespace TwitchChatConnect.Client
{
    public delegate void OnChatMessageReceived(TwitchChatMessage chatMessage);
    public delegate void OnChatCommandReceived(TwitchChatCommand chatCommand);

    public class TwitchChatClient : MonoBehaviour
    {
        static TwitchChatClient s_Instance;
        public static TwitchChatClient instance
        {
            get
            {
                if (s_Instance == null)
                {
                    var go = new GameObject("TwitchChatClient");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<TwitchChatClient>();
                }
                return s_Instance;
            }
        }

        public OnChatMessageReceived onChatMessageReceived;
        public OnChatCommandReceived onChatCommandReceived;

        TwitchConnectConfig m_Config;
        Action m_OnSuccess;
        Action<string> m_OnError;
        bool m_Connecting, m_Connected;
        readonly List<(TwitchUser user, string text)> m_Incoming = new List<(TwitchUser, string)>();

        /// <summary>The config of the last Init (stand-in's own, for tests).</summary>
        public TwitchConnectConfig Config => m_Config;

        // One made while the engine tore everything down (a destroyed object asking for it) goes too.
        static TwitchChatClient() { Engine.Resetting += () => { if (s_Instance != null) DestroyImmediate(s_Instance.gameObject); s_Instance = null; }; }

        void Awake()
        {
            if (s_Instance == null) { s_Instance = this; DontDestroyOnLoad(gameObject); }
            else if (s_Instance != this) Destroy(this);
        }

        void OnDestroy() { if (s_Instance == this) s_Instance = null; }

        public void Init(TwitchConnectConfig config, Action onSuccess, Action<string> onError)
        {
            m_Config = config; m_OnSuccess = onSuccess; m_OnError = onError;
            m_Connected = false; m_Connecting = true;
        }

        public bool IsConnected() => m_Connected;
        public bool IsAuthenticated() => m_Connected;

        public void Disconnect()
        {
            m_Connected = false; m_Connecting = false;
            m_Incoming.Clear();
        }

        /// <summary>Stand-in's own: a chat line from a viewer, delivered on the next frame if connected then.</summary>
        public void InjectChatMessage(string userId, string displayName, string text)
        {
            m_Incoming.Add((new TwitchUser(userId, displayName.ToLowerInvariant(), displayName), text));
        }

        void Update()
        {
            if (m_Connecting)
            {
                m_Connecting = false;
                string token = m_Config?.UserToken ?? "";
                if (!token.StartsWith("oauth:") || token.Length <= "oauth:".Length)   // the token names the user, as Twitch's login takes it
                    m_OnError?.Invoke("Login authentication failed");
                else if (string.IsNullOrWhiteSpace(m_Config.ChannelName))
                    m_OnError?.Invoke("No channel to join");
                else
                {
                    m_Connected = true;
                    m_OnSuccess?.Invoke();
                }
                return;
            }
            if (m_Incoming.Count == 0) return;
            var lines = m_Incoming.ToArray();
            m_Incoming.Clear();
            if (!m_Connected) return;
            foreach (var (user, text) in lines)
            {
                if (text.TrimStart().StartsWith("!")) onChatCommandReceived?.Invoke(new TwitchChatCommand(user, text));
                else onChatMessageReceived?.Invoke(new TwitchChatMessage(user, text));
            }
        }
    }
}
