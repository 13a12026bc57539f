// Stand-in for UnityEngine.CrashReportHandler (Unity Cloud Diagnostics): keeps the metadata that would go with a
// crash report; nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        static readonly Dictionary<string, string> s_Metadata = new Dictionary<string, string>();

        public static bool enableCaptureExceptions { get; set; } = true;

        public static void SetUserMetadata(string key, string value)
        {
            if (value == null) s_Metadata.Remove(key); else s_Metadata[key] = value;
        }

        public static string GetUserMetadata(string key) => s_Metadata.TryGetValue(key, out var value) ? value : null;
    }
}
