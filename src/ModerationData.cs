/// <summary>
/// Serializable payload types for moderation messages. Types deriving from ClientModerationEvent
/// carry a password, which IsPasswordValid compares against the moderation password in the saved
/// game settings.
/// </summary>
[System.Serializable]
public class ClientModerationEvent
{
    public string password;

    /// <summary>
    /// This is an exact, case-sensitive string comparison.
    /// </summary>
    public bool IsPasswordValid()
    {
        return password == SaveDataManager.Instance.GetGameSettings().moderationPassword;
    }
}

[System.Serializable]
public class VerifyModerationPasswordEvent : ClientModerationEvent
{
    public string playerId;
}

[System.Serializable]
public class ModerationPlayerEvent
{
    public string playerId;
}

[System.Serializable]
public class ModerationApprovalEvent : ClientModerationEvent
{
    public bool rejected;
    public string playerID;
    public string id;
}
