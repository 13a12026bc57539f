// Stand-in for Photon's client library (ExitGames.Client.Photon): the Hashtable of properties, the EventData a client
// receives, SendOptions and ConnectionProtocol.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's property table: a Dictionary whose indexer gives null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }

        public new object this[object key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var kv in this) parts.Add("(" + kv.Key.GetType().Name + ")" + kv.Key + "=" + kv.Value);
            return "{" + string.Join(", ", parts) + "}";
        }
    }

    /// <summary>An event as it reaches a client: its code and its parameters (245 = content, 254 = sender's actor number).</summary>
    public class EventData
    {
        public const byte CustomDataKey = 245, SenderKey = 254;
        public byte Code;
        public Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public object this[byte key] => Parameters.TryGetValue(key, out var value) ? value : null;
        public object CustomData { get => this[CustomDataKey]; set => Parameters[CustomDataKey] = value; }
        public int Sender { get => this[SenderKey] is int s ? s : -1; set => Parameters[SenderKey] = value; }

        public override string ToString() => "Event " + Code + " from " + Sender + ": " + CustomData;
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
        public static readonly SendOptions SendUnreliable = new SendOptions { Reliability = false };
        public bool Reliability;
    }

    public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1, WebSocket = 4, WebSocketSecure = 5 }
}
