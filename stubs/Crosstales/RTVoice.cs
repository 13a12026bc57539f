// Stand-in for Crosstales RT-Voice (device text-to-speech): the Speaker with the device's voices. Speech is a made
// clip whose length follows the text (0.06 s per character at rate 1), generated into or played on the given
// AudioSource ("native" speech has no source and just lasts that long); its events are raised on the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using Crosstales.RTVoice.Model;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;

namespace Crosstales.RTVoice.Model.Enum
{
    public enum Gender { UNKNOWN = 0, MALE = 1, FEMALE = 2 }
}

namespace Crosstales.RTVoice.Model
{
    public class Voice
    {
        public string Name { get; }
        public string Culture { get; }
        public Gender Gender { get; }
        public Voice(string name, string culture, Gender gender) { Name = name; Culture = culture; Gender = gender; }
        public override string ToString() => Name + " (" + Culture + ", " + Gender + ")";
    }

    /// <summary>One speech request.</summary>
    public class Wrapper
    {
        public string Uid { get; } = Guid.NewGuid().ToString();
        public string Text { get; }
        public Voice Voice { get; }
        public AudioSource Source { get; }
        public bool SpeakImmediately { get; }
        public float Rate { get; }
        public float Pitch { get; }
        public float Volume { get; }
        public Wrapper(string text, Voice voice, AudioSource source, bool speakImmediately, float rate, float pitch, float volume)
        {
            Text = text; Voice = voice; Source = source; SpeakImmediately = speakImmediately; Rate = rate; Pitch = pitch; Volume = volume;
        }
        public override string ToString() => Uid + ": " + Text;
    }
}

namespace Crosstales.RTVoice
{
    public class Speaker : MonoBehaviour
    {
        public const float SecondsPerCharacter = 0.06f;
        const int Frequency = 22050;

        static Speaker s_Instance;
        /// <summary>
        /// A fixed list of ten voices in five cultures, whereas RT-Voice lists the voices installed
        /// on the device, so a culture outside these five finds no voice here even where a device
        /// would have one.
        /// </summary>
        static readonly List<Voice> s_Voices = new List<Voice>
        {
            new Voice("Alex", "en-US", Gender.MALE), new Voice("Samantha", "en-US", Gender.FEMALE),
            new Voice("Daniel", "en-GB", Gender.MALE), new Voice("Serena", "en-GB", Gender.FEMALE),
            new Voice("Thomas", "fr-FR", Gender.MALE), new Voice("Audrey", "fr-FR", Gender.FEMALE),
            new Voice("Markus", "de-DE", Gender.MALE), new Voice("Anna", "de-DE", Gender.FEMALE),
            new Voice("Jorge", "es-ES", Gender.MALE), new Voice("Monica", "es-ES", Gender.FEMALE),
        };

        sealed class Job { public Wrapper wrapper; public AudioClip clip; public bool started; public double end; public string error; }
        readonly List<Job> m_Jobs = new List<Job>();

        public event Action<Wrapper> OnSpeakStart;
        public event Action<Wrapper> OnSpeakComplete;
        public event Action<Wrapper> OnSpeakAudioGenerationComplete;
        public event Action<Wrapper, string> OnErrorInfo;

        public static Speaker Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    var go = new GameObject("RTVoice");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<Speaker>();
                }
                return s_Instance;
            }
        }

        // One made while the engine tore everything down (a destroyed object asking for it) goes too.
        static Speaker() { Engine.Resetting += () => { if (s_Instance != null) DestroyImmediate(s_Instance.gameObject); s_Instance = null; }; }

        void Awake()
        {
            if (s_Instance == null) { s_Instance = this; DontDestroyOnLoad(gameObject); }
            else if (s_Instance != this) Destroy(this);
        }

        void OnDestroy() { if (s_Instance == this) s_Instance = null; }

        public List<Voice> Voices => new List<Voice>(s_Voices);

        /// <summary>True while a speech request (played on a source or native) is under way.</summary>
        public bool isSpeaking => m_Jobs.Any(j => j.wrapper.SpeakImmediately && j.error == null);

        public Voice VoiceForName(string name, bool isExact = false)
        {
            if (string.IsNullOrEmpty(name)) return null;
            return s_Voices.FirstOrDefault(v => v.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? (isExact ? null : s_Voices.FirstOrDefault(v => v.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        /// <summary>Voices of the culture ("en-US" and "en_us" alike); fuzzy also takes the language alone ("en").</summary>
        public List<Voice> VoicesForCulture(string culture, bool isFuzzy = false)
        {
            if (string.IsNullOrEmpty(culture)) return Voices;
            string c = culture.Replace('_', '-');
            var list = s_Voices.Where(v => v.Culture.Equals(c, StringComparison.OrdinalIgnoreCase)).ToList();
            if (list.Count == 0 && isFuzzy)
            {
                string lang = c.Split('-')[0];
                list = s_Voices.Where(v => v.Culture.Split('-')[0].Equals(lang, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            return list;
        }

        public Voice VoiceForCulture(string culture, int index = 0, string fallbackCulture = "", bool isFuzzy = true)
        {
            var list = VoicesForCulture(culture, isFuzzy);
            if (list.Count == 0 && !string.IsNullOrEmpty(fallbackCulture)) list = VoicesForCulture(fallbackCulture, isFuzzy);
            return list.Count == 0 ? null : list[Math.Min(Math.Max(0, index), list.Count - 1)];
        }

        public List<Voice> VoicesForGender(Gender gender, string culture = "", bool isFuzzy = true) =>
            VoicesForCulture(culture, isFuzzy).Where(v => v.Gender == gender).ToList();

        public Voice VoiceForGender(Gender gender, string culture = "", int index = 0, string fallbackCulture = "", bool isFuzzy = true)
        {
            var list = VoicesForGender(gender, culture, isFuzzy);
            if (list.Count == 0 && !string.IsNullOrEmpty(fallbackCulture)) list = VoicesForGender(gender, fallbackCulture, isFuzzy);
            return list.Count == 0 ? null : list[Math.Min(Math.Max(0, index), list.Count - 1)];
        }

        /// <summary>Makes the speech into source's clip; with speakImmediately it is played there (OnSpeakStart,
        /// OnSpeakComplete), else only generated (OnSpeakAudioGenerationComplete). Returns the request's uid.</summary>
        public string Speak(string text, AudioSource source = null, Voice voice = null, bool speakImmediately = true,
            float rate = 1f, float pitch = 1f, float volume = 1f, string outputFile = "", bool forceSSML = true)
        {
            var job = new Job { wrapper = new Wrapper(text, voice ?? VoiceForCulture("en-US"), source, speakImmediately || source == null, rate, pitch, volume) };
            if (string.IsNullOrWhiteSpace(text)) job.error = "The text is empty.";
            else
            {
                job.clip = MakeClip(job.wrapper);
                if (source != null) source.clip = job.clip;
            }
            m_Jobs.Add(job);
            return job.wrapper.Uid;
        }

        /// <summary>Speaks through the device's own output: no clip reaches the game, the speech just lasts its time.</summary>
        public string SpeakNative(string text, Voice voice = null, float rate = 1f, float pitch = 1f, float volume = 1f, bool forceSSML = true) =>
            Speak(text, null, voice, true, rate, pitch, volume);

        /// <summary>Stops all speech; requests that had started report OnSpeakComplete.</summary>
        public void Silence()
        {
            var jobs = m_Jobs.ToList();
            m_Jobs.Clear();
            foreach (var job in jobs.Where(j => j.started))
            {
                if (job.wrapper.Source != null) job.wrapper.Source.Stop();
                OnSpeakComplete?.Invoke(job.wrapper);
            }
        }

        /// <summary>
        /// Unlike RT-Voice, which gets its audio from the platform's speech synthesizer, this makes
        /// a tone for each letter or digit and silence for every other character. At rate 1 each
        /// character takes (int)(22050 × 0.06) = 1323 samples, so "Hi" gives 2646 samples, 0.12 s,
        /// and rate 2 halves each character's share.
        /// </summary>
        static AudioClip MakeClip(Wrapper w)
        {
            float rate = w.Rate > 0 ? w.Rate : 1f;
            int perChar = (int)(Frequency * SecondsPerCharacter / rate);
            var data = new float[perChar * w.Text.Length];
            double baseHz = (w.Voice != null && w.Voice.Gender == Gender.FEMALE ? 210 : 120) * (w.Pitch > 0 ? w.Pitch : 1f);
            for (int c = 0; c < w.Text.Length; c++)
            {
                if (!char.IsLetterOrDigit(w.Text[c])) continue;   // spaces and marks are pauses
                double hz = baseHz * (1 + (char.ToLowerInvariant(w.Text[c]) % 12) / 24.0);
                for (int i = 0; i < perChar; i++)
                {
                    double envelope = Math.Sin(Math.PI * i / perChar);
                    data[c * perChar + i] = (float)(0.3 * w.Volume * envelope * Math.Sin(2 * Math.PI * hz * i / Frequency));
                }
            }
            var clip = AudioClip.Create("Speech " + w.Uid, Math.Max(1, data.Length), 1, Frequency, false);
            clip.SetData(data, 0);
            return clip;
        }

        void Update()
        {
            double now = Time.unscaledTimeAsDouble;
            foreach (var job in m_Jobs.ToList())
            {
                if (!m_Jobs.Contains(job)) continue;   // silenced by a handler
                var w = job.wrapper;
                if (job.error != null) { m_Jobs.Remove(job); OnErrorInfo?.Invoke(w, job.error); }
                else if (!w.SpeakImmediately) { m_Jobs.Remove(job); OnSpeakAudioGenerationComplete?.Invoke(w); }
                else if (!job.started)
                {
                    job.started = true;
                    job.end = now + job.clip.length;
                    if (w.Source != null) w.Source.Play();
                    OnSpeakStart?.Invoke(w);
                }
                else if (w.Source != null ? !w.Source.isPlaying : now >= job.end)
                {
                    m_Jobs.Remove(job);
                    OnSpeakComplete?.Invoke(w);
                }
            }
        }
    }
}
