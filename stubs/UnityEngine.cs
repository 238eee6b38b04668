// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement), which
// can't be had here: a plain frame loop that runs the game's scripts as Unity runs them, with only
// the members they call. Engine is the host's side of it: it registers scenes and drives frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }
        internal virtual bool Alive => !destroyed;

        // A destroyed object compares equal to null and tests false, as in Unity.
        static bool IsNull(Object o) => o is null || !o.Alive;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Copies the object with its children and components; references inside the copy point into the copy.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, parent, map);
            foreach (Component c in map.Values.OfType<Component>())
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object mine))
                            f.SetValue(c, mine);
            foreach (MonoBehaviour m in map.Values.OfType<MonoBehaviour>())
                Engine.Send(m, "Awake");
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            copy.transform.SetParent(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components.Skip(1))
            {
                var mine = (Component)c.MemberwiseClone();
                mine.gameObject = copy;
                if (mine is MonoBehaviour m) m.started = false;
                copy.components.Add(mine);
                map[c] = mine;
            }
            foreach (Transform child in original.transform.children.ToList())
                Copy(child.gameObject, copy.transform, map);
            return copy;
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(GameObject obj) => Engine.doomed.Add(obj);

        public static void DontDestroyOnLoad(GameObject target) => target.kept = true;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            Add(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// This only sets a flag: an inactive object here still gets Start, Update and coroutine
        /// steps, unlike Unity, which stops calling Update on inactive objects.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        Component Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour m) Engine.Send(m, "Awake");
            return c;
        }

        internal void Kill()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToList()) child.gameObject.Kill();
            destroyed = true;
            foreach (MonoBehaviour m in components.OfType<MonoBehaviour>()) Engine.Send(m, "OnDestroy");
            transform.SetParent(null);
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool Alive => gameObject is not null && gameObject.Alive;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() =>
            gameObject.components.OfType<T>().Concat(transform.children.SelectMany(c => c.GetComponentsInChildren<T>())).ToArray();
    }

    /// <summary>Position is the parent's position plus localPosition; rotation and scale don't move children.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            get => parent is null ? localPosition : parent.position + localPosition;
            set => localPosition = parent is null ? value : value - parent.position;
        }

        public void SetParent(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>
        /// This returns nothing, unlike Unity, where StartCoroutine returns a Coroutine handle that
        /// can be passed to StopCoroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Begin(this, routine, false);
        public void Invoke(string methodName, float time) => Engine.Begin(this, Calls(methodName, time, 0), false);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.Begin(this, Calls(methodName, time, repeatRate), true);

        IEnumerator Calls(string methodName, float time, float repeatRate)
        {
            yield return new WaitForSeconds(time);
            while (true)
            {
                Engine.Send(this, methodName);
                if (repeatRate <= 0) yield break;
                yield return new WaitForSeconds(repeatRate);
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>The host's side: scenes by name, and the frames it drives.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string pendingScene;
        static int frame;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public bool repeating;
            public int frame;
            public float at;
        }

        /// <summary>Scenes that are not registered load empty.</summary>
        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Something is still to happen without the player: a load, a coroutine, an Invoke, a Start.</summary>
        public static bool Busy => pendingScene != null || doomed.Count > 0 || routines.Any(r => !r.repeating)
            || objects.Any(o => o.components.OfType<MonoBehaviour>().Any(m => !m.started));

        /// <summary>
        /// Each frame here runs Start for new scripts, then Update, then coroutine and Invoke
        /// steps, then destroys and scene loads. There is no FixedUpdate, LateUpdate or rendering,
        /// unlike Unity.
        /// </summary>
        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<MonoBehaviour> behaviours = objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour m in behaviours.Where(m => !m.started))
            {
                m.started = true;
                Send(m, "Start");
            }
            foreach (MonoBehaviour m in behaviours) Send(m, "Update");
            foreach (Routine r in routines.ToList())
                if (!r.owner) routines.Remove(r);
                else if (frame > r.frame && Time.time >= r.at) Next(r);

            foreach (GameObject o in doomed.ToList()) o.Kill();
            doomed.Clear();
            if (pendingScene != null)
            {
                foreach (GameObject o in objects.Where(o => o.transform.parent is null && !o.kept).ToList()) o.Kill();
                SceneManagement.SceneManager.active = pendingScene;
                pendingScene = null;
                if (scenes.TryGetValue(SceneManagement.SceneManager.active, out Action build)) build();
            }
        }

        /// <summary>Destroys everything, even what DontDestroyOnLoad kept, and sets the clock to 0: a new start, for tests.</summary>
        public static void Reset()
        {
            foreach (GameObject o in objects.ToList()) o.Kill();
            routines.Clear();
            doomed.Clear();
            pendingScene = null;
            Time.time = 0;
            AudioListener.volume = 1;
        }

        internal static void Begin(MonoBehaviour owner, IEnumerator steps, bool repeating)
        {
            var r = new Routine { owner = owner, steps = steps, repeating = repeating };
            routines.Add(r);
            Next(r);
        }

        static void Next(Routine r)
        {
            if (!Run(() => r.steps.MoveNext()))
            {
                routines.Remove(r);
                return;
            }
            r.frame = frame;
            r.at = r.steps.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        }

        /// <summary>Calls a script's method by name, as Unity calls Awake, Start, Update and Invoke's methods.</summary>
        internal static void Send(MonoBehaviour m, string method) => Run(() =>
        {
            m.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(m, null);
            return true;
        });

        // An exception in a script is logged and the frame goes on, as in Unity.
        static bool Run(Func<bool> step)
        {
            try { return step(); }
            catch (Exception e)
            {
                Debug.LogError(e is TargetInvocationException ? e.InnerException : e);
                return false;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    /// <summary>
    /// This holds Euler angles directly, unlike Unity's Quaternion, which stores x, y, z and w.
    /// </summary>
    public record struct Quaternion(Vector3 eulerAngles)
    {
        public static Quaternion Euler(float x, float y, float z) => new Quaternion(new Vector3(x, y, z));
        public static Quaternion Euler(Vector3 euler) => new Quaternion(euler);
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color white => new Color(1, 1, 1, 1);
        public static Color yellow => new Color(1, 0.92f, 0.016f, 1);
        public static Color red => new Color(1, 0, 0, 1);
    }

    /// <summary>Art is not drawn here: a sprite is its name.</summary>
    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public int sortingOrder;
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play only sets a flag that stays true and emits nothing, unlike Unity, where isPlaying
        /// turns false once the system stops.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public class AudioClip : Object { }

    /// <summary>A played clip is printed, unless the listener's volume is 0.</summary>
    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip)
        {
            if (AudioListener.volume > 0) Console.WriteLine("sound: " + clip.name);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("error: " + message);
    }

    public static class Application
    {
        public static void OpenURL(string url) => Console.WriteLine("open: " + url);
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    /// <summary>Reads the Resources folder beside the program; the path has no extension, as in Unity.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : TextAsset, new()
        {
            string file = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), path + ".*").FirstOrDefault();
            return file == null ? null : new T { name = path, text = File.ReadAllText(file) };
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>Sets the public fields of the object that the JSON names.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            // GetField with no flags finds only public fields, unlike Unity's JsonUtility, which
            // also fills private fields marked SerializeField.
            foreach (KeyValuePair<string, JsonNode> p in JsonNode.Parse(json).AsObject())
                if (objectToOverwrite.GetType().GetField(p.Key) is FieldInfo f)
                    f.SetValue(objectToOverwrite, p.Value.Deserialize(f.FieldType, options));
        }
    }

    /// <summary>Kept in a file beside the program, so values last between starts.</summary>
    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");

        static Dictionary<string, int> All() =>
            File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(file)) : new Dictionary<string, int>();

        /// <summary>
        /// Only ints are stored, unlike Unity's PlayerPrefs, which also keeps floats and strings;
        /// every call here reads the whole file again.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => All().TryGetValue(key, out int value) ? value : defaultValue;

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> all = All();
            all[key] = value;
            File.WriteAllText(file, JsonSerializer.Serialize(all));
        }

        public static void DeleteAll() => File.Delete(file);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class HideInInspector : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    /// <summary>A load happens at the end of the frame: what DontDestroyOnLoad did not keep is destroyed.</summary>
    public static class SceneManager
    {
        internal static string active;
        public static void LoadScene(string sceneName) => Engine.pendingScene = sceneName;
        /// <summary>
        /// The scene carries only its name, unlike Unity's Scene, which also has a path and a build
        /// index.
        /// </summary>
        public static Scene GetActiveScene() => new Scene { name = active };
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Text : Component
    {
        public string text;
        public Color color = Color.white;
    }

    public class Button : Component
    {
        /// <summary>
        /// There is no onClick event, unlike Unity's Button, so a press is made by calling the
        /// handler directly.
        /// </summary>
        public bool interactable = true;
    }
}
