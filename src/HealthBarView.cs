/*
 * Builds one bar as a tree of UI objects under the given canvas, then leaves it to the caller to
 * drive. SetFont, SetStyle and SetSkull configure the bar, Show places, fades and fills it
 * whenever it is drawn, and Hide switches it off. LayOutMarks needs both the style and the skull
 * sprites, so SetStyle and SetSkull each rerun it and either may come first. Show must come after
 * SetStyle, because it reads the style's fill mapping and marks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EnemyHealthBars
{
    /// <summary>
    /// One pooled bar on the manager's canvas: back, trail, fill and frame pictures of the style,
    /// the team marks, and the enemy's name above it. A CanvasGroup carries its fade.
    /// </summary>
    internal sealed class HealthBarView
    {
        private const float NameGap = 2f;          // between the bar's top and the name
        private const float NameWidth = 200f;      // beyond the bar's width, so long names fit
        private const float NameHeight = 24f;
        private const float NameFontSize = 18f;
        private const int MarksBehindFrame = 3;    // sibling index between the fill and the frame

        private readonly RectTransform _root;
        private readonly CanvasGroup _group;
        private readonly Image _back;
        private readonly Image _trail;
        private readonly Image _fill;
        private readonly RectTransform _marks;
        private readonly Image _mark;
        private readonly Image _skullBone;
        private readonly Image _skullHoles;
        private readonly Image _eyes;
        private readonly Image _frame;
        private readonly TextMeshProUGUI _name;

        private BarStyle _style;
        private Sprite _bone;
        private Sprite _holes;
        private float _aspect;

        public HealthBarView(RectTransform canvas)
        {
            // The CanvasGroup's alpha, set in Show, fades every picture and the name together.
            var go = new GameObject("Enemy Health Bar", typeof(RectTransform), typeof(CanvasGroup));
            _root = (RectTransform)go.transform;
            _root.SetParent(canvas, false);
            // Placed in canvas units from the canvas' bottom-left corner, by the bar's bottom centre.
            _root.anchorMin = Vector2.zero;
            _root.anchorMax = Vector2.zero;
            // With the pivot at the bottom centre, the scale set in Show grows the bar up and
            // outward from the given screen point.
            _root.pivot = new Vector2(0.5f, 0f);
            _group = go.GetComponent<CanvasGroup>();

            _back = AddImage("Back", _root, true);
            _trail = AddImage("Trail", _root, true);
            _fill = AddImage("Fill", _root, true);
            // Both images are Filled, so the fillAmount set in Show draws only that share of the
            // sprite.
            _trail.type = _fill.type = Image.Type.Filled;
            _trail.fillMethod = _fill.fillMethod = Image.FillMethod.Horizontal;

            // Marks is stretched over the bar, so its unstretched children are placed in bar units
            // from the bar's bottom-left corner.
            _marks = AddChild("Marks", _root, true, typeof(RectTransform));
            _mark = AddImage("Mark", _marks, false);
            _skullBone = AddImage("Skull", _marks, false);
            _skullHoles = AddImage("Skull Holes", _marks, false);
            _eyes = AddImage("Eyes", _marks, false);
            _frame = AddImage("Frame", _root, true);

            // The name box is anchored along the bar's top edge, so its width is the bar's width
            // plus NameWidth. A bar 150 wide gets a name box 350 wide and 24 high, whose bottom
            // sits NameGap above the bar.
            RectTransform nameRect = AddChild("Name", _root, false, typeof(RectTransform), typeof(TextMeshProUGUI));
            nameRect.anchorMin = new Vector2(0f, 1f);
            nameRect.anchorMax = new Vector2(1f, 1f);
            nameRect.pivot = new Vector2(0.5f, 0f);
            nameRect.anchoredPosition = new Vector2(0f, NameGap);
            nameRect.sizeDelta = new Vector2(NameWidth, NameHeight);
            _name = nameRect.GetComponent<TextMeshProUGUI>();
            _name.fontSize = NameFontSize;
            _name.alignment = TextAlignmentOptions.Center;
            _name.raycastTarget = false;

            go.SetActive(false);
        }

        public void SetFont(TMP_FontAsset font)
        {
            _name.font = font;
        }

        public void SetSkull(Sprite bone, Sprite holes, float aspect)
        {
            _bone = bone;
            _holes = holes;
            _aspect = aspect;
            LayOutMarks();
        }

        public void SetStyle(BarStyle style, Color uiColor)
        {
            _style = style;
            _root.sizeDelta = style.Size;
            _back.sprite = style.Back;
            // The trail is the fill's shape in the trail's colour.
            _trail.sprite = style.Fill;
            _trail.color = style.TrailColor;
            _fill.sprite = style.Fill;
            _fill.color = style.FillColor;
            _frame.sprite = style.Frame;
            // The frame takes the UI colour only when the style asks for it; otherwise white
            // leaves the sprite's own colours.
            _frame.color = style.FollowsUiColor ? uiColor : Color.white;
            _name.color = style.NameColor;
            // The children sit in the order Back 0, Trail 1, Fill 2, Marks 3, Frame 4, Name 5.
            // Index 3 keeps the marks under the frame, and index 4 moves them just above it while
            // still under the name.
            _marks.SetSiblingIndex(style.MarkBehind ? MarksBehindFrame : MarksBehindFrame + 1);
            LayOutMarks();
        }

        /// <summary>Shows the bar; true when it drew team marks.</summary>
        public bool Show(Vector2 screen, float scale, float alpha, float health, float trail, string name, int marks)
        {
            _root.gameObject.SetActive(true);
            _root.anchoredPosition = screen;
            _root.localScale = new Vector3(scale, scale, 1f);
            _group.alpha = alpha;
            // Health and trail go through the same style mapping. The fill draws over the trail,
            // so the trail shows only where its share runs past the fill's.
            _fill.fillAmount = _style.FillAmount(health);
            _trail.fillAmount = _style.FillAmount(trail);
            _name.text = name;
            // A null name hides the name object; an empty string keeps it shown with no text.
            _name.gameObject.SetActive(name != null);

            // Marks are drawn only for a count from 1 to MaxMarks and a style that has them. A
            // count of 0 hides them, and a count of 1 takes Marks[0].
            bool drawMarks = marks >= 1 && marks <= HealthBarIntegration.MaxMarks && _style.Marks != null;
            _marks.gameObject.SetActive(drawMarks);
            if (drawMarks)
            {
                _mark.sprite = _style.Marks[marks - 1];
            }
            return drawMarks;
        }

        public void Hide()
        {
            _root.gameObject.SetActive(false);
        }

        /// <summary>The mark at MarkRect around MarkPivot, with the skull or the style's own eyes on it.</summary>
        private void LayOutMarks()
        {
            // Before SetStyle, or for a style without marks, nothing is placed, and Show keeps
            // those marks hidden anyway.
            if (_style == null || _style.Marks == null)
            {
                return;
            }
            Place(_mark.rectTransform, _style.MarkRect, _style.MarkPivot);
            Place(_eyes.rectTransform, _style.MarkRect, _style.MarkPivot);
            _eyes.sprite = _style.MarkEyes;
            _eyes.gameObject.SetActive(_style.MarkEyes != null);

            // The skull is drawn only when the style has no eyes of its own and SetSkull gave a
            // bone sprite. The holes also need their own sprite.
            bool skull = _style.MarkEyes == null && _bone != null;
            // For example, a SkullHeight of 10 with an aspect of 0.8 gives an 8 by 10 skull.
            var size = new Vector2(_style.SkullHeight * _aspect, _style.SkullHeight);
            foreach (Image part in new[] { _skullBone, _skullHoles })
            {
                RectTransform rect = part.rectTransform;
                rect.anchoredPosition = _style.SkullCentre;
                rect.sizeDelta = size;
                // Bone and holes share centre, size and angle, so the holes lie exactly over the
                // bone. Both turn about the default centre pivot.
                rect.localEulerAngles = new Vector3(0f, 0f, _style.SkullAngle);
            }
            _skullBone.sprite = _bone;
            _skullBone.color = _style.SkullBoneColor;
            _skullBone.gameObject.SetActive(skull);
            _skullHoles.sprite = _holes;
            _skullHoles.color = _style.SkullHoleColor;
            _skullHoles.gameObject.SetActive(skull && _holes != null);
        }

        private static void Place(RectTransform rect, Rect at, Vector2 pivot)
        {
            // The pivot is set to where the point falls inside the rect, so anchoring at that
            // point keeps the rect where it should be. A rect of (10, 0, 20, 10) with point (15,
            // 5) gives pivot (0.25, 0.5), and the left edge lands at 15 - 0.25 * 20 = 10.
            rect.pivot = new Vector2((pivot.x - at.x) / at.width, (pivot.y - at.y) / at.height);
            rect.anchoredPosition = pivot;
            rect.sizeDelta = at.size;
        }

        private static Image AddImage(string name, RectTransform parent, bool stretch)
        {
            Image image = AddChild(name, parent, stretch, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            // The image is not a raycast target, so UI clicks pass through the bar.
            image.raycastTarget = false;
            return image;
        }

        /// <summary>A child under the parent: stretched over it, or placed from its bottom-left corner.</summary>
        private static RectTransform AddChild(string name, RectTransform parent, bool stretch, params System.Type[] components)
        {
            var rect = (RectTransform)new GameObject(name, components).transform;
            rect.SetParent(parent, false);
            rect.anchorMin = Vector2.zero;
            // Stretched children fill the parent, because a sizeDelta of zero adds nothing to it.
            // The others have both anchors at the parent's bottom-left corner, so anchoredPosition
            // counts from that corner and sizeDelta is their whole size.
            rect.anchorMax = stretch ? Vector2.one : Vector2.zero;
            if (stretch)
            {
                rect.sizeDelta = Vector2.zero;
            }
            return rect;
        }
    }
}
