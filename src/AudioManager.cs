/*
 * Plays and tracks the game's audio from one MonoBehaviour: UI and in-game sound effects, stings
 * and announcer voice-over, each played on a fresh AudioSource routed to an AudioMixerGroup from
 * AudioMixerManager. Voice-over arrays are served either at random or as shuffle bags, and are
 * also indexed by clip name so a name read from room properties can be resolved to a clip. Awake
 * builds the inline sound-effect replacement lists from InlineSfxV2, then a coroutine appends
 * custom .wav files found under StreamingAssets/CustomSfx. Volume settings are applied a frame
 * late through LateUpdate, and finished AudioSources are destroyed in LateUpdate unless a web
 * pause holds them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Characters trimmed from the end of a custom sound file name, so numbered variants such as
    /// "horn1" and "horn2" collapse to one key.
    /// </summary>
    private readonly char[] DIGITS = {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'};

    /// <summary>
    /// Starting value for every shuffle-bag index: the first increment lands past the end of any
    /// realistic array, which forces a reset to 0 and a shuffle before the first clip is returned.
    /// </summary>
    private const int MAX_AUDIO_INDEX = 100000;
    
    /// <summary>
    /// Set by the first Awake; a second AudioManager finding it already set destroys itself.
    /// </summary>
    private static AudioManager _instance;

    [Header("Ui Sfx"), SerializeField] private AudioClip[] menuMovement;
    [SerializeField] private AudioClip menuSelect, menuError;
    [SerializeField] private AudioClip beepLow, beepHigh;
    [SerializeField] private AudioClip[] playerActivity;
    [SerializeField] private AudioClip[] playerActivityRare;
    [SerializeField] private AudioClip audienceActivity;
    [SerializeField] private AudioClip swipe;
    [SerializeField] private AudioClip resultsBubble;
    [SerializeField] private AudioClip resultsBubbleUp;
    [SerializeField] private AudioClip resultsNameAppear;
    [SerializeField] private AudioClip resultsLeaderboardRearrange;
    [SerializeField] private AudioClip[] _pizzaSliceMovement;
    [SerializeField] private AudioClip[] _phoneMovement;
    [SerializeField] private AudioClip _fireworks;

    [Header("Voice Over"), SerializeField] private AudioClip[] intro;
    [SerializeField] private AudioClip[] nextRound1;
    [SerializeField] private AudioClip[] nextRound2;
    [SerializeField] private AudioClip[] nextRound3;
    [SerializeField] private AudioClip[] nextRound4;
    [SerializeField] private AudioClip[] nextRound5;
    [SerializeField] private AudioClip[] nextRound6;
    [SerializeField] private AudioClip[] nextRound7;
    [SerializeField] private AudioClip[] nextRound8;
    [SerializeField] private AudioClip[] nextRound9;
    [SerializeField] private AudioClip[] lastRound;
    [SerializeField] private AudioClip[] nextRound;
    [SerializeField] private AudioClip[] enterYourDub;
    [SerializeField] private AudioClip[] noDubEntered;
    [SerializeField] private AudioClip[] voteTime;
    [SerializeField] private AudioClip[] timeRunningOutVote;
    [SerializeField] private AudioClip[] timeRunningOutDub;
    [SerializeField] private AudioClip[] positiveResults;
    [SerializeField] private AudioClip[] creditsDrumRoll;
    [SerializeField] private AudioClip[] newGame;
    [SerializeField] private AudioClip[] newGameSamePlayers;
    [SerializeField] private AudioClip newGameNewPlayers;
    [SerializeField] private AudioClip[] endOfGameWinner;
    /// <summary>
    /// Maps each voice-over clip's name to the clip, filled once in Awake from every voice-over
    /// array so a clip can be looked up by the name stored in room properties or sent to streaming
    /// clients.
    /// </summary>
    private readonly Dictionary<string, AudioClip> _voiceOverClips = new Dictionary<string, AudioClip>();

    [Header("In Game Sfx"), SerializeField] public AudioClip crowdBoo;
    [SerializeField] public AudioClip crowdClap;

    [Header("Stings"), SerializeField] private AudioClip drumRollSting;
    [SerializeField] private AudioClip winnerSting;

    [Header("How To Play")]
    [SerializeField] private AudioClip howToWriteVox;
    [SerializeField] private AudioClip howToWriteMux;
    [SerializeField] private AudioClip howToPickVox;
    [SerializeField] private AudioClip howToPickMux;
    
    /// <summary>
    /// Inline sound-effect replacements from InlineSfxV2, later extended with one entry per custom
    /// clip name found on disk.
    /// </summary>
    private List<AudioManager.SfxReplacement> _replacements;
    /// <summary>
    /// Entries for the front end, each a dictionary with "display" and "replacement" keys, kept
    /// sorted by display text with double quotes ignored.
    /// </summary>
    private Dictionary<string, string>[] _inlineSfxForWebApp;

    /// <summary>
    /// Every AudioSource created by PlayAudioClip, so LateUpdate can destroy the ones that have
    /// stopped playing.
    /// </summary>
    private readonly List<AudioSource> _audioSources = new List<AudioSource>();
    /// <summary>
    /// Raised by ResetVolumes and consumed on the next LateUpdate, so volumes are applied once per
    /// request rather than immediately.
    /// </summary>
    private bool _needSetVolumes;

    /// <summary>
    /// Length of the longest "replacement" string among the InlineSfxV2 front-end entries, set
    /// during Awake.
    /// </summary>
    public static int MAX_SFX_REPLACEMENT_LENGTH = 0;

    public static AudioManager Instance
    {
        get
        {
            // No scene search result is cached here; only Awake assigns _instance.
            if (_instance == null)
            {
                return FindObjectOfType<AudioManager>();
            }
            else
            {
                return _instance;
            }
        }
    }

    private void Awake()
    {
        // A duplicate removes only its own component, not its GameObject.
        if (_instance != null && _instance != this)
        {
            Destroy(this);
        }
        else
        {
            _instance = this;

            // Order matters: both replacement lists must exist before StoreCustomInlineSfx appends
            // custom entries to them.
            SetupInlineSfx();
            SetupInlineSfxForFrontEnd();
            SetupVoiceOverDictionary();
            // Only flags the volumes; the mixer values are written from LateUpdate.
            ResetVolumes();

            // The directory scan runs right away inside StartCoroutine; each file load then yields
            // until its request completes.
            StartCoroutine(StoreCustomInlineSfx());
        }
    }

    private void SetupVoiceOverDictionary()
    {
        var audioClips = new List<AudioClip>();
        audioClips.AddRange(intro);
        audioClips.AddRange(nextRound1);
        audioClips.AddRange(nextRound2);
        audioClips.AddRange(nextRound3);
        audioClips.AddRange(nextRound4);
        audioClips.AddRange(nextRound5);
        audioClips.AddRange(nextRound6);
        audioClips.AddRange(nextRound7);
        audioClips.AddRange(nextRound8);
        audioClips.AddRange(nextRound9);
        audioClips.AddRange(nextRound);
        audioClips.AddRange(lastRound);
        audioClips.AddRange(enterYourDub);
        audioClips.AddRange(noDubEntered);
        audioClips.AddRange(voteTime);
        audioClips.AddRange(timeRunningOutVote);
        audioClips.AddRange(timeRunningOutDub);
        audioClips.AddRange(positiveResults);
        audioClips.AddRange(creditsDrumRoll);
        audioClips.AddRange(newGame);
        audioClips.AddRange(newGameSamePlayers);
        // newGameNewPlayers is a single clip, so it is added directly rather than through
        // AddRange.
        audioClips.Add(newGameNewPlayers);
        audioClips.AddRange(endOfGameWinner);

        // If two clips share a name, the one added later wins, so lastRound overrides nextRound
        // and endOfGameWinner overrides everything earlier.
        foreach (var clip in audioClips)
        {
            _voiceOverClips[clip.name] = clip;
        }
    }

    public Dictionary<string, string>[] GetInlineSfxForFrontEnd()
    {
        // Builds the list on demand if a caller asks before Awake has run.
        if (_inlineSfxForWebApp == null)
        {
            SetupInlineSfxForFrontEnd();
        }

        return _inlineSfxForWebApp;
    }

    private void SetupInlineSfxForFrontEnd()
    {
        var customReplacements = Singleton<InlineSfxV2>.Instance.SetupInlineSfxForFrontEnd();
        // Orders the entries by replacement length, longest first, and keeps the first one's
        // length.
        MAX_SFX_REPLACEMENT_LENGTH = customReplacements.OrderByDescending(x => x.Get("replacement", "").Length).First().Get("replacement", "").Length;

        // Sorts alphabetically by display text with double quotes removed, so quoted names are
        // placed as if unquoted.
        customReplacements = customReplacements.OrderBy(x =>
        {
            return x.Get("display", null).Replace("\"", "");
        }).ToList();

        _inlineSfxForWebApp = customReplacements.ToArray();
    }

    private void SetupInlineSfx()
    {
        _replacements = Singleton<InlineSfxV2>.Instance.SetupInlineSfx();
    }

    private string GetCustomInlineSfxPath()
    {
        // Ends with a separator so file names can be appended directly.
        return Application.streamingAssetsPath + Path.DirectorySeparatorChar + "CustomSfx" + Path.DirectorySeparatorChar;
    }

    private IEnumerator StoreCustomInlineSfx()
    {
        var filePaths = new List<string>(Directory.GetFiles(GetCustomInlineSfxPath(), "*.wav"));
        var customClipMap = new Dictionary<string, List<AudioClip>>();

        for (var i = 0; i < filePaths.Count; i++)
        {
            var filePath = filePaths[i];

            using (var uwr = Utils.GetAudioClipWebRequest(filePath))
            {
                yield return uwr.SendWebRequest();

                if (!uwr.isNetworkError && !uwr.isHttpError)
                {
                    // Builds the grouping key from the file name: lower-cased, extension removed,
                    // trailing digits and then whitespace trimmed. For example "Airhorn 12.WAV"
                    // becomes "airhorn 12.wav", then "airhorn 12", then "airhorn ", then
                    // "airhorn".
                    var matchString = filePath.Substring(filePath.LastIndexOf(Path.DirectorySeparatorChar) + 1).ToLower().Replace(".wav", "").TrimEnd(DIGITS).Trim();
                    var vox = DownloadHandlerAudioClip.GetContent(uwr);
                    // Clips longer than five seconds are left out.
                    if (vox.length <= 5)
                    {
                        if (!customClipMap.ContainsKey(matchString))
                        {
                            customClipMap[matchString] = new List<AudioClip>();
                        }

                        customClipMap[matchString].Add(vox);
                    }
                }
                else
                {
                    Debug.Log(uwr.error);
                }
            }
        }

        // When no custom file qualifies, both replacement lists stay exactly as Awake built them.
        if (customClipMap.Count > 0)
        {
            var customReplacements = new List<Dictionary<string, string>>();
            var textInfo = new System.Globalization.CultureInfo("en-US", false).TextInfo;
            foreach (var key in customClipMap.Keys)
            {
                // Title-cases the key under en-US rules, so "airhorn" shows as "Airhorn" with the
                // replacement "(Airhorn)".
                var displayString = textInfo.ToTitleCase(key);
                customReplacements.Add(new Dictionary<string, string>()
                {
                    { "display", displayString },
                    { "replacement", $"({displayString})" }
                });

                // The find text is lower-cased again, matching the array constructor, which stores
                // it unchanged; all clips sharing the key become one replacement that picks among
                // them at random.
                _replacements.Add(new SfxReplacement(displayString.ToLower(), $"({displayString})", customClipMap[key].ToArray()));
            }

            customReplacements.AddRange(_inlineSfxForWebApp);
            // Merges custom entries into the built-in ones and re-sorts with the same
            // quote-stripping key used in SetupInlineSfxForFrontEnd.
            _inlineSfxForWebApp = customReplacements.OrderBy(v => v.Get("display", null).Replace("\"", "")).ToArray();
        }
    }

    private void LateUpdate()
    {
        if (_needSetVolumes)
        {
            // Reads the settings at this moment; SetVolumes then waits a further frame before
            // writing them to the mixer.
            SetVolumes(SaveDataManager.Instance.GetGameSettings());
            _needSetVolumes = false;
        }

        RemoveCompletedAudioSources();
    }

    /// <summary>
    /// Unscaled seconds left before cleanup may run again; it starts at 0, so cleanup runs from the
    /// first frame.
    /// </summary>
    private float _cleanupTimeout;

    private void RemoveCompletedAudioSources()
    {
        // While a web pause is active, and for two unscaled seconds after it ends, no source is
        // destroyed, so sources that are not playing during the pause are kept.
        if (LocalPlayWebPauseGame.Instance != null && LocalPlayWebPauseGame.Instance.IsPaused())
        {
            _cleanupTimeout = 2.0f;
            return;
        }
        else
        {
            _cleanupTimeout -= Time.unscaledDeltaTime;
            if (_cleanupTimeout > 0)
            {
                return;
            }
        }

        // Walks backwards so RemoveAt does not shift entries that are still to be visited.
        for (int i = _audioSources.Count - 1; i >= 0; --i)
        {
            try
            {
                // A destroyed component compares equal to null in Unity, so entries removed
                // elsewhere, for example by CleanupAudioSources, are just dropped from the list.
                if (_audioSources[i] == null)
                {
                    _audioSources.RemoveAt(i);
                }
                else if (!_audioSources[i].isPlaying)
                {
                    Destroy(_audioSources[i]);
                    _audioSources.RemoveAt(i);
                }
            }
            catch (Exception)
            {
                // Any exception on an entry drops that entry rather than ending the sweep.
                _audioSources.RemoveAt(i);
            }
        }
    }

    public void ResetVolumes()
    {
        _needSetVolumes = true;
    }

    public List<SfxReplacement> GetReplacements()
    {
        return _replacements;
    }

    private AudioClip _lastPositive;
    /// <summary>
    /// Shuffle-bag indices, one per voice-over array; each getter increments its index and
    /// reshuffles on wrap, so every clip in an array plays once per cycle in a new random order.
    /// </summary>
    private int _nextRoundGenericIndex = MAX_AUDIO_INDEX;
    private int _positiveIndex = MAX_AUDIO_INDEX;
    private int _voteTimeIndex = MAX_AUDIO_INDEX;
    private int _enterDubIndex = MAX_AUDIO_INDEX;
    private int _timeRunningOutDubIndex = MAX_AUDIO_INDEX;
    private int _timeRunningOutVoteIndex = MAX_AUDIO_INDEX;
    private int _noDubEnteredIndex = MAX_AUDIO_INDEX;
    private int _introIndex = MAX_AUDIO_INDEX;
    private int _drumRollVoiceOverIndex = MAX_AUDIO_INDEX;
    private int _newGameIndex = MAX_AUDIO_INDEX;
    private int _newGameSamePlayersIndex = MAX_AUDIO_INDEX;
    private int _endOfGameWinnerIndex = MAX_AUDIO_INDEX;


    public AudioClip GetNextRoundAudioClip(int round)
    {
        AudioClip[] clips = null;

        // The configured round count decides which round is the last, whatever its number.
        int lastRoundInMode = SaveDataManager.Instance.GetGameSettings().numberOfRounds;

        // Example: with numberOfRounds 5, round 5 returns a random lastRound clip, while round 3
        // falls through to nextRound3.
        if (round == lastRoundInMode)
        {
            // Special case last round
            return lastRound[UnityEngine.Random.Range(0, lastRound.Length)];
        }

        // Rounds outside 1 to 10 leave clips null and so always use the generic nextRound bag.
        switch (round)
        {
            default:
                break;
            case 1:
                clips = nextRound1;
                break;
            case 2:
                clips = nextRound2;
                break;
            case 3:
                clips = nextRound3;
                break;
            case 4:
                clips = nextRound4;
                break;
            case 5:
                clips = nextRound5;
                break;
            case 6:
                clips = nextRound6;
                break;
            case 7:
                clips = nextRound7;
                break;
            case 8:
                clips = nextRound8;
                break;
            case 9:
                clips = nextRound9;
                break;
            case 10:
                clips = lastRound;
                break;
        }

        // Random.Range with int arguments returns 0 to 99, and 0, 20, 40, 60 and 80 pass the
        // modulo test, which is 5 values out of 100.
        if (clips == null || UnityEngine.Random.Range(0, 100) % 20 == 0)
        {
            _nextRoundGenericIndex++;
            if (_nextRoundGenericIndex >= nextRound.Length)
            {
                _nextRoundGenericIndex = 0;
                nextRound.Shuffle();
            }
            
            return nextRound[_nextRoundGenericIndex];
        }
        else
        {
            // Basically 95% chance for each round specific clip to get called, 5% chance to find a generic
            // string mentioning the round #
            return clips[UnityEngine.Random.Range(0, clips.Length)];
        }
    }

    public AudioClip GetPositiveResultsClip()
    {
        // Skips a clip equal to the one returned last time, so a reshuffle cannot replay the
        // previous clip right away.
        do
        {
            _positiveIndex++;
            if (_positiveIndex >= positiveResults.Length)
            {
                _positiveIndex = 0;
                positiveResults.Shuffle();
            }
        } while (positiveResults[_positiveIndex] == _lastPositive);

        _lastPositive = positiveResults[_positiveIndex];
        
        return _lastPositive;
    }

    public AudioClip GetVoteTimeClip()
    {
        // Example: the index starts at MAX_AUDIO_INDEX, so the first call resets it to 0, shuffles
        // voteTime and returns the first clip; later calls step through the shuffled order until
        // the end triggers another shuffle.
        _voteTimeIndex++;
        if (_voteTimeIndex >= voteTime.Length)
        {
            _voteTimeIndex = 0;
            voteTime.Shuffle();
        }
        
        return voteTime[_voteTimeIndex];
    }

    public AudioClip GetEnterDubClip()
    {
        _enterDubIndex++;
        if (_enterDubIndex >= enterYourDub.Length)
        {
            _enterDubIndex = 0;
            enterYourDub.Shuffle();
        }

        return enterYourDub[_enterDubIndex];
    }

    public AudioClip GetTimeRunningOutDubClip()
    {
        _timeRunningOutDubIndex++;
        if (_timeRunningOutDubIndex >= timeRunningOutDub.Length)
        {
            _timeRunningOutDubIndex = 0;
            timeRunningOutDub.Shuffle();
        }
        
        return timeRunningOutDub[_timeRunningOutDubIndex];
    }

    public AudioClip GetTimeRunningOutVoteClip()
    {
        _timeRunningOutVoteIndex++;
        if (_timeRunningOutVoteIndex >= timeRunningOutVote.Length)
        {
            _timeRunningOutVoteIndex = 0;
            timeRunningOutVote.Shuffle();
        }
        
        return timeRunningOutVote[_timeRunningOutVoteIndex];
    }

    public AudioClip GetNoDubEnteredClip()
    {
        _noDubEnteredIndex++;
        if (_noDubEnteredIndex >= noDubEntered.Length)
        {
            _noDubEnteredIndex = 0;
            noDubEntered.Shuffle();
        }

        return noDubEntered[_noDubEnteredIndex];
    }

    public AudioClip GetIntroClip()
    {
        _introIndex++;
        if (_introIndex >= intro.Length)
        {
            _introIndex = 0;
            intro.Shuffle();
        }
        
        return intro[_introIndex];
    }

    public AudioClip GetDrumRollVoClip()
    {
        _drumRollVoiceOverIndex++;
        if (_drumRollVoiceOverIndex >= creditsDrumRoll.Length)
        {
            _drumRollVoiceOverIndex = 0;
            creditsDrumRoll.Shuffle();
        }
        
        return creditsDrumRoll[_drumRollVoiceOverIndex];
    }

    public AudioClip GetNewGameClip()
    {
        _newGameIndex++;
        if (_newGameIndex >= newGame.Length)
        {
            _newGameIndex = 0;
            newGame.Shuffle();
        }
        return newGame[_newGameIndex];
    }

    public AudioClip GetNewGameSamePlayersClip()
    {
        _newGameSamePlayersIndex++;
        if (_newGameSamePlayersIndex >= newGameSamePlayers.Length)
        {
            _newGameSamePlayersIndex = 0;
            newGameSamePlayers.Shuffle();
        }
        
        return newGameSamePlayers[_newGameSamePlayersIndex];
    }

    public AudioClip GetNewGameNewPlayersClip()
    {
        // The 50 even values of 0 to 99 pick the dedicated clip, so each branch is taken half the
        // time.
        if (UnityEngine.Random.Range(0, 100) % 2 == 0)
        {
            return newGameNewPlayers;
        }
        else
        {
            return GetNewGameClip();
        }
    }

    public AudioClip GetEndOfGameWinnerClip()
    {
        _endOfGameWinnerIndex++;
        if (_endOfGameWinnerIndex >= endOfGameWinner.Length)
        {
            _endOfGameWinnerIndex = 0;
            endOfGameWinner.Shuffle();
        }
        return endOfGameWinner[_endOfGameWinnerIndex];
    }

    public AudioSource PlayDrumRollSting()
    {
        // Stings are routed through the group returned by GetMusicMixerGroup.
        return PlayAudioClip(drumRollSting, GetMusicMixerGroup());
    }

    public AudioSource PlayWinnerSting()
    {
        return PlayAudioClip(winnerSting, GetMusicMixerGroup());
    }

    public AudioSource PlayAudienceActivitySfx()
    {
        return PlaySfx(audienceActivity);
    }

    public AudioSource PlaySfx(AudioClip clip)
    {
        return PlayAudioClip(clip, GetSfxMixerGroup());
    }

    /// <summary>
    /// A null clip returns null without creating an AudioSource or sending any event.
    /// </summary>
    public AudioSource PlayVoiceOver(AudioClip clip, bool raiseClientVoiceOverEvent = false)
    {
        if (clip == null)
        {
            return null;
        }

        AudioSource source = PlayAudioClip(clip, GetVoiceOverMixerGroup());
        // Only a host with streaming clients, and only when asked, sends the clip's name, which
        // matches the keys of _voiceOverClips.
        if (raiseClientVoiceOverEvent && GameDataHelper.Instance != null && GameDataHelper.Instance.IsHostWithStreamingClients())
        {
            var streamingClientEvent = (int)StreamingClientEventType.PlayVoiceOver;
            PlayVoEvent localClipEvent = new PlayVoEvent();
            localClipEvent.vo = clip.name;
            StreamingClientEvent eventUpdate = new StreamingClientEvent((StreamingClientEventType)streamingClientEvent, localClipEvent);
            eventUpdate.RaiseEvent();
        }

        return source;
    }

    public AudioSource PlayVoiceOver(string clipName)
    {
        // An unknown or blank name gives a null clip, so nothing plays and null is returned.
        var clip = GetVoiceOverAudioClip(clipName);
        return PlayVoiceOver(clip, false);
    }

    public AudioClip[] GetPlayerActivityClips()
    {
        return playerActivity;
    }

    public AudioClip GetAudienceActivityClick()
    {
        return audienceActivity;
    }
    
    private Dictionary<string, AudioClip> _playerActivtityClipMap;

    public AudioClip GetPlayerActivityClip(string name)
    {
        // Built on first use; rare clips are added second, so a rare clip overrides a regular clip
        // with the same name.
        if (_playerActivtityClipMap == null)
        {
            _playerActivtityClipMap = new Dictionary<string, AudioClip>();
            for (int i = 0; i < playerActivity.Length; i++)
            {
                _playerActivtityClipMap[playerActivity[i].name] = playerActivity[i];
            }
            for (int i = 0; i < playerActivityRare.Length; i++)
            {
                _playerActivtityClipMap[playerActivityRare[i].name] = playerActivityRare[i];
            }
        }

        // audienceActivity is passed to Get as the fallback for names not in the map.
        return _playerActivtityClipMap.Get(name, audienceActivity);
    }

    public IEnumerator PlayAudioClipAndWait(AudioClip clip, AudioMixerGroup mixer = null)
    {
        var source = PlayAudioClip(clip, mixer);

        // First waits for the source to start, then waits while it plays, and stops waiting early
        // when the web pause reports that callers should not wait.
        while (source != null && !source.isPlaying)
        {
            yield return null;
        }

        while (source != null && source.isPlaying && !LocalPlayWebPauseGame.Instance.IsPausedAndShouldWait())
        {
            yield return null;
        }
    }

    public AudioSource PlayFireworks()
    {
        return PlayAudioClip(_fireworks, GetSfxMixerGroup());
    }

    public AudioSource PlayAudioClip(AudioClip clip, AudioMixerGroup mixer = null, float volume = 1.0f)
    {
        // Each call adds a new AudioSource component to this GameObject; it stays there until the
        // cleanup in LateUpdate or CleanupAudioSources destroys it.
        var source = gameObject.AddComponent<AudioSource>();
        source.clip = clip;

        if (mixer != null)
        {
            source.outputAudioMixerGroup = mixer;
        }
        else
        {
            // Without a mixer, output goes to the voice-over group.
            source.outputAudioMixerGroup = GetVoiceOverMixerGroup();
        }

        source.volume = volume;
        source.Play();
        _audioSources.Add(source);

        return source;
    }

    public void PlayUiSfx(UiSfx sfx, float volume = 1.0f)
    {
        AudioClip clip = null;

        switch (sfx)
        {
            case UiSfx.MenuMovement:
                // Menu movement picks one of several clips at random on every call.
                clip = menuMovement[UnityEngine.Random.Range(0, menuMovement.Length)];
                break;
            case UiSfx.MenuError:
                clip = menuError;
                break;
            case UiSfx.MenuSelect:
                clip = menuSelect;
                break;
            case UiSfx.CountdownBeepHigh:
                clip = beepHigh;
                break;
            case UiSfx.CountdownBeepLow:
                clip = beepLow;
                break;
            case UiSfx.Swipe:
                clip = swipe;
                break;
            case UiSfx.ResultsBubble:
                clip = resultsBubble;
                break;
            case UiSfx.ResultsBubbleUp:
                clip = resultsBubbleUp;
                break;
            case UiSfx.ResultsNameAppear:
                clip = resultsNameAppear;
                break;
            case UiSfx.ResultsLeaderboardRearrange:
                clip = resultsLeaderboardRearrange;
                break;
        }

        // A UiSfx value with no case, or a clip field left unassigned, plays nothing.
        if (clip == null)
        {
            return;
        }

        PlayAudioClip(clip, GetSfxMixerGroup(), volume : volume);
    }

    public UiSfx PlayCountdownSfx(int countdown)
    {
        // Example: a countdown of 3, 2, 1 plays low beeps, and 0 plays the high beep.
        UiSfx countdownSfx = countdown == 0 ? UiSfx.CountdownBeepHigh : UiSfx.CountdownBeepLow;
        PlayUiSfx(countdownSfx, 1);
        return countdownSfx;
    }

    private int _pizzaMovementIndex = MAX_AUDIO_INDEX;

    public void PlayPizzaMovementSfx()
    {
        _pizzaMovementIndex++;
        if (_pizzaMovementIndex >= _pizzaSliceMovement.Length)
        {
            _pizzaMovementIndex = 0;
            _pizzaSliceMovement.Shuffle();
        }
        
        PlaySfx(_pizzaSliceMovement[_pizzaMovementIndex]);
    }
    
    private int _phoneMovementIndex = MAX_AUDIO_INDEX;

    public void PlayPhoneMovementSfx()
    {
        // Returns before touching the index, so an empty array never gets indexed.
        if (_phoneMovement.Length == 0)
        {
            return;
        }
        _phoneMovementIndex++;
        if (_phoneMovementIndex >= _phoneMovement.Length)
        {
            _phoneMovementIndex = 0;
            _phoneMovement.Shuffle();
        }
        
        PlaySfx(_phoneMovement[_phoneMovementIndex]);
    }

    public void CleanupAudioSources()
    {
        // Destroys every AudioSource on this GameObject, including any not created through
        // PlayAudioClip.
        _audioSources.Clear();
        foreach (var audioSource in GetComponents<AudioSource>())
        {
            Destroy(audioSource);
        }
    }

    public AudioMixerGroup GetMusicMixerGroup()
    {
        // Asks AudioMixerManager for its voice-over group, the same call used by
        // GetVoiceOverMixerGroup.
        AudioMixerGroup mixerGroup = Singleton<AudioMixerManager>.Instance.GetVoiceOverMixerGroup();
        return mixerGroup;        
    }

    public AudioMixerGroup GetVoiceOverMixerGroup()
    {
        AudioMixerGroup mixerGroup = Singleton<AudioMixerManager>.Instance.GetVoiceOverMixerGroup();
        return mixerGroup;        
    }

    public AudioMixerGroup GetSfxMixerGroup()
    {
        AudioMixerGroup mixerGroup = Singleton<AudioMixerManager>.Instance.GetSfxMixerGroup();
        return mixerGroup;        
    }

    public AudioMixerGroup GetVideoClipMixerGroup()
    {
        AudioMixerGroup mixerGroup = Singleton<AudioMixerManager>.Instance.GetVideoClipMixerGroup();
        return mixerGroup;
    }

    private void SetVolumes(SaveDataGameSettings settings)
    {
        StartCoroutine(DelayedSetVolumes(settings));
    }

    /// <summary>
    /// Seemed to be a racing condition with grabbing from save data being delayed as compared to this script initializing.
    /// Additionally, we can get the updates to setting volumes called more than once if the user enters and exits the options
    /// menu and therefore are running this coroutine in parallell. Not a tremendous deal if that occurs - just performance.
    /// </summary>
    private IEnumerator DelayedSetVolumes(SaveDataGameSettings settings)
    {
        // Waits one frame before writing to the mixer; overlapping runs write the same settings
        // again.
        yield return null;

        SetMasterVolume(settings.masterVolume);
        SetMusicVolume(settings.musicVolume);
        SetSfxVolume(settings.sfxVolume);
        SetVideoClipVolume(settings.videoVolume);
        SetVoiceOverVolume(settings.voiceOverVolume);
        // SetTtsVolume also writes RiffSfxVolume and RifferAudioVolume, so the following
        // SetRiffSfxVolume call must come after it for riffSfxVolume to take effect.
        SetTtsVolume(settings.riffVolume);
        SetRiffSfxVolume(settings.riffSfxVolume);
    }

    public void SetMasterVolume(int volumeValue)
    {
        SetVolume("MasterVolume", volumeValue);
    }


    public void SetMusicVolume(int volumeValue)
    {
        SetVolume("MusicVolume", volumeValue);
    }

    public void SetVoiceOverVolume(int volumeValue)
    {
        SetVolume("VoiceOverVolume", volumeValue);
    }

    public void SetSfxVolume(int volumeValue)
    {
        SetVolume("SfxVolume", volumeValue);
    }

    public void SetVideoClipVolume(int volumeValue)
    {
        SetVolume("VideoClipVolume", volumeValue);
    }

    /// <summary>
    /// One value drives three exposed mixer parameters at once.
    /// </summary>
    public void SetTtsVolume(int value)
    {
        SetVolume("TtsVolume", value);
        SetRiffSfxVolume(value);
        SetRifferAudioVolume(value);
    }

    public void SetRiffSfxVolume(int value)
    {
        SetVolume("RiffSfxVolume", value);
    }
    
    public void SetRifferAudioVolume(int value)
    {
        SetVolume("RifferAudioVolume", value);
    }

    private void SetVolume(string prop, int volumeValue)
    {
        AudioMixer mixer = Singleton<AudioMixerManager>.Instance.GetMixer();
        // Writes to the mixer parameter with this exposed name.
        mixer.SetFloat(prop, LinearToDecibel(volumeValue));
    }

    /// <summary>
    /// Maps a 0 to 10 slider value to decibels: value 5 gives 0.5 linear, and 20 times log10 of 0.5
    /// is about -6.02 dB; value 10 gives 0 dB.
    /// </summary>
    public static float LinearToDecibel(int value)
    {
        float linear = (float)value / 10;

        // Values above 10 are capped at 0 dB.
        if (linear > 1.0f)
        {
            return 0;
        }

        // Zero maps to -144 dB instead of taking log10 of 0, which would be negative infinity.
        if (Mathf.Approximately(0, linear))
        {
            return -144;
        }

        float dB = 20.0f * Mathf.Log10(linear);
        return dB;
    }

    public AudioClip GetVoiceOverAudioClip(string name, GetAudioClipDelegate defaultFunction = null)
    {
        // Null, empty or whitespace names and unknown names both fall back to defaultFunction, or
        // to null when none is given.
        if (string.IsNullOrWhiteSpace(name))
        {
            if (defaultFunction == null)
            {
                return null;
            }
            else
            {
                return defaultFunction();
            }
        }
        else if (_voiceOverClips.ContainsKey(name))
        {
            return _voiceOverClips[name];
        }
        else
        {
            if (defaultFunction == null)
            {
                return null;
            }
            else
            {
                return defaultFunction();
            }
        }
    }

    public AudioSource PlayVoiceOverFromRoomProperties(string propertyName, GetAudioClipDelegate defaultFunction = null)
    {
        var vo = GetVoiceOverFromRoomProperties(propertyName, defaultFunction);
        return PlayVoiceOver(vo);
    }

    public AudioClip GetVoiceOverFromRoomProperties(string propertyName, GetAudioClipDelegate defaultFunction = null)
    {
        // Outside a room the lookup is treated as a blank name, so only defaultFunction can supply
        // a clip.
        if (PhotonNetwork.CurrentRoom == null)
        {
            return GetVoiceOverAudioClip(null, defaultFunction);
        }

        // A missing property, or a value that is not a string, becomes null through the "as" cast
        // and takes the same fallback path.
        return GetVoiceOverAudioClip(PhotonNetwork.CurrentRoom.CustomProperties.GetOrElse(propertyName, null) as string, defaultFunction);
    }

    public AudioClip GetHowToPlayVox(GameMode mode)
    {
        // EnterRiff uses the writing tutorial; every other mode uses the picking tutorial, with an
        // auto-refresh variant from AudioLibraryV2 when that option is on.
        if (mode == GameMode.EnterRiff)
        {
            return howToWriteVox;
        }

        if (Utils.AutoRefreshPickARiffEnabled())
        {
            return Singleton<AudioLibraryV2>.Instance.howToPickAutoRefreshVox;
        }
        return howToPickVox;
    }

    public AudioClip GetHowToPlayMusic(GameMode mode)
    {
        if (mode == GameMode.EnterRiff)
        {
            return howToWriteMux;
        }
        if (Utils.AutoRefreshPickARiffEnabled())
        {
            return Singleton<AudioLibraryV2>.Instance.howToPickAutoRefreshMux;
        }
        return howToPickMux;
    }

    /// <summary>
    /// Supplies a fallback clip when a voice-over name cannot be resolved.
    /// </summary>
    public delegate AudioClip GetAudioClipDelegate();

    public enum UiSfx
    {
        MenuMovement,
        MenuSelect,
        MenuError,
        CountdownBeepLow,
        CountdownBeepHigh,
        Swipe,
        ResultsBubble,
        ResultsBubbleUp,
        ResultsNameAppear,
        ResultsLeaderboardRearrange
    }

    /// <summary>
    /// One inline sound-effect tag: the text to find, its display form, and the clips one of which
    /// plays when the tag is found.
    /// </summary>
    public class SfxReplacement
    {
        public string toFind;
        public string displayReplacement;
        public List<AudioClip> clips = new List<AudioClip>();

        /// <summary>
        /// The three wrapped forms of toFind, for example "(airhorn)", "[airhorn]" and "*airhorn*".
        /// </summary>
        public List<string> midSentenceReplacements = new List<string>();

        public SfxReplacement(string find, string display, AudioClip clip)
        {
            // Only this constructor lower-cases the find text; the array constructor keeps it as
            // given.
            toFind = find.ToLower();
            displayReplacement = display;
            clips.Add(clip);
            // Must run after toFind is set, since the wrapped forms are built from it.
            StoreMidsentenceReplacements();
        }

        public SfxReplacement(string find, string display, AudioClip[] clip)
        {
            toFind = find;
            displayReplacement = display;
            clips.AddRange(clip);
            StoreMidsentenceReplacements();
        }

        private void StoreMidsentenceReplacements()
        {
            midSentenceReplacements.Add("(" + toFind + ")");
            midSentenceReplacements.Add("[" + toFind + "]");
            midSentenceReplacements.Add("*" + toFind + "*");
        }

        public AudioClip GetClip()
        {
            // The int overload of Random.Range excludes its upper bound, so the index is 0 to
            // Count - 1.
            return clips[UnityEngine.Random.Range(0, clips.Count)];
        }
    }
}
