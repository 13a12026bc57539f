/*
 * Carries a player's id, name, color and vote rank, and converts lists of them to and from
 * dictionary arrays keyed playerId, name, r, g, b and rank.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerVoteInfo {
    public string playerId;
    public string name;
    public Color color;
    public int voteRank;

    public PlayerVoteInfo() { }

    /// <summary>
    /// Leaves playerId null and voteRank 0.
    /// </summary>
    public PlayerVoteInfo(string name, Color c) {
        this.name = name;
        color = c;
    }

    /// <summary>
    /// Color alpha is not written.
    /// </summary>
    public static Dictionary<string, object>[] Serialize(
        List<PlayerVoteInfo> voteInfo) {
        var data =
            new List<Dictionary<string, object>>();

        for (var i = 0; i < voteInfo.Count; i++) {
            var present = voteInfo[i];

            var one = new Dictionary<string, object> {
                { "playerId", present.playerId },
                { "name", present.name },
                { "r", present.color.r },
                { "g", present.color.g },
                { "b", present.color.b },
                { "rank", present.voteRank }
            };

            data.Add(one);
        }

        return data.ToArray();
    }

    /// <summary>
    /// r, g and b must come back as float and rank as int, or the unboxing casts throw.
    /// </summary>
    public static List<PlayerVoteInfo> Deserialize(
        object data) {
        var loadedPlayers =
            (Dictionary<string, object>[])data;

        var players =
            new List<PlayerVoteInfo>();

        for (var i = 0; i < loadedPlayers.Length; i++) {
            var player = loadedPlayers[i];

            var p = new PlayerVoteInfo {
                playerId = (string)player["playerId"],
                name = (string)player["name"],
                color = new Color(
                    (float)player["r"],
                    (float)player["g"],
                    (float)player["b"]
                ),
                voteRank = (int)player["rank"]
            };

            players.Add(p);
        }

        return players;
    }
}
