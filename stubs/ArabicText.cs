// Stand-in for the ArabicText helper script: it shows Text, shaped for right-to-left display, in the UI Text beside
// it. The Arabic letter shaping is the outside library's; here the text passes through unchanged.
using UnityEngine;
using UnityEngine.UI;

public class ArabicText : MonoBehaviour
{
    public string Text = "";

    string m_Shown = "";

    /// <summary>Puts Text into the UI Text now.</summary>
    public void FixTextForUI()
    {
        if (!enabled) return;
        var target = GetComponent<Text>();
        if (target == null) return;
        target.text = Text ?? "";
        m_Shown = Text;
    }

    void Update()
    {
        if (Text != m_Shown) FixTextForUI();
    }
}
