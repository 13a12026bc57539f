/*
 * Names the voice to request by language code, voice name and gender.
 */
namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech
{
    public class VoiceConfig
    {
        public string languageCode;
        public string name;
        public Enumerators.SsmlVoiceGender gender;        
    }
}
