/*
 * Runs a Photon menu where the player enters a name and either joins by room code or creates a
 * room with a random four-letter code. Both paths store the nickname and connect to Photon if
 * needed; OnConnectedToMaster then joins or creates, with _creatingRoom choosing which. Room
 * creation is retried with a new code after a failure. Once in a room, the master client loads the
 * Game scene.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainMenu : MonoBehaviourPunCallbacks
{
    private const string _gameVersion = "1.0";
    private const string LETTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    
    [SerializeField]
    private TMP_InputField _nameInput;

    [SerializeField]
    private TMP_InputField _roomInput;

    [SerializeField]
    private Button _joinGameButton;
    
    [SerializeField]
    private Button _startGameButton;

    [SerializeField]
    private TMP_Text _errorText;

    [SerializeField]
    private GameObject _menu;

    [SerializeField]
    private GameObject _loading;

    private bool _isConnecting;
    private bool _creatingRoom;
    private string _roomName;
    private int _createGameAttemptCount;
    private Selectable[] _selectables;

    private void Awake()
    {
        _selectables = new Selectable[] { _nameInput, _roomInput, _joinGameButton, _startGameButton };

        PlayerPrefs.SetInt("UnitySelectMonitor", 1);
        Screen.SetResolution(1920, 1080, false);

        _menu.SetActive(true);
        _loading.SetActive(false);

        _errorText.text = "";

        // Each typed character is uppercased as it is entered, matching the uppercase codes that
        // CreateGameInternal generates.
        _roomInput.onValidateInput += delegate (string s, int i, char c) { return char.ToUpper(c); };
        _nameInput.text = PlayerPrefs.GetString("nickname", "");

        PhotonNetwork.GameVersion = _gameVersion;
        PhotonNetwork.AutomaticallySyncScene = true;
    }

    private void Start()
    {
        _nameInput.Select();
    }

    private void Update()
    {
        CheckForTab();
    }

    /// <summary>
    /// Tab moves focus to the next entry in _selectables and wraps from the start button back to
    /// the name field. Nothing happens when focus is on anything else.
    /// </summary>
    private void CheckForTab()
    {
        if (!Input.GetKeyDown(KeyCode.Tab))
        {
            return;
        }

        var findIndex = -1;
        for (var i = 0; i < _selectables.Length; i++)
        {
            if (EventSystem.current.currentSelectedGameObject == _selectables[i].gameObject)
            {
                findIndex = i;
            }
        }

        if (findIndex < 0)
        {
            return;
        }

        findIndex++;
        if (findIndex >= _selectables.Length)
        {
            findIndex = 0;
        }
        _selectables[findIndex].Select();
    }

    public void JoinGame()
    {
        _creatingRoom = false;
        if (string.IsNullOrWhiteSpace(_nameInput.text))
        {
            _errorText.text = "Please enter a name.";
            return;
        }


        if (string.IsNullOrWhiteSpace(_roomInput.text))
        {
            _errorText.text = "Please enter a room.";
            return;
        }

        SetNickname();
        _errorText.text = "";
        // The trimmed text is the exact room name passed to JoinRoom.
        _roomName = _roomInput.text.Trim();

        if (PhotonNetwork.IsConnected)
        {
            JoinRoom();
        }
        else
        {
            ConnectToPhoton();
        }

        _menu.SetActive(false);
        _loading.SetActive(true);
    }

    public void CreateGame()
    {
        if (string.IsNullOrWhiteSpace(_nameInput.text))
        {
            _errorText.text = "Please enter a name.";
            return;
        }
        SetNickname();
        _createGameAttemptCount = 0;
        CreateGameInternal();
    }

    private void SetNickname()
    {
        var name = _nameInput.text.Trim();
        PhotonNetwork.NickName = name;
        PlayerPrefs.SetString("nickname", name);
    }

    private void CreateGameInternal()
    {
        _creatingRoom = true;
        _menu.SetActive(false);
        _loading.SetActive(true);
        _errorText.text = "";
        
        _roomName = "";
        // Four letters from 26 give 456,976 possible codes, and each retry draws a fresh code.
        for (var i = 0; i < 4; i++)
        {
            _roomName += LETTERS[Random.Range(0, LETTERS.Length)].ToString();
        }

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
        // The flag records whether a connect request was issued. OnConnectedToMaster acts only on
        // a connection begun here, and only once.
        _isConnecting = PhotonNetwork.ConnectUsingSettings();
    }

    private void CreateRoom()
    {
        PhotonNetwork.CreateRoom(_roomName, new RoomOptions() { PublishUserId = true });
    }

    private void JoinRoom()
    {
        PhotonNetwork.JoinRoom(_roomName);
    }

    public override void OnConnectedToMaster()
    {
        if (!_isConnecting)
        {
            return;
        }

        _isConnecting = false;
        if (_creatingRoom)
        {
            CreateRoom();
        }
        else
        {
            JoinRoom();
        }
    }

    public override void OnJoinedRoom()
    {
        Debug.Log("Joined room " + PhotonNetwork.CurrentRoom.Name);
        // Only the master client loads the scene; because AutomaticallySyncScene is set in Awake,
        // Photon moves the other clients to the same scene.
        if (PhotonNetwork.IsMasterClient)
        {
            PhotonNetwork.LoadLevel("Game");
        }
    }

    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        // Restores the menu so the player can edit the code and try again.
        _menu.SetActive(true);
        _loading.SetActive(false);
        Debug.LogError("OnJoinRoomFailed " + message);
        _errorText.text = "Unable to join room " + _roomName;
    }

    /// <summary>
    /// CreateGame resets the counter to 0. Failures 1 to 3 each retry with a new code and the
    /// fourth shows the error, so there are at most four create attempts.
    /// </summary>
    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.LogError("OnCreateRoomFailed " + message);
        _createGameAttemptCount++;
        if (_createGameAttemptCount > 3)
        {
            _errorText.text = "Error creating new game, please try again.";
            _menu.SetActive(true);
            _loading.SetActive(false);
        }
        else
        {
            CreateGameInternal();
        }
    }
}
