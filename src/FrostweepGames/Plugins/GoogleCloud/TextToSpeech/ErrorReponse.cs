/*
 * Carries the error message for a failed request, tagged with its request id.
 */
using System;

namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech
{
    public class ErrorReponse
    {
        public Int64 requestId = 0;
        public string error;
    }
}
