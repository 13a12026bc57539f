/*
 * Callback of a text-to-speech engine once it has made the clip for a piece of text; the clip is
 * null when the engine could not make one.
 */
using UnityEngine;

public delegate void AudioClipGenerated(AudioClip clip);
