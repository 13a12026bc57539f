/*
 * Drives one tape option in a menu of tapes. While its glow is on, the tape image drifts on two
 * sine waves; a mouse hover reports its index to the owning menu, and selecting it fires its
 * button. SetMenu must be called before any hover event, because the hover handler reads the menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlayGameVhsOptionTape : MonoBehaviour, IPointerEnterHandler
{
    [SerializeField]
    private RectTransform _rect;
    [SerializeField]
    private Image _image;
    [SerializeField]
    private Image _glowImage;
    [SerializeField]
    private Button _button;
    [SerializeField]
    private string _helpTextFile;
    [Header("Wobble")]
    [SerializeField]
    private RectTransform _imageHolder;
    
    public float yMovementAmount = 10;
    public float xMovementAmount = 5;
    public float xMultiplier = -2;
    public float yMultiplier = 1.5f;

    private string _helpText;
    private PlayGameVhsOptionsMenu _menu;
    private float _elapsed;
    private int _index;

    private void Awake()
    {
        StoreHelpText();
    }

    private void Update()
    {
        DoWobble();
    }

    private void DoWobble()
    {
        if (!_glowImage.gameObject.activeSelf)
        {
            return;
        }

        // Time advances only while glowing, so the wobble resumes where it stopped. Example: with
        // xMultiplier -2 and xMovementAmount 5, at an elapsed time of π/4 the x shift is
        // sin(-π/2)×5 = -5.
        _elapsed += Time.deltaTime;
        float xShift = Mathf.Sin(_elapsed * xMultiplier) * xMovementAmount;
        float yShift = Mathf.Sin(_elapsed * yMultiplier) * yMovementAmount;
        _imageHolder.anchoredPosition = new Vector2(xShift, yShift);
    }

    public RectTransform GetRect()
    {
        return _rect;
    }

    public void ToggleGlow(bool on)
    {
        _glowImage.gameObject.SetActive(on);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover is ignored while the cursor is hidden.
        if (!Cursor.visible)
        {
            return;
        }
        _menu.UpdateSelectedIndex(_index);
    }

    protected virtual void StoreHelpText()
    {
        // Loads from file once; a null or empty result is retried on the next call.
        if (!string.IsNullOrEmpty(_helpText))
        {
            return;
        }
        _helpText = Utils.GetHelpTextFromFile(_helpTextFile);
    }

    public void Selected()
    {
        _button?.onClick?.Invoke();
    }

    public string GetHelpText()
    {
        StoreHelpText();

        string helpText = _helpText;
        // In matchmaking dev mode, two options get an extra green line.
        if (MatchMakingManager.MATCHMAKING_DEV_MODE)
        {
            if (_helpTextFile == "find-game" || _helpTextFile == "visibility-public")
            {
                helpText += $"\n<color=\"green\">DEV MODE ACTIVATED</color>";
            }
        }
        return helpText;
    }

    public void SetMenu(PlayGameVhsOptionsMenu menu, int index)
    {
        _menu = menu;
        _index = index;
    }
}
