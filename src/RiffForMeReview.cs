/*
 * Gathers riff-for-me audio for each clip in the StreamingAssets VideoClips folder, taken from
 * RiffForMe/<clip name without extension>. It then shows and plays the files one at a time. Each
 * entry shows its file name, the text of the same-named .txt file and its list position. Keys move
 * the index and wrap it, as in the pick-a-riff review.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class RiffForMeReview : MonoBehaviour {
    [SerializeField] private TMP_Text _titleText;
    [SerializeField] private TMP_Text _subtitleText;
    [SerializeField] private TMP_Text _playingCount;
    private int _index;
    private List<string> _audioClipPaths = new();
    private AudioSource _audioSource;

    private void Awake() {
        _titleText.text = "";
        _subtitleText.text = "";
        _audioSource = gameObject.AddComponent<AudioSource>();

        foreach (var file in Utils.GetClipsFromStreamingAssetsFolder(
                     "VideoClips")) {
            // Cuts at the last dot, so "intro.mp4" gives "intro"; a name with no dot makes
            // Substring throw.
            var noExtension =
                file.Substring(0, file.LastIndexOf("."));

            var otherPath =
                $"{Application.streamingAssetsPath}{Path.DirectorySeparatorChar}RiffForMe{Path.DirectorySeparatorChar}{noExtension}";

            // Directory.GetFiles throws DirectoryNotFoundException if a clip has no folder.
            _audioClipPaths.AddRange(Directory
                .GetFiles(
                    otherPath,
                    "*.wav"));
        }

        StartCoroutine(PlayCurrentRiff());
    }

    private void Update() {
        var reload = false;

        // Left and Right arrows step by 1, Q and E by 10, and A and D by 50.
        if (Input.GetKeyDown(KeyCode.LeftArrow)) {
            _index--;
            reload = true;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow)) {
            _index++;
            reload = true;
        }
        else if (Input.GetKeyDown(KeyCode.D)) {
            _index += 50;
            reload = true;
        }
        else if (Input.GetKeyDown(KeyCode.A)) {
            _index -= 50;
            reload = true;
        }
        else if (Input.GetKeyDown(KeyCode.E)) {
            _index += 10;
            reload = true;
        }
        else if (Input.GetKeyDown(KeyCode.Q)) {
            _index -= 10;
            reload = true;
        }
        else if (Input.GetKeyDown(KeyCode.UpArrow)) {
            // Cancels any pending load and replays the clip the source already holds.
            StopAllCoroutines();
            _audioSource.Stop();
            _audioSource.time = 0;
            _audioSource.Play();
        }

        if (reload) {
            // Example: with 30 files, Q at index 3 gives -7, which wraps to 29.
            if (_index < 0) {
                _index = _audioClipPaths.Count - 1;
            }

            if (_index >= _audioClipPaths.Count) {
                _index = 0;
            }
            
            // Stops the previous load so its clip can't start after the new selection.
            StopAllCoroutines();
            StartCoroutine(PlayCurrentRiff());
        }
    }

    private IEnumerator PlayCurrentRiff() {
        _audioSource.Stop();
        var path = _audioClipPaths[_index];
        // Splits on either separator, so both path styles give the bare file name.
        _titleText.text =
            path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        _playingCount.text = "Playing " + (_index + 1) + " of " +
                             _audioClipPaths.Count;
        var preamblePath = path.Replace(".wav", ".txt");
        // File.ReadAllText throws if the .txt file is missing.
        _subtitleText.text = File.ReadAllText(preamblePath);

        if (!path.StartsWith(Application.streamingAssetsPath)) {
            path = $"{Application.streamingAssetsPath}{Path.DirectorySeparatorChar}{path}";
        }

        using var uwr = Utils.GetAudioClipWebRequest(path);
        yield return uwr.SendWebRequest();

        // The error is only logged, and the source stays stopped.
        if (uwr.isNetworkError || uwr.isHttpError) {
            Debug.Log(uwr.error);
        }
        else {
            var clip = DownloadHandlerAudioClip.GetContent(uwr);
            _audioSource.clip = clip;
            _audioSource.Play();
        }
    }
}
