/*
 * Pairs each achievement with an unlocked and a locked sprite, taking them by matching index from
 * three Inspector arrays, and serves them to the popup and the list entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AchievementIconHolder : Singleton<AchievementIconHolder>
{
    [SerializeField] private Achievement[] _achievements;
    [SerializeField] private Sprite[] _unlockedImages;
    [SerializeField] private Sprite[] _lockedImages;

    private Dictionary<Achievement, Sprite> _unlockedImageMap = new Dictionary<Achievement, Sprite>();
    private Dictionary<Achievement, Sprite> _lockedImageMap = new Dictionary<Achievement, Sprite>();

    private void Awake()
    {
        // Arrays are matched by position, so _unlockedImages and _lockedImages must hold at least
        // as many sprites as _achievements, in the same order. A duplicated achievement keeps the
        // sprites from its last slot.
        for (int i = 0; i < _achievements.Length; i++)
        {
            Achievement achievement = _achievements[i];
            _unlockedImageMap[achievement] = _unlockedImages[i];
            _lockedImageMap[achievement] = _lockedImages[i];
        }
    }

    public Sprite GetUnlockedImage(Achievement achievement)
    {
        // An achievement with no mapping makes the dictionary throw, and that is turned into a
        // null sprite here and in GetLockedImage.
        try
        {
            return _unlockedImageMap[achievement];
        }
        catch (Exception e)
        {
            return null;
        }
    }

    public Sprite GetLockedImage(Achievement achievement)
    {
        try
        {
            return _lockedImageMap[achievement];
        }
        catch (Exception e)
        {
            return null;
        }
    }
}
