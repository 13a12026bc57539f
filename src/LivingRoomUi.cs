/*
 * Controls the living-room menu backdrop. One animator zooms the view to and from the TV or to
 * black, and a second one tints the TV background blue or black. Zoom methods store a single start
 * or completion callback, which fires when AnimationStarted or AnimationEnded is called, here by
 * LivingRoomUiAnimator. Opening a submenu runs in order: clear the TV, turn the background blue,
 * zoom, then activate the menu from the completion callback. The closing callback that callers
 * pass in is invoked when the join or options menu closes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LivingRoomUi : Singleton<LivingRoomUi> {
    public delegate void LivingRoomAnimationComplete();

    public delegate void OptionsMenuClosingEvent();

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private GameObject _blueOptionsBg;

    [SerializeField]
    private OptionsMenu _options;

    [SerializeField]
    private JoinGameUi _joinGameUi;

    [SerializeField]
    private ConnectToPhotonUi _connectToPhotonUi;

    [SerializeField]
    private Graphic[] _blackOverlays;

    [SerializeField]
    private Image _tvLogo;

    [SerializeField]
    private Animator _tvBgAnimator;

    /// <summary>
    /// Only one of each callback is held, and every zoom call overwrites both, so a newer zoom
    /// replaces any pending callback.
    /// </summary>
    private LivingRoomAnimationComplete _animationCompleteEvent;
    private LivingRoomAnimationComplete _animationStartEvent;
    private OptionsMenuClosingEvent _optionsMenuClosingEvent;
    private bool _showGameLoadout;
    private HeaderRoomInfo _headerRoomInfo;

    private void Awake()
    {
        HideBlueBg();

        _blackOverlays.SetAlpha(0);

        _joinGameUi.gameObject.SetActive(false);
        _options.gameObject.SetActive(false);
        _connectToPhotonUi.gameObject.SetActive(false);
    }

    public void ClearTv()
    {
        _options.gameObject.SetActive(false);
        _joinGameUi.gameObject.SetActive(false);
        _connectToPhotonUi.gameObject.SetActive(false);
    }

    public void SetLogoVisibility(bool visible)
    {
        _tvLogo.gameObject.SetActive(visible);
    }

    public ConnectToPhotonUi GetConnectToPhotonUi()
    {
        return _connectToPhotonUi;
    }

    /// <summary>
    /// The join screen is activated only when the ZoomToTv animation reports its end.
    /// </summary>
    public void OpenJoinGameUi(OptionsMenuClosingEvent e)
    {
        ClearTv();
        _optionsMenuClosingEvent = e;
        ShowBlueBg();
        ZoomToTv(JoinGameUiOpenAnimationComplete);
    }

    public void OpenFindGameUi()
    {
        ClearTv();
        ShowBlueBg();
        ZoomToTv(FindGameUiOpenAnimationComplete);
    }

    private void JoinGameUiOpenAnimationComplete()
    {
        _joinGameUi.gameObject.SetActive(true);
        _joinGameUi.Open(CloseJoinGameUi);
    }

    private void FindGameUiOpenAnimationComplete()
    {
        Singleton<LocalPlayWebMenu>.Instance.JoinGameAsClient(new JoinGameRequest(true), true);
    }

    /// <summary>
    /// Hides the blue tint before zooming back, then notifies the caller stored by OpenJoinGameUi.
    /// </summary>
    private void CloseJoinGameUi()
    {
        _joinGameUi.gameObject.SetActive(false);
        HideBlueBg();
        BackFromTv();

        _optionsMenuClosingEvent?.Invoke();
    }

    public void OpenMainMenuOptions(OptionsMenuClosingEvent e, bool showGameLoadout)
    {
        ClearTv();
        _showGameLoadout = showGameLoadout;
        _optionsMenuClosingEvent = e;
        ShowBlueBg();
        _options.gameObject.SetActive(false);
        ZoomToTv(MainMenuOptionsOpenComplete);
    }

    private void MainMenuOptionsOpenComplete()
    {
        _options.gameObject.SetActive(true);
        _options.Open(CloseMainMenuOptions, showGameLoadout: _showGameLoadout);
    }

    /// <summary>
    /// The caller is notified before the animation starts. The options menu is deactivated only
    /// when the BackFromTv animation reports its start.
    /// </summary>
    public void CloseMainMenuOptions()
    {
        _optionsMenuClosingEvent?.Invoke();
        TvAnimationTrigger("ToBlack");
        BackFromTv(MainMenuOptionsCloseComplete);
    }

    public void SetOptionsMenuClosingEvent(OptionsMenuClosingEvent e)
    {
        _optionsMenuClosingEvent = e;
    }

    private void MainMenuOptionsCloseComplete()
    {
        HideBlueBg();
        _options.gameObject.SetActive(false);
    }

    /// <summary>
    /// When the blue tint is showing, it animates to black; otherwise the animator is reset at
    /// once. In both cases the blue object is turned off, and that object is what IsBlueBgActive
    /// reads.
    /// </summary>
    public void HideBlueBg()
    {
        if (IsBlueBgActive())
        {
            TvAnimationTrigger("ToBlack");
        }
        else
        {
            TvAnimationTrigger("Reset");
        }
        _blueOptionsBg.SetActive(false);
    }

    public void ResetTv()
    {
        TvAnimationTrigger("Reset");
        _blueOptionsBg.SetActive(false);
    }

    public void ShowBlueBgNoAnimation()
    {
        TvAnimationTrigger("DirectToBlue");
        _blueOptionsBg.SetActive(true);
    }

    /// <summary>
    /// Skips the ToBlue trigger when the background is already blue, so a second call does not
    /// replay the transition.
    /// </summary>
    public void ShowBlueBg()
    {
        if (!IsBlueBgActive())
        {
            TvAnimationTrigger("ToBlue");
        }
        _blueOptionsBg.SetActive(true);
    }

    /// <summary>
    /// Clearing the three known triggers first stops a trigger that was set earlier but not yet
    /// consumed from firing after this one.
    /// </summary>
    public void TvAnimationTrigger(string trigger)
    {
        _tvBgAnimator.ResetTrigger("ToBlack");
        _tvBgAnimator.ResetTrigger("ToBlue");
        _tvBgAnimator.ResetTrigger("Reset");
        _tvBgAnimator.SetTrigger(trigger);
    }

    public bool IsBlueBgActive()
    {
        return _blueOptionsBg.activeSelf;
    }

    public void ShowBlack()
    {
        _animator.SetTrigger("ShowBlack");
    }

    /// <summary>
    /// Returns every piece to its idle state and drops any pending animation callbacks, so a zoom
    /// still playing cannot open a menu after the reset.
    /// </summary>
    public void ResetToMainHub()
    {
        HideBlueBg();
        _options.gameObject.SetActive(false);
        _joinGameUi.gameObject.SetActive(false);
        _connectToPhotonUi.gameObject.SetActive(false);
        _animator.SetTrigger("Reset");
        ResetOverlay();
        Singleton<WaitingForPlayersUi>.Instance.Reset();
        _animationCompleteEvent = null;
        _animationStartEvent = null;

        if (_headerRoomInfo != null)
        {
            _headerRoomInfo.SetBlackBarAlpha(0);
        }
    }

    public void ZoomToBlack(LivingRoomAnimationComplete onComplete = null)
    {
        _animationStartEvent = null;
        _animationCompleteEvent = onComplete;
        _animator.SetTrigger("ZoomToBlack");
        FadeOnHeaderBlackBar();
    }

    /// <summary>
    /// The callback runs when the animation starts, not when it ends. The header bar fades from
    /// full alpha to zero.
    /// </summary>
    public void BackFromBlack(LivingRoomAnimationComplete onComplete = null)
    {
        _animationStartEvent = onComplete;
        _animationCompleteEvent = null;
        _animator.SetTrigger("BackFromBlack");
        FadeOffHeaderBlackBar();
        Singleton<HeaderRoomInfo>.Instance.GetHeaderClipInfo().ClearDisplay();
    }

    public void ZoomToTv(LivingRoomAnimationComplete onComplete = null)
    {
        _animationStartEvent = null;
        _animationCompleteEvent = onComplete;
        _animator.SetTrigger("ZoomToTv");
    }

    public void BackFromTv(LivingRoomAnimationComplete onComplete = null)
    {
        _animationStartEvent = onComplete;
        _animationCompleteEvent = null;
        _animator.SetTrigger("BackFromTv");
    }

    public void FromBlackToTv()
    {
        _animationStartEvent = null;
        _animationCompleteEvent = null;
        _animator.SetTrigger("BlackToTv");
    }

    private void FadeOnHeaderBlackBar()
    {
        FadeHeaderBlackBar(0, HeaderRoomInfo.HEADER_FULL_ALPHA);
    }

    private void FadeOffHeaderBlackBar()
    {
        FadeHeaderBlackBar(HeaderRoomInfo.HEADER_FULL_ALPHA, 0);
    }

    /// <summary>
    /// Looks up the HeaderRoomInfo singleton on first use and caches it. If none exists the fade is
    /// skipped, and the next call tries the lookup again.
    /// </summary>
    private void FadeHeaderBlackBar(float startAlpha, float endAlpha)
    {
        if (_headerRoomInfo == null)
        {
            _headerRoomInfo = Singleton<HeaderRoomInfo>.Instance;
            if (_headerRoomInfo == null)
            {
                return;
            }
        }
        _headerRoomInfo.FadeBlackBar(startAlpha, endAlpha, 0.5f);
    }

    public void AnimationStarted()
    {
        _animationStartEvent?.Invoke();
    }

    public void AnimationEnded()
    {
        _animationCompleteEvent?.Invoke();
    }

    public void ResetOverlay()
    {
        _blackOverlays.SetAlpha(0);
    }

    public void FadeOnOverlay(float time = 0.5f)
    {
        StartCoroutine(FadeOverlayRoutine(time, 0, 1));
    }

    public void FadeOffOverlay(float time = 0.5f)
    {
        StartCoroutine(FadeOverlayRoutine(time, 1, 0));
    }

    /// <summary>
    /// Steps the overlay alpha every frame. Mathf.Lerp clamps the fraction: with time 0.5, a frame
    /// that pushes elapsed to 0.52 sets the alpha exactly to endAlpha, and then the loop exits.
    /// </summary>
    private IEnumerator FadeOverlayRoutine(float time, float startAlpha, float endAlpha)
    {
        var elapsed = 0f;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            var alpha = Mathf.Lerp(startAlpha, endAlpha, elapsed / time);
            _blackOverlays.SetAlpha(alpha);
            yield return null;
        }
    }

    /// <summary>
    /// Finds a sibling of the TV logo named LivingRoomHub; Transform.Find returns null if there is
    /// none.
    /// </summary>
    public Transform GetLivingRoomHub()
    {
        return _tvLogo.transform.parent.Find("LivingRoomHub");
    }
}
