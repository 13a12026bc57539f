/*
 * Builds a fixed six-entry leaderboard and, once the scene has run for a few seconds, hands it to
 * the credits UI so the credits can be viewed without playing a game. The static PlayerAndColor
 * fields are shared by every instance. They are reused both as the owners of entries and as
 * voters, so the same color appears in several places. The constructor fills the list before Awake
 * starts the coroutine that reads it, so the data is ready by the time it is needed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestCreditsScene : MonoBehaviour
{
    /// <summary>
    /// Each player takes its own slot from playerColorsOptions, indexes 0 to 5, so the six players
    /// render in distinct colors; the audience pseudo-player uses the separate audienceColor.
    /// </summary>
    private static PlayerAndColor kurt = new PlayerAndColor("", "Kurt", GameDataHelper.playerColorsOptions[0], null, -1);
    private static PlayerAndColor mark = new PlayerAndColor("", "Mark", GameDataHelper.playerColorsOptions[1], null, -1);
    private static PlayerAndColor jim = new PlayerAndColor("", "Jim", GameDataHelper.playerColorsOptions[2], null, -1);
    private static PlayerAndColor player5 = new PlayerAndColor("", "ZZZZZZZZZZ", GameDataHelper.playerColorsOptions[3], null, -1);
    private static PlayerAndColor player6 = new PlayerAndColor("", "Player 6", GameDataHelper.playerColorsOptions[4], null, -1);
    private static PlayerAndColor player4 = new PlayerAndColor("", "Player 4", GameDataHelper.playerColorsOptions[5], null, -1);
    private static PlayerAndColor audience = new PlayerAndColor("", "+2 Audience", GameDataHelper.audienceColor, null, -1);
    /// <summary>
    /// Entries run in descending totalScore order, 10000 down to 0, and carry vote lists of three,
    /// two, one and null entries, so the credits see each of these vote cases.
    /// </summary>
    private List<LeaderboardEntry> TEST_DATA; 
    
    public TestCreditsScene()
    {
        TEST_DATA = new List<LeaderboardEntry>()
        {
            new LeaderboardEntry()
            {
                userId="1",
                dub = "The Best",
                player = mark,
                preRoundScore =  0,
                currentRoundScore = 4000,
                totalScore = 10000,
                votes = new List<PlayerVoteInfo>
                    {
                        kurt.ToPlayerVoteInfo(),
                        mark.ToPlayerVoteInfo(),
                        jim.ToPlayerVoteInfo()
                    }
            },
            new LeaderboardEntry()
            {
                userId="2",
                dub = "Meh",
                player = kurt,
                preRoundScore =  1000,
                currentRoundScore = 2000,
                totalScore = 8500,
                votes = new List<PlayerVoteInfo>
                    {
                        kurt.ToPlayerVoteInfo(),
                        audience.ToPlayerVoteInfo()
                    }
            },
            new LeaderboardEntry()
            {
                userId="3",
                dub = "The Worst",
                player = jim,
                preRoundScore =  2000,
                currentRoundScore = 0,
                totalScore = 6500,
                votes = null
            },
            new LeaderboardEntry()
            {
                userId="4",
                dub = "Number 4",
                player = player4,
                preRoundScore =  500,
                currentRoundScore = 1000,
                totalScore = 5750,
                votes = new List<PlayerVoteInfo>
                    {
                        player5.ToPlayerVoteInfo()
                    }
            },
            new LeaderboardEntry()
            {
                userId="5",
                dub = "Need more dubs",
                player = player5,
                preRoundScore =   500,
                currentRoundScore = 1000,
                totalScore = 2000,
                votes = new List<PlayerVoteInfo>
                    {
                        player6.ToPlayerVoteInfo() 
                    }
            },
            new LeaderboardEntry()
            {
                userId="6",
                dub = "All 6 players",
                player = player6,
                preRoundScore =  1000,
                currentRoundScore = 1000,
                totalScore = 0,
                votes = new List<PlayerVoteInfo>
                    {
                        player4.ToPlayerVoteInfo() 
                    }
            }
        };
    }

    private void Awake()
    {
        StartCoroutine(Test());
    }

    IEnumerator Test()
    {
        // Waiting one frame first lets the other objects in the scene run their Awake and Start
        // before the timed wait begins.
        yield return null;
        yield return Yielders.Get(3.0f);

        // FindObjectOfType returns the first active CreditsUi or null; with none in the scene, the
        // next line throws a NullReferenceException.
        CreditsUi creditsUi = FindObjectOfType<CreditsUi>();
        creditsUi.DisplayCredits(TEST_DATA, 0.3f, true);
        yield break;
    }
}
