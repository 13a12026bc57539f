using UnityEngine;
using UnityEngine.UI;

public class SwitchUiAltImage : MonoBehaviour
{
    [SerializeField] private Sprite _altImage;

    private void Awake()
    {
        Image image = GetComponent<Image>();
        if (image != null && _altImage != null)
        {
            image.sprite = _altImage;
        }
    }
}
