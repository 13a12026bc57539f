// Stand-in for Unity's audio (UnityEngine.AudioClip, AudioSource, AudioType, UnityEngine.Audio.AudioMixer/Group):
// clips hold a real sample buffer (WAV files decoded), sources "play" for the clip's length on the unscaled clock
// (nothing is heard; a disabled or inactive one plays nothing and warns), mixers keep the values set on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>
    /// Keeps audio as plain data and timestamps. A clip owns an interleaved float buffer, which is
    /// filled by Create's reader callback, by SetData or by FromWav's walk through the RIFF chunks.
    /// A source derives its position from the unscaled time at which position 0 falls, scaled by
    /// the absolute pitch. Playback state is settled when it is read: Position, reached through
    /// time, timeSamples and isPlaying, clears the playing flag once a non-looping clip has run
    /// out, and isPlaying also drops one-shots whose end time has passed. A mixer is a
    /// name-to-value table.
    /// </summary>
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        float[] m_Data = new float[0];   // interleaved samples, samples * channels

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => Create(name, lengthSamples, channels, frequency, stream, null, null);
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback) => Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("Length of created clip, channels and frequency must be larger than 0.");
            var clip = new AudioClip { name = name ?? "", samples = lengthSamples, channels = channels, frequency = frequency, m_Data = new float[lengthSamples * channels] };
            if (pcmreadercallback != null) { pcmsetpositioncallback?.Invoke(0); pcmreadercallback(clip.m_Data); }
            return clip;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || samples == 0) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) data[i] = m_Data[(start + i) % m_Data.Length];   // wraps round, as Unity does
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || samples == 0) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) m_Data[(start + i) % m_Data.Length] = data[i];
            return true;
        }

        /// <summary>Stand-in's own: decodes a WAV file (PCM 8/16/24/32-bit or 32/64-bit float) into a clip; null if it is not one.</summary>
        public static AudioClip FromWav(byte[] wav, string name = "")
        {
            if (wav == null || wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE") return null;
            int format = 0, ch = 0, rate = 0, bits = 0, dataPos = -1, dataLen = 0;
            for (int p = 12; p + 8 <= wav.Length;)
            {
                string id = Encoding.ASCII.GetString(wav, p, 4);
                int size = BitConverter.ToInt32(wav, p + 4), body = p + 8;
                if (size < 0 || body + size > wav.Length) size = wav.Length - body;   // streamed files leave the size unset
                if (id == "fmt " && size >= 16)
                {
                    format = BitConverter.ToUInt16(wav, body); ch = BitConverter.ToUInt16(wav, body + 2);
                    rate = BitConverter.ToInt32(wav, body + 4); bits = BitConverter.ToUInt16(wav, body + 14);
                    if (format == 0xFFFE && size >= 26) format = BitConverter.ToUInt16(wav, body + 24);   // extensible: sub-format
                }
                else if (id == "data") { dataPos = body; dataLen = size; break; }
                p = body + size + (size & 1);
            }
            if (dataPos < 0 || ch <= 0 || rate <= 0 || bits <= 0 || (format != 1 && format != 3)) return null;
            int bytes = bits / 8, count = dataLen / bytes;
            var data = new float[count - count % ch];
            for (int i = 0; i < data.Length; i++)
            {
                int o = dataPos + i * bytes;
                data[i] = format == 3 ? (bits == 64 ? (float)BitConverter.ToDouble(wav, o) : BitConverter.ToSingle(wav, o))
                    : bits == 8 ? (wav[o] - 128) / 128f
                    : bits == 16 ? BitConverter.ToInt16(wav, o) / 32768f
                    : bits == 24 ? ((wav[o] | wav[o + 1] << 8 | (sbyte)wav[o + 2] << 16)) / 8388608f
                    : BitConverter.ToInt32(wav, o) / 2147483648f;
            }
            return new AudioClip { name = name ?? "", channels = ch, frequency = rate, samples = data.Length / ch, m_Data = data };
        }
    }

    public class AudioSource : Behaviour
    {
        bool m_Playing, m_Paused;
        double m_StartedAt, m_PausedPos, m_Cue;    // unscaled clock: when position 0 was (or will be) reached; position when paused; where the next Play starts
        readonly List<double> m_OneShotEnds = new List<double>();

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float spatialBlend { get; set; }

        static double Now => Time.unscaledTimeAsDouble;
        float Rate => Math.Abs(pitch) < 1e-6f ? 0 : Math.Abs(pitch);
        float ClipLength => clip == null ? 0 : clip.length;

        /// <summary>Position in the clip, seconds; a source past its clip's end (not looping) stops here.</summary>
        double Position()
        {
            if (!m_Playing) return m_Cue;
            if (m_Paused) return m_PausedPos;
            double pos = Math.Max(0, (Now - m_StartedAt) * Rate), len = ClipLength;
            if (loop && len > 0) return pos % len;
            if (pos >= len) { m_Playing = false; return 0; }
            return pos;
        }

        public bool isPlaying
        {
            get
            {
                m_OneShotEnds.RemoveAll(e => e <= Now);
                Position();
                return (m_Playing && !m_Paused) || m_OneShotEnds.Count > 0;
            }
        }

        public float time
        {
            get => (float)Position();
            set { var len = ClipLength; Seek(Math.Max(0, len > 0 ? Math.Min(value, len) : 0)); }
        }

        public int timeSamples
        {
            get => clip == null ? 0 : (int)(Position() * clip.frequency);
            set { if (clip != null) time = (float)value / clip.frequency; }
        }

        void Seek(double pos)
        {
            if (!m_Playing) m_Cue = pos;
            else if (m_Paused) m_PausedPos = pos; else m_StartedAt = Now - pos / Math.Max(Rate, 1e-6);
        }

        public void Play() => PlayAt(Now);
        public void PlayDelayed(float delay) => PlayAt(Now + Math.Max(0, delay));

        void PlayAt(double start)
        {
            if (clip == null || !Playable()) return;
            m_Playing = true; m_Paused = false; m_StartedAt = start - m_Cue / Math.Max(Rate, 1e-6); m_Cue = 0;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !Playable()) return;
            m_OneShotEnds.Add(Now + (Rate > 0 ? clip.length / Rate : 0));
        }

        // As Unity: a disabled source, or one on an inactive object, plays nothing and warns.
        bool Playable()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        public void Stop() { m_Playing = false; m_Paused = false; m_Cue = 0; m_OneShotEnds.Clear(); }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_PausedPos = Position();
            if (m_Playing) m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            m_StartedAt = Now - m_PausedPos / Math.Max(Rate, 1e-6);
        }

        void OnEnable() { if (playOnAwake && clip != null) Play(); }
        void OnDisable() => Stop();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();
        /// <summary>
        /// Unity's SetFloat returns false when no exposed parameter has the given name. Here any
        /// name is stored and true is returned, so a misspelt parameter name goes unnoticed.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_Values.TryGetValue(name, out value);
        public bool ClearFloat(string name) => m_Values.Remove(name);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
