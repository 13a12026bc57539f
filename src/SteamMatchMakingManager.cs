/*
 * Uses Steam lobbies to let friends join the current Photon room. The host creates a friends-only
 * lobby and stores the room code in its metadata. A friend entering that lobby, through an
 * in-Steam join request or a +connect_lobby launch argument, reads the code back and asks the menu
 * to join that room. The three Steam callbacks are created in the constructor and kept in fields
 * for the object's lifetime. _connectedLobbyId tracks the current lobby and is cleared on
 * returning to the menu.
 */
using UnityEngine;
using System;
using Steamworks;

public class SteamMatchMakingManager : IMatchMakingManager
{
    private const string ROOM_CODE_KEY = "room_code";

    private Callback<LobbyCreated_t> _lobbyCreated;
    private Callback<GameLobbyJoinRequested_t> _gameLobbyJoinRequested;
    private Callback<LobbyEnter_t> _lobbyEnter;

    private string _roomCode;
    private CSteamID? _connectedLobbyId;

    public SteamMatchMakingManager()
    {
        _lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        _gameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);
        _lobbyEnter = Callback<LobbyEnter_t>.Create(OnLobbyEnter);
    }

    public void PhotonRoomJoined(string roomCode, bool isHost)
    {
        // The code is stored even when Steam is not initialized, so OnLobbyCreated can later write
        // it into the lobby data.
        _roomCode = roomCode;

        if (!SteamManager.Initialized) return;

        if (isHost)
            CreateLobby();
    }

    private void CreateLobby()
    {
        // The lobby is friends-only with room for 6 members. The result arrives asynchronously in
        // OnLobbyCreated.
        SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, 6);
    }

    public void ReturnedToMenuFromGame()
    {
        if (_connectedLobbyId != null)
        {
            Debug.Log("Leaving lobby");
            SteamMatchmaking.LeaveLobby((CSteamID)_connectedLobbyId);
            // Clearing the id lets a later enter callback for a new lobby be handled instead of
            // ignored.
            _connectedLobbyId = null;
        }
    }

    public void RoomCreated(string roomCode)
    {
    }

    private void OnLobbyCreated(LobbyCreated_t callback)
    {
        // On failure no lobby id is kept, so friends have no lobby to join.
        if (callback.m_eResult == EResult.k_EResultOK)
        {
            _connectedLobbyId = new CSteamID(callback.m_ulSteamIDLobby);

            SteamMatchmaking.SetLobbyData((CSteamID)_connectedLobbyId, ROOM_CODE_KEY, _roomCode);
        }
    }

    private void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t callback)
    {
        SteamMatchmaking.JoinLobby(callback.m_steamIDLobby);
    }

    private void OnLobbyEnter(LobbyEnter_t callback)
    {
        // An enter callback for the lobby already stored as connected, such as one this client
        // created, is ignored, so it does not request a join of its own room.
        if (_connectedLobbyId != null && ((CSteamID)_connectedLobbyId).m_SteamID == callback.m_ulSteamIDLobby)
            return;

        _connectedLobbyId = new CSteamID(callback.m_ulSteamIDLobby);

        var roomName = SteamMatchmaking.GetLobbyData((CSteamID)_connectedLobbyId, ROOM_CODE_KEY);

        Debug.Log($"Entered room {roomName}");

        var request = new JoinGameRequest(roomName);
        Singleton<LocalPlayWebMenu>.Instance.JoinGameViaMatchMaking(request);
    }

    public void GameLaunched()
    {
        // Steam can launch the game with +connect_lobby followed by a lobby id. The next argument
        // is parsed as a 64-bit id, and only the first occurrence is used.
        var args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "+connect_lobby")
            {
                SteamMatchmaking.JoinLobby(new CSteamID(Convert.ToUInt64(args[i + 1])));
                break;
            }
        }
    }

    public void Init()
    {
    }

    public void OpenInviteMenu()
    {
    }

    public bool HasOnlineMembership()
    {
        return true;
    }

    public bool IsSendingInvite()
    {
        return false;
    }

    /// <summary>
    /// Creates a lobby for the stored room code when a remote client is confirmed, without the host
    /// and Steam-initialized checks that PhotonRoomJoined applies.
    /// </summary>
    public void RemoteClientConnectionConfirmed()
    {
        CreateLobby();
    }

    public bool AllowCrossPlay() => true;

    public void ReturningToMenuFromPauseQuit()
    {
    }
}
