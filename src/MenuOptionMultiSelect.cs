/*
 * A menu option that steps through a list of (value, label) pairs with left and right, without
 * wrapping. It shows the current label and tints two arrow graphics with the highlight colour
 * while selected. Callbacks report the current value on each change, on confirm, and when the
 * option loses selection.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MenuOptionMultiSelect : MenuOption
{
    public delegate void OnValueChanged(object value);

    [SerializeField] private GameObject _leftArrow;
    [SerializeField] private GameObject _rightArrow;
    [SerializeField] private TMP_Text _valueText;

    private int _optionIndex;
    private bool _lastSelected;
    private List<(object, string)> _options = new List<(object, string)>();
    private Graphic[] _arrowSprites = new Graphic[0];
    private OnValueChanged _onValueChange;
    private OnValueChanged _onMenuConfirm;
    private OnValueChanged _onDeselected;

    protected override void Awake()
    {
        base.Awake();
        StoreArrowSprites();
    }

    /// <summary>
    /// This keeps running until the arrows have been gathered once. With no left arrow, nothing is
    /// gathered.
    /// </summary>
    private void StoreArrowSprites()
    {
        if (_arrowSprites.Length != 0 || _leftArrow == null)
        {
            return;
        }
        _arrowSprites = new []
        {
            _leftArrow.GetComponent<Graphic>(), _rightArrow.GetComponent<Graphic>()
        };

        _arrowSprites.SetColor(GetNormalColor());
    }

    /// <summary>
    /// selectedIndex must be a valid position in options, because the label is read from that
    /// position at once.
    /// </summary>
    public void SetOptions(List<(object, string)> options, int selectedIndex)
    {
        _options = options;
        _optionIndex = selectedIndex;
        UpdateDisplayedText();
    }

    public void SetOnValueChanged(OnValueChanged onValueChanged)
    {
        _onValueChange = onValueChanged;
    }

    public void SetOnMenuConfirmed(OnValueChanged onValueChanged)
    {
        _onMenuConfirm = onValueChanged;
    }

    public void SetOnDeselected(OnValueChanged onValueChanged)
    {
        _onDeselected = onValueChanged;
    }

    public override void UpdateDisplay(bool isSelected)
    {
        base.UpdateDisplay(isSelected);

        UpdateDisplayedText();

        // _lastSelected tracks the previous state, so the deselect callback fires once, on the
        // change from selected to unselected. MenuLeftPressed and MenuRightPressed pass true,
        // which keeps it set.
        if (_lastSelected && !isSelected && _onDeselected != null)
        {
            _onDeselected(GetSelected());
        }
        _lastSelected = isSelected;

        StoreArrowSprites();
        _arrowSprites.SetColor(isSelected ? GetHighlightColor() : GetNormalColor());
    }

    private void UpdateDisplayedText()
    {
        // Show nothing if options have not been set yet.
        if (_options.Count == 0)
        {
            _valueText.text = "";
            return;
        }

        _valueText.text = _options[_optionIndex].Item2;
    }

    public override void Selected()
    {
        if (_onMenuConfirm != null)
        {
            _onMenuConfirm(GetSelected());
        }
    }

    private void NotifyValueChanged()
    {
        if (_onValueChange == null)
        {
            return;
        }
        _onValueChange(GetSelected());
    }

    public override void MenuLeftPressed()
    {
        // Stops at the ends: with three options, left at index 0 or right at index 2 plays the
        // error sound and changes nothing.
        if (_optionIndex == 0)
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuError);
            return;
        }
        _optionIndex--;
        // Redraws before notifying, so the callback runs with the new label already shown.
        UpdateDisplay(true);
        NotifyValueChanged();

        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuMovement);
    }

    public override void MenuRightPressed()
    {
        if (_optionIndex >= _options.Count - 1)
        {
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuError);
            return;
        }
        _optionIndex++;
        UpdateDisplay(true);
        NotifyValueChanged();

        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuMovement);
    }

    public object GetSelected()
    {
        // Needs options to be set, because the list indexer throws on an empty list.
        return _options[_optionIndex].Item1;
    }
}
