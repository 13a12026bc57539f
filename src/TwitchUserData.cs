/*
 * JSON shape of a Helix users reply: a data array of users.
 */
using System;

[Serializable]
public class TwitchUserData
{
    public TwitchUserInfo[] data;
}

[Serializable]
public class TwitchUserInfo
{
    public string id;
    public string display_name;
}
