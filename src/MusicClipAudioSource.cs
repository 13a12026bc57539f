/*
 * Routes this object's AudioSource into the music mixer group at startup.
 */
using UnityEngine;

public class MusicClipAudioSource : MonoBehaviour
{
    void Start ()
    {
        GetComponent<AudioSource>().outputAudioMixerGroup = Singleton<AudioMixerManager>.Instance.GetMusicMixerGroup();
	}
}
