/*
 * Holds the voice list returned by a request, tagged with its request id.
 */
using System;

namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech
{
    public class GetVoicesResponse
    {
        public Int64 requestId = 0;
        public Voice[] voices;
    }
}
