// Stand-in for Photon Realtime (Photon.Realtime): the client (LoadBalancingClient) with its state and callback targets,
// Player, RoomInfo/Room, the options and enums, error codes and the callback interfaces. The client talks to the
// in-process server PhotonCloud (PhotonCloud.cs); what the server answers reaches the client on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    /// <summary>
    /// Fewer members than Photon's ClientState, which also has states such as Authenticating,
    /// ConnectingToNameServer and ConnectingToGameServer.
    /// </summary>
    public enum ClientState
    {
        PeerCreated, ConnectingToMasterServer, ConnectedToMasterServer, JoinedLobby, Joining, Joined, Leaving,
        Disconnecting, Disconnected
    }

    /// <summary>
    /// Photon's DisconnectCause has many more members, such as ClientTimeout, ServerTimeout and
    /// ExceptionOnConnect; only these three exist here.
    /// </summary>
    public enum DisconnectCause { None, DisconnectByServerLogic, DisconnectByClientLogic }

    public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

    public enum EventCaching : byte { DoNotCache = 0, AddToRoomCache = 4, RemoveFromRoomCache = 6 }

    public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }

    /// <summary>Photon's operation return codes, as given to OnCreateRoomFailed/OnJoinRoomFailed/OnJoinRandomFailed.</summary>
    public class ErrorCode
    {
        public const short Ok = 0;
        public const short OperationNotAllowedInCurrentState = -3;
        public const short GameIdAlreadyExists = 32766;
        public const short GameFull = 32765;
        public const short GameClosed = 32764;
        public const short NoRandomMatchFound = 32760;
        public const short GameDoesNotExist = 32758;
        public const short JoinFailedFoundInactiveJoiner = 32749;
        public const short JoinFailedFoundActiveJoiner = 32746;
    }

    public class AppSettings
    {
        public string AppIdRealtime;
        public string AppVersion;
        public string FixedRegion;
        public ConnectionProtocol Protocol = ConnectionProtocol.Udp;
    }

    public class AuthenticationValues
    {
        public string UserId { get; set; }
        public AuthenticationValues() { }
        public AuthenticationValues(string userId) { UserId = userId; }
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
        public string Name;
        public LobbyType Type;
        public TypedLobby() { Name = ""; }
        public TypedLobby(string name, LobbyType type) { Name = name ?? ""; Type = type; }
    }

    public class RoomOptions
    {
        public int MaxPlayers;
        public bool IsVisible = true;
        public bool IsOpen = true;
        public bool PublishUserId;
        public bool CleanupCacheOnLeave = true;
        public int PlayerTtl;
        public int EmptyRoomTtl;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby = new string[0];
    }

    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();
        public EventCaching CachingOption;
        public ReceiverGroup Receivers;
        public int[] TargetActors;
    }

    public class Player
    {
        internal const byte NickNameKey = 255;
        internal readonly LoadBalancingClient client;
        string nickName;

        internal Player(LoadBalancingClient client, int actorNumber, string nickName, string userId, bool isLocal, Hashtable properties)
        {
            this.client = client;
            ActorNumber = actorNumber;
            this.nickName = nickName ?? "";
            UserId = userId;
            IsLocal = isLocal;
            CustomProperties = properties ?? new Hashtable();
        }

        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; }
        public string UserId { get; internal set; }
        public bool IsInactive { get; internal set; }
        public Hashtable CustomProperties { get; internal set; }
        public bool IsMasterClient => client.CurrentRoom != null && client.CurrentRoom.MasterClientId == ActorNumber;

        /// <summary>Set at once in this client's view; only the local player's name is also sent to the others (in a room).</summary>
        public string NickName
        {
            get => nickName;
            set
            {
                if (nickName == value) return;
                nickName = value ?? "";
                if (IsLocal && client.InRoom) PhotonCloud.SetPlayerProperties(client, ActorNumber, new Hashtable { { NickNameKey, value } });
            }
        }

        /// <summary>In a room the server merges the properties (null removes a key) and every client, this one included,
        /// gets them with OnPlayerPropertiesUpdate; outside a room only the local player's table is changed.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            if (client.InRoom && client.CurrentRoom.Players.ContainsKey(ActorNumber))
                return PhotonCloud.SetPlayerProperties(client, ActorNumber, propertiesToSet);
            if (!IsLocal) return false;
            Merge(CustomProperties, propertiesToSet);
            return true;
        }

        internal void Apply(Hashtable changes)
        {
            foreach (var kv in changes.ToArray())
                if (kv.Key is byte b) { if (b == NickNameKey) nickName = kv.Value as string ?? ""; }
                else if (kv.Value == null) CustomProperties.Remove(kv.Key);
                else CustomProperties[kv.Key] = kv.Value;
        }

        /// <summary>
        /// Keys of any type are merged here, unlike Photon, which merges only string keys into
        /// custom properties.
        /// </summary>
        internal static void Merge(Hashtable target, Hashtable changes)
        {
            foreach (var kv in changes.ToArray())
                if (kv.Value == null) target.Remove(kv.Key); else target[kv.Key] = kv.Value;
        }

        public override string ToString() => "#" + ActorNumber + " '" + NickName + "'";
    }

    /// <summary>A room as listed in the lobby: only the properties named in CustomRoomPropertiesForLobby.</summary>
    public class RoomInfo
    {
        internal int maxPlayers, playerCount;
        internal bool isOpen = true, isVisible = true;

        public string Name { get; internal set; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();
        public bool RemovedFromList { get; internal set; }
        public virtual int PlayerCount => playerCount;
        public int MaxPlayers => maxPlayers;
        public bool IsOpen => isOpen;
        public bool IsVisible => isVisible;

        public override string ToString() => "Room: '" + Name + "' " + (isVisible ? "visible" : "hidden") + "," +
            (isOpen ? "open" : "closed") + " " + PlayerCount + "/" + maxPlayers + " players.";
    }

    /// <summary>The client's own view of the room it is in, kept up to date by the server's messages.</summary>
    public class Room : RoomInfo
    {
        internal const byte MaxPlayersKey = 255, IsVisibleKey = 254, IsOpenKey = 253;
        internal readonly LoadBalancingClient client;

        internal Room(LoadBalancingClient client, string name) { this.client = client; Name = name; }

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public int MasterClientId { get; internal set; }
        public int PlayerTtl { get; internal set; }
        public int EmptyRoomTtl { get; internal set; }
        public bool PublishUserId { get; internal set; }
        public string[] PropertiesListedInLobby { get; internal set; } = new string[0];
        public override int PlayerCount => Players.Count;

        public new int MaxPlayers { get => maxPlayers; set => SetFlag(MaxPlayersKey, value); }
        public new bool IsOpen { get => isOpen; set => SetFlag(IsOpenKey, value); }
        public new bool IsVisible { get => isVisible; set => SetFlag(IsVisibleKey, value); }

        public Player GetPlayer(int id) => Players.TryGetValue(id, out var p) ? p : null;

        /// <summary>The server merges the properties (null removes a key); every client in the room, this one included,
        /// gets them with OnRoomPropertiesUpdate.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0 || !client.InRoom || client.CurrentRoom != this) return false;
            return PhotonCloud.SetRoomProperties(client, propertiesToSet);
        }

        void SetFlag(byte key, object value)
        {
            if (client.InRoom && client.CurrentRoom == this) PhotonCloud.SetRoomProperties(client, new Hashtable { { key, value } });
        }

        internal void Apply(Hashtable changes)
        {
            foreach (var kv in changes.ToArray())
                if (kv.Key is byte b)
                {
                    if (b == MaxPlayersKey) maxPlayers = Convert.ToInt32(kv.Value);
                    else if (b == IsVisibleKey) isVisible = (bool)kv.Value;
                    else if (b == IsOpenKey) isOpen = (bool)kv.Value;
                }
                else if (kv.Value == null) CustomProperties.Remove(kv.Key);
                else CustomProperties[kv.Key] = kv.Value;
        }
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
        void OnCustomAuthenticationFailed(string debugMessage);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnLeftLobby();
        /// <summary>Changes to the lobby's list: all listed rooms on joining the lobby, then each changed room
        /// (RemovedFromList once it is full, closed, hidden or gone).</summary>
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    /// <summary>One client of the in-process server: its state, its view of the room, and the objects it calls back
    /// (each callback interface an added target implements). PhotonNetwork.NetworkingClient is the game's.</summary>
    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;
        readonly List<object> targets = new List<object>();
        internal int epoch;   // bumped on disconnect: server messages sent before are dropped

        public LoadBalancingClient() { LocalPlayer = new Player(this, -1, "", null, true, null); }

        public ClientState State { get; internal set; } = ClientState.PeerCreated;
        public bool IsConnected { get; internal set; }
        public bool IsConnectedAndReady => IsConnected && (State == ClientState.ConnectedToMasterServer || State == ClientState.JoinedLobby || State == ClientState.Joined);
        public bool InRoom => State == ClientState.Joined && CurrentRoom != null;
        public bool InLobby { get; internal set; }
        public TypedLobby CurrentLobby { get; internal set; }
        public Player LocalPlayer { get; internal set; }
        public Room CurrentRoom { get; internal set; }
        public string UserId { get; internal set; }
        public string AppVersion { get; set; }
        public AuthenticationValues AuthValues { get; set; }
        public DisconnectCause DisconnectedCause { get; internal set; }
        /// <summary>The code of the last failed create/join (0 when none).</summary>
        public short LastErrorCode { get; internal set; }

        /// <summary>True: the server's messages are applied at once instead of on the next frame.</summary>
        internal virtual bool Immediate => false;

        public void AddCallbackTarget(object target) { if (target != null && !targets.Contains(target)) targets.Add(target); }
        public void RemoveCallbackTarget(object target) => targets.Remove(target);

        internal void Call<T>(Action<T> callback) where T : class
        {
            foreach (var t in targets.ToArray())
            {
                if (!(t is T c) || !targets.Contains(t) || (t is UnityEngine.Object o && o == null)) continue;
                try { callback(c); } catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }

        internal virtual void Deliver(EventData photonEvent)
        {
            Call<IOnEventCallback>(t => t.OnEvent(photonEvent));
            try { EventReceived?.Invoke(photonEvent); } catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }

        internal void ResetState()
        {
            epoch++;
            State = ClientState.PeerCreated;
            IsConnected = InLobby = false;
            CurrentRoom = null;
            CurrentLobby = null;
            UserId = null;
            LastErrorCode = 0;
            // A new local player replaces the old one here, so its NickName and custom properties
            // are lost on disconnect, while Photon's client keeps its LocalPlayer.
            LocalPlayer = new Player(this, -1, "", null, true, null);
        }

        bool Fails(bool ok, string operation, bool asWarning = false)
        {
            string text = operation + " failed: the client is " + State + (IsConnected ? "" : " and not connected") + ".";
            if (!ok && asWarning) UnityEngine.Debug.LogWarning(text);
            else if (!ok) UnityEngine.Debug.LogError(text);
            return !ok;
        }

        bool ReadyToJoin(string operation) => !Fails(IsConnected && (State == ClientState.ConnectedToMasterServer || State == ClientState.JoinedLobby), operation);

        internal bool OpConnect(AppSettings settings)
        {
            if (Fails(State == ClientState.PeerCreated || State == ClientState.Disconnected, "Connect", true)) return false;
            // Only AppVersion is read from the settings; AppIdRealtime, FixedRegion and Protocol
            // are ignored, so no region or protocol is chosen.
            if (settings != null && !string.IsNullOrEmpty(settings.AppVersion)) AppVersion = settings.AppVersion;
            State = ClientState.ConnectingToMasterServer;
            PhotonCloud.Connect(this);
            return true;
        }

        internal void OpDisconnect(DisconnectCause cause)
        {
            if (State == ClientState.PeerCreated || State == ClientState.Disconnected || State == ClientState.Disconnecting) return;
            State = ClientState.Disconnecting;
            PhotonCloud.Disconnect(this, cause);
        }

        internal bool OpJoinLobby(TypedLobby lobby)
        {
            if (Fails(IsConnected && (State == ClientState.ConnectedToMasterServer || State == ClientState.JoinedLobby), "JoinLobby")) return false;
            PhotonCloud.JoinLobby(this, lobby ?? TypedLobby.Default);
            return true;
        }

        internal bool OpLeaveLobby()
        {
            if (Fails(InLobby && State == ClientState.JoinedLobby, "LeaveLobby", true)) return false;
            PhotonCloud.LeaveLobby(this);
            return true;
        }

        internal bool OpCreateRoom(string roomName, RoomOptions options, TypedLobby lobby, bool orJoin)
        {
            if (!ReadyToJoin(orJoin ? "JoinOrCreateRoom" : "CreateRoom")) return false;
            if (Fails(!orJoin || !string.IsNullOrEmpty(roomName), "JoinOrCreateRoom without a room name")) return false;
            State = ClientState.Joining;
            PhotonCloud.CreateRoom(this, roomName, options, (lobby ?? CurrentLobby ?? TypedLobby.Default).Name, orJoin);
            return true;
        }

        internal bool OpJoinRoom(string roomName)
        {
            if (!ReadyToJoin("JoinRoom") || Fails(!string.IsNullOrEmpty(roomName), "JoinRoom without a room name")) return false;
            State = ClientState.Joining;
            PhotonCloud.JoinRoom(this, roomName);
            return true;
        }

        internal bool OpJoinRandomRoom(Hashtable expectedProperties, int expectedMaxPlayers)
        {
            if (!ReadyToJoin("JoinRandomRoom")) return false;
            State = ClientState.Joining;
            PhotonCloud.JoinRandomRoom(this, expectedProperties, expectedMaxPlayers, (CurrentLobby ?? TypedLobby.Default).Name);
            return true;
        }

        internal bool OpLeaveRoom(bool becomeInactive)
        {
            if (Fails(InRoom, "LeaveRoom", true)) return false;
            State = ClientState.Leaving;
            PhotonCloud.LeaveRoom(this, becomeInactive);
            return true;
        }

        internal bool OpRaiseEvent(byte eventCode, object content, RaiseEventOptions options)
        {
            if (!InRoom)
            {
                UnityEngine.Debug.LogWarning("RaiseEvent(" + eventCode + ") failed: the event is not sent while not in a room.");
                return false;
            }
            return PhotonCloud.RaiseEvent(this, eventCode, content, options ?? RaiseEventOptions.Default);
        }
    }
}
