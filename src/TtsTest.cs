/*
 * Initializes the TTS manager and then loops forever: it speaks a male line, waits two seconds,
 * speaks a female line and waits two seconds. Each SpeakAndWait coroutine is yielded, so the next
 * step starts only after the speech ends.
 */
using System.Collections;
using Crosstales.RTVoice.Model.Enum;
using UnityEngine;

public class TtsTest : MonoBehaviour
{

    private void Start()
    {
        StartCoroutine( TestSpeaking() );
    }

    IEnumerator TestSpeaking()
    {
        WtdTtsManager.Instance.Init();
        yield return new WaitForSeconds( 0.05f );

        while ( true )
        {
            yield return this.StartCoroutine( (WtdTtsManager.Instance.SpeakAndWait("This is a male voice \\r test", Gender.MALE)));

            yield return new WaitForSeconds( 2.0f );

            yield return this.StartCoroutine( (WtdTtsManager.Instance.SpeakAndWait("This is a female voice \\r test", gender: Gender.FEMALE)));

            yield return new WaitForSeconds( 2.0f );
        }
    }
}
