/*
 * Writes "Version" plus the application version into the TMP_Text on the same object at start.
 */
using UnityEngine;
using TMPro;

public class VersionUi : MonoBehaviour
{
    private void Start()
    {
        GetComponent<TMP_Text>().text = "Version " + Application.version;
    }
}
