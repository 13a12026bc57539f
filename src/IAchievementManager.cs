/// <summary>
/// Unlocks and checks achievements by enum value, and sets integer stat values.
/// </summary>
public interface IAchievementManager {
    bool UnlockAchievement(Achievement achievement);

    bool IsAchievementUnlocked(Achievement achievement);

    void SetStat(Stat stat, int value);
}
