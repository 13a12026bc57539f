/*
 * Runs the round-results leaderboard. UpdateScores fills rows in list order, snaps each row to its
 * rank label's height and maps user ids to rows. DisplayScoreIncrease counts a row up in green,
 * and ReorderLeaderboard sorts by new total and slides every row to its new slot in parallel.
 * Later calls find rows only through the id map, so UpdateScores must run first, and any id it did
 * not map is skipped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class RoundResultsScoreHolder : MonoBehaviour
{
    [SerializeField] private RoundResultsScore[] _scores;
    [SerializeField] private TMP_Text[] _rankLabels;
    [SerializeField] private RectTransform[] _rankLabelRects;
    [SerializeField] private Color _greenColor;
    [SerializeField] private Color _normalColor;

    /// <summary>
    /// Filled only by UpdateScores; a repeated userId keeps the later row.
    /// </summary>
    private readonly Dictionary<string, RoundResultsScore> _idScoreMap = new Dictionary<string, RoundResultsScore>();

    private bool _playedReorderSfx;
    
    public void SetAlpha(float a)
    {
        for (int i = 0; i < _scores.Length; i++)
        {
            _scores[i].SetAlpha(a);
        }

        for (int i = 0; i < _rankLabels.Length; i++)
        {
            _rankLabels[i].SetAlpha(a);
        }
    }

    public void UpdateScores(List<LeaderboardEntry> cardInfo, bool showLastRoundScores = true)
    {
        // Clearing the map stops ids from an earlier round from pointing at reused rows.
        _idScoreMap.Clear();
        for (int i = 0; i < _scores.Length; i++)
        {
            var rect = _scores[i].GetRectTransform();
            var position = rect.anchoredPosition;
            // Each row snaps back to slot i, undoing any moves from a previous reorder.
            position.y = _rankLabelRects[i].anchoredPosition.y;
            rect.anchoredPosition = position;
            
            if (i >= cardInfo.Count)
            {
                _scores[i].gameObject.SetActive(false);
                _rankLabels[i].gameObject.SetActive(false);
            }
            else
            {
                _scores[i].gameObject.SetActive(true);
                _rankLabels[i].gameObject.SetActive(true);
                
                // Shows the score before this round so DisplayScoreIncrease can count up from it,
                // or the final total when no animation follows.
                int scoreToShow = showLastRoundScores ? cardInfo[i].preRoundScore : cardInfo[i].totalScore;
                _scores[i].UpdateDisplay(cardInfo[i].player.name, scoreToShow);

                _idScoreMap[cardInfo[i].userId] = _scores[i];
            }
        }
    }

    public IEnumerator DisplayScoreIncrease(LeaderboardEntry entry)
    {
        // Unknown ids and a zero gain skip the animation entirely.
        if (!_idScoreMap.ContainsKey(entry.userId) || entry.currentRoundScore == 0) yield break;
        
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.ResultsBubbleUp);

        var scoreHolder = _idScoreMap[entry.userId];
        scoreHolder.SetScoreTextColor(_greenColor);
        float elapsed = 0;
        float time = 0.9f;

        int newScore = entry.preRoundScore + entry.currentRoundScore;
        
        while(elapsed <= time)
        {
            elapsed += UnityEngine.Time.deltaTime;
            // CeilToInt rounds up: counting from 100 to 150 at progress 0.31, the lerp gives 115.5
            // and shows 116.
            int score = Mathf.CeilToInt(Mathf.Lerp(entry.preRoundScore, newScore, elapsed / time));
            scoreHolder.UpdateScore(score);
            yield return null;
        }

        // Writes the exact final value once the loop ends.
        scoreHolder.UpdateScore((newScore));

        scoreHolder.SetScoreTextColor(_normalColor);
    }
    
    public IEnumerator ReorderLeaderboard(List<LeaderboardEntry> entries)
    {
        // The flag is shared by every MoveToIndex started below, so the rearrange sound plays at
        // most once per reorder.
        _playedReorderSfx = false;
        
        var time = 0.5f;

        // Ties on the new total go to the larger gain this round; of two players on 200, the one
        // who gained 50 ranks above the one who gained 20.
        entries = entries.OrderByDescending(x => x.preRoundScore + x.currentRoundScore)
                         .ThenByDescending(x => x.currentRoundScore)
                         .ToList();

        for (var i = 0; i < entries.Count; i++)
        {
            // All moves start at once, and the wait below is the same length, so every row has
            // arrived by the time this returns.
            StartCoroutine(MoveToIndex(entries[i].userId, i, time));
        }
        
        yield return Yielders.Get(time);
    }
    
    public IEnumerator MoveToIndex(string userId, int index, float time)
    {
        if (!_idScoreMap.ContainsKey(userId)) yield break;
        
        var rect = _idScoreMap[userId].GetRectTransform();

        var start = rect.anchoredPosition;

        // Only y changes, taken from the rank label of the target slot; x is kept.
        var end = new Vector2(start.x, _rankLabelRects[index].anchoredPosition.y);

        // The sound waits for the first row that actually moves, so a reorder with no change stays
        // silent.
        if (!_playedReorderSfx && Vector2.Distance(start, end) > Mathf.Epsilon)
        {
            _playedReorderSfx = true;
            AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.ResultsLeaderboardRearrange);
        }

        float elapsed = 0;
        while (elapsed <= time)
        {
            elapsed += UnityEngine.Time.deltaTime;
            rect.anchoredPosition = Vector2.Lerp(start, end, elapsed / time);
            yield return null;
        }
    }
}
