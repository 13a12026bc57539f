/*
 * Holds the synthesized audio content, as a string, returned for a request with its id.
 */
using System;

namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech
{
    public class PostSynthesizeResponse
    {
        public Int64 requestId = 0;
        public string audioContent;
    }
}
