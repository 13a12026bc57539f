/*
 * Base for one entry in a MenuButtonGroup: it finds its child text and button components once and
 * shows a highlight when told it is selected. It also recolours its texts and serves help text
 * read from a file, plus an optional suffix. The group calls Init with the option's list position,
 * and when the pointer enters, the option sends that position back to select itself. Subclasses
 * supply Selected for confirm and may override the left/right handlers and display.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Serialization = UnityEngine.Serialization;

public abstract class MenuOption : MonoBehaviour, IPointerEnterHandler
{
    [SerializeField] private Color _normalColor = Color.white;
    [SerializeField] private Color _highlightedColor = Color.white;
    /// <summary>
    /// Keeps values that were serialized under the older field name.
    /// </summary>
    [Serialization.FormerlySerializedAsAttribute("_stars")]
    [SerializeField] private GameObject _highlight;
    [SerializeField] private TMP_Text _titleText;
    [SerializeField] private string _helpTextFile;

    private string _helpText;
    private Graphic[] _highlightGraphics;

    protected Button _button;
    protected TMP_Text[] _text;
    protected Text _plainText;
    private ArabicText _arabicText;
    protected MenuButtonGroup _buttonGroup;
    protected int _index;
    /// <summary>
    /// The group reads this only when it rescans with StoreButtons. SetDisabled hides the highlight
    /// but does not remove the option from a list already built.
    /// </summary>
    protected bool _disabled;

    private string _helpTextSuffix;

    public abstract void Selected();

    protected virtual void Awake()
    {
        StoreComponents();
        StoreHelpText();
    }

    protected virtual void StoreHelpText()
    {
        if (_helpText != null)
        {
            return;
        }
        _helpText = Utils.GetHelpTextFromFile(_helpTextFile);
    }

    public void SetHelpText(string text)
    {
        _helpText = text.ToUpper();
    }

    public void SetHelpTextSuffix(string text)
    {
        // empty or whitespace text clears the suffix
        if (!string.IsNullOrWhiteSpace(text))
        {
            _helpTextSuffix = text;
        }
        else
        {
            _helpTextSuffix = "";
        }
    }

    public void SetDisabled(bool disabled)
    {
        _disabled = disabled;
        if (_disabled && _highlight != null)
        {
            _highlight.SetActive(false);
        }
    }

    protected TMP_Text GetTitleText()
    {
        return _titleText;
    }

    public virtual void SetTitleText(string text)
    {
        text = text.ToUpper();
        if (_plainText == null)
        {
            _titleText.text = text;
        }
        else
        {
            if (_arabicText == null)
            {
                _arabicText = _plainText.gameObject.AddComponent<ArabicText>();
                _arabicText.enabled = false;
            }

            Utils.SetUiText(text, _titleText, _plainText, _arabicText);
        }
    }

    public void Init(MenuButtonGroup buttonGroup, int index)
    {
        _buttonGroup = buttonGroup;
        _index = index;
    }

    protected virtual void StoreComponents()
    {
        // A non-null _text marks the components as stored, so this runs once whether it is reached
        // from Awake or from an earlier UpdateDisplay call by the group.
        if (_text != null)
        {
            return;
        }
        _plainText = GetComponentInChildren<Text>();
        if (_plainText != null)
        {
            _plainText.raycastTarget = false;
        }
        if (_highlight == null)
        {
            _highlightGraphics = new Graphic[0];
        }
        else
        {
            _highlightGraphics = _highlight.GetComponentsInChildren<Graphic>();
        }
        UpdateHighlightDisplay(false);
        _button = GetComponentInChildren<Button>();
        _text = GetComponentsInChildren<TMP_Text>();
        for (int i = 0; i < _text.Length; i++)
        {
            _text[i].raycastTarget = false;
        }
    }

    private void UpdateHighlightDisplay(bool visible)
    {
        for (int i = 0; i < _highlightGraphics.Length; i++)
        {
            _highlightGraphics[i].enabled = visible;
        }
    }

    public virtual void UpdateDisplay(bool isSelected)
    {
        StoreComponents();

        for (int i = 0; i < _text.Length; i++)
        {
            // Only the RGB comes from the chosen colour. Each text keeps its own alpha, so a text
            // faded to 0.5 stays at 0.5.
            Color color = isSelected ? _highlightedColor : _normalColor;
            color.a = _text[i].color.a;
            _text[i].color = color;
            if (_plainText != null)
            {
                // The legacy Text gets the same colour, with the alpha of the last TMP text. It is
                // set only when at least one TMP text exists.
                _plainText.color = color;
            }
        }

        UpdateHighlightDisplay(isSelected);
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (_disabled)
        {
            return;
        }
        // A hidden cursor resting over an option does not take the selection from keyboard or
        // gamepad navigation.
        if (Cursor.visible == false)
        {
            return;
        }
        if (_buttonGroup == null)
        {
            return;
        }
        // Entering the option that is already selected plays no sound.
        if (_buttonGroup.GetSelectedIndex() == _index)
        {
            return;
        }

        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuMovement);
        _buttonGroup.UpdateSelected(_index);
    }

    public virtual void MenuLeftPressed()
    {
    }

    public virtual void MenuRightPressed()
    {
    }

    public int GetIndex()
    {
        return _index;
    }

    public void SetColors(Color normal, Color highlighted)
    {
        _normalColor = normal;
        _highlightedColor = highlighted;
    }

    public bool IsDisabled()
    {
        return _disabled;
    }

    protected Color GetNormalColor()
    {
        return _normalColor;
    }

    protected Color GetHighlightColor()
    {
        return _highlightedColor;
    }

    public virtual string GetHelpText()
    {
        StoreHelpText();
        // A suffix that was never set is null, which string concatenation treats as empty.
        return _helpText + _helpTextSuffix;
    }
}
