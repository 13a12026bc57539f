// Stand-in for UnityEngine.Video (VideoPlayer, VideoClip and their enums and delegates): no picture or sound, but a
// real clock. Prepare reads the length, size and frame count from the MP4 file's header (moov/mvhd, tkhd, stts) and
// completes on a later frame; time runs in the component's Update (game time) and loopPointReached is raised at the end.
// A player with no url and no clip plays a blank clip of length 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Video
{
    /// <summary>
    /// Prepare, Play and the url or clip setters only set flags. The next Update runs Load, which
    /// takes the length, frame rate, frame count and size from the url's MP4 header or from the
    /// clip. Load then makes a RenderTexture of that size, marks the player prepared and turns a
    /// waiting Play into playing. Later Updates raise seekCompleted after time is set, and raise
    /// started on the first playing update without advancing. Each update after that adds the frame
    /// delta times playbackSpeed, wrapping or stopping at the end and raising loopPointReached.
    /// Mp4Info walks boxes down through moov, trak, mdia, minf and stbl. It uses the mvhd duration
    /// and the size and stts total of the first track with a nonzero width and frames, and the
    /// frame rate is frames divided by duration.
    /// </summary>
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
    public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }
    public enum VideoTimeUpdateMode { DSPTime = 0, GameTime = 1, UnscaledGameTime = 2 }

    public sealed class VideoClip : Object
    {
        public string originalPath { get; private set; } = "";
        public double length { get; private set; }
        public ulong frameCount { get; private set; }
        public double frameRate { get; private set; } = 30;
        public uint width { get; private set; } = 1920;
        public uint height { get; private set; } = 1080;
        public ushort audioTrackCount { get; private set; } = 1;

        public VideoClip() { }
        /// <summary>Stand-in's own: a blank clip of the given length (a placeholder).</summary>
        public VideoClip(double length) { this.length = length; frameCount = (ulong)Math.Round(length * frameRate); }

        /// <summary>Stand-in's own: a clip with the length, size and frames read from an MP4 file's header; null if unreadable.</summary>
        public static VideoClip FromMp4(string path)
        {
            var info = Mp4Info.Read(path);
            if (info == null) return null;
            return new VideoClip(info.length)
            {
                name = Path.GetFileNameWithoutExtension(path), originalPath = path, width = info.width, height = info.height,
                frameRate = info.frameRate, frameCount = info.frameCount
            };
        }
    }

    /// <summary>What the stand-in reads from an MP4 (ISO BMFF) file: moov/mvhd duration, a video track's tkhd size and stts frames.</summary>
    internal sealed class Mp4Info
    {
        public double length, frameRate = 30;
        public uint width = 1920, height = 1080;
        public ulong frameCount;

        public static Mp4Info Read(string path)
        {
            try
            {
                using (var s = File.OpenRead(path))
                {
                    var info = new Mp4Info();
                    bool mvhd = false;
                    uint trackW = 0, trackH = 0;
                    ulong trackFrames = 0;
                    Walk(s, 0, s.Length, (type, body, end) =>
                    {
                        var b = ReadBytes(s, body, (int)Math.Min(end - body, 128));
                        switch (type)
                        {
                            case "mvhd" when b.Length >= 32:
                                bool v1 = b[0] == 1;
                                double scale = BE(b, v1 ? 20 : 12, 4), dur = BE(b, v1 ? 24 : 16, v1 ? 8 : 4);
                                if (scale > 0) { info.length = dur / scale; mvhd = true; }
                                break;
                            case "tkhd" when b.Length >= 84:
                                int wAt = b[0] == 1 ? 88 : 76;
                                trackW = b.Length >= wAt + 8 ? (uint)(BE(b, wAt, 4) / 65536) : 0;
                                trackH = b.Length >= wAt + 8 ? (uint)(BE(b, wAt + 4, 4) / 65536) : 0;
                                trackFrames = 0;
                                break;
                            case "stts" when b.Length >= 8:
                                var all = ReadBytes(s, body, (int)Math.Min(end - body, 8 + 8 * BE(b, 4, 4)));
                                for (int i = 8; i + 8 <= all.Length; i += 8) trackFrames += (ulong)BE(all, i, 4);
                                if (trackW > 0 && info.frameCount == 0) { info.width = trackW; info.height = trackH; info.frameCount = trackFrames; }
                                break;
                        }
                    });
                    if (!mvhd) return null;
                    if (info.frameCount > 0 && info.length > 0) info.frameRate = info.frameCount / info.length;
                    else info.frameCount = (ulong)Math.Round(info.length * info.frameRate);
                    return info;
                }
            }
            catch (Exception) { return null; }
        }

        static readonly HashSet<string> s_Containers = new HashSet<string> { "moov", "trak", "mdia", "minf", "stbl" };

        static void Walk(Stream s, long from, long to, Action<string, long, long> visit)
        {
            for (long p = from; p + 8 <= to;)
            {
                var h = ReadBytes(s, p, 16);
                if (h.Length < 8) return;
                long size = (long)BE(h, 0, 4), body = p + 8;
                string type = Encoding.ASCII.GetString(h, 4, 4);
                if (size == 1 && h.Length >= 16) { size = (long)BE(h, 8, 8); body = p + 16; }
                else if (size == 0) size = to - p;
                if (size < body - p || p + size > to) return;
                if (s_Containers.Contains(type)) Walk(s, body, p + size, visit); else visit(type, body, p + size);
                p += size;
            }
        }

        static byte[] ReadBytes(Stream s, long at, int count)
        {
            s.Position = at;
            var b = new byte[Math.Max(0, count)];
            int n = 0;
            while (n < b.Length) { int r = s.Read(b, n, b.Length - n); if (r <= 0) break; n += r; }
            if (n < b.Length) Array.Resize(ref b, n);
            return b;
        }

        static double BE(byte[] b, int at, int count) { ulong v = 0; for (int i = 0; i < count; i++) v = v << 8 | b[at + i]; return v; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public event EventHandler prepareCompleted, loopPointReached, started, seekCompleted;
        public event ErrorEventHandler errorReceived;
        public event FrameReadyEventHandler frameReady;

        enum Pending { None, Prepare }
        Pending m_Pending;
        bool m_Playing, m_Paused, m_PlayWhenPrepared, m_StartedRaised, m_SeekPending, m_BlankLoopRaised;
        double m_Time, m_Length, m_FrameRate = 30;
        ulong m_FrameCount;
        uint m_Width, m_Height;
        string m_Url = "";
        VideoClip m_Clip;
        RenderTexture m_Texture;
        readonly Dictionary<ushort, AudioSource> m_AudioTargets = new Dictionary<ushort, AudioSource>();
        readonly Dictionary<ushort, bool> m_AudioTracks = new Dictionary<ushort, bool>();

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public string url { get => m_Url; set { m_Url = value ?? ""; source = VideoSource.Url; Unload(); } }
        public VideoClip clip { get => m_Clip; set { m_Clip = value; source = VideoSource.VideoClip; Unload(); } }
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool skipOnDrop { get; set; } = true;
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1;
        public bool sendFrameReadyEvents { get; set; }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitVertically;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        public VideoTimeUpdateMode timeUpdateMode { get; set; } = VideoTimeUpdateMode.GameTime;
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public ushort controlledAudioTrackCount { get; set; } = 1;

        public bool isPrepared { get; private set; }
        public bool isPlaying => m_Playing && !m_Paused;
        public bool isPaused => !isPlaying;
        public double length => isPrepared ? m_Length : 0;
        public ulong frameCount => isPrepared ? m_FrameCount : 0;
        public float frameRate => isPrepared ? (float)m_FrameRate : 0;
        public Texture texture => isPrepared ? m_Texture : null;
        public double clockTime => m_Time;

        public double time
        {
            get => m_Time;
            set { m_Time = Math.Max(0, isPrepared && m_Length > 0 ? Math.Min(value, m_Length) : value); m_SeekPending = true; }
        }

        public long frame
        {
            get => isPrepared ? Math.Min((long)(m_Time * m_FrameRate), Math.Max(0, (long)m_FrameCount - 1)) : -1;
            set => time = value / m_FrameRate;
        }

        public void Prepare()
        {
            if (isPrepared || m_Pending == Pending.Prepare) return;
            m_Pending = Pending.Prepare;
        }

        public void Play()
        {
            m_Playing = true;
            m_Paused = false;
            if (!isPrepared) { m_PlayWhenPrepared = true; Prepare(); }
        }

        public void Pause()
        {
            if (!isPrepared) Prepare();
            m_Playing = true;
            m_Paused = true;
        }

        public void Stop()
        {
            m_Playing = m_Paused = m_PlayWhenPrepared = false;
            m_Time = 0;
            Unload();
        }

        public void StepForward()
        {
            if (!isPrepared) return;
            m_Playing = m_Paused = true;
            frame = frame + 1;
        }

        public void EnableAudioTrack(ushort trackIndex, bool enabled) => m_AudioTracks[trackIndex] = enabled;
        public bool IsAudioTrackEnabled(ushort trackIndex) => !m_AudioTracks.TryGetValue(trackIndex, out var e) || e;
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) => m_AudioTargets[trackIndex] = source;
        public AudioSource GetTargetAudioSource(ushort trackIndex) =>
            audioOutputMode == VideoAudioOutputMode.AudioSource && m_AudioTargets.TryGetValue(trackIndex, out var s) ? s : null;

        void Unload()
        {
            isPrepared = false;
            m_Pending = Pending.None;
            m_StartedRaised = m_SeekPending = m_BlankLoopRaised = false;
            if (m_Playing) { m_PlayWhenPrepared = true; m_Pending = Pending.Prepare; }
        }

        void OnEnable() { if (playOnAwake && (source == VideoSource.Url ? m_Url != "" : m_Clip != null)) Play(); }
        void OnDisable() => Stop();

        void Update()
        {
            if (m_Pending == Pending.Prepare) { m_Pending = Pending.None; Load(); return; }
            if (!isPrepared) return;
            if (m_SeekPending) { m_SeekPending = false; seekCompleted?.Invoke(this); }
            if (!m_Playing || m_Paused) return;
            if (!m_StartedRaised) { m_StartedRaised = true; started?.Invoke(this); if (sendFrameReadyEvents) frameReady?.Invoke(this, frame); return; }
            long before = frame;
            // DSPTime is handled like UnscaledGameTime here and advances by the unscaled frame
            // delta. Unity drives that mode from the audio DSP clock.
            float dt = timeUpdateMode == VideoTimeUpdateMode.GameTime ? Time.deltaTime : Time.unscaledDeltaTime;
            m_Time += dt * playbackSpeed;
            if (m_Time >= m_Length)
            {
                if (m_Length <= 0)
                {
                    if (!m_BlankLoopRaised) { m_BlankLoopRaised = true; loopPointReached?.Invoke(this); }
                    m_Time = 0;
                    if (!isLooping) m_Playing = false;
                    return;
                }
                if (isLooping) m_Time %= m_Length; else { m_Time = m_Length; m_Playing = false; }
                loopPointReached?.Invoke(this);
            }
            if (sendFrameReadyEvents && frame != before) frameReady?.Invoke(this, frame);
        }

        /// <summary>Reads the content's header and reports prepared, or an error.</summary>
        void Load()
        {
            m_Length = 0; m_FrameRate = 30; m_FrameCount = 0; m_Width = 1920; m_Height = 1080;
            if (source == VideoSource.Url && m_Url != "")
            {
                string path = m_Url;
                if (Uri.TryCreate(m_Url, UriKind.Absolute, out var u) && u.IsFile) path = u.LocalPath;
                // Only local files whose box tree holds an mvhd prepare here. An http url fails
                // File.Exists and reports "Cannot read file.", and a WebM file has no mvhd, so it
                // reports an error too; Unity streams http urls and plays WebM.
                var info = File.Exists(path) ? Mp4Info.Read(path) : null;
                if (info == null)
                {
                    m_Playing = m_PlayWhenPrepared = false;
                    string msg = File.Exists(path) ? "VideoPlayer cannot play url : " + m_Url : "Cannot read file.";
                    if (errorReceived != null) errorReceived(this, msg); else Debug.LogWarning("VideoPlayer: " + msg + " (" + m_Url + ")");
                    return;
                }
                (m_Length, m_FrameRate, m_FrameCount, m_Width, m_Height) = (info.length, info.frameRate, info.frameCount, info.width, info.height);
            }
            else if (source == VideoSource.VideoClip && m_Clip != null)
                (m_Length, m_FrameRate, m_FrameCount, m_Width, m_Height) = (m_Clip.length, m_Clip.frameRate, m_Clip.frameCount, m_Clip.width, m_Clip.height);
            if (m_Texture == null || m_Texture.width != m_Width || m_Texture.height != m_Height)
                m_Texture = new RenderTexture((int)m_Width, (int)m_Height, 0) { name = "VideoTexture" };
            isPrepared = true;
            if (m_Time > m_Length) m_Time = m_Length;
            prepareCompleted?.Invoke(this);
            if (m_PlayWhenPrepared) { m_PlayWhenPrepared = false; m_Playing = true; }
        }
    }
}
