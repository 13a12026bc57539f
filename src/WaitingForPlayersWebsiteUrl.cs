/*
 * Writes a fixed website address into the attached TMP text when the component starts, and
 * disables itself when no TMP text is present.
 */
using TMPro;
using UnityEngine;

public class WaitingForPlayersWebsiteUrl : MonoBehaviour
{
    private TMP_Text _text;

    private void Start()
    {
        _text = GetComponent<TMP_Text>();
        if (_text == null)
        {
            enabled = false;
            return;
        }
        
        _text.text = "partygame.example";
    }
}
