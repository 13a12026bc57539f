/*
 * A menu button holding an on/off value whose label shows one of two strings. A click flips the
 * value, plays a sound and calls the registered callback with the new value.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonToggle : MenuButton
{
    public delegate void OnValueChanged(bool value);

    [SerializeField] private TMPro.TMP_Text _valueText;

    private bool _value;
    private OnValueChanged _onValueChange;

    private string _offText = "NO";
    private string _onText = "SI";

    protected override void Awake()
    {
        base.Awake();
        _button.onClick.AddListener(ToggleValue);
    }

    /// <summary>
    /// Updates only the value and the label. The callback fires from ToggleValue, not here, so code
    /// that sets the value does not trigger it.
    /// </summary>
    public virtual void SetValue(bool value)
    {
        _value = value;
        _valueText.text = _value ? _onText : _offText;
    }

    public void SetOnText(string text)
    {
        _onText = text;
        SetValue(_value);
    }

    public void SetOffText(string text)
    {
        _offText = text;
        SetValue(_value);
    }

    public void SetOnValueChanged(OnValueChanged onValueChanged)
    {
        _onValueChange = onValueChanged;
    }

    public void ToggleValue()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        SetValue(!_value);
        if (_onValueChange != null)
        {
            _onValueChange(_value);
        }
    }

    protected bool GetValue()
    {
        return _value;
    }

    public Graphic[] GetAlphaChangingGraphics()
    {
        // GetComponentsInChildren also returns this object's own Graphic, which the filter drops.
        return GetComponentsInChildren<Graphic>().Where(x => x.transform.GetInstanceID() != transform.GetInstanceID()).ToArray();
    }
}
