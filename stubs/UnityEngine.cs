// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement): only the members that
// src/ calls. Engine is the host's side: it steps frames and builds scenes. AudioSource prints.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Only null is false here. Unity also treats a destroyed object as false.
        /// </summary>
        public static implicit operator bool(Object o) => o != null;

        public static T FindObjectOfType<T>() => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// Results come in object creation order, then component order, and Setup's cell indices
        /// depend on that. Unity does not promise any order.
        /// </summary>
        public static T[] FindObjectsOfType<T>() => Engine.objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            // A RectTransform takes the plain Transform's place.
            if (component is Transform t)
            {
                components.Remove(transform);
                transform = t;
            }
            components.Add(component);
            Engine.Added(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (value == activeSelf) return;
            activeSelf = value;
            // Only this object's own components are told here. In Unity, children under an
            // inactive parent also become inactive in the hierarchy.
            foreach (Component c in components) Engine.Call(c, value ? "OnEnable" : "OnDisable");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine) => Engine.Run(this, routine);
    }

    public class Transform : Component
    {
        public Transform parent;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            // Parent rotation and scale are ignored here, while Unity's world position applies
            // them.
            get => parent ? parent.position + localPosition : localPosition;
            set => localPosition = parent ? value - parent.position : value;
        }
    }

    public class RectTransform : Transform { }

    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The listed types are ignored here. Unity adds the required components when the script is
        /// added.
        /// </summary>
        public RequireComponent(params Type[] types) { }
    }

    public static class Engine
    {
        // Builds scene i's objects, as its scene file would.
        public static Action<int> buildScene;
        public static int scene = -1;
        public static event Action OnFrame;
        internal static List<GameObject> objects = new List<GameObject>();
        static List<Component> toAwake, toStart = new List<Component>();
        static List<Routine> routines = new List<Routine>();
        static AsyncOperation loading;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float wakeAt;
        }

        public static void Step(float seconds)
        {
            Time.time += seconds;
            Time.frameCount++;
            Component[] starting = toStart.ToArray();
            toStart.Clear();
            foreach (Component c in starting) Call(c, "Start");
            foreach (Routine r in routines.ToArray())
            {
                if (!r.owner.gameObject.activeSelf) routines.Remove(r);
                else if (Time.time > r.wakeAt) Advance(r);
            }
            if (OnFrame != null) OnFrame();
            if (loading == null) return;
            // Loading takes a frame; a held activation waits at 0.9.
            loading.progress = 0.9f;
            if (!loading.allowSceneActivation) return;
            AsyncOperation done = loading;
            loading = null;
            Switch(done.scene);
        }

        static void Switch(int index)
        {
            foreach (GameObject o in objects.ToArray()) o.SetActive(false);
            objects.Clear();
            routines.Clear();
            toStart.Clear();
            scene = index;
            toAwake = new List<Component>();
            buildScene(index);
            List<Component> built = toAwake;
            toAwake = null;
            foreach (Component c in built) Wake(c);
        }

        internal static AsyncOperation Load(int index) => loading = new AsyncOperation { scene = index };

        internal static void Added(Component c)
        {
            if (toAwake != null) toAwake.Add(c); else Wake(c);
        }

        static void Wake(Component c)
        {
            Call(c, "Awake");
            Call(c, "OnEnable");
            toStart.Add(c);
        }

        internal static void Run(MonoBehaviour owner, IEnumerator body) => Advance(new Routine { owner = owner, body = body });

        static void Advance(Routine r)
        {
            if (!r.body.MoveNext())
            {
                routines.Remove(r);
                return;
            }
            if (!routines.Contains(r)) routines.Add(r);
            r.wakeAt = Time.time + (r.body.Current is WaitForSeconds w ? w.seconds : 0f);
        }

        internal static void Call(Component c, string method)
        {
            MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (m != null) m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class AsyncOperation
    {
        internal int scene;
        public float progress;
        public bool allowSceneActivation = true;
    }

    public static class PlayerPrefs
    {
        public static string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "flowline-playerprefs");

        static Dictionary<string, string> Read() => File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue) => Read().TryGetValue(key, out string value) ? int.Parse(value) : defaultValue;

        public static void SetInt(string key, int value)
        {
            Dictionary<string, string> prefs = Read();
            prefs[key] = value.ToString();
            File.WriteAllLines(path, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Input
    {
        public static bool multiTouchEnabled = true;
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float InverseLerp(float a, float b, float value) => a == b ? 0f : Clamp((value - a) / (b - a), 0f, 1f);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) => (this.x, this.y) = (x, y);

        public static Vector2 zero => new Vector2();

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static Vector3 zero => new Vector3();
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 back => new Vector3(0f, 0f, -1f);
        public Vector3 normalized => this * (Distance(this, zero) > 1e-5f ? 1f / Distance(this, zero) : 0f);

        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a * (1f - t) + b * t;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);

        public static Color Lerp(Color a, Color b, float t) => new Color(a.r * (1f - t) + b.r * t, a.g * (1f - t) + b.g * t, a.b * (1f - t) + b.b * t, a.a * (1f - t) + b.a * t);
    }

    // Two colour keys, at times 0 and 1.
    public class Gradient
    {
        public Color start, end;

        public Color Evaluate(float time) => Color.Lerp(start, end, Mathf.Clamp(time, 0f, 1f));
    }

    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }

    public class Texture2D : Object
    {
        Color[,] pixels;

        public Texture2D(int width, int height) => pixels = new Color[width, height];

        public void SetPixel(int x, int y, Color color) => pixels[x, y] = color;
        /// <summary>
        /// Coordinates outside the texture throw here. Unity clamps or repeats them according to
        /// the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[x, y];
    }

    public class Sprite : Object
    {
        public Texture2D texture;

        /// <summary>
        /// The rect and pivot are ignored here. Unity uses them to cut out and anchor the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    // Screen units are world units.
    public class Camera : Component
    {
        public static Camera main => Object.FindObjectOfType<Camera>();

        /// <summary>
        /// Unity projects through the camera. Here x and y pass through unchanged, and z is added
        /// to the camera's z.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => new Vector3(position.x, position.y, transform.position.z + position.z);
    }

    public class Collider2D : Component
    {
        public bool enabled = true;
    }

    public class PolygonCollider2D : Collider2D { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform => collider.transform;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider;
    }

    public static class Physics2D
    {
        // A collider is its transform's unit square, scaled.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            // The direction is not used here: the origin is tested as a point against axis-aligned
            // boxes, edges included, and the first collider in creation order wins. Unity's
            // polygon collider follows its polygon's shape.
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                Vector3 p = c.transform.position, s = c.transform.localScale;
                if (c.enabled && Mathf.Abs(origin.x - p.x) <= s.x / 2 && Mathf.Abs(origin.y - p.y) <= s.y / 2) return new RaycastHit2D { collider = c };
            }
            return new RaycastHit2D();
        }
    }

    public class LineRenderer : Component
    {
        public Color startColor, endColor;
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public class Canvas : Component
    {
        public float scaleFactor = 1f;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        float end;

        public bool isPlaying => Time.time < end;

        public void Play()
        {
            // loop is ignored here: isPlaying turns false after one clip length even when loop is
            // set. Unity keeps a looping clip playing.
            end = Time.time + clip.length;
            Sound(clip, volume);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale) => Sound(clip, volume * volumeScale);

        public void Stop() => end = 0f;

        static void Sound(AudioClip clip, float volume) => Console.WriteLine($"  sound {clip.name} {volume:0.00}");
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.Load(sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Engine.Load(sceneBuildIndex);
    }
}
