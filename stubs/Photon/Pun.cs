// Stand-in for Photon PUN (Photon.Pun): PhotonNetwork over the game's LoadBalancingClient, MonoBehaviourPun(Callbacks)
// registering for callbacks while enabled, PhotonView with RPCs found by name ([PunRPC]) and called by reflection,
// PhotonMessageInfo and ServerSettings.
using System;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Pun
{
    /// <summary>
    /// Stands in for Photon PUN over the game's LoadBalancingClient. PhotonNetwork passes
    /// connection, lobby and room requests to that client. An RPC travels as the RPC event carrying
    /// view ID, method name and arguments. OnEvent receives it, and ExecuteRpc uses reflection to
    /// call the [PunRPC] method on the target view's GameObject. PhotonView keeps a static map from
    /// view ID to view, which Find reads.
    /// </summary>
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public class ServerSettings : ScriptableObject
    {
        public AppSettings AppSettings = new AppSettings { AppVersion = "" };
    }

    public struct PhotonMessageInfo
    {
        readonly int timeInt;
        public readonly Player Sender;
        public readonly PhotonView photonView;

        public PhotonMessageInfo(Player player, int timestamp, PhotonView view)
        {
            Sender = player;
            timeInt = timestamp;
            photonView = view;
        }

        public int SentServerTimestamp => timeInt;
        public double SentServerTime => (uint)timeInt / 1000.0;
        public override string ToString() => "[PhotonMessageInfo: Sender='" + Sender + "' Senttime=" + SentServerTime + "]";
    }

    public static class PhotonNetwork
    {
        const byte RpcEvent = RemotePeer.RpcEventCode, CloseConnectionEvent = RemotePeer.CloseConnectionEventCode;

        public static readonly LoadBalancingClient NetworkingClient = new LoadBalancingClient();
        /// <summary>
        /// PUN loads these settings from a project asset; this stub makes a fresh instance with an
        /// empty AppVersion, so ConnectUsingSettings() leaves GameVersion as it was.
        /// </summary>
        public static ServerSettings PhotonServerSettings = new ServerSettings();

        static PhotonNetwork()
        {
            NetworkingClient.EventReceived += OnEvent;
            PhotonCloud.Hook();
        }

        public static string GameVersion { get; set; }
        public static bool AutomaticallySyncScene { get; set; }
        public static AuthenticationValues AuthValues { get => NetworkingClient.AuthValues; set => NetworkingClient.AuthValues = value; }
        public static ClientState NetworkClientState => NetworkingClient.State;
        public static bool IsConnected => NetworkingClient.IsConnected;
        public static bool IsConnectedAndReady => NetworkingClient.IsConnectedAndReady;
        public static bool InLobby => NetworkingClient.InLobby;
        public static bool InRoom => NetworkingClient.InRoom;
        public static Player LocalPlayer => NetworkingClient.LocalPlayer;
        public static string NickName { get => LocalPlayer.NickName; set => LocalPlayer.NickName = value; }
        public static Room CurrentRoom => NetworkingClient.CurrentRoom;
        public static bool IsMasterClient => InRoom && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber;
        public static Player MasterClient => CurrentRoom?.GetPlayer(CurrentRoom.MasterClientId);
        public static Player[] PlayerList => CurrentRoom == null ? new Player[0] : CurrentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray();
        /// <summary>
        /// Gives local time since startup in milliseconds, cast to int, so each client counts from
        /// its own start, unlike PUN, which reports the server's clock shared by all clients.
        /// </summary>
        public static int ServerTimestamp => (int)(long)(Time.realtimeSinceStartupAsDouble * 1000);

        public static bool ConnectUsingSettings() => ConnectUsingSettings(PhotonServerSettings.AppSettings);

        public static bool ConnectUsingSettings(AppSettings appSettings, bool startInOfflineMode = false)
        {
            if (startInOfflineMode) Debug.LogWarning("The Photon stand-in has no offline mode; connecting to the in-process server.");
            if (!string.IsNullOrEmpty(appSettings?.AppVersion)) GameVersion = appSettings.AppVersion;
            NetworkingClient.AppVersion = GameVersion;
            return NetworkingClient.OpConnect(appSettings);
        }

        public static void Disconnect() => NetworkingClient.OpDisconnect(DisconnectCause.DisconnectByClientLogic);
        public static bool JoinLobby(TypedLobby typedLobby = null) => NetworkingClient.OpJoinLobby(typedLobby);
        public static bool LeaveLobby() => NetworkingClient.OpLeaveLobby();

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null) =>
            NetworkingClient.OpCreateRoom(roomName, roomOptions, typedLobby, false);

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) =>
            NetworkingClient.OpCreateRoom(roomName, roomOptions, typedLobby, true);

        public static bool JoinRoom(string roomName) => NetworkingClient.OpJoinRoom(roomName);
        public static bool JoinRandomRoom() => NetworkingClient.OpJoinRandomRoom(null, 0);

        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, int expectedMaxPlayers) =>
            NetworkingClient.OpJoinRandomRoom(expectedCustomRoomProperties, expectedMaxPlayers);

        public static bool LeaveRoom(bool becomeInactive = true) => NetworkingClient.OpLeaveRoom(becomeInactive);

        /// <summary>
        /// The SendOptions argument is ignored, unlike PUN, which uses it for reliability and
        /// channel.
        /// </summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions) =>
            NetworkingClient.OpRaiseEvent(eventCode, eventContent, raiseEventOptions);

        /// <summary>The master client asks another player's client to disconnect (event 203 to that player only).</summary>
        public static bool CloseConnection(Player kickPlayer)
        {
            if (!IsMasterClient) { Debug.LogError("CloseConnection: only the master client can kick another player."); return false; }
            if (kickPlayer == null || kickPlayer.IsLocal) return false;
            return NetworkingClient.OpRaiseEvent(CloseConnectionEvent, null, new RaiseEventOptions { TargetActors = new[] { kickPlayer.ActorNumber } });
        }

        /// <summary>
        /// Loads the scene only on this client and ignores AutomaticallySyncScene, unlike PUN,
        /// where a master with that flag set makes the other clients in the room load the same
        /// level.
        /// </summary>
        public static void LoadLevel(string levelName) => UnityEngine.SceneManagement.SceneManager.LoadScene(levelName);

        public static void AddCallbackTarget(object target) => NetworkingClient.AddCallbackTarget(target);
        public static void RemoveCallbackTarget(object target) => NetworkingClient.RemoveCallbackTarget(target);

        /// <summary>All/AllBuffered (and MasterClient on the master) run here at once; the others get event 200
        /// through the server (buffered ones also reach later joiners).</summary>
        internal static void RPC(PhotonView view, string methodName, RpcTarget target, object[] parameters)
        {
            if (!InRoom) { Debug.LogError("RPC " + methodName + " can only be sent while in a room."); return; }
            parameters = parameters ?? new object[0];
            bool toMaster = target == RpcTarget.MasterClient;
            if (target == RpcTarget.All || target == RpcTarget.AllBuffered || (toMaster && IsMasterClient))
                ExecuteRpc(view, methodName, parameters, LocalPlayer);
            if (toMaster && IsMasterClient) return;
            bool viaServer = target == RpcTarget.AllViaServer || target == RpcTarget.AllBufferedViaServer;
            bool buffered = target == RpcTarget.AllBuffered || target == RpcTarget.OthersBuffered || target == RpcTarget.AllBufferedViaServer;
            var options = new RaiseEventOptions
            {
                Receivers = viaServer ? ReceiverGroup.All : toMaster ? ReceiverGroup.MasterClient : ReceiverGroup.Others,
                CachingOption = buffered ? EventCaching.AddToRoomCache : EventCaching.DoNotCache
            };
            NetworkingClient.OpRaiseEvent(RpcEvent, new object[] { view.ViewID, methodName, parameters }, options);
        }

        static void OnEvent(EventData photonEvent)
        {
            if (photonEvent.Code != RpcEvent || !(photonEvent.CustomData is object[] rpc) || rpc.Length != 3) return;
            var view = PhotonView.Find((int)rpc[0]);
            if (view == null) Debug.LogWarning("Received RPC \"" + rpc[1] + "\" for view ID " + rpc[0] + ", which does not exist.");
            else ExecuteRpc(view, (string)rpc[1], rpc[2] as object[] ?? new object[0], CurrentRoom?.GetPlayer(photonEvent.Sender));
        }

        /// <summary>Calls the [PunRPC] method of that name whose parameters take the arguments (plus an optional trailing
        /// PhotonMessageInfo) on each MonoBehaviour of the view's GameObject.</summary>
        static void ExecuteRpc(PhotonView view, string methodName, object[] args, Player sender)
        {
            bool found = false;
            foreach (var mb in view.gameObject.GetComponents<MonoBehaviour>())
                for (var type = mb.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == methodName && m.IsDefined(typeof(PunRPC), true) && Fits(m.GetParameters(), args));
                    if (method == null) continue;
                    var call = method.GetParameters().Length == args.Length ? args
                        : args.Concat(new object[] { new PhotonMessageInfo(sender, ServerTimestamp, view) }).ToArray();
                    try { method.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, call, null); }
                    catch (Exception e) { Debug.LogException(e); }
                    found = true;
                    break;
                }
            if (!found) Debug.LogError("PhotonView " + view.ViewID + " has no [PunRPC] method \"" + methodName + "\" taking " + args.Length + " arguments.");
        }

        static bool Fits(ParameterInfo[] ps, object[] args)
        {
            int n = ps.Length;
            if (n == args.Length + 1 && ps[n - 1].ParameterType == typeof(PhotonMessageInfo)) n--;
            if (n != args.Length) return false;
            for (int i = 0; i < n; i++)
                if (args[i] == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(args[i])) return false;
            return true;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        static readonly System.Collections.Generic.Dictionary<int, PhotonView> views = new System.Collections.Generic.Dictionary<int, PhotonView>();
        static int lastAutoId;

        [SerializeField] int viewIdField;

        /// <summary>Set by the scene's data, else given the next free number when first read.</summary>
        public int ViewID
        {
            get
            {
                if (viewIdField == 0)
                {
                    while (views.ContainsKey(++lastAutoId)) { }
                    ViewID = lastAutoId;
                }
                return viewIdField;
            }
            set
            {
                if (views.TryGetValue(viewIdField, out var old) && ReferenceEquals(old, this)) views.Remove(viewIdField);
                viewIdField = value;
                if (value != 0) views[value] = this;
            }
        }

        /// <summary>Scene objects belong to the master client.</summary>
        public bool IsMine => PhotonNetwork.IsMasterClient;

        public static PhotonView Get(Component component) => component.GetComponent<PhotonView>();
        public static PhotonView Get(GameObject gameObj) => gameObj.GetComponent<PhotonView>();
        public static PhotonView Find(int viewID) => views.TryGetValue(viewID, out var v) && v != null ? v : null;

        public void RPC(string methodName, RpcTarget target, params object[] parameters) => PhotonNetwork.RPC(this, methodName, target, parameters);

        void Awake() { if (viewIdField != 0) views[viewIdField] = this; }

        void OnDestroy() { if (views.TryGetValue(viewIdField, out var v) && ReferenceEquals(v, this)) views.Remove(viewIdField); }

        internal static void ResetViews() { views.Clear(); lastAutoId = 0; }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        PhotonView pvCache;
        public PhotonView photonView => pvCache != null ? pvCache : (pvCache = PhotonView.Get(this));
    }

    /// <summary>Added as callback target while enabled: gets every callback of the interfaces it implements.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks, ILobbyCallbacks
    {
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
        public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

        public virtual void OnConnected() { }
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnCustomAuthenticationFailed(string debugMessage) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnLeftLobby() { }
        public virtual void OnRoomListUpdate(System.Collections.Generic.List<RoomInfo> roomList) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }
}
