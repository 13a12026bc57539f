/*
 * Routes every speech request to one of two engines: a native RT-Voice component or a cloud
 * component, both added to this object when the single instance wakes. Callers reach it through
 * Instance, which builds the object on first use, either from a Resources prefab or as a bare
 * GameObject. On each call, UseNativeTTs picks the engine from the language code and the saved
 * settings. Speaking calls also add the text's characters to GameBehaviorLogger before routing.
 */
using System.Collections;
using System.Collections.Generic;
using Crosstales.RTVoice;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;

// Wrapper for Non PUN code to call to access TTS code.
public class WtdTtsManager : MonoBehaviour, IWtdTtsManager
{
    private static WtdTtsManager _Instance = null;

    private WtdNativeTtsManager _nativeTts;
    private WtdGoogleCloudTtsManager _googleCloudTts;

    public static WtdTtsManager Instance
    {
        get
        {
            // Instantiate and AddComponent run Awake at once, so Awake has already stored
            // _Instance by the time this getter assigns it again.
            if (_Instance == null)
            {
                GameObject go = Resources.Load<GameObject>("Prefabs/WtdTtsManager");
                if (go != null)
                {
                    go = Instantiate(go);
                    go.name = "[Singleton]WtdTtsManager";
                    _Instance = go.GetComponent<WtdTtsManager>();
                }
                else
                {
                    _Instance = new GameObject("[Singleton]WtdTtsManager").AddComponent<WtdTtsManager>();
                }
            }
            return _Instance;
        }
    }

    private void Awake()
    {
        // If the instance already exists, and it's not this, then destroy this.
        if (_Instance != null && _Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
            _Instance = this;
            _googleCloudTts = gameObject.AddComponent<WtdGoogleCloudTtsManager>();

            Instantiate(Resources.Load("Prefabs/RTVoice"));
            _nativeTts = gameObject.AddComponent<WtdNativeTtsManager>();
        }
    }

    public static string GetDefaultLanguage()
    {
        return "en-US";
    }

    /// <summary>
    /// Native is chosen only when its component exists, the language is null or en-US, and the
    /// saved useNativeTts setting is on. For example, "fr-FR" always goes to the cloud engine,
    /// while null with useNativeTts on goes native.
    /// </summary>
    private bool UseNativeTTs(string languageCode)
    {
        if (_nativeTts == null)
        {
            return false;
        }
        
        if (languageCode != null && languageCode != GetDefaultLanguage()) {
            return false;
        }
        
        return SaveDataManager.Instance.GetGameSettings().useNativeTts;
    }

    public void Init()
    {
        // No-op
    }

    public bool IsSpeaking()
    {
        // Cloud is asked first, and the native engine is consulted only when cloud reports
        // silence, so true from either engine counts as speaking.
        bool googleCloudTtsIsSpeaking = _googleCloudTts.IsSpeaking();
        if (!googleCloudTtsIsSpeaking && _nativeTts != null)
        {
            return _nativeTts.IsSpeaking();
        }
        return googleCloudTtsIsSpeaking;
    }

    public void SilenceAll()
    {
        _googleCloudTts.SilenceAll();
        if (_nativeTts != null)
        {
            _nativeTts.SilenceAll();
        }
    }

    public void Speak(string text, Gender? gender = null, string languageCode = null)
    {
        GameBehaviorLogger.Instance.IncrementTtsCharacters(text);
        if (UseNativeTTs(languageCode))
        {
            _nativeTts.Speak(text, gender, languageCode);
        }
        else
        {
            _googleCloudTts.Speak(text, gender, languageCode);
        }
    }

    /// <summary>
    /// Returns the chosen engine's enumerator without running it, so the caller must start or yield
    /// on it, while the character count is logged immediately.
    /// </summary>
    public IEnumerator SpeakAndWait(string text, Gender? gender = null, string languageCode = null)
    {
        GameBehaviorLogger.Instance.IncrementTtsCharacters(text);
        if (UseNativeTTs(languageCode))
        {
            return _nativeTts.SpeakAndWait(text, gender, languageCode);
        }
        else
        {
            return _googleCloudTts.SpeakAndWait(text, gender, languageCode);
        }
    }

    public void GenerateAudioClip(string text, Gender? gender, AudioClipGenerated callback, string languageCode = null)
    {
        GameBehaviorLogger.Instance.IncrementTtsCharacters(text);
        if (UseNativeTTs(languageCode))
        {
            _nativeTts.GenerateAudioClip(text, gender, callback, languageCode);
        }
        else
        {
            _googleCloudTts.GenerateAudioClip(text, gender, callback, languageCode);
        }
    }

    /// <summary>
    /// Uses the same routing as Speak but does not count characters.
    /// </summary>
    public float? GetTtsEndOfClipCutOffTime(string languageCode)
    {
        if (UseNativeTTs(languageCode))
        {
            return _nativeTts.GetTtsEndOfClipCutOffTime(languageCode);
        }

        return _googleCloudTts.GetTtsEndOfClipCutOffTime(languageCode);
    }

    /// <summary>
    /// Language options and sample rate come only from the cloud engine, whatever the native
    /// setting.
    /// </summary>
    public Dictionary<string, string> GetLanguageOptionsForFrontEnd()
    {
        return _googleCloudTts.GetLanguageOptionsForFrontEnd();
    }

    public void SetSampleRate(double sampleRate)
    {
        _googleCloudTts.SetSampleRate(sampleRate);
    }
}
