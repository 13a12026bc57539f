/*
 * At Start, hides the object unless _enabledDuringChristmas equals Utils.IsChristmasTime, making
 * it Christmas-only or non-Christmas-only.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChristmasUiVisibility : MonoBehaviour
{
    [SerializeField]
    public bool _enabledDuringChristmas;

    void Start()
    {
        if(_enabledDuringChristmas == Utils.IsChristmasTime())
        {
            return;
        }

        gameObject.SetActive(false);
    }
}
