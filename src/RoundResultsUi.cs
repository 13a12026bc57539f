/*
 * Runs the round-results screen as a chain of coroutines. DisplayResults resets state and picks
 * the header and card-holder layout. DisplayScores then raises one card per leaderboard entry and
 * reveals each card, featuring it enlarged when the entry has a voice-over clip. It also slides
 * the score notepad and animates the leaderboard, then drops the cards, or on the last round hands
 * off to RoundResultsWinner. Cards, notepad and overlays are shared scene objects that ResetUi
 * returns to a hidden, off-screen state. FadeEverything or ClearResultsEndOfGame fade the screen
 * out afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
///     Script for displaying UI elements for the results bits of the game.
/// </summary>
public class RoundResultsUi : MonoBehaviour
{
    [SerializeField] private AnimationCurve _bounceAnimationCurve;
    [SerializeField] private AnimationCurve _cardEnterAnimationCurve;
    [SerializeField] private AnimationCurve _featuredCardAnimationCurve;
    [SerializeField] private AnimationCurve _overshootAnimationCurve;
    [SerializeField] private AnimationCurve _leaderboardRaiseAnimationCurve;
    [SerializeField] private AnimationCurve _dropCardsAnimationCurve;
    [SerializeField] private GameObject _uiHolder;
    [SerializeField] private TMP_Text _roundResultsHeaderText;
    [SerializeField] private RectTransform _notePad;
    [SerializeField] private RectTransform _cardHolder;
    /// <summary>
    /// Pool of card views reused every round; card i shows entries[i], so there must be at least as
    /// many cards as entries to show them all.
    /// </summary>
    [SerializeField] private RoundResultsCard[] _cards;
    [FormerlySerializedAs("_overlay")][SerializeField] private Image _featureCardOverlay;
    [SerializeField] private RoundResultsBeneathCardOverlays _behindCardsOverlay;
    [SerializeField] private RoundResultsScoreHolder _scoreHolder;
    [SerializeField] private RoundResultsWinner _winner;
    /// <summary>
    /// Filled once in Start; ClearResultsEndOfGame fades these and MoveNotepad sets them back to
    /// full alpha.
    /// </summary>
    private Graphic[] _notePadGraphics;

    private const float CARD_ENTER_TIME = 1f;
    private const float TIME_BETWEEN_CARDS_ENTER = 0.15f;
    private const float CARD_DROP_TIME = 0.4f;
    private const float TIME_BETWEEN_CARDS_DROP = 0.1f;
    private const float FEATURE_CARD_MOVEMENT_TIME = .3f;
    private const float FEATURE_CARD_OVERSHOOT_TIME = .3f;
    private const float FEATURE_CARD_SCALE = 2f;
    private const float FEATURE_CARD_OVERSHOT_SCALE = 2.2f;
    private const float FEATURE_CARD_UNDERSHOOT_SCALE = .8f;
    private const float FEATURE_CARD_OVERLAY_ALPHA = 0.6640625f;
    private const float CARDHOLDER_X_POSITION = -366.8f;
    private const float CARDHOLDER_X_POSITION_CENTERED = 7f;
    private const float NOTEPAD_X_POSITION = 0f;
    private const float NOTEPAD_X_POSITION_OFF_SCREEN = 800f;
    private const float NOTEPAD_MOVEMENT_TIME = 1f;
    private const float BEHIND_CARDS_OVERLAY_FADE_TIME = 1f;
    /// <summary>
    /// Notepad's vertical anchored position captured in Start, so every horizontal slide keeps the
    /// same height.
    /// </summary>
    private float _notepadY;
    /// <summary>
    /// Alphas recorded by FadeEverything so they can be restored after the fade; they stay here
    /// until ResetFadedAlphas runs, which also covers a fade coroutine stopped halfway.
    /// </summary>
    private Dictionary<Graphic, float> _fadedOriginalAlphas = new Dictionary<Graphic, float>();

    public enum FeaturedCardType
    {
        TopEntry,
        NoVotes,
        Normal
    }

    /// <summary>
    /// Captures the notepad graphics and height before ResetUi moves the notepad, so the stored
    /// height is the scene's own layout value.
    /// </summary>
    void Start()
    {
        _notePadGraphics = _notePad.GetComponentsInChildren<Graphic>();
        _notepadY = _notePad.anchoredPosition.y;
        ResetUi();
    }

    /// <summary>
    /// Puts everything back to its hidden start: holder and winner off, cards inactive, both
    /// overlays cleared and the notepad parked off-screen at x = 800.
    /// </summary>
    private void ResetUi()
    {
        _uiHolder.gameObject.SetActive(false);
        _winner.gameObject.SetActive(false);

        HideAllCards();
        _behindCardsOverlay.Reset();
        _featureCardOverlay.SetAlpha(0f);

        _notePad.anchoredPosition = new Vector2(NOTEPAD_X_POSITION_OFF_SCREEN, _notepadY);
    }

    /// <summary>
    /// Leaves the screen hidden whenever this component is disabled, even in the middle of a
    /// sequence.
    /// </summary>
    private void OnDisable()
    {
        ResetUi();
    }

    private void HideAllCards()
    {
        for (int i = 0; i < _cards.Length; i++)
        {
            _cards[i].gameObject.SetActive(false);
        }
    }
    
    public void Hide()
    {
        _uiHolder.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Fades every child Graphic from its current alpha to zero over fadeTime seconds, then hides
    /// the holder and restores the recorded alphas so the next display starts opaque while still
    /// hidden. Mathf.Lerp clamps its factor, so the last frame, where elapsed passes fadeTime,
    /// lands exactly on zero; with fadeTime 0 a single frame runs and sets zero at once.
    /// </summary>
    public IEnumerator FadeEverything(float fadeTime)
    {
        _fadedOriginalAlphas.Clear();
        
        var graphics = gameObject.GetComponentsInChildren<Graphic>();
        for (int i = 0; i < graphics.Length; i++)
        {
            _fadedOriginalAlphas[graphics[i]] = graphics[i].color.a;
        }
        var elapsed = 0f;
        while (elapsed <= fadeTime)
        {
            elapsed += Time.deltaTime;
            for (int i = 0; i < graphics.Length; i++)
            {
                graphics[i].SetAlpha(Mathf.Lerp(_fadedOriginalAlphas[graphics[i]], 0f, elapsed / fadeTime));
            }
            yield return null;
        }
        Hide();
        ResetFadedAlphas();
    }

    /// <summary>
    /// Restores the alphas FadeEverything recorded; a graphic whose alpha can no longer be set is
    /// skipped so the rest are still restored.
    /// </summary>
    private void ResetFadedAlphas()
    {
        foreach (var graphic in _fadedOriginalAlphas.Keys)
        {
            try
            {
                graphic.SetAlpha(_fadedOriginalAlphas[graphic]);
            }
            catch (System.Exception)
            {
                //graphic was likely destroyed. Do nothing
            }
        }

        _fadedOriginalAlphas.Clear();
    }

    /// <summary>
    /// Fades the winner's name, trophy and vignette together with the notepad from 1 to 0, then
    /// hides the holder; these alphas are not restored here but set back up by MoveNotepad and
    /// RoundResultsWinner when the screen is next used.
    /// </summary>
    public IEnumerator ClearResultsEndOfGame(float fadeTime)
    {
        var toFade = _winner.GetEndOfGameFaders();
        var elapsed = 0f;
        while (elapsed <= fadeTime)
        {
            elapsed += Time.deltaTime;
            var alpha = Mathf.Lerp(1f, 0f, elapsed / fadeTime);
            toFade.SetAlpha(alpha);
            _notePadGraphics.SetAlpha(alpha);
            yield return null;
        }
        Hide();
    }

    /// <summary>
    /// Entry point for each round: chooses the final-results layout (card holder centred, winner
    /// voice-over selected) or the per-round one, resets header, winner, cards and overlay, then
    /// runs DisplayScores to its end.
    /// </summary>
    public IEnumerator DisplayResults(List<LeaderboardEntry> entries, int round, bool lastRound)
    {
        Singleton<WtdPostProcessingCamera>.Instance.Reset();
        // Restores alphas left behind if an earlier FadeEverything was stopped before it finished.
        ResetFadedAlphas();
        
        if (lastRound)
        {
            _winner.SelectVoiceOver();
            _cardHolder.SetXPosition(CARDHOLDER_X_POSITION_CENTERED);
        }
        else
        {
            _cardHolder.SetXPosition(CARDHOLDER_X_POSITION);
        }
        _roundResultsHeaderText.text = lastRound ? $"Final Results" : $"Round {round} Results";
        _roundResultsHeaderText.SetAlpha(1f);
        _roundResultsHeaderText.gameObject.SetActive(true);
        _winner.gameObject.SetActive(false);
        HideAllCards();
        _behindCardsOverlay.Reset();
        _uiHolder.SetActive(true);
        yield return StartCoroutine(DisplayScores(entries, lastRound));
    }

    /// <summary>
    /// For a normal round the notepad slides in while cards rise, each card reveals its score
    /// increase, the leaderboard reorders, and after 3 s the music lowers, the notepad slides out
    /// and the cards drop. On the last round the notepad stays off-screen until the winner has been
    /// shown.
    /// </summary>
    private IEnumerator DisplayScores(List<LeaderboardEntry> entries, bool isLastRound)
    {
        Singleton<ResultsMusic>.Instance.Play();
        _notePad.anchoredPosition = new Vector2(NOTEPAD_X_POSITION_OFF_SCREEN, _notepadY);
        _notePad.gameObject.SetActive(true);
        // Normal rounds start the leaderboard from pre-round scores so increases and the reorder
        // can animate later; the final round shows total scores straight away.
        _scoreHolder.UpdateScores(entries.OrderByDescending(x => isLastRound ? x.totalScore : x.preRoundScore).ToList(), !isLastRound);
        if (!isLastRound)
        {
            StartCoroutine(MoveNotepad(NOTEPAD_MOVEMENT_TIME, NOTEPAD_X_POSITION_OFF_SCREEN, NOTEPAD_X_POSITION));
        }
        // RaiseCards returns once the last card has started rising; the following CARD_ENTER_TIME
        // wait lets that raise, which was given the same duration, finish.
        yield return StartCoroutine(RaiseCards(entries));
        yield return Yielders.Get(CARD_ENTER_TIME);
        yield return StartCoroutine(DisplayCards(entries, isLastRound));
        if (!isLastRound)
        {
            yield return Yielders.Get(CARD_ENTER_TIME);
            yield return StartCoroutine(_scoreHolder.ReorderLeaderboard(entries));
            yield return Yielders.Get(3f);
            Singleton<ResultsMusic>.Instance.FadeToVolume(FEATURE_CARD_UNDERSHOOT_SCALE, FEATURE_CARD_MOVEMENT_TIME);
            StartCoroutine(MoveNotepad(NOTEPAD_MOVEMENT_TIME, NOTEPAD_X_POSITION, NOTEPAD_X_POSITION_OFF_SCREEN));
            _behindCardsOverlay.FadeOff(BEHIND_CARDS_OVERLAY_FADE_TIME);
            yield return StartCoroutine(DropCards(entries));
        }
        else
        {
            yield return Yielders.Get(3f);
            yield return StartCoroutine(DropCards(entries));
            Singleton<ResultsMusic>.Instance.Stop(0.7f);
            yield return Yielders.Get(0.5f);
            // The winner is ranked by preRoundScore plus currentRoundScore, ties going to the
            // higher current-round score: A (10+5) beats B (12+3), both totalling 15, because A
            // scored 5 this round. The last entry after this sort is passed as the loser.
            entries = entries.OrderByDescending(x => x.preRoundScore + x.currentRoundScore).ThenByDescending(x => x.currentRoundScore).ToList();
            yield return StartCoroutine(_winner.ShowWinner(entries[0], entries[entries.Count - 1]));
            yield return StartCoroutine(MoveNotepad(NOTEPAD_MOVEMENT_TIME, NOTEPAD_X_POSITION_OFF_SCREEN, NOTEPAD_X_POSITION));
            yield return Yielders.Get(5f);
        }
    }

    /// <summary>
    /// Card layout keyed by the number of entries, from 2 to 6; any other count has no key, so the
    /// indexer throws. Odd counts put the last card in the middle column below the rest, e.g. three
    /// entries place two cards at y = 162.5 and one at -162.5.
    /// </summary>
    private readonly Dictionary<int, Vector2[]> _cardPositions = new Dictionary<int, Vector2[]>()
    {
        { 2, new []{new Vector2(CARD_LEFT_X_POSITION, 0f), new Vector2(CARD_RIGHT_X_POSITION, 0f), } },
        { 3, new []{new Vector2(CARD_LEFT_X_POSITION, CARD_HALF_OFFSET_Y), new Vector2(CARD_RIGHT_X_POSITION, CARD_HALF_OFFSET_Y), new Vector2(CARD_MIDDLE_X_POSITION, -CARD_HALF_OFFSET_Y) } },
        { 4, new []{new Vector2(CARD_LEFT_X_POSITION, CARD_HALF_OFFSET_Y), new Vector2(CARD_RIGHT_X_POSITION, CARD_HALF_OFFSET_Y), new Vector2(CARD_LEFT_X_POSITION, -CARD_HALF_OFFSET_Y), new Vector2(CARD_RIGHT_X_POSITION, -CARD_HALF_OFFSET_Y), } },
        { 5, new []{new Vector2(CARD_LEFT_X_POSITION, CARD_FULL_OFFSET_Y), new Vector2(CARD_RIGHT_X_POSITION, CARD_FULL_OFFSET_Y), new Vector2(CARD_LEFT_X_POSITION, 0), new Vector2(CARD_RIGHT_X_POSITION, 0), new Vector2(CARD_MIDDLE_X_POSITION, -CARD_FULL_OFFSET_Y), } },
        { 6, new []{new Vector2(CARD_LEFT_X_POSITION, CARD_FULL_OFFSET_Y), new Vector2(CARD_RIGHT_X_POSITION, CARD_FULL_OFFSET_Y), new Vector2(CARD_LEFT_X_POSITION, 0), new Vector2(CARD_RIGHT_X_POSITION, 0), new Vector2(CARD_LEFT_X_POSITION, -CARD_FULL_OFFSET_Y), new Vector2(CARD_RIGHT_X_POSITION, -CARD_FULL_OFFSET_Y), } }
    };

    private const float CARD_LEFT_X_POSITION = -286.5f;
    private const float CARD_RIGHT_X_POSITION = 286.5f;
    private const float CARD_MIDDLE_X_POSITION = 0;
    private const float CARD_FULL_OFFSET_Y = 325;
    /// <summary>
    /// Half the row step, 162.5, is used for two-row layouts; three-row layouts step by the full
    /// 325.
    /// </summary>
    private const float CARD_HALF_OFFSET_Y = CARD_FULL_OFFSET_Y / 2f;

    /// <summary>
    /// Fades in the backing overlay, binds card i to cardInfo[i] and moves it to the end of the
    /// card holder at unit scale, hiding cards past the layout's count. Two frames pass before the
    /// raise starts, and each card begins 0.15 s after the previous one.
    /// </summary>
    private IEnumerator RaiseCards(List<LeaderboardEntry> cardInfo)
    {
        _behindCardsOverlay.FadeOn(BEHIND_CARDS_OVERLAY_FADE_TIME);
        _cardHolder.gameObject.SetActive(true);
        var cardPositions = _cardPositions[cardInfo.Count];
        for (int i = 0; i < _cards.Length; i++)
        {
            if(cardPositions.Length <= i)
            {
                _cards[i].gameObject.SetActive(false);
                continue;
            }
            
            _cards[i].Init(cardInfo[i]);
            _cards[i].transform.SetParent(_cardHolder);
            _cards[i].transform.SetAsLastSibling();
            _cards[i].GetRect().localScale = Vector3.one;
        }

        yield return null;
        yield return null;

        for (int i = 0; i < _cards.Length; i++)
        {
            if (cardPositions.Length > i)
            {
                StartCoroutine(_cards[i].RaiseUp(cardPositions[i], CARD_ENTER_TIME, _cardEnterAnimationCurve));
                yield return Yielders.Get(TIME_BETWEEN_CARDS_ENTER);
            }
        }
    }

    /// <summary>
    /// Drops cards in reverse order, last card first, 0.1 s apart, hiding any past the layout's
    /// count; it returns 0.1 s after card 0 starts dropping, before that 0.4 s drop ends.
    /// </summary>
    private IEnumerator DropCards(List<LeaderboardEntry> cardInfo)
    {
        var cardPositions = _cardPositions[cardInfo.Count];
        for (int i = _cards.Length - 1; i >= 0; i--)
        {
            if(cardPositions.Length <= i)
            {
                _cards[i].gameObject.SetActive(false);
                continue;
            }
            
            StartCoroutine(_cards[i].Drop(CARD_DROP_TIME, _dropCardsAnimationCurve));
            yield return Yielders.Get(TIME_BETWEEN_CARDS_DROP);
        }
    }
    
    /// <summary>
    /// Reveals one card per entry in order; the loop index is the card index, matching the pairing
    /// made in RaiseCards. An entry with a non-blank voClip is featured enlarged with its
    /// voice-over, others just bounce. Normal rounds then animate that entry's score increase; the
    /// last round waits CARD_ENTER_TIME instead.
    /// </summary>
    private IEnumerator DisplayCards(List<LeaderboardEntry> entries, bool isLastRound)
    {
        for (int round = 0; round < entries.Count; round++)
        {
            var entry = entries[round];
            LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.DisplayingIndividualRoundScore,
                entry.ToEventDict());
            if (string.IsNullOrWhiteSpace(entry.voClip))
            {
                yield return StartCoroutine(_cards[round].DisplayCardInfo(_bounceAnimationCurve));
            }
            else
            {
                yield return StartCoroutine(FeatureCard(_cards[round], entry.voClip));
            }
            
            if (isLastRound)
            {
                yield return Yielders.Get(CARD_ENTER_TIME);
            }
            else
            {
                yield return StartCoroutine(_scoreHolder.DisplayScoreIncrease(entry));
            }
        }
    }

    /// <summary>
    /// Lifts a card to the overlay's centre at double scale while the overlay fades in, shows its
    /// info with the voice-over, then plays the same motion backwards and returns the card to the
    /// card holder where it started.
    /// </summary>
    private IEnumerator FeatureCard(RoundResultsCard card, string voClipName = null)
    {
        _featureCardOverlay.SetAlpha(0);
        _featureCardOverlay.enabled = true;
        _featureCardOverlay.gameObject.SetActive(true);
        var cardRect = card.GetRect();
        // From here the card's position, scale and rotation are animated as a child of the
        // overlay.
        card.transform.SetParent(_featureCardOverlay.transform);
		
        // Rotation is wrapped into -180..180 so the lerp to 0 takes the short way: 350 becomes -10
        // and turns 10 degrees rather than 350.
        var originalRotation = cardRect.GetRotation();
        if (originalRotation > 180)
            originalRotation -= 360;
        else if (originalRotation < -180)
            originalRotation += 360;
        
        var initialPosition = cardRect.anchoredPosition;
        var initialScale = Vector3.one;
        var featuredScale = new Vector3(FEATURE_CARD_SCALE, FEATURE_CARD_SCALE, FEATURE_CARD_SCALE);
        
        //up
        var elapsed = 0f;
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.Swipe, 1f);
        while (elapsed <= FEATURE_CARD_MOVEMENT_TIME)
        {
            elapsed += Time.deltaTime;
            _featureCardOverlay.SetAlpha(Mathf.Lerp(0, FEATURE_CARD_OVERLAY_ALPHA, elapsed / FEATURE_CARD_MOVEMENT_TIME));
            cardRect.anchoredPosition = Extensions.Lerp(_featuredCardAnimationCurve, initialPosition, Vector2.zero, elapsed / FEATURE_CARD_MOVEMENT_TIME);
            cardRect.SetRotation(Mathf.Lerp(originalRotation, 0, elapsed / FEATURE_CARD_MOVEMENT_TIME));
            cardRect.localScale = Vector3.Lerp(initialScale, featuredScale, elapsed / FEATURE_CARD_MOVEMENT_TIME);
            yield return null;
        }
        // Sets the exact end pose after the loop, whatever factor the final frame used.
        cardRect.SetRotation(0);
        cardRect.anchoredPosition = Vector2.zero;
        cardRect.localScale = featuredScale;

		yield return Yielders.Get(CARD_DROP_TIME);
        yield return card.DisplayCardInfo(_bounceAnimationCurve, voClipName);
        yield return Yielders.Get(CARD_DROP_TIME);
        
        //down
        elapsed = FEATURE_CARD_MOVEMENT_TIME;
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.Swipe, 1f);
        while (elapsed >= 0f)
        {
            elapsed -= Time.deltaTime;
            _featureCardOverlay.SetAlpha(Mathf.Lerp(0, FEATURE_CARD_OVERLAY_ALPHA, elapsed / FEATURE_CARD_MOVEMENT_TIME));
            cardRect.anchoredPosition = Extensions.Lerp(_featuredCardAnimationCurve, initialPosition, Vector2.zero, elapsed / FEATURE_CARD_MOVEMENT_TIME);
            cardRect.localScale = Vector3.Lerp(initialScale, featuredScale, elapsed / FEATURE_CARD_MOVEMENT_TIME);
            cardRect.SetRotation(Mathf.Lerp(originalRotation, 0, elapsed / FEATURE_CARD_MOVEMENT_TIME));
            yield return null;
        }
        // Restores the stored pose and reparents to _cardHolder, where RaiseCards placed the card.
        cardRect.SetRotation(originalRotation);
        cardRect.anchoredPosition = initialPosition;
        cardRect.localScale = Vector3.one;
        card.transform.SetParent(_cardHolder);
    }

    /// <summary>
    /// Slides the notepad horizontally from start to end at the stored height along the shared
    /// quick-to-slow curve; alpha is forced to 1 first because ClearResultsEndOfGame may have faded
    /// it out.
    /// </summary>
    private IEnumerator MoveNotepad(float time, float start, float end)
    {
        _notePadGraphics.SetAlpha(1f);
        var elapsed = 0f;
        var begin = new Vector2(start, _notepadY);
        var target = new Vector2(end, _notepadY);
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            _notePad.anchoredPosition =
                Extensions.Lerp(AnimationCurveLibrary.Instance.quickToSlow, begin, target, elapsed / time);
            yield return null;
        }
    }

    /// <summary>
    /// Shows the leaderboard ordered by pre-round score and slides it up from (0, 0) while fading
    /// it in over 0.3 s. The target height is 70, plus 25 for each entry beyond two once there are
    /// more than three: 3 entries give 70, 4 give 120, 5 give 145.
    /// </summary>
    private IEnumerator DisplayLeaderboard(List<LeaderboardEntry> entries)
    {
       entries = entries.OrderByDescending(x => x.preRoundScore).ToList();

        _scoreHolder.UpdateScores(entries, true);
        var scoreRect = _scoreHolder.GetComponent<RectTransform>();
        var yPos = 70f;
        if (entries.Count > 3)
        {
            yPos += (entries.Count - 2) * 25;
        }

        var start = Vector2.zero;
        var end = new Vector2(start.x, yPos);
        var elapsed = 0f;
        var time = FEATURE_CARD_MOVEMENT_TIME;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            _scoreHolder.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / time));
            scoreRect.anchoredPosition =
                Extensions.Lerp(_leaderboardRaiseAnimationCurve, start, end, elapsed / time);
            yield return null;
        }
    }
}
