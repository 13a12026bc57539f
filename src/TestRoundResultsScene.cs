/*
 * Feeds the round results UI a fixed six-player leaderboard shortly after the scene loads, so
 * results can be seen without playing a round. roundNumber and lastRound are public, so they can
 * be set in the Inspector, and are passed straight to DisplayResults. Awake creates a
 * GameDataHelper, starts the coroutine and fades in the overlay. The coroutine waits a quarter of
 * a second, finds the RoundResultsUi and runs its display coroutine to the end. The static players
 * serve as both entry owners and voters, while audience voters are built per entry with their
 * count in the name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestRoundResultsScene : MonoBehaviour
{
    /// <summary>
    /// Each player gets its own color slot, 0 to 5, from playerColorsOptions; static fields are
    /// initialized before any instance constructor runs, so the constructor below can use them.
    /// </summary>
    private static PlayerAndColor player1 = new PlayerAndColor("", "Kevin", GameDataHelper.playerColorsOptions[0], null, -1);
    private static PlayerAndColor player2 = new PlayerAndColor("", "Sarah", GameDataHelper.playerColorsOptions[1], null, -1);
    private static PlayerAndColor player3 = new PlayerAndColor("", "Justin", GameDataHelper.playerColorsOptions[2], null, -1);
    private static PlayerAndColor player4 = new PlayerAndColor("", "Robin", GameDataHelper.playerColorsOptions[3], null, -1);
    private static PlayerAndColor player5 = new PlayerAndColor("", "Jim", GameDataHelper.playerColorsOptions[4], null, -1);
    private static PlayerAndColor player6 = new PlayerAndColor("", "Alex", GameDataHelper.playerColorsOptions[5], null, -1);
    private static PlayerAndColor audience = new PlayerAndColor("", "+2 Audience", GameDataHelper.audienceColor, null, -1);

    public bool lastRound = false;

    // which round to show on results scene
    public int roundNumber = 2;

    private List<LeaderboardEntry> TEST_DATA;

    public TestRoundResultsScene()
    {
        this.TEST_DATA = new List<LeaderboardEntry>()
        {
            new LeaderboardEntry()
            {
                // The first and sixth entries set isRiffForMe and the others leave it unset; the
                // list is not in totalScore order (10000, 9000, 4000, 1234, 9876, 5000).
                userId="1",
                dub = "Big gulps eh? Well, See ya!",
                player = player1,
                preRoundScore =  1400,
                currentRoundScore = 6000,
                totalScore = 10000,
                isRiffForMe = true,
                votes = new List<PlayerVoteInfo>
                    {
                        player2.ToPlayerVoteInfo(),
                        player4.ToPlayerVoteInfo(),
                        new PlayerAndColor("", "+6 Audience", GameDataHelper.audienceColor, null, -1).ToPlayerVoteInfo()
                    }
            },
            new LeaderboardEntry()
            {
                userId="2",
                dub = "Wanna French?",
                player = player2,
                preRoundScore =  2500,
                currentRoundScore = 2000,
                totalScore = 9000,
                votes = new List<PlayerVoteInfo>
                    {
                        player3.ToPlayerVoteInfo(),
                        new PlayerAndColor("", "+2 Audience", GameDataHelper.audienceColor, null, -1).ToPlayerVoteInfo()
                    }
            },
            new LeaderboardEntry()
            {
                userId="3",
                dub = "Did you Beef?",
                player = player3,
                preRoundScore =  2000,
                currentRoundScore = 500,
                totalScore = 4000,
                votes = new List<PlayerVoteInfo>
                    {
                        new PlayerAndColor("", "+1 Audience", GameDataHelper.audienceColor, null, -1).ToPlayerVoteInfo()
                    }
            },
            new LeaderboardEntry()
            {
                userId="4",
                dub = "I... I... I Love you",
                player = player4,
                preRoundScore =  1250,
                currentRoundScore = 1500,
                totalScore = 1234,
                votes = new List<PlayerVoteInfo>
                    {
                        new PlayerAndColor("", "+3 Audience", GameDataHelper.audienceColor, null, -1).ToPlayerVoteInfo()
                    }
            },
            new LeaderboardEntry()
            {
                userId="5",
                dub = "Can I talk to you for a moment about alt coins and why they're a wise investment?",
                player = player5,
                preRoundScore =  500,
                currentRoundScore = 1000,
                totalScore = 9876,
                votes = new List<PlayerVoteInfo>
                    {
                        player6.ToPlayerVoteInfo()
                    }
            },
            new LeaderboardEntry()
            {
                userId="6",
                dub = "A whole airplane built out of the black box?",
                player = player6,
                preRoundScore =  1000,
                currentRoundScore = 2000,
                totalScore = 5000,
                isRiffForMe = true,
                votes = new List<PlayerVoteInfo>
                    {
                        player5.ToPlayerVoteInfo(),
                        player1.ToPlayerVoteInfo()
                    }
            }
        };
    }

    void Awake()
    {
        // The new GameDataHelper is not stored, so whatever it sets up has to happen inside its
        // constructor, before the coroutine starts.
        new GameDataHelper();
        StartCoroutine( Test() );
        // This runs in Awake, so the fade starts at scene load, before the coroutine's
        // quarter-second wait ends.
        Singleton<LivingRoomUi>.Instance.FadeOnOverlay(0.0f);  // don't cut to black at the beginning, instead fade it in
    }

    IEnumerator Test()
    {
        yield return Yielders.Get(0.25f);

        RoundResultsUi roundResultsUi = FindObjectOfType<RoundResultsUi>();
        // Yielding the nested StartCoroutine makes Test resume only after DisplayResults has
        // finished.
        yield return StartCoroutine(roundResultsUi.DisplayResults(TEST_DATA, roundNumber, lastRound));
    }
}
