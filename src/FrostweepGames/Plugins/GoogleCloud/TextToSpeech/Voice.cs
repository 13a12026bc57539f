/*
 * One voice of the voice list: its name, the languages it speaks and its gender.
 */
namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech
{
    public class Voice
    {
        public string[] languageCodes;
        public string name;
        public Enumerators.SsmlVoiceGender ssmlGender;
    }
}
