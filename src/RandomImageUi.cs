/*
 * Shows a different sprite each time the object is enabled. It walks a shuffled copy of the
 * sprites and reshuffles after each one has been used once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RandomImageUi : MonoBehaviour
{
    private Image _image;
    [SerializeField] private Sprite[] _sprites;
    private List<Sprite> _spriteList;
    private int _index;

    void Awake()
    {
        _image = GetComponent<Image>();

        _spriteList = new List<Sprite>(_sprites);
        _spriteList.Shuffle();
    }

    private void OnEnable()
    {
        if (_index >= _spriteList.Count)
        {
            _index = 0;
            _spriteList.Shuffle();
        }

        _image.sprite = _spriteList[_index];
        ++_index;
    }
}
