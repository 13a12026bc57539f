using UnityEngine;

public class HideCursor : MonoBehaviour
{
    const float _hideDelay = 0.5f;
    private float _delayTimer = 10;
    private Vector2 _lastPosition;
    
    // Start is called before the first frame update
    void Start()
    {
        _lastPosition = Input.mousePosition;
        Cursor.visible = false;
    }

    // Update is called once per frame
    void Update()
    {
        Vector2 currentPosition = Input.mousePosition;
        
        _delayTimer += Time.unscaledDeltaTime;
        if (currentPosition != _lastPosition)
            _delayTimer = 0;
        Cursor.visible = _delayTimer < _hideDelay;
        _lastPosition = currentPosition;
    }
}
