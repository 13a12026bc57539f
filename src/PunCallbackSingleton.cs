/*
 * Keeps one shared component of type T in a static field, the same way as a plain MonoBehaviour
 * singleton, but the base class is MonoBehaviourPunCallbacks so the shared object can also receive
 * Photon callbacks; GetOrCreateInstance builds a new GameObject when the scene has none.
 */
using UnityEngine;
using Photon.Pun;

public class PunCallbackSingleton <T> : MonoBehaviourPunCallbacks where T : MonoBehaviour
{

    /// <summary>
    /// The static field belongs to each closed generic type, so every T has its own stored
    /// instance.
    /// </summary>
    protected static T instance;

    private static T FindInstance()
    {
        return FindObjectOfType(typeof(T)) as T;
    }

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindInstance();
            }
            return instance;
        }
    }

    public static void SetInstance(T inst)
    {
        instance = inst;
    }

    public void ClearInstance()
    {
        instance = null;
    }

    public static T GetOrCreateInstance()
    {
        if (instance == null)
        {
            instance = FindInstance();
            if (instance == null)
            {
                // AddComponent adds T itself, which only has to be a MonoBehaviour; the object is
                // then named after its runtime type.
                instance = new GameObject().AddComponent<T>();
                instance.transform.name = instance.GetType().ToString();
            }
        }
        return instance;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

}
