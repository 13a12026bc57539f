using System.Collections;
using TMPro;
using UnityEngine;

public class RemoteViewerInfoUiDisplayText : MonoBehaviour
{
    [SerializeField]
    private RectTransform _rect;
    [SerializeField] 
    private TMP_Text _nameText;
    [SerializeField] 
    private UnityEngine.UI.Text _plainText;
    
    private ArabicText _arabicText;

    private void Awake()
    {
        _plainText.font = ArialFontManager.Instance.GetFont();
    }
    
    public void UpdateDisplay(string displayName)
    {
        bool resize = _nameText.text != displayName;
        
        if (_arabicText == null)
        {
            _arabicText = _plainText.gameObject.AddComponent<ArabicText>();
            _arabicText.enabled = false;
        }

        Utils.SetUiText(displayName, _nameText, _plainText, _arabicText);
        gameObject.SetActive(true);

        if (resize)
        {
            StartCoroutine(ResizeRoutine());
        }
    }
    
    private IEnumerator ResizeRoutine()
    {
        Resize(); // Call it once right away to make sure the plain text is set
        yield return null; // Wait for the TMPro's bounds to become correct
        Resize(); // Call it a second time to size to TMPro's size
    }

    private void Resize()
    {
        float textWidth;
        if (string.IsNullOrWhiteSpace(_plainText.text))
        {
            // It's an input field code, only has rectangles, so TMPro to measure it
            _nameText.ForceMeshUpdate();
            textWidth = _nameText.bounds.size.x;
        }
        else
        {
            textWidth = _plainText.preferredWidth;
        }

        Vector2 size = new Vector2(textWidth, _rect.sizeDelta.y);
        size.x += 40f;
                
        _rect.sizeDelta = size;
    }
}
