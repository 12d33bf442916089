// Stand-in for the Unity engine's player services: Application, Debug (to the console), persistent
// data (a real folder, moved by the GAME_DATA_PATH environment variable), Resources (files
// shipped in a Resources folder beside the game's assembly), TextAsset, JsonUtility (handed on to
// Newtonsoft.Json), Screen, SystemInfo, Input and QualitySettings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static event LogCallback logMessageReceived;

        static string DataRoot
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(root)) root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "WelroLor");
                return root;
            }
        }
        public static string persistentDataPath { get { return Ensure(Path.Combine(DataRoot, "persistent")); } }
        public static string temporaryCachePath { get { return Ensure(Path.Combine(DataRoot, "cache")); } }
        static string Ensure(string path) { Directory.CreateDirectory(path); return path; }

        public static string version { get; set; } = "1.0.0";
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void Quit()
        {
            foreach (GameObject go in GameObject.s_all.ToArray())
                foreach (MonoBehaviour mb in go.m_components.OfType<MonoBehaviour>().ToArray()) mb.CallMessage("OnApplicationQuit", null);
            PlayerLoop.QuitRequested = true;
        }
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) { return false; }

        static bool s_logging;

        /// <summary>Tells the log listeners; like the engine, one that throws is reported on the console and does not stop the caller.</summary>
        internal static void Log(string condition, string stackTrace, LogType type)
        {
            if (s_logging || logMessageReceived == null) return;
            s_logging = true;
            try { logMessageReceived(condition, stackTrace, type); }
            catch (Exception e) { Console.Error.WriteLine("Exception in a log listener: " + e); }
            finally { s_logging = false; }
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            Application.Log(text, Environment.StackTrace, type);
        }
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes); } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        /// <summary>The folder the assets are read from: Resources beside the game's assembly.</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The assets loaded, by file and class: the engine gives the same asset for a path (an asset it unloads is
        /// read again into the same object), a fresh one only once it is destroyed.</summary>
        static readonly Dictionary<(string, Type), Object> s_loaded = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            string json = file.EndsWith(".json") ? File.ReadAllText(file) : null;
            // A JSON asset that names its own class loads as that class, typed or not, as an asset does.
            Type own = json == null ? null : AssetConverter.OwnClass(Newtonsoft.Json.Linq.JObject.Parse(json));
            Type type = own != null && systemTypeInstance.IsAssignableFrom(own) ? own
                : own == null && json != null && typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) ? systemTypeInstance
                : own == null && json != null && systemTypeInstance == typeof(GameObject) ? typeof(GameObject)
                : systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) ? typeof(TextAsset) : null;
            if (type == null) return null;
            if (s_loaded.TryGetValue((file, type), out Object loaded) && loaded != null) return loaded;
            Object asset = type == typeof(TextAsset) ? new TextAsset(File.ReadAllBytes(file))
                : type == typeof(GameObject) ? JsonUtility.FromJson<GameObject>(json) : ScriptableObject.CreateInstance(type);
            s_loaded[(file, type)] = asset;
            if (asset is ScriptableObject) JsonUtility.FromJsonOverwrite(json, asset, true);
            asset.name = Path.GetFileName(path);
            return asset;
        }
        public static Object[] FindObjectsOfTypeAll(Type type) { return Object.FindObjectsOfType(type); }
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }

    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var fields = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly));
                return fields;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
            // Like the engine, a class that can only be enumerated (no list or dictionary to fill) is read by its fields.
            protected override JsonContract CreateContract(Type objectType)
            {
                if (typeof(System.Collections.IEnumerable).IsAssignableFrom(objectType) && objectType != typeof(string) && !objectType.IsArray
                    && !typeof(System.Collections.IList).IsAssignableFrom(objectType) && !typeof(System.Collections.IDictionary).IsAssignableFrom(objectType)
                    && !objectType.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>)))
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }
            // Like the engine, a class with no parameterless constructor is created without running one.
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && !objectType.IsAbstract && objectType.GetConstructor(Type.EmptyTypes) == null)
                    contract.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                return contract;
            }
        }

        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            // As the engine, a class is read by its serialized fields even where it also serializes itself by hand (ISerializable).
            ContractResolver = new FieldsOnly { IgnoreSerializableInterface = true },
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new PrefabConverter(), new AssetConverter() },
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
        }
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            object value = JsonConvert.DeserializeObject(json, type, s_settings);
            (value as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return value;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite) { FromJsonOverwrite(json, objectToOverwrite, false); }
        /// <summary>As an asset loads when asset is set: the serialized fields its data leaves out are created first.</summary>
        internal static void FromJsonOverwrite(string json, object objectToOverwrite, bool asset)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
            if (asset) SerializedFields.Fill(objectToOverwrite);
            (objectToOverwrite as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 320f;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static partial class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string deviceModel { get { return "Stand-in device"; } }
        public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
    }

    public enum KeyCode { None = 0, Escape = 27, Space = 32, Mouse0 = 323 }

    public class Gyroscope
    {
        public bool enabled { get; set; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>No device: the start or a test feeds the keys released, the touches and the mouse buttons pressed.</summary>
    public static class Input
    {
        /// <summary>The touches fed, each with the frame it is read in, in the order fed.</summary>
        static readonly List<KeyValuePair<int, Touch>> s_touches = new List<KeyValuePair<int, Touch>>();
        /// <summary>The frame in which each key fed is released.</summary>
        static readonly Dictionary<KeyCode, int> s_keysUp = new Dictionary<KeyCode, int>();
        /// <summary>The frame in which each mouse button fed is pressed.</summary>
        static readonly Dictionary<int, int> s_mouseButtonsDown = new Dictionary<int, int>();
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; set; }
        public static Gyroscope gyro { get; } = new Gyroscope();
        public static int touchCount { get { return s_touches.Count(t => t.Key == Time.frameCount); } }
        public static Touch GetTouch(int index) { return s_touches.Where(t => t.Key == Time.frameCount).Select(t => t.Value).ElementAt(index); }
        public static bool GetKeyUp(KeyCode key) { return s_keysUp.TryGetValue(key, out int frame) && frame == Time.frameCount; }
        public static bool GetMouseButtonDown(int button) { return s_mouseButtonsDown.TryGetValue(button, out int frame) && frame == Time.frameCount; }

        /// <summary>Feeds a key released during the next frame.</summary>
        public static void FeedKeyUp(KeyCode key) { s_keysUp[key] = Time.frameCount + 1; }

        /// <summary>Feeds a finger's touch read during the next frame.</summary>
        public static void FeedTouch(int fingerId, Vector2 position, TouchPhase phase)
        {
            s_touches.RemoveAll(t => t.Key <= Time.frameCount || t.Key == Time.frameCount + 1 && t.Value.fingerId == fingerId);
            s_touches.Add(new KeyValuePair<int, Touch>(Time.frameCount + 1, new Touch { fingerId = fingerId, position = position, phase = phase }));
        }

        /// <summary>Feeds a mouse button pressed during the next frame, at the mouse position.</summary>
        public static void FeedMouseButtonDown(int button) { s_mouseButtonsDown[button] = Time.frameCount + 1; }

        /// <summary>Forgets what was fed, as a fresh start of the player.</summary>
        internal static void Reset() { s_touches.Clear(); s_keysUp.Clear(); s_mouseButtonsDown.Clear(); }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }
}
