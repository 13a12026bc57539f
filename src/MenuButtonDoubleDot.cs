/*
 * Places two dots on either side of the button's title and sizes the button to fit. The placement
 * is redone after the text changes and when the button is enabled.
 */
using System.Collections;
using UnityEngine;

public class MenuButtonDoubleDot : MenuButton
{
    [SerializeField]
    private RectTransform _leftDot;

    [SerializeField]
    private RectTransform _rightDot;

    [SerializeField]
    private RectTransform _rect;

    private bool _needUpdatePlacement;

    private void OnEnable()
    {
        TextChanged();
    }

    private void LateUpdate()
    {
        if (_needUpdatePlacement)
        {
            _needUpdatePlacement = false;
            StartCoroutine(PlaceDotsDelayed());
        }
    }

    public override void SetTitleText(string text)
    {
        base.SetTitleText(text);
        TextChanged();
    }

    private void TextChanged()
    {
        _needUpdatePlacement = true;
    }

    /// <summary>
    /// Places the dots now and again one frame later, after text layout has caught up.
    /// </summary>
    private IEnumerator PlaceDotsDelayed()
    {
        PlaceDots();
        yield return null;
        PlaceDots();
    }

    private void PlaceDots()
    {
        StoreComponents();
        float textWidth;
        if (_plainText == null || string.IsNullOrEmpty(_plainText.text))
        {
            GetTitleText().ForceMeshUpdate();
            textWidth = GetTitleText().bounds.size.x;
        }
        else
        {
            textWidth = _plainText.preferredWidth;
        }
        // Each dot sits 45 units beyond the text edge, and the width adds 40 more. For example,
        // text 200 wide puts the dots at -145 and 145 and makes the button 330 wide.
        var distance = textWidth / 2 + 45;
        _leftDot.anchoredPosition = new Vector2((distance * -1), -5);
        _rightDot.anchoredPosition = new Vector2(distance, -5);
        var size = _rect.sizeDelta;
        size.x = textWidth + (45 * 2) + 40;
        _rect.sizeDelta = size;
    }
}
