/*
 * Pushes an inspector volume to the mixer's MasterVolume parameter every frame, converting it to
 * decibels either by the plain log formula or by a curve over -80 to 0 dB, so the two can be
 * compared by ear.
 */
using UnityEngine;

public class AudioMixerVolumeTest : MonoBehaviour
{
    [SerializeField] private float _volume;
    [SerializeField] private UnityEngine.Audio.AudioMixer _mixer;
    [SerializeField] private bool _useLog;
        
    private const float MAX_DB = 0f;
    private const float MIN_DB = -80f;
    private const float DEFAULT_VOLUME_PERCENT = 1f;

    private void Update()
    {

        if(_useLog)
        {
            _mixer.SetFloat("MasterVolume", LinearToDecibel(_volume));
        }
        else
        {
            _mixer.SetFloat("MasterVolume", GetVolumeDb(_volume));
        }
    }

    private float LinearToDecibel(float linear)
    {
        float dB;

        if (linear != 0)
        {
            dB = 20.0f * Mathf.Log10(linear);
        }
        else
        {
            // Log10 of 0 is negative infinity, so silence is pinned at -144 dB; 0.5 gives about -6
            // dB.
            dB = -144.0f;
        }

        return dB;
    }
    /// <summary>
    /// Calculates a decibal value given a percentage value.  Primarily for updating the Audio Mixers slider volume.
    /// </summary>
    /// <param name="iVolume"></param>
    /// <returns></returns>
    public float GetVolumeDb(float iVolume)
    {
        float dBValue = 0.0f;

        // Check to see if we are in voice mode, where we allow for a higher volume value
        if (iVolume > DEFAULT_VOLUME_PERCENT)
        {
            // With MAX_DB at 0 both ends of this Lerp are 0, so any volume above 1 gives 0 dB.
            dBValue = Mathf.Lerp(0.0f, MAX_DB, (iVolume - DEFAULT_VOLUME_PERCENT) / (MAX_DB));
        }
        else                                               // Standard audio mode
        {
            // Normalize our volume to a 0.0 to 1.0 range
            iVolume = iVolume / DEFAULT_VOLUME_PERCENT;

            // Values below 1 get *really* loud so they need to be dampened a little
            float v = 1.0f - iVolume;
            // The curve lifts low values: 0.5 gives v 0.5, Vol about 0.866 and about -10.7 dB,
            // while 0 gives -80 and 1 gives 0.
            float Vol = Mathf.Sqrt(1.0f - (v * v));

            // Spread out the audio across the decibel range.
            dBValue = Mathf.Lerp(MIN_DB, 0.0f, Vol);
        }

        return dBValue;
    }
}
