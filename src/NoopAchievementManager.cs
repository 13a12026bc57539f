/// <summary>
/// Fallback backend that stores nothing: every query reports locked and every unlock reports
/// failure.
/// </summary>
public class NoopAchievementManager : IAchievementManager
{
    public bool IsAchievementUnlocked(Achievement achievement)
    {
        return false;
    }

    public void SetStat(Stat stat, int value)
    {
        
    }

    public bool UnlockAchievement(Achievement achievement)
    {
        return false;
    }
}
