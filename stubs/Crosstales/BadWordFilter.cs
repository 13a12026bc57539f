// Stand-in for Crosstales Bad Word Filter: BWFManager (the scene component the game finds) filters with the bad
// words that the game hands to BadWordManager as text (one word or phrase a line; blank lines and lines starting
// with '#' are skipped). Matches are whole words, case-insensitive; ReplaceAll turns each of their characters into '*'.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Crosstales.BWF.Manager;
using Crosstales.BWF.Model.Enum;
using UnityEngine;

namespace Crosstales.BWF.Model.Enum
{
    [Flags]
    public enum ManagerMask { None = 0, BadWord = 1, Domain = 2, Capitalization = 4, Punctuation = 8, All = 15 }
}

namespace Crosstales.BWF.Manager
{
    public class BadWordManager
    {
        static BadWordManager s_Instance;
        public static BadWordManager Instance => s_Instance ??= new BadWordManager();
        static BadWordManager() { Engine.Resetting += () => s_Instance = null; }

        Regex m_Regex;

        /// <summary>Replaces the word list with the words in text.</summary>
        public void ResetBadWordText(string text)
        {
            var words = (text ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
                .Distinct(StringComparer.OrdinalIgnoreCase).OrderByDescending(w => w.Length).Select(Regex.Escape).ToList();
            m_Regex = words.Count == 0 ? null
                : new Regex(@"(?<![\w])(?:" + string.Join("|", words) + @")(?![\w])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        public List<string> GetAll(string text) =>
            m_Regex == null || string.IsNullOrEmpty(text) ? new List<string>() : m_Regex.Matches(text).Select(m => m.Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

        public string ReplaceAll(string text) =>
            m_Regex == null || string.IsNullOrEmpty(text) ? text
                : m_Regex.Replace(text, m => new string(m.Value.Select(c => char.IsWhiteSpace(c) ? c : '*').ToArray()));
    }
}

namespace Crosstales.BWF
{
    public class BWFManager : MonoBehaviour
    {
        public bool Contains(string text, ManagerMask mask = ManagerMask.All) => GetAll(text, mask).Count > 0;

        public List<string> GetAll(string text, ManagerMask mask = ManagerMask.All) =>
            (mask & ManagerMask.BadWord) != 0 ? BadWordManager.Instance.GetAll(text) : new List<string>();

        public string ReplaceAll(string text, ManagerMask mask = ManagerMask.All) =>
            (mask & ManagerMask.BadWord) != 0 ? BadWordManager.Instance.ReplaceAll(text) : text;
    }
}

namespace Crosstales.Common.Util
{
    /// <summary>Crosstales' shared helpers: Utils imports them but calls none.</summary>
    public static class BaseHelper { }
}
