/*
 * Keeps a list of the active, enabled MenuOption children and a selected index into it, moves that
 * index from menu input, and passes confirm and left/right presses to the selected option.
 * StoreButtons builds the list and gives each option its list position through Init, so an option
 * the pointer enters can report that position back through UpdateSelected. Each change of
 * selection ends in UpdateDisplay, which redraws every option as selected or not and copies the
 * selected option's help text into an optional label. With auto layout on, AutoLayout sizes each
 * option to its text and stacks the options, centred, along the group's axis.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MenuButtonGroup : MonoBehaviour
{
    [SerializeField] private bool _isVertical = true;
    [SerializeField] private bool _autoLayout = false;
    [SerializeField] private float _autoLayoutGap = 0f;
    [SerializeField] private float _maxLayoutSize = 1920f;
    [SerializeField] private float _autoLayoutConsoleGap = 0f;
    [SerializeField] private TMP_Text _helpText;

    private MenuOption[] _buttons;
    private int _selectedIndex;
    private int _decreaseIndexAction;
    private int _increaseIndexAction;
    /// <summary>
    /// This is the number of seconds a navigation button must be held before the selection repeats.
    /// The countdown drops by unscaled frame time while any navigation button is held, so it also
    /// runs when the time scale is zero.
    /// </summary>
    private const float _holdDownTimeout = 0.2f;
    private float _holdDownCountdown;
    private Dictionary<int, MenuOption> _buttonInstanceIDs = new Dictionary<int, MenuOption>();

    private void Awake()
    {
        // In a horizontal group the left and right actions move the selection, so the branches in
        // CheckKeyboardInput that forward left and right to the option are never reached there.
        _decreaseIndexAction = _isVertical ? RewiredConsts.Action.MenuUp : RewiredConsts.Action.MenuLeft;
        _increaseIndexAction = _isVertical ? RewiredConsts.Action.MenuDown : RewiredConsts.Action.MenuRight;

        StoreButtons();
        if (_autoLayout)
            AutoLayout();
    }
    private void OnEnable()
    {
        _holdDownCountdown = 0;
        UpdateDisplay();
    }

    public void SetFirstButtonSelected()
    {
        _selectedIndex = 0;
        UpdateDisplay();
    }
    public void SetSecondToLastButtonSelected()
    {
        _selectedIndex = _buttons.Length - 2;
        UpdateDisplay();
    }
    public void SetLastButtonSelected()
    {
        _selectedIndex = _buttons.Length - 1;
        UpdateDisplay();
    }

    /// <summary>
    /// Returns the cached list unless it is null or forceRefresh is set. A refresh rescans the
    /// children, drops inactive and disabled ones, and tries to keep the same option selected.
    /// </summary>
    public MenuOption[] StoreButtons(bool forceRefresh = false)
    {
        if (_buttons != null && forceRefresh == false)
        {
            return _buttons;
        }

        MenuOption[] previousButtons = _buttons;
        _buttons = GetComponentsInChildren<MenuOption>();

        var activeAndEnabledButtonsList = new List<MenuOption>();
        for (int i = 0; i < _buttons.Length; ++i)
        {
            if (_buttons[i].gameObject.activeSelf && _buttons[i].IsDisabled() == false)
            {
                // The index passed is the option's position in the filtered list, which is what
                // _selectedIndex and OnPointerEnter compare against.
                _buttons[i].Init(this, activeAndEnabledButtonsList.Count);
                _buttonInstanceIDs[_buttons[i].gameObject.GetInstanceID()] = _buttons[i];
                activeAndEnabledButtonsList.Add(_buttons[i]);
            }
        }

        // previousButtons is the old, already filtered list. Example: option C was at index 2; if
        // an option before it is now disabled, C is found at index 1 and stays selected. If C
        // itself is gone, the index is kept when still in range and otherwise reset to 0.
        if (previousButtons != null && previousButtons.Length > _selectedIndex
            && _selectedIndex >= 0)
        {
            MenuOption previousButton = previousButtons[_selectedIndex];
            if (activeAndEnabledButtonsList.Contains(previousButton))
            {
                _selectedIndex = activeAndEnabledButtonsList.IndexOf(previousButton);
            }
            else if (_selectedIndex >= activeAndEnabledButtonsList.Count)
            {
                _selectedIndex = 0;
            }
        }

        _buttons = activeAndEnabledButtonsList.ToArray();

        // _buttons is already non-null here, so the StoreButtons call inside UpdateDisplay returns
        // at once instead of rescanning.
        UpdateDisplay();
        return _buttons;
    }

    private void Start()
    {
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        StoreButtons();

        for (int i = 0; i < _buttons.Length; i++)
        {
            bool isSelected = i == _selectedIndex;
            _buttons[i].UpdateDisplay(isSelected);
        }

        ResetHelpText();
    }

    /// <summary>
    /// A negative index selects the last option. Other values are stored unchecked, and an index
    /// past the end highlights nothing.
    /// </summary>
    public void UpdateSelected(int index)
    {
        if (index < 0)
        {
            index = _buttons.Length - 1;
        }

        _selectedIndex = index;
        UpdateDisplay();
    }

    public int GetSelectedIndex()
    {
        return _selectedIndex;
    }
    private void Update()
    {
        CheckKeyboardInput();
    }

    private void CheckKeyboardInput()
    {
        if (InputDeviceManager.MenuConfirmDown())
        {
            if (_selectedIndex >= _buttons.Length)
            {
                return;
            }

            // An exception from an option's action is logged rather than thrown, so Update keeps
            // running on later frames.
            try
            {
                _buttons[_selectedIndex].Selected();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        else if (InputDeviceManager.Input.GetButton(_decreaseIndexAction)
            || InputDeviceManager.Input.GetButton(_increaseIndexAction)
            || InputDeviceManager.Input.GetButton(RewiredConsts.Action.MenuLeft)
            || InputDeviceManager.Input.GetButton(RewiredConsts.Action.MenuRight))
        {
            _holdDownCountdown -= Time.unscaledDeltaTime;
        }
        else
        {
            _holdDownCountdown = _holdDownTimeout;
        }

        // The selection moves on the press itself, then again each time the countdown reaches zero
        // while held. With the 0.2 s timeout, holding for 0.5 s moves it at about 0, 0.2 and 0.4
        // s.
        if (InputDeviceManager.Input.GetButtonDown(_decreaseIndexAction)
                || (InputDeviceManager.Input.GetButton(_decreaseIndexAction) && _holdDownCountdown <= 0))
        {
            if (_buttons != null && _buttons.Length > 1)
                AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuMovement);
            _selectedIndex--;
            if (_selectedIndex < 0)
            {
                _selectedIndex = _buttons.Length - 1;
            }
            _holdDownCountdown = _holdDownTimeout;
            UpdateDisplay();
        }
        else if (InputDeviceManager.Input.GetButtonDown(_increaseIndexAction)
               || (InputDeviceManager.Input.GetButton(_increaseIndexAction) && _holdDownCountdown <= 0))
        {
            if (_buttons != null && _buttons.Length > 1)
                AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuMovement);
            _selectedIndex++;
            if (_selectedIndex >= _buttons.Length)
            {
                _selectedIndex = 0;
            }
            _holdDownCountdown = _holdDownTimeout;
            UpdateDisplay();
        }
        else if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.MenuLeft)
                    || (InputDeviceManager.Input.GetButton(RewiredConsts.Action.MenuLeft) && _holdDownCountdown <= 0))
        {
            if (_selectedIndex >= _buttons.Length)
            {
                return;
            }
            _holdDownCountdown = _holdDownTimeout;
            _buttons[_selectedIndex].MenuLeftPressed();
        }
        else if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.MenuRight)
                || (InputDeviceManager.Input.GetButton(RewiredConsts.Action.MenuRight) && _holdDownCountdown <= 0))
        {
            if (_selectedIndex >= _buttons.Length)
            {
                return;
            }
            _holdDownCountdown = _holdDownTimeout;
            _buttons[_selectedIndex].MenuRightPressed();
        }
    }

    /// <summary>
    /// Measures each option's text, then places the options from the start of the axis so that the
    /// texts and gaps are centred on zero within _maxLayoutSize. The start is the top in a vertical
    /// group and the left in a horizontal one.
    /// </summary>
    public void AutoLayout(bool forceRefresh = false)
    {
        float innerGap = _autoLayoutGap;
        MenuOption[] buttons = StoreButtons(forceRefresh);

        // measure the size of each label
        Dictionary<int, Vector2> sizeDict = new Dictionary<int, Vector2>();
        float totalSize = 0f;
        for (int i = 0; i < buttons.Length; ++i)
        {
            TMP_Text text = buttons[i].GetComponentInChildren<TMP_Text>();
            text.ForceMeshUpdate();
            Vector2 size = text.textBounds.size;
            sizeDict[i] = size;
            totalSize += _isVertical ? size.y : size.x;
        }

        totalSize += innerGap * (buttons.Length - 1);
        // Example, vertical, with size 1920, heights 100 and 60, and gap 20: the total is 180,
        // offsetAmount is 870, and offset starts at 960 - 870 = 90.
        float offsetAmount = (_maxLayoutSize - totalSize) / 2;
        float sign = _isVertical ? -1 : 1;
        float offset = _maxLayoutSize / 2 * -sign;
        offset += offsetAmount * sign;
        for (int i = 0; i < buttons.Length; ++i)
        {
            RectTransform rt = buttons[i].GetComponent<RectTransform>();
            Vector2 size = sizeDict[i];
            // Negative bounds collapse to zero with no padding. Otherwise 20 units are added on
            // each axis, and this padding is not part of the centring total above.
            if (size.x < 0 || size.y < 0)
            {
                size = Vector2.zero;
            }
            else
            {
                size += new Vector2(20f, 20f);
            }
            rt.sizeDelta = size;
            // Each option is positioned at its centre. Continuing the example, the first option is
            // 120 high with padding and is centred at 90 - 60 = 30, and the next one starts 60 +
            // 20 lower, at -50.
            float tempSize = (_isVertical ? size.y : size.x) / 2;
            offset += tempSize * sign;
            if (_isVertical)
            {
                rt.anchoredPosition = new Vector2(0, offset);
            }
            else
            {
                rt.anchoredPosition = new Vector2(offset, 0);
            }
            offset += (tempSize + innerGap) * sign;
        }
    }

    private void OnValidate()
    {
        if (_autoLayout)
            AutoLayout();
    }

    public void ResetHelpText()
    {
        if (_buttons == null || _selectedIndex >= _buttons.Length || _selectedIndex < 0)
        {
            return;
        }
        UpdateHelpText(_buttons[_selectedIndex].GetHelpText());
    }

    private void UpdateHelpText(string text)
    {
        if (_helpText != null)
        {
            _helpText.text = text;
        }
    }
}
