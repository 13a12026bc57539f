/*
 * Keeps one main camera alive across scene loads and hands out its cached Camera component.
 * Instance falls back to a scene search if nothing has registered yet. Any later copy destroys
 * itself in Awake.
 */
using UnityEngine;

/// <summary>
/// The main camera rendering the scene.
/// </summary>
public class WtdMainCamera : MonoBehaviour
{
    private Camera _camera;

    private static WtdMainCamera _instance;

    public static WtdMainCamera Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<WtdMainCamera>();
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
        
        //Unset the parent if it exists.
        transform.SetParent(null);

        // DontDestroyOnLoad only applies to root objects, which is why the parent is cleared
        // first.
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
