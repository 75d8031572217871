// Stand-in for the Unity engine (UnityEngine): objects, game objects and components, transforms,
// time, a perspective camera, box colliders for raycasts, textures and sprites. It renders
// nothing: StandIn.Step runs one frame and StandIn.Shown says what the canvases would draw.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum SpriteMeshType { FullRect, Tight }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { m_Type0 = type; }
        public Type m_Type0;
    }

    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private static int _lastId;
        private readonly int _id = --_lastId;
        internal bool destroyed;

        public Object() { Live.Add(this); }

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _id;

        // Takes effect at the end of the frame, as in Unity.
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                StandIn.Pending.Add(obj);
            }
        }

        // There is one scene and it is never unloaded.
        public static void DontDestroyOnLoad(Object target) { }

        // A destroyed object compares equal to null.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.destroyed, yNull = ReferenceEquals(y, null) || y.destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => _id;
        /// <summary>
        /// This returns only the name, while Unity's Object.ToString also adds the type in
        /// brackets.
        /// </summary>
        public override string ToString() => name;

        internal virtual void DestroyNow()
        {
            destroyed = true;
            Live.Remove(this);
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _active = true;
        public int layer;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool ui = components.Any(t => t == typeof(RectTransform)
                || t.GetCustomAttributes<RequireComponent>(true).Any(r => r.m_Type0 == typeof(RectTransform)));
            // RequireComponent is read only here and only for RectTransform, so other required
            // types are never added. Unity adds every required component, in AddComponent too.
            transform = (Transform)AddComponent(ui ? typeof(RectTransform) : typeof(Transform));
            foreach (Type type in components.Where(t => t != typeof(RectTransform)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// This only flips the flag, unlike Unity, which sends OnEnable or OnDisable, and Awake on
        /// first activation, to the object's behaviours.
        /// </summary>
        public void SetActive(bool value) { _active = value; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour && activeInHierarchy)
            {
                // Only Awake is sent: there is no OnEnable, and Step never sends Start, unlike
                // Unity. A behaviour added while its object is inactive never gets Awake here.
                StandIn.Send(component, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        internal void Remove(Component component) { _components.Remove(component); }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            base.DestroyNow();
            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component component in _components.ToList())
            {
                component.DestroyNow();
            }
            transform.SetParent(null, false);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            // Destroying a Transform takes its game object with it here, whereas Unity refuses to
            // destroy a Transform and logs an error.
            if (this is Transform && !gameObject.destroyed)
            {
                gameObject.DestroyNow();
                return;
            }
            if (this is MonoBehaviour)
            {
                StandIn.Send(this, "OnDestroy");
            }
            gameObject.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        // World position; a child does not follow its parent in 3D.
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { get; set; }

        // Turned by yaw (y) then pitch (x), as Unity's Euler angles are.
        public Vector3 forward
        {
            get
            {
                float pitch = localEulerAngles.x * Mathf.Deg2Rad, yaw = localEulerAngles.y * Mathf.Deg2Rad;
                return new Vector3((float)(Math.Sin(yaw) * Math.Cos(pitch)), (float)-Math.Sin(pitch), (float)(Math.Cos(yaw) * Math.Cos(pitch)));
            }
        }
        public Vector3 right
        {
            get
            {
                // Roll (z) is ignored here, whereas in Unity it turns right and up about forward.
                float yaw = localEulerAngles.y * Mathf.Deg2Rad;
                return new Vector3((float)Math.Cos(yaw), 0f, (float)-Math.Sin(yaw));
            }
        }
        public Vector3 up => Vector3.Cross(forward, right);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // worldPositionStays is ignored here, whereas Unity adjusts the local position,
            // rotation and scale when it is true.
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public void SetSiblingIndex(int index)
        {
            parent.children.Remove(this);
            // An index past the last place throws here, and so does a root transform, which has no
            // parent list. Unity clamps the index and orders root transforms within the scene.
            parent.children.Insert(index, this);
        }
    }

    /// <summary>A UI transform: a rectangle placed by anchors and pivot inside its parent's.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        private bool IsRoot => !(parent is RectTransform) || GetComponent<Canvas>() != null;

        public Rect rect
        {
            get
            {
                Vector2 size = IsRoot ? GetComponent<Canvas>().Size() : AnchorBox().size + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        // The anchors' rectangle in the parent's rect.
        private Rect AnchorBox()
        {
            Rect p = ((RectTransform)parent).rect;
            return new Rect(p.x + p.width * anchorMin.x, p.y + p.height * anchorMin.y,
                p.width * (anchorMax.x - anchorMin.x), p.height * (anchorMax.y - anchorMin.y));
        }

        /// <summary>A point of this rect in canvas units from the canvas' bottom-left corner.</summary>
        internal Vector2 ToCanvas(Vector2 local)
        {
            if (IsRoot)
            {
                return local - rect.position;
            }
            Rect box = AnchorBox();
            double turn = localEulerAngles.z * Mathf.Deg2Rad;
            float sx = local.x * localScale.x, sy = local.y * localScale.y;
            var turned = new Vector2((float)(sx * Math.Cos(turn) - sy * Math.Sin(turn)), (float)(sx * Math.Sin(turn) + sy * Math.Cos(turn)));
            return ((RectTransform)parent).ToCanvas(box.position + Vector2.Scale(box.size, pivot) + anchoredPosition + turned);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, writable fields here, whereas Unity's Screen.width and height are
        /// read-only properties giving the window's size.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>A perspective projection: x and y across the view from 0 to 1, z the depth along the view.</summary>
        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 d = world - transform.position;
            float depth = Vector3.Dot(d, transform.forward);
            float halfHeight = depth * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float halfWidth = halfHeight * Screen.width / Screen.height;
            return new Vector3(0.5f + Vector3.Dot(d, transform.right) / halfWidth / 2f,
                0.5f + Vector3.Dot(d, transform.up) / halfHeight / 2f, depth);
        }
    }

    public class Renderer : Component { }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    /// <summary>An axis-aligned box of the given size around the transform's position.</summary>
    public sealed class BoxCollider : Collider
    {
        /// <summary>
        /// Rotation, scale and a centre offset are not applied here, unlike Unity's BoxCollider.
        /// </summary>
        public Vector3 size = Vector3.one;

        internal bool Hit(Vector3 origin, Vector3 direction, float maxDistance)
        {
            float near = 0f, far = maxDistance;
            Vector3 c = transform.position;
            float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
            float[] lo = { c.x - size.x / 2f, c.y - size.y / 2f, c.z - size.z / 2f };
            float[] hi = { c.x + size.x / 2f, c.y + size.y / 2f, c.z + size.z / 2f };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                // t counts lengths of direction, so maxDistance matches Unity, which normalises
                // the direction, only when the direction is a unit vector.
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            // near starts at 0, so a ray that starts inside a box hits it here, whereas Unity's
            // raycast does not detect colliders that contain its origin.
            return near <= far;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            return Object.Live.OfType<BoxCollider>().Any(box => box.enabled && box.gameObject.activeInHierarchy
                && (layerMask & (1 << box.gameObject.layer)) != 0
                && !(box.isTrigger && query == QueryTriggerInteraction.Ignore)
                && box.Hit(origin, direction, maxDistance));
        }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }

        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public static class ImageConversion
    {
        /// <summary>Decodes PNG or JPG bytes into the texture; false when they are not an image.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            try
            {
                ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                // Only the size is kept: the pixels are dropped and markNonReadable is ignored,
                // unlike Unity, which loads the pixels into the texture.
                tex.width = image.Width;
                tex.height = image.Height;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f,
            uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
        {
            // The texture, pivot and pixels per unit are not kept here, whereas Unity's sprite
            // keeps all three.
            return new Sprite { rect = rect };
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    /// <summary>The stand-in's own controls: the host runs frames with them and reads the screen.</summary>
    public static class StandIn
    {
        internal static readonly List<Object> Pending = new List<Object>();

        /// <summary>One frame: the clock moves, live behaviours get Update then LateUpdate, then destroys take effect.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
            List<MonoBehaviour> live = Object.Live.OfType<MonoBehaviour>().ToList();
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour behaviour in live.Where(b => !b.destroyed && b.isActiveAndEnabled))
                {
                    Send(behaviour, message);
                }
            }
            // An OnDestroy may destroy more; that goes too.
            while (Pending.Count > 0)
            {
                Object next = Pending[0];
                Pending.RemoveAt(0);
                next.DestroyNow();
            }
        }

        /// <summary>Destroys every object at once, for a new run in the same process.</summary>
        public static void Reset()
        {
            foreach (Object live in Object.Live.ToList())
            {
                live.DestroyNow();
            }
            Pending.Clear();
        }

        /// <summary>Each picture and text that an enabled canvas shows, in drawing order.</summary>
        public static List<Drawn> Shown()
        {
            var shown = new List<Drawn>();
            foreach (Canvas canvas in Object.Live.OfType<Canvas>().Where(c => c.isActiveAndEnabled))
            {
                Walk(canvas.transform, 1f, 1f, 0f, shown);
            }
            return shown;
        }

        private static void Walk(Transform t, float alpha, float scale, float angle, List<Drawn> shown)
        {
            if (!t.gameObject.activeSelf)
            {
                return;
            }
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            alpha *= group != null && group.enabled ? group.alpha : 1f;
            scale *= t.localScale.x;
            angle += t.localEulerAngles.z;
            if (t is RectTransform rt)
            {
                var drawn = new Drawn { Name = t.name, Centre = rt.ToCanvas(rt.rect.center), Size = rt.rect.size * scale, Angle = angle, Alpha = alpha };
                UI.Image image = t.GetComponent<UI.Image>();
                TMPro.TextMeshProUGUI text = t.GetComponent<TMPro.TextMeshProUGUI>();
                if (image != null && image.enabled)
                {
                    drawn.Picture = image.sprite?.name;
                    drawn.Fill = image.type == UI.Image.Type.Filled ? image.fillAmount : 1f;
                    drawn.Colour = image.color;
                    shown.Add(drawn);
                }
                else if (text != null && text.enabled)
                {
                    drawn.Text = text.text;
                    drawn.Font = text.font?.name;
                    drawn.Colour = text.color;
                    shown.Add(drawn);
                }
            }
            foreach (Transform child in t.children.ToList())
            {
                Walk(child, alpha, scale, angle, shown);
            }
        }

        internal static void Send(Object target, string message)
        {
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(target, null);
        }
    }

    /// <summary>One picture or text on screen, in canvas units from the bottom-left corner.</summary>
    public sealed class Drawn
    {
        public string Name, Picture, Text, Font;
        public Vector2 Centre, Size;
        public float Fill = 1f, Alpha, Angle;
        public Color Colour;

        public override string ToString() =>
            $"{Name,-12} {(Text != null ? $"\"{Text}\" font {Font}" : $"{Picture} fill {Fill:F3}")} at {Centre} size {Size} {Colour} alpha {Alpha:F2}"
            + (Angle != 0f ? $" turned {Angle:F1}" : "");
    }
}
