/*
 * A component with no fields; its Start and Update run no code.
 */
using UnityEngine;
using UnityEngine.Video;

public class BgVideo : MonoBehaviour
{
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
