/*
 * Creates and joins a fresh Photon room, then hands off to the game scene. StartGame picks a name
 * from Utils.GetRandomRoomName(4) and either creates the room at once or connects first. The
 * _isConnecting flag makes the next OnConnectedToMaster or OnJoinedLobby create the room exactly
 * once. Failed creations retry with a new name up to a limit, then fall back to the menu. Once
 * joined, room properties are set and LocalPlayWebGame loads.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LocalPlayWebCreateGame : MonoBehaviourPunCallbacks
{
    private bool _creatingRoom = false;
    private bool _isConnecting;
    private string _roomName;
    private int _createGameAttemptCount = 0;

    private void Start()
    {
        RoomCodeLabel.Reset();
        PhotonNetwork.LocalPlayer.SetIsLocalPlayServer();
        Singleton<FilmGrainBgVideo>.Instance.TurnOn();
        StartGame();
    }

    public void StartGame()
    {
        // Stops a second call from starting another creation sequence while one is running.
        if (_creatingRoom)
        {
            return;
        }

        Singleton<WaitMusic>.Instance.Play();
        _createGameAttemptCount = 0;
        _creatingRoom = true;
        CreateGameInternal();
    }

    private void CreateGameInternal()
    {
        // A new name is drawn on every attempt, so a retry never reuses the name that just failed.
        _roomName = Utils.GetRandomRoomName(4);
        if (PhotonNetwork.IsConnected)
        {
            CreateRoom();
        }
        else
        {
            ConnectToPhoton();
        }
    }

    private void ConnectToPhoton()
    {
        var appSettings = new AppSettings
        {
            AppIdRealtime = "YOUR_PHOTON_APP_ID",
            AppVersion = "v0.1_local_play",
            FixedRegion = "us"
        };
        _isConnecting = PhotonNetwork.ConnectUsingSettings(appSettings);
    }

    private void CreateRoom()
    {
        if (PhotonNetwork.InRoom)
        {
            // Arming the flag before leaving lets the master-server callback that follows
            // LeaveRoom create the room.
            _isConnecting = true;
            PhotonNetwork.LeaveRoom();
            return;
        }
        byte maxPlayers = 7;
        if (SaveDataManager.Instance.GetGameSettings().ShouldAllowAudiencePlayers())
        {
            // For example, 7 plus a MAX_AUDIENCE of 5 gives 12, cast back to byte.
            maxPlayers = (byte) (maxPlayers + RtConstants.MAX_AUDIENCE);
        }

        PhotonNetwork.CreateRoom(_roomName, new RoomOptions { PublishUserId = true, MaxPlayers = maxPlayers });
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.LogError("OnCreateRoomFailed " + message);
        _createGameAttemptCount++;
        // The count rises before the check, so with a limit of 3, failures one to three retry and
        // the fourth returns to the menu.
        if (_createGameAttemptCount > RtConstants.MAX_CREATE_ROOM_ATTEMPTS)
        {
            Debug.Log("Error creating new game, please try again.");
            SceneManager.LoadScene("LocalPlayWebMenu");
            return;
        }

        CreateGameInternal();
    }

    public override void OnJoinedLobby()
    {
        CreateRoomInternal();
    }

    public override void OnConnectedToMaster()
    {
        CreateRoomInternal();
    }

    private void CreateRoomInternal()
    {
        if (!_isConnecting)
        {
            return;
        }
        // Clearing the flag first means only one of the two callbacks creates the room.
        _isConnecting = false;
        CreateRoom();
    }

    public override void OnJoinedRoom()
    {
        Debug.Log("Joined room " + PhotonNetwork.CurrentRoom.Name);

        var customRoomProps = new Hashtable();
        customRoomProps.Add("min_players", RtConstants.MIN_PLAYERS);
        customRoomProps.Add("client_can_manage", SaveDataManager.Instance.GetGameSettings().allowClientManagement);
        PhotonNetwork.CurrentRoom.SetCustomProperties(customRoomProps);

        SceneManager.LoadScene("LocalPlayWebGame");
    }
}
