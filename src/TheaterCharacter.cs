/*
 * A seat on stage for one player. UpdatePlayer binds a player and a shared name label, and
 * SetXPosition places the figure and can mirror it. UpdateWaiting, once the player is no longer
 * being waited on, plays their sound, recolours the name and runs a short sit-down tween.
 * _isSeated makes the sit happen once per UpdatePlayer call.
 */
using System.Collections;
using MEC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TheaterCharacter : MonoBehaviour
{
    TMP_Text _text;
    [SerializeField] private RectTransform _imageHolder;
    [SerializeField] private AnimationCurve _seatedCurve;
    [SerializeField] private float _seatedYPosition = -150.0f;
    [SerializeField] private RectTransform _rect;
    [SerializeField] private Image _image;
    [SerializeField] private Color _waitingColor;
    [SerializeField] private Color _submittedColor;
    [SerializeField] private bool _flipOnLeftSide;

    private bool _isSeated;
    private PlayerAndColor _player;

    public void UpdatePlayer(PlayerAndColor player, TMP_Text text)
    {
        _player = player;
        _text = text;
        _isSeated = false;
        // A null player hides the figure and clears the label but leaves the object's own active
        // state unchanged.
        if (_player == null)
        {
            _imageHolder.gameObject.SetActive(false);
            _text.text = "";
            return;
        }

        // Resets the figure to the standing position, since a previous player may have left it
        // seated.
        _imageHolder.anchoredPosition = Vector2.zero;
        _imageHolder.gameObject.SetActive(true);
        _text.text = player.name;
        _text.color = _waitingColor;
        gameObject.SetActive(true);
    }

    public Sprite GetSprite()
    {
        return _image.sprite;
    }

    public void SetXPosition(float pos)
    {
        _rect.SetXPosition(pos);
        Vector3 localScale = _rect.localScale;
        // Scale x is made positive first, so repeated calls don't keep flipping it. With flipping
        // enabled, pos -220 gives x = -|x| and pos 220 gives +|x|.
        localScale = new Vector3(Mathf.Abs(localScale.x), localScale.y, localScale.z);
        if (pos < 0.0f && _flipOnLeftSide)
        {
            localScale.x *= -1.0f;
        }
        _rect.localScale = localScale;
    }

    public void KickPlayer()
    {
        _imageHolder.gameObject.SetActive(false);
        _text.text = "";
    }

    public void UpdateWaiting(bool waiting, bool playSfx = true)
    {
        if (waiting)
        {
            return;
        }

        if (_player == null)
        {
            return;
        }

        if (_isSeated)
        {
            return;
        }

        if (playSfx)
        {
            AudioManager.Instance.PlaySfx(_player.audioClip);
        }
        _text.color = _submittedColor;
        _isSeated = true;
        StartCoroutine(SitDown());
    }

    private IEnumerator SitDown()
    {
        float elapsed = 0.0f;
        float time = 0.15f;
        Vector2 start = new Vector2(0.0f, 0.0f);
        Vector2 end = new Vector2(0.0f, _seatedYPosition);
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            // The ratio runs from 0 to just past 1 over 0.15 s. The curve shapes the move from y 0
            // to _seatedYPosition (default -150).
            _imageHolder.anchoredPosition = _seatedCurve.Lerp(start, end, elapsed / time);
            yield return null;
        }
    }
}
