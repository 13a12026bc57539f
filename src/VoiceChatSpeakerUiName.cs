using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VoiceChatSpeakerUiName : MonoBehaviour
{
    [SerializeField]
    private RectTransform _rect;
    
    [SerializeField]
    private TMP_Text _nameText;

    [SerializeField]
    private Text _plainText;   // for fonts that ordinarily don't render properly, like Arabic
    ArabicText _arabicText=null;

    void Awake() {
        _plainText.font = ArialFontManager.Instance.GetFont();
    }
    public void UpdateDisplay(string displayName)
    {
        var wasEmpty = _nameText.text != displayName;

        if(_arabicText == null) {
            _arabicText = _plainText.gameObject.AddComponent<ArabicText>();
            _arabicText.enabled = false;
        }
        Utils.SetUiText(displayName, _nameText, _plainText, _arabicText);

        gameObject.SetActive(true);

        if (wasEmpty)
        {
            StartCoroutine(ResizeRoutine());
        }
    }

    private IEnumerator ResizeRoutine()
    {
        Resize();

        yield return null;

        Resize();
    }

    private void Resize()
    {
        float width;
        // If the not a language supported by TMP_Text, then it could be empty at this point, even when we call ForceMeshUpdate.
        if(string.IsNullOrWhiteSpace(_plainText.text)) {
            _nameText.ForceMeshUpdate();
            width = _nameText.bounds.size.x;
        }
        else
            width = _plainText.preferredWidth;            

        var size = new Vector2(width, _rect.sizeDelta.y);
        size.x += 65f;
        _rect.sizeDelta = size;
    }
}
