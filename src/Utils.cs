using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using Crosstales.BWF;
using Crosstales.BWF.Model.Enum;
using Crosstales.Common.Util;
using Crosstales.RTVoice.Model.Enum;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Random = UnityEngine.Random;
using SystemIoDirectory = System.IO.Directory;
using SystemIoFile = System.IO.File;
using SystemIoPath = System.IO.Path;

public class Utils : MonoBehaviour {

  private const string NUMBERS = "1234567890";
  private const string LETTERS = "ABCDEFGHJKLMNOPQRSTUVWXYZ";
  private static string[] BAD_WORDS = {
    "ANAL", "ANUS", "FUCK", "SUCK", "CUCK", "COCK", "PISS", "TITS", "HOES", "JIZZ",
    "MOAN", "TITZ", "DICK", "SHIT", "CUNT", "KUNT", "SHAG", "BLOW", "WANK", "PUSS",
    "SUCC", "ASS", "SEX",
    // Below are names that I won't apply the bad word filter to, but I will block if they
    // are trying to name their room. For instance, if someone has "Sucked" in their name and
    // this is censored to "S####d" since the bad word filter has UYF plugged into it, we don't
    // want a public room with a code of "S####D" and joining people can't find it.
    "FUK", "FUC", "SUK", "SUC", "COK", "COC", "KOK", "KOC", "DIK", "DIC", "HOE", "TIT",
    "JEWS", "DEGO", "DAGO", "DONG", "NAZI", "KYKE", "KIKE", "NIG", "NYG", "NGA", "NGGA",
    "RAPE", "KKK"
  };

  // For moderation, we need to replace bad words server-side and show a different name.
  private static List<string> badWordReplacementCharacters = new List<string>
                                                               { "@", "#", "$", "%", "&" };
  private static Regex badWordReplaceRegex = new Regex("<bad_word_man>(.*?)</bad_word_man>");
  private static Regex arabicRegex = new Regex(@"[\u0600-ۿ]|[ݐ-ݿ]|[ﭐ-ﰿ]|[ﹰ-ﻼ]");
  private static bool? _isChristmasTime = null;

  private static string GetRandomRoomNameInternal(int numLetters = 4) {
    string roomName = "";

    for (int i = 0; i < numLetters; ++i) {
      roomName += LETTERS[Random.Range(0, LETTERS.Length)];
    }

    return roomName;
  }

  public static string GetRandomRoomName(int numLetters = 4) {
    string roomName = null;

    while (roomName == null) {
      roomName = GetRandomRoomNameInternal(numLetters);

      for (int i = 0; i < BAD_WORDS.Length; ++i) {
        string badWord = BAD_WORDS[i];

        if (roomName.Contains(badWord)) {
          roomName = null;
          break;
        }
      }
    }

    return roomName;
  }

  public static string GetRandomModerationPassword(int length = 5) {
    string moderationPassword = "";

    for (int i = 0; i < length; ++i) {
      moderationPassword += NUMBERS[UnityEngine.Random.Range(0, NUMBERS.Length)];
    }

    return moderationPassword;
  }

  // folder start from StreamingAssets ex: "VideoClips"
  public static List<string> GetRandomVideos(int count, string folder = "VideoClips") {
    List<string> videos = new List<string>();
    string[] files = SystemIoDirectory.GetFiles(Application.streamingAssetsPath + SystemIoPath.DirectorySeparatorChar + folder, "*.mp4");

    List<string> fileList = new List<string>(files);

    for (int i = 0; i < count && fileList.Count > 0; ++i) {
      string movie = fileList[UnityEngine.Random.Range(0, fileList.Count)];
      fileList.Remove(movie);

      string movieFileName = movie.Substring(movie.LastIndexOf(SystemIoPath.DirectorySeparatorChar) + 1);
      videos.Add(movieFileName);
    }

    return videos;
  }

  public static List<string> GetPhotonPlayerIds() {
    List<string> playerIds = new List<string>();
    IEnumerable<int> playerKeys = PhotonNetwork.CurrentRoom.Players.Keys;

    foreach (int key in playerKeys) {
      playerIds.Add(PhotonNetwork.CurrentRoom.Players[key].UserId);
    }

    return playerIds;
  }

  public static (float start, float? end) GetMovieDubStartAndEndTimes(string movieName) {
    ClipInfo clipInfo = GetClipInfo(movieName);
    return (clipInfo.startTime, clipInfo.endTime);
  }

  public static ClipInfo GetClipInfo(string movieName) {
    SRTParser parser = new SRTParser(movieName);

    SubtitleBlock subtitleBlock = parser.GetDubBlock();

    if (subtitleBlock != null) {
      return new ClipInfo() {
        startTime = (float)subtitleBlock.From,
        endTime = (float)subtitleBlock.To,
        gender = subtitleBlock.Gender
      };
    }

    // Movie-Gender-StartTime-EndTime (in seconds)
    string[] parts = movieName.Replace(".mp4", "").Split('-');
    Gender gender = Gender.MALE;

    try {
      if (parts[1].ToLower() == "f") {
        gender = Gender.FEMALE;
      }
    } catch (Exception) {}

    float startTime = 0f;
    float? endTime = null;

    try {
      startTime = float.Parse(parts[2]);
    } catch (Exception) {}

    try {
      endTime = float.Parse(parts[3]);
    } catch (Exception) {}

    return new ClipInfo() {
      startTime = startTime,
      endTime = endTime,
      gender = gender
    };
  }

  // We can't circumvent gun cocking characters, so we replace it with text that will ONLY show
  // on the player's own device and then display that one.
  public static string CircumventSfxBadWordFiltering(string input) {
    var bwfManager = Singleton<BWFManager>.Instance;

    if (bwfManager == null) {
      return input;
    }

    string tempInput = input;

    // Gun cocking is different, it contains a symbol that bad word filter ignores, so
    // we replace it with something we can ignore
    while (tempInput.ToLower().Contains("(gun cocking)")) {
      int index = tempInput.ToLower().IndexOf("(gun cocking)");
      int endIndex = index + "(gun cocking)".Length;

      tempInput = tempInput.Substring(0, index) + " ||CIRCUMVENT_GUN_SFX|| " + tempInput.Substring(endIndex);
    }

    return bwfManager.ReplaceAll(tempInput, ManagerMask.BadWord).Replace(
      " ||CIRCUMVENT_GUN_SFX|| ", "(Gun Cocking)");
  }

  public static (string, string) ApplyBadWordFilter(string input) {
    string filteredNormal = CircumventSfxBadWordFiltering(input);

    if (input.ToLower() == filteredNormal.ToLower()) {
      return (filteredNormal, filteredNormal);
    }

    // This is the streamer mode filtered output, which we can send as a serialized field to all
    // clients
    string filteredSerialized = "";
    string filteredHidden = "";
    bool previousCharacterMatched = true;

    for (int i = 0; i < input.Length; ++i) {
      if (input[i] == filteredNormal[i]) {
        filteredHidden += input[i];
        filteredSerialized += input[i];
        previousCharacterMatched = true;
      } else if (previousCharacterMatched == true) {
        previousCharacterMatched = false;
        filteredHidden += "(censored)";
        badWordReplacementCharacters.Shuffle();
        filteredSerialized += String.Join("",
          badWordReplacementCharacters);
      }
    }

    return (filteredSerialized, filteredHidden);
  }

  public static bool IsArabic(string text) {
    return arabicRegex.IsMatch(text);
  }

  public static void SetUiText(
    string text, TMP_Text stylizedText, UnityEngine.UI.Text arialText, ArabicText arabicText
  ) {
    if (stylizedText.font.HasCharacters(text)) {
      arabicText.enabled = false;
      arialText.text = "";
      stylizedText.text = text;
    } else if (IsArabic(text)) {
      stylizedText.text = "";
      arialText.text = text;
      arabicText.Text = text;
      arabicText.enabled = true;
      arabicText.FixTextForUI();
    } else {
      // Arial, or just show empty text but we can always fall back to arial
      arabicText.enabled = false;
      arialText.text = text;
      stylizedText.text = "";
    }
  }

  public static void ClearRenderTexture(RenderTexture texture) {
    RenderTexture rt = RenderTexture.active;
    RenderTexture.active = texture;
    GL.Clear(true, true, Color.clear);
    RenderTexture.active = rt;
  }

  public static string FormatScore(int score) {
    return String.Format("{0:n0}", score);
  }

  public static List<string> GetClipsFromStreamingAssetsFolder(string folderName) {
    return new List<string>(SystemIoDirectory.GetFiles(Application.streamingAssetsPath +
      SystemIoPath.DirectorySeparatorChar + folderName, "*.mp4")).Select(GetFilename).ToList();
  }

  public static List<string> GetPickARiffOptionsFromStreamingAssets() {
    string[] files = SystemIoDirectory.GetFiles(Application.streamingAssetsPath +
      SystemIoPath.DirectorySeparatorChar + "PickARiff", "*.txt");

    var results = files.Where(x => x.EndsWith(
      "_AdditionalPickARiff.txt") == false).Select(
      x => x.Replace(Application.streamingAssetsPath + SystemIoPath.DirectorySeparatorChar,
      "")).ToList();

    // There is an additional PAR file that exists to allow the user to install
    // text files for use with mods in specialized text order, so we read this
    // file and use these items ahead of all of the other random PAR options.
    string additionalPickARiffFilePath = Application.streamingAssetsPath +
      SystemIoPath.DirectorySeparatorChar + "PickARiff" +
      SystemIoPath.DirectorySeparatorChar + "_AdditionalPickARiff.txt";

    if (SystemIoFile.Exists(additionalPickARiffFilePath) == true) {
      try {
        string[] lines = SystemIoFile.ReadAllLines(additionalPickARiffFilePath);

        foreach (var line in lines) {
          string filePath = line;

          // Skip any spaces
          if (String.IsNullOrWhiteSpace(filePath) == false) {
            // .NET by default requires us to have the format containing backslashes, but
            // Unity converts them to forward slashes and doesn't convert path separators
            // back... so we SHOULD be fine if we always set the forward slashes in this file,
            // and figure out the platform accordingly.
            filePath = FormatFilePath(filePath);
            results.Add(filePath);
          }
        }
      } catch (Exception e) {
        Debug.LogException(e);
      }
    }

    return results;
  }

  public static string GetPickARiffAudioPath(string textFilePath) {
    string audioFilePath = textFilePath.Replace(".txt", ".wav");

    if (SystemIoFile.Exists(Application.streamingAssetsPath + SystemIoPath.DirectorySeparatorChar +
      audioFilePath) == true) {
      return audioFilePath;
    }

    return null;
  }

  // We expect the full path is passed in in the textFilePath parameter here
  public static string GetSubtitlesForPickARiffTextFile(string textFilePath) {
    var fullPath = Application.streamingAssetsPath + SystemIoPath.DirectorySeparatorChar + textFilePath;

    try {
      // In C#, on OSX, for instance, we cannot pass in a path with backslashes for a Directory
      // seperator. We need make sure to use the platform-specific character
      return SystemIoFile.ReadAllText(FormatFilePath(fullPath));
    } catch (Exception e) {
      Debug.LogError(e);
    }

    return null;
  }

  public static string GetSubtitlesForAudioFile(string audioFilePath) {
    var fullPath = Application.streamingAssetsPath + SystemIoPath.DirectorySeparatorChar +
      audioFilePath.Replace(".wav", ".txt");

    try {
      // In C#, on OSX, for instance, we cannot pass in a path with backslashes for a Directory
      // seperator. We need make sure to use the platform-specific character
      return SystemIoFile.ReadAllText(FormatFilePath(fullPath));
    } catch (Exception e) {
      Debug.LogError(e);
    }

    return null;
  }

  public static string GetFilename(string file) {
    return file.Substring(file.LastIndexOf(SystemIoPath.DirectorySeparatorChar) + 1);
  }

  public static IEnumerator FadeAllGraphics(GameObject gameObject, float duration) {
    var graphics = gameObject.GetComponentsInChildren<Graphic>();
    Dictionary<int, float> startingAlpha = new Dictionary<int, float>();

    for (int i = 0; i < graphics.Length; ++i) {
      startingAlpha[graphics[i].GetInstanceID()] = graphics[i].color.a;
    }

    float elapsed = 0f;

    while (elapsed <= duration) {
      elapsed += Time.deltaTime;

      for (int i = 0; i < graphics.Length; ++i) {
        graphics[i].SetAlpha(Mathf.Lerp(
          startingAlpha[graphics[i].GetInstanceID()], 0f, elapsed / duration));
      }

      yield return null;
    }
  }

  public static float GetAdditionalSubtitlePadding(string clip) {
    if (clip == null) {
      return 0f;
    }

    if (clip.StartsWith("WarOfTheRobots")) {
      return 160f;
    }

    if (clip.StartsWith("VoyageToThePlanetOfPrehistoricWomen")) {
      return 20f;
    }

    if (clip.StartsWith("BattleOfTheWorlds")) {
      return 80f;
    }

    if (clip.StartsWith("JesseJamesMeetsFrankensteinsDaughter")) {
      return 60f;
    }

    if (clip.StartsWith("CityOfTheDead_0_03_50")) {
      return 120f;
    }

    if (clip.StartsWith("SantaFeTrail")) {
      return 360f;
    }

    return 0f;
  }

  public static List<Graphic> GetAlphaChangingGraphics(GameObject obj) {
    List<Graphic> graphics = new List<Graphic>(obj.GetComponentsInChildren<TMP_Text>());
    graphics.AddRange(obj.GetComponentsInChildren<Image>());

    return graphics.Where(x => x.color.a > 0).ToList();
  }

  public static string SanitizeDubInput(string text) {
    return text.Replace('–', '-')
      .Replace('—', '-')
      .Replace('―', '-')
      .Replace('‗', '_')
      .Replace('‘', '\'')
      .Replace('’', '\'')
      .Replace('‚', ',')
      .Replace('‛', '\'')
      .Replace('“', '"')
      .Replace('”', '"')
      .Replace('„', '"')
      .Replace("…", "...")
      .Replace('′', '\'')
      .Replace('″', '"');
  }

  public static void DebugThreadCount() {
    ThreadPool.GetMaxThreads(out int maxWorkerThreads, out int _);
    ThreadPool.GetAvailableThreads(out int availableWorkerThreads, out int _);

    var count = maxWorkerThreads - availableWorkerThreads;
    Debug.Log("\nRunning Threads Count: " + count);
  }

  public static UnityWebRequest GetAudioClipWebRequest(string filePath) {
    filePath = "file://" + filePath;

    return UnityWebRequestMultimedia.GetAudioClip(filePath, AudioType.WAV);
  }

  public static string FormatRoomCode(string roomCode) {
    // Only alphabet characters allowed, and get rid of spaces
    return Regex.Replace(roomCode, "[^a-zA-Z]", string.Empty).ToUpper();
  }

  public static void SetRoomProperty(string name, object value) {
    var properties = new Dictionary<string, object>();
    properties.Add(name, value);

    SetRoomProperties(properties);
  }

  public static void SetRoomProperties(Dictionary<string, object> properties) {
    if (PhotonNetwork.CurrentRoom == null) {
      return;
    }

    Hashtable hashtable = new Hashtable();

    foreach (string key in properties.Keys) {
      hashtable.Add(key, properties[key]);
    }

    PhotonNetwork.CurrentRoom.SetCustomProperties(hashtable);
  }

  public static bool GetRoomPropertyBool(string name, bool defaultValue = false) {
    if (PhotonNetwork.CurrentRoom == null) {
      return defaultValue;
    }

    return (bool)PhotonNetwork.CurrentRoom.CustomProperties.Get(name, defaultValue);
  }

  public static string GetRoomPropertyString(string name) {
    if (PhotonNetwork.CurrentRoom == null) {
      return null;
    }

    return (string)PhotonNetwork.CurrentRoom.CustomProperties.Get(name, null);
  }

  public static string GetHelpTextFromFile(string filename) {
    string helpText = "";

    if (String.IsNullOrWhiteSpace(filename) == false) {
      try {
        helpText = SystemIoFile.ReadAllText(
          Application.streamingAssetsPath +
          SystemIoPath.DirectorySeparatorChar + "Ui" +
          SystemIoPath.DirectorySeparatorChar + "OptionsHelp" +
          SystemIoPath.DirectorySeparatorChar + filename + ".txt"
        ).ToUpper();
      } catch (Exception ex) {
        Debug.LogError(ex);
      }
    }

    return helpText;
  }

  // If the MTDs are readying, or, if we're the host and the sound setup thingy is up,
  // or we're on web and we're paused and someone's joining, or paused for any other reason...
  public static bool ShouldWaitForCountdown() {
    if (LocalPlayWebPauseGame.Instance.IsPausedAndShouldWait() == true) {
      return true;
    }

    if (LocalPlayWebPauseGame.Instance.IsPaused() == true) {
      return true;
    }

    // Or... if we're just sending an invite
    if (MatchMakingManager.Instance.IsSendingInvite() &&
        LocalPlayWebPauseGame.Instance.CanChangeTimescale() == true) {
      return true;
    }

    return false;
  }

  public static Gender GetGenderFromString(string gender) {
    if (String.IsNullOrWhiteSpace(gender) == false && gender.ToLower() == "f") {
      return Gender.FEMALE;
    }

    return Gender.MALE;
  }

  public static string GetStringForGender(Gender? gender) {
    if (gender.HasValue && gender.Value == Gender.FEMALE) {
      return "f";
    }

    return "m";
  }

  public static string GetHostPlatform() {
    if (PhotonNetwork.CurrentRoom == null) {
      return null;
    }

    try {
      return (string)PhotonNetwork.CurrentRoom.CustomProperties.Get("host_platform",
        "STEAM");
    } catch (Exception) {
      return null;
    }
  }

  public static bool CheckAndHandleMissingClip(string clipName) {
    if (GameDataHelper.Instance == null) {
      return false;
    }

    if (GameDataHelper.Instance.IsHost() == true) {
      return false;
    }

    if (SystemIoFile.Exists(VideoPlayerHelper.GetMoviePath(clipName,
      "VideoClips")) == false) {
      AlertUi.Instance.Open(AlertUi.AlertType.MissingClip);
      LocalPlayWebGameManager.Instance.Quit();
      return true;
    }

    return false;
  }

  public static bool AutoRefreshPickARiffEnabled() {
    if (GameDataHelper.Instance != null && GameDataHelper.Instance.IsHost() == true) {
      return SaveDataManager.Instance.GetGameSettings().refreshHandEachRound;
    }

    // Non-host clients listen to the room property set by the host
    return PhotonNetwork.CurrentRoom != null && (bool)PhotonNetwork.CurrentRoom.CustomProperties
      .Get("auto_refresh_par", false);
  }

  public static string GetCensoredNameReplacement() {
    return "CENSORED";
  }

  public static string FormatFilePath(string path) {
    // If we actually need to modify files, we need to use platform specific directory separators, but
    // otherwise if we're just reading files, we can use the universal format which is forward slashes,
    // not backslashes.
    path = path.Replace('\\', '/');

    return path;
  }

  public static bool IsPlayingModeWithBlockedUgc() {
    return false;
  }

  public static bool PublicRoomBlockedByUgc(GameMode gameMode) {
    return false;
  }

  public static string CheckUpdatePlayerNickname(Player player, List<string> playerNames) {
    string nickname = player.NickName;
    var gameSettings = SaveDataManager.Instance.GetGameSettings();

    // Figure out if we need to replace their name
    bool shouldReplaceName = false;

    if (shouldReplaceName == false) {
      shouldReplaceName = gameSettings.badWordFilter == true &&
        RequireTwitchLogin() == false &&
        Singleton<BWFManager>.Instance.GetAll(nickname, ManagerMask.BadWord).Count > 0;
    }

    if (shouldReplaceName == true) {
      nickname = GetCensoredNameReplacement();
    } else if (nickname.Length > RtConstants.MAX_PLAYER_NAME_LENGTH) {
      nickname = nickname.Substring(0, RtConstants.MAX_PLAYER_NAME_LENGTH).Trim();
    }

    // Just in case bozos mess with it
    string nicknameToUse = nickname;

    // "Riff Bot" is FORBIDDEN
    if (nicknameToUse.ToLower().Replace(" ", "") == "riffbot") {
      nicknameToUse = "HUMAN";
    }

    int tries = 1;

    while (playerNames.Contains(nicknameToUse.ToUpper()) || nicknameToUse.ToLower() == "RIFF BOT".ToLower()) {
      nicknameToUse = nickname + " " + tries;
      tries++;
    }

    nicknameToUse = nicknameToUse.ToUpper();

    if (nickname != nicknameToUse || shouldReplaceName) {
      player.NickName = nicknameToUse;

      LocalPlayWebGameManager.Instance.PlayerNameChanged(player);
    }

    return nicknameToUse;
  }

  public static bool IsUgcBlocked(GameMode mode) {
    return false;
  }

  public static void ShowUgcParentalControl() {
  }

  public static int CompareVersions(string version1, string version2) {
    List<int> version1Ints = version1.Split('.').Select(x => Int32.Parse(x)).ToList();
    List<int> version2Ints = version2.Split('.').Select(x => Int32.Parse(x)).ToList();

    while (version1Ints.Count < version2Ints.Count) {
      version1Ints.Add(0);
    }

    while (version2Ints.Count < version1Ints.Count) {
      version2Ints.Add(0);
    }

    for (int i = 0; i < version1Ints.Count; ++i) {
      if (version1Ints[i] > version2Ints[i]) {
        return 1;
      }

      if (version1Ints[i] < version2Ints[i]) {
        return -1;
      }
    }

    return 0;
  }

  public static bool RequireTwitchLogin() {
    // Don't require it on normal games
    if (SaveDataManager.Instance.GetGameSettings().requireTwitchLogin == false ||
      (PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.IsVisible == true)) {
      return false;
    }

    return true;
  }

  public static bool IsChristmasTime() {
    if (_isChristmasTime == null) {
      DateTime now = DateTime.Now;
      _isChristmasTime = (now.Month == 11 && now.Day >= 22) ||
        now.Month == 12 || (now.Month == 1 && now.Day <= 15);
    }

    return (bool)_isChristmasTime;
  }

  public static void UnloadSprites(Sprite[] sprites) {
    sprites = null;
  }

  public static string FormatBytes(long bytes) {
    string[] format = {"B", "KB", "MB", "GB", "TB"};

    double result = bytes;
    int i;
    for (i = 0; i < format.Length && bytes >= 1024; i++, bytes /= 1024)
      result = (bytes / 1024.0);

    return String.Format("{0:0.##} {1}", result, format[i]);
  }
}
