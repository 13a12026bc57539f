// Stand-in for TextMesh Pro (TMPro): TMP_Text/TextMeshProUGUI/TextMeshPro hold their text and style and
// lay it out with the UI stand-in's plain metrics (bounds, preferred size, auto-size, character count);
// TMP_FontAsset knows which characters it has; TMP_InputField edits text with validation, limits and events.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight, Justified, Midline, Baseline }

    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public class TMP_FontAsset : ScriptableObject
    {
        // Stand-in's own: the characters the atlas holds; a new asset holds Basic Latin and Latin-1/Latin
        // Extended-A (U+0020-U+007E, U+00A0-U+017F). Add others with AddCharacters.
        [SerializeField] private List<uint> m_Characters;
        [NonSerialized] private HashSet<uint> _set;

        private HashSet<uint> Set
        {
            get
            {
                if (_set != null) return _set;
                if (m_Characters == null)
                {
                    m_Characters = new List<uint>();
                    for (uint c = 0x20; c <= 0x7E; c++) m_Characters.Add(c);
                    for (uint c = 0xA0; c <= 0x17F; c++) m_Characters.Add(c);
                }
                return _set = new HashSet<uint>(m_Characters);
            }
        }

        public void AddCharacters(string characters)
        {
            foreach (char c in characters ?? "") if (Set.Add(c)) m_Characters.Add(c);
        }

        // Line breaks and tabs need no glyph.
        public bool HasCharacter(char character) => character == '\n' || character == '\r' || character == '\t' || Set.Contains(character);

        public bool HasCharacters(string text)
        {
            if (text == null) return false;
            foreach (char c in text) if (!HasCharacter(c)) return false;
            return true;
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected float m_fontSizeMin = 18f;
        [SerializeField] protected float m_fontSizeMax = 72f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected bool m_isRightToLeft;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [SerializeField] protected Vector4 m_margin;

        private bool _dirty = true;
        private float _shownSize;
        private Vector2 _size;
        private int _characterCount;

        public virtual string text { get => m_text; set { m_text = value ?? ""; _dirty = true; } }
        public void SetText(string sourceText) => text = sourceText;
        // As with TMP's settings, a text made without a font gets the default font asset.
        static TMP_FontAsset s_DefaultFont;
        public TMP_FontAsset font { get => m_fontAsset ??= s_DefaultFont ??= ScriptableObject.CreateInstance<TMP_FontAsset>(); set { m_fontAsset = value; _dirty = true; } }
        public float fontSize { get { Layout(); return _shownSize; } set { m_fontSize = value; _dirty = true; } }
        public float fontSizeMin { get => m_fontSizeMin; set { m_fontSizeMin = value; _dirty = true; } }
        public float fontSizeMax { get => m_fontSizeMax; set { m_fontSizeMax = value; _dirty = true; } }
        public bool enableAutoSizing { get => m_enableAutoSizing; set { m_enableAutoSizing = value; _dirty = true; } }
        public FontStyles fontStyle { get => m_fontStyle; set { m_fontStyle = value; _dirty = true; } }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public bool richText { get => m_isRichText; set { m_isRichText = value; _dirty = true; } }
        public bool enableWordWrapping { get => m_enableWordWrapping; set { m_enableWordWrapping = value; _dirty = true; } }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
        public bool isRightToLeftText { get => m_isRightToLeft; set => m_isRightToLeft = value; }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
        public Vector4 margin { get => m_margin; set { m_margin = value; _dirty = true; } }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }

        public int characterCount { get { Layout(); return _characterCount; } }
        /// <summary>
        /// These bounds are always centred on the local origin. TMP centres them on the text as it
        /// is placed by the alignment and pivot.
        /// </summary>
        public Bounds textBounds { get { Layout(); return new Bounds(Vector3.zero, new Vector3(_size.x, _size.y, 0f)); } }
        public Bounds bounds => textBounds;
        public float preferredWidth => GetPreferredValues(m_text).x;
        public float preferredHeight => GetPreferredValues(m_text).y;

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { _dirty = true; Layout(); }

        public Vector2 GetPreferredValues() => GetPreferredValues(m_text);
        // Width on unwrapped lines, height wrapped to the rect.
        public Vector2 GetPreferredValues(string source) =>
            new Vector2(TextLayout.Size(Shown(source), m_fontSize, 0f).x, TextLayout.Size(Shown(source), m_fontSize, WrapWidth).y);

        private string Shown(string source)
        {
            string s = m_isRichText ? TextLayout.StripRichText(source) : source ?? "";
            // Small caps are measured as full-size capitals. TMP draws lowercase letters as
            // smaller capitals, so its text comes out narrower.
            if ((m_fontStyle & FontStyles.UpperCase) != 0 || (m_fontStyle & FontStyles.SmallCaps) != 0) s = s.ToUpperInvariant();
            else if ((m_fontStyle & FontStyles.LowerCase) != 0) s = s.ToLowerInvariant();
            return s;
        }

        private float WrapWidth => m_enableWordWrapping && rectTransform != null ? Math.Max(0f, rectTransform.rect.width - m_margin.x - m_margin.z) : 0f;

        // The layout a mesh update makes: the size shown (auto-sizing steps down from the max size until the
        // text fits the rect), the visible characters and the text's extent.
        private void Layout()
        {
            if (!_dirty) return;
            _dirty = false;
            string shown = Shown(m_text);
            _characterCount = shown.Length;
            _shownSize = m_fontSize;
            if (m_enableAutoSizing && rectTransform != null)
            {
                Rect r = rectTransform.rect;
                float h = r.height - m_margin.y - m_margin.w;
                // The size drops one whole point per step. With a max of 72 and a min of 18, the
                // size found is 72, 71 and so on down to 18. TMP can settle on fractional sizes.
                for (_shownSize = m_fontSizeMax; _shownSize > m_fontSizeMin; _shownSize -= 1f)
                {
                    Vector2 fit = TextLayout.Size(shown, _shownSize, WrapWidth);
                    if (fit.y <= h && (m_enableWordWrapping || fit.x <= r.width)) break;
                }
                _shownSize = Math.Max(_shownSize, m_fontSizeMin);
            }
            _size = TextLayout.Size(shown, _shownSize, WrapWidth);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler, IUpdateSelectedHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected string m_Text = "";
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected ContentType m_ContentType = ContentType.Standard;
        [SerializeField] protected LineType m_LineType = LineType.SingleLine;
        [SerializeField] protected bool m_ReadOnly;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        private int m_CaretPosition;
        [NonSerialized] private bool m_AllowInput, m_ShouldActivateNextUpdate;

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
        public OnValidateInput onValidateInput { get; set; }

        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); } }
        /// <summary>
        /// Only the label changes here. In TMP, setting a content type other than Standard or
        /// Autocorrected also enforces its settings, such as forcing a single line.
        /// </summary>
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; UpdateLabel(); } }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }
        public bool isFocused => m_AllowInput;
        public int caretPosition { get => m_CaretPosition; set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        /// <summary>
        /// Text set this way is only cut to the character limit; the content type does not validate
        /// it. TMP's input field checks each character of set text against the validation and
        /// strips line breaks from a single-line field.
        /// </summary>
        private void SetText(string value, bool sendCallback)
        {
            value ??= "";
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (value == m_Text) { UpdateLabel(); return; }
            m_Text = value;
            m_CaretPosition = Math.Min(m_CaretPosition, m_Text.Length);
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_ContentType == ContentType.Password ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        // As Unity: the field takes the focus at its next LateUpdate, so the keys of this frame (the Enter that submitted
        // it) don't reach it.
        public void ActivateInputField()
        {
            if (m_AllowInput || !IsActive() || !IsInteractable()) return;
            m_ShouldActivateNextUpdate = true;
        }

        /// <summary>
        /// Focusing puts the caret at the end with nothing selected. By default, TMP selects all
        /// the text on focus (onFocusSelectAll), so the first keystroke replaces it.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (!m_ShouldActivateNextUpdate) return;
            m_ShouldActivateNextUpdate = false;
            if (!IsInteractable()) return;
            m_AllowInput = true;
            m_CaretPosition = m_Text.Length;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            m_ShouldActivateNextUpdate = false;
            if (!m_AllowInput) return;
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        // Stand-in's own: keystrokes typed while the field is focused. '\b' deletes before the caret; a line
        // break submits a single-line (or multi-line-submit) field, otherwise it is a character. Each character
        // passes the content type, onValidateInput ('\0' refuses it) and the character limit.
        public void TypeText(string input)
        {
            if (!m_AllowInput || m_ReadOnly || input == null) return;
            foreach (char typed in input)
            {
                if (typed == '\b')
                {
                    if (m_CaretPosition > 0) { int at = --m_CaretPosition; SetText(m_Text.Remove(at, 1), true); }
                    continue;
                }
                if ((typed == '\n' || typed == '\r') && m_LineType != LineType.MultiLineNewline)
                {
                    DeactivateInputField();
                    m_OnSubmit.Invoke(m_Text);
                    return;
                }
                if (typed == '\t' && m_LineType != LineType.MultiLineNewline) continue;   // a single line takes no tab
                if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit) continue;
                char c = Validate(m_Text, m_CaretPosition, typed);
                if (onValidateInput != null && c != '\0') c = onValidateInput(m_Text, m_CaretPosition, c);
                if (c == '\0') continue;
                int pos = m_CaretPosition++;
                SetText(m_Text.Insert(pos, c.ToString()), true);
            }
        }

        private char Validate(string s, int pos, char c)
        {
            switch (m_ContentType)
            {
                case ContentType.IntegerNumber:
                    return char.IsDigit(c) || (c == '-' && pos == 0 && !s.Contains("-")) ? c : '\0';
                case ContentType.DecimalNumber:
                    return char.IsDigit(c) || (c == '-' && pos == 0 && !s.Contains("-")) || (c == '.' && !s.Contains(".")) ? c : '\0';
                case ContentType.Pin:
                    return char.IsDigit(c) ? c : '\0';
                case ContentType.Alphanumeric:
                    return char.IsLetterOrDigit(c) ? c : '\0';
                // Letters keep the case they were typed in. TMP's Name validation capitalises the
                // first letter of each word and lowercases the rest.
                case ContentType.Name:
                    return char.IsLetter(c) || c == ' ' || c == '\'' || c == '-' ? c : '\0';
                case ContentType.EmailAddress:
                    return char.IsLetterOrDigit(c) || "@.-_+!#$%&'*/=?^`{|}~".IndexOf(c) >= 0 ? c : '\0';
                default:
                    return char.IsControl(c) && c != '\n' && c != '\t' ? '\0' : c;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            m_AllowInput = m_ShouldActivateNextUpdate = false;
            base.OnDisable();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(m_Text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!m_AllowInput) ActivateInputField();
        }

        // Selected and focused: this frame's typed characters (Input.inputString) are its keystrokes.
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (m_AllowInput) TypeText(Input.inputString);
        }
    }
}
