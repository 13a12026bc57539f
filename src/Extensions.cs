/*
 * Static extension methods used across the game: letterboxing a camera to 16:9, adjusting UI
 * graphics and RectTransforms, dictionary lookups with defaults, and reading Photon player and
 * room properties. SetInternalPlayerID writes a player's identity as one batch of custom
 * properties. The Get and Is methods read those properties back, and most of them fall back to a
 * default when a key is absent. ComputeGameManager combines these reads to choose one player's
 * internal ID. The GetHelpText overloads map filter settings to Spanish UI strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using VivoxUnity;

public static class Extensions {
    /// <summary>
    /// Custom-property keys shared by the setter and getters below; a value written under one of
    /// these keys is only found by a getter that uses the same constant.
    /// </summary>
    private const string MODERATOR_PROPERTY = "MODERATOR";
    private const string PLAYER_ID_PROPERTY = "WTD_PLAYER_ID";
    private const string SERVER_PLAYER_ID = "SERVER";
    private const string UNITY_APP_PLAYER = "UNITY_APP_PLAYER";
    private const string PLATFORM_PROPERTY = "PLATFORM_ID";
    private const string VOICE_CHAT_ID = "VOICE_CHAT_ID";
    private const string VOICE_CHAT_DISPLAY_NAME = "VOICE_CHAT_DISPLAY_NAME";
    private const string CLIP_PATCH_VERSION = "CLIP_PATCH_VERSION";
    
    /// <summary>
    /// Shrinks the viewport rect so the visible area stays 16:9. For example, 1024x768 gives scale
    /// 0.75, which is a full-width band 0.75 high with y 0.125 (bars top and bottom). 2560x1080
    /// gives scale 1.333, so width becomes 0.75 and x becomes 0.125 (bars at the sides).
    /// </summary>
    public static void LetterboxCamera(this Camera camera, bool checkAddLetterboxedCamera = true) {
        float width = Screen.width;
        float height = Screen.height;
        float targetAspect = 16f / 9f;
        float scale = width / height / targetAspect;
        if (scale < 1f) {
            Rect rect = camera.rect;
            rect.width = 1f;
            rect.height = scale;
            rect.x = 0f;
            rect.y = (1f - scale) / 2f;
            camera.rect = rect;
        } else {
            float newScale = 1f / scale;
            Rect rect2 = camera.rect;
            rect2.width = newScale;
            rect2.height = 1f;
            rect2.x = (1f - newScale) / 2f;
            rect2.y = 0f;
            camera.rect = rect2;
        }
    }

    /// <summary>
    /// GetComponentsInParent with true also searches inactive objects, starting at this object and
    /// walking up; the first match is the nearest one, and the result is null when nothing matches.
    /// </summary>
    public static T GetComponentInParentIncludeInactive<T>(this MonoBehaviour mono) where T : class {
        T[] componentsInParent = mono.GetComponentsInParent<T>(true);
        if (componentsInParent.Length == 0) {
            return default(T);
        }

        return componentsInParent[0];
    }

    /// <summary>
    /// Each entry is expected to look like "userId|moviePath". Parts after a second '|' are
    /// ignored. An entry with no '|' makes split[1] throw.
    /// </summary>
    public static List<DubCommand> ToCommands(this string[] input) {
        List<DubCommand> commands = new List<DubCommand>();
        // ReSharper disable once ForCanBeConvertedToForeach
        for (int i = 0; i < input.Length; i++) {
            string[] split = input[i].Split(new char[]{'|'});
            commands.Add(new DubCommand {userId = split[0], moviePath = split[1]});
        }
        return commands;
    }
        
    /// <summary>
    /// Fisher-Yates shuffle done in place. The int overload of Random.Range excludes its upper
    /// bound, so r falls in [i, count-1]. For an empty or one-item list, last is 0 or less and the
    /// loop never runs.
    /// </summary>
    public static void Shuffle<T>(this IList<T> ts) {
        var count = ts.Count;
        var last = count - 1;
        for (int i = 0; i < last; ++i) {
            var r = UnityEngine.Random.Range(i, count);
            var tmp = ts[i];
            ts[i] = ts[r];
            ts[r] = tmp;
        }
    }

    /// <summary>
    /// Builds options that deliver a raised event to this player's actor only.
    /// </summary>
    public static RaiseEventOptions GetTargetedEventOptions(this Player player) {
        var opt = new RaiseEventOptions();
        opt.TargetActors = new[] {player.ActorNumber};
        return opt;
    }

    /// <summary>
    /// Only the presence of the key counts; its stored value is never read.
    /// </summary>
    public static bool IsModerator(this Player player) {
        return player.CustomProperties.ContainsKey(MODERATOR_PROPERTY);
    }

    public static bool IsUnityAppPlayer(this Player player) {
        return player.CustomProperties.ContainsKey(UNITY_APP_PLAYER);
    }

    /// <summary>
    /// Falls back to Photon's UserId when the custom ID has not been set. A stored value that is
    /// not a string makes the cast throw.
    /// </summary>
    public static string GetInternalPlayerID(this Player player) {
        object value;
        if (player.CustomProperties.TryGetValue(PLAYER_ID_PROPERTY, out value)) {
            return (string) value;
        }

        // this shouldn't happen...
        return player.UserId;
    }

    /// <summary>
    /// Players without the property are treated as Steam, which matches the value
    /// SetInternalPlayerID writes.
    /// </summary>
    public static string GetPlatformId(this Player player) {
        object value;
        if (player.CustomProperties.TryGetValue(PLATFORM_PROPERTY, out value)) {
            return (string) value;
        }

        // this "shouldn't" happen, but
        // in case I forget to add this to another platform
        // just return STEAM
        return "STEAM";
    }

    /// <summary>
    /// The fallback is a new GUID on every call, so repeated calls for a player without the
    /// property return different IDs.
    /// </summary>
    public static string GetVoiceChatId(this Player player) {
        object value;
        if (player.CustomProperties.TryGetValue(VOICE_CHAT_ID, out value)) {
            return (string) value;
        }

        // this shouldn't happen...
        return Guid.NewGuid().ToString();
    }
    
    public static string GetVoiceDisplayName(this Player player) {
        object value;
        if (player.CustomProperties.TryGetValue(VOICE_CHAT_DISPLAY_NAME, out value)) {
            return (string) value;
        }

        // this shouldn't happen...
        return "Anonymous Player";
    }
    
    /// <summary>
    /// Returns 0 when the property is missing. The stored value must be a boxed int, or the cast
    /// throws.
    /// </summary>
    public static int GetClipPatchVersion(this Player player) {
        object value;
        if (player.CustomProperties.TryGetValue(CLIP_PATCH_VERSION, out value)) {
            return (int) value;
        }

        return 0;
    }

    /// <summary>
    /// Starts from the local player's current property table and sets it on the given player, so
    /// the ID, voice chat fields, platform, app flag and clip version are all sent together in one
    /// SetCustomProperties call.
    /// </summary>
    public static void SetInternalPlayerID(this Player player, string id) {
        var propHash = PhotonNetwork.LocalPlayer.CustomProperties;
        propHash[PLAYER_ID_PROPERTY] = id;
        propHash[UNITY_APP_PLAYER] = true;
        propHash[PLATFORM_PROPERTY] = "STEAM";
        propHash[VOICE_CHAT_DISPLAY_NAME] = VoiceChatManager.Instance.GetVoiceChatDisplayName();
        propHash[VOICE_CHAT_ID] = VoiceChatManager.Instance.GetVoiceChatId();
        propHash[CLIP_PATCH_VERSION] = VideoClipPatchHelper.CURRENT_CLIP_VERSION;
        player.SetCustomProperties(propHash);
    }

    /// <summary>
    /// Marks the player with the reserved SERVER ID, which IsServer and ComputeGameManager both
    /// check.
    /// </summary>
    public static void SetIsLocalPlayServer(this Player player) {
        player.SetInternalPlayerID(SERVER_PLAYER_ID);
    }

    public static bool IsServer(this Player player) {
        return player.GetInternalPlayerID() == SERVER_PLAYER_ID;
    }

    /// <summary>
    /// A game_manager_id stored on PhotonNetwork.CurrentRoom wins. Only when it is missing is a
    /// manager computed from the given room's players.
    /// </summary>
    public static string GetLocalPlayGameManager(this Room room) {
        object gameManagerId;
        PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue("game_manager_id", out gameManagerId);
        if (gameManagerId != null) {
            return (string)gameManagerId;
        }

        return room.ComputeGameManager();
    }

    /// <summary>
    /// Candidates exclude the server, Unity app players, moderators and any IDs in ignorePlayerIds.
    /// The lowest ActorNumber wins: with actors 1 (server), 3 and 2, actor 2 is chosen. The method
    /// returns null when no candidate is left.
    /// </summary>
    public static string ComputeGameManager(this Room room, List<string> ignorePlayerIds = null) {
        IEnumerable<Player> players = new List<Player>(room.Players.Values).Where(x => x.GetInternalPlayerID() != SERVER_PLAYER_ID &&
                                           !x.IsUnityAppPlayer() && !x.IsModerator());

        if (ignorePlayerIds != null) {
            players = players.Where(x => !ignorePlayerIds.Contains(x.GetInternalPlayerID()));
        }

        Player firstPlayer = players.OrderBy(x => x.ActorNumber).FirstOrDefault();
        return firstPlayer?.GetInternalPlayerID();
    }

    /// <summary>
    /// Does nothing unless the image currently shows a RenderTexture; other texture types are left
    /// alone.
    /// </summary>
    public static void ClearRenderTexture(this RawImage image) {
        if (image == null || image.mainTexture == null) {
            return;
        }

        RenderTexture rt = image.mainTexture as RenderTexture;
        if (rt == null) {
            return;
        }

        Utils.ClearRenderTexture(rt);
    }

    /// <summary>
    /// Eases between two values using the curve's output as the blend factor. With start 10, end 20
    /// and Evaluate(t) = 0.5, the result is 15. Curve values outside 0..1 overshoot the range.
    /// </summary>
    public static float Lerp(this AnimationCurve curve, float start, float end, float t) {
        float diff = end - start;
        return start + (curve.Evaluate(t) * diff);
    }

    public static Vector2 Lerp(this AnimationCurve curve, Vector2 start, Vector2 end, float t) {
        Vector2 diff = end - start;
        return start + (curve.Evaluate(t) * diff);
    }

    public static bool IsCurrentResolution(this Resolution resolution) {
        return resolution.width == Screen.width && resolution.height == Screen.height;
    }

    public static string GetDisplay(this Resolution r) {
        return r.width + "x" + r.height;
    }

    public static void SetAlpha(this Graphic g, float a) {
        var col = g.color;
        col.a = a;
        g.color = col;
    }

    public static void SetAlpha(this IList<Graphic> graphics, float a) {
        // ReSharper disable once ForCanBeConvertedToForeach
        for (int i = 0; i < graphics.Count; i++) {
            graphics[i].SetAlpha(a);
        }
    }
    
    public static void SetAlpha(this Graphic[] graphics, float a) {
        // ReSharper disable once ForCanBeConvertedToForeach
        for (int i = 0; i < graphics.Length; i++) {
            graphics[i].SetAlpha(a);
        }
    }
    
    /// <summary>
    /// c is a copy passed by value, so overwriting its alpha affects only this call. With
    /// keepAlpha, each graphic keeps its own alpha and takes only the new RGB.
    /// </summary>
    public static void SetColor(this IList<Graphic> graphics, Color c, bool keepAlpha = true) {
        // ReSharper disable once ForCanBeConvertedToForeach
        for (int i = 0; i < graphics.Count; i++) {
            if (keepAlpha) {
                c.a = graphics[i].color.a;
            }
            graphics[i].color = c;
        }
    }

    /// <summary>
    /// anchoredPosition is a Vector2; the round trip through Vector3 keeps y and drops z.
    /// </summary>
    public static void SetXPosition(this RectTransform rect, float x) {
        Vector3 anchor = rect.anchoredPosition;
        anchor.x = x;
        rect.anchoredPosition = anchor;
    }
    
    public static void SetYPosition(this RectTransform rect, float y) {
        Vector3 anchor = rect.anchoredPosition;
        anchor.y = y;
        rect.anchoredPosition = anchor;
    }
    
    public static void SetHeight(this RectTransform rect, float height) {
        Vector2 sizeDelta = rect.sizeDelta;
        sizeDelta.y = height;
        rect.sizeDelta = sizeDelta;
    }

    public static float GetRotation(this RectTransform rect) {
        return rect.localEulerAngles.z;
    }

    public static void SetRotation(this RectTransform rect, float z) {
        Vector3 angle = rect.localEulerAngles;
        angle.z = z;
        rect.localEulerAngles = angle;
    }

    /// <summary>
    /// The null check comes first because Dictionary.ContainsKey throws on a null key; here a null
    /// key just returns the default.
    /// </summary>
    public static T Get<U, T>(this Dictionary<U, T> dict, U key, T defaultValue = default) {
        if (key == null || !dict.ContainsKey(key)) {
            return defaultValue;
        }

        return dict[key];
    }

    /// <summary>
    /// GetTargetAudioSource can throw while the video's controller is inactive, and that case is
    /// reported as null. Callers must handle a null source.
    /// </summary>
    public static AudioSource GetAudioSource(this VideoPlayer vp) {
        try {
            return vp.GetTargetAudioSource(0);
        }
        catch (Exception) {
            // This is actually pretty normal
            // Seems to happen when the video hasn't yet begun? It errors saying "Could not get track since the Controller is not active during this time segment."
            // Just suppress and continue
            return null;
        }
    }

    /// <summary>
    /// Collects active TMP_Text and Image components on the object and its children. Only those
    /// with alpha above zero are kept, so fully transparent graphics are left out of later fades.
    /// </summary>
    public static List<Graphic> GetAlphaChangingGraphics(this GameObject obj) {
        List<Graphic> list = new List<Graphic>(obj.GetComponentsInChildren<TMP_Text>());
        list.AddRange(obj.GetComponentsInChildren<Image>());
        return list.Where(x => x.color.a > 0.0f).ToList();
    }

    /// <summary>
    /// Unlike Get, there is no null guard, so a null reference-type key throws from ContainsKey.
    /// </summary>
    public static K GetOrElse<T, K>(this Dictionary<T, K> dict, T key, K defaultValue = default) {
        if(dict.ContainsKey(key)) {
            return dict[key];
        }
        return defaultValue;
    }

    /// <summary>
    /// A null payload becomes an empty dictionary. A payload of any other type makes the cast
    /// throw.
    /// </summary>
    public static Dictionary<string, T> GetEventDict<T>(this EventData photonEvent) {
        if (photonEvent.CustomData == null) {
            return new Dictionary<string, T>();
        }

        return (Dictionary<string, T>) photonEvent.CustomData;
    }

    /// <summary>
    /// Reads one key from a Dictionary&lt;string, T&gt; payload and returns defaultValue when the
    /// payload is null or the key is missing.
    /// </summary>
    public static T GetEventDictData<T>(this EventData photonEvent, string key, T defaultValue = default) {
        if (photonEvent.CustomData == null) {
            return defaultValue;
        }

        return ((Dictionary<string,T>)photonEvent.CustomData).GetOrElse(key, defaultValue);
    }

    /// <summary>
    /// Scans from the end and moves the first participant with IsSelf to index 0. The list is
    /// unchanged when none has IsSelf.
    /// </summary>
    public static void MoveSelfToFront(this List<IParticipant> participants) {
        // ReSharper disable once ForCanBeConvertedToForeach
        for (int i = participants.Count - 1; i >= 0; i--) {
            if (participants[i].IsSelf) {
                IParticipant moveToTopIndex0 = participants[i];
                participants.RemoveAt(i);
                participants.Insert(0, moveToTopIndex0);
                return;
            }
        }
    }
    
    /// <summary>
    /// Returns false when there is no VoiceChatManager instance, so blocking is only checked once
    /// voice chat exists.
    /// </summary>
    public static bool IsBlocked(this IParticipant participant) {
        if (VoiceChatManager.Instance != null && VoiceChatManager.Instance.IsGenericBlocked(participant.Account.Name)) {
            return true;
        }

        return false;
    }

    public static bool IsRankedVotingColor(this Color c) {
        return c == RtConstants.goldColor || c == RtConstants.silverColor || c == RtConstants.bronzeColor;
    }

    /// <summary>
    /// On and Only have their own text; any other value gets the text that says Christmas clips are
    /// excluded.
    /// </summary>
    public static string GetHelpText(this ChristmasClipsFilterType filter) {
        switch (filter) {
            case ChristmasClipsFilterType.On: {
                return "Incluye todos los clips, incluidos los de Navidad, en las partidas que creas.";
            }
            case ChristmasClipsFilterType.Only: {
                return "Incluye solo clips de Navidad en las partidas que creas.";
            }
        }

        return "Los clips de Navidad no se incluyen en las partidas que creas.";
    }

    /// <summary>
    /// Med and Hi have their own text; any other value falls through to the fully random
    /// description.
    /// </summary>
    public static string GetHelpText(this RiffBotIq iq) {
        switch (iq) {
            case RiffBotIq.Med: {
                return "Riff Bot responde usando riffs escritos para el clip actual.";
            }
            case RiffBotIq.Hi: {
                return "Riff Bot usa una mezcla de riffs aleatorios y especificos de un clip.";
            }
        }

        return "Riff Bot responde con riffs completamente aleatorios.\n\n¡No nos culpes si no tienen sentido!";
    }

    public static string GetHelpText(this ProfanityFilterType filterType) {
        switch (filterType) {
            case ProfanityFilterType.Moderate: {
                return "Censura las palabrotas y blasfemias de los riffs enviados por los jugadores.\n\nStreamers - Se recomienda usar la funcion de moderacion.";
            }
            case ProfanityFilterType.Strict: {
                return "Censura las palabras odiosas de los riffs enviados por los jugadores.\n\nSe permiten blasfemias.\n\nStreamers - Se recomienda usar la funcion de moderacion.";
            }
        }

        return "No se censuran los riffs.";
    }

    /// <summary>
    /// Both Moderate and Strict censor riffs. Every other value, including None, turns the filter
    /// off.
    /// </summary>
    public static bool UseBadWordFilter(this ProfanityFilterType filterType) {
        switch (filterType) {
            case ProfanityFilterType.Moderate:
            case ProfanityFilterType.Strict:
                return true;
        }

        return false;
    }
    
    /// <summary>
    /// Room-property readers. Each returns its default when the key is absent, and each cast
    /// requires the stored value to have exactly that type, for example a boxed int for game_mode.
    /// </summary>
    public static GameMode GetGameMode(this ExitGames.Client.Photon.Hashtable customProperties) {
        return (GameMode)customProperties.Get("game_mode", (int)GameMode.EnterRiff);
    }
    
    public static ProfanityFilterType GetProfanityFilter(this ExitGames.Client.Photon.Hashtable customProperties) {
        return (ProfanityFilterType)customProperties.Get("profanity_filter", (int)ProfanityFilterType.None);
    }

    public static int GetRemotePlayVersion(this ExitGames.Client.Photon.Hashtable customProperties) {
        return (int)customProperties.Get("remote_play_version", RtConstants.REMOTE_PLAY_VERSION);
    }
    
    public static int GetRemainingRounds(this ExitGames.Client.Photon.Hashtable customProperties) {
        return (int) customProperties.Get("rr", 1000);
    }
    
    public static int GetMatchMakingAvailableSlots(this ExitGames.Client.Photon.Hashtable customProperties) {
        return (int) customProperties.Get("ams", 5);
    }

    public static bool CanJoinMidGame(this ExitGames.Client.Photon.Hashtable customProperties) {
        return (bool) customProperties.Get("can_join_mid_game", false);
    }

    public static bool IsMatchMakingDevMode(this ExitGames.Client.Photon.Hashtable customProperties) {
        return (bool) customProperties.Get("mmdv", false);
    }
    
    public static int GetClipPackVersion(this ExitGames.Client.Photon.Hashtable customProperties) {
        return (int) customProperties.Get("cp", VideoClipPatchHelper.CURRENT_CLIP_VERSION);
    }
    
}
