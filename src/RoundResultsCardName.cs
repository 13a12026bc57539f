/*
 * Shows one voter badge on a results card. SetupPlayerName writes the name and tints the badge
 * with the player's colour. Display then pops the badge in at a given position by scaling it from
 * zero to one along a curve.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoundResultsCardName : MonoBehaviour
{
    private static Color blackNameColor = new Color(0.06666667f, 0.06666667f, 0.06666667f);
    
    [SerializeField] private TMP_Text _text;
    [SerializeField] private RectTransform _rect;
    [SerializeField] private Image _image;

    public void Clear()
    {
        _text.text = "";
    }

    public void SetupPlayerName(PlayerVoteInfo player)
    {
        _text.text = player.name;
        _image.color = player.color;
        // Text is near-black on ranked-voting colours and white on any other colour.
        _text.color = player.color.IsRankedVotingColor() ? blackNameColor : Color.white;
    }

    public IEnumerator Display(Vector2 position, float time, AnimationCurve curve)
    {
        var start = Vector2.zero;
        var end = Vector2.one;

        _rect.localScale = start;
        _rect.anchoredPosition = position;
        
        // Activation happens after scale is zeroed, so the badge never flashes at full size.
        _rect.gameObject.SetActive(true);
        
        float elapsed = 0;
        while(elapsed <= time)
        {
            elapsed += UnityEngine.Time.deltaTime;
            _rect.localScale = curve.Lerp(start, end, elapsed / time);
            yield return null;
        }
    }
}
