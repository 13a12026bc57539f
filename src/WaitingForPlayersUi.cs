/*
 * Drives the waiting screen between rounds. StartTransition raises the instruction text, records
 * which active players still owe a vote, and brings the room back from black. UpdateWaiting then
 * narrows that list, and once only audience ids remain it cross-fades the player names out and an
 * audience count in. The audience text, the name graphics and the countdown are faded by
 * coroutines, and an empty audience text string marks that text as hidden. EndTransition lowers
 * the instruction text and then either zooms to black, which latches a completion flag through
 * AnimationComplete, or resets the TV.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class WaitingForPlayersUi : Singleton<WaitingForPlayersUi>
{
	[SerializeField] private TheaterCharacterSet _characters;

	[SerializeField] private Animator _countdownAnimator;
	[SerializeField] private TMPro.TMP_Text _countdownText;

	[SerializeField] private Graphic[] _namesText;

	[SerializeField] private TMPro.TMP_Text _waitingForAudienceText;

	[SerializeField] private TMPro.TMP_Text _instructionText;
	[SerializeField] private RectTransform _instructionTextRect;

	const float _instructionOnScreenPlayement = 350;
	const float _instructionOffScreenPlayement = 50;

	string _transitionType;
	string _lastCountdown = "";

	/// <summary>
	/// Active player ids from StartTransition that have not yet dropped out of an UpdateWaiting
	/// list; the list only shrinks until the next StartTransition, which must run before
	/// UpdateWaiting in vote mode.
	/// </summary>
	List<string> _waitingOnPlayerIds;

	/// <summary>
	/// Set when the audience count first fades in, so later count changes only swap the text;
	/// cleared when the count drops to zero.
	/// </summary>
	bool _hasShownAudienceText;
	bool _hasAudienceOverrideText;
	/// <summary>
	/// True while a fade-out started by UpdateAudienceText runs, so repeated zero counts do not
	/// stack fades; every FadeAudienceText clears it when it ends.
	/// </summary>
	bool _fadingAudienceText;
	const float audienceFadeTime = 0.3f;

	bool _animationComplete;
	/// <summary>
	/// Gates AnimationComplete, so a zoom callback only counts after EndTransition.
	/// </summary>
	bool _hasBeenEnded;

	void Awake()
	{
		Reset();
	}

	public void Reset()
	{
		_waitingForAudienceText.text = "";
		_instructionText.text = "";

		UpdateCountdown("");
		_waitingForAudienceText.SetAlpha(0);

		_namesText.SetAlpha(1);
	}

	public void HideCharacters()
	{
		_characters.Hide();
	}

	public void ShowCharacters()
	{
		_characters.Show();
	}

	public void InitPlayers(List<PlayerAndColor> players, bool updateNewPlayersOnly = false)
	{
		_characters.Init(players, updateNewPlayersOnly);
	}

	public void StartTransition(string transitionType, List<PlayerAndColor> players, string audienceOverrideText = "")
	{
		// Whitespace-only text counts as no override; with an override the names are hidden and
		// the given text stands in for the audience count.
		_hasAudienceOverrideText = !string.IsNullOrWhiteSpace(audienceOverrideText);

		LivingRoomUi.Instance.ShowBlueBg();

		_instructionTextRect.SetYPosition(_instructionOffScreenPlayement);

		if(transitionType == "Vote")
			_instructionText.text = "HAZ TU VOTACION";
		else
			_instructionText.text = "ESCRIBE TU RIFF";
		StartCoroutine(MoveInstructionText());

		_transitionType = transitionType;
		// Inactive players are left out, so they are never waited on in vote mode.
		_waitingOnPlayerIds = players.Where(x => x.isActive).Select(x => x.playerId).ToList();

		InitPlayers(players);
		UpdateAudienceText();
		
		_fadingAudienceText = false;
		_waitingForAudienceText.text = "";
		_waitingForAudienceText.SetAlpha(0);
		UpdateCountdown("");

		_animationComplete = false;
		_hasShownAudienceText = false;
		_hasBeenEnded = false;

		// The override text fades in only after the return from black finishes, through
		// OnBackFromBlackAnimationComplete.
		LivingRoomUi.Instance.BackFromBlack(OnBackFromBlackAnimationComplete);

		_namesText.SetAlpha(1);
		UpdateNamesTextActive(!_hasAudienceOverrideText);

		if (_hasAudienceOverrideText)
        {
			_waitingForAudienceText.text = audienceOverrideText;
		}
	}

	void UpdateNamesTextActive(bool isActive)
    {
		for (int i = 0; i < _namesText.Length; i++)
        {
			_namesText[i].gameObject.SetActive(isActive);
		}
	}

	void OnBackFromBlackAnimationComplete()
    {
		if (_hasAudienceOverrideText)
        {
			StartCoroutine(FadeAudienceText(true));
        }
    }

	delegate void OnMoveInstructionComplete();
	/// <summary>
	/// Lerps the rect's Y over 0.5 seconds, and raising waits 0.5 seconds first. Mathf.Lerp clamps
	/// t, so overshooting elapsed on the last frame lands exactly on the end value; onComplete runs
	/// after the slide.
	/// </summary>
	IEnumerator MoveInstructionText(bool raiseUp = true, OnMoveInstructionComplete onComplete = null)
	{
		float start = raiseUp ? _instructionOffScreenPlayement : _instructionOnScreenPlayement;
		float end = raiseUp ? _instructionOnScreenPlayement : _instructionOffScreenPlayement;

		if (raiseUp)
			yield return Yielders.Get(0.5f);

		var elapsed = 0.0f;
		while (elapsed <= 0.5f)
		{
			elapsed += Time.deltaTime;
			_instructionTextRect.SetYPosition(Mathf.Lerp(start, end, elapsed / 0.5f));
			yield return null;
		}

		onComplete?.Invoke();
	}

	public void PlayerKicked(string playerId)
	{
		_characters.PlayerKicked(playerId);

		// Null-conditional because a kick can arrive before StartTransition has built the list.
		_waitingOnPlayerIds?.Remove(playerId);
	}

	//called while we're waiting for players to submit, updates th ui
	//or gets executed after the players have all been submitted and we're waiting on audience vote
	public void UpdateWaiting(List<string> waitingOnPlayerIds, bool playSfx = true, bool showAudienceText = true)
	{
		_characters.UpdateWaiting(waitingOnPlayerIds, playSfx);
		
		//Vote check only. Prompt check is done in GameUiController
		if (_transitionType == "Vote")
		{
			// Walks backwards so RemoveAt skips nothing. Example: tracked [A, B] and incoming [A,
			// x, y] leave [A], so the audience text stays hidden; a later incoming [x, y] empties
			// it and shows a count of 2.
			for (int i = _waitingOnPlayerIds.Count - 1; i >= 0; i--)
				if (!waitingOnPlayerIds.Contains(_waitingOnPlayerIds[i]))
					_waitingOnPlayerIds.RemoveAt(i);

			//Hide names and Show audience if there are any players in waitingOnPlayerIds and none in _waitingOnPlayerIds. That means the players are done voting
			if (waitingOnPlayerIds.Count > 0 && _waitingOnPlayerIds.Count == 0 && showAudienceText)
				UpdateAudienceText(waitingOnPlayerIds.Count);
			else
				UpdateAudienceText();
		}
	}

	void UpdateAudienceText(int waitingCount = 0)
	{
        if (_hasAudienceOverrideText)
        {
			return;
		}

		if (waitingCount <= 0)
		{
			_hasShownAudienceText = false;

			// A visible text is faded out and FadeAudienceText clears it afterwards; if a fade-out
			// is already running or nothing shows, the text is simply emptied.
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


		// A count of 2 gets an extra s appended; a count of 1 does not.
		string text = "Esperando a " + waitingCount + " del publico";
		if (waitingCount > 1)
			text += "s";

		//Only fade on first time playing the ani per game
		if (!_hasShownAudienceText)
		{
			_hasShownAudienceText = true;
			// Starts from zero alpha so the first fade-in of a transition does not flash; the same
			// fade dims the names.
			_waitingForAudienceText.SetAlpha(0);
			_waitingForAudienceText.gameObject.SetActive(true);
			StartCoroutine(FadeAudienceText(true));
		}

		//only update lastest text if we didnt fade off
		_waitingForAudienceText.text = text;
	}

	public void ShowWaitingForModeratorText()
	{
		// Fades in only when the text is empty, meaning hidden; otherwise the moderator line just
		// replaces the current text.
		if (string.IsNullOrEmpty(_waitingForAudienceText.text))
			StartCoroutine(FadeAudienceText(true));

		var text = "Esperando a moderador";
		_waitingForAudienceText.text = text;
	}

	public void HideWaitingForModeratorText()
	{
		if (!string.IsNullOrEmpty(_waitingForAudienceText.text))
			StartCoroutine(FadeAudienceText(false));
	}

	IEnumerator FadeAudienceText(bool on)
	{
		float elapsed = 0.0f;
		// Fading out starts from the current alpha, so an interrupted fade-in does not jump to
		// full before dimming.
		var start = on ? 0.0f : _waitingForAudienceText.color.a;
		var end = on ? 1.0f : 0.0f;

		_waitingForAudienceText.SetAlpha(start);
		_waitingForAudienceText.gameObject.SetActive(true);

		while (elapsed <= audienceFadeTime)
		{
			elapsed += Time.deltaTime;
			_waitingForAudienceText.SetAlpha(Mathf.Lerp(start, end, elapsed / audienceFadeTime));
			// The names run the opposite way, so they and the audience text swap visibility.
			_namesText.SetAlpha(Mathf.Lerp(end, start, elapsed / audienceFadeTime));
			yield return null;
		}

		// The emptied text marks it as hidden for UpdateAudienceText and
		// ShowWaitingForModeratorText.
		if (!on && !_hasShownAudienceText)
			_waitingForAudienceText.text = "";

		_fadingAudienceText = false;
	}

	public void UpdateCountdown(string value)
	{
		// Only a new non-empty value pulses the animator: 5 then 4 triggers, 4 again does not, and
		// an empty value clears silently.
		if (_lastCountdown != value && value != "")
		{
			_countdownAnimator.SetTrigger("Update");
		}
		_lastCountdown = value;
		
		// Restores full alpha in case FadeCountdownRoutine left the text faded.
		_countdownText.SetAlpha(1);
		_countdownText.text = value;
	}

	public void FadeCountdown()
	{
		StartCoroutine(FadeCountdownRoutine());

		if (_hasAudienceOverrideText)
        {
			UpdateNamesTextActive(true);
			StartCoroutine(FadeAudienceText(false));
		}
	}

	IEnumerator FadeCountdownRoutine()
	{
		var elapsed = 0.0f;
		while (elapsed <= audienceFadeTime)
		{
			elapsed += Time.deltaTime;
			_countdownText.SetAlpha(Mathf.Lerp(1.0f, 0.0f, elapsed / audienceFadeTime));
			yield return null;
		}
        _countdownText.text = "";
	}

	public void EndTransition(bool livingRoomZoom = true)
	{
		_hasBeenEnded = true;

		_fadingAudienceText = false;
		_waitingForAudienceText.text = "";

		OnMoveInstructionComplete onComplete = null;
		// Zoom path: wait 0.25 seconds, then ZoomToBlack calls AnimationComplete. Otherwise the TV
		// resets after the instruction text has slid off.
		if (livingRoomZoom)
			StartCoroutine(WaitZoomToBlack());
		else
			onComplete = LivingRoomUi.Instance.ResetTv;
		StartCoroutine(MoveInstructionText(false, onComplete));
	}

	IEnumerator WaitZoomToBlack(float wait = 0.25f)
	{
		yield return Yielders.Get(wait);
		LivingRoomUi.Instance.ZoomToBlack(AnimationComplete);
		LivingRoomUi.Instance.HideBlueBg();
	}

	public void AnimationComplete()
	{
		LivingRoomUi.Instance.HideBlueBg();
		// Callbacks before EndTransition only hide the blue background and leave the flag unset.
		if (!_hasBeenEnded)
			return;

		_animationComplete = true;
	}

	public bool IsAnimationComplete()
	{
		return _animationComplete;
	}
}
