/*
 * Matchmaking lifecycle hooks: init, room join with a host flag, game launch, return to menu,
 * invites, membership and cross-play checks.
 */
using Photon.Pun;
using UnityEngine;

#pragma warning disable 618

public interface IMatchMakingManager {
    void Init();
    void ReturnedToMenuFromGame();

    void PhotonRoomJoined(string roomCode, bool isHost);
    
    void GameLaunched();

    void OpenInviteMenu();

    bool HasOnlineMembership();

    bool IsSendingInvite();

    void RemoteClientConnectionConfirmed();

    bool AllowCrossPlay();
    void ReturningToMenuFromPauseQuit();
}
