// Stand-in for Unity's UI (Canvas, CanvasGroup, UnityEngine.UI) and TextMeshPro (TMPro): the
// components hold what they would draw; StandIn.Shown reads it.
using System;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }

        // The screen in canvas units, as the canvas scaler sets them.
        internal Vector2 Size()
        {
            var screen = new Vector2(Screen.width, Screen.height);
            CanvasScaler scaler = GetComponent<CanvasScaler>();
            if (scaler == null || scaler.uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize)
            {
                return screen;
            }
            // Only Unity's match-width-or-height blend is modelled; the scaler's expand and shrink
            // modes are absent. At 1920 by 1080 with reference 800 by 600 and match 0, the factor
            // is 2.4 and the canvas is 800 by 450.
            double logWidth = Math.Log(screen.x / scaler.referenceResolution.x, 2);
            double logHeight = Math.Log(screen.y / scaler.referenceResolution.y, 2);
            double factor = Math.Pow(2, logWidth + (logHeight - logWidth) * scaler.matchWidthOrHeight);
            return screen / (float)factor;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Image : Behaviour
    {
        public enum Type { Simple, Filled }
        public enum FillMethod { Horizontal, Vertical }

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Type type { get; set; }
        /// <summary>
        /// The fill method defaults to Horizontal here, while Unity's Image starts at Radial360.
        /// </summary>
        public FillMethod fillMethod { get; set; }
        public float fillAmount { get; set; } = 1f;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Center = 514 }

    public sealed class TMP_FontAsset : UnityEngine.Object { }

    [UnityEngine.RequireComponent(typeof(UnityEngine.RectTransform))]
    public sealed class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text { get; set; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public UnityEngine.Color color { get; set; } = UnityEngine.Color.white;
        public TextAlignmentOptions alignment { get; set; }
        public bool raycastTarget { get; set; } = true;
    }
}
