/*
 * Menu buttons that load either the remote main menu or the local-play server menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Launcher : MonoBehaviour
{
    public void StartRemoteGame()
    {
        SceneManager.LoadScene("MainMenu");
    }

    public void StartLocalGame()
    {
        SceneManager.LoadScene("LocalPlayServerMenu");
    }
}
