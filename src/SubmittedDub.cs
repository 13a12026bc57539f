/*
 * Turns one player's typed line into a submission: the constructor trims and optionally filters
 * the text, then splits it into an ordered list of playback pieces in which spoken text goes to
 * the text-to-speech manager and recognised sound effect ids become audio clips. displayText,
 * toPlayback and unlockedAchievements are ready once the constructor returns, though speech clips
 * arrive later through a callback into each DubPlaybackHelper. displayText holds the filtered
 * wording with each effect id swapped for its display text, dubText what is spoken, and
 * ToEventData sends the display version with the id and player list.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;

/// <summary>
///     Keeps track of a user's dub submission and where to look for their riff for audio.
/// </summary>
public class SubmittedDub
{

    /// <summary>
    ///     Unique Identifier.
    /// </summary>
    public string id;

    /// <summary>
    ///     Identifiers for all the players speaking this play back
    /// </summary>
    public List<string> playerIDs = new List<string>();

    /// <summary>
    ///     Original Dubbed text.
    /// </summary>
    public string dubText;

    /// <summary>
    ///     Displayed dub with replaced sfx references.
    /// </summary>
    public string displayText;

    /// <summary>
    ///     Gender of voice over.
    /// </summary>
    public Gender? gender;

    /// <summary>
    ///     Language of voice over.
    /// </summary>
    public string languageCode;

    /// <summary>
    ///     The hashed Vote Id (if it was submitted via twitch).
    /// </summary>
    public string twitchVoteId;

    /// <summary>
    ///     Is this submission a Riff For Me?
    /// </summary>
    public bool isRiffForMe;

    /// <summary>
    ///     Is this submission actually a TTS version? (not all Riff For Mes will be TTS)
    /// </summary>
    public bool usingTts;

    /// <summary>
    ///     Did this TTS item get filtered out by a moderator?
    /// </summary>
    public bool moderatorRejected;

    /// <summary>
    ///     Sequence of dubs, which can include tts, sfx and Riff For Me audio.
    /// </summary>
    public List<DubPlaybackHelper> toPlayback = new List<DubPlaybackHelper>();

    /// <summary>
    ///     Achievements associated with submitting the dub.
    /// </summary>
    public List<Achievement> unlockedAchievements = new List<Achievement>();

    /// <summary>
    ///     Constructor that parses dub submission for sfx.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="playerId"></param>
    /// <param name="submitted"></param>
    /// <param name="gender"></param>
    /// <param name="languageCode"></param>
    public SubmittedDub(string id, string playerId, string submitted, Gender? gender, string languageCode = null)
    {
        // A blank id gets a fresh GUID string, so every submission ends up with a non-empty id.
        this.id = string.IsNullOrWhiteSpace(id) ? Guid.NewGuid().ToString() : id;
        this.gender = gender;
        // A blank language falls back to the default, and any other language unlocks the
        // foreign-language achievement before the text is even looked at.
        this.languageCode = string.IsNullOrWhiteSpace(languageCode) ? WtdTtsManager.GetDefaultLanguage() : languageCode;
        if(this.languageCode != WtdTtsManager.GetDefaultLanguage())
        {
            unlockedAchievements.Add(Achievement.FOREIGN_LANGUAGE_TTS);
        }

        // The submitter is always first in playerIDs; AddPlayers only appends after it.
        playerIDs.Add(playerId);

        // get the default display text
        dubText = submitted.Trim();
        // submitted must not be null, since Trim is called on it. If the filter lookup or the
        // filter itself throws, both texts fall back to the trimmed input and parsing still goes
        // ahead.
        try
        {
            if(GameDataHelper.Instance.UseBadWordFilter())
            {
                // Item1 is the text to show and Item2 the text to speak, so the two can differ
                // after filtering.
                var displayAndDubText = Utils.ApplyBadWordFilter(dubText);
                displayText = displayAndDubText.Item1;
                dubText = displayAndDubText.Item2;
            }
            else
            {
                displayText = dubText;
            }
        }
        catch (Exception)
        {
            displayText = dubText;
        }

        // Blank text leaves usingTts false and toPlayback empty, so this submission has nothing to
        // play.
        if (string.IsNullOrWhiteSpace(dubText))
        {
            // at least keep display consistent between all clients, regardless of moderator version
            return;
        }

        usingTts = true;

        // parse SFX references if any
        ParseSubmitted();

        // fix double spacing caused by removal of replacements
        displayText = Regex.Replace(displayText, @"\s+", " ");
    }

    /// <summary>
    ///     Adds more players to the submission.
    /// </summary>
    /// <param name="players"></param>
    public void AddPlayers(List<string> players)
    {
        // Skips ids already present, so each player appears once at its first position; players
        // must not be null.
        for (int i=0;i<players.Count;i++)
        {
            if(!playerIDs.Contains(players[i]))
            {
                playerIDs.Add(players[i]);
            }
        }
    }

    /// <summary>
    ///     Converts necessary data to event data expected by the streaming clients.
    /// </summary>
    /// <returns></returns>
    public Dictionary<string, object> ToEventData()
    {
        var eventData = new Dictionary<string, object>();
        eventData.Add("id", id);
        eventData.Add("playerIDs", playerIDs.ToArray());
        // Sends displayText rather than dubText, so screens show the filtered wording with effect
        // ids replaced.
        eventData.Add("dub", displayText);
        return eventData;
    }

    /// <summary>
    ///     Parse play riff submission for inline sfx.
    /// </summary>
    private void ParseSubmitted()
    {
        // First pass: when the whole trimmed line equals one effect id, ignoring case, the
        // submission becomes that single effect with its display text and nothing is spoken.
        var sfxReplacements = AudioManager.Instance.GetReplacements();
        for (int i = 0; i < sfxReplacements.Count; i++)
        {
            var toPlay = sfxReplacements[i];
            var midSentenceReplacements = toPlay.midSentenceReplacements;
            for (int j = 0; j < midSentenceReplacements.Count; j++)
            {
                var id = midSentenceReplacements[j];
                if (dubText.Equals(id, StringComparison.CurrentCultureIgnoreCase))
                {
                    displayText = toPlay.displayReplacement;

                    toPlayback.Add(new DubPlaybackHelper(toPlay.GetClip(), DubPlaybackHelper.DubPlaybackType.Sfx));
                    unlockedAchievements.Add(Achievement.ALL_SFX_SUBMISSION);
                    return;
                }
            }
        }

        // no full sentence match
        int sfxCount = 0; // if number of sfx ids matches total parse, then use get achievement
        // Both counters rise on every effect found; sfxStartIndex is checked against the inline
        // cap, sfxCount feeds the achievement checks below.
        int sfxStartIndex = 0;
        var ttsPart = "";
        for (var i = 0; i < dubText.Length; i++)
        {
            var foundSfx = false;
            var current = dubText.Substring(i);
            // Once the cap is reached, the rest of the line is spoken as plain text, ids included;
            // a null cap means no limit.
            if(RtConstants.MAX_INLINE_SFX != null && sfxStartIndex >= RtConstants.MAX_INLINE_SFX)
            {
                ttsPart += current;
                break;
            }

            // At each position the replacement lists are tried in order and the first id the
            // remaining text starts with wins, so when one id is a prefix of another the one
            // listed earlier is taken, not the longer one.
            for (var j = 0; j < sfxReplacements.Count; j++)
            {
                var toPlay = sfxReplacements[j];
                var midSentenceReplacements = toPlay.midSentenceReplacements;
                for (int k = 0; k < midSentenceReplacements.Count; k++)
                {
                    var id = midSentenceReplacements[k];
                    if (!current.StartsWith(id, StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }

                    foundSfx = true;
                    sfxStartIndex++;
                    // Pending text is flushed before the effect so pieces keep their typed order;
                    // whitespace-only text is not flushed or cleared and carries over into the
                    // next spoken piece.
                    if(ttsPart.Trim().Length > 0)
                    {
                        toPlayback.Add(new DubPlaybackHelper(ttsPart, gender, languageCode));
                        ttsPart = "";
                    }

                    // highlight or replace sfx in UI text
                    var foundText = current.Substring(0, id.Length);
                    // Replace swaps every occurrence of the exact matched spelling at once; other
                    // casings of the same id wait for their own match.
                    displayText = displayText.Replace(foundText, toPlay.displayReplacement);
                    // An ellipsis replacement is pulled against the word before it, e.g. 'wait
                    // ...' with two spaces takes two passes to become 'wait...'; the counter stops
                    // after 100 passes.
                    if(toPlay.displayReplacement == "...")
                    {
                        var removeExceptions = 0;
                        while(displayText.Contains(" ...") && removeExceptions < 100)
                        {
                            removeExceptions++;
                            displayText = displayText.Replace(" ...", "...");
                        }
                    }

                    // update cursor for **all** strings
                    i += id.Length - 1;
                    sfxCount++;

                    // add to playback
                    toPlayback.Add(new DubPlaybackHelper(toPlay.GetClip(), DubPlaybackHelper.DubPlaybackType.Sfx));
                    // With the loop's own i++ the cursor lands just past the id: in 'hi boom!'
                    // with id 'boom' found at 3, i becomes 6 and the next step reads '!' at 7.
                    break;
                }

                if (foundSfx)
                {
                    break;
                }
            }

            // Characters that start no id are copied one at a time into the pending speech text.
            if (!foundSfx) // current char belongs to tts string
            {
                ttsPart += dubText[i].ToString();
            }
        }

        // Speech text left after the last effect becomes the final piece.
        if (ttsPart.Trim().Length > 0)
        {
            toPlayback.Add(new DubPlaybackHelper(ttsPart, gender, languageCode));
        }

        if (toPlayback.Count > 0)
        {
            // With 'boom' as an id, 'hi boom there' gives speech, effect, speech, so one effect
            // among three pieces earns the inline achievement; 'boom boom' gives two effects and
            // no speech, so sfxCount 2 equals the count 2 and earns the all-effects one.
            if(sfxCount == 1 && toPlayback.Count > 1)
            {
                unlockedAchievements.Add(Achievement.INLINE_SFX);
            }
            else if(sfxCount > 0 && sfxCount == toPlayback.Count)
            {
                unlockedAchievements.Add(Achievement.ALL_SFX_SUBMISSION);
            }
            return;
        }

        // no sfx, just tts
        toPlayback.Add(new DubPlaybackHelper(dubText, gender, languageCode));
    }

    /// <summary>
    ///     Small helper class that stores the details of all the tts or sfx that need to be played back for this dub.
    /// </summary>
    public class DubPlaybackHelper
    {

        /// <summary>
        ///     The types of playback line items for a submission.
        /// </summary>
        public enum DubPlaybackType
        {
            /// <summary>
            /// TTS is the first member, so it is also the default value of playbackType.
            /// </summary>
            TTS,
            Sfx,
            RifferAudio,
        }

        /// <summary>
        ///     Playback the associated audio.
        /// </summary>
        public AudioClip audioClip;

        /// <summary>
        ///     Male or female voice.
        /// </summary>
        public Gender? gender;

        /// <summary>
        ///     Text to dub.
        /// </summary>
        public string dub;

        /// <summary>
        ///     Time where the audio should be cut off instead of playing the full audio clip. Needed to fix tts extra audio.
        /// </summary>
        public float? cutOffEndAmount;

        private string languageCode;

        /// <summary>
        ///     Determines what type of playback to perform.
        /// </summary>
        public DubPlaybackType playbackType;

        /// <summary>
        /// Used for ready-made clips such as effects; dub, gender and the cut-off stay unset.
        /// </summary>
        public DubPlaybackHelper(AudioClip clip, DubPlaybackType type)
        {
            audioClip = clip;
            playbackType = type;
        }

        /// <summary>
        /// This constructor never assigns playbackType, so text pieces are TTS through the enum
        /// default, which IsTts relies on.
        /// </summary>
        public DubPlaybackHelper(string dub, Gender? gender = default, string languageCode = null)
        {
            this.languageCode = languageCode;
            if(string.IsNullOrWhiteSpace(this.languageCode))
            {
                this.languageCode = WtdTtsManager.GetDefaultLanguage();
            }

            this.dub = dub;
            this.gender = gender;

            cutOffEndAmount = WtdTtsManager.Instance.GetTtsEndOfClipCutOffTime(this.languageCode);

            // don't setup the audio clip for download yet, we wait for requests to be made in order.
            WtdTtsManager.Instance.GenerateAudioClip(dub, gender, UpdateAudioClip, this.languageCode);
        }

        public bool IsSfx()
        {
            return playbackType == DubPlaybackType.Sfx;
        }

        /// <summary>
        /// A true result means the submitter used a "Play Riff for me!" option.
        /// </summary>
        /// <returns></returns>
        public bool IsRifferAudio()
        {
            return playbackType == DubPlaybackType.RifferAudio;
        }
        public bool IsTts()
        {
            return playbackType == DubPlaybackType.TTS;
        }

        /// <summary>
        /// Callback handed to GenerateAudioClip; until it runs, audioClip is null for speech
        /// pieces.
        /// </summary>
        private void UpdateAudioClip(AudioClip clip)
        {
            audioClip = clip;
        }
    }
}
