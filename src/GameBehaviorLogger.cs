/*
 * Collects per-game usage metrics and matchmaking outcomes in memory, then posts each as JSON to a
 * web endpoint when the game or the matchmaking attempt ends. GameStarted opens a LogData record,
 * on the host only. The Increment and Set methods add to that record while it exists. EndOfGame or
 * ReturnedToMenuFromGame hand it to SubmitData, which adds the user settings, builds a storage key
 * and starts an upload coroutine. MatchMakingStarted likewise opens a MatchmakingUsage record,
 * which the found, not-found or quit paths close and submit, and calls made while the matching
 * record is null are ignored.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class GameBehaviorLogger : MonoBehaviour
{
    private static GameBehaviorLogger _instance;

    /// <summary>
    /// Creates a new GameObject carrying this component on first access, so the component has an
    /// object from which to run the upload coroutines.
    /// </summary>
    public static GameBehaviorLogger Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject gameObj = new GameObject();
                gameObj.transform.name = "GameBehaviorLogger";
                _instance = gameObj.AddComponent<GameBehaviorLogger>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// The open game record; null between games and on remote clients, which turns every metric
    /// method into a no-op.
    /// </summary>
    private LogData _data;
    /// <summary>
    /// The open matchmaking record; null unless matchmaking was started while random matchmaking
    /// was allowed.
    /// </summary>
    private MatchmakingUsage _matchmakingUsage;

    public void Init()
    {

    }

    /// <summary>
    /// Returns without opening a record when the helper is missing or this instance is a remote
    /// client, so only the host reports. audienceCount and totalAudienceUsers start equal, and
    /// later audience changes move them apart.
    /// </summary>
    public void GameStarted(int numberOfPlayers, int audienceCount, bool samePlayers, GameMode gameMode)
    {
        if (GameDataHelper.Instance == null || GameDataHelper.Instance.IsRemoteClient())
        {
            return;
        }

        _data = new LogData()
        {
            gameMode = gameMode,
            numberOfPlayers = numberOfPlayers,
            audienceCount = audienceCount,
            totalAudienceUsers = audienceCount,
            samePlayers = samePlayers,
            remoteClientCount = GameDataHelper.Instance.GetStreamingClientUserCount()
        };

        // The new record is already assigned to _data here, which SetRemotePlatformConnected needs
        // in order to record each platform's flags.
        var remoteClientPlatforms = GameDataHelper.Instance.GetRemotePlayPlatforms();
        foreach (var platform in remoteClientPlatforms)
        {
            SetRemotePlatformConnected(platform);
        }
    }

    public void IncrementTtsCharacters(string text)
    {
        if (_data == null || String.IsNullOrWhiteSpace(text))
        {
            return;
        }

        // Counts every character, whitespace included; null or whitespace-only text adds neither
        // characters nor a request.
        _data.ttsCharacterCount += text.Length;
        _data.ttsRequests++;
    }

    public void IncrementPickARiffCount(int count)
    {
        if (_data == null)
        {
            return;
        }

        _data.pickARiffCount += count;
    }

    public void IncrementRiffForMeCount(int count)
    {
        if (_data == null)
        {
            return;
        }

        _data.riffForMeCount += count;
    }

    public void IncrementGoogleCloudAudioContentLength(int length)
    {
        if (_data == null)
        {
            return;
        }

        _data.googleCloudAudioContentLength += length;
    }

    /// <summary>
    /// audienceCount keeps the peak: with current counts of 3, 5, then 2, it stays at 5.
    /// totalAudienceUsers simply takes the latest lifetime value.
    /// </summary>
    public void AudienceCountChanged(int currentAudienceCount, int lifetimeAudienceCount)
    {
        if (_data == null)
        {
            return;
        }

        if (currentAudienceCount > _data.audienceCount)
        {
            _data.audienceCount = currentAudienceCount;
        }

        _data.totalAudienceUsers = lifetimeAudienceCount;
    }

    public void SetRemotePlatformConnected(string platform)
    {
        if (_data == null)
        {
            return;
        }

        if (platform == null)
        {
            return;
        }

        if ("STEAM" == platform)
        {
            return;
        }

        // Any platform that reaches this point marks the game as cross-play, and an unrecognised
        // name sets only this flag.
        _data.hasCrossPlay = true;
        switch (platform)
        {
            case "PS4":
                _data.hasPsCrossPlayClient = true;
                break;
            case "SWITCH":
                _data.hasSwitchCrossPlayClient = true;
                break;
            case "XBOX":
                _data.hasXboxCrossPlayClient = true;
                break;
            case "STEAM":
                _data.hasSteamCrossPlayClient = true;
                break;
        }
    }

    public void SetRemoteClientCount(int count)
    {
        if (_data == null)
        {
            return;
        }

        // Like audienceCount, keeps the largest count seen, starting from the value captured in
        // GameStarted.
        if (count > _data.remoteClientCount)
        {
            _data.remoteClientCount = count;
        }
    }

    public void EndOfGame()
    {
        if (_data == null)
        {
            return;
        }

        // Marked before submitting, so a finished game can be told apart from one abandoned
        // through ReturnedToMenuFromGame.
        _data.gameComplete = true;

        SubmitData();
    }

    /// <summary>
    /// Submits any open game record without the completion flag, then closes any pending
    /// matchmaking record as QuitBeforeEnd.
    /// </summary>
    public void ReturnedToMenuFromGame()
    {
        SubmitData();

        SubmitMatchmakingData(MatchMakingStatus.QuitBeforeEnd);
    }

    public void SubmitData()
    {
        try
        {
            if (_data == null)
            {
                return;
            }

            // A game with no TTS characters, pick-a-riff or riff-for-me use is not uploaded;
            // returning here skips the clearing below, so the record stays open.
            if (_data == null ||
                (_data.ttsCharacterCount == 0 && _data.pickARiffCount == 0 && _data.riffForMeCount == 0))
            {
                return;
            }

            string key = "";
            key = "release/";
            // The key has the form release/<platform>/<UTC date as yyyy-MM-dd>/<new guid>.json, so
            // each submission gets a unique name.
            key += _data.platform + "/" + String.Format("{0:yyyy-MM-dd}", _data.date) + "/" + Guid.NewGuid() + ".json";

            SaveDataGameSettings settings = SaveDataManager.Instance.GetGameSettings();
            // Assigns and saves a random user id the first time one is needed, so later uploads
            // carry the same id.
            if (String.IsNullOrWhiteSpace(settings.userId))
            {
                settings.userId = Guid.NewGuid().ToString();
                SaveDataManager.Instance.Save();
            }

            _data.settings = settings;


            UploadGameMetrics(key, _data);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        // Cleared once an upload is started or an exception is logged, so a second SubmitData call
        // for the same game does nothing.
        _data = null;
    }

    #region MatchMaking

    public void MatchMakingStarted()
    {
        // When random matchmaking is not allowed, no record is opened and the later submit calls
        // do nothing.
        if (!RtConstants.AllowRandomMatchmaking())
        {
            return;
        }

        _matchmakingUsage = new MatchmakingUsage();
    }

    public void UpdatePublicRoomCount(int publicRooms)
    {
        if (_matchmakingUsage == null)
        {
            return;
        }

        _matchmakingUsage.publicRooms = publicRooms;
    }

    public void MatchmakingGameFound(int publicRooms)
    {
        // Records the final room count before the record is submitted with its outcome.
        UpdatePublicRoomCount(publicRooms);

        SubmitMatchmakingData(MatchMakingStatus.Success);
    }

    public void MatchmakingGameNotFound(int publicRooms)
    {
        UpdatePublicRoomCount(publicRooms);

        SubmitMatchmakingData(MatchMakingStatus.NoResults);
    }


    public void SubmitMatchmakingData(MatchMakingStatus status)
    {
        if (_matchmakingUsage == null)
        {
            return;
        }

        // Stamps the end time and status before serialising; the start time was captured when the
        // record was constructed.
        _matchmakingUsage.SetEndTime();
        _matchmakingUsage.status = status;

        string key = "matchmaking/";
        key += "release/";
        try
        {
            key += _matchmakingUsage.platform + "/" + String.Format("{0:yyyy-MM-dd}", _matchmakingUsage.date) +
                   "/" + Guid.NewGuid() + ".json";

            UploadMatchMakingData(key, _matchmakingUsage);
            _matchmakingUsage = null;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        // Cleared even when building the key or starting the upload throws, so each matchmaking
        // attempt is submitted at most once.
        _matchmakingUsage = null;
    }

    #endregion

    private void UploadGameMetrics(string key, LogData data)
    {
        if (data == null)
        {
            return;
        }

        LambdaData lambdaData = new LambdaData()
        {
            key = key,
            data = data
        };

        // JsonUtility serialises the wrapper's public fields, so the key travels inside the body
        // as well.
        StartCoroutine(UploadToLambda(key, JsonUtility.ToJson(lambdaData)));
    }

    private void UploadMatchMakingData(string key, MatchmakingUsage data)
    {
        if (data == null)
        {
            return;
        }

        MatchmakingLambdaData lambdaData = new MatchmakingLambdaData()
        {
            key = key,
            data = data
        };

        StartCoroutine(UploadToLambda(key, JsonUtility.ToJson(lambdaData)));
    }

    /// <summary>
    /// Sends the UTF-8 JSON body as a POST and waits for the request to finish; the request is
    /// disposed when the coroutine completes.
    /// </summary>
    private System.Collections.IEnumerator UploadToLambda(string key, string body)
    {
        string url = "https://metrics-api.example/default/store-game-metrics";

        using (UnityWebRequest www = new UnityWebRequest(url, "POST"))
        {
            byte[] postData = System.Text.Encoding.UTF8.GetBytes(body);
            www.uploadHandler = new UploadHandlerRaw(postData);
            www.downloadHandler = new DownloadHandlerBuffer();
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.SendWebRequest();
        }
    }

    /// <summary>
    /// Returns a fixed platform string, used in both record types and in their storage keys.
    /// </summary>
    public static string GetPlatform()
    {
        return "mac";
    }

    [Serializable]
    class LambdaData
    {
        public string key;
        public LogData data;
    }

    [Serializable]
    class MatchmakingLambdaData
    {
        public string key;
        public MatchmakingUsage data;
    }

    [Serializable]
    public class MatchmakingUsage
    {
        /// <summary>
        /// The field initialisers capture the date, user id and start time when the record is
        /// constructed, which is when MatchMakingStarted runs.
        /// </summary>
        public DateTime date = DateTime.UtcNow;
        public string userId = SaveDataManager.Instance.GetGameSettings().userId;
        public string platform = GetPlatform();
        public string startTimeUtc = DateTime.UtcNow.ToString("o");
        public string endTimeUtc;
        public MatchMakingStatus status;
        public int publicRooms;

        public void SetEndTime()
        {
            endTimeUtc = DateTime.UtcNow.ToString("o");
        }
    }

    /// <summary>
    /// The outcome sent with each matchmaking record: none found, game found, or returned to the
    /// menu before the game ended.
    /// </summary>
    public enum MatchMakingStatus
    {
        NoResults,
        Success,
        QuitBeforeEnd,
    }

    [Serializable]
    class LogData
    {
        /// <summary>
        /// date and startGameTimeUtc are taken in UTC when GameStarted builds the record; date sets
        /// the day folder in the storage key.
        /// </summary>
        public DateTime date = DateTime.UtcNow;
        public GameMode gameMode;
        public int numberOfPlayers;
        public string startGameTimeUtc = DateTime.UtcNow.ToString("o");

        public int ttsCharacterCount;
        public long googleCloudAudioContentLength;
        public int ttsRequests;
        public int audienceCount;
        public int totalAudienceUsers;
        public bool gameComplete;
        public bool samePlayers;

        /// <summary>
        /// Filled in only at submission time, after a user id has been ensured.
        /// </summary>
        public SaveDataGameSettings settings;
        public int riffForMeCount;
        public int pickARiffCount;

        public string version = Application.version;
        public string operatingSystem = SystemInfo.operatingSystem;
        public string platform = GetPlatform();

        public int remoteClientCount = 0;
        public bool hasCrossPlay = false;
        public bool hasSteamCrossPlayClient = false;
        public bool hasPsCrossPlayClient = false;
        public bool hasSwitchCrossPlayClient = false;
        public bool hasXboxCrossPlayClient = false;

    }
}
