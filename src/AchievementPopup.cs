/*
 * Queues unlocked achievements and shows them one at a time in a popup that slides up from below
 * the screen, holds, and slides back down. AchievementUnlocked is the only entry point: it appends
 * to _toDisplay and starts the DisplayPopup coroutine when none is running. DisplayPopup fills the
 * popup from the display-name and description tables and the icon holder, then runs AnimatePopup
 * twice for each entry. The static name and description switches are also used by the achievement
 * list entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays a popup when an achievement is unlocked.
/// </summary>
public class AchievementPopup : Singleton<AchievementPopup>
{
    /// <summary>
    /// Both positions share x = -50, so the popup moves only vertically, from y = -250 (hidden) to
    /// y = 48 (shown).
    /// </summary>
    private Vector2 _offScreen = new Vector2(-50, -250);
    private Vector2 _onScreen = new Vector2(-50, 48);

    /// <summary>
    /// Each slide in or out lasts this many seconds of unscaled time.
    /// </summary>
    private const float _animationTime = 0.5f;

    [SerializeField] private RectTransform _popup;
    [SerializeField] private Image _image;
    [SerializeField] private TMPro.TMP_Text _titleText;
    [SerializeField] private TMPro.TMP_Text _descriptionText;
    [SerializeField] private AnimationCurve _popupCurve;
    [SerializeField] private AnimationCurve _returnCurve;
    [SerializeField] private Sprite[] _bgSprites;
    [SerializeField] private Image _bgImage;

    /// <summary>
    /// True while a DisplayPopup coroutine is running. It stops a second coroutine from starting
    /// when more unlocks arrive.
    /// </summary>
    private bool _displaying = false;
    /// <summary>
    /// FIFO queue. The head stays in the list while it is shown and is removed only after it slides
    /// out.
    /// </summary>
    private List<Achievement> _toDisplay = new List<Achievement>();

    private void Awake()
    {
        // Starts hidden so that the first slide-in begins from the off-screen position.
        _popup.anchoredPosition = _offScreen;
    }

    private void UpdatePopupDisplay(Achievement achievement)
    {
        _titleText.text = GetAchievementDisplayName(achievement);
        _descriptionText.text = GetAchievementDescription(achievement);
        _image.sprite = AchievementIconHolder.Instance.GetUnlockedImage(achievement);
        _popup.gameObject.SetActive(true);
        // Picks a random background each time. Range(int, int) excludes its upper bound, so every
        // index from 0 to Length - 1 can come up. _bgSprites must not be empty, because Range(0,
        // 0) returns 0 and indexing an empty array throws.
        _bgImage.sprite = _bgSprites[UnityEngine.Random.Range(0, _bgSprites.Length)];
    }

    public void AchievementUnlocked(Achievement achievement)
    {
        _toDisplay.Add(achievement);
        // An unlock that arrives during a display only joins the queue, and the running loop
        // reaches it because it checks Count again on every pass.
        if (!_displaying)
        {
            StartCoroutine(DisplayPopup());
        }
    }

    /// <summary>
    /// Each popup takes 0.5 s in, a 2 s real-time hold and 0.5 s out. A 1 s pause follows only when
    /// another entry is waiting. Three quick unlocks therefore take about 3 × 3 s + 2 × 1 s = 11 s.
    /// </summary>
    private IEnumerator DisplayPopup()
    {
        _displaying = true;
        while (_toDisplay.Count > 0)
        {
            UpdatePopupDisplay(_toDisplay[0]);
            yield return StartCoroutine(AnimatePopup(_offScreen, _onScreen, _popupCurve));
            // The hold uses real time, so the popup still leaves while the game is paused
            // (timeScale 0).
            yield return new WaitForSecondsRealtime(2);
            yield return StartCoroutine(AnimatePopup(_onScreen, _offScreen, _returnCurve));
            // The head is removed only after it is hidden. This keeps _toDisplay[0] the entry
            // currently on screen.
            _toDisplay.RemoveAt(0);
            if (_toDisplay.Count > 0)
            {
                yield return Yielders.Get(1f);
            }
        }
        _displaying = false;
        yield break;
    }

    /// <summary>
    /// Moves the popup from start to end along the given curve. Progress is elapsed / 0.5 and uses
    /// unscaled time.
    /// </summary>
    private IEnumerator AnimatePopup(Vector2 start, Vector2 end, AnimationCurve curve)
    {
        float elapsed = 0;
        // The loop ends on the first frame after elapsed passes 0.5, so the last position uses a
        // ratio just above 1. With 0.2 s frames, the ratios are 0.4, 0.8 and 1.2.
        while (elapsed <= _animationTime)
        {
            elapsed += Time.unscaledDeltaTime;
            _popup.anchoredPosition = curve.Lerp(start, end, elapsed / _animationTime);
            yield return null;
        }
        yield break;
    }

    /// <summary>
    /// Maps each achievement to its player-facing title. The popup uses it, and AchievementUiEntry
    /// uses it in upper case.
    /// </summary>
    public static string GetAchievementDisplayName(Achievement achievement)
    {
        switch (achievement)
        {
            case Achievement.WRITE_FIRST_RIFF:
                return "First Time Writer";
            case Achievement.PICK_FIRST_RIFF:
                return "First Time Picker";
            case Achievement.NO_VOTES:
                return "Don't Be A Bungle";
            case Achievement.ALL_VOTES:
                return "Hi, Bob Executive!";
            case Achievement.WIN_EVERY_ROUND:
                return "More Dangerous Than Dynamite!";
            case Achievement.WIN_ROUND_LONG_RESPONSE:
                return "No Character Limit";
            case Achievement.ONE_WORD_WINNER:
                return "Word Mincer";
            case Achievement.INLINE_SFX:
                return "Foley Artist";
            case Achievement.COMPLETE_WRITE_A_RIFF:
                return "Aspiring Writer";
            case Achievement.COMPLETE_PICK_A_RIFF:
                return "Aspiring Picker";
            case Achievement.MAX_ROUNDS:
                return "Decuple!";
            case Achievement.QUICK_RIFF_RESPONSE:
                return "QuickTrax";
            case Achievement.LAST_SECOND_RESPONSE:
                return "LateTrax";
            case Achievement.WIN_3_GAMES_IN_ROW:
                return "The Riffing Turkey";
            case Achievement.BAD_WORD_FILTER:
                return "Explicit Choice";
            case Achievement.NO_VOTES_ALL_GAME:
                return "The Norman Krasner";
            case Achievement.MULTIPLE_PEOPLE_SAME_RESPONSE:
                return "Synchronicity";
            case Achievement.ALL_SFX_SUBMISSION:
                return "Onomatopoeia";
            case Achievement.WIN_MULTIPLE_ROUNDS_SAME_RESPONSE:
                return "Self-Plagiarism";
            case Achievement.NEW_PICK_A_RIFF_HAND:
                return "Professional Jokes";
            case Achievement.WIN_GAME_BY_2X:
                return "The Ole Double Deuce";
            case Achievement.WORST_TO_FIRST:
                return "Have A Roni";
            case Achievement.COMPLETED_5_GAMES:
                return "Super Traxian";
            case Achievement.COMPLETED_10_GAMES:
                return "Ultra Traxian";
            case Achievement.VOTE_FOR_RIFF_BOT:
                return "Tobor is Robot spelled backwards";
            case Achievement.RIFFBOT_WINS_GAME:
                return "Disembaudio's Revenge";
            case Achievement.SAME_PLAYERS_2_GAMES:
                return "BrataVan Party!";
            case Achievement.SAME_PLAYERS_5_GAMES:
                return "Friends Through Eternity";
            case Achievement.FOREIGN_LANGUAGE_TTS:
                return "Verbal Communication Made Easy!";
            case Achievement.RIFF_FOR_ME_EVERY_ROUND:
                return "Leave it to the Professionals";
            // An achievement that is not listed gets an empty title. Likewise it gets an empty
            // description below.
            default:
                return "";
        }
    }

    /// <summary>
    /// Maps each achievement to the unlock condition shown under its title.
    /// </summary>
    public static string GetAchievementDescription(Achievement achievement)
    {
        switch (achievement)
        {
            case Achievement.WRITE_FIRST_RIFF:
                return "Write your first riff in Write-a-Riff mode.";
            case Achievement.PICK_FIRST_RIFF:
                return "Pick your first riff in Pick-a-Riff mode.";
            case Achievement.NO_VOTES:
                return "Receive no votes in a round.";
            case Achievement.ALL_VOTES:
                return "Receive all of the votes in a round.";
            case Achievement.WIN_EVERY_ROUND:
                return "Win every round of a game!";
            case Achievement.WIN_ROUND_LONG_RESPONSE:
                return "Win a round with a riff that is at least 90 characters long.";
            case Achievement.ONE_WORD_WINNER:
                return "Win a round with a one word answer.";
            case Achievement.INLINE_SFX:
                return "Use a sound effect in your riff in Write-a-Riff mode.";
            case Achievement.COMPLETE_WRITE_A_RIFF:
                return "Complete a game in Write-a-Riff mode.";
            case Achievement.COMPLETE_PICK_A_RIFF:
                return "Complete a game in Pick-a-Riff mode.";
            case Achievement.MAX_ROUNDS:
                return "Finish a game with the maximum number of rounds.";
            case Achievement.QUICK_RIFF_RESPONSE:
                return "Submit a riff within 5 seconds.";
            case Achievement.LAST_SECOND_RESPONSE:
                return "Submit a riff at the last second.";
            case Achievement.WIN_3_GAMES_IN_ROW:
                return "Win three games in a row.";
            case Achievement.BAD_WORD_FILTER:
                return "Play a game with the Bad Word Filter on.";
            case Achievement.NO_VOTES_ALL_GAME:
                return "Receive no votes for an entire game.";
            case Achievement.MULTIPLE_PEOPLE_SAME_RESPONSE:
                return "Multiple players enter the same riff in a round.";
            case Achievement.ALL_SFX_SUBMISSION:
                return "Submit a riff in Write-a-Riff mode that's only sound effects.";
            case Achievement.WIN_MULTIPLE_ROUNDS_SAME_RESPONSE:
                return "Win more than one round of a game using the same riff.";
            case Achievement.NEW_PICK_A_RIFF_HAND:
                return "Use \"Get New Riffs\" within a Pick-a-Riff game.";
            case Achievement.WIN_GAME_BY_2X:
                return "Win a game with double the points of second place.";
            case Achievement.WORST_TO_FIRST:
                return "Win a game after being in last place at the start of the final round.";
            case Achievement.COMPLETED_5_GAMES:
                return "Play five games";
            case Achievement.COMPLETED_10_GAMES:
                return "Play ten games";
            case Achievement.VOTE_FOR_RIFF_BOT:
                return "Vote for the Riff Bot's riff.";
            case Achievement.RIFFBOT_WINS_GAME:
                return "The Riff Bot wins a game.";
            case Achievement.SAME_PLAYERS_2_GAMES:
                return "Play two games in a row with the same players";
            case Achievement.SAME_PLAYERS_5_GAMES:
                return "Play five games in a row with the same players.";
            case Achievement.FOREIGN_LANGUAGE_TTS:
                return "Submit a riff using a non-English text to speech language.";
            case Achievement.RIFF_FOR_ME_EVERY_ROUND:
                return "Use the \"Riff For Me\" option in every round of Write-a-Riff mode.";
            default:
                return "";
        }
    }
}
