/*
 * Keeps one shared component of type T in a static field: Instance looks for an existing scene
 * object on first use, GetOrCreateInstance also builds a new named GameObject when none is found,
 * and OnDestroy clears the field only when the destroyed object is the stored one.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

	protected static T instance;

	private static T FindInstance() {
	    return FindObjectOfType(typeof (T)) as T;
	}

    public static T Instance {
	    get {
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

	public static T GetOrCreateInstance () {
	    if (instance == null) {
	        instance = FindInstance();
	        if (instance == null) {
	            instance = new GameObject().AddComponent<T>();
	            instance.transform.name = instance.GetType().ToString();
	        }
	    }
	    return instance;
	}

	void OnDestroy() {
		if(instance == this) {
			instance = null;
		}
	}
}
