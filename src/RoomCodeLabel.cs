/*
 * Shows the current Photon room name in a label that can be masked as "????" while the
 * hide-room-code setting is on. A static flag holds the hidden state for every label, and a static
 * delegate lets one toggle refresh every live label; each instance subscribes in Start and
 * unsubscribes in OnDestroy. A toggle comes from a click on the label or from the toggle-hide
 * input action, and does nothing unless the setting is on.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;

public class RoomCodeLabel : MonoBehaviour, IPointerClickHandler
{
    public delegate void RoomLabelClickedCallback();
    
    [SerializeField] 
    TMPro.TMP_Text _code;
    private string _visibleLabel = "";
    private string _hiddenLabel = "";
    private string _labelPrefix = "";
    
    [SerializeField] 
    private RoomCodeShowHideUi _showHide;

    /// <summary>
    /// Static, so every label hears a toggle made through any one of them.
    /// </summary>
    public static RoomLabelClickedCallback _roomLabelClickedCallbacks;

    /// <summary>
    /// Shared by every label; Reset restores the hidden default.
    /// </summary>
    public static bool _shouldHideRoomCodeIfEnabled = true;
    
    /// <summary>
    /// Time of the last accepted toggle, shared by every label.
    /// </summary>
    private static float _lastButtonToggle = 0f;

    public static void Reset()
    {
        _shouldHideRoomCodeIfEnabled = true;
    }
    
    private void Start()
    {
        _hiddenLabel = "????";
        _visibleLabel = PhotonNetwork.CurrentRoom != null ? PhotonNetwork.CurrentRoom.Name : "";
        
        // With no text assigned in the inspector, the label uses its own text component and puts a
        // fixed prefix before both labels.
        if (_code == null)
        {
            _code = GetComponent<TMPro.TMP_Text>();
            _labelPrefix = "Cod. Sala: ";
            _hiddenLabel = "Cod. Sala: " + _hiddenLabel;
            _visibleLabel = "Cod. Sala: " + _visibleLabel;
        }

        UpdateDisplay();
        
        // OnDestroy removes this subscription, so the static delegate keeps no destroyed labels.
        _roomLabelClickedCallbacks += UpdateDisplay;
    }

    private void OnDestroy()
    {
        _roomLabelClickedCallbacks -= UpdateDisplay;
    }

    private void Update()
    {
        if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.ToggleHideRoomCode))
        {
            float buttonTime = Time.time;
            // Every label sees the same press in one frame, and Time.time does not change within a
            // frame, so only the first label's Update toggles; the others see a gap of 0 and
            // return.
            if (Mathf.Abs(buttonTime - _lastButtonToggle) < 0.03)
            {
                return;
            }

            _lastButtonToggle = buttonTime;
            ToggleHide();
        }
    }

    private void OnEnable()
    {
        // OnEnable runs before Start on the first enable; if _code is not set yet, Start does the
        // first draw. Later enables refresh the room name.
        if (_code == null)
        {
            return;
        }
        _visibleLabel = _labelPrefix + (PhotonNetwork.CurrentRoom != null ? PhotonNetwork.CurrentRoom.Name : "");
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        // The setting decides whether hiding is possible at all; the shared flag decides whether
        // it is applied now.
        bool isHidingAvailable = SaveDataManager.Instance.GetGameSettings().hideRoomCode;

        if (_showHide != null)
        {
            _showHide.gameObject.SetActive(isHidingAvailable);
        }

        if (isHidingAvailable && _shouldHideRoomCodeIfEnabled)
        {
            _code.text = _hiddenLabel;
            // While the code is hidden the prompt shows its show image, and while the code is
            // visible it shows its hide image.
            if (_showHide != null)
            {
                _showHide.Show();
            }
        }
        else
        {
            _code.text = _visibleLabel;
            if (_showHide != null)
            {
                _showHide.Hide();
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ToggleHide();
    }
    
    private void ToggleHide()
    {
        bool isAvailable = SaveDataManager.Instance.GetGameSettings().hideRoomCode;
        if (!isAvailable)
        {
            return;
        }

        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        _shouldHideRoomCodeIfEnabled = !_shouldHideRoomCodeIfEnabled;
        _roomLabelClickedCallbacks?.Invoke();
    }
}
