/// <summary>
/// IMatchMakingManager that does nothing. Every action method is empty, online membership and
/// cross-play always report true, and it never reports that an invite is being sent.
/// </summary>
public class NoopMatchMakingManager : IMatchMakingManager
{
    public void GameLaunched()
    {
    }

    public void ReturnedToMenuFromGame()
    {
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

    public void PhotonRoomJoined(string roomCode, bool isHost)
    {
    }

    public bool IsSendingInvite()
    {
        return false;
    }

    public void RemoteClientConnectionConfirmed()
    {
    }

    public bool AllowCrossPlay() => true;

    public void ReturningToMenuFromPauseQuit()
    {
    }
}
