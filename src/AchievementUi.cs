/*
 * Builds a vertical list of achievement entries once in Awake and lets the player scroll it one
 * entry at a time with two buttons. Open resets the scroll to the top and enables input through
 * _canHide. Close plays a sound, disables input, runs the registered close callback and
 * deactivates the object. Update reads input each frame and starts the LerpToIndex coroutine,
 * which eases _scrollContent to the offset for _index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AchievementUi : Singleton<AchievementUi>
{
    public delegate void OnAchievementUiClose();
    private OnAchievementUiClose _onAchievementUiClose;

    /// <summary>
    /// Entry i sits at y = 85 - 170i. For example, entry 2 is at -255, and scrolling by one index
    /// moves the content up by one 170-unit row.
    /// </summary>
    private const float _startYPlacement = 85;
    private const float _yPlacementOffset = 170;
    private const float _movementTime = 0.2f;

    [SerializeField] private GameObject _ui;
    [SerializeField] private RectTransform _scrollContent;
    [SerializeField] private AnimationCurve _scrollCurve;
    [SerializeField] private Transform _achievementEntryPrefab;
    
    private List<RectTransform> _children = new List<RectTransform>();
    /// <summary>
    /// Fixed display order of the list. Its length also sets the scroll limit in Update.
    /// </summary>
    private Achievement[] _achievements = new[]
    {
        Achievement.WRITE_FIRST_RIFF,
        Achievement.PICK_FIRST_RIFF,
        Achievement.NO_VOTES,
        Achievement.ALL_VOTES,
        Achievement.WIN_EVERY_ROUND,
        Achievement.WIN_ROUND_LONG_RESPONSE,
        Achievement.ONE_WORD_WINNER,
        Achievement.INLINE_SFX,
        Achievement.COMPLETE_WRITE_A_RIFF,
        Achievement.COMPLETE_PICK_A_RIFF,
        Achievement.MAX_ROUNDS,
        Achievement.QUICK_RIFF_RESPONSE,
        Achievement.LAST_SECOND_RESPONSE,
        Achievement.WIN_3_GAMES_IN_ROW,
        Achievement.BAD_WORD_FILTER,
        Achievement.NO_VOTES_ALL_GAME,
        Achievement.MULTIPLE_PEOPLE_SAME_RESPONSE,
        Achievement.ALL_SFX_SUBMISSION,
        Achievement.WIN_MULTIPLE_ROUNDS_SAME_RESPONSE,
        Achievement.NEW_PICK_A_RIFF_HAND,
        Achievement.WIN_GAME_BY_2X,
        Achievement.WORST_TO_FIRST,
        Achievement.COMPLETED_5_GAMES,
        Achievement.COMPLETED_10_GAMES,
        Achievement.VOTE_FOR_RIFF_BOT,
        Achievement.RIFFBOT_WINS_GAME,
        Achievement.SAME_PLAYERS_2_GAMES,
        Achievement.SAME_PLAYERS_5_GAMES,
        Achievement.FOREIGN_LANGUAGE_TTS,
        Achievement.RIFF_FOR_ME_EVERY_ROUND
    };

    private void Awake()
    {
        Vector2 pos = new Vector2(0, _startYPlacement);
        for (int i = 0; i < _achievements.Length; i++)
        {
            AchievementUiEntry entry = Instantiate(_achievementEntryPrefab, _scrollContent.transform).GetComponent<AchievementUiEntry>();
            entry.SetAchievement(_achievements[i]);
            RectTransform rect = entry.GetComponent<RectTransform>();
            rect.anchoredPosition = pos;
            pos.y -= _yPlacementOffset;
            _children.Add(rect);
            // Only the last entry loses its separator line.
            if (i == _achievements.Length - 1)
            {
                entry.HideSeparator();
            }
        }
    }
    
    /// <summary>
    /// _canHide gates all input in Update. It is true only between Open and Close.
    /// </summary>
    private bool _canHide;
    private int _index;
    private bool _isMoving;
    private bool _movingUp;
    private bool _movingDown;
    
    private void Update()
    {
        if (!_canHide)
        {
            return;
        }
        
        // MyBtn5 is checked before MyBtn4, so it wins when both are held. A held button steps once
        // per completed move, because its flag clears only when LerpToIndex finishes.
        if (InputDeviceManager.Input.GetButton(RewiredConsts.Action.MenuDown) && !_movingDown) {
            // The largest index is Length - 4, which is 26 for the 30 entries. That is content y =
            // 26 × 170 = 4420, so the last entries stay in view.
            if (_index >= _achievements.Length - 4) {
                return;
            }
            _movingDown = true;
            _index++;
            // Stops any move in progress. A stopped coroutine leaves its direction flag set until
            // the new move finishes, because only a finished LerpToIndex clears the flags.
            StopAllCoroutines();
            StartCoroutine(LerpToIndex());
            
        } else if (InputDeviceManager.Input.GetButton(RewiredConsts.Action.MenuUp) && !_movingUp) {
            if (_index == 0) {
                return;
            }
            
            _movingUp = true;
            _index--;
            StopAllCoroutines();
            StartCoroutine(LerpToIndex());
            
        } else if (InputDeviceManager.MenuBackDown()) {
            Close();
        }
    }
    
    /// <summary>
    /// Hides only the panel. The object stays active and _canHide is left unchanged.
    /// </summary>
    public void Hide()
    {
        _ui.gameObject.SetActive(false);
    }

    public void SetOnCloseEvent(OnAchievementUiClose onClose)
    {
        _onAchievementUiClose = onClose;
    }

    /// <summary>
    /// Resets the scroll to the top and _index to 0 on every open. The panel is switched off and on
    /// around activation.
    /// </summary>
    public void Open()
    {
        _ui.SetActive(false);
        gameObject.SetActive(true);
        _scrollContent.anchoredPosition = Vector2.zero;
        _index = 0;
        _isMoving = _movingUp = _movingDown = false;
        OpenTransitionComplete();
    }

    public void Close()
    {
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect);
        _canHide = false;
        _ui.SetActive(false);
        CloseTransitionComplete();
    }

    private void OpenTransitionComplete()
    {
        _canHide = true;
        _ui.SetActive(true);
    }

    private void CloseTransitionComplete()
    {
        // The callback runs before the object is deactivated.
        _onAchievementUiClose?.Invoke();
        gameObject.SetActive(false);
    }
    
    private IEnumerator LerpToIndex()
    {
        _isMoving = true;
        Vector2 start = _scrollContent.anchoredPosition;
        Vector2 end = new Vector2(0, _index * _yPlacementOffset);
        float diff = Mathf.Abs(start.y - end.y);
        // Duration scales with the distance left. A full step of 170 takes 0.2 s, and a retarget
        // from 85 units away takes 0.1 s. The move starts from the current position, so an
        // interrupted move continues smoothly.
        float time = (diff / _yPlacementOffset) * _movementTime;
        float elapsed = 0;
        while (elapsed <= time) {
            // Uses scaled time, unlike the popup, so this scroll depends on Time.timeScale.
            elapsed += Time.deltaTime;
            _scrollContent.anchoredPosition = _scrollCurve.Lerp(start, end, elapsed / time);
            yield return null;
        }
        _isMoving = false;
        _movingUp = false;
        _movingDown = false;
    }
}
