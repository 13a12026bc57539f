/*
 * Wraps a moderation payload as a type tag plus JSON text and sends it as a Photon event under the
 * ModerationEvent code, with default event and send options.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

[System.Serializable]
public class ModerationEvent
{
    public ModerationEventType eventType;
    public string json;

    public ModerationEvent(ModerationEventType eventType, object eventObject = null)
    {
        this.eventType = eventType;
        // The payload is serialized once here, so later changes to the passed object are not
        // reflected.
        this.json = eventObject != null ? JsonUtility.ToJson(eventObject) : null;
    }

    public T GetEventObject<T>()
    {
        return JsonUtility.FromJson<T>(json);
    }

    public void RaiseEvent(RaiseEventOptions raiseEventOptions = null, SendOptions? sendOptions = null)
    {
        // The whole wrapper, including the already-serialized json, is serialized again. Receivers
        // therefore parse twice: once for the wrapper, then through GetEventObject for the
        // payload. Sends default to reliable delivery.
        PhotonNetwork.RaiseEvent((byte)LocalPlayWebGameManager.LocalPlayEventType.ModerationEvent, JsonUtility.ToJson(this),
            raiseEventOptions ?? LocalPlayWebGameManager.DEFAULT_EVENT_OPTIONS,
            sendOptions ?? SendOptions.SendReliable);
    }
}
