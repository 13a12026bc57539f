/*
 * Gives lazy, cached access to UI components found anywhere under this object, inactive children
 * included. Each getter searches once with GetComponentInChildren(true) and keeps the result in
 * its field, and later calls return that cached reference.
 */
using UnityEngine;

public class PrefabHolder : MonoBehaviour
{
    private AchievementUi _achievementsUi;
    private LocalPlayWebWaitForPlayersToJoinProjectorUi _waitForPlayers;
    private RoundResultsUi _roundResultsUi;
    private LocalPlayWebPauseGame _pauseGame;
    private CreditsUi _creditsUi;
    private TwitchVoteUi _twitchVoteUi;
    private TwoSecondCountdownAnimation _twoSecondCountdown;

    public AchievementUi GetAchievementUi()
    {
        // Unity's overloaded null check treats a destroyed component as null, so the search runs
        // again once the cached one is destroyed. If no such component exists, the search returns
        // null and runs again on every call.
        if (_achievementsUi == null)
        {
            // Passing true includes inactive children, so a hidden panel is still found.
            _achievementsUi = GetComponentInChildren<AchievementUi>(true);
        }

        return _achievementsUi;
    }
    
    public LocalPlayWebWaitForPlayersToJoinProjectorUi GetWaitingForPlayersUi()
    {
        if (_waitForPlayers == null)
        {
            _waitForPlayers = GetComponentInChildren<LocalPlayWebWaitForPlayersToJoinProjectorUi>(true);
        }

        return _waitForPlayers;
    }
    
    public RoundResultsUi GetRoundResultsUi()
    {
        if (_roundResultsUi == null)
        {
            _roundResultsUi = GetComponentInChildren<RoundResultsUi>(true);
        }

        return _roundResultsUi;
    }
    
    public LocalPlayWebPauseGame GetPauseGame()
    {
        if (_pauseGame == null)
        {
            _pauseGame = GetComponentInChildren<LocalPlayWebPauseGame>(true);
        }

        return _pauseGame;
    }

    public CreditsUi GetCreditsUi()
    {
        if (_creditsUi == null)
        {
            _creditsUi = GetComponentInChildren<CreditsUi>(true);
        }

        return _creditsUi;
    }

    public TwitchVoteUi GetTwitchVoteUi()
    {
        if (_twitchVoteUi == null)
        {
            _twitchVoteUi = GetComponentInChildren<TwitchVoteUi>(true);
        }

        return _twitchVoteUi;
    }
    
    public TwoSecondCountdownAnimation GetTwoSecondCountdown()
    {
        if (_twoSecondCountdown == null)
        {
            _twoSecondCountdown = GetComponentInChildren<TwoSecondCountdownAnimation>(true);
        }

        return _twoSecondCountdown;
    }
}
