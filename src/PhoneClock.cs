/*
 * Shows the current local time in short format on the attached text, updated every frame.
 */
using TMPro;
using UnityEngine;

public class PhoneClock : MonoBehaviour
{
    private TMP_Text _clockText;

    void Start()
    {
        _clockText = GetComponent<TMP_Text>();
    }

    void Update()
    {
        _clockText.text = System.DateTime.Now.ToLocalTime().ToShortTimeString();
    }
}
