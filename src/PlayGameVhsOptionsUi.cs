/*
 * Coordinates a three-page play menu opened from the title screen: a top page, a game-mode page
 * and a visibility page, each a PlayGameVhsOptionsMenu. Awake and PlayButtonSelectedFromTitle
 * reset all pages and wire their back and default-selection callbacks; the pages' buttons call the
 * public selection handlers. Moves between pages go through GoToSubMenu, which hides the current
 * page, waits until it stops animating, then shows the next. Choices are written into the saved
 * game settings, and leaving runs BackToTitleScreen, which fades the overlay out and then calls
 * the return callback set most recently.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlayGameVhsOptionsUi : Singleton<PlayGameVhsOptionsUi>
{
    public delegate void OnBackPressed();
    public delegate void OnReturnToTitle();
    
    public const float ON_SCREEN_TAPE_Y = 0f;
    /// <summary>
    /// Y where hidden tapes rest; RaiseTape and LowerTape move tapes between this and
    /// ON_SCREEN_TAPE_Y.
    /// </summary>
    public const float OFF_SCREEN_TAPE_Y = -900f;
    /// <summary>
    /// Alpha of the dimming overlay while a page is open.
    /// </summary>
    public const float OVERLAY_MAX_ALPHA = 0.86f;
    /// <summary>
    /// Delay in seconds between successive tapes starting to move; it is also the length of the
    /// overlay fade on exit.
    /// </summary>
    public const float TAPE_MOVEMENT_OFFSET_TIME = 0.1f;
    /// <summary>
    /// Default length in seconds of each tape movement and each text fade.
    /// </summary>
    public const float FADE_TIME = 0.3f;
    
    [SerializeField] 
    private AnimationCurve _animateOnCurve;
    [SerializeField] 
    private Image _overlay;
    
    [SerializeField] 
    private PlayGameVhsOptionsMenu _topLevelMenu;
    [SerializeField] 
    private PlayGameVhsOptionsMenu _gameModeSelection;
    [SerializeField] 
    private PlayGameVhsOptionsMenu _visibilitySelection;

    /// <summary>
    /// True for the host path and false for the find path; it decides what GameModeSelected does
    /// next and which top-page tape is highlighted.
    /// </summary>
    private bool _hostSelected;

    /// <summary>
    /// Runs after the overlay fades out on exit; each exit path sets it just before hiding, so the
    /// latest setter wins.
    /// </summary>
    private OnReturnToTitle _onReturnToTitle;

    private void Awake()
    {
        ResetDisplay();
    }

    /// <summary>
    /// On the first reset from Awake each page's default callback is still unset, so it starts at
    /// index 0; later resets use the callbacks bound here.
    /// </summary>
    private void ResetDisplay()
    {
        _overlay.SetAlpha(0f);

        _topLevelMenu.ResetDisplay();
        _topLevelMenu.SetOnBackPressed(HideTopLevelMenu);
        _topLevelMenu.SetDefaultSelection(GetTopLevelSelectedIndex);
        
        _gameModeSelection.ResetDisplay();
        _gameModeSelection.SetOnBackPressed(BackFromGameModeSelection);
        _gameModeSelection.SetDefaultSelection(GetGameModeSelectedIndex);
        
        _visibilitySelection.ResetDisplay();
        _visibilitySelection.SetOnBackPressed(BackFromVisibility);
        _visibilitySelection.SetDefaultSelection(GetVisibilitySelectedIndex);
    }

    public void PlayButtonSelectedFromTitle()
    {
        // Starting from the title highlights the host tape first (index 0 from
        // GetTopLevelSelectedIndex).
        _hostSelected = true;
        
        ResetDisplay();
        // The overlay fades in over FADE_TIME while the tapes rise.
        StartCoroutine(FadeGraphics(_overlay, 0f, OVERLAY_MAX_ALPHA));

        ShowTopLevelMenu();
    }

    public void ShowTopLevelMenu()
    {
        _topLevelMenu.ShowMenu();
    }

    public void HideTopLevelMenu()
    {
        StartCoroutine(BackToTitleScreen(_topLevelMenu));
    }

    public void SetOnReturnToTitle(OnReturnToTitle onReturn)
    {
        _onReturnToTitle = onReturn;
    }
    
    /// <summary>
    /// Waiting on IsAnimating lets the tapes finish lowering; the overlay then fades out over
    /// TAPE_MOVEMENT_OFFSET_TIME (0.1 s), and the return callback runs only after that.
    /// </summary>
    private IEnumerator BackToTitleScreen(PlayGameVhsOptionsMenu menu)
    {
        menu.HideMenu();
        
        while (menu.IsAnimating())
        {
            yield return null;
        }

        yield return StartCoroutine(FadeGraphics(_overlay, OVERLAY_MAX_ALPHA, 0f, TAPE_MOVEMENT_OFFSET_TIME));

        _onReturnToTitle?.Invoke();
    }

    /// <summary>
    /// Mathf.Lerp clamps the ratio, so the final frame ends exactly at end.
    /// </summary>
    private IEnumerator FadeGraphics(Graphic graphic, float start, float end, float time = FADE_TIME)
    {
        float elapsed = 0f;
        
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            
            graphic.SetAlpha(Mathf.Lerp(start, end, elapsed / time));
            
            yield return null;
        }
    }
    
    /// <summary>
    /// Shared by every page's tape animations.
    /// </summary>
    public AnimationCurve GetAnimationCurve()
    {
        return _animateOnCurve;
    }
    
    public void HostSelected()
    {
        ShowGameModeSelection(true);
    }
    
    public void FindSelected()
    {
        ShowGameModeSelection(false);
    }

    private void ShowGameModeSelection(bool hostSelected)
    {
        // Presses are ignored while the top page is still moving, so repeated presses cannot start
        // overlapping transitions.
        if (_topLevelMenu.IsAnimating())
        {
            return;
        }
        
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        _hostSelected = hostSelected;
        StartCoroutine(GoToSubMenu(_topLevelMenu, _gameModeSelection));
    }

    public void WriteARiffSelected()
    {
        GameModeSelected(GameMode.EnterRiff);
    }
    
    public void PickARiffSelected()
    {
        GameModeSelected(GameMode.PickARiff);
    }

    private void GameModeSelected(GameMode mode)
    {
        if (_gameModeSelection.IsAnimating())
        {
            return;
        }
        
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        // The mode is saved before the branch below, so it is kept even when the page stays open.
        SaveDataManager.Instance.GetGameSettings().gameMode = mode;
        
        // Host goes on to the visibility page. Find either shows the parental-control notice when
        // Utils.IsUgcBlocked(mode) is true, leaving the page open, or exits to the find-game UI.
        if (_hostSelected)
        {
            StartCoroutine(GoToSubMenu(_gameModeSelection, _visibilitySelection));
        }
        else if (Utils.IsUgcBlocked(mode))
        {
            Utils.ShowUgcParentalControl();
        }
        else
        {
            // Set before hiding, so BackToTitleScreen opens the find-game UI after the overlay
            // fades.
            SetOnReturnToTitle(Singleton<LivingRoomUi>.Instance.OpenFindGameUi);
            StartCoroutine(BackToTitleScreen(_gameModeSelection));
        }
    }
    
    public void VisibilityPublicSelected()
    {
        VisibilitySelected(GameVisibility.Public);
    }
    
    public void VisibilityPrivateSelected()
    {
        VisibilitySelected(GameVisibility.Private);
    }
    
    public void VisibilityLocalSelected()
    {
        VisibilitySelected(GameVisibility.Local);
    }

    private void VisibilitySelected(GameVisibility visibility)
    {
        if (_visibilitySelection.IsAnimating())
        {
            return;
        }
        
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        // Visibility is the last step: it is saved, then the menu exits and opens the new-game
        // loadout.
        SaveDataManager.Instance.GetGameSettings().visibility = visibility;
        
        SetOnReturnToTitle(Singleton<LocalPlayWebMenu>.Instance.OpenNewGameLoadout);
        StartCoroutine(BackToTitleScreen(_visibilitySelection));
    }

    /// <summary>
    /// Join skips the sub-pages and exits straight from the top page into the join-game UI.
    /// </summary>
    public void JoinSelected()
    {
        if (_topLevelMenu.IsAnimating())
        {
            return;
        }
        
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);

        SetOnReturnToTitle(Singleton<LocalPlayWebMenu>.Instance.ForceOpenJoinGameUi);
        HideTopLevelMenu();
    }
    
    /// <summary>
    /// The previous page re-derives its highlight from the saved settings through its
    /// default-selection callback.
    /// </summary>
    public void BackFromGameModeSelection()
    {
        StartCoroutine(GoToSubMenu(_gameModeSelection, _topLevelMenu));
    }
    
    public void BackFromVisibility()
    {
        StartCoroutine(GoToSubMenu(_visibilitySelection, _gameModeSelection));
    }

    /// <summary>
    /// ShowMenu resets nextMenu, so its highlight comes from its default-selection callback each
    /// time.
    /// </summary>
    private IEnumerator GoToSubMenu(PlayGameVhsOptionsMenu currentMenu, PlayGameVhsOptionsMenu nextMenu)
    {
        currentMenu.HideMenu();
        
        while (currentMenu.IsAnimating())
        {
            yield return null;
        }
        
        nextMenu.ShowMenu();
    }

    /// <summary>
    /// The game mode's enum value is used directly as a tape index, so the game-mode page's tapes
    /// follow the enum order.
    /// </summary>
    public int GetGameModeSelectedIndex()
    {
        return (int)SaveDataManager.Instance.GetGameSettings().gameMode;
    }
    
    public int GetVisibilitySelectedIndex()
    {
        return (int)SaveDataManager.Instance.GetGameSettings().visibility - 1; // since there is local option and the list is 0 indexed, we just -1
    }

    /// <summary>
    /// Highlights tape 0 after a host choice and tape 1 after a find choice.
    /// </summary>
    public int GetTopLevelSelectedIndex()
    {
        return _hostSelected ? 0 : 1;
    }
}
