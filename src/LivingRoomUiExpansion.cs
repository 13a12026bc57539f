/*
 * Adds two swappable pictures to the living-room hub. Start picks the festive or the normal
 * picture set, unloads the other set and shuffles the order. It then builds the picture and frame
 * images under the hub and fills both frames. Two input actions step the left or the right picture
 * to the next entry in the shuffled order, which wraps around.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LivingRoomUiExpansion : Singleton<LivingRoomUiExpansion>
{
    [SerializeField]
    private Sprite _newLivingRoomSprite;

    [SerializeField]
    private Sprite _pictureFramesSprite;

    [SerializeField]
    private Sprite[] _pictures;

    [SerializeField]
    private Sprite[] _santaPictures;

    private Image _leftImage;
    private Image _rightImage;
    private int _index;
    private int _leftIndex;
    private int _rightIndex;
    /// <summary>
    /// Holds positions into _picturesToUse in shuffled order. _index walks this list and is shared
    /// by both frames.
    /// </summary>
    private List<int> _imageIndexes = new List<int>();

    private Sprite[] _picturesToUse;

    private void Start()
    {
        _picturesToUse = Utils.IsChristmasTime() ? _santaPictures : _pictures;
        for (var i = 0; i < _picturesToUse.Length; i++)
        {
            _imageIndexes.Add(i);
        }

        if (Utils.IsChristmasTime())
        {
            Utils.UnloadSprites(_pictures);
        }
        else
        {
            Utils.UnloadSprites(_santaPictures);
        }

        _imageIndexes.Shuffle();
        Setup();
        UpdateLeftImage();
        UpdateRightImage();
    }

    private void Setup()
    {
        var livingRoomParent = Singleton<LivingRoomUi>.Instance.GetLivingRoomHub();
        livingRoomParent.GetComponent<Image>().sprite = _newLivingRoomSprite;

        var leftGameObject = new GameObject("Left Picture", typeof(RectTransform));
        leftGameObject.transform.SetParent(livingRoomParent);
        var leftRt = leftGameObject.GetComponent<RectTransform>();
        leftRt.localScale = Vector3.one;
        leftRt.sizeDelta = new Vector2(168f, 240f);
        leftRt.anchoredPosition = new Vector2(-911.38f, 827.2f);
        leftRt.SetRotation(3.53f);
        _leftImage = leftGameObject.AddComponent<Image>();

        var rightGameObject = new GameObject("Right Picture", typeof(RectTransform));
        rightGameObject.transform.SetParent(livingRoomParent);
        var rightRt = rightGameObject.GetComponent<RectTransform>();
        rightRt.localScale = Vector3.one;
        rightRt.sizeDelta = new Vector2(168f, 240f);
        rightRt.anchoredPosition = new Vector3(964.2f, 827.4f);
        rightRt.SetRotation(-3.53f);
        _rightImage = rightGameObject.AddComponent<Image>();

        // The frame overlay is added after both pictures, so as the later sibling it draws over
        // them. At 3840 by 2160 it covers the whole hub area.
        var overlayGameObject = new GameObject("Frames", typeof(RectTransform));
        overlayGameObject.transform.SetParent(livingRoomParent);
        var overlayRt = overlayGameObject.GetComponent<RectTransform>();
        overlayRt.localScale = Vector3.one;
        overlayRt.sizeDelta = new Vector2(3840f, 2160f);
        overlayRt.anchoredPosition = Vector3.zero;
        var overlay = overlayGameObject.AddComponent<Image>();
        overlay.sprite = _pictureFramesSprite;

        // None of the three images takes raycasts, so they do not block clicks on the menu behind
        // them.
        _leftImage.raycastTarget = false;
        _rightImage.raycastTarget = false;
        overlay.raycastTarget = false;
    }

    private void Update()
    {
        // Only one switch happens per frame; the left action wins when both are pressed.
        if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.SwitchLeftPicture))
        {
            UpdateLeftImage();
            return;
        }

        if (InputDeviceManager.Input.GetButtonDown(RewiredConsts.Action.SwitchRightPicture))
        {
            UpdateRightImage();
            return;
        }
    }

    private void UpdateLeftImage()
    {
        // Advances until the picked picture differs from the right one. Both indexes start at 0
        // and _index is incremented before use. At Start the left frame therefore takes shuffled
        // position 1, moving on if that position holds picture 0. The right frame then takes the
        // next position after the left one.
        do
        {
            IncrementIndex();
            _leftIndex = _imageIndexes[_index];
        } while (_leftIndex == _rightIndex);

        _leftImage.sprite = _picturesToUse[_leftIndex];
    }

    private void UpdateRightImage()
    {
        do
        {
            IncrementIndex();
            _rightIndex = _imageIndexes[_index];
        } while (_leftIndex == _rightIndex);
        
        _rightImage.sprite = _picturesToUse[_rightIndex];
    }

    private void IncrementIndex()
    {
        _index++;
        if (_index >= _imageIndexes.Count)
        {
            _index = 0;
        }
    }
}
