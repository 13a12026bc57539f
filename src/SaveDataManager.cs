/*
 * Keeps one shared RtSaveData for the whole game, created on first access to Instance. The
 * constructor loads it through a file handler that stores JSON per Steam user. Every load or
 * replacement passes through SetSaveData, which runs Init, may save, and queues a volume reset.
 * Saves are queued as coroutines on UnityMainThreadDispatcher and write whatever SAVE_DATA holds
 * when the coroutine runs.
 */
using System.IO;
using System.Collections;
using Newtonsoft.Json;
using Steamworks;
using UnityEngine;

public class SaveDataManager
{
    private static SaveDataManager _instance;

    public static SaveDataManager Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = new SaveDataManager();
            }

            return _instance;
        }
    }

    public delegate void SaveDataLoadedEvent(RtSaveData saveData, bool save = true);

    public interface ISaveDataFileHandler
    {
        void LoadData(SaveDataLoadedEvent callback);
        void Save(RtSaveData data);
    }

    private RtSaveData SAVE_DATA;

    private ISaveDataFileHandler _saveDataFileHandler;

    /// <summary>
    /// The Steam handler calls back before LoadData returns and passes save true unless the file
    /// failed to parse, so loading at once writes the normalised data back. The check after it covers a handler that never calls
    /// back.
    /// </summary>
    private SaveDataManager()
    {
        _saveDataFileHandler = new SteamSaveDataFileManager();

        _saveDataFileHandler.LoadData(SetSaveData);

        if (SAVE_DATA == null)
        {
            SetSaveData(new RtSaveData(), false);
        }
    }

    public void Init()
    {
    }

    public RtSaveData GetSaveData()
    {
        if(SAVE_DATA == null)
        {
            SAVE_DATA = new RtSaveData();
        }

        return SAVE_DATA;
    }

    public SaveDataGameSettings GetGameSettings()
    {
        if(SAVE_DATA == null)
        {
            SAVE_DATA = new RtSaveData();
        }

        return SAVE_DATA.settings;
    }

    /// <summary>
    /// A null argument is replaced with fresh data, so SAVE_DATA is never left null here.
    /// </summary>
    public void SetSaveData(RtSaveData data, bool save = true)
    {
        SAVE_DATA = data;
        if(SAVE_DATA == null)
        {
            SAVE_DATA = new RtSaveData();
        }

        SAVE_DATA.Init();

        if (save)
        {
            Save();
        }

        UnityMainThreadDispatcher.Instance().Enqueue(PostSetSaveData());
    }

    private IEnumerator PostSetSaveData()
    {
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.ResetVolumes();
        }

        yield break;
    }

    public void Save()
    {
        UnityMainThreadDispatcher.Instance().Enqueue(SaveDataInternal());
    }

    private IEnumerator SaveDataInternal()
    {
        if(SAVE_DATA == null) yield break;

        this._saveDataFileHandler.Save(SAVE_DATA);

        yield break;
    }

    public void CompletedGame()
    {
        RtSaveData data = GetSaveData();
        data.completedGameCount++;
        Save();

        AchievementManager.SetStat(Stat.TOTAL_GAMES, data.completedGameCount);

        // Both thresholds are checked on every completion, so at 12 games both unlock calls run
        // again.
        if(data.completedGameCount >= 5)
        {
            AchievementManager.UnlockAchievement(Achievement.COMPLETED_5_GAMES, false);
        }

        if (data.completedGameCount >= 10)
        {
            AchievementManager.UnlockAchievement(Achievement.COMPLETED_10_GAMES, false);
        }
    }
}

public class SteamSaveDataFileManager : SaveDataManager.ISaveDataFileHandler
{
    private string _userID;

    public SteamSaveDataFileManager()
    {
        try
        {
            if (SteamManager.Initialized)
            {
                _userID = SteamUser.GetSteamID().ToString();
            }
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Gives persistentDataPath/&lt;steam id&gt;/save_data.sav, creating the folder if needed.
    /// Without a Steam id the file sits directly in persistentDataPath.
    /// </summary>
    private string GetSaveDataPath()
    {
        string saveFolderPath = Application.persistentDataPath + System.IO.Path.DirectorySeparatorChar;
        if(_userID != null)
        {
            saveFolderPath += _userID + System.IO.Path.DirectorySeparatorChar;
            Directory.CreateDirectory(saveFolderPath);
        }

        saveFolderPath += "save_data.sav";

        return saveFolderPath;
    }

    public void LoadData(SaveDataManager.SaveDataLoadedEvent callback)
    {
        RtSaveData data = new RtSaveData();
        bool save = true;

        string path = GetSaveDataPath();

        // A missing file counts as a first run and sets the starting resolution. A file that fails
        // to parse leaves fresh defaults in place and logs the error.
        if (File.Exists(path))
        {
            try
            {
                data = JsonConvert.DeserializeObject<RtSaveData>(File.ReadAllText(path));
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex);
                save = false;
            }
        }
        else
        {
            FixAspectRatioCamera.SetInitialStandaloneResolution();
        }

        callback(data, save);
    }

    public void Save(RtSaveData data)
    {
        try
        {
            File.WriteAllText(GetSaveDataPath(), JsonConvert.SerializeObject(data));
        }
        catch(System.Exception ex)
        {
            Debug.LogError(ex);
        }
    }
}
