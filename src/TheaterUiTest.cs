/*
 * Plays a title intro: the logo fades out while the UI zooms and the curtains part, and after a
 * one-second pause a prepared video starts playing into a render texture. The Graphic that
 * displays that texture stays hidden until playback has begun.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class TheaterUiTest : MonoBehaviour
{
    [SerializeField]
    private Graphic[] _logoGraphics;

    [SerializeField]
    private RectTransform _ui;

    [SerializeField]
    private VideoPlayer _videoPlayer;

    [SerializeField]
    private Graphic _videoPlaybackTarget;

    [SerializeField]
    private RectTransform _leftCurtain;

    [SerializeField]
    private RectTransform _rightCurtain;

    private Graphic[] _logoRenderers;

    private void Awake()
    {
        _videoPlaybackTarget.enabled = false;
        _videoPlayer.Prepare();

        ClearRenderTexture();
    }

    private void OnDestroy()
    {
        ClearRenderTexture();
    }

    private void ClearRenderTexture()
    {
        // This may not be the best way to do this, but it will clear video frame data
        // so that it's hidden before the video is played.
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = _videoPlayer.targetTexture;
        // Clears colour and depth to transparent black on the video's target texture, then
        // restores the previously active texture.
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = previous;
    }

    public void StartGame()
    {
        StartCoroutine(ZoomIn());
    }

    /// <summary>
    /// All steps share t = elapsed / 0.5. At elapsed 0.25 the logo alpha is 0.5, the UI sits at y
    /// -35 with scale 1.9, and the curtains are at -130 and 125. Lerp clamps t, so the last frame
    /// past 0.5 lands exactly on the end values.
    /// </summary>
    private IEnumerator ZoomIn()
    {
        float elapsed = 0f;
        float time = 0.5f;

        while (elapsed <= time)
        {
            elapsed += Time.deltaTime;
            float alpha = Mathf.Lerp(1.0f, 0f, elapsed / time);
            for (int i = 0; i < _logoGraphics.Length; i++)
            {
                Color color = _logoGraphics[i].color;
                color.a = alpha;
                _logoGraphics[i].color = color;
            }

            _ui.anchoredPosition = Vector2.Lerp(Vector2.zero, new Vector2(0f, -70f), elapsed / time);
            _ui.localScale = Vector2.Lerp(new Vector2(1.7f, 1.7f), new Vector2(2.1f, 2.1f), elapsed / time);
            _leftCurtain.anchoredPosition = Vector2.Lerp(Vector2.zero, new Vector2(-260f, 0f), elapsed / time);
            _rightCurtain.anchoredPosition = Vector2.Lerp(Vector2.zero, new Vector2(250f, 0f), elapsed / time);

            yield return null;
        }

        // Pause after fading out.
        yield return Yielders.Get(1f);

        _videoPlayer.Play();

        // Wait 1 frame for the actual URL to show up.
        yield return null;
        _videoPlaybackTarget.enabled = true;
    }
}
