/*
 * When Utils.IsChristmasTime is true at Awake, replaces this object's Image sprite with _sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChristmasAltUiImage : MonoBehaviour
{
    public Sprite _sprite;

    void Awake()
    {
        if(!Utils.IsChristmasTime())
        {
            return;
        }

        GetComponent<Image>().sprite = _sprite;
    }
}
