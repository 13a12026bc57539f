/*
 * Switches a child text's color between a normal and a highlighted color as the pointer enters and
 * leaves, and ignores these events while the cursor is hidden. The event-system callbacks forward
 * to the parameterless versions, which can also be called directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class TextButtonHoverHighlight : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private Color _normalColor = Color.white;
    [SerializeField]
    private Color _highlightedColor = Color.white;
    private TMP_Text _text = null;
    
    void Awake()
    {
        _text = GetComponentInChildren<TMP_Text>();
        // Sets the starting color only if the cursor is visible; OnEnable then sets the normal
        // color either way.
        OnPointerExit();
    }

    void OnEnable()
    {
        _text.color = _normalColor;
    }

    public void OnPointerExit()
    {
        if ( !Cursor.visible )
        {
            return;
        }

        if ( _text == null )
        {
            return;
        }

        _text.color = _normalColor;
    }

    public void OnPointerEnter()
    {
        if ( !Cursor.visible )
        {
            return;
        }

        if ( _text == null )
        {
            return;
        }

        _text.color = _highlightedColor;
    }

    public void OnPointerEnter( PointerEventData eventData )
    {
        OnPointerEnter();
    }

    public void OnPointerExit( PointerEventData eventData )
    {
        OnPointerExit();
    }
}
