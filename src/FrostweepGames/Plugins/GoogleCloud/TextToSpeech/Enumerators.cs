/*
 * The service's enumerations, named as the service spells them in its JSON: the encodings it can
 * return audio in and the genders it gives voices.
 */
namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech
{
    public class Enumerators
    {
        public enum AudioEncoding
        {
            AUDIO_ENCODING_UNSPECIFIED,
            LINEAR16,
            MP3,
            OGG_OPUS
        }

        public enum SsmlVoiceGender
        {
            SSML_VOICE_GENDER_UNSPECIFIED,
            MALE,
            FEMALE,
            NEUTRAL
        }
    }
}
