/*
 * Shows one leaderboard row with a name and a formatted score. UpdateDisplay stores the plain
 * name, so UpdateDots can later rebuild it and pad it with " ." pairs until the name and score
 * fill a 400-unit line.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoundResultsScore : MonoBehaviour
{
    [SerializeField] private TMP_Text _nameText;
    [SerializeField] private TMP_Text _scoreText;
    [SerializeField] private Text _plainTextNameText;
    [SerializeField] private ArabicText _arabicText;

    private const float _dotWidth = 19.5f;

    private string _name;
    private RectTransform _rect;

    public RectTransform GetRectTransform()
    {
        if (_rect == null) _rect = GetComponent<RectTransform>();
        return _rect;
    }
    
    public void UpdateDisplay(string name, int score)
    {
        _name = name;
        Utils.SetUiText(name, _nameText, _plainTextNameText, _arabicText);
        
        UpdateScore(score);
    }

    public void UpdateScore(int score)
    {
        _scoreText.text = Utils.FormatScore(score);
    }
    
    public void UpdateDots()
    {
        _nameText.text = _name;
        
        // Both meshes are rebuilt so textBounds reflects the current text before measuring.
        _nameText.ForceMeshUpdate();
        _scoreText.ForceMeshUpdate();
        var totalWidth = 400f;
        totalWidth -= _nameText.textBounds.size.x;
        totalWidth -= _scoreText.textBounds.size.x;

        // With a 150-wide name and an 80-wide score, 170 units remain; this gives 8 dot pairs (156
        // units), and the 14 left over is too small for another.
        while(totalWidth >= _dotWidth)
        {
            _nameText.text += " .";
            totalWidth -= _dotWidth;
        }
    }

    public void SetAlpha(float alpha)
    {
        _nameText.SetAlpha(alpha);
        _scoreText.SetAlpha(alpha);
    }

    public void SetScoreTextColor(Color c)
    {
        _scoreText.color = c;
    }
}
