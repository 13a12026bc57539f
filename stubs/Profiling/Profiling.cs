// Stand-in for Unity's profiler API (Unity.Profiling, its LowLevel.Unsafe part, UnityEngine.Profiling). Memory
// counters are read from this process when asked: the GC's and the process's own figures; the engine's graphics,
// video and audio counters have no source here and read 0.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Unity.Profiling
{
    public enum ProfilerMarkerDataUnit : byte { Undefined = 0, TimeNanoseconds = 1, Bytes = 2, Count = 3, Percent = 4, FrequencyHz = 5 }

    public readonly struct ProfilerCategory
    {
        readonly string m_Name;
        ProfilerCategory(string name) { m_Name = name; }
        public string Name => m_Name ?? "";
        public static ProfilerCategory Memory => new ProfilerCategory("Memory");
        public override string ToString() => Name;
    }

    public struct ProfilerRecorder : IDisposable
    {
        Func<long> m_Read;

        public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1) =>
            new ProfilerRecorder { m_Read = Counters.Find(category, statName)?.read };

        public bool Valid => m_Read != null;
        /// <summary>
        /// The counter is read live at each call, unlike Unity, where LastValue is the value
        /// sampled for the last complete frame.
        /// </summary>
        public long LastValue => m_Read?.Invoke() ?? 0;
        public void Dispose() { m_Read = null; }
    }

    internal sealed class Counter
    {
        public ProfilerCategory category;
        public string name;
        public ProfilerMarkerDataUnit unit;
        public Func<long> read;
    }

    internal static class Counters
    {
        static long ProcessMemory(Func<Process, long> read)
        {
            using var process = Process.GetCurrentProcess();
            return read(process);
        }

        internal static readonly List<Counter> all = new List<Counter>
        {
            Bytes("System Used Memory", () => ProcessMemory(p => p.WorkingSet64)),
            Bytes("Total Used Memory", () => ProcessMemory(p => p.PrivateMemorySize64)),
            Bytes("Total Reserved Memory", () => ProcessMemory(p => p.VirtualMemorySize64)),
            Bytes("GC Used Memory", () => GC.GetTotalMemory(false)),
            Bytes("GC Reserved Memory", () => GC.GetGCMemoryInfo().HeapSizeBytes),
            Bytes("Gfx Used Memory", () => 0), Bytes("Gfx Reserved Memory", () => 0),
            Bytes("Video Used Memory", () => 0), Bytes("Video Reserved Memory", () => 0),
            Bytes("Render Textures Bytes", () => 0), Bytes("Audio Used Memory", () => 0),
        };

        static Counter Bytes(string name, Func<long> read) =>
            new Counter { category = ProfilerCategory.Memory, name = name, unit = ProfilerMarkerDataUnit.Bytes, read = read };

        internal static Counter Find(ProfilerCategory category, string name) =>
            all.FirstOrDefault(c => c.category.Name == category.Name && c.name == name);
    }
}

namespace Unity.Profiling.LowLevel.Unsafe
{
    public readonly struct ProfilerRecorderHandle
    {
        internal readonly int index;
        internal ProfilerRecorderHandle(int index) { this.index = index; }

        public static void GetAvailable(List<ProfilerRecorderHandle> outRecorderHandleList)
        {
            outRecorderHandleList.Clear();
            // Only these eleven memory counters are listed, where Unity lists every counter the
            // engine offers.
            for (int i = 0; i < Counters.all.Count; i++) outRecorderHandleList.Add(new ProfilerRecorderHandle(i));
        }

        public static ProfilerRecorderDescription GetDescription(ProfilerRecorderHandle handle)
        {
            var c = Counters.all[handle.index];
            return new ProfilerRecorderDescription(c.category, c.name, c.unit);
        }
    }

    public readonly struct ProfilerRecorderDescription
    {
        public ProfilerCategory Category { get; }
        public string Name { get; }
        public ProfilerMarkerDataUnit UnitType { get; }
        internal ProfilerRecorderDescription(ProfilerCategory category, string name, ProfilerMarkerDataUnit unit) { Category = category; Name = name; UnitType = unit; }
    }
}

namespace UnityEngine.Profiling
{
    /// <summary>Imported by LocalPlayDubPlayback; samples are named sections of the frame, kept as the stack of open ones.</summary>
    public static class Profiler
    {
        static readonly Stack<string> s_Open = new Stack<string>();
        /// <summary>
        /// Nothing is timed or recorded, unlike Unity; the stack only pairs each EndSample with an
        /// open BeginSample.
        /// </summary>
        public static void BeginSample(string name) => s_Open.Push(name);
        public static void EndSample() { if (s_Open.Count > 0) s_Open.Pop(); }
    }
}
