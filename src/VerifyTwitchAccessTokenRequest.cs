/*
 * Holds a Twitch access token in one serializable field for sending.
 */
using System;
using UnityEngine;

/// <summary>
/// Represents an API request data class that can be converted to JSON.
/// </summary>
[Serializable]
public class VerifyTwitchAccessTokenRequest
{
    public string twitchAccessToken;
}
