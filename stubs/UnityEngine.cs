// Stand-in for the Unity engine: the members the plug-in calls, with real math, real pixels and a
// frame loop (Engine), but nothing rendered. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
    public enum HideFlags { HideAndDontSave = 61 }
    public enum RenderMode { ScreenSpaceOverlay, WorldSpace = 2 }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Clamp = 1 }
    public enum FilterMode { Bilinear = 1 }

    public class Object
    {
        private bool _destroyed;
        public string name;
        public HideFlags hideFlags;

        /// <summary>
        /// This does nothing here, while Unity keeps the object through scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>At once, not at the end of the frame.</summary>
        public static void Destroy(Object target)
        {
            if (target == null) return;
            target._destroyed = true;
            target.OnDestroyed();
        }

        internal virtual void OnDestroyed() { }

        public static T[] FindObjectsOfType<T>() =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).ToArray();

        /// <summary>As in Unity, a destroyed object equals null.</summary>
        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || (a is null && b._destroyed) || (b is null && a._destroyed);
        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform { get; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            All.Add(this);
            transform = (Transform)AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components.Except(new[] { typeof(RectTransform) })) AddComponent(type);
        }

        /// <summary>
        /// Only the flag changes here, while Unity also sends OnEnable or OnDisable to the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            // The name is copied once here, while in Unity a component's name is always its
            // GameObject's name.
            component.name = name;
            Components.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Inactive children are searched here too, while Unity by default returns only components
        /// on active objects.
        /// </summary>
        public T GetComponentInChildren<T>() =>
            GetComponent<T>() ?? transform.Children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

        public static GameObject Find(string name) => All.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        internal override void OnDestroyed()
        {
            foreach (var child in transform.Children.ToArray()) Destroy(child.gameObject);
            foreach (var component in Components.ToArray()) Destroy(component);
            transform.parent?.Children.Remove(transform);
            All.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal override void OnDestroyed() => gameObject.Components.Remove(this);
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// An exception from the called method escapes Frame here, while Unity logs it and goes on
        /// with the other behaviours.
        /// </summary>
        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            Call("OnDestroy");
        }
    }

    /// <summary>The engine's loop, which the host and the tests turn.</summary>
    public static class Engine
    {
        /// <summary>Update, then one OnGUI pass, on each live and active behaviour.</summary>
        public static void Frame()
        {
            Input.NextFrame();
            // Start and LateUpdate are never called here, while Unity runs Start before a
            // behaviour's first Update.
            foreach (var b in Live()) b.Call("Update");
            GUI.Lines.Clear();
            // This runs OnGUI once, while Unity calls it once per GUI event, several times a
            // frame.
            foreach (var b in Live()) b.Call("OnGUI");
            GUI.Click = null;
            GUI.Slide = null;
        }

        private static IEnumerable<MonoBehaviour> Live() =>
            Object.FindObjectsOfType<MonoBehaviour>().Where(b => b != null && b.gameObject.activeInHierarchy);

        public static void Reset()
        {
            foreach (var g in GameObject.All.ToArray()) Object.Destroy(g);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }

        /// <summary>Read and set on roots only here, whose local values are their world values.</summary>
        public Vector3 position { get => localPosition; set => localPosition = value; }
        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        public Vector3 forward => rotation * Vector3.forward;

        /// <summary>
        /// worldPositionStays is ignored and local values are kept, while Unity, when it is true,
        /// changes them to keep the world pose.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) => (this.position, this.rotation) = (position, rotation);

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = localRotation * Vector3.Scale(localScale, point) + localPosition;
            return parent == null ? p : parent.TransformPoint(p);
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            var v = localRotation * Vector3.Scale(localScale, vector);
            return parent == null ? v : parent.TransformVector(v);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta;
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public sealed class CanvasRenderer : Component { }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Any camera counts here, while Unity takes the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => GameObject.All.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector2[] uv;
        public int[] triangles;
        public bool isReadable = true;
    }

    public sealed class MeshFilter : Component { public Mesh sharedMesh; }
    public sealed class MeshCollider : Component { public Mesh sharedMesh; }

    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
    }

    /// <summary>Rows run from the bottom up, as in Unity.</summary>
    public sealed class Texture2D : Texture
    {
        private Color32[] _pixels;

        /// <summary>
        /// Format and mipChain are ignored; pixels are always stored as Color32.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) => SetSize(width, height);

        internal void SetSize(int width, int height) => (this.width, this.height, _pixels) = (width, height, new Color32[width * height]);

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();
        public void SetPixels32(Color32[] colors) => colors.CopyTo(_pixels, 0);
        /// <summary>
        /// This is empty here, while Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public static class ImageConversion
    {
        /// <summary>PNG or JPEG only; false, with the texture as it was, for anything else.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            if (data.Length < 2 || !(data[0] == 0x89 && data[1] == 'P' || data[0] == 0xFF && data[1] == 0xD8)) return false;
            ImageResult image;
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            var pixels = new Color32[image.Width * image.Height];
            for (var y = 0; y < image.Height; y++)
            for (var x = 0; x < image.Width; x++)
            {
                // The file's top row comes first; the texture's bottom row does.
                var i = ((image.Height - 1 - y) * image.Width + x) * 4;
                pixels[y * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
            }
            tex.SetSize(image.Width, image.Height);
            tex.SetPixels32(pixels);
            return true;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        /// <summary>Zero for a vector too short to have a direction, as in Unity.</summary>
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = 2f * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }

        /// <summary>Turns +z to forward and +y as near to up as it goes.</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            var f = forward.normalized;
            var r = Vector3.Cross(upwards, f).normalized;
            var u = Vector3.Cross(f, r);
            // The rotation matrix has the columns r, u, f; each part's size comes from the
            // diagonal, its sign from the opposite off-diagonal pair.
            return new Quaternion(
                MathF.CopySign(MathF.Sqrt(Math.Max(0f, 1 + r.x - u.y - f.z)) / 2, u.z - f.y),
                MathF.CopySign(MathF.Sqrt(Math.Max(0f, 1 - r.x + u.y - f.z)) / 2, f.x - r.z),
                MathF.CopySign(MathF.Sqrt(Math.Max(0f, 1 - r.x - u.y + f.z)) / 2, r.y - u.x),
                MathF.Sqrt(Math.Max(0f, 1 + r.x + u.y + f.z)) / 2);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 size => new Vector2(width, height);
        public bool Contains(Vector2 point) => point.x >= x && point.x < xMax && point.y >= y && point.y < yMax;
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2}, {3:F2})", x, y, width, height);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color clear => new Color(0, 0, 0, 0);
        public static Color white => new Color(1, 1, 1, 1);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed and settable here, while Unity reports the window's size and lets it
        /// only be read.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    /// <summary>The host sets the pointer (y up, in pixels) and the left button.</summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool leftButton;
        private static bool _was, _down;

        /// <summary>
        /// Only button 0 is tracked here, while Unity reads every mouse button.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && leftButton;
        public static bool GetMouseButtonDown(int button) => button == 0 && _down;

        internal static void NextFrame()
        {
            _down = leftButton && !_was;
            _was = leftButton;
        }
    }

    public static class Application
    {
        /// <summary>
        /// This is a folder under the current one, while Unity uses a per-platform user data
        /// folder.
        /// </summary>
        public static string persistentDataPath => System.IO.Path.GetFullPath("PersistentData");
    }
}

namespace UnityEngine.UI
{
    public sealed class GraphicRaycaster : Behaviour { }

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public sealed class Image : Graphic { }

    public sealed class RawImage : Graphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }
}
