/*
 * Sends this object's AudioSource output through the video clip mixer group once, when the
 * component starts.
 */
using UnityEngine;

/// <summary>
/// Assign to entire clip playback heirarchies.
/// </summary>
public class VideoClipAudioSource : MonoBehaviour
{
    void Start ()
    {
        GetComponent<AudioSource>().outputAudioMixerGroup = Singleton<AudioMixerManager>.Instance.GetVideoClipMixerGroup();
	}
}
