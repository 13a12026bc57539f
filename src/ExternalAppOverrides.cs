/*
 * Downloads a JSON overrides file at startup and applies it to static state that the rest of the
 * game reads. Until the download succeeds, default Overrides values are used. Clip names whose
 * version entry compares at or above the running app version are added to blockedClips, and a
 * positive TTS sample rate is passed on to the TTS manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Fields are named to match the JSON keys, so Newtonsoft fills them directly. Keys missing from
/// the JSON keep these initializers.
/// </summary>
public class ExternalAppOverrides : MonoBehaviour {
    
    [Serializable]
    public class Overrides {
        public bool matchmaking = true;
        public Dictionary<string, string> blocked_clips = new Dictionary<string, string>();
        public double tts_sample_rate = 24000;
    }

    private static Overrides _overrides = new Overrides();
    /// <summary>
    /// Filled only by ParseBlockedClips; entries are added and never removed.
    /// </summary>
    public static HashSet<string> blockedClips = new HashSet<string>();
    
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(LoadExternalOverrides());
    }

    IEnumerator LoadExternalOverrides() {
        using var www = UnityWebRequest.Get("https://games.example/app_overrides.json");
        yield return www.SendWebRequest();
        
        // On a failed request, the defaults and any earlier blocked clips stay in effect.
        if(www.result != UnityWebRequest.Result.Success) {
            yield break;
        }

        _overrides = JsonConvert.DeserializeObject<Overrides>(www.downloadHandler.text);
        
        ParseBlockedClips();

        if (_overrides != null && _overrides.tts_sample_rate > 0 && WtdTtsManager.Instance != null) {
            WtdTtsManager.Instance.SetSampleRate(_overrides.tts_sample_rate);
        }
    }

    private void ParseBlockedClips() {
        if (_overrides == null) {
            return;
        }

        if (_overrides.blocked_clips == null) {
            return;
        }
        
        foreach (string key in _overrides.blocked_clips.Keys) {
            // A clip is blocked when Utils.CompareVersions, called with the entry's value and
            // Application.version, returns zero or more.
            if (Utils.CompareVersions(_overrides.blocked_clips[key], Application.version) >= 0) {
                blockedClips.Add(key);
            }
        }
    }

    public static bool AllowMatchmaking() {
        return _overrides.matchmaking;
    }
}
