/*
 * Plain serializable payload classes describing round events for screens that follow the game:
 * chat blocks, end of game, achievements, kicks, waiting lists, countdowns, voice lines and
 * submissions. None of them has behaviour; StreamingClientEvent turns one into json, wraps it with
 * an event type and sends it over Photon, and the receiver reads it back with the matching class.
 * JsonUtility does the conversion, so the public fields declared here are what travel, and derived
 * classes such as the vote countdown and the kick event carry their base fields too.
 */
using Crosstales.RTVoice.Model.Enum;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;

/// <summary>
/// Indicates a call to "/ps4chatblock" has succeeded in blocking chat for two players.
/// Note: games use Steam/rocket chat, which gets blocked through their playform own APIs.
/// </summary>
[Serializable]
public class Ps4ChatBlockedEvent
{

    /// <summary>
    /// The blocking user's uid.
    /// </summary>
    public string blockedByUid;

    /// <summary>
    /// The blocked user's uid.
    /// </summary>
    public string blockedUid;
}

/// <summary>
/// Indicates a call to "/vcblock" has succeeded in blocking chat for two players.
/// </summary>
[Serializable]
public class VoiceChatBlockedEvent
{

    /// <summary>
    /// The blocking user's chat Id (or Open Id for console or App Id for the browser).
    /// </summary>
    public string blockedByChatId;

    /// <summary>
    /// The blocked user's chat Id (or Open Id for console or App Id for the browser).
    /// </summary>
    public string blockedChatId;
}

// Indiciates the game has ended.
[Serializable]
public class StreamingClientEndOfGameEvent
{
    /// <summary>
    /// Achievements that were unlocked for the last game played.
    /// </summary>
    public List<Achievement> achievements;
    
    /// <summary>
    /// Number of times the same, active players has played in a row.
    /// </summary>
    public int samePlayerCount;
}

// Indicates the incomplete achievements that were unlocked.
[Serializable]
public class StreamingClientUnlockAchievementEvent
{
    /// <summary>
    /// Achievements that were unlocked for the last game played.
    /// </summary>
    public Achievement achievement;
}

// Event for everything that uses the playerId
[Serializable]
public class StreamingClientPlayerSpecificEvent
{

    /// <summary>
    /// Optional. Indicates the player the event was in relation to.
    /// </summary>
    public string playerId;
}

// Kicks a client 
// Most likely only used to kick the riffer masterclient in a play with friends game.
[Serializable]
public class StreamingClientKickClientEvent : StreamingClientPlayerSpecificEvent
{
    /// <summary>
    /// JsonUtility writes the enum as its underlying number, so sender and receiver must share the
    /// same enum definition; the player to kick comes from the inherited playerId.
    /// </summary>
    public StreamingClientKickClientType kickType;
}

// Updates list of players waiting to dub for the clip
[Serializable]
public class StreamingClientUpdateWaitingForPlayerListEvent
{

    /// <summary>
    /// List of player names waiting.
    /// </summary>
    public List<string> playerNames;

    /// <summary>
    /// Name of clip players are waiting for.
    /// </summary>
    public string clipName;

    /// <summary>
    /// Number of viewers waiting for the next game to start.
    /// </summary>
    public int audienceCount;
}

// Starting game countdown animation state in WTD
[Serializable]
public class StreamingStartingGameCountEvent
{
    /// <summary>
    /// Amount to countdown.
    /// </summary>
    public int countdown;
}

/// <summary>
/// Sends countdown to the top-screen counter.
/// </summary>
[Serializable]
public class StreamingClientDubInputCountdownEvent
{

    /// <summary>
    /// Pre-recorded vo name. Will show "The movie ended no one wins" if missing.
    /// </summary>
    public string vo;

    /// <summary>
    /// Countdown amount.
    /// </summary>
    public int countdown;

    /// <summary>
    /// SFX to play at the start of the countdown.
    /// </summary>
    public System.Nullable<byte> sfx;
}

/// <summary>
/// Sent to the streaming client when everyone has submitted a dub and has been approved.
/// Signals the streaming client to show one final entry in top displayed list and goes to vote state.
/// </summary>
[Serializable]
public class StreamingClientVoteCountdownEvent : StreamingClientDubInputCountdownEvent
{

    /// <summary>
    /// Player Ids in order of their submission.
    /// </summary>
    public List<string> playerIDs;
}

// PLays a pre-recorded vo
[Serializable]
public class PlayVoEvent
{
    /// <summary>
    /// Pre-recorded vo name. Will show "The movie ended no one wins" if missing.
    /// </summary>
    public string vo;
}

/// <summary>
/// Names a submission by id alone; the payload holds no text or audio, so the receiving side has to
/// find the submission by that id.
/// </summary>
[Serializable]
public class RemoteClientPlaySubmissionEvent
{
    public string id;
}

/// <summary>
/// Event sent to streaming client displaying a riff for me submission.
/// Can be hidden or shown based on player settings toggle to show play riff for me audio.
/// </summary>
[Serializable]
public class RiffForMeSubmissionEvent
{

    /// <summary>
    /// Data for play riff for me submitted by a player
    /// </summary>
    public LocalPlayWebGameManager.LocalPlayDubSubmission sub;
}

/// <summary>
/// Event sent to streaming client displaying a write-a-riff submission.
/// Can be hidden or shown based on player settings toggle to show write-a-riff audio.
/// </summary>
[Serializable]
public class WriteARiffSubmissionEvent
{

    /// <summary>
    /// Data for write-a-riff submitted by a player
    /// </summary>
    public LocalPlayWebGameManager.LocalPlayDubSubmission sub;
}

/// <summary>
/// Indicates that a dub was rejected by a moderator.
/// </summary>
[Serializable]
public class RiffRejectedEvent
{

    /// <summary>
    /// Id of the submission rejected.
    /// </summary>
    public string id;
}
