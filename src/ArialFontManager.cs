/*
 * Creates a single GameObject carrying this component the first time Instance is read. It loads
 * Unity's built-in Arial font on the first GetFont call and returns the cached font after that.
 */
using UnityEngine;

public class ArialFontManager : MonoBehaviour
{
    private static ArialFontManager _instance;
    private Font _arial;
    
    public static ArialFontManager Instance
    {
        get
        {
            // A destroyed instance also compares equal to null, so a fresh object is created in
            // that case.
            if (_instance == null)
            {
                GameObject go = new GameObject();
                go.transform.name = "ArialFontManager";
                _instance = go.AddComponent<ArialFontManager>();
            }
            return _instance;
        }
    }

    public Font GetFont()
    {
        if (_arial == null)
        {
            _arial = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
        }

        return _arial;
    }
}
