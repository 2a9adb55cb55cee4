/*
 * Stand-in for the Unity engine: a plain replacement with the members the mod and the host call.
 * Objects live in one scene list that FindObjectsOfType searches, and a destroyed object compares
 * equal to null as in Unity. Vector and quaternion math is real, with Unity's conventions (left
 * handed, y up, z forward, Euler angles applied z, then x, then y). Clocks, keys, axes and the
 * screen size are set by the host, and GUI keeps a list of what each call drew.
 */
using Il2CppInterop.Runtime.InteropTypes;

#pragma warning disable CS0660, CS0661 // == compares like Unity's, Equals stays the reference's
namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        internal bool destroyed;

        public string name { get; set; }

        /// <summary>
        /// Only components are searched here, so asking for GameObject gives an empty array, unlike
        /// Unity, which finds game objects too.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
            => GameObject.all.SelectMany(o => o.components).OfType<T>().ToArray();

        /// <summary>Takes a game object and all below it out of the scene.</summary>
        public static void Destroy(Object obj)
        {
            // Anything but a GameObject is ignored here, and the removal is immediate. Unity also
            // destroys components and assets, and delays destruction until after the current
            // Update.
            if (obj is not GameObject gameObject) return;
            foreach (var transform in gameObject.GetComponentsInChildren<Transform>())
            {
                GameObject.all.Remove(transform.gameObject);
                transform.gameObject.destroyed = true;
                transform.gameObject.components.ForEach(c => c.destroyed = true);
            }
        }

        private static bool Alive(Object obj) => obj is not null && !obj.destroyed;

        public static bool operator ==(Object a, Object b)
            => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;

        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            // The name is copied once, so renaming the game object later leaves the component's
            // name as it was. In Unity, a component's name is always its game object's name.
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            return component;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
            => transform.Walk().SelectMany(t => t.gameObject.components).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class MonoBehaviour : Component { }

    /// <summary>Positions and rotations are world values; the parent only builds the hierarchy.</summary>
    public sealed class Transform : Component
    {
        private Transform _parent;
        private readonly List<Transform> _children = new();

        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?._children.Remove(this);
                _parent = value;
                value?._children.Add(this);
            }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        internal IEnumerable<Transform> Walk() => _children.SelectMany(c => c.Walk()).Prepend(this);
    }

    public sealed class Camera : MonoBehaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public bool orthographic;

        /// <summary>Pixels from the bottom left, and the depth in front of the camera in z.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // The orthographic flag is ignored here, so every camera projects in perspective,
            // unlike Unity.
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float focal = Screen.height * 0.5f / MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(Screen.width * 0.5f + local.x / local.z * focal,
                Screen.height * 0.5f + local.y / local.z * focal, local.z);
        }
    }

    public class Renderer : Component
    {
        public bool forceRenderingOff;
        public Bounds bounds;
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = [];
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 max => center + size * 0.5f;
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public override string ToString() => $"({x:0.00}, {y:0.00})";
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        public static Vector3 up => new(0f, 1f, 0f);
        public static Vector3 forward => new(0f, 0f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        /// <summary>
        /// A zero vector gives NaN components here, while Unity returns the zero vector for one too
        /// short to normalize.
        /// </summary>
        public Vector3 normalized => this * (1f / magnitude);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

        public static Vector3 Cross(Vector3 a, Vector3 b)
            => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new(0f, 0f, 0f, 1f);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * Mathf.Deg2Rad * 0.5f;
            Vector3 v = axis.normalized * MathF.Sin(half);
            return new Quaternion(v.x, v.y, v.z, MathF.Cos(half));
        }

        /// <summary>Rotates z degrees about z, then x about x, then y about y.</summary>
        public static Quaternion Euler(float x, float y, float z)
            => AngleAxis(y, Vector3.up) * AngleAxis(x, new Vector3(1f, 0f, 0f)) * AngleAxis(z, Vector3.forward);

        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

        /// <summary>The rotation whose forward is forward and whose up leans toward up.</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            Vector3 f = forward.normalized;
            Vector3 r = Vector3.Cross(up, f).normalized;
            Vector3 u = Vector3.Cross(f, r);
            var matrix = new System.Numerics.Matrix4x4(r.x, r.y, r.z, 0f, u.x, u.y, u.z, 0f,
                f.x, f.y, f.z, 0f, 0f, 0f, 0f, 1f);
            var q = System.Numerics.Quaternion.CreateFromRotationMatrix(matrix);
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            var q = System.Numerics.Quaternion.Slerp(new(a.x, a.y, a.z, a.w), new(b.x, b.y, b.z, b.w),
                Mathf.Clamp01(t));
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(axis, v) * 2f;
            return v + t * q.w + Vector3.Cross(axis, t);
        }

        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00}, {w:0.00})";
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;

        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static float Exp(float power) => MathF.Exp(power);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new(1f, 1f, 1f);
        public static Color black => new(0f, 0f, 0f);
        public override string ToString() => $"RGBA({r:0.00}, {g:0.00}, {b:0.00}, {a:0.00})";
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMax => x + width;
        public float yMax => y + height;
        public override string ToString() => $"(x:{x:0.0}, y:{y:0.0}, width:{width:0.0}, height:{height:0.0})";
    }

    public sealed class RectOffset { }

    /// <summary>Frame clocks, advanced by the host.</summary>
    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float unscaledTime;
        public static float unscaledDeltaTime;
        public static float timeScale = 1f;
        public static int frameCount;
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public static class Input
    {
        /// <summary>Keys pressed this frame, set by the host.</summary>
        public static readonly HashSet<KeyCode> KeysDown = new();
        /// <summary>Axis values by name, set by the host; an axis not set up throws, as in Unity.</summary>
        public static readonly Dictionary<string, float> Axes = new();

        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);

        public static float GetAxisRaw(string axisName) => Axes.TryGetValue(axisName, out var value)
            ? value : throw new ArgumentException($"Input Axis {axisName} is not setup.");
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public readonly record struct GUIDrawn(string Kind, Rect Rect, Color Color, string Text);

    public static class GUI
    {
        private static readonly Stack<Rect> Groups = new();

        public static Color color = Color.white;
        public static Color contentColor = Color.white;
        public static GUISkin skin = new();
        /// <summary>What the calls drew, in screen pixels and clipped to their group.</summary>
        public static readonly List<GUIDrawn> Drawn = new();

        public static void DrawTexture(Rect position, Texture image) => Draw("texture", position, color, image.name);
        public static void Label(Rect position, string text, GUIStyle style) => Draw("label", position, contentColor, text);
        public static void BeginGroup(Rect position) => Groups.Push(Clip(position));
        public static void EndGroup() => Groups.Pop();

        private static void Draw(string kind, Rect position, Color colour, string text)
        {
            Rect rect = Clip(position);
            if (rect.width > 0f && rect.height > 0f)
                Drawn.Add(new GUIDrawn(kind, rect, colour, text));
        }

        private static Rect Clip(Rect rect)
        {
            if (Groups.Count == 0) return rect;
            Rect group = Groups.Peek();
            float x = Math.Max(group.x, group.x + rect.x);
            float y = Math.Max(group.y, group.y + rect.y);
            return new Rect(x, y, Math.Max(0f, Math.Min(group.xMax, group.x + rect.xMax) - x),
                Math.Max(0f, Math.Min(group.yMax, group.y + rect.yMax) - y));
        }
    }

    public enum TextAnchor { MiddleCenter }

    public enum FontStyle { Normal, Bold }

    public sealed class GUIStyle
    {
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public RectOffset padding = new();
        public int fontSize;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontStyle = other.fontStyle;
            padding = other.padding;
            fontSize = other.fontSize;
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label = new();
    }

    public enum EventType { Repaint, Layout }

    /// <summary>The event OnGUI is called for, set by the host.</summary>
    public sealed class Event
    {
        public static Event current = new();
        public EventType type;
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public static Texture2D whiteTexture { get; } = new(4, 4) { name = "white" };
    }

    public static class ImageConversion
    {
        private static readonly byte[] Signature = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];

        /// <summary>Takes the size from a PNG's header; false for anything else.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // Unity also accepts JPG and decodes the pixels; here JPG data gives false and no
            // pixels are kept.
            if (data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(Signature)) return false;
            tex.width = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            tex.height = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private init; }
        public Rect textureRect { get; private init; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new() { texture = texture, textureRect = rect, name = texture.name };
    }
}

namespace UnityEngine.UI
{
    public sealed class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; init; }
    }

    public static class SceneManager
    {
        /// <summary>
        /// Any name gives a scene of that name here, even one that is not loaded, while Unity
        /// returns an invalid scene for it.
        /// </summary>
        public static Scene GetSceneByName(string name) => new() { name = name };
    }
}
