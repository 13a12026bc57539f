/*
 * Holds one player's id, name, color, character index, activity sound and active flag. It converts
 * lists of players to and from arrays of string-keyed dictionaries. Serialize writes the color as
 * r, g and b floats and the clip by its name. Deserialize casts each value back and resolves the
 * clip name through AudioManager, so both sides must agree on the keys and the value types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

public class PlayerAndColor {
    public string playerId;
    public string name;
    public Color color;
    public int characterIndex;
    public AudioClip audioClip;
    public bool isActive = true;
    private static readonly Random random = new();

    public PlayerAndColor(
        string playerId,
        string name, Color color,
        AudioClip clip = null,
        int characterIndex = -1) {
        this.playerId = playerId;
        this.name = name;
        this.color = color;
        this.characterIndex = characterIndex;
        audioClip = clip;
    }

    /// <summary>
    /// Only the id, name and color carry over; voteRank stays 0.
    /// </summary>
    public PlayerVoteInfo ToPlayerVoteInfo() {
        return new PlayerVoteInfo {
            playerId = playerId,
            name = name,
            color = color
        };
    }

    public bool IsRiffBot() {
        return playerId == RtConstants.RIFF_BOT_PLAYER_ID;
    }

    public bool IsTwitchChat() {
        return playerId == RtConstants.TWITCH_CHAT_PLAYER_ID;
    }

    /// <summary>
    /// Alpha is not written, and a null clip is stored as a null name.
    /// </summary>
    public static Dictionary<string, object>[] Serialize(
        List<PlayerAndColor> players) {
        var data = new List<Dictionary<string, object>>();

        for (var i = 0; i < players.Count; i++) {
            var present = players[i];

            var one = new Dictionary<string, object> {
                { "playerId", present.playerId },
                { "name", present.name },
                { "r", present.color.r },
                { "g", present.color.g },
                { "b", present.color.b },
                { "charIndex", present.characterIndex },
                {
                    "audio",
                    present.audioClip != null
                        ? present.audioClip.name
                        : null
                },
                { "active", present.isActive }
            };

            data.Add(one);
        }

        return data.ToArray();
    }

    /// <summary>
    /// Unboxing casts throw InvalidCastException if a value comes back as another numeric type,
    /// such as a double for r; a missing key other than active throws KeyNotFoundException.
    /// </summary>
    public static List<PlayerAndColor> Deserialize(object data) {
        var loadedPlayers =
            (Dictionary<string, object>[])data;

        var players = new List<PlayerAndColor>();

        for (var i = 0; i < loadedPlayers.Length; i++) {
            var player = loadedPlayers[i];

            // Unity's three-argument Color sets alpha to 1.
            var p = new PlayerAndColor(
                (string)player["playerId"],
                (string)player["name"],
                new Color(
                    (float)player["r"],
                    (float)player["g"],
                    (float)player["b"]
                ),
                AudioManager.Instance.GetPlayerActivityClip(
                    (string)player["audio"]),
                (int)player["charIndex"]);

            // Passes true as the fallback for data without an active key.
            p.isActive =
                (bool)player.Get("active", true);

            players.Add(p);
        }

        return players;
    }
}
