/*
 * Keeps one overlay camera alive across scene loads and hands out its Camera component. If nothing
 * has registered yet, Instance finds the camera lazily by searching the scene. Awake destroys any
 * later duplicate, so canvases always bind to the first camera that registered.
 */
using UnityEngine;

/// <summary>
/// The camera that renders layers above all other 3D content.
/// </summary>
public class MenuOverlayCamera : MonoBehaviour
{
    private Camera _camera;

    private static MenuOverlayCamera _instance;

    public static MenuOverlayCamera Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MenuOverlayCamera>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
       
        _instance = this;
        
        DontDestroyOnLoad(gameObject);
    }
    
    public Camera GetCamera()
    {
        if (_camera == null)
        {
            _camera = GetComponent<Camera>();
        }
        return _camera;
    }
}
