/*
 * Binds this canvas to the overlay camera at startup, so that camera must already be loaded.
 */
using UnityEngine;

/// <summary>
/// Assign to a canvas intended for use with the overlay camera.
/// </summary>
public class MenuOverlayCanvas : MonoBehaviour
{
    void Start ()
    {
        GetComponent<Canvas>().worldCamera = MenuOverlayCamera.Instance.GetCamera();
	}
}
