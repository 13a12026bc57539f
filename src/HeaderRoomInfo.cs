/*
 * Header bar singleton: shows or hides the header UI and sets or fades its black bar's alpha. It
 * also gives access to the clip-title display and forwards audience-join status to a child website
 * label.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HeaderRoomInfo : Singleton<HeaderRoomInfo>
{
    public const float HEADER_FULL_ALPHA = 0.4f;

    [SerializeField] private GameObject _ui;
    [SerializeField] private Image _blackBar;

    [SerializeField] private HeaderClipInfo _headerClipInfo;
    
    private WebsiteLabel _websiteLabel;
    private Coroutine _fadeRoutine;

    private void Awake()
    {
        // Registers this object as the singleton instance.
        instance = this; 
    }

    public void SetBlackBarAlpha(float alpha)
    {
        _blackBar.SetAlpha(alpha);
    }
    public void FadeBlackBar(float startAlpha, float endAlpha, float time = 0.5f)
    {
        // Stops a running fade first, so two fades never write the alpha in the same frame.
        if (_fadeRoutine != null)
            StopCoroutine(_fadeRoutine);
        _fadeRoutine = StartCoroutine(FadeBlackBarRoutine(startAlpha, endAlpha, time));
    }
    
    private IEnumerator FadeBlackBarRoutine(float startAlpha, float endAlpha, float time)
    {
        float elapsed = 0;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            // Mathf.Lerp clamps, so the final frame lands on endAlpha even when elapsed
            // overshoots.
            SetBlackBarAlpha(Mathf.Lerp(startAlpha, endAlpha, elapsed / time));
            yield return null;
        }
    }
    
    public void Show(float alpha = 0.0f)
    {
        _ui.SetActive(true);
        SetBlackBarAlpha(alpha);
    }
    
    public void Hide()
    {
        _ui.SetActive(false);
        SetBlackBarAlpha(0);
    }

    public void UpdateWebsiteLabel(bool canAudienceJoin)
    {
        // Looked up lazily and cached; with no child label the update is skipped and the search
        // runs again next call.
        if(_websiteLabel == null)
            _websiteLabel = GetComponentInChildren<WebsiteLabel>();
        
        if(_websiteLabel != null)
            _websiteLabel.UpdateDisplay(canAudienceJoin);
    }

    public HeaderClipInfo GetHeaderClipInfo()
    {
        return _headerClipInfo;
    }
}
