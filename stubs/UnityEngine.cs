// Stand-in for the Unity engine (namespace UnityEngine): not Unity, only the members that the game's
// scripts, the player and the example call, so that they build and run on the frame loop in Engine.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

// A namespace exists in another assembly only through a type in it.
namespace UnityEngine.SceneManagement { internal class Namespace { } }

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    // Holds Euler angles: rotations here are only set and read, never composed.
    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion identity => new Quaternion();

        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion { eulerAngles = new Vector3(x % 360f, y % 360f, z % 360f) };
    }

    public class Object
    {
        public string name;

        // As in Unity, an object that was destroyed counts as false.
        public static implicit operator bool(Object obj) => obj != null && !(obj is GameObject g && g.removed);

        public static GameObject Instantiate(GameObject original) => original.Copy(null);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Instantiate(original);
            copy.transform.position = position;
            copy.transform.localRotation = rotation;
            return copy;
        }

        // As in Unity, the object goes at the end of the frame.
        public static void Destroy(GameObject obj) => obj.dying = true;

        public static void DestroyObject(GameObject obj) => Destroy(obj);
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool dying;
        internal bool removed;

        public string tag = "Untagged";
        public bool prefab; // set by the host: a template for Instantiate, kept out of the scene
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        internal GameObject root => transform.parent == null ? this : transform.parent.gameObject.root;
        internal bool inScene => !removed && !root.prefab;
        internal bool gone => dying || removed || (transform.parent != null && transform.parent.gameObject.gone);

        public static GameObject Find(string name) => all.FirstOrDefault(g => g.inScene && g.name == name);

        public static GameObject[] FindGameObjectsWithTag(string tag) => all.Where(g => g.inScene && g.tag == tag).ToArray();

        public bool CompareTag(string tag) => this.tag == tag;

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : class =>
            GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal GameObject Copy(Transform parent)
        {
            GameObject copy = new GameObject(name) { tag = tag };
            copy.transform.SetParent(parent);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Where(c => !(c is Transform)))
            {
                Component clone = component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Copy(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        internal Component Clone() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(string methodName) => Engine.StartCoroutine(this, methodName);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parent_transform;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        // World position: the parent's position plus the local one.
        public Vector3 position
        {
            get => parent_transform == null ? localPosition : parent_transform.position + localPosition;
            set => localPosition = parent_transform == null ? value : value - parent_transform.position;
        }

        // Keeps the world position, as Unity does.
        public Transform parent
        {
            get => parent_transform;
            set { Vector3 world = position; SetParent(value); position = world; }
        }

        internal void SetParent(Transform value)
        {
            parent_transform?.children.Remove(this);
            parent_transform = value;
            value?.children.Add(this);
        }

        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

        public void Rotate(float x, float y, float z)
        {
            Vector3 e = localRotation.eulerAngles;
            localRotation = Quaternion.Euler(e.x + x, e.y + y, e.z + z);
        }
    }

    // A sphere of this radius (world units) around its object; every collider is a trigger.
    public class Collider : Component
    {
        public float radius = 0.5f;
    }

    public class Material : Object { }

    public class MeshRenderer : Component
    {
        private Material shared_material;
        private Material instance;

        // As in Unity: reading gives this renderer's own copy of the material it was given.
        public Material material
        {
            get => instance ??= new Material { name = shared_material.name + " (Instance)" };
            set { shared_material = value; instance = null; }
        }
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class AudioClip : Object { }

    // The sound device: it writes one line naming the clip.
    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip) => Console.WriteLine("sound: " + clip.name);
    }

    // An orthographic camera on a screen of pixelWidth x pixelHeight.
    public class Camera : Component
    {
        public float orthographicSize = 6f;
        public float pixelWidth = 1920f;
        public float pixelHeight = 1080f;

        public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault();

        private float half_width => orthographicSize * pixelWidth / pixelHeight;

        public Vector3 ScreenToWorldPoint(Vector3 p) => transform.position + new Vector3(
            (p.x / pixelWidth * 2 - 1) * half_width, (p.y / pixelHeight * 2 - 1) * orthographicSize, p.z);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 d = p - transform.position;
            return new Vector3((d.x / half_width + 1) / 2 * pixelWidth, (d.y / orthographicSize + 1) / 2 * pixelHeight, d.z);
        }
    }

    public static class Input
    {
        internal static bool button_down;

        public static Vector3 mousePosition { get; private set; }

        // The host moves the mouse there and presses the button for the next frame.
        public static void Click(Vector3 screen_position)
        {
            mousePosition = screen_position;
            button_down = true;
        }

        public static bool GetMouseButtonDown(int button) => button == 0 && button_down;
    }

    public static class Resources
    {
        // The sprite of a file of that name in the game's Resources folder, null when there is none.
        public static T Load<T>(string path) where T : Object =>
            File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png")) ? new Sprite { name = path } as T : null;
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static void InitState(int seed) => generator = new System.Random(seed);

        public static int Range(int min, int max) => min >= max ? min : generator.Next(min, max);
    }

    public static class Time
    {
        public static float deltaTime;
        public static float timeScale = 1f;
        public static float time;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public float fillAmount = 1f;
    }
}
