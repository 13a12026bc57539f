/*
 * Chooses which bad-word list the Crosstales BWF BadWordManager uses. Init downloads a moderate
 * list and a strict list. ResetFilterType then gives BadWordManager the downloaded text for the
 * chosen type, or the bundled TextAsset when that text is missing or blank.
 */
using System.Collections;
using Crosstales.BWF.Manager;
using UnityEngine;
using UnityEngine.Networking;

public class ProfanityFilterManager : Singleton<ProfanityFilterManager> {
    public TextAsset _moderateFilterFile;
    public TextAsset _strictFilterFile;
    private string _moderateFilterFromWeb;
    private string _strictFilterFromWeb;
    private ProfanityFilterType _lastLoadedType;

    /// <summary>
    /// Starts a download only for a list that is still null; a failed download is tried again on
    /// the next call.
    /// </summary>
    public void Init() {
        if (_moderateFilterFromWeb == null) {
            StartCoroutine(LoadModerateTextFromWeb());
        }

        if (_strictFilterFromWeb == null) {
            StartCoroutine(LoadStrictTextFromWeb());
        }
    }

    private IEnumerator LoadModerateTextFromWeb() {
        using var www = new UnityWebRequest(
            "https://game-client.example/profanity_filter/some.txt");
        www.downloadHandler =
            new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        // On a connection or protocol error the field stays null, so the bundled file is used.
        if (www.result ==
            UnityWebRequest.Result.ConnectionError ||
            www.result ==
            UnityWebRequest.Result.ProtocolError) {
            yield break;
        }

        _moderateFilterFromWeb = www.downloadHandler.text;
    }

    private IEnumerator LoadStrictTextFromWeb() {
        using var www = new UnityWebRequest(
            "https://game-client.example/profanity_filter/all.txt");
        www.downloadHandler =
            new DownloadHandlerBuffer();
        yield return www.SendWebRequest();

        if (www.result ==
            UnityWebRequest.Result.ConnectionError ||
            www.result ==
            UnityWebRequest.Result.ProtocolError) {
            yield break;
        }

        _strictFilterFromWeb = www.downloadHandler.text;
    }

    /// <summary>
    /// Returns early when the type matches the last one applied, so a list that finishes
    /// downloading afterward is used only once the type changes and changes back. A type other than
    /// Moderate or Strict is recorded, but no list is loaded.
    /// </summary>
    public void ResetFilterType(ProfanityFilterType type) {
        if (_lastLoadedType == type) {
            return;
        }

        _lastLoadedType = type;

        switch (type) {
            case ProfanityFilterType.Moderate:
                ResetFilterType(_moderateFilterFile,
                    _moderateFilterFromWeb);
                break;
            case ProfanityFilterType.Strict:
                ResetFilterType(_strictFilterFile,
                    _strictFilterFromWeb);
                break;
        }
    }

    /// <summary>
    /// Null or blank web text falls back to the bundled asset.
    /// </summary>
    private void ResetFilterType(TextAsset textAsset,
        string overrideText) {
        BadWordManager.Instance.ResetBadWordText(
            !string.IsNullOrWhiteSpace(overrideText)
                ? overrideText
                : textAsset.text);
    }
}
