/*
 * Shows two poster images and lets players cycle each one with its own input action. Both sides
 * draw from one shuffled list of indexes through one shared cursor, and each side skips the index
 * the other shows, so they never match. When Utils.IsChristmasTime is true and _christmasPosters
 * has entries, the left side uses that set, the right side never changes, and the unused sprite
 * sets are unloaded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LivingRoomPosterSelector : MonoBehaviour
{
    private const int LeftButtonInput = RewiredConsts.Action.SwitchLeftPoster;
    private const int RightButtonInput = RewiredConsts.Action.SwitchRightPoster;

    [SerializeField] private Sprite[] _rightPosters;
    [SerializeField] private Sprite[] _leftPosters;
    [SerializeField] private Image _leftPosterImage;
    [SerializeField] private Image _rightPosterImage;
    [SerializeField] private Sprite[] _christmasPosters;

    /// <summary>
    /// Holds 0..n-1 for n = _leftPostersToUse.Length, shuffled once; the same indexes also select
    /// from _rightPosters.
    /// </summary>
    private List<int> _imageIndexes = new List<int>();
    private int _index;
    private int _leftIndex;
    private int _rightIndex;
    private Sprite[] _leftPostersToUse;
    private bool _isChristmasTime;

    private void Awake()
    {
        _isChristmasTime = Utils.IsChristmasTime() && _christmasPosters.Length > 0;
        _leftPostersToUse = _isChristmasTime ? _christmasPosters : _leftPosters;

        if (_isChristmasTime)
        {
            // -1 matches no index, so the left side can cycle through every poster.
            _rightIndex = -1;

            Utils.UnloadSprites(_leftPosters);
            Utils.UnloadSprites(_rightPosters);
        }
        else
        {
            Utils.UnloadSprites(_christmasPosters);
        }

        for (var i = 0; i < _leftPostersToUse.Length; i++)
        {
            _imageIndexes.Add(i);
        }

        _imageIndexes.Shuffle();

        UpdateLeftImage();
        UpdateRightImage();
    }

    private void Update()
    {
        if (InputDeviceManager.Input == null)
        {
            return;
        }

        // With else-if, only the left poster changes when both actions fire in the same frame.
        if (InputDeviceManager.Input.GetButtonDown(LeftButtonInput))
        {
            UpdateLeftImage();
        }
        else if (InputDeviceManager.Input.GetButtonDown(RightButtonInput))
        {
            UpdateRightImage();
        }
    }

    /// <summary>
    /// Advances before reading, so the first call uses the second shuffled entry. With order
    /// [2,0,1], cursor 0 and both indexes 0 at start, cursor 1 yields 0, which equals the right
    /// index, so cursor 2 yields 1 and the left poster shows 1. The following UpdateRightImage
    /// wraps to cursor 0 and shows 2.
    /// </summary>
    private void UpdateLeftImage()
    {
        var leftIndex = _leftIndex;
        
        do
        {
            IncrementIndex();
            leftIndex = _imageIndexes[_index];
        } while (leftIndex == _rightIndex);

        _leftIndex = leftIndex;
        _leftPosterImage.sprite = _leftPostersToUse[_leftIndex];
    }

    private void UpdateRightImage()
    {
        if (_isChristmasTime) return;
        
        var rightIndex = _rightIndex;

        do
        {
            IncrementIndex();
            rightIndex = _imageIndexes[_index];
        } while (_leftIndex == rightIndex);

        _rightIndex = rightIndex;
        _rightPosterImage.sprite = _rightPosters[_rightIndex];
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
