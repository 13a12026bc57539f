/*
 * Shows one achievement row: an icon chosen by unlock state, plus the title and description in
 * upper case. The row redraws when an achievement is assigned and every time it is enabled, so
 * reopening the list shows current unlocks.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AchievementUiEntry : MonoBehaviour
{
    [SerializeField] private Image _icon;
    [SerializeField] private TMP_Text _title;
    [SerializeField] private TMP_Text _description;
    [SerializeField] private GameObject _separator;

    /// <summary>
    /// Stays null until SetAchievement is called. The OnEnable that runs during Instantiate, before
    /// SetAchievement, therefore draws nothing.
    /// </summary>
    private Achievement? _achievement = null;

    public void SetAchievement(Achievement achievement)
    {
        _achievement = achievement;
        DisplayAchievement();    
    }

    private void OnEnable()
    {
        DisplayAchievement();
    }

    public void HideSeparator()
    {
        _separator.SetActive(false);
    }

    public void DisplayAchievement()
    {
        if (!_achievement.HasValue)
        {
            return;
        }

        // Unlock state comes from AchievementManager, so the row shows whatever the active backend
        // reports. With the no-op backend, every row looks locked.
        if (AchievementManager.IsAchievementUnlocked((Achievement)_achievement))
        {
            // The sprite may be null when the icon holder has no mapping for this achievement.
            _icon.sprite = AchievementIconHolder.Instance.GetUnlockedImage((Achievement)_achievement);
        }
        else
        {
            _icon.sprite = AchievementIconHolder.Instance.GetLockedImage((Achievement)_achievement);
        }

        _title.text = AchievementPopup.GetAchievementDisplayName((Achievement)_achievement).ToUpper();
        _description.text = AchievementPopup.GetAchievementDescription((Achievement)_achievement).ToUpper();
    }
}
