/*
 * Keeps the UI laid out for a 16:9 design at any screen aspect. GetScaleHeight gives the ratio of
 * the screen aspect to 16:9. UpdateCanvasScaling uses that ratio to switch every CanvasScaler
 * under the known singleton roots between matching width and matching height. Calls made at the
 * same Time.time are skipped unless forced, and a failure on one root does not stop the others.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FixAspectRatioCamera : MonoBehaviour {
    private Camera _camera;

    protected virtual void Awake() {
        _camera = GetComponent<Camera>();
        ResetAspectRatio();
    }

    private static float GetScaleHeight() {
        float width = Screen.width;
        float height = Screen.height;
        float targetAspect = 16f / 9f;
        float scale = width / height / targetAspect;
        return scale;
    }

    public void ResetAspectRatio() {
        UpdateCanvasScaling(GetScaleHeight(), false);
    }

    /// <summary>
    /// Time of the last canvas update, used to skip repeated updates within one frame.
    /// </summary>
    private static float _lastUpdate = -1f;

    /// <summary>
    /// Picks the smallest available resolution that is at least 1080 pixels high and keeps the
    /// current fullscreen mode. It does nothing if there is no such resolution. Because the Screen
    /// size may not change until later, scaling is forced here rather than throttled.
    /// </summary>
    public static void SetInitialStandaloneResolution() {
        try {
            if (Screen.resolutions.Length == 0) {
                return;
            }

            Resolution[] resolutions = Screen.resolutions
                .Where(x => x.height >= 1080)
                .OrderBy(x => x.height).ToArray();

            if (resolutions.Length == 0) {
                return;
            }

            Resolution res = resolutions[0];
            Screen.SetResolution(res.width, res.height, Screen.fullScreen);
            UpdateCanvasScaling(true);
        }
        catch (System.Exception e) {
            Debug.LogException(e);
        }
    }

    public static void UpdateCanvasScaling(bool forceUpdate = false) {
        UpdateCanvasScaling(GetScaleHeight(), forceUpdate);
    }

    public static void UpdateCanvasScaling(float scaleHeight, bool forceUpdate = false) {
        float updateTime = Time.time;
        // Mathf.Approximately on Time.time limits updates to one per frame unless forceUpdate is
        // set; ResetAspectRatio does not force, so it can be skipped.
        if (!forceUpdate && Mathf.Approximately(_lastUpdate, updateTime)) {
            return;
        }

        _lastUpdate = updateTime;

        // We have to do it this manually because Unity does not
        // actually fix scaling for multiple Canvases

        try {
            if (Singleton<LocalPlayWebMenu>.Instance != null) {
                UpdateCanvasScaling(scaleHeight, Singleton<LocalPlayWebMenu>.Instance.gameObject);
            }
        }
        catch (Exception) {
            // ignored
        }

        try {
            if (PunCallbackSingleton<LocalPlayWebGameManager>.Instance != null) {
                UpdateCanvasScaling(scaleHeight, PunCallbackSingleton<LocalPlayWebGameManager>.Instance.gameObject);
            }
        }
        catch (Exception) {
            // ignored
        }

        try {
            if (FilmGrainAnimation.Instance != null) {
                UpdateCanvasScaling(scaleHeight, FilmGrainAnimation.Instance.gameObject);
            }
        }
        catch (Exception) {
            // ignored
        }
    }

    public static void UpdateCanvasScaling(float scaleHeight, GameObject holder) {
        CanvasScaler[] scalers = holder.GetComponentsInChildren<CanvasScaler>(true);
        // ReSharper disable once ForCanBeConvertedToForeach
        for (int i = 0; i < scalers.Length; i++) {
            // Wider than 16:9 (for example 2560x1080, ratio 1.33) matches height with value 1.
            // Narrower (for example 1024x768, ratio 0.75) matches width with value 0. Inactive
            // scalers are included.
            scalers[i].matchWidthOrHeight = scaleHeight > 1.0f ? 1.0f : 0.0f;
        }
    }

    public static void UpdateCanvasScaling(GameObject holder) {
        UpdateCanvasScaling(GetScaleHeight(), holder);
    }
}
