/*
 * Shows one subtitle line over a backing overlay sized to fit it. SetText colours and fills the
 * text components, then copies the TMP text into a hidden sizing copy. For blank text it hides the
 * overlay; otherwise it resizes the overlay now and again a frame later. UpdateTextWidth changes
 * the wrap width of all three text rects and resizes at once.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VideoPlaybackSubtitles : Singleton<VideoPlaybackSubtitles>
{
    [SerializeField]
    private TMP_Text _text;

    [SerializeField]
    private TMP_Text _sizingText;

    [SerializeField]
    private RectTransform _textRect;
    
    [SerializeField]
    private RectTransform _sizingTextRect;

    [SerializeField]
    private RectTransform _overlayRect;

    [SerializeField]
    private Text _plainText;  // Used for languages that need special rendering
    ArabicText _arabicText=null;
    
    [SerializeField]
    private RectTransform _plainTextRect;

    private Color _dubTextColor = Color.white;

    private Coroutine _resizeRoutine;

    private void Awake()
    {
        SetText("");

        _plainText.font = ArialFontManager.Instance.GetFont();

        ColorUtility.TryParseHtmlString("#F37321", out _dubTextColor);
    }

    public void SetText(string text, bool isDubText = false)
    {
        // Set font for special languages
        if(_arabicText == null) {
            // Added once, disabled, on the first SetText, so the SetText("") call in Awake creates
            // it.
            _arabicText = _plainText.gameObject.AddComponent<ArabicText>();
            _arabicText.enabled = false;
        }
        _text.color = isDubText ? _dubTextColor : Color.white;
        _plainText.color = isDubText ? _dubTextColor : Color.white;
        Utils.SetUiText(text, _text, _plainText, _arabicText);
        
        _sizingText.text = _text.text;

        // Stopping the previous routine keeps an older text's second resize from running after a
        // newer one.
        if (_resizeRoutine != null)
            StopCoroutine(_resizeRoutine);
        _resizeRoutine = null;

        if (string.IsNullOrWhiteSpace(text))
        {
            _overlayRect.gameObject.SetActive(false);
        }
        else
        {
            _resizeRoutine = StartCoroutine(ResizeOverlayRoutine());
        }
    }

    /// <summary>
    /// For some reason the overlay doesn't always resize properly.  Call it twice.
    /// </summary>
    private IEnumerator ResizeOverlayRoutine()
    {
        ResizeOverlay();

        yield return null;

        ResizeOverlay(); 
    }
    
    private void ResizeOverlay()
    {
        Vector2 size;
        // An empty plain Text means the TMP text holds the line, so the sizing copy is measured
        // after forcing its mesh.
        if (string.IsNullOrWhiteSpace(_plainText.text))
        {
            _sizingText.ForceMeshUpdate();
            size = _sizingText.bounds.size;
        }
        else
        {
            size = new Vector2(_plainText.preferredWidth, _plainText.preferredHeight);
        }

        // Padding plus a minimum height: a 300x30 text gives 340x50, which is raised to 340x60.
        size = size + new Vector2(40f, 20f);

        if (size.y < 60f)
            size.y = 60f;

        _overlayRect.sizeDelta = size;

        _overlayRect.gameObject.SetActive(true);
    }

    public void UpdateTextWidth(float width)
    {
        // The height is kept and only the width changes.
        var size = _textRect.sizeDelta;
        size.x = width;
        _textRect.sizeDelta = size;
        _sizingTextRect.sizeDelta = size;
        _plainTextRect.sizeDelta = size;
        ResizeOverlay();
    }
}
