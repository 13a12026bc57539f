/*
 * Swaps the room-code prompt icon between a show sprite and a hide sprite; RoomCodeLabel calls
 * Show while the code is masked and Hide while it is visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomCodeShowHideUi : MonoBehaviour
{
    [SerializeField] private Image _image;
    
    [Header("Xbox")]
    [SerializeField] private Sprite _showXbox;
    [SerializeField] private Sprite _hideXbox;
    
    [Header("PS")]
    [SerializeField] private Sprite _showPs;
    [SerializeField] private Sprite _hidePs;
    
    [Header("Switch")]
    [SerializeField] private Sprite _showSwitch;
    [SerializeField] private Sprite _hideSwitch;
    
    public void Show()
    {
        _image.sprite = _showXbox;
    }
    
    public void Hide()
    {
        _image.sprite = _hideXbox;
    }
}
