/*
 * A menu option wrapping a text input field. When it is selected, the field is activated for
 * typing and a highlight image is shown. When it loses selection, the field is deactivated and
 * focus moves to a separate button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuOptionInput : MenuOption
{
    [System.Serializable]
    public class OnEnterPressed : UnityEvent { }

    [SerializeField] private TMP_InputField _input;
    [SerializeField] private Image _highlightImage;
    [SerializeField] private Button _fakeFocusButon;
    [SerializeField] private string _virtualKeyboardTitle;
    [SerializeField] private string _virtualKeyboardMessage;
    [SerializeField] private OnEnterPressed _onEnterPressed;

    private bool _isSelected;

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
        _isSelected = false;
    }

    private void Update()
    {
    }

    public override void UpdateDisplay(bool isSelected)
    {
        base.UpdateDisplay(isSelected);
       
        _isSelected = isSelected;
        _highlightImage.SetAlpha(isSelected ? 1 : 0);

        if (isSelected)
        {
            Focus();
        }
        else
        {
            // Selecting the other button moves the event system's selection off the input field.
            RemoveFocus();
        }
    }

    public override void Selected()
    {
        // Confirm reactivates the field rather than submitting anything.
        _isSelected = true;
        Focus();
    }

    private void Focus()
    {
        _input.Select();
        _input.ActivateInputField(); // this starts text edition, visually.
        _input.Select();
    }

    private void RemoveFocus()
    {
        _input.DeactivateInputField(false);
        _fakeFocusButon.Select();
    }
}
