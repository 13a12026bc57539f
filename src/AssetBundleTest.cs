/*
 * Logs a message from Awake, OnEnable and Start, which shows the order in which Unity calls these
 * lifecycle hooks.
 */
using UnityEngine;

public class AssetBundleTest : MonoBehaviour
{
    private void Awake()
    {
        Debug.Log("AssetBundleTest Awake");
    }

    private void Start()
    {
        Debug.Log("AssetBundleTest start");
    }

    private void OnEnable()
    {
        Debug.Log("AssetBundleTest OnEnable");
    }
}
