/*
 * Displays one vote option: a text line, a vote label and a tape sprite, placed at a given
 * position. SetDub and SetPickARiff share one path: they turn the tape overlay on, lazily add a
 * disabled ArabicText beside the plain Text, and pass all three text targets to Utils.SetUiText.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Individual twitch vote card
public class TwitchVoteCard : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _dubText;

    [SerializeField]
    private TMP_Text _voteLabel;

    [SerializeField]
    private Text _plainText;

    [SerializeField]
    private RectTransform _rect;

    [SerializeField]
    private Image _vhsImage;

    [SerializeField]
    private GameObject _tapeOverlayImage;

    private ArabicText _arabicText;

    private void Awake()
    {
        // The plain Text's font comes from ArialFontManager when the card wakes, before any text
        // is set.
        _plainText.font = ArialFontManager.Instance.GetFont();
    }

    public void SetDub(SubmittedDub dub)
    {
        SetTapeOverlayVisibility(true);

        if (_arabicText == null)
        {
            _arabicText = _plainText.gameObject.AddComponent<ArabicText>();
            _arabicText.enabled = false;
        }

        Utils.SetUiText(dub.displayText, _dubText, _plainText, _arabicText);
        // The label is built as lowercase "vote " plus the id, so id 3 shows "vote 3";
        // SetVoteLabel replaces it with any text.
        _voteLabel.text = "vote " + dub.twitchVoteId;
    }

    public void SetPickARiff(PickARiffHelper.PickARiffData data)
    {
        SetTapeOverlayVisibility(true);

        if (_arabicText == null)
        {
            _arabicText = _plainText.gameObject.AddComponent<ArabicText>();
            _arabicText.enabled = false;
        }

        Utils.SetUiText(data.subtitleText, _dubText, _plainText, _arabicText);
        _voteLabel.text = "vote " + data.twitchVoteId;
    }

    public void SetPosition(Vector2 pos)
    {
        _rect.anchoredPosition = pos;
    }

    public void SetVhsSprite(Sprite sprite, bool showTapeOverlay = true)
    {
        _vhsImage.sprite = sprite;
        SetTapeOverlayVisibility(showTapeOverlay);
    }

    public void SetVoteLabel(string label)
    {
        _voteLabel.text = label;
    }

    private void SetTapeOverlayVisibility(bool visible)
    {
        _tapeOverlayImage.SetActive(visible);
    }
}
