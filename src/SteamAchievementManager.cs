/*
 * Backend for the Steamworks user stats API. It requests the player's stats each frame until the
 * request is accepted. When the stats callback arrives, it caches every Stat and Achievement by
 * its enum name. Unlocks write to Steam and set a flag that makes Update call StoreStats until
 * that call succeeds. Until stats arrive, unlocks and SetStat do nothing and every achievement
 * reads as locked.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

public class SteamAchievementManager : MonoBehaviour, IAchievementManager
{
    private static SteamAchievementManager s_instance;
    /// <summary>
    /// AddComponent runs Awake at once, and Awake assigns s_instance, so later reads return the
    /// same object.
    /// </summary>
    public static SteamAchievementManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                return new GameObject("SteamAchievementManager").AddComponent<SteamAchievementManager>();
            }
            else
            {
                return s_instance;
            }
        }
    }

    private CGameID _gameID;
    private bool _requestedStats;
    private bool _statsValid;
    private bool _needToStoreStats;
    private Callback<UserStatsReceived_t> _userStatsReceieved;

    /// <summary>
    /// Cache of unlock state keyed by enum value. Awake seeds every value with false.
    /// </summary>
    private Dictionary<Achievement, bool> _achievementUnlockedMap = new Dictionary<Achievement, bool>();
    private Dictionary<Stat, int> _statValueMap = new Dictionary<Stat, int>();

    private void Awake()
    {
        // Only the first instance survives and persists across scene loads. Later instances
        // destroy their GameObject.
        if (s_instance != null && s_instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        s_instance = this;
        DontDestroyOnLoad(this.gameObject);

        foreach (var achievement in System.Enum.GetValues(typeof(Achievement)))
        {
            Achievement a = (Achievement) achievement;
            _achievementUnlockedMap[a] = false;
        }
    }

    private void OnEnable()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }
        
        _gameID = new CGameID(SteamUtils.GetAppID());
        // The callback handle is kept in a field, and OnEnable resets the request state so that
        // stats are requested again.
        _userStatsReceieved = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        _requestedStats = false;
        _statsValid = false;
    }

    private void Update()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        if (!_requestedStats)
        {
            // RequestCurrentStats is retried every frame until it returns true.
            _requestedStats = SteamUserStats.RequestCurrentStats();
        }

        if (_needToStoreStats)
        {
            // StoreStats is retried every frame while it returns false, and the flag clears after
            // a successful call.
            _needToStoreStats = !SteamUserStats.StoreStats();
        }
    }

    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        Debug.Log("OnUserStatsReceived");
        // Ignores stats callbacks for other app IDs. A result other than OK leaves _statsValid
        // false.
        if ((ulong)_gameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultOK == pCallback.m_eResult)
            {
                _statsValid = true;

                int val = default;
                
                foreach (var stat in System.Enum.GetValues(typeof(Stat)))
                {
                    Stat s = (Stat) stat;
                    // Steam names must match the enum names exactly. A stat that Steam does not
                    // return gets no entry, and SetStat then ignores it.
                    if (SteamUserStats.GetStat(s.ToString(), out val))
                    {
                        _statValueMap[s] = val;
                    }
                }

                foreach (var achievement in System.Enum.GetValues(typeof(Achievement)))
                {
                    Achievement a = (Achievement) achievement;
                    bool ach = false;
                    if (SteamUserStats.GetAchievement(a.ToString(), out ach))
                    {
                        _achievementUnlockedMap[a] = ach;
                    }
                }
            }
        }
    }

    public bool UnlockAchievement(Achievement achievement)
    {
        // Returns false before stats have arrived, and also when the achievement is already
        // unlocked. True means this call set it.
        if (!_statsValid)
        {
            return false;
        }

        if (IsAchievementUnlocked(achievement))
        {
            return false;
        }
        
        SteamUserStats.SetAchievement(achievement.ToString());
        _needToStoreStats = true;
        _achievementUnlockedMap[achievement] = true;

        return true;
    }

    public void SetStat(Stat stat, int value)
    {
        // SetStat only ever raises a stat. A value below the one read when the stats arrived is
        // dropped. For example, with a stored 5, a call with 3 is ignored and a call with 7 is
        // written. The value is only set locally here and is uploaded by the next StoreStats,
        // which runs after an unlock.
        if (!_statsValid || !_statValueMap.ContainsKey(stat))
        {
            return;
        }

        if (value < _statValueMap[stat])
        {
            return;
        }
        
        SteamUserStats.SetStat(stat.ToString(), value);
    }

    public bool IsAchievementUnlocked(Achievement achievement)
    {
        // An achievement missing from the map reads as locked.
        if (!_achievementUnlockedMap.ContainsKey(achievement))
        {
            return false;
        }
        return _achievementUnlockedMap[achievement];
    }
}
