/*
 * Shows a one-time slideshow of release-note sprites. CheckDisplayWhatsNew compares saved settings
 * with WHATS_NEW_VERSION, queues the unseen sprites newest first, saves the settings as seen and
 * fades the canvas in. The component stays disabled until that fade ends. Then Update polls for
 * any button: each press cross-fades the two overlay images, which swap current and next roles,
 * until the queue is empty. The display then fades out, disables itself and calls the stored
 * callback.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WhatsNewUi : Singleton<WhatsNewUi>
{
    /// <summary>
    /// Raising this queues every sprite keyed above the player's saved version; a new version's
    /// sprite also needs a key in Init.
    /// </summary>
    public const int WHATS_NEW_VERSION = 9;
    const float FADE_TIME = 0.25f;
    const float FADE_PRESS_ANY_BUTTON_TIME = 0.15f;

    public delegate void OnComplete();
    OnComplete _onComplete;

    [SerializeField]
    Canvas _canvas;
    
    [SerializeField] 
    Image _bgImage;
    [SerializeField] 
    Image _overlayImage;
    [SerializeField] 
    Image _overlayImage2;

    [SerializeField] Image _pressAnyButtonImage;

    [Header("Sprites")]
    [SerializeField] 
    Sprite _1_1_0_sprite;
    [SerializeField]
    Sprite _1_2_0_sprite;
    [SerializeField]
    Sprite _1_3_0_sprite;
    [SerializeField]
    Sprite _matchmakingBetaSprite;
    [SerializeField]
    Sprite _1_5_0_sprite;
    [SerializeField]
    Sprite _1_6_0_sprite;
    [SerializeField]
    Sprite _1_7_0_sprite;
    [SerializeField]
    Sprite _1_8_0_sprite;
    [SerializeField]
    Sprite _1_9_0_sprite;

    Image _currentImage;
    Image _nextImage;

    List<Sprite> _spritesToDisplay = new List<Sprite>();
    /// <summary>
    /// Maps saved version numbers to sprites, keys 2 to 9; built once, because Init returns early
    /// when the map already exists.
    /// </summary>
    Dictionary<int, Sprite> _spriteVersionLookup;

    bool _crossFading;

    void Awake()
    {
        _canvas.gameObject.SetActive(false);
        // Disabled so Update does not poll input until FadeOnDisplay finishes.
        enabled = false;
    }

    void Update()
    {
        CheckPressAnyButton();
    }

    void CheckPressAnyButton()
    {
        // Ignores presses during a cross-fade and its 0.5 second hold, so presses are spaced at
        // least one cross-fade apart.
        if (_crossFading)
            return;

        if (!InputDeviceManager.GetAnyButton())
            return;

        if (_spritesToDisplay.Count > 0)
            StartCoroutine(CrossFadeImages());
        else
            StartCoroutine(FadeOffDisplay());
    }

    void Init()
    {
        if(_spriteVersionLookup != null)
            return;

        _spriteVersionLookup = new Dictionary<int, Sprite>();
        _spriteVersionLookup.Add(2, _1_1_0_sprite);
        _spriteVersionLookup.Add(3, _1_2_0_sprite);
        _spriteVersionLookup.Add(4, _1_3_0_sprite);
        _spriteVersionLookup.Add(5, _1_5_0_sprite);
        _spriteVersionLookup.Add(6, _1_6_0_sprite);
        _spriteVersionLookup.Add(7, _1_7_0_sprite);
        _spriteVersionLookup.Add(8, _1_8_0_sprite);
        _spriteVersionLookup.Add(9, _1_9_0_sprite);
    }

    /// <summary>
    /// Example: saved version 3, matchmaking allowed and its info unseen. The first loop queues 9,
    /// 8, 7, 6 and 5, then the beta sprite is added, then the second loop queues 4, giving 9 to 5,
    /// beta, 4. Returns false without saving when nothing is queued.
    /// </summary>
    public bool CheckDisplayWhatsNew(OnComplete onComplete)
    {
        Init();

        var lastSeenVersion = SaveDataManager.Instance.GetGameSettings().lastSeenWhatsNewVersion;
        var hasSeenMatchmakingBetaInfo = SaveDataManager.Instance.GetGameSettings().hasSeenMatchmakingBetaInfo;
        var displayMatchmakingBetaInfo = RtConstants.AllowRandomMatchmaking() && !hasSeenMatchmakingBetaInfo;

        //If we've already seenthe lastest version return false
        if (lastSeenVersion >= WHATS_NEW_VERSION && hasSeenMatchmakingBetaInfo) return false;

        //put new versions before this so newer versions are displayed first
        //0 and 1 are skipped because they dont exist

        //Sprites that are unwrapped from the lastest version + what the player hasnt seen
        for (int i = WHATS_NEW_VERSION; i >= 5; i--)
        {
            // Stops at the first version already seen, since the loop counts down.
            if (i <= lastSeenVersion)
                break;
            else if (_spriteVersionLookup.ContainsKey(i))
                _spritesToDisplay.Add(_spriteVersionLookup[i]);
        }

        //add sprite if the player hasnt seen it and the version needs it
        if (displayMatchmakingBetaInfo && lastSeenVersion < 5)
            _spritesToDisplay.Add(_matchmakingBetaSprite);

        //Init version to sprite lookup
        Init();

        _onComplete = onComplete;

        for (int i = 4; i >= 2; i--)
            if (i > lastSeenVersion)
                if (_spriteVersionLookup.ContainsKey(i))
                    _spritesToDisplay.Add(_spriteVersionLookup[i]);

        if (_spritesToDisplay.Count == 0)
            return false;

        // Both settings are set and saved before the fade starts, so the next call returns false
        // at the first check.
        SaveDataManager.Instance.GetGameSettings().hasSeenMatchmakingBetaInfo = true;
        SaveDataManager.Instance.GetGameSettings().lastSeenWhatsNewVersion = WHATS_NEW_VERSION;

        SaveDataManager.Instance.Save();

        StartCoroutine(FadeOnDisplay());
        return true;
    }

    IEnumerator FadeOnDisplay()
    {
        // Overlay one shows the first queued sprite; overlay two is held for CrossFadeImages.
        _currentImage = _overlayImage;
        _nextImage = _overlayImage2;
        
        _currentImage.sprite = _spritesToDisplay[0];
        _spritesToDisplay.RemoveAt(0);

        _bgImage.SetAlpha(0);
        _overlayImage.SetAlpha(0);
        _overlayImage2.SetAlpha(0);
        _pressAnyButtonImage.SetAlpha(0);

        _canvas.gameObject.SetActive(true);

        float elapsed = 0.0f;
        while (elapsed <= FADE_TIME)
        {
            elapsed += Time.deltaTime;
            _bgImage.SetAlpha(Mathf.Lerp(0.0f, 1.0f, elapsed / FADE_TIME));
            _currentImage.SetAlpha(Mathf.Lerp(0.0f, 1.0f, elapsed / FADE_TIME));
            yield return null;
        }

        //a little wait after the fad
        yield return Yielders.Get(0.5f);

        //Fade on the press any button text
        elapsed = 0;
        while (elapsed <= FADE_PRESS_ANY_BUTTON_TIME)
        {
            elapsed += Time.deltaTime;
            _pressAnyButtonImage.SetAlpha(Mathf.Lerp(0.0f, 1.0f, elapsed / FADE_PRESS_ANY_BUTTON_TIME));
            yield return null;
        }

        // Only now may Update take input, so a press during the fade-in cannot skip the first
        // slide.
        enabled = true;
    }

    IEnumerator CrossFadeImages()
    {
        _crossFading = true;

        var fadeOn = _nextImage;
        var fadeOff = _currentImage;
        fadeOn.sprite = _spritesToDisplay[0];
        _spritesToDisplay.RemoveAt(0);

        float elapsed = 0.0f;
        float time = 0.3f;
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            fadeOn.SetAlpha(Mathf.Lerp(0.0f, 1.0f, elapsed / time));
            fadeOff.SetAlpha(Mathf.Lerp(1.0f, 0.0f, elapsed / time));
            yield return null;
        }

        // Roles swap, so the next cross-fade reuses the image just faded out.
        _currentImage = fadeOn;
        _nextImage = fadeOff;

        yield return Yielders.Get(0.5f);

        _crossFading = false;
    }

    IEnumerator FadeOffDisplay()
    {
        // Disabled first so no further press starts another coroutine during the fade-out.
        enabled = false;

        float elapsed = 0.0f;
        while (elapsed <= FADE_TIME)
        {
            elapsed += Time.deltaTime;
            _bgImage.SetAlpha(Mathf.Lerp(1.0f, 0.0f, elapsed / FADE_TIME));
            _currentImage.SetAlpha(Mathf.Lerp(1.0f, 0.0f, elapsed / FADE_TIME));
            _pressAnyButtonImage.SetAlpha(Mathf.Lerp(1.0f, 0.0f, elapsed / FADE_TIME));
            yield return null;
        }

        _canvas.gameObject.SetActive(false);

        _onComplete?.Invoke();
    }

    /// <summary>
    /// Destroys the whole GameObject, not just this component.
    /// </summary>
    public void Destroy()
    {
        Destroy(gameObject);
    }
}
