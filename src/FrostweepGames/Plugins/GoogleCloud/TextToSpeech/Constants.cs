/*
 * Fixed settings for Google Cloud Text-to-Speech calls: the synthesize and voice-list endpoints,
 * which share one API version, plus the default encoding, sample rate and volume gain.
 */
namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech
{
    public class Constants
    {
        public const string API_VERSION = "v1";

        /// <summary>
        /// Both endpoint strings are built from API_VERSION at compile time, so changing it moves
        /// them together.
        /// </summary>
        public const string POST_TEXT_SYNTHESIZE = "https://texttospeech.googleapis.com/" + API_VERSION + "/text:synthesize";
        public const string GET_LIST_VOICES = "https://texttospeech.googleapis.com/" + API_VERSION + "/voices";

        /// <summary>
        /// Starts a query string, so it fits only a URL that has no query yet.
        /// </summary>
        public const string API_KEY_PARAM = "?key=";

        public const Enumerators.AudioEncoding DEFAULT_AUDIO_ENCODING = Enumerators.AudioEncoding.LINEAR16;
        public const double DEFAULT_SAMPLE_RATE = 16000;
        public const double DEFAULT_VOLUME_GAIN_DB = 0;
    }
}
