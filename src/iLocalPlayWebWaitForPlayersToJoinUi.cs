/*
 * Abstract base for a waiting-room UI. Subclasses expose the player and audience lists, react to
 * players entering or leaving the room, start or cancel the start countdown, and receive the
 * start-game callback through SetStartGameCallback, with a protected field to hold it.
 */
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

public abstract class ILocalPlayWebWaitForPlayersToJoinUi : MonoBehaviour
{
    protected StartGameCallback _startGameCallback;

    public delegate void StartGameCallback();

    public abstract void SetStartGameCallback(StartGameCallback callback);

    public abstract void SetActive(bool active);

    public abstract List<Player> GetPlayers();

    public abstract List<Player> GetAudience();

    public abstract void PlayerEnteredRoom(Player newPlayer);

    public abstract void PlayerLeftRoom(Player newPlayer, bool forceKick = false);

    public abstract void BeginStartGameCountdown();

    public abstract void CancelStartGameCountdown();
}
