/// <summary>
/// Enumerations shared across the game: achievements, stats, modes, visibility, streaming-client
/// events, kick reasons, bot IQ, moderation, profanity filtering and controllers. Many members
/// carry explicit numbers, so reordering or inserting members can change existing values.
/// </summary>
public enum Achievement
{
    /// <summary>
    /// Numbering starts at 1, so default(Achievement), which is 0, matches no member.
    /// </summary>
    WRITE_FIRST_RIFF = 1,
    PICK_FIRST_RIFF = 2,
    NO_VOTES = 3,
    ALL_VOTES = 4,
    WIN_EVERY_ROUND = 5,
    WIN_ROUND_LONG_RESPONSE = 6,
    ONE_WORD_WINNER = 7,
    INLINE_SFX = 8,
    COMPLETE_WRITE_A_RIFF = 9,
    COMPLETE_PICK_A_RIFF = 10,
    MAX_ROUNDS = 11,
    QUICK_RIFF_RESPONSE = 12,
    LAST_SECOND_RESPONSE = 13,
    WIN_3_GAMES_IN_ROW = 14,
    BAD_WORD_FILTER = 15,
    NO_VOTES_ALL_GAME = 16,
    MULTIPLE_PEOPLE_SAME_RESPONSE = 17,
    ALL_SFX_SUBMISSION = 18,
    WIN_MULTIPLE_ROUNDS_SAME_RESPONSE = 19,
    NEW_PICK_A_RIFF_HAND = 20,
    WIN_GAME_BY_2X = 21,
    WORST_TO_FIRST = 22,
    COMPLETED_5_GAMES = 23,
    COMPLETED_10_GAMES = 24,
    VOTE_FOR_RIFF_BOT = 25,
    RIFFBOT_WINS_GAME = 26,
    SAME_PLAYERS_2_GAMES = 27,
    SAME_PLAYERS_5_GAMES = 28,
    FOREIGN_LANGUAGE_TTS = 29,
    RIFF_FOR_ME_EVERY_ROUND = 30
}

public enum ChristmasClipsFilterType
{
    On,
    Only,
    Off
}

public enum GameMode
{
    EnterRiff,
    PickARiff,
}

public enum GameVisibility
{
    /// <summary>
    /// Unknown is 0, so an unset GameVisibility reads as Unknown.
    /// </summary>
    Unknown,
    Public,
    Private,
    Local
}

public enum Stat
{
    TOTAL_GAMES = 1
}

public enum StreamingClientEventType
{
    KickStreamingClientUser,
    /// <summary>
    /// Value 1 is left unused; the members after this count up, making PickARiffSubmission 8 and
    /// leaving 9 free.
    /// </summary>
    UpdateWaitingForPlayerList = 2,
    WaitingForDubInputCountdown,
    PlayVoiceOver,
    SubmissionPlaybackById,
    RiffForMeSubmission,
    WaitingForVotesCountdown,
    PickARiffSubmission,
    UnlockAchievement = 10,
    EndOfGame,
    StartingGameCountdown,
    NewGameSamePlayersCountdown,
    NewGameSamePlayersStarted,
    SkipDubPlayback,
    WriteARiffSubmission,
    WaitingForModerationInputCountdown,
    RiffRejected,
    /// <summary>
    /// These three are pinned high and in descending order, apart from the counted sequence.
    /// </summary>
    RemoteClientConfirmed = 99,
    Ps4ChatBlockedByUser = 98,
    VoiceChatBlocked = 97
}

public enum StreamingClientKickClientType
{
    ConsoleMultiPlayerBocked,
    StreamingClientsNotAllowed,
    StreamingClientsFull,
    CrossPlayBlockedByHost,
    HostDoesNotAllowUgc,
    KickedByHost,
    BlockedByHost
}

public enum RiffBotIq
{
    Low,
    Med,
    Hi
}

public enum ModerationEventType
{
    NotEnabled,
    VerifyPassword,
    InvalidPassword,
    ModExists,
    ValidLogin,
    /// <summary>
    /// Skips 5, so InputTimeExpired becomes 7.
    /// </summary>
    ApprovalSubmitted = 6,
    InputTimeExpired
}

public enum ProfanityFilterType
{
    /// <summary>
    /// None, not Unknown, is 0, so an unset ProfanityFilterType reads as None; Moderate and Strict
    /// are 1 and 2.
    /// </summary>
    Unknown = 100,
    None = 0,
    Moderate,
    Strict
}

public enum ControllerType
{
    PS,
    Xbox,
    Switch
}
