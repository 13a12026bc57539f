/*
 * End-of-game panel that slides up from y -135. The host then gets buttons to start again with new
 * or the same players, and remote clients get a quit-only group. Input is accepted only after the
 * raise animation ends and is blocked once quitting starts. Choosing the same players runs a
 * three-second countdown, announced through raised events, that calls StartNewGame(true) when it
 * finishes; CancelStartGameCountdown stops it and restores the buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LocalPlayWebNextGameUi : MonoBehaviour
{
    private bool _canAcceptInput;
    [SerializeField] private RectTransform _rect;
    [SerializeField] private AnimationCurve _raiseCurve;
    [SerializeField] private MenuButtonGroup _nextGameButtons;
    [SerializeField] private GameObject _cancelButtonGroup;
    [SerializeField] private GameObject _quitOnlyButtonGroup;
    private CreditsUi _creditsUi;
    private bool _countingDownToPlay;
    private bool _quitting;

    private Vector2 _loweredPosition = new Vector2(0, -135);
    private Vector2 _raisedPosition = new Vector2(0, 0);

    /// <summary>
    /// Resets all state for a new showing and moves the selection to the first button.
    /// </summary>
    public void Raise(CreditsUi creditsUi)
    {
        _quitting = false;
        _creditsUi = creditsUi;
        _countingDownToPlay = false;
        _canAcceptInput = false;
        _rect.anchoredPosition = _loweredPosition;
        UpdateUi();
        
        gameObject.SetActive(true);
        _nextGameButtons.UpdateSelected(0);
        StartCoroutine(RaiseUpRoutine());
    }

    /// <summary>
    /// During a countdown only the cancel group shows. A player who is neither host nor remote
    /// client sees neither button group.
    /// </summary>
    private void UpdateUi()
    {
        _nextGameButtons.gameObject.SetActive(!_countingDownToPlay && GameDataHelper.Instance.IsHost());
        _quitOnlyButtonGroup.gameObject.SetActive(!_countingDownToPlay && GameDataHelper.Instance.IsRemoteClient());
        _cancelButtonGroup.SetActive(_countingDownToPlay);
    }

    private IEnumerator RaiseUpRoutine()
    {
        float elapsed = 0;
        float totalTime = 0.5f;

        while (elapsed <= totalTime)
        {
            elapsed += Time.deltaTime;
            _rect.anchoredPosition =
                _raiseCurve.Lerp(_loweredPosition, _raisedPosition, (float) elapsed / totalTime);
            yield return null;
        }

        _canAcceptInput = true;
    }

    public void Lower()
    {
        _canAcceptInput = false;
        StartCoroutine(LowerRoutine());
    }

    /// <summary>
    /// Starts from the current position, so lowering during a raise does not jump.
    /// </summary>
    private IEnumerator LowerRoutine()
    {
        float elapsed = 0;
        float totalTime = 0.5f;
        Vector2 startPosition = _rect.anchoredPosition;

        while (elapsed <= totalTime)
        {
            elapsed += Time.deltaTime;
            _rect.anchoredPosition =
                _raiseCurve.Lerp(startPosition, _loweredPosition, (float) elapsed / totalTime);
            yield return null;
        }

        _canAcceptInput = false;
    }

    public void StartGameNewPlayers()
    {
        if (!_canAcceptInput)
        {
            return;
        }

        if (_quitting)
        {
            return;
        }

        LocalPlayWebGameManager.Instance.StartNewGame(false);
    }

    /// <summary>
    /// Only the host announces the countdown, but the countdown coroutine runs locally for any
    /// caller.
    /// </summary>
    public void StartGameSamePlayers()
    {
        if (!_canAcceptInput)
        {
            return;
        }

        if (_quitting)
        {
            return;
        }

        if (GameDataHelper.Instance.IsHost())
        {
            LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.ServerTriggerNewGameCountdown);
        }

        StartCoroutine(StartGameCountdown());
    }

    /// <summary>
    /// Setting _quitting blocks both start buttons from this point on.
    /// </summary>
    public void Quit()
    {
        if (!_canAcceptInput)
        {
            return;
        }
        
        _quitting = true;

        if (_countingDownToPlay)
        {
            CancelStartGameCountdown();
        }
        
        LocalPlayWebGameManager.Instance.QuitFromEndOfGameScreen();
    }

    /// <summary>
    /// Waits while Utils.ShouldWaitForCountdown is true, both before starting and on every frame
    /// inside the loop, so the countdown time does not advance while it holds.
    /// </summary>
    private IEnumerator StartGameCountdown()
    {
        while (Utils.ShouldWaitForCountdown())
        {
            yield return null;
        }

        _countingDownToPlay = true;
        UpdateUi();

        float countdownTime = 3f;
        _creditsUi.UpdateCountdownText(Mathf.CeilToInt(countdownTime).ToString());

        // Differs from any displayed value, so the first tick always plays its sound.
        int lastSpoke = 10000;

        // Runs until the time passes -1. Ceiling clamped at 0 maps 2.4 to 3, 0.3 to 1 and -0.5 to
        // 0, so 3, 2, 1 and 0 are each voiced once and 0 stays on screen for about a second.
        while (countdownTime > -1.0)
        {
            while (Utils.ShouldWaitForCountdown())
            {
                yield return null;
            }
            
            countdownTime -= Time.deltaTime;
            int curTime = Mathf.CeilToInt(countdownTime);
            if (curTime < 0)
            {
                curTime = 0;
            }
            
            if (lastSpoke != curTime && curTime >= 0)
            {
                AudioManager.Instance.PlayCountdownSfx(curTime);
                lastSpoke = curTime;

                // Streaming clients receive each spoken number as an event.
                if (GameDataHelper.Instance.IsHostWithStreamingClients())
                {
                    StreamingStartingGameCountEvent eventData = new StreamingStartingGameCountEvent();
                    eventData.countdown = curTime;
                    StreamingClientEvent countdownEvent = new StreamingClientEvent(StreamingClientEventType.NewGameSamePlayersCountdown, eventData);
                    countdownEvent.RaiseEvent();
                }
            }

            _creditsUi.UpdateCountdownText(curTime.ToString());
            yield return null;
        }

        Debug.Log("");
        Debug.Log("");
        Debug.Log("Game Countdown Complete");

        LocalPlayWebGameManager.Instance.StartNewGame(true);
    }

    public void CancelStartGameCountdown()
    {
        // StopAllCoroutines also halts any running raise or lower animation, not only the
        // countdown.
        StopAllCoroutines();
        StartCoroutine(StopCountdown());
    }
    
    /// <summary>
    /// Waits while the pause requires it, then announces the cancel (host only) and restores the
    /// buttons.
    /// </summary>
    private IEnumerator StopCountdown()
    {
        while (LocalPlayWebPauseGame.Instance.IsPausedAndShouldWait())
        {
            yield return null;
        }

        if (GameDataHelper.Instance.IsHost())
        {
            LocalPlayWebGameManager.RaiseEvent(LocalPlayWebGameManager.LocalPlayEventType.ServerCancelledNewGameCountdown);
        }

        _countingDownToPlay = false;
        _creditsUi.UpdateCountdownText("");
        UpdateUi();
    }
}
