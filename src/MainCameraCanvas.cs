/*
 * Points this Screen Space - Camera canvas at the main scene camera when it starts.
 */
using UnityEngine;

/// <summary>
/// Assign to UI Canvas' that are in Screen Space - Camera mode.
/// </summary>
public class MainCameraCanvas : MonoBehaviour
{
    void Start ()
    {
        GetComponent<Canvas>().worldCamera = WtdMainCamera.Instance.GetCamera();
	}
}
