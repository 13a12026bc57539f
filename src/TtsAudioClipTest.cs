/*
 * Initializes the TTS manager and then builds three submitted dubs with female and male voices. It
 * plays every audio clip of each dub in turn on the attached AudioSource and pauses one second
 * between dubs.
 */
using System.Collections;
using System.Collections.Generic;
using Crosstales.RTVoice.Model;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;

public class TtsAudioClipTest : MonoBehaviour
{
    private List<SubmittedDub> dubs = new List<SubmittedDub>();

    void Awake()
    {
        WtdTtsManager.Instance.Init();
        StartCoroutine( WaitAndPlay() );
    }

    IEnumerator WaitAndPlay()
    {
        yield return Yielders.Get(1f);

        dubs.Add( new SubmittedDub( null, "", "This is female", Gender.FEMALE ) );
        dubs.Add( new SubmittedDub( null,"", "This is male", Gender.MALE ) );
        dubs.Add( new SubmittedDub( null,"", "This is (farts) a farter", Gender.MALE ) );

        yield return Yielders.Get(2f);

        AudioSource source = GetComponent<AudioSource>();

        foreach ( SubmittedDub dub in dubs )
        {
            foreach ( SubmittedDub.DubPlaybackHelper pb in dub.toPlayback )
            {
                source.clip = pb.audioClip;
                source.Play();

                yield return null;

                // Polling isPlaying every frame holds the next clip back until this one stops, so
                // clips never overlap.
                while ( source.isPlaying )
                {
                    yield return null;
                }
            }

            yield return Yielders.Get(1f);
        }

    }
}
