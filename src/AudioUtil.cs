/*
 * Turns recorded voice audio into bytes and back, and plays decoded samples. The bytes are mono
 * 16-bit little-endian PCM at SampleRate: Encode mixes the clip's channels down and resamples it,
 * Decode gives the samples back, and Play builds a clip at that rate. Encoding and decoding run
 * on a worker thread, so their callbacks come from that thread. Also measures a clip's trailing
 * silence for the text-to-speech engines.
 */
using System;
using System.Threading;
using UnityEngine;

public static class AudioUtil
{
    public const int SampleRate = 16000;

    /// <summary>
    /// Samples quieter than this count as silence.
    /// </summary>
    private const float SilenceThreshold = 0.01f;

    /// <summary>
    /// Reads the source's clip now, then encodes it on a worker thread; a source without a clip
    /// gives no bytes.
    /// </summary>
    public static void Encode(AudioSource source, Action<byte[]> callback)
    {
        AudioClip clip = source.clip;
        if (clip == null)
        {
            callback(new byte[0]);
            return;
        }

        float[] data = new float[clip.samples * clip.channels];
        clip.GetData(data, 0);
        int channels = clip.channels;
        int frequency = clip.frequency;

        ThreadPool.QueueUserWorkItem(_ =>
        {
            float[] mono = Resample(MixToMono(data, channels), frequency, SampleRate);
            byte[] bytes = new byte[mono.Length * 2];
            for (int i = 0; i < mono.Length; i++)
            {
                short value = (short) Mathf.RoundToInt(Mathf.Clamp(mono[i], -1f, 1f) * short.MaxValue);
                bytes[i * 2] = (byte) (value & 0xff);
                bytes[i * 2 + 1] = (byte) ((value >> 8) & 0xff);
            }
            callback(bytes);
        });
    }

    public static void Decode(byte[] bytes, Action<float[]> callback)
    {
        ThreadPool.QueueUserWorkItem(_ =>
        {
            float[] samples = new float[bytes.Length / 2];
            for (int i = 0; i < samples.Length; i++)
            {
                short value = (short) (bytes[i * 2] | (bytes[i * 2 + 1] << 8));
                samples[i] = value / 32768f;
            }
            callback(samples);
        });
    }

    /// <summary>
    /// No samples, nothing to play: a clip cannot be empty.
    /// </summary>
    public static void Play(AudioSource source, float[] samples)
    {
        if (samples.Length == 0)
        {
            return;
        }

        AudioClip clip = AudioClip.Create("VoiceOver", samples.Length, 1, SampleRate, false);
        clip.SetData(samples, 0);
        source.clip = clip;
        source.Play();
    }

    /// <summary>
    /// Seconds of near-silence at the end of the clip; a clip that is silent throughout gives its
    /// whole length.
    /// </summary>
    public static float GetTrailingSilenceLength(AudioClip clip)
    {
        float[] data = new float[clip.samples * clip.channels];
        clip.GetData(data, 0);

        int last = data.Length - 1;
        while (last >= 0 && Mathf.Abs(data[last]) < SilenceThreshold)
        {
            last--;
        }

        int silentFrames = (data.Length - 1 - last) / clip.channels;
        return (float) silentFrames / clip.frequency;
    }

    private static float[] MixToMono(float[] data, int channels)
    {
        if (channels <= 1)
        {
            return data;
        }

        float[] mono = new float[data.Length / channels];
        for (int i = 0; i < mono.Length; i++)
        {
            float sum = 0;
            for (int c = 0; c < channels; c++)
            {
                sum += data[i * channels + c];
            }
            mono[i] = sum / channels;
        }
        return mono;
    }

    /// <summary>
    /// Linear interpolation between neighbouring samples.
    /// </summary>
    private static float[] Resample(float[] samples, int fromRate, int toRate)
    {
        if (fromRate == toRate || samples.Length == 0)
        {
            return samples;
        }

        int length = (int) ((long) samples.Length * toRate / fromRate);
        float[] result = new float[length];
        double step = (double) fromRate / toRate;
        for (int i = 0; i < length; i++)
        {
            double position = i * step;
            int index = (int) position;
            int next = Math.Min(index + 1, samples.Length - 1);
            float fraction = (float) (position - index);
            result[i] = samples[index] + (samples[next] - samples[index]) * fraction;
        }
        return result;
    }
}
