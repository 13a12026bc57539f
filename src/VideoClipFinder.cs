/*
 * Picks which video clips to show from the VideoClips streaming-assets folder. It avoids repeats
 * within a cycle and across sessions through recently-used and lifetime-viewed lists in the save
 * data. The constructor filters the full list once, and the first GetClip call builds a play
 * order. Each later call takes the next usable clip, refilling and reordering when the order runs
 * out, and a clip queued with QueueNextClip overrides the next pick. GetClipsForTwitchVote draws
 * six clips through GetClip and counts how often each was offered, which puts less-offered clips
 * earlier in later refills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;


public class VideoClipFinder {
    private readonly List<string> _allClips;
    private List<string> _remainingClips; // so we don't keep repeating any clips most recently seen
    private bool _initialized;
    private string _lastClip;

    private VideoClipPatchHelper _patchHelper;

    /// <summary>
    /// Served by the next GetClip call ahead of the order, then cleared.
    /// </summary>
    private string _queuedNextClip;

    private bool _hasTwitchVoteClips = false;
    /// <summary>
    /// Set once any clip is dropped for failing the patch-version check; after that, refills keep
    /// the saved recently-used list instead of clearing it.
    /// </summary>
    private bool _hasSkippedClips = false;

    public VideoClipFinder() {
        // Filters in this order: blocked clips, then the Christmas setting (Only keeps just
        // Christmas clips, Off removes them, any other value keeps all), then WtdClipList clips.
        _allClips = Utils.GetClipsFromStreamingAssetsFolder("VideoClips");
        
        if(ExternalAppOverrides.blockedClips.Count > 0) {
            _allClips = _allClips.Where(x=>!ExternalAppOverrides.blockedClips.Contains(x)).ToList();
        }
        
        switch(SaveDataManager.Instance.GetGameSettings().chritmasFilterType) {
            case ChristmasClipsFilterType.Only:
                _allClips = _allClips.Where(x=>VideoClipPatchHelper.CHRISTMAS_CLIPS.Contains(x)).ToList();
                break;
            case ChristmasClipsFilterType.Off:
                _allClips = _allClips.Where(x=>!VideoClipPatchHelper.CHRISTMAS_CLIPS.Contains(x)).ToList();
                break;
        }
        
        _patchHelper = new VideoClipPatchHelper();
        
        _allClips = _allClips.Where(x=>!WtdClipList.IsWtdClip(x)).ToList();

        
        // The thumbnail restriction applies only when more than 30 clips have thumbnails; with 30
        // or fewer the list stays as it is and HasTwitchVoteClips reports false.
        if(GameDataHelper.Instance != null && GameDataHelper.Instance.TwitchVoteForClipEnabled()) {
            var thumbedClips = _allClips.Where( x=>Singleton<VideoClipThumbnailHelper>.Instance.HasThumbnail(x) ).ToList();
            if(thumbedClips.Count > 30) {
                _hasTwitchVoteClips = true;
                _allClips = thumbedClips;
            }
        }
    }


    public bool HasTwitchVoteClips() {
        return _hasTwitchVoteClips;
    }


    public void QueueNextClip(string clip) {
        _queuedNextClip = clip;
    }


    /// <summary>
    /// Runs once. Clips in recentlyUsedClips are left out, and the rest are placed unseen first,
    /// each group shuffled. For example, clips A, B, C, D with recent {B} and lifetime {B, C} give
    /// A and D in random order, then C, while B waits for the next refill.
    /// </summary>
    private void Init() {
        if(_initialized) {
            return;
        }
        _initialized = true;

        CheckRecentlyUsedNull();

        var fresh = new List<string>();
        var recentlySeen = new List<string>();

        foreach(string clip in _allClips) {
            if(!SaveDataManager.Instance.GetSaveData().recentlyUsedClips.Contains(clip)) {
                if(!SaveDataManager.Instance.GetSaveData().lifetimeViewedClips.Contains(clip)) {
                    fresh.Add(clip);
                } else {
                    recentlySeen.Add(clip);
                }
            }
        }
        
        fresh.Shuffle();
        recentlySeen.Shuffle();

        _remainingClips = new List<string>();
        _remainingClips.AddRange(fresh);
        _remainingClips.AddRange(recentlySeen);

        _patchHelper.EnsureMostRecentInCurrentGame(_remainingClips);
    }


    private void CheckRecentlyUsedNull() {
        if(SaveDataManager.Instance.GetSaveData().recentlyUsedClips == null) {
            SaveDataManager.Instance.GetSaveData().recentlyUsedClips = new List<string>();
        }
        if(SaveDataManager.Instance.GetSaveData().lifetimeViewedClips == null) {
            // The lifetime list is seeded with a copy of the recent list, so clips already marked
            // recent count as viewed.
            SaveDataManager.Instance.GetSaveData().lifetimeViewedClips = new List<string>(SaveDataManager.Instance.GetSaveData().recentlyUsedClips);
        }
    }


    public string GetClip(int? minPatchVersion) {
        Init();

        string clip;
        if(!string.IsNullOrEmpty(_queuedNextClip)) {
            clip = _queuedNextClip;
            _queuedNextClip = null;
        } else {
            CheckRefreshRemainingClips();

            int protectionCatch = 0;
            // Unusable clips at the head are dropped; after 101 drops the loop stops and the head
            // is used anyway. A refill inside the loop keeps the list from running empty.
            while(!_patchHelper.CanUseClip(minPatchVersion, _remainingClips[0])) {
                if(protectionCatch > 100) {
                    break;
                }
                ++protectionCatch;

                _remainingClips.RemoveAt(0);
                _hasSkippedClips = true;
                CheckRefreshRemainingClips();
            }
            
            clip = _remainingClips[0];
        }

        // Also removes a queued clip from the order if it is there, so it is not served a second
        // time in the same cycle.
        _remainingClips.Remove(clip);
        _lastClip = clip;
        
        return clip;
    }


    /// <summary>
    /// Static, so the counts are shared by every finder for the life of the process; refills sort
    /// ascending by them.
    /// </summary>
    private static Dictionary<string, int> _twitchVoteViewCounts = new Dictionary<string, int>();
    public List<string> GetClipsForTwitchVote(int? minPatchVersion) {
        var clips = new List<string>();

        var twitchClips = new HashSet<string>();
        // push the last game clip onto the list so it isn't offered again here
        if(_lastClip != null) {
            twitchClips.Add(HeaderClipInfo.GetClipName(_lastClip));
        }

        int protectionCatch = 0;
        while(clips.Count < 6) {
            // Every draw goes through GetClip, so rejected duplicates are still consumed from the
            // order and still update _lastClip.
            var clip = GetClip(minPatchVersion);
            var clipName = HeaderClipInfo.GetClipName(clip);

            // Clips are compared by HeaderClipInfo.GetClipName, so different paths with the same
            // name count as duplicates. After 50 rejections duplicates are accepted, which
            // guarantees the loop ends with six clips.
            if(protectionCatch < 50 && twitchClips.Contains(clipName)) {
                ++protectionCatch;
                continue;
            }

            twitchClips.Add(clipName);
            _twitchVoteViewCounts[clip] = _twitchVoteViewCounts.GetOrElse(clip,0) + 1;

            clips.Add(clip);
        }
        
        return clips;
    }


    /// <summary>
    /// On a refill, all clips are placed in a new order and hasCycledClips is set in the save data;
    /// the recent list is cleared unless clips were skipped. When vote counts exist, clips offered
    /// fewer times come first, with ties broken by a random key; otherwise the order is a plain
    /// shuffle.
    /// </summary>
    private void CheckRefreshRemainingClips() {
        if(_remainingClips.Count > 0) {
            return;
        }

        _remainingClips = new List<string>(_allClips);
        SaveDataManager.Instance.GetSaveData().hasCycledClips = true;
        if(!_hasSkippedClips) {
            SaveDataManager.Instance.GetSaveData().recentlyUsedClips.Clear();
        }
        
        if(_twitchVoteViewCounts.Count > 0) {
            _remainingClips = _remainingClips.OrderBy( x=>_twitchVoteViewCounts.GetOrElse(x,0) ).ThenBy( x=>UnityEngine.Random.Range(0,1000) ).ToList();
        } else {
            _remainingClips.Shuffle();
        }

        // Moving the last clip to the end keeps it from playing twice in a row across a refill.
        if(_lastClip != null) {
            _remainingClips.Remove(_lastClip); // place the most recent clip at the end (if we're here because of a refresh) so it doesn't play twice in a row
            _remainingClips.Add(_lastClip);
        }

        // The patch helper may still reorder the list after this.
        _patchHelper.EnsureMostRecentInCurrentGame(_remainingClips);
    }


    /// <summary>
    /// Takes the clip out of the current order and records it in both saved lists; Save runs only
    /// when either list gained the clip. Both lists must be non-null, which Init ensures through
    /// CheckRecentlyUsedNull.
    /// </summary>
    public void SetClipRecentlyUsed(string clip) {
        if(_remainingClips != null) {
            _remainingClips.Remove(clip);
        }

        bool changed = false;
        if(!SaveDataManager.Instance.GetSaveData().recentlyUsedClips.Contains(clip)) {
            SaveDataManager.Instance.GetSaveData().recentlyUsedClips.Add(clip);
            changed = true;
        }
        
        if(!SaveDataManager.Instance.GetSaveData().lifetimeViewedClips.Contains(clip)) {
            SaveDataManager.Instance.GetSaveData().lifetimeViewedClips.Add(clip);
            changed = true;
        }

        if(changed) {
            SaveDataManager.Instance.Save();
        }
    }


    /// <summary>
    /// Returns the part after the last directory separator; when there is none, LastIndexOf gives
    /// -1, so the whole string is returned.
    /// </summary>
    private string GetFilename(string file) {
        return file.Substring(file.LastIndexOf(Path.DirectorySeparatorChar) + 1);
    }


    public int? GetClipPatchVersion(string clip) {
        return _patchHelper.GetClipPatchVersion(clip);
    }
}
