/*
 * Lays out up to six vote cards and fades the whole panel in and out. Each Setup method fills the
 * first N cards, hides the rest, and places them from the layout table keyed by N. Show and
 * FadeAway drive one Fade coroutine over every TMP_Text and Image collected at Awake. The panel
 * starts hidden and is hidden again on disable or when a fade reaches zero, which also blanks the
 * countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// handles fading, timer display and setting up all vote cards.
public class TwitchVoteUi : MonoBehaviour
{
    /// <summary>
    /// Cards sit 523 units apart, and two-wide rows use half that, so their centres are at -261.5
    /// and 261.5.
    /// </summary>
    private const float CARD_HORIZONTAL_OFFSET = 523f;
    private const float CARD_TOP_ROW = 275f;
    private const float CARD_BOTTOM_ROW = -37.26f;
    private const float CARD_SINGLE_ROW = 145f;

    [SerializeField]
    private GameObject _ui;

    [SerializeField]
    private TMP_Text _countdown;

    [SerializeField]
    private TwitchVoteCard[] _cards;

    [SerializeField]
    private Sprite[] _vhsSprites;

    private List<Graphic> _graphics;
    private bool _isVisible;

    /// <summary>
    /// Keyed by card count, with one position per card in index order. One or two cards share a
    /// single row, three put two above one centred, four form a 2×2 grid, five place three above
    /// two, and six place three above three. Counts outside 1 to 6 have no entry.
    /// </summary>
    private Dictionary<int, Vector2[]> _cardPositions = new Dictionary<int, Vector2[]>
    {
        { 1, new Vector2[]
         {
             new Vector2(0f, CARD_SINGLE_ROW),
         } },
        { 2, new Vector2[]
         {
             new Vector2(-CARD_HORIZONTAL_OFFSET/2, CARD_SINGLE_ROW),
             new Vector2(CARD_HORIZONTAL_OFFSET/2, CARD_SINGLE_ROW),
         } },
        { 3, new Vector2[]
         {
             new Vector2(-CARD_HORIZONTAL_OFFSET/2, CARD_TOP_ROW),
             new Vector2(CARD_HORIZONTAL_OFFSET/2, CARD_TOP_ROW),
             new Vector2(0f, CARD_BOTTOM_ROW),
         } },
        { 4, new Vector2[]
         {
             new Vector2(-CARD_HORIZONTAL_OFFSET/2, CARD_TOP_ROW),
             new Vector2(CARD_HORIZONTAL_OFFSET/2, CARD_TOP_ROW),
             new Vector2(-CARD_HORIZONTAL_OFFSET/2, CARD_BOTTOM_ROW),
             new Vector2(CARD_HORIZONTAL_OFFSET/2, CARD_BOTTOM_ROW),
         } },
        { 5, new Vector2[]
         {
             new Vector2(-CARD_HORIZONTAL_OFFSET, CARD_TOP_ROW),
             new Vector2(0, CARD_TOP_ROW),
             new Vector2(CARD_HORIZONTAL_OFFSET, CARD_TOP_ROW),
             new Vector2(-CARD_HORIZONTAL_OFFSET/2, CARD_BOTTOM_ROW),
             new Vector2(CARD_HORIZONTAL_OFFSET/2, CARD_BOTTOM_ROW),
         } },
        { 6, new Vector2[]
         {
             new Vector2(-CARD_HORIZONTAL_OFFSET, CARD_TOP_ROW),
             new Vector2(0f, CARD_TOP_ROW),
             new Vector2(CARD_HORIZONTAL_OFFSET, CARD_TOP_ROW),
             new Vector2(-CARD_HORIZONTAL_OFFSET, CARD_BOTTOM_ROW),
             new Vector2(0f, CARD_BOTTOM_ROW),
             new Vector2(CARD_HORIZONTAL_OFFSET, CARD_BOTTOM_ROW),
         } },
    };

    private void Awake()
    {
        StoreAlphaChangingGraphics();
        Hide();
    }

    private void OnDisable()
    {
        Hide();
    }

    private void StoreAlphaChangingGraphics()
    {
        _graphics = new List<Graphic>(gameObject.GetComponentsInChildren<TMP_Text>(true));
        _graphics.AddRange(gameObject.GetComponentsInChildren<Image>(true));
    }

    public void Show(float fadeTime, float delay)
    {
        _isVisible = true;
        StopAllCoroutines();
        StartCoroutine(Fade(0f, 1f, fadeTime, delay));
    }

    public void FadeAway(float fadeTime = 0.3f)
    {
        _isVisible = false;
        StartCoroutine(Fade(1f, 0f, fadeTime));
    }

    private IEnumerator Fade(float start, float end, float time, float initialDelay = 0f)
    {
        if (initialDelay > 0f)
        {
            yield return Yielders.Get(initialDelay);
        }

        // The start alpha is applied before the panel is activated, so a fade-in never shows a
        // frame at full opacity.
        _graphics.SetAlpha(start);
        if (Mathf.Approximately(start, 0f))
        {
            _ui.SetActive(true);
        }

        float elapsed = 0f;
        // Lerp clamps elapsed / time, so the overshooting last frame lands exactly on the end
        // alpha. A zero time gives one step straight to it.
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;

            _graphics.SetAlpha(Mathf.Lerp(start, end, elapsed / time));
            yield return null;
        }

        if (Mathf.Approximately(end, 0f))
        {
            Hide();
        }
    }

    public bool IsVisible()
    {
        // During a fade-out _isVisible is already false while the panel is still active, so this
        // reports hidden as soon as FadeAway is called.
        return _ui.gameObject.activeInHierarchy && _isVisible;
    }

    public void Hide()
    {
        _ui.gameObject.SetActive(false);
        UpdateCountdown("");
    }

    public void UpdateCountdown(string text = "")
    {
        _countdown.text = text;
    }

    public void Setup(List<SubmittedDub> dubs)
    {
        List<Sprite> shuffledSprites = new List<Sprite>(_vhsSprites);
        shuffledSprites.Shuffle();

        // dubs.Count must be 1 to 6 whenever any card is used, because the position lookup has no
        // other keys. With zero dubs every card is simply hidden.
        for (int i = 0; i < _cards.Length; i++)
        {
            if (i >= dubs.Count)
            {
                _cards[i].gameObject.SetActive(false);
                continue;
            }

            // When there are fewer sprites than cards, the extra cards keep whatever sprite they
            // had before.
            if (shuffledSprites.Count > i)
            {
                _cards[i].SetVhsSprite(shuffledSprites[i]);
            }

            _cards[i].SetDub(dubs[i]);
            _cards[i].SetPosition(_cardPositions[dubs.Count][i]);
            _cards[i].gameObject.SetActive(true);
        }
    }

    public void SetupClipSelectionDisplay(List<string> clips)
    {
        for (int i = 0; i < _cards.Length; i++)
        {
            if (i >= clips.Count)
            {
                _cards[i].gameObject.SetActive(false);
                continue;
            }

            _cards[i].SetVhsSprite(VideoClipThumbnailHelper.Instance.GetSpriteForClip(clips[i]), showTapeOverlay: false);
            // Clip cards are numbered from 1 with a capital "Vote", have no tape overlay, and take
            // their sprite from the clip's thumbnail instead of the shuffled set.
            _cards[i].SetVoteLabel("Vote " + (i + 1));
            _cards[i].SetPosition(_cardPositions[clips.Count][i]);
            _cards[i].gameObject.SetActive(true);
        }
    }
    
    public void SetupPickARiff(List<PickARiffHelper.PickARiffData> data)
    {
        List<Sprite> shuffledSprites = new List<Sprite>(_vhsSprites);
        shuffledSprites.Shuffle();

        for (int i = 0; i < _cards.Length; i++)
        {
            if (i >= data.Count)
            {
                _cards[i].gameObject.SetActive(false);
                continue;
            }

            if (shuffledSprites.Count > i)
            {
                _cards[i].SetVhsSprite(shuffledSprites[i]);
            }

            _cards[i].SetPickARiff(data[i]);
            _cards[i].SetPosition(_cardPositions[data.Count][i]);
            _cards[i].gameObject.SetActive(true);
        }
    }
}
