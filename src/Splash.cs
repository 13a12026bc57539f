/*
 * Runs the start-up sequence once, as a coroutine from Start. It instantiates prefabs from asset
 * bundles read out of streaming assets and waits at least one second in total. It then routes
 * audio to the music mixer group, starts platform services, plays the logo sequence, hands over to
 * the menu's after-splash routine and destroys itself. Bundles are cached by lower-cased name, so
 * a bundle shared by several prefabs is read from disk once. Update polls input every frame, but
 * only while _canSkip is set does it raise _skipLoad, which every timed wait and fade in ShowLogos
 * checks to cut its step short.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Logger = VivoxUnity.Logger;
using Object = UnityEngine.Object;

public class Splash : Singleton<Splash>
{
    [SerializeField] private GameObject _fadeOverlayHolder;
    [SerializeField] private WrLogoSplash _wrLogo;
    [SerializeField] private RtSplashLogo _rtLogo;
    [SerializeField] private Graphic[] _toolsLogos;
    [SerializeField] private bool _loadFromBundles = false;
    [SerializeField] private TMP_Text _versionText;
    [SerializeField] private AudioClip _mineTecClip;
    [SerializeField] private AudioClip _rtClip;

    /// <summary>
    /// When true, loading pauses and logs used memory after the fonts, after each newly opened
    /// bundle and after each instantiated prefab.
    /// </summary>
    private bool OUTPUT_MEMORY_ON_LOAD = false;

    private AudioSource _audioSource;

    /// <summary>
    /// Duration in seconds shared by the overlay fade, the tools-logo fades and the version text
    /// fade.
    /// </summary>
    private const float toolsFadeTime = 0.5f;
    
    /// <summary>
    /// _canSkip gates input polling. _skipLoad is the latched skip request, which the logo waits
    /// read and ShowLogos clears between stages.
    /// </summary>
    private bool _canSkip;
    private bool _skipLoad;
    

    private void Start()
    {
        FixAspectRatioCamera.UpdateCanvasScaling(gameObject);
        
        _audioSource = GetComponent<AudioSource>();
        _wrLogo.SetAlpha(0.0f);
        _rtLogo.SetAlpha(0.0f);
        // All logos start invisible, and the fade routines raise them later.
        _toolsLogos.SetAlpha(0.0f);

        Debug.Log("BrataVan Version " + Application.version);
        Debug.Log("Graphics Device Type: " + SystemInfo.graphicsDeviceType.ToString());
        Debug.Log("Operating System: " + SystemInfo.operatingSystem);
        Debug.Log("Current Unix Time: " + DateTimeOffset.Now.ToUnixTimeSeconds().ToString());
        Debug.Log("");
        
        CleanupEditor();

        StartCoroutine(ShowSplashAndLoad());
    }

    private void Update()
    {
        CheckSkipLogos();
    }

    private readonly Stopwatch _watch = new Stopwatch();

    private void StartWatch()
    {
        _watch.Restart();
    }
    
    private void StopWatch(string action)
    {
        Debug.Log(action + " took " + _watch.ElapsedMilliseconds + " ms");
    }

    private IEnumerator ShowSplashAndLoad()
    {
        // Captured before loading, so the one-second minimum below includes load time. For
        // example, a 0.3 s load waits about 0.7 s more, and a 2 s load waits nothing extra.
        float startLoadTime = Time.time;
        new GameObject("ExternalAppOverrides").AddComponent<ExternalAppOverrides>();
        
        yield return StartCoroutine(CheckLoadGameAssetsFromBundles());
        while (Time.time - startLoadTime < 1.0f)
        {
            yield return null;
        }

        // Do one frame to ensure clickable state
        yield return null;


        // Comes after loading, which instantiates the AudioMixerManager prefab.
        _audioSource.outputAudioMixerGroup = Singleton<AudioMixerManager>.Instance.GetMusicMixerGroup();
        
        InitPlatformServices();
        
        Singleton<LocalPlayWebMenu>.Instance.SetupVideoPlayer();
        
        yield return StartCoroutine(ShowLogos());

        yield return StartCoroutine(Singleton<LocalPlayWebMenu>.Instance.ShowMenuAfterSplash());

        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("version", Application.version);
        UnityEngine.CrashReportHandler.CrashReportHandler.SetUserMetadata("env", "release");

        // Destroying this object also stops its Update polling and any coroutines it still has
        // running.
        Destroy(gameObject);
    }
    
    
    private void CheckSkipLogos()
    {
        // Outside skippable stages input is ignored, so a press made then doesn't carry into a
        // later stage.
        if (!_canSkip)
        {
            return;
        }

        // Pressing confirm, back or button 11 this frame latches the skip. It stays set until
        // ShowLogos clears it.
        if (InputDeviceManager.MenuConfirmDown() || InputDeviceManager.MenuBackDown() || InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.Skip))
        {
            _skipLoad = true;
        }
    }

    private IEnumerator ShowLogos()
    {
        _canSkip = false;
        _canSkip = true;
        // Fades the overlay out while the first logo fades in, then holds for half a second before
        // that logo's sound and animation start.
        yield return StartCoroutine(FadeOverlay());
        float elapsed = 0.0f;
        while (elapsed < 0.5f && !_skipLoad)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }
        // If the player skipped during the fade or the pause, the first logo's audio and animation
        // are never started.
        if (!_skipLoad)
        {
            _audioSource.clip = _mineTecClip;
            _audioSource.Play();
            _wrLogo.Play();
        }
        // A skip ends this wait at once, even when the animation was never started.
        while (!_wrLogo.IsAnimationComplete() && !_skipLoad)
        {
            yield return null;
        }
        
        // Give some time before we start the next logo
        elapsed = 0.0f;
        while (elapsed < 1.0f && !_skipLoad)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Clearing the skip flag here keeps a skip of the first logo from also skipping the
        // second.
        _audioSource.Stop();
        _canSkip = false;
        _skipLoad = false;
        
        // Wait for the next logo's video to be prepared...
        while (!_rtLogo.IsPrepared())
        {
            yield return null;
        }
        
        _rtLogo.PlayVideo();
        yield return Yielders.Get(0.1f);
        
        // ...whereupon we start the audio
        _audioSource.clip = _rtClip;
        _audioSource.Play();

        _canSkip = true;
        // Skipping is allowed again only once the video and its audio are running.
        while (!_rtLogo.IsPlaybackComplete() && !_skipLoad)
        {
            yield return null;
        }

        _audioSource.Stop();
        
        // Both logo objects are destroyed even after a skip, which disposes the video player
        // through RtSplashLogo.OnDestroy.
        Destroy(_rtLogo.gameObject);
        Destroy(_wrLogo.gameObject);
        
        // Gives the tools-logo stage a fresh skip flag. A skip here cuts the fade-in, the
        // one-second hold and the fade-out.
        _canSkip = true;
        _skipLoad = false;
        
        yield return StartCoroutine(FadeToolsLogos(0.0f, 1.0f));
        elapsed = 0.0f;
        while (elapsed < 1.0f && !_skipLoad)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }
        if (!_skipLoad)
        {
            // The version text fade runs alongside the tools-logo fade-out and is not cut short by
            // a skip.
            StartCoroutine(FadeVersionText());
            yield return StartCoroutine(FadeToolsLogos(1.0f, 0.0f));
        }
        // Forces the tools logos hidden whether or not the fade-out ran.
        _toolsLogos.SetAlpha(0.0f);
    }

    private IEnumerator FadeToolsLogos(float start, float end)
    {
        float elapsed = 0.0f;
        float time = toolsFadeTime;
        // Because elapsed grows before the Lerp, the last frame's ratio can pass 1, which
        // Mathf.Lerp clamps. The final SetAlpha pins the exact end value, including when a skip
        // stops the loop early.
        while (elapsed <= time && !_skipLoad)
        {
            elapsed += Time.deltaTime;
            _toolsLogos.SetAlpha(Mathf.Lerp(start, end, elapsed / time));
            yield return null;
        }
        _toolsLogos.SetAlpha(end);
    }

    IEnumerator FadeOverlay()
    {
        // Collected once up front. The holder is destroyed at the end even if a skip stops the
        // fade midway.
        Graphic[] graphics = _fadeOverlayHolder.GetComponentsInChildren<Graphic>();
        float elapsed = 0.0f;
        float time = toolsFadeTime;
        while (elapsed <= time && !_skipLoad)
        {
            elapsed += Time.deltaTime;
            
            graphics.SetAlpha(Mathf.Lerp(1.0f, 0.0f, elapsed / time));
            
            _wrLogo.SetAlpha(Mathf.Lerp(0.0f, 1.0f, elapsed / time));
            
            yield return null;
        }

        Destroy(_fadeOverlayHolder);
    }
    
    private IEnumerator CheckLoadGameAssetsFromBundles()
    {
        yield return StartCoroutine(LoadGameAssets());
    }

    /// <summary>
    /// Cache of opened bundles keyed by lower-cased name, filled only by GetAssetBundle.
    /// </summary>
    private Dictionary<string, AssetBundle> _loadedBundles = new Dictionary<string, AssetBundle>();
    

    private IEnumerator LoadGameAssets()
    {
        GameObject unityMainThreadDispatcher = new GameObject("UnityMainThreadDispatcher");
        unityMainThreadDispatcher.AddComponent<UnityMainThreadDispatcher>();
        
        GameObject rootGameObject = new GameObject("MenuAndGameRoot");
        // The root stays inactive while the top-level prefabs are instantiated under it and is
        // activated after the holder prefabs also exist. This delays their Awake until everything
        // is loaded.
        rootGameObject.SetActive(false);
        GameObject prefabHolder = new GameObject("PrefabHolder");
        prefabHolder.AddComponent<PrefabHolder>();
        GameObject prefabHolderChild = new GameObject("PrefabHolderChild");
        prefabHolderChild.transform.SetParent(prefabHolder.transform);
        // Prefabs instantiated under this child stay inactive, because nothing here switches it
        // on.
        prefabHolderChild.SetActive(false);
        
        // Load Fonts into memory first
        if (OUTPUT_MEMORY_ON_LOAD)
        {
            yield return Yielders.Get(1.0f);
            Debug.Log("Total System Memory Before Loads: " + Utils.FormatBytes(DebugConsole.Instance.GetSystemUsedMemory()));
        }

        // Opens the fonts bundle into the cache first. No asset is loaded from it directly here.
        GetAssetBundle("fonts");

        yield return null;
        
        // Load games and VideoPlayer
        Dictionary<string, string> rootPrefabToBundle = new Dictionary<string, string>
        {
            { "AudioLibraryV2", "audio-v2" }, 
            { "InlineSfx", "sfx" },
            { "AudioMixerManager", "audio-mixer" }, 
            { "AudioManager", "audio-manager" },
            { "AlertDialogue", "modals" }, 
            { "TwitchManager", "twitch" }, 
            { "LivingRoomUi", "living-room" },
            { "LivingRoomUiExpansion", "living-room-expansion" },
            { "VideoClipThumbnailHelper", "thumbnails" },
            { "WhatsNewUi", "living-room-expansion" }
        };

        // Each map goes from prefab name to bundle name. A bundle can appear more than once, as
        // living-room-expansion does, and the cache means it is read only once.
        Dictionary<string, string> topLevelAssets = new Dictionary<string, string>
        {
            {"MainMenu", "main-menu"}, 
            {"LocalPlayGameManager", "game-manager"}
        };

        Dictionary<string, string> prefabHolderAssets = new Dictionary<string, string>
        {
            {"WaitingForPlayersProjectorUi", "waiting-for-players"}, 
            {"ResultsScreen", "results"}, 
            {"Credits", "credits"}, 
            {"PauseGame", "modals"}, 
            {"TwitchVoteUi", "twitch"}, 
            {"TwoSecondCountdown", "countdown"}
        };

        // Root-level prefabs are created first with no parent, then the group under the inactive
        // root, then the holder group.
        yield return StartCoroutine(LoadAssets(rootPrefabToBundle, null));

        yield return StartCoroutine(LoadAssets(topLevelAssets, rootGameObject.transform));
        yield return StartCoroutine(LoadAssets(prefabHolderAssets, prefabHolderChild.transform));
        rootGameObject.SetActive(true);

        if (OUTPUT_MEMORY_ON_LOAD)
        {
            yield return Yielders.Get(1.0f);
            Debug.Log("Total System Memory After Loads - " + Utils.FormatBytes(DebugConsole.Instance.GetSystemUsedMemory()));
        }
    }

    private void UnloadBundles()
    {
        foreach (var keyValuePair in _loadedBundles)
        {
            try
            {
                Debug.Log("unloading " + keyValuePair.Value.name);
                keyValuePair.Value.Unload(false);
            }
            catch (Exception e)
            {
                // ignored
            }
        }
        _loadedBundles.Clear();
    }

    private IEnumerator LoadAssets(Dictionary<string, string> assetsToLoad, Transform parent)
    {
        // Each entry yields a frame after opening the bundle, after LoadAsset and after
        // Instantiate, spreading the work across frames.
        foreach (var prefabName in assetsToLoad.Keys)
        {
            var bundleName = assetsToLoad[prefabName];
            // Computed before GetAssetBundle caches the bundle, so memory is logged only the first
            // time a bundle is opened.
            bool outputBundleMemory = OUTPUT_MEMORY_ON_LOAD && !_loadedBundles.ContainsKey(bundleName);
            
            AssetBundle bundle = GetAssetBundle(bundleName);
            yield return null;
            
            if (outputBundleMemory)
            {
                yield return Yielders.Get(0.5f);
                long mem = DebugConsole.Instance.GetSystemUsedMemory();
                Debug.Log("Loaded Bundle " + bundleName + " - Total Mem: " + Utils.FormatBytes(mem));
            }
            
            StartWatch();
            Object prefab = bundle.LoadAsset(prefabName);
            
            yield return null;

            // A missing prefab is logged and skipped, and the remaining entries still load.
            if (prefab ==  null)
            {
                Debug.LogError("Could not find " + prefabName + " in " + bundleName);
                continue;
            }
            Instantiate(prefab, parent);
            StopWatch("instantiate " + prefabName);

            yield return null;

            if (OUTPUT_MEMORY_ON_LOAD)
            {
                yield return Yielders.Get(0.5f);
                long mem = DebugConsole.Instance.GetSystemUsedMemory();
                Debug.Log("Loaded prefab " + prefabName + " - Total Mem: " + Utils.FormatBytes(mem));
            }
        }
    }
    
    private AssetBundle GetAssetBundle(string bundleName, bool requireCached = false)
    {
        // Lower-casing makes "Fonts" and "fonts" share one cache entry and one file path.
        bundleName = bundleName.ToLower();
        
        if (_loadedBundles.ContainsKey(bundleName))
        {
            return _loadedBundles[bundleName];
        }

        string pathName = Application.streamingAssetsPath + "/AssetBundles/" + bundleName;

        StartWatch();
        // Reads the whole file synchronously and builds the bundle from memory within the same
        // frame.
        byte[] bundleData = LoadBytesFromFile(pathName);
        StopWatch("read " + bundleName + " from file");

        StartWatch();
        AssetBundle createFromMemoryImmediate = AssetBundle.LoadFromMemory(bundleData);
        StopWatch("load " + bundleName + " into memory");
        // A failed load is not cached, so a later request for the same name reads the file again.
        if (createFromMemoryImmediate == null)
        {
            Debug.LogError("Bundle " + bundleName + " was null");
            return null;
        }

        _loadedBundles[bundleName] = createFromMemoryImmediate;

        return createFromMemoryImmediate;
    }
    
    private static byte[] LoadBytesFromFile(string pathName)
    {
        return File.ReadAllBytes(pathName);
    }
    
    private void CleanupEditor()
    {
    }
    
    private IEnumerator FadeVersionText()
    {
        // Starts from the text's current alpha rather than from 1.
        float startAlpha = _versionText.color.a;
        float elapsed = 0.0f;
        float time = toolsFadeTime;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            _versionText.SetAlpha(Mathf.Lerp(startAlpha, 0.0f, elapsed / time));
            yield return null;
        }
    }
    
    // Call this anytime we want to refresh the local user save data and achievments.
    // Call it at app start and reconnect (if upload stats failed etc.)
    public void InitPlatformServices()
    {
        SaveDataManager.Instance.Init();
        AchievementManager.Initialize();
        WtdTtsManager.Instance.Init();
        GameBehaviorLogger.Instance.Init();
        AudioManager.Instance.ResetVolumes();
        VoiceChatManager.Instance.Init();
        MatchMakingManager.Instance.Init();
    }
}
