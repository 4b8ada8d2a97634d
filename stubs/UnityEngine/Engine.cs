// A stand-in for the Unity engine: objects and components, time, screen, application, input,
// PlayerPrefs, JsonUtility, textures and audio, as far as the game calls them. There is no sound
// device and nothing is drawn: sources record what they are asked to play.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object { }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string name;
        public GameObject(string name) { this.name = name; }

        // Creates the component and calls its Awake, as Unity does.
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            Message(c, "Awake");
            return c;
        }

        public T[] GetComponents<T>() => components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();

        // Calls a parameterless Unity message (Awake, Update, OnGUI) where the component has one.
        internal static void Message(Component c, string name)
        {
            MethodInfo m = c.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        public static void SetResolution(int w, int h, bool fs) { width = w; height = h; fullScreen = fs; }
        internal static void Reset() { width = 1280; height = 720; fullScreen = false; }
    }

    public enum RuntimePlatform { LinuxPlayer, WebGLPlayer }

    public static class Application
    {
        public static bool runInBackground { get; set; }
        public static bool isMobilePlatform => false;
        public static string absoluteURL => "";
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        internal static bool quitting;
        public static void Quit() { quitting = true; }
    }

    public static class Input
    {
        public static bool touchSupported => false;
    }

    // Kept in a JSON file: PLAYERPREFS_PATH, else playerprefs.json in the working directory. It is
    // read at first use, and again after the player starts anew.
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> prefs;
        static string Path => Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") is string p && p != "" ? p : "playerprefs.json";

        static Dictionary<string, JsonElement> Prefs
        {
            get
            {
                if (prefs == null)
                    prefs = File.Exists(Path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(Path)) : new Dictionary<string, JsonElement>();
                return prefs;
            }
        }

        internal static void Reload() { prefs = null; }
        public static int GetInt(string key, int def = 0) => Prefs.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : def;
        public static string GetString(string key, string def = "") => Prefs.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : def;
        public static void SetInt(string key, int v) { Prefs[key] = JsonSerializer.SerializeToElement(v); }
        public static void SetString(string key, string v) { Prefs[key] = JsonSerializer.SerializeToElement(v); }
        public static void Save() { File.WriteAllText(Path, JsonSerializer.Serialize(Prefs)); }
    }

    // Public fields of [Serializable] classes, their nested classes, lists and arrays.
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object o) => JsonSerializer.Serialize(o, o.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }
        public void SetPixel(int x, int y, Color c) { pixels[y * width + x] = c; }
        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, pixels.Length); }
        public void Apply() { }
    }

    public class RenderTexture : Texture { }

    public class AudioClip : Object
    {
        float[] data;
        public string name { get; private set; }
        public int samples => data.Length;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            return new AudioClip { name = name, data = new float[lengthSamples * channels] };
        }
        public bool SetData(float[] d, int offset) { Array.Copy(d, 0, data, offset, Math.Min(d.Length, data.Length - offset)); return true; }
        public bool GetData(float[] d, int offset) { Array.Copy(data, offset, d, 0, Math.Min(d.Length, data.Length - offset)); return true; }
    }

    // No sound device here: a source records what it was asked to play.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, playOnAwake = true;
        public float volume = 1f;
        public bool isPlaying { get; private set; }
        public readonly List<AudioClip> oneShots = new List<AudioClip>();
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip c, float volumeScale) { oneShots.Add(c); }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public void Stop() { }
    }
}

namespace UnityEngine.SceneManagement
{
    // Named by a using directive in the game; nothing of it is called.
    public static class SceneManager { }
}

namespace UnityEngine.EventSystems
{
    // Named by a using directive in the game; nothing of it is called.
    public class EventSystem { }
}
