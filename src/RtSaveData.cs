/*
 * Holds one account's saved progress and game settings, which SaveDataManager writes to and reads
 * from a JSON file with Newtonsoft.Json. Init fills any list left null, so it can safely run both
 * after construction and again after loading. The serializer's callbacks bring older files up to
 * date. Before the JSON values are applied, settings are reset to fixed values. After loading,
 * pick-a-riff paths are renamed and the old riff-for-me lists are folded into a per-path count
 * table. SaveDataGameSettings.Init then tidies the values: it fills unset visibility and filter
 * choices, clamps round and timer settings, and gives the account a lasting id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.CrashReportHandler;

[Serializable]
public class RtSaveData
{
    public SaveDataGameSettings settings;
    public List<string> lifetimeViewedClips = new List<string>();
    public List<string> recentlyUsedClips = new List<string>();
    public int completedGameCount = 0;
    public List<Achievement> unlockedAchievements = new List<Achievement>();
    public bool hasCycledClips = false;
    public string twitchChatAccessToken;
    public List<string> lifeTimePickARiff = new List<string>();
    public List<string> recentlyUsedPickARiff = new List<string>();
    public Dictionary<string, int> riffForMeCounts = new Dictionary<string, int>();
    public List<string> lifetimeRiffForMe = new List<string>();
    public List<string> recentlyUsedRiffForMe = new List<string>();


    public RtSaveData()
    {
        Init();
    }

    /// <summary>
    /// Only nulls are replaced, so calling Init repeatedly never discards data; a list stored as
    /// null in the file is repaired here.
    /// </summary>
    public void Init()
    {
        if (settings == null)
        {
            settings = new SaveDataGameSettings();
        }
        settings.Init();
        if (recentlyUsedClips == null)
            recentlyUsedClips = new List<string>();
        if (unlockedAchievements == null)
            unlockedAchievements = new List<Achievement>();
        if (lifetimeViewedClips == null)
            lifetimeViewedClips = new List<string>();
        if (lifetimeRiffForMe == null)
            lifetimeRiffForMe = new List<string>();
        if (recentlyUsedRiffForMe == null)
            recentlyUsedRiffForMe = new List<string>();
        if (lifeTimePickARiff == null)
            lifeTimePickARiff = new List<string>();
        if (recentlyUsedPickARiff == null)
            recentlyUsedPickARiff = new List<string>();
    }

    /// <summary>
    /// Runs after the serializer has filled every field, so the conversions see the values read
    /// from the file.
    /// </summary>
    [OnDeserialized]
    internal void OnDeserializedMethod(StreamingContext context)
    {
        recentlyUsedPickARiff = ConvertWavToTxt(recentlyUsedPickARiff);
        lifeTimePickARiff = ConvertWavToTxt(lifeTimePickARiff);
        ConvertToRiffForMeCounts();
    }

    private void ConvertToRiffForMeCounts()
    {
        if (riffForMeCounts == null)
        {
            riffForMeCounts = new Dictionary<string, int>();
        }

        // Skips the conversion once any counts exist, so it runs at most once per save file.
        // Example: recent ["a.txt","b.txt"] becomes {a.txt:1, b.txt:1}, and both riff-for-me lists
        // are emptied; a repeated path still counts 1.
        if (riffForMeCounts.Count > 0)
        {
            return;
        }

        if (recentlyUsedRiffForMe == null || recentlyUsedRiffForMe.Count == 0)
        {
            return;
        }

        foreach (string path in recentlyUsedRiffForMe)
        {
            riffForMeCounts[path] = 1;
        }

        recentlyUsedRiffForMe = new List<string>();
        lifetimeRiffForMe = new List<string>();
    }

    public void IncrementRiffForMeCount(string path)
    {
        riffForMeCounts[path] = riffForMeCounts.GetOrElse(path, 0) + 1;
    }

    /// <summary>
    /// Drops null entries and replaces ".wav" with ".txt" anywhere in a path, e.g. "riffs/a.wav"
    /// becomes "riffs/a.txt"; a null or empty list is returned as given.
    /// </summary>
    private List<string> ConvertWavToTxt(List<string> list)
    {
        if (list == null || list.Count == 0)
        {
            return list;
        }

        return list.Where(x => x != null).Select(x => x.Replace(".wav", ".txt")).ToList();
    }
}

[Serializable]
public class SaveDataGameSettings
{
    public string userId = null;
    [DefaultValue(true)]
    public bool allowClientManagement = true;

    [DefaultValue(true)]
    public bool showAllSubtitles = true;
    [DefaultValue(true)]
    public bool showRiffSubtitles = true;
    [DefaultValue(true)]
    public bool includeRiffBotPlayer = true;
    [DefaultValue(false)]
    public bool badWordFilter = false;
    [DefaultValue(5)]
    public int numberOfRounds = 5;
    [DefaultValue(10)]
    public int masterVolume = 10;
    [DefaultValue(10)]
    public int musicVolume = 10;
    [DefaultValue(10)]
    public int voiceOverVolume = 10;
    [DefaultValue(10)]
    public int videoVolume = 10;
    [DefaultValue(10)]
    public int sfxVolume = 10;
    [DefaultValue(10)]
    public int riffVolume = 10;
    [DefaultValue(10)]
    public int riffSfxVolume = 10;
    [DefaultValue(60)]
    public int enterRiffTime = 45;
    [DefaultValue(30)]
    public int voteTime = 30;
    [DefaultValue(false)]
    public bool hideRoomCode = false;
    [DefaultValue(false)]
    public bool riffForMeTts = false;
    [DefaultValue(true)]
    public bool allowAudience = true;
    [DefaultValue(false)]
    public bool kickInactiveAudienceMembers = false;
    [DefaultValue(false)]
    public bool requireTwitchLogin = false;
    public int showUpdatedOptionsVersion = 1;
    [DefaultValue(9)]
    public int lastSeenWhatsNewVersion = 9;
    [DefaultValue(true)]
    public bool voiceChatEnabled = true;
    [DefaultValue(5)]
    public int voiceChatVolume = 5;
    public bool allowSleepDisable = true;
    public bool repeatClip = false;
    public bool allowRemotePlay = true;
    public bool allowJoinMidGame = true;
    public bool delayBetweenRiffs = false;
    public bool useNativeTts = false;
    public string twitchIntegrationChannel;
    public bool useTwitchIntegration = false;
    public bool allowRankedVoting = false;
    [DefaultValue(true)]
    public bool progressiveScoring = true;
    [DefaultValue(true)]
    public bool allowRiffForMe = true;
    public GameMode gameMode;
    public GameVisibility visibility;
    public string moderationPassword;
    public bool muteDuringClipPlayback = false;
    [DefaultValue(false)]
    public bool twitchPlaysPAR = false;
    [DefaultValue(true)]
    public bool twitchSelectsNextClip = true;
    [DefaultValue(false)]
    public bool refreshHandEachRound = false;
    public bool hasSeenMatchmakingBetaInfo = false;
    public RiffBotIq writeARiffIq = RiffBotIq.Hi;
    public RiffBotIq pickARiffIq = RiffBotIq.Hi;
    public ChristmasClipsFilterType chritmasFilterType;
    public ProfanityFilterType profanityFilterType = ProfanityFilterType.Unknown;

    /// <summary>
    /// Runs before JSON values are applied, so any of these fields missing from the file keeps the
    /// value set here rather than the field initializer.
    /// </summary>
    [OnDeserializing]
    internal void OnDeserializingMethod(StreamingContext context)
    {
        this.hasSeenMatchmakingBetaInfo = false;
        this.lastSeenWhatsNewVersion = 9;
        this.writeARiffIq = RiffBotIq.Hi;
        this.pickARiffIq = RiffBotIq.Hi;
        this.allowRiffForMe = true;
        this.allowRemotePlay = true;
        this.kickInactiveAudienceMembers = false;
        this.requireTwitchLogin = false;
        this.allowAudience = true;
        this.allowClientManagement = true;
        this.numberOfRounds = 5;
        this.progressiveScoring = true;
        this.twitchPlaysPAR = false;
        this.twitchSelectsNextClip = true;
        this.allowJoinMidGame = true;
        this.enterRiffTime = 45;
        this.voteTime = 30;
        this.showUpdatedOptionsVersion = 1;
        this.showRiffSubtitles = true;
        this.riffVolume = 10;
        this.riffSfxVolume = 10;
        this.voiceOverVolume = 5;
        this.voiceChatEnabled = true;
        this.allowSleepDisable = true;
    }

    public void Init()
    {
        // NotVisible is treated as unset and replaced using the remote play flag.
        if (this.visibility == GameVisibility.Unknown)
        {
            this.visibility = this.allowRemotePlay ? GameVisibility.Public : GameVisibility.Local;
        }

        // An unset filter is chosen once. The bad-word flag gives Strict. Otherwise Twitch
        // integration without a moderation password gives Moderate, and anything else gives None.
        if (this.profanityFilterType == ProfanityFilterType.Unknown)
        {
            if (badWordFilter)
            {
                this.profanityFilterType = ProfanityFilterType.Strict;
            }
            else if (TwitchIntegrationSetup() && !AllowModerator())
            {
                this.profanityFilterType = ProfanityFilterType.Moderate;
            }
            else
            {
                this.profanityFilterType = ProfanityFilterType.None;
            }
        }

        // Rounds are clamped to 3–10, e.g. 12 becomes 10. The timers are not clamped: values below
        // their minimum are reset to the standard 45 and 30 seconds, e.g. an entry time of 20
        // becomes 45, while 30 is kept.
        if (this.numberOfRounds < RtConstants.MIN_ROUNDS)
        {
            this.numberOfRounds = RtConstants.MIN_ROUNDS;
        }
        else if (this.numberOfRounds > RtConstants.MAX_ROUNDS)
        {
            this.numberOfRounds = RtConstants.MAX_ROUNDS;
        }

        if (this.enterRiffTime < RtConstants.MIN_DUB_INPUT_TIME)
        {
            this.enterRiffTime = 45;
        }

        if (this.voteTime < RtConstants.MIN_VOTE_TIME)
        {
            this.voteTime = 30;
        }

        // The id is generated only once and kept in the save data, and it is tagged on crash
        // reports.
        if (this.userId == null)
        {
            this.userId = System.Guid.NewGuid().ToString();
        }

        CrashReportHandler.SetUserMetadata("user_id", this.userId);
    }

    public bool ShouldAllowAudiencePlayers()
    {
        return this.allowAudience && TwitchIntegrationSetup() == false;
    }

    public bool TwitchIntegrationSetup()
    {
        return this.useTwitchIntegration && !string.IsNullOrWhiteSpace(this.twitchIntegrationChannel);
    }

    public bool AllowModerator()
    {
        return string.IsNullOrEmpty(this.moderationPassword) == false;
    }

    /// <summary>
    /// When random matchmaking is allowed, visibility decides and only Local blocks remote play;
    /// otherwise the plain flag is used.
    /// </summary>
    public bool AllowRemotePlay()
    {
        if (RtConstants.AllowRandomMatchmaking())
        {
            return this.visibility != GameVisibility.Local;
        }
        return this.allowRemotePlay;
    }
    
    /// <summary>
    /// Strict always stays Strict, and a null or hidden room uses the stored type. A visible room
    /// with any other type gets Moderate, e.g. None in a public room gives Moderate.
    /// </summary>
    public ProfanityFilterType GetProfanityFilterType(Room room)
    {
        bool isPublicGame = room != null && room.IsVisible;
        return this.profanityFilterType == ProfanityFilterType.Strict || !isPublicGame
            ? this.profanityFilterType
            : ProfanityFilterType.Moderate;
    }
}
