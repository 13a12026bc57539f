/*
 * Base credits page that fades all of its Graphics together. Reset must run before any fade,
 * because it fills the graphic array through StoreText on first use and starts the page
 * transparent.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreditsPage : MonoBehaviour
{
    [SerializeField]
    float _holdTime = 4f;
    protected Graphic[] _graphics;

    public void Reset()
    {
        if(_graphics == null)
        {
            StoreText();
        }

        SetAlpha(0f);
        gameObject.SetActive(true);
    }

    protected virtual void StoreText()
    {
        _graphics = GetComponentsInChildren<Graphic>();
    }

    public IEnumerator FadeText(float start, float end, float time)
    {
        float elapsed = 0f;

        while(elapsed <= time)
        {
            // Uses scaled delta time, so the fade stalls while Time.timeScale is 0. Lerp clamps
            // the last step to end.
            elapsed += Time.deltaTime;

            SetAlpha(Mathf.Lerp(start, end, elapsed/time));

            yield return null;
        }
    }

    protected void SetAlpha(float alpha)
    {
        for(int i = 0; i < _graphics.Length; ++i)
        {
            _graphics[i].SetAlpha(alpha);
        }
    }

    public float GetWaitTime()
    {
        return _holdTime;
    }
}
