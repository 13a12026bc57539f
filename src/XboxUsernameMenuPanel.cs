/*
 * Removes its own GameObject as soon as it wakes, so the panel never stays in the scene.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class XboxUsernameMenuPanel : Singleton<XboxUsernameMenuPanel>
{
    void Awake()
    {
        //while this is still around we havent refactored the usernames menu for xbox...
        //so just continue without it
        Destroy(gameObject);
    }
}
