/*
 * Controls a TMP label that invites players to join at a website. Awake caches the text and widens
 * the rect, and UpdateDisplay rewrites the label with a colored rich-text address.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

public class WebsiteLabel : MonoBehaviour
{
    private static bool VISIBLE = true;
    
    private TMP_Text _text;
    private string _originalText;
    private void Awake()
    {
        _text = GetComponent<TMP_Text>();
        if (_text == null)
        {
            enabled = false;
            return;
        }
        _originalText = _text.text;
        
        // need to expand the text size to fit both text lines on nonspatial mode
        var rectTransform = gameObject.GetComponent<RectTransform>();
        var sizeDelta = rectTransform.sizeDelta;
        // Only the width is forced to 1000; the height keeps its authored value.
        sizeDelta.x = 1000;
        rectTransform.sizeDelta = sizeDelta;
    }

    /// <summary>
    /// The color tag is TMP rich text, so only the address shows highlighted.
    /// </summary>
    public void UpdateDisplay(bool canJoinAudience)
    {
        if (canJoinAudience)
        {
            _text.text = "Join the audience at <color=#f37321>partygame.example</color>";
        }
        else
        {
            _text.text = "Join at <color=#f37321>partygame.example</color>";
        }
        
        _text.text = "Join at <color=#f37321>partygame.example</color>";
    }
}
