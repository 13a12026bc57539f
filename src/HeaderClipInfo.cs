/*
 * Shows the current clip's display title in the header, fading it in. The title comes from a
 * static mapping that turns clip file names into readable titles.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class HeaderClipInfo : MonoBehaviour
{
    [SerializeField] private TMP_Text _text;

    public void ClearDisplay()
    {
        _text.text = "";
    }
    
    public void UpdateClipName(string clipName)
    {
        string newClipName = GetClipName(clipName);
        // Alpha is reset first, so an empty title stays invisible and a new one doesn't flash at
        // full opacity.
        _text.SetAlpha(0);
        _text.text = newClipName;
        if (!string.IsNullOrWhiteSpace(newClipName))
            StartCoroutine(FadeOnClipName());
    }

    IEnumerator FadeOnClipName()
    {
        float time = 0.3f;
        float elapsed = 0;
        // Mathf.Lerp clamps its factor, so the last frame, where elapsed passes 0.3, sets alpha to
        // exactly 1.
        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            _text.SetAlpha(Mathf.Lerp(0f, 1f, elapsed / time));
            yield return null;
        }
    }
    
    public static string GetClipName(string clipName)
    {
        if (string.IsNullOrWhiteSpace(clipName))
            return "";
        
        // The fixed titles are checked in order before the generic rule.
        if (clipName.StartsWith("Last_Man"))
            return "The Last Man on Earth";
        if (clipName.StartsWith("A_Lunchroom_Goes_Bananas"))
            return "Beginning Responsibility: A Lunchroom Goes Bananas";
        if (clipName.StartsWith("Follow_Instructions"))
            return "Beginning Responsibility: Learning To Follow Instructions";
        if (clipName.StartsWith("Taking_Care"))
            return "Beginning Responsibility: Taking Care of Your Own Things";
        if (clipName.StartsWith("Its_A_Wonderful_Life"))
            return "It's A Wonderful Life";
        
        clipName = clipName.Replace("Santas", "Santa's");
        // Text before the clip marker, with underscores as spaces: "Santas_Workshop_Clip2" becomes
        // "Santa's Workshop". A name with neither marker gives "".
        if (clipName.Contains("-Clip"))
        {
            int index = clipName.IndexOf("-Clip");
            return clipName.Substring(0, index).Replace("_", " ");
        }
        if (clipName.Contains("_Clip"))
        {
            int index = clipName.IndexOf("_Clip");
            return clipName.Substring(0, index).Replace("_", " ");
        }

        return "";
    }
}
