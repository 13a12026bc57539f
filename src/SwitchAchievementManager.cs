/// <summary>
/// Keeps unlocked achievements in the local save data list and saves right after each new unlock.
/// It also shows the unlock popup itself. Stats are ignored, and UnlockAchievement returns true
/// only for an achievement that was not in the list before.
/// </summary>
public class SwitchAchievementManager : IAchievementManager
{
    public bool IsAchievementUnlocked(Achievement achievement)
    {
        return SaveDataManager.Instance.GetSaveData().unlockedAchievements.Contains(achievement);
    }

    public void SetStat(Stat stat, int value)
    {
        // Noop
    }

    public bool UnlockAchievement(Achievement achievement)
    {
        if (IsAchievementUnlocked(achievement))
        {
            return false;
        }

        var saveData = SaveDataManager.Instance.GetSaveData();
        saveData.unlockedAchievements.Add(achievement);
        SaveDataManager.Instance.Save();
        AchievementPopup.Instance.AchievementUnlocked(achievement);

        return true;
    }
}
