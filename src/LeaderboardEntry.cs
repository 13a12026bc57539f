/*
 * One player's round result: dub, scores, votes and unlocked achievements. It converts to a flat
 * analytics dictionary and to a short-keyed dictionary for streaming clients. ParsePhotonEvent
 * reads that short-keyed form back from a Photon event, so the keys on both sides must stay the
 * same.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

public class LeaderboardEntry
{
    public string userId;
    public PlayerAndColor player;
    public string dub;
    public int preRoundScore;
    public int currentRoundScore;
    public int totalScore;
    public int audienceVotes;
    public List<PlayerVoteInfo> votes = new List<PlayerVoteInfo>();
    public string voClip;
    public int vhsIndex = -1;
    public string creditsTitle;
    public List<Achievement> unlockedAchievements = new List<Achievement>();
    public bool isRiffForMe;

    public Dictionary<string, object> ToEventDict()
    {
        return new Dictionary<string, object>()
        {
            {"userId", userId},
            {"score", currentRoundScore},
            {"numVotes", votes?.Count ?? audienceVotes},
            {"audienceVotes", audienceVotes},
            {"rank0Votes", GetRankVoteCount(0)},
            {"rank1Votes", GetRankVoteCount(1)},
            {"rank2Votes", GetRankVoteCount(2)},
        };
    }

    public int GetRankVoteCount(int rank)
    {
        // Counts votes at one rank that carry a player id; a null list gives 0.
        return votes?.Count(x => x.playerId != null && x.voteRank == rank) ?? 0;
    }

    public Dictionary<string, object> ToStreamingClientDict()
    {
        var streamEntryInfo = new Dictionary<string, object>()
        {
            {"i", userId},
            {"d", dub},
            {"p", preRoundScore},
            {"c", currentRoundScore},
            {"t", totalScore},
            {"r4m", isRiffForMe},
            {"vhs", vhsIndex},
        };
        // Optional keys are written only when they hold data, which keeps the payload small; the
        // parser treats them as optional.
        if (unlockedAchievements.Count > 0)
            streamEntryInfo["u"] = unlockedAchievements.Select(x => (byte) x).ToArray();
        if (votes != null && votes.Count > 0)
            streamEntryInfo["v"] = PlayerVoteInfo.Serialize(votes);
        if (!string.IsNullOrWhiteSpace(voClip))
            streamEntryInfo["o"] = voClip;
        if (!string.IsNullOrWhiteSpace(creditsTitle))
            streamEntryInfo["ct"] = creditsTitle;
        
        return streamEntryInfo;
    }

    public static List<LeaderboardEntry> ParsePhotonEvent(EventData photonEvent)
    {
        // The explicit casts throw InvalidCastException if the payload types differ from what
        // ToStreamingClientDict wrote.
        var roundResultData = (Dictionary<string, object>[]) photonEvent.CustomData;
        var leaderboardEntries = new List<LeaderboardEntry>();
        foreach (Dictionary<string, object> roundResult in roundResultData)
        {
            var userId = (string) roundResult["i"];
            var entry = new LeaderboardEntry()
            {
                userId = userId,
                player = GameDataHelper.Instance.GetPlayerAndColor(userId),
                dub = (string) roundResult["d"],
                preRoundScore = (int) roundResult["p"],
                currentRoundScore = (int) roundResult["c"],
                totalScore = (int) roundResult["t"],
                voClip = (string) roundResult.Get("o", null),
                creditsTitle = (string) roundResult.Get("ct", null),
                isRiffForMe = (bool) roundResult.Get("r4m", false),
                vhsIndex = (int) roundResult.Get("vhs", -1)
            };

            if (roundResult.ContainsKey("u"))
                entry.unlockedAchievements = ((byte[]) roundResult["u"]).Select(i => (Achievement) i).ToList();
            if (roundResult.ContainsKey("v"))
                entry.votes = PlayerVoteInfo.Deserialize(roundResult["v"]);
            
            leaderboardEntries.Add(entry);
        }

        return leaderboardEntries;
    }
}
