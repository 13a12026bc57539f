/*
 * Holds an older style submission with raw encoded voice audio, which it decodes into samples as
 * soon as it is built.
 */
using UnityEngine;

public class SubmittedDubOld
{

    public string id;
    public string userId;
    public string movie;
    public string dub;

    public byte[] encodedVoiceOver = null;
    public float[] decodedVoiceOver = null;

    public SubmittedDubOld()
    {
    }

    public SubmittedDubOld(string id, string userId, string movie, string dub, byte[] encodedVoiceOver)
    {
        this.id = id;
        this.userId = userId;
        this.movie = movie;
        this.dub = dub;
        this.encodedVoiceOver = encodedVoiceOver;
        if (this.encodedVoiceOver != null)
        {
            // decodedVoiceOver is set only by this callback, so it is null until the callback runs
            // and stays null when no audio was given.
            AudioUtil.Decode(this.encodedVoiceOver, delegate (float[] floats)
            {
                this.decodedVoiceOver = floats;
            });
        }
    }
}
