/*
 * Gathers the game's fixed settings: room property keys, platform idents, player, round and timer
 * limits, hand and text sizes, special player ids and medal colors.
 */
using System.Linq;
using UnityEngine;

public class RtConstants {
    private const bool RANDOM_MATCHMAKING_ALLOWED = true;

    /// <summary>
    /// Returns ExternalAppOverrides' live answer.
    /// </summary>
    public static bool AllowRandomMatchmaking() =>
        ExternalAppOverrides.AllowMatchmaking();

    // Update the javascript source and host on the web server for this repo.
    public const int REMOTE_PLAY_VERSION = 2;

    public const string GAME_MODE_ROOM_PROPERTY = "game_mode";
    public const string REMOTE_PLAY_VERSION_ROOM_PROPERTY = "remote_play_version";
    public const string CAN_JOIN_MID_GAME_ROOM_PROPERTY = "can_join_mid_game";

    public const string ROUNDS_REMAINING_VERSION_ROOM_PROPERTY = "rr";
    public const string CLIP_PACK_ROOM_PROPERTY = "cp";
    public const string AVAILABLE_MATCHMAKING_SPOTS_ROOM_PROPERTY = "ams";
    public const string MATCHMAKING_DEV_MODE_ROOM_PROPERTY = "mmdv";
    public const string REMOTE_CLIENT_USER_IDS_ROOM_PROPERTY = "rcui";
    public const string PROFANITY_FILTER_TYPE_ROOM_PROPERTY = "profanity_filter";
    
    /// <summary>
    /// Eight of the keys above; REMOTE_CLIENT_USER_IDS_ROOM_PROPERTY is not included. The array is
    /// static and not readonly, so its contents can change at runtime.
    /// </summary>
    public static string[] MATCHMAKING_ROOM_PROPERTIES = new[] {
        GAME_MODE_ROOM_PROPERTY,
        REMOTE_PLAY_VERSION_ROOM_PROPERTY,
        ROUNDS_REMAINING_VERSION_ROOM_PROPERTY,
        CLIP_PACK_ROOM_PROPERTY,
        CAN_JOIN_MID_GAME_ROOM_PROPERTY,
        AVAILABLE_MATCHMAKING_SPOTS_ROOM_PROPERTY,
        MATCHMAKING_DEV_MODE_ROOM_PROPERTY,
        PROFANITY_FILTER_TYPE_ROOM_PROPERTY
    };

    // Amount of matchmaking times that still allow you to join, but block
    // you from finding another game.
    public const float QUIT_ROOM_BLOCK_MATCHMAKING_COUNT = 2f;

    // If there are more than these rounds remaining, you can't matchmake.
    public const int MATCHMAKING_BLOCK_MIN_REMAINING_ROUNDS = 2;

    /// <summary>
    /// Sets the wait between tries for a room and the number of tries.
    /// </summary>
    public const float MATCHMAKING_NO_ROOM_FOUND_DELAY = 1f;
    public const float MATCHMAKING_NO_ROOM_RETRY_COUNT = 30f;

    // How long you can be in matchmaking if you left a game you were in recently.
    public const float MATCHMAKING_QUIT_ROOM_TIMEOUT = 300f;

    public const float MATCHMAKING_QUIT_ROOM_IMMEDIATE_TIMEOUT = 60f;
    public const ControllerType CONTROLLER_TYPE = ControllerType.Xbox;
    public const bool ALLOW_VOICE_CHAT = true;

    public const string PS4_PLATFORM_IDENT = "PS4";
    public const string SWITCH_PLATFORM_IDENT = "SWITCH";
    public const string XBOX_PLATFORM_IDENT = "XBOX";
    public const string STEAM_PLATFORM_IDENT = "STEAM";

    /// <summary>
    /// Selects Steam from the four idents above.
    /// </summary>
    public const string PLATFORM_IDENT = STEAM_PLATFORM_IDENT;

    public const float SUBMISSION_MODERATION_COUNTDOWN = 20f;

    /// <summary>
    /// A nullable value, set to null.
    /// </summary>
    public static readonly float? MAX_INLINE_SFX = null;

    public const float MAX_TTS_PLAYBACK_TIME = 15f;
    public const bool HOST_CAN_SKIP_PLAYBACK = false;
    public const float RIFF_FOR_ME_PENALTY = 0.75f;

    /// <summary>
    /// PickARiffHelper deals this id no hand, and IsRiffBot compares against it.
    /// </summary>
    public const string RIFF_BOT_PLAYER_ID = "RIFF_BOT";

    public const string RIFF_BOT_NICK_NAME = "RIFF BOT";

    /// <summary>
    /// This player gets a whole new pick-a-riff hand each round.
    /// </summary>
    public const string TWITCH_CHAT_PLAYER_ID = "TWITCH_CHAT";

    public const string TWITCH_CHAT_NICK_NAME = "TWITCH CHAT";
    public const string CLIENT_URL = "game-client.example";

    /// <summary>
    /// Each pick-a-riff hand is filled up to this many cards.
    /// </summary>
    public const int PICK_A_RIFF_HAND_SIZE = 6;

    /// <summary>
    /// Pick-a-riff subtitles are cut to this many characters.
    /// </summary>
    public const int MAX_DUB_LENGTH_CHARACTERS = 150;

    public const int MAX_PLAYER_NAME_LENGTH = 10;

    public const string DISCORD_LINK = "https://community.example/invite";

    public static bool ALLOW_NO_SCORE_MODE = true;

    /// <summary>
    /// Medal colors in 0 to 1 components; gold is (1, about 0.843, 0). These are static fields, not
    /// constants, so they can be reassigned.
    /// </summary>
    public static Color goldColor = new(1, 215 / 255f,
        0);

    public static Color silverColor = new(192 / 255f,
        192 / 255f, 192 / 255f);

    public static Color bronzeColor = new(205 / 255f,
        127 / 255f, 50 / 255f);

    public const int SHOW_UPDATED_OPTIONS_CURRENT_VERSION = 1;

    public const string TWITCH_CLIENT_ID =
        "YOUR_TWITCH_CLIENT_ID";

    public const string PHOTON_APP_ID =
        "YOUR_PHOTON_APP_ID";

    public const string GAME_VERSION = "v0.1_local_play";
    public const string JAVASCRIPT_VERSION = "1";

    public const int MAX_CREATE_ROOM_ATTEMPTS = 50;
    public const float START_GAME_COUNTDOWN_TIME = 3;

    public const float SUBTITLE_PADDING = 60f;

    /// <summary>
    /// Min and max pairs bound the dub input and vote times.
    /// </summary>
    public const int MIN_DUB_INPUT_TIME = 30;
    public const int MAX_DUB_INPUT_TIME = 120;
    public const int MIN_VOTE_TIME = 15;
    public const int MAX_VOTE_TIME = 60;
    public const float MIN_VOTE_TIME_KICK_AUDIENCE = 15f;

    public const int MAX_STREAMING_USERS = 5;

    public const bool IS_CONSOLE = false;
    public const bool IS_SWITCH = false;

    public const bool SPEED_MODE_DEBUG = false;

    public const bool PLAY_INTRO_VOICE_OVER = true;

    /// <summary>
    /// A local game holds 2 to 6 players and up to 12 audience members.
    /// </summary>
    public const int MAX_LOCAL_PLAYERS = 6;
    public const int MIN_PLAYERS = 2;
    public const int MAX_AUDIENCE = 12;

    /// <summary>
    /// A game runs from 3 to 10 rounds.
    /// </summary>
    public const int MIN_ROUNDS = 3;
    public const int MAX_ROUNDS = 10;

    public const float WAIT_FOR_PLAYER_TO_REJOIN_TIME = 10f;
    public const bool ON_PLAYER_DISCONNECT_WAIT_FOR_RECONNECT = true;
}
