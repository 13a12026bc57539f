/*
 * Fades two overlay images beneath a results card in or out together over a given time. Each frame
 * a coroutine turns elapsed time into a 0–1 progress and passes it to UpdateAlphaPercentage. The
 * gradient reaches full opacity, while the black layer tops out at 0.7, so at 50% progress they
 * read 0.5 and 0.35.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RoundResultsBeneathCardOverlays : MonoBehaviour
{
    [SerializeField] private Image _nameGradient;
    [SerializeField] private Image _solidBlack;
    private const float _maxBlackAlpha = 0.7f;
    
    public void Reset()
    {
        _nameGradient.SetAlpha(0);
        _solidBlack.SetAlpha(0);
    }
    
    public void UpdateAlphaPercentage(float percentage)
    {
        _nameGradient.SetAlpha(Mathf.Lerp(0, 1, percentage));
        _solidBlack.SetAlpha(Mathf.Lerp(0, _maxBlackAlpha, percentage));
    }
    
    public void FadeOn(float time)
    {
        StartCoroutine(FadeOnRoutine(time));
    }

    private IEnumerator FadeOnRoutine(float time)
    {
        float elapsed = 0;
        // On the last pass elapsed overshoots time, so progress goes slightly above 1, which
        // Mathf.Lerp clamps to full opacity.
        while (elapsed <= time)
        {
            elapsed += UnityEngine.Time.deltaTime;
            
            UpdateAlphaPercentage(elapsed / time);
            
            yield return null;
        }
    }

    public void FadeOff(float time)
    {
        StartCoroutine(FadeOffRoutine(time));
    }
    
    private IEnumerator FadeOffRoutine(float time)
    {
        // Counts down from time, so progress runs from 1 toward 0; the final pass goes slightly
        // negative, which Mathf.Lerp clamps to 0.
        float elapsed = time;
        while (elapsed >= 0)
        {
            elapsed -= UnityEngine.Time.deltaTime;
            
            UpdateAlphaPercentage(elapsed / time);
            
            yield return null;
        }
    }
}
