using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using EventType = LocalPlayWebGameManager.LocalPlayEventType;

/// <summary>Players' phones (the web page) as the host sees them: Photon remote peers that join the room with their
/// player id property (WTD_PLAYER_ID, as the host reads it with GetInternalPlayerID), send the lobby's events to the
/// master client and read what the host sent them.</summary>
public static class Phones
{
    /// <summary>A phone that joins the room now; playerId is the page's own player id (a new one if not given).</summary>
    public static RemotePeer Join(string roomCode, string nickName, string playerId = null)
    {
        playerId = playerId ?? "phone-" + nickName + "-" + Guid.NewGuid().ToString("N").Substring(0, 6);
        var phone = new RemotePeer(nickName, Guid.NewGuid().ToString());   // each page load is a new Photon user
        phone.SetCustomProperties(new Hashtable { { "WTD_PLAYER_ID", playerId } });
        if (!phone.JoinRoom(roomCode)) throw new InvalidOperationException(nickName + " could not join " + roomCode + ": " + phone.LastErrorCode);
        return phone;
    }

    public static string PlayerId(this RemotePeer phone) => (string)phone.LocalPlayer.CustomProperties["WTD_PLAYER_ID"];

    /// <summary>An event to the host (the master client), as the page sends them.</summary>
    public static bool Send(this RemotePeer phone, EventType type, object content = null) =>
        phone.RaiseEvent((byte)type, content, new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient });

    public static List<EventData> Got(this RemotePeer phone, EventType type) => phone.ReceivedWithCode((byte)type);

    /// <summary>The room's "player_name_list" as a phone sees it now.</summary>
    public static string[] NameList(this RemotePeer phone) =>
        phone.CurrentRoom?.CustomProperties["player_name_list"] as string[] ?? new string[0];
}
