/*
 * Wraps one payload for the spectator screens as an event type plus a json string, then sends the
 * wrapper itself as json through Photon. The receiver reads eventType to choose the class it
 * passes to GetEventObject.
 */
using System;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;

/// <summary>
/// Photon event wrapper for streaming client.
/// Lets multiple streaming clients handle different events.
/// If it is relevant to a streaming client, it is fired via photon.
/// </summary>
[Serializable]
public class StreamingClientEvent
{
    /// <summary>
    /// Type of event fired.
    /// </summary>
    public StreamingClientEventType eventType;

    /// <summary>
    /// Serialized json for event object.
    /// </summary>
    public string json;

    /// <summary>
    /// Generic constructor.
    /// </summary>
    /// <param name="eventType">Type of event</param>
    /// <param name="eventObject">Json event object serialized or null if not needed.</param>
    public StreamingClientEvent(StreamingClientEventType eventType
        , System.Object eventObject = null)
    {
        this.eventType = eventType;
        // The payload becomes json nested inside the wrapper's json; a null payload leaves json
        // null for events that carry only their type.
        json = eventObject != null ? JsonUtility.ToJson(eventObject) : null;
    }

    /// <summary>
    /// Deserialize the json and returns the object of underlying type.
    /// </summary>
    /// <typeparam name="T">Must match the type stored on the json</typeparam>
    /// <returns>Event object</returns>
    public T GetEventObject<T>()
    {
        // T must be the class the payload was built from; JsonUtility fills only fields whose
        // names match, so a wrong T gives an object with default fields.
        return JsonUtility.FromJson<T>(json);
    }

    /// <summary>
    /// Raises event for streaming client. 
    /// Used in the editor and dev console quite frequently to test streaming client and simulate scenarios used in the game.
    /// </summary>
    /// <param name="raiseEventOptions">Photon event target options or null for default options.</param>
    /// <param name="sendOptions">Photon send onption or null for default option.</param>
    public void RaiseEvent(RaiseEventOptions raiseEventOptions = null
        , SendOptions? sendOptions = null)
    {
        if(eventType == StreamingClientEventType.WaitingForDubInputCountdown
            || eventType == StreamingClientEventType.SubmissionPlaybackById)
        {
            // Only these two types pass their options through the clip version helper; every other
            // type uses the caller's options as given.
            raiseEventOptions = LocalPlayWebGameManager.GetRaiseEventOptionsForClipVersionMismatch(raiseEventOptions);
        }

        // Every wrapper goes out under the same event code, so receivers tell events apart only by
        // eventType; missing options fall back to the default target and reliable sending.
        PhotonNetwork.RaiseEvent((byte)LocalPlayWebGameManager.LocalPlayEventType.StreamingClientEvent, JsonUtility.ToJson(this)
            , raiseEventOptions ?? LocalPlayWebGameManager.DEFAULT_EVENT_OPTIONS
            , sendOptions ?? SendOptions.SendReliable);
    }
}
