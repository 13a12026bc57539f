/// <summary>
/// Describes what a join attempt targets, either a room code or a random-matchmaking search, chosen
/// by constructor. A caller can register a callback that RoomCodeRetrievedFromInvite invokes after
/// storing a new code. NeedWaitBeforeJoin returns false here, so joins go ahead without waiting for
/// an invite.
/// </summary>
public class JoinGameRequest
{
    public bool waitForNetworkConnection = false;
    private string _roomCode;
    private bool _findRandomRoom;

    public delegate void OnRoomCodeRetrieveFromInvite();
    private OnRoomCodeRetrieveFromInvite _onRoomCodeRetrievedFromInvite;

    public JoinGameRequest(string roomCode)
    {
        _roomCode = roomCode;
    }

    public JoinGameRequest(bool findRandomRoom)
    {
        _findRandomRoom = findRandomRoom;
    }

    public bool NeedWaitBeforeJoin()
    {
        return false;
    }

    public void SetOnRoomCodeRetrieveFromInvite(OnRoomCodeRetrieveFromInvite callback)
    {
        _onRoomCodeRetrievedFromInvite = callback;
    }

    public string GetRoomCode()
    {
        return _roomCode;
    }

    public void RoomCodeRetrievedFromInvite(string roomCode)
    {
        _roomCode = roomCode;
        _onRoomCodeRetrievedFromInvite?.Invoke();
    }

    public bool ShouldFindRandomRoom()
    {
        return _findRandomRoom;
    }
}
