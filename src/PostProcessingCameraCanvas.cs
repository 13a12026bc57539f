/*
 * Binds this canvas to the post-processing camera when it starts.
 */
using UnityEngine;

public class PostProcessingCameraCanvas : MonoBehaviour
{
    void Start ()
    {
        GetComponent<Canvas>().worldCamera = WtdPostProcessingCamera.Instance.GetCamera();
	}
}
