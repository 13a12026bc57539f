/*
 * Connects to the Twitch channel when the object wakes and holds a text input field.
 */
using TMPro;
using UnityEngine;

public class TestTwitchDisconnect : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField _input;

    void Awake()
    {
        Singleton<TwitchManager>.Instance.ConnectToChannel();
    }

    public void OnClick()
    {
        string token = _input.text;
    }
}
