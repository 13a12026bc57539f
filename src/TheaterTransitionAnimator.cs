/*
 * Drives an animated transition between game phases. StartTransition records the active player
 * ids, resets the countdown and audience text, activates the object and fires the animator trigger
 * named by the transition type. While it shows, callers push UpdateWaiting, PlayerKicked and
 * countdown values. In the "Vote" transition, the shrinking list of active ids decides whether a
 * faded "waiting for audience" line appears. EndTransition fires "End", and only after that does
 * the AnimationComplete animation event deactivate the object and set the flag that
 * IsAnimationComplete reports.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TheaterTransitionAnimator : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _countdownText;

    [SerializeField]
    private TMP_Text _waitingForAudienceText;

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private TheaterCharacterSet _characters;

	private string _transitionType;

    private bool _animationComplete;

    private const float audienceFadeTime = 0.3f;

    private bool _hasBeenEnded;

    /// <summary>
    /// Ids of active players still being waited on. The list is filled only in StartTransition and
    /// afterwards only shrinks, so a dropped id is not added back until the next transition.
    /// </summary>
    private List<string> _waitingOnPlayerIds;

    /// <summary>
    /// True while the audience line is meant to be visible. It stops a repeat fade-in on each count
    /// change, and it tells a finishing fade-out whether to clear the text.
    /// </summary>
    private bool _hasShownAudienceText;

    private bool _fadingAudienceText;

    public void StartTransition(string transitionType, List<PlayerAndColor> players)
    {
        _waitingOnPlayerIds = players.Where(x => x.isActive).Select(x => x.playerId).ToList();

        _transitionType = transitionType;

        UpdateAudienceText();

        _characters.Init(players, false);

        _fadingAudienceText = false;

        _waitingForAudienceText.text = "";

        UpdateCountdown("");

        _animationComplete = false;

        _hasBeenEnded = false;

        _hasShownAudienceText = false;

        gameObject.SetActive(true);

        _animator.SetTrigger(transitionType);
    }

    /// <summary>
    /// A user was kicked
    /// </summary>
    public void PlayerKicked(string playerId)
    {
        _characters.PlayerKicked(playerId);

        // Null-conditional because the list stays null until the first StartTransition.
        _waitingOnPlayerIds?.Remove(playerId);
    }

    public void UpdateWaiting(List<string> waitingOnPlayerIds, bool playSfx = true, bool showAudienceText = true)
    {
        _characters.UpdateWaiting(waitingOnPlayerIds, playSfx);

        if (_transitionType == "Vote")
        {
            // Walks backwards so RemoveAt does not skip items. Example: active ids [A,B] with
            // incoming [B,C,D] leaves [B], so no text shows. Incoming [C,D] leaves [] while 2 ids
            // still wait, so the text reads "Waiting for 2 Audience Members".
            for (var i = _waitingOnPlayerIds.Count - 1; i >= 0; i--)
            {
                if (!waitingOnPlayerIds.Contains(_waitingOnPlayerIds[i]))
                    _waitingOnPlayerIds.RemoveAt(i);
            }
            var waitingOnList = waitingOnPlayerIds.Count > 0 && _waitingOnPlayerIds.Count == 0;
            if (waitingOnList && showAudienceText)
			    UpdateAudienceText(waitingOnPlayerIds.Count);
            else
			    UpdateAudienceText();
        }
		else
		{
			UpdateAudienceText();
		}
	}

	private void UpdateAudienceText(int waitingCount = 0)
	{
		if (waitingCount <= 0)
        {
            _hasShownAudienceText = false;

            // Fades out only visible text when no fade is already running. In every other case,
            // including mid-fade, the text is cleared at once.
            if (!string.IsNullOrWhiteSpace(_waitingForAudienceText.text) && !_fadingAudienceText)
            {
                _fadingAudienceText = true;
                StartCoroutine(FadeAudienceText(false));
            }
            else
            {
                _waitingForAudienceText.text = "";
            }

            return;
        }

        var str = "Waiting for " + waitingCount + " Audience Member";
        if (waitingCount > 1)
            str += "s";
        
        if (!_hasShownAudienceText)
        {
            _hasShownAudienceText = true;
            _waitingForAudienceText.SetAlpha(0);
            StartCoroutine(FadeAudienceText(true));
        }

        _waitingForAudienceText.text = str;
    }

    private IEnumerator FadeAudienceText(bool on)
    {
        var elapsed = 0f;
        // A fade-out starts from the current alpha, so an interrupted fade-in does not jump to
        // full opacity. Mathf.Lerp clamps its factor, so the last frame's overshoot past 0.3 s
        // still lands exactly on the target.
        var start = on ? 0f : _waitingForAudienceText.color.a;
        var end = on ? 1f : 0f;

        while (elapsed <= audienceFadeTime)
        {
            elapsed += Time.deltaTime;
            _waitingForAudienceText.SetAlpha(Mathf.Lerp(start, end, elapsed / audienceFadeTime));
            yield return null;
        }

        // If the line was shown again during the fade-out, its new text is kept.
        if (!on && !_hasShownAudienceText)
            _waitingForAudienceText.text = "";

        _fadingAudienceText = false;
    }

    public void EndTransition()
    {
        _fadingAudienceText = false;

        _waitingForAudienceText.text = "";

        _animator.SetTrigger("End");

        _hasBeenEnded = true;
    }

    public void UpdateCountdown(string value)
    {
        // The alpha is reset because FadeCountdownRoutine leaves it at 0.
        _countdownText.SetAlpha(1);

        _countdownText.text = value;
    }

    public void FadeCountdown()
    {
        StartCoroutine(FadeCountdownRoutine());
    }

    private IEnumerator FadeCountdownRoutine()
    {
        var elapsed = 0f;

        while (elapsed <= audienceFadeTime)
        {
            elapsed += Time.deltaTime;
            _countdownText.SetAlpha(Mathf.Lerp(1f, 0f, elapsed / audienceFadeTime));
            yield return null;
        }

        _countdownText.text = "";
    }

    /// <summary>
    /// Called from animation events
    /// </summary>
    public void AnimationComplete()
    {
        //Make sure this is not a left over already complete animation
        if (!_hasBeenEnded)
            return;

        _animationComplete = true;

        gameObject.SetActive(false);
    }

    public bool IsAnimationComplete()
    {
        return _animationComplete;
    }
}
