/*
 * Supplies one shared scene object that parents AudioSource children, each on a new child
 * GameObject, for video audio.
 */
using UnityEngine;

public class VideoPlayerHolder : MonoBehaviour
{
    private static VideoPlayerHolder _instance;

    public static VideoPlayerHolder Instance
    {
        get
        {
            // Unity's null check also treats a destroyed holder as missing, so a new holder object
            // is created.
            if (_instance == null)
            {
                GameObject go = new GameObject("VideoPlayerHolder");
                _instance = go.AddComponent<VideoPlayerHolder>();
            }

            return _instance;
        }
    }

    public AudioSource GetNewChildHolder()
    {
        // Each call makes a new unnamed child, so every caller gets its own AudioSource rather
        // than sharing one.
        var holder = new GameObject();
        holder.transform.SetParent(this.transform);
        var audioSource = holder.AddComponent<AudioSource>();
        // Keeps the source silent until code starts it explicitly.
        audioSource.playOnAwake = false;
        return audioSource;
    }
}
