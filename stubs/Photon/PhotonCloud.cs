// Stand-in for the Photon Cloud (the stand-in's own API, not Photon's): an in-process server with lobbies, rooms,
// actors, room and player properties, master client, events and the room's event cache. Operations change the
// server's state at once; what it sends a client is queued and applied at the start of the next frame
// (UnityEngine.Engine.FrameStarted), where the client's callbacks run. RemotePeer (below) is a client driven by
// tests and runs in place of the phones' web page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Realtime
{
    public static class PhotonCloud
    {
        sealed class Actor
        {
            public int Number;
            public LoadBalancingClient Client;
            public string UserId, NickName;
            public Hashtable Props;
            public bool Inactive;
            public double LeftAt;
        }

        sealed class CloudRoom
        {
            public string Name, Lobby;
            public int MaxPlayers, PlayerTtl, EmptyRoomTtl, MasterId, NextActor = 1;
            public bool IsOpen, IsVisible, PublishUserId, CleanupCacheOnLeave, Listed;
            public string[] LobbyProps;
            public double EmptySince = -1;
            public readonly Hashtable Props = new Hashtable();
            public readonly List<Actor> Actors = new List<Actor>();
            public readonly List<EventData> Cache = new List<EventData>();
            public List<Actor> Active => Actors.Where(a => !a.Inactive).ToList();
        }

        const int CreateFailed = 0, JoinFailed = 1, JoinRandomFailed = 2;
        static readonly List<CloudRoom> rooms = new List<CloudRoom>();
        static readonly Dictionary<LoadBalancingClient, string> lobby = new Dictionary<LoadBalancingClient, string>();
        static readonly List<(LoadBalancingClient client, int epoch, Action message)> queue = new List<(LoadBalancingClient, int, Action)>();

        static PhotonCloud()
        {
            Engine.Resetting += Reset;
            Hook();
        }

        static double Now => Time.realtimeSinceStartupAsDouble;

        /// <summary>Drops every room, lobby member and pending message, and sets the game's client
        /// (PhotonNetwork.NetworkingClient) back to not connected. Engine.Reset calls it too.</summary>
        public static void Reset()
        {
            rooms.Clear();
            lobby.Clear();
            queue.Clear();
            PhotonNetwork.NetworkingClient.ResetState();
            PhotonView.ResetViews();
            Hook();
        }

        /// <summary>Names of the rooms that exist now.</summary>
        public static IEnumerable<string> RoomNames => rooms.Select(r => r.Name).ToArray();

        internal static void Hook()
        {
            Engine.FrameStarted -= Pump;
            Engine.FrameStarted += Pump;
        }

        static void Pump()
        {
            var due = queue.ToArray();
            queue.Clear();
            foreach (var m in due)
                if (m.client.epoch == m.epoch) Run(m.message);
            Expire();
        }

        static void Run(Action message)
        {
            try { message(); } catch (Exception e) { Debug.LogException(e); }
        }

        static void Send(LoadBalancingClient client, Action message)
        {
            if (client == null) return;
            if (client.Immediate) Run(message);
            else queue.Add((client, client.epoch, message));
        }

        /// <summary>A deep copy of what Photon can serialize (arrays, dictionaries, Hashtables); other values as they are.</summary>
        internal static object Copy(object value)
        {
            switch (value)
            {
                case null:
                case string _:
                    return value;
                case Hashtable h:
                    var table = new Hashtable();
                    foreach (var kv in h) table[kv.Key] = Copy(kv.Value);
                    return table;
                case Array a when a.Rank == 1:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Copy(a.GetValue(i)), i);
                    return array;
                case IDictionary d when value.GetType().IsGenericType:
                    var dict = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry e in d) dict[e.Key] = Copy(e.Value);
                    return dict;
                // Any other value, such as a List or an object of a class with no Photon
                // serializer, reaches the receivers as the same reference, while Photon itself
                // fails to serialize such a value.
                default:
                    return value;
            }
        }

        static Hashtable CopyTable(Hashtable h) => h == null ? new Hashtable() : (Hashtable)Copy(h);

        static EventData CopyEvent(EventData e)
        {
            var copy = new EventData { Code = e.Code };
            foreach (var kv in e.Parameters) copy.Parameters[kv.Key] = Copy(kv.Value);
            return copy;
        }

        static CloudRoom Find(string name) => rooms.FirstOrDefault(r => r.Name == name);

        static (CloudRoom room, Actor actor) Locate(LoadBalancingClient client)
        {
            foreach (var r in rooms)
                foreach (var a in r.Actors)
                    if (a.Client == client) return (r, a);
            return (null, null);
        }

        static bool Full(CloudRoom r) => r.MaxPlayers > 0 && r.Actors.Count >= r.MaxPlayers;

        static bool Listed(CloudRoom r) => rooms.Contains(r) && r.IsVisible && r.IsOpen && !Full(r);

        static RoomInfo Info(CloudRoom r, bool removed)
        {
            var info = new RoomInfo
            {
                Name = r.Name, maxPlayers = r.MaxPlayers, playerCount = r.Actors.Count, isOpen = r.IsOpen,
                isVisible = r.IsVisible, RemovedFromList = removed
            };
            foreach (var key in r.LobbyProps)
                if (r.Props.ContainsKey(key)) info.CustomProperties[key] = Copy(r.Props[key]);
            return info;
        }

        /// <summary>Tells the lobby's members about a room whose listing may have changed.</summary>
        static void UpdateListing(CloudRoom r)
        {
            bool listed = Listed(r);
            if (!listed && !r.Listed) return;
            r.Listed = listed;
            foreach (var member in lobby.ToArray())
            {
                if (member.Value != r.Lobby) continue;
                var client = member.Key;
                var list = new List<RoomInfo> { Info(r, !listed) };
                Send(client, () => client.Call<ILobbyCallbacks>(t => t.OnRoomListUpdate(list)));
            }
        }

        static Player MakePlayer(LoadBalancingClient forClient, CloudRoom r, Actor a)
        {
            if (a.Client == forClient) return forClient.LocalPlayer;
            return new Player(forClient, a.Number, a.NickName, r.PublishUserId ? a.UserId : null, false, CopyTable(a.Props)) { IsInactive = a.Inactive };
        }

        static Room MakeRoom(LoadBalancingClient forClient, CloudRoom r)
        {
            var room = new Room(forClient, r.Name)
            {
                maxPlayers = r.MaxPlayers, isOpen = r.IsOpen, isVisible = r.IsVisible, CustomProperties = CopyTable(r.Props),
                MasterClientId = r.MasterId, PlayerTtl = r.PlayerTtl, EmptyRoomTtl = r.EmptyRoomTtl,
                PublishUserId = r.PublishUserId, PropertiesListedInLobby = r.LobbyProps.ToArray()
            };
            foreach (var a in r.Actors) room.Players[a.Number] = MakePlayer(forClient, r, a);
            return room;
        }

        static bool InSameRoom(LoadBalancingClient client, CloudRoom r) => client.CurrentRoom != null && client.CurrentRoom.Name == r.Name;

        // ---- connection and lobby ----

        internal static void Connect(LoadBalancingClient client)
        {
            Hook();
            string userId = string.IsNullOrEmpty(client.AuthValues?.UserId) ? Guid.NewGuid().ToString() : client.AuthValues.UserId;
            Send(client, () =>
            {
                client.IsConnected = true;
                client.UserId = client.LocalPlayer.UserId = userId;
                client.State = ClientState.ConnectedToMasterServer;
                client.Call<IConnectionCallbacks>(t => t.OnConnected());
                client.Call<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            });
        }

        internal static void Disconnect(LoadBalancingClient client, DisconnectCause cause)
        {
            RemoveActor(client, true);
            lobby.Remove(client);
            client.epoch++;
            Send(client, () =>
            {
                bool wasInRoom = client.CurrentRoom != null;
                client.CurrentRoom = null;
                client.InLobby = client.IsConnected = false;
                client.State = ClientState.Disconnected;
                client.DisconnectedCause = cause;
                if (wasInRoom) client.Call<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                client.Call<IConnectionCallbacks>(t => t.OnDisconnected(cause));
            });
        }

        internal static void JoinLobby(LoadBalancingClient client, TypedLobby typedLobby)
        {
            lobby[client] = typedLobby.Name;
            var list = rooms.Where(r => r.Lobby == typedLobby.Name && Listed(r)).Select(r => Info(r, false)).ToList();
            Send(client, () =>
            {
                client.InLobby = true;
                client.CurrentLobby = typedLobby;
                client.State = ClientState.JoinedLobby;
                client.Call<ILobbyCallbacks>(t => t.OnJoinedLobby());
                client.Call<ILobbyCallbacks>(t => t.OnRoomListUpdate(list));
            });
        }

        internal static void LeaveLobby(LoadBalancingClient client)
        {
            lobby.Remove(client);
            Send(client, () =>
            {
                client.InLobby = false;
                client.State = ClientState.ConnectedToMasterServer;
                client.Call<ILobbyCallbacks>(t => t.OnLeftLobby());
            });
        }

        // ---- matchmaking ----

        static void Fail(LoadBalancingClient client, short code, string message, int kind)
        {
            Send(client, () =>
            {
                client.State = client.InLobby ? ClientState.JoinedLobby : ClientState.ConnectedToMasterServer;
                client.LastErrorCode = code;
                if (kind == CreateFailed) client.Call<IMatchmakingCallbacks>(t => t.OnCreateRoomFailed(code, message));
                else if (kind == JoinFailed) client.Call<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed(code, message));
                else client.Call<IMatchmakingCallbacks>(t => t.OnJoinRandomFailed(code, message));
            });
        }

        internal static void CreateRoom(LoadBalancingClient client, string name, RoomOptions options, string lobbyName, bool orJoin)
        {
            var existing = string.IsNullOrEmpty(name) ? null : Find(name);
            if (existing != null)
            {
                if (orJoin) Join(client, existing, false, JoinFailed);
                else Fail(client, ErrorCode.GameIdAlreadyExists, "A game with the specified id already exist.", CreateFailed);
                return;
            }
            var o = options ?? new RoomOptions();
            var r = new CloudRoom
            {
                Name = string.IsNullOrEmpty(name) ? Guid.NewGuid().ToString() : name, Lobby = lobbyName,
                MaxPlayers = o.MaxPlayers, IsOpen = o.IsOpen, IsVisible = o.IsVisible, PublishUserId = o.PublishUserId,
                CleanupCacheOnLeave = o.CleanupCacheOnLeave, PlayerTtl = o.PlayerTtl, EmptyRoomTtl = o.EmptyRoomTtl,
                LobbyProps = (o.CustomRoomPropertiesForLobby ?? new string[0]).ToArray()
            };
            Player.Merge(r.Props, CopyTable(o.CustomRoomProperties));
            rooms.Add(r);
            Debug.Log("Photon: room " + r.Name + " created (" + (r.IsVisible ? "listed" : "unlisted") + ", up to " + r.MaxPlayers + " players)");
            Join(client, r, true, CreateFailed);
        }

        internal static void JoinRoom(LoadBalancingClient client, string name)
        {
            var r = Find(name);
            if (r == null) Fail(client, ErrorCode.GameDoesNotExist, "Game does not exist", JoinFailed);
            else Join(client, r, false, JoinFailed);
        }

        /// <summary>Fills the oldest listed room of the lobby that matches (Photon's FillRoom matchmaking).</summary>
        internal static void JoinRandomRoom(LoadBalancingClient client, Hashtable expected, int maxPlayers, string lobbyName)
        {
            var r = rooms.FirstOrDefault(x => x.Lobby == lobbyName && Listed(x) && (maxPlayers == 0 || x.MaxPlayers == maxPlayers)
                && (expected == null || expected.All(kv => x.LobbyProps.Contains(kv.Key as string) && Equals(x.Props[kv.Key], kv.Value))));
            if (r == null) Fail(client, ErrorCode.NoRandomMatchFound, "No match found", JoinRandomFailed);
            else Join(client, r, false, JoinRandomFailed);
        }

        static void Join(LoadBalancingClient client, CloudRoom r, bool created, int failKind)
        {
            if (!created)
            {
                var same = r.Actors.FirstOrDefault(a => a.UserId == client.UserId);
                if (!r.IsOpen) { Fail(client, ErrorCode.GameClosed, "Game closed", failKind); return; }
                if (Full(r)) { Fail(client, ErrorCode.GameFull, "Game full", failKind); return; }
                if (same != null)
                {
                    Fail(client, same.Inactive ? ErrorCode.JoinFailedFoundInactiveJoiner : ErrorCode.JoinFailedFoundActiveJoiner,
                        same.Inactive ? "Found inactive UserId in actor list" : "UserId found in actor list", failKind);
                    return;
                }
            }
            lobby.Remove(client);
            var me = new Actor { Number = r.NextActor++, Client = client, UserId = client.UserId, NickName = client.LocalPlayer.NickName, Props = CopyTable(client.LocalPlayer.CustomProperties) };
            r.Actors.Add(me);
            if (r.MasterId == 0) r.MasterId = me.Number;
            r.EmptySince = -1;
            var view = MakeRoom(client, r);
            Send(client, () =>
            {
                client.LocalPlayer.ActorNumber = me.Number;
                client.LocalPlayer.IsInactive = false;
                client.CurrentRoom = view;
                client.InLobby = false;
                client.State = ClientState.Joined;
                client.LastErrorCode = 0;
                if (created) client.Call<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
                client.Call<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
            });
            foreach (var e in r.Cache.ToArray())
            {
                var copy = CopyEvent(e);
                Send(client, () => { if (InSameRoom(client, r)) client.Deliver(copy); });
            }
            foreach (var other in r.Active)
            {
                if (other == me) continue;
                var oc = other.Client;
                var player = MakePlayer(oc, r, me);
                Send(oc, () =>
                {
                    if (!InSameRoom(oc, r)) return;
                    oc.CurrentRoom.Players[player.ActorNumber] = player;
                    oc.Call<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(player));
                });
            }
            UpdateListing(r);
        }

        internal static void LeaveRoom(LoadBalancingClient client, bool becomeInactive)
        {
            RemoveActor(client, becomeInactive);
            Send(client, () =>
            {
                client.CurrentRoom = null;
                client.State = ClientState.ConnectingToMasterServer;
                client.Call<IMatchmakingCallbacks>(t => t.OnLeftRoom());
                Send(client, () =>
                {
                    if (client.State != ClientState.ConnectingToMasterServer) return;
                    client.State = ClientState.ConnectedToMasterServer;
                    client.Call<IConnectionCallbacks>(t => t.OnConnectedToMaster());
                });
            });
        }

        /// <summary>Takes the client's actor out of its room (inactive if the room keeps players for PlayerTtl), hands the
        /// master client on to the lowest active actor number, and tells the others.</summary>
        static void RemoveActor(LoadBalancingClient client, bool becomeInactive)
        {
            var (r, a) = Locate(client);
            if (r == null) return;
            bool keep = becomeInactive && r.PlayerTtl != 0;
            a.Client = null;
            if (keep) { a.Inactive = true; a.LeftAt = Now; }
            else
            {
                r.Actors.Remove(a);
                if (r.CleanupCacheOnLeave) r.Cache.RemoveAll(e => e.Sender == a.Number);
            }
            bool switched = r.MasterId == a.Number;
            if (switched) r.MasterId = r.Active.Select(x => x.Number).DefaultIfEmpty(0).Min();
            int master = r.MasterId;
            foreach (var other in r.Active)
            {
                var oc = other.Client;
                Send(oc, () =>
                {
                    if (!InSameRoom(oc, r) || !oc.CurrentRoom.Players.TryGetValue(a.Number, out var p)) return;
                    if (keep) p.IsInactive = true; else oc.CurrentRoom.Players.Remove(a.Number);
                    if (switched)
                    {
                        oc.CurrentRoom.MasterClientId = master;
                        var m = oc.CurrentRoom.GetPlayer(master);
                        if (m != null) oc.Call<IInRoomCallbacks>(t => t.OnMasterClientSwitched(m));
                    }
                    oc.Call<IInRoomCallbacks>(t => t.OnPlayerLeftRoom(p));
                });
            }
            CheckEmpty(r);
            UpdateListing(r);
        }

        /// <summary>A room without active actors lives on while it has inactive ones, then for EmptyRoomTtl ms.</summary>
        static bool CheckEmpty(CloudRoom r)
        {
            if (r.Active.Count > 0) return false;
            if (r.EmptySince < 0) r.EmptySince = Now;
            return r.Actors.Count == 0 && (Now - r.EmptySince) * 1000 >= r.EmptyRoomTtl && rooms.Remove(r);
        }

        static void Expire()
        {
            foreach (var r in rooms.ToArray())
            {
                var expired = r.Actors.Where(x => x.Inactive && r.PlayerTtl >= 0 && (Now - x.LeftAt) * 1000 >= r.PlayerTtl).ToArray();
                foreach (var a in expired)
                {
                    r.Actors.Remove(a);
                    if (r.CleanupCacheOnLeave) r.Cache.RemoveAll(e => e.Sender == a.Number);
                    foreach (var other in r.Active)
                    {
                        var oc = other.Client;
                        Send(oc, () => { if (InSameRoom(oc, r)) oc.CurrentRoom.Players.Remove(a.Number); });
                    }
                }
                if (CheckEmpty(r) || expired.Length > 0) UpdateListing(r);
            }
        }

        // ---- in the room ----

        internal static bool SetRoomProperties(LoadBalancingClient client, Hashtable properties)
        {
            var (r, _) = Locate(client);
            if (r == null) return false;
            var changes = CopyTable(properties);
            foreach (var kv in changes)
                if (kv.Key is byte b)
                {
                    if (b == Room.MaxPlayersKey) r.MaxPlayers = Convert.ToInt32(kv.Value);
                    else if (b == Room.IsVisibleKey) r.IsVisible = (bool)kv.Value;
                    else if (b == Room.IsOpenKey) r.IsOpen = (bool)kv.Value;
                }
                else if (kv.Value == null) r.Props.Remove(kv.Key);
                else r.Props[kv.Key] = Copy(kv.Value);
            foreach (var a in r.Active)
            {
                var ac = a.Client;
                var copy = CopyTable(changes);
                Send(ac, () =>
                {
                    if (!InSameRoom(ac, r)) return;
                    ac.CurrentRoom.Apply(copy);
                    ac.Call<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(copy));
                });
            }
            if (changes.Keys.Any(k => k is byte || r.LobbyProps.Contains(k as string))) UpdateListing(r);
            return true;
        }

        internal static bool SetPlayerProperties(LoadBalancingClient client, int actorNumber, Hashtable properties)
        {
            var (r, _) = Locate(client);
            var target = r?.Actors.FirstOrDefault(a => a.Number == actorNumber);
            if (target == null) return false;
            var changes = CopyTable(properties);
            foreach (var kv in changes)
                if (kv.Key is byte b) { if (b == Player.NickNameKey) target.NickName = kv.Value as string ?? ""; }
                else if (kv.Value == null) target.Props.Remove(kv.Key);
                else target.Props[kv.Key] = Copy(kv.Value);
            foreach (var a in r.Active)
            {
                var ac = a.Client;
                var copy = CopyTable(changes);
                Send(ac, () =>
                {
                    if (!InSameRoom(ac, r) || !ac.CurrentRoom.Players.TryGetValue(actorNumber, out var p)) return;
                    p.Apply(copy);
                    ac.Call<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(p, copy));
                });
            }
            return true;
        }

        /// <summary>Sends to TargetActors if given, else to Receivers (Others, All with the sender, MasterClient);
        /// AddToRoomCache keeps the event for later joiners, RemoveFromRoomCache drops the sender's cached events of that code.</summary>
        internal static bool RaiseEvent(LoadBalancingClient client, byte code, object content, RaiseEventOptions options)
        {
            var (r, me) = Locate(client);
            if (r == null) return false;
            var ev = new EventData { Code = code, CustomData = Copy(content), Sender = me.Number };
            if (options.CachingOption == EventCaching.RemoveFromRoomCache)
            {
                r.Cache.RemoveAll(e => e.Code == code && e.Sender == me.Number);
                return true;
            }
            if (options.CachingOption == EventCaching.AddToRoomCache) r.Cache.Add(ev);
            var active = r.Active;
            var to = options.TargetActors != null ? active.Where(a => options.TargetActors.Contains(a.Number))
                : options.Receivers == ReceiverGroup.All ? active
                : options.Receivers == ReceiverGroup.MasterClient ? active.Where(a => a.Number == r.MasterId)
                : active.Where(a => a != me);
            foreach (var a in to.ToList())
            {
                var ac = a.Client;
                var copy = CopyEvent(ev);
                Send(ac, () => { if (InSameRoom(ac, r)) ac.Deliver(copy); });
            }
            return true;
        }
    }

    /// <summary>The stand-in's own remote client, in place of a phone's web page (or another game app): it connects
    /// at once with its nickname and user id, joins a room by its code, sets its player properties, raises events and
    /// keeps the events it gets. Unlike the game's client it learns the server's answers at once; what it sends reaches
    /// the game's client on the next frame. It disconnects when the master client closes its connection (event 203).</summary>
    public class RemotePeer : LoadBalancingClient
    {
        public const byte RpcEventCode = 200, CloseConnectionEventCode = 203;

        /// <summary>The events this peer got, oldest first.</summary>
        public readonly List<EventData> Received = new List<EventData>();

        public RemotePeer(string nickName, string userId)
        {
            LocalPlayer.NickName = nickName;
            AuthValues = new AuthenticationValues(userId);
            EventReceived += e => Received.Add(e);
            OpConnect(null);
        }

        internal override bool Immediate => true;

        public int ActorNumber => LocalPlayer.ActorNumber;

        /// <summary>True when the peer is in the room afterwards; else LastErrorCode tells why.</summary>
        public bool JoinRoom(string roomName) => OpJoinRoom(roomName) && InRoom;

        public bool CreateRoom(string roomName, RoomOptions options = null) => OpCreateRoom(roomName, options, null, false) && InRoom;

        public bool SetCustomProperties(Hashtable properties) => LocalPlayer.SetCustomProperties(properties);

        public bool RaiseEvent(byte code, object content, RaiseEventOptions options = null) => OpRaiseEvent(code, content, options);

        /// <summary>Calls a [PunRPC] method on the game's PhotonView with that ViewID (sent as event 200 to the others).</summary>
        public bool RPC(int viewID, string methodName, params object[] parameters) =>
            OpRaiseEvent(RpcEventCode, new object[] { viewID, methodName, parameters ?? new object[0] }, RaiseEventOptions.Default);

        /// <summary>The events with that code this peer got.</summary>
        public List<EventData> ReceivedWithCode(byte code) => Received.Where(e => e.Code == code).ToList();

        public bool Leave() => OpLeaveRoom(false);

        public void Disconnect() => OpDisconnect(DisconnectCause.DisconnectByClientLogic);

        internal override void Deliver(EventData photonEvent)
        {
            base.Deliver(photonEvent);
            if (photonEvent.Code == CloseConnectionEventCode && CurrentRoom != null && photonEvent.Sender == CurrentRoom.MasterClientId)
                OpDisconnect(DisconnectCause.DisconnectByServerLogic);
        }
    }
}
