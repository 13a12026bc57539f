/*
 * Shows one player's round result as a card. Init fills the name, riff text, score and VHS sprite,
 * then hides the card. RaiseUp slides it in from one 1080-unit screen below, and DisplayCardInfo
 * scales in the name, the voter names, then the score with an optional voice-over. Drop slides it
 * back down and deactivates it. SetupNames and DisplayNames share _namesToShow, which picks a
 * layout from _namePositions, and DisplayCardInfo reads the entry stored by Init, so Init must run
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoundResultsCard : MonoBehaviour
{
    private const float RIFF_TEXT_HEIGHT = 120;
    private const float RIFF_TEXT_HEIGHT_RIFF_FOR_ME = 93;
    
    [SerializeField] private TMP_Text _dubText;
    [SerializeField] private TMP_Text _nameText;
    [SerializeField] private TMP_Text _scoreText;
    [SerializeField] private RectTransform _rect;
    [SerializeField] private RoundResultsCardName[] _names;
    [SerializeField] private GameObject _riffForMeDisplay;
    [SerializeField] private RectTransform _dubTextRect;
    [SerializeField] private Image _vhsImage;
    [SerializeField] private Sprite[] _vhsSprites;
    [SerializeField] private Text _plainText;
    [SerializeField] private ArabicText _arabicText;

    private int _namesToShow;

    private const float NAME_FULL_OFFSET = 146;
    private const float NAME_HALF_OFFSET = NAME_FULL_OFFSET / 2;
    private const float NAME_SECOND_ROW = -31;
    /// <summary>
    /// Layouts are keyed by voter count, and only counts 1 to 6 have entries. Up to four voters sit
    /// two per row at half offset. Five and six put three on the top row at full offset, with the
    /// second row at y -31; for three voters, the third is centred on that row.
    /// </summary>
    private readonly Dictionary<int, Vector2[]> _namePositions = new Dictionary<int, Vector2[]>
    {
        {1, new[] {new Vector2(0, 0)}},
        {2, new[] {new Vector2(-NAME_HALF_OFFSET, 0), new Vector2(NAME_HALF_OFFSET, 0)}},
        {3, new[] {new Vector2(-NAME_HALF_OFFSET, 0), new Vector2(NAME_HALF_OFFSET, 0), new Vector2(0, NAME_SECOND_ROW)}},
        {4, new[] {new Vector2(-NAME_HALF_OFFSET, 0), new Vector2(NAME_HALF_OFFSET, 0), new Vector2(-NAME_HALF_OFFSET, NAME_SECOND_ROW), new Vector2(NAME_HALF_OFFSET, NAME_SECOND_ROW)}},
        {5, new[] {new Vector2(-NAME_FULL_OFFSET, 0), new Vector2(0, 0), new Vector2(NAME_FULL_OFFSET, 0), new Vector2(-NAME_HALF_OFFSET, NAME_SECOND_ROW), new Vector2(NAME_HALF_OFFSET, NAME_SECOND_ROW)}},
        {6, new[] {new Vector2(-NAME_FULL_OFFSET, 0), new Vector2(0, 0), new Vector2(NAME_FULL_OFFSET, 0), new Vector2(-NAME_FULL_OFFSET, NAME_SECOND_ROW), new Vector2(0, NAME_SECOND_ROW), new Vector2(NAME_FULL_OFFSET, NAME_SECOND_ROW)}}
    };

    private LeaderboardEntry _entry;

    private void Awake()
    {
        _arabicText.enabled = false;
    }

    public void Init(LeaderboardEntry cardInfo)
    {
        _entry = cardInfo;
        gameObject.SetActive(false);
        _nameText.text = cardInfo.player.name;
        // A null or whitespace-only dub shows the fallback text instead.
        Utils.SetUiText(cardInfo.dub != null && !string.IsNullOrWhiteSpace(cardInfo.dub) ? cardInfo.dub : "No Riff Submitted", _dubText, _plainText, _arabicText);
        // A score of zero or less leaves the score text blank, and DisplayCardInfo then skips
        // scaling it in.
        if (cardInfo.currentRoundScore > 0)
        {
            _scoreText.text = $"+{Utils.FormatScore(cardInfo.currentRoundScore)}";
        }
        else
        {
            _scoreText.text = "";
        }
        _riffForMeDisplay.SetActive(cardInfo.isRiffForMe);
        _dubTextRect.SetHeight(cardInfo.isRiffForMe ? RIFF_TEXT_HEIGHT_RIFF_FOR_ME : RIFF_TEXT_HEIGHT);
        // Name and score start hidden; ScaleUpText enables each one as it animates it.
        _scoreText.enabled = false;
        _nameText.enabled = false;

        int index = cardInfo.vhsIndex;
        // An out-of-range vhsIndex, such as -1 or the sprite count itself, falls back to a random
        // sprite.
        if (index < 0 || index >= _vhsSprites.Length) index = Random.Range(0, _vhsSprites.Length);
        _vhsImage.sprite = _vhsSprites[index];

        SetupNames(cardInfo.votes);
    }

    public LeaderboardEntry GetLeaderboardEntry()
    {
        return _entry;
    }

    public RectTransform GetRect()
    {
        return _rect;
    }
    
    public IEnumerator RaiseUp(Vector2 targetPosition, float time, AnimationCurve curve)
    {
        // Hides every voter badge during the slide-in; each badge's Display reactivates it later.
        for (var index = 0; index < _names.Length; index++)
        {
            _names[index].gameObject.SetActive(false);
        }

        var startPosition = targetPosition - new Vector2(0, 1080);
        _rect.anchoredPosition = startPosition;
        gameObject.SetActive(true);

        var playedSwipeSfx = false;

        //Snap horizontal overflow then unsnap a frame later to have the text sit offscreen while its busy fake-dropping
        if (!string.IsNullOrWhiteSpace(_plainText.text))
        {
            _plainText.horizontalOverflow = HorizontalWrapMode.Overflow;
            yield return null;
            _plainText.horizontalOverflow = HorizontalWrapMode.Wrap;
        }

        float elapsed = 0;
        while (elapsed <= time)
        {
            elapsed += UnityEngine.Time.deltaTime;
            _rect.anchoredPosition = curve.Lerp(startPosition, targetPosition, elapsed / time);

            // The swipe sound plays once, on the first frame the card rises above y -500.
            if (!playedSwipeSfx && _rect.anchoredPosition.y > -500)
            {
                playedSwipeSfx = true;
                AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.Swipe);
            }
            
            yield return null;
        }
    }
    
    public IEnumerator Drop(float time, AnimationCurve curve)
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.Swipe);
        
        var startPosition = _rect.anchoredPosition;
        // Mirrors RaiseUp by moving exactly one screen height down from wherever the card
        // currently sits.
        var targetPosition = startPosition - new Vector2(0, 1080);

        float elapsed = 0;
        while (elapsed <= time)
        {
            elapsed += UnityEngine.Time.deltaTime;
            _rect.anchoredPosition = curve.Lerp(startPosition, targetPosition, elapsed / time);
            yield return null;
        }
        
        gameObject.SetActive(false);
    }
    
    public IEnumerator DisplayCardInfo(AnimationCurve curve, string voClipName = null)
    {
        // The clip is fetched up front, and its null check decides whether the sequence waits on a
        // voice-over in either branch.
        AudioClip vo = AudioManager.Instance.GetVoiceOverAudioClip(voClipName);
        
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.ResultsBubble);
        yield return StartCoroutine(ScaleUpText(_nameText, curve)); //Play their player name

        yield return StartCoroutine(DisplayNames(curve)); //Play their uptakers
        
        if (_entry.currentRoundScore > 0)
        {
            yield return Yielders.Get(0.1f);
            
            if (vo != null)
            {
                yield return StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(vo));
            }
            
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.ResultsBubble);
            yield return StartCoroutine(ScaleUpText(_scoreText, curve)); //Play their score increase vfx/sfx text
        }
        else if (vo != null)
        {
            yield return StartCoroutine(AudioManager.Instance.PlayAudioClipAndWait(vo));
        }

        // Achievements unlock only after the whole reveal sequence has finished.
        for (int i = 0; i < _entry.unlockedAchievements.Count; i++)
        {
            AchievementManager.UnlockAchievement((_entry.unlockedAchievements[i]));
        }
    }

    private IEnumerator ScaleUpText(TMP_Text text, AnimationCurve curve)
    {
        var rect = text.GetComponent<RectTransform>();
        rect.localScale = Vector3.zero;
        text.enabled = true;
        
        float elapsed = 0;
        float total = 0.5f;
        while(elapsed <= total)
        {
            elapsed += UnityEngine.Time.deltaTime;
            rect.localScale = curve.Lerp(Vector2.zero, Vector2.one, elapsed / total);
            yield return null;
        }
    }

    public void SetupNames(List<PlayerVoteInfo> players)
    {
        // A null list counts as zero voters.
        _namesToShow = players?.Count ?? 0;
        // Sorting by voteRank makes slot order follow rank; entries beyond the number of name
        // slots are never shown.
        players = players?.OrderBy(v => v.voteRank).ToList();
        for (int i = 0; i < _names.Length; i++)
        {
            // Slots beyond the voter count are cleared and hidden, so a reused card shows no
            // leftover names.
            if (i >= _namesToShow)
            {
                _names[i].Clear();
                _names[i].gameObject.SetActive(false);
            }
            else
            {
                _names[i].SetupPlayerName(players[i]);
            }
        }
    }

    public IEnumerator DisplayNames(AnimationCurve curve, float betweenWaitTime = 0.15f)
    {
        if(_namesToShow <= 0) yield break;
        
        for(var x = 0; x < _names.Length ; x++)
        {
            if(x >= _namesToShow) break;

            // The layout is looked up by the total voter count, so slot x lands at that layout's
            // x-th position.
            var pos = _namePositions[_namesToShow][x];
            
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.ResultsNameAppear);
            
            // Each 0.6 s scale-in starts without being awaited, so with the default 0.15 s gap
            // several badges animate at once.
            StartCoroutine(_names[x].Display(pos, 0.6f, curve));
            yield return Yielders.Get(betweenWaitTime);
        }
    }
}
