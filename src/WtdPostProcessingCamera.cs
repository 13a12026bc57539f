/*
 * Controls the post-processing volume on the camera that renders overlay output, and exposes that
 * camera to canvases. Awake caches the color grading, depth of field and bloom settings from the
 * volume's profile. Reset then switches off whichever of those the profile contains. The Camera
 * component is fetched on first use and cached.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// The camera that will all input from the given overlay will be rendered from.
/// </summary>
public class WtdPostProcessingCamera : Singleton<WtdPostProcessingCamera>
{
    private ColorGrading _colorGrading;
    private DepthOfField _depthOfField;
    private Bloom _bloom;
    private PostProcessVolume _volume;
    private Camera _camera;
   
	void Awake()
    {
        _volume = GetComponent<PostProcessVolume>();
        
        // TryGetSettings leaves the field null when the profile lacks that effect, which is why
        // Reset checks each one before touching it.
        _volume.profile.TryGetSettings(out _colorGrading);
        _volume.profile.TryGetSettings(out _depthOfField);
        _volume.profile.TryGetSettings(out _bloom);     
    }

    /// <summary>
    /// Will reset all post processing effects toggled.
    /// </summary>
    public void Reset()
    {
        //Reset Color
        if (_colorGrading != null)
        {      
            SetSaturation(0);
            _colorGrading.active = false;
        }

        //Reset bloom
        if (_bloom != null)
        { 
            _bloom.active = false;
        }

        //Reset Depth
        if (_depthOfField != null)
        {
            _depthOfField.active = false;
        }
    }
    
    public void SetCreditsEffects()
    {

    }
    
    public void ResetSaturation()
    {
        SetSaturation(0);
    }

    public void SetSaturation(float s)
    {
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
