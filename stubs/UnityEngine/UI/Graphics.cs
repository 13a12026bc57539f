// Stand-in for Unity's uGUI graphics (UnityEngine.UI: Graphic, MaskableGraphic, Image, RawImage, Text)
// and the UI module's CanvasRenderer, CanvasGroup and text wrap modes. Nothing is drawn: the graphics hold
// their values, cross-fades tween the CanvasRenderer's color frame by frame, text sizes are measured with
// plain stand-in metrics (TextLayout).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Mimics uGUI graphics without drawing: each graphic only holds its values. CrossFadeColor
    /// tweens the CanvasRenderer color in a coroutine and jumps to the end when the duration is not
    /// positive or the graphic is inactive. Text sizes come from TextLayout's fixed widths per
    /// character and a line height of 1.2 em, wrapping between words when a width is given.
    /// </summary>
    public enum HorizontalWrapMode { Wrap, Overflow }

    // The tint a Graphic's cross-fades and a Selectable's color transitions write.
    public sealed class CanvasRenderer : Component
    {
        private Color _color = Color.white;
        public Color GetColor() => _color;
        public void SetColor(Color color) => _color = color;
        public float GetAlpha() => _color.a;
        public void SetAlpha(float alpha) { var c = _color; c.a = alpha; _color = c; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;
        public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [NonSerialized] private Coroutine _fade;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
        public virtual Material materialForRendering => material;
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
            => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            var r = canvasRenderer;
            Color from = r.GetColor();
            Color to = new Color(useRGB ? targetColor.r : from.r, useRGB ? targetColor.g : from.g,
                                 useRGB ? targetColor.b : from.b, useAlpha ? targetColor.a : from.a);
            if (_fade != null) { StopCoroutine(_fade); _fade = null; }
            if (duration <= 0f || !isActiveAndEnabled) { r.SetColor(to); return; }
            _fade = StartCoroutine(Fade(r, from, to, duration, ignoreTimeScale));
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
            => CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);

        private IEnumerator Fade(CanvasRenderer r, Color from, Color to, float duration, bool ignoreTimeScale)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                yield return null;
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                r.SetColor(Color.Lerp(from, to, Mathf.Clamp01(elapsed / duration)));
            }
            _fade = null;
        }

        protected override void OnDisable()
        {
            if (_fade != null) { StopCoroutine(_fade); _fade = null; }
            base.OnDisable();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;
        public bool maskable { get => m_Maskable; set => m_Maskable = value; }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private float m_AlphaHitTestMinimumThreshold;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set => m_OverrideSprite = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
        public FillMethod fillMethod { get => m_FillMethod; set => m_FillMethod = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public float alphaHitTestMinimumThreshold { get => m_AlphaHitTestMinimumThreshold; set => m_AlphaHitTestMinimumThreshold = value; }
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;

        /// <summary>
        /// Only sizeDelta is set, to the sprite rect in pixels; Unity also divides by the image's
        /// pixels per unit and sets anchorMax to anchorMin.
        /// </summary>
        public void SetNativeSize()
        {
            var s = overrideSprite;
            if (s == null || rectTransform == null) return;
            rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
        public override Texture mainTexture => m_Texture;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private float m_LineSpacing = 1f;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get => m_Font; set => m_Font = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public float lineSpacing { get => m_LineSpacing; set => m_LineSpacing = value; }
        public bool supportRichText { get => m_RichText; set => m_RichText = value; }
        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set => m_HorizontalOverflow = value; }

        private string Shown => m_RichText ? TextLayout.StripRichText(m_Text) : m_Text;
        // Width of the text on unwrapped lines; height of the text wrapped to the rect (when it wraps).
        public virtual float preferredWidth => TextLayout.Size(Shown, m_FontSize, 0f, m_LineSpacing).x;
        public virtual float preferredHeight => TextLayout.Size(Shown, m_FontSize,
            m_HorizontalOverflow == HorizontalWrapMode.Wrap && rectTransform != null ? rectTransform.rect.width : 0f, m_LineSpacing).y;
    }

    // Stand-in metrics (no glyph data): a glyph is half an em wide (capitals and m/w 0.6 em, a space
    // 0.25 em), a line 1.2 em high; lines wrap between words at the given width.
    internal static class TextLayout
    {
        private static readonly Regex Tags = new Regex("<[^<>]+>");
        internal static string StripRichText(string s) => Tags.Replace(s ?? "", "");

        /// <summary>
        /// For "Ok" at size 10, O counts 0.6 and k counts 0.5, so the width is 1.1 × 10 = 11;
        /// Unity's Text measures with the font's glyphs instead.
        /// </summary>
        internal static float Width(string s, float fontSize)
        {
            float w = 0f;
            foreach (char c in s)
                w += c == ' ' ? 0.25f : char.IsUpper(c) || c == 'm' || c == 'w' ? 0.6f : 0.5f;
            return w * fontSize;
        }

        internal static List<string> Lines(string text, float fontSize, float wrapWidth)
        {
            var lines = new List<string>();
            foreach (var para in (text ?? "").Replace("\r", "").Split('\n'))
            {
                if (wrapWidth <= 0f) { lines.Add(para); continue; }
                string line = "";
                foreach (var word in para.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && Width(candidate, fontSize) > wrapWidth) { lines.Add(line); line = word; }
                    else line = candidate;
                }
                lines.Add(line);
            }
            return lines;
        }

        internal static Vector2 Size(string text, float fontSize, float wrapWidth, float lineSpacing = 1f)
        {
            if (string.IsNullOrEmpty(text)) return Vector2.zero;
            var lines = Lines(text, fontSize, wrapWidth);
            float w = 0f;
            foreach (var l in lines) w = Math.Max(w, Width(l, fontSize));
            // Two lines at size 10 with spacing 1 give a height of 2 × 10 × 1.2 = 24; empty text
            // gives zero.
            return new Vector2(w, lines.Count * fontSize * 1.2f * lineSpacing);
        }
    }
}
