// Stand-in for the Unity engine: Time, Screen, Application, Debug, Input (touches handed in by Host),
// PlayerPrefs kept in a file, JsonUtility over System.Text.Json, and scene loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Time
    {
        public static float time, deltaTime, unscaledTime, unscaledDeltaTime;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float realtimeSinceStartup { get { return unscaledTime; } }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed portrait numbers that change only when a caller assigns them, while
        /// Unity reports the real window or device size.
        /// </summary>
        public static int width = 1080, height = 1920;
    }

    public enum SystemLanguage { English, Spanish, French, German, Italian, Portuguese, Unknown }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static int targetFrameRate = -1;
        /// <summary>
        /// The version is a fixed, writable field here, while Unity reads it from the player
        /// settings.
        /// </summary>
        public static string version = "1.0";
        public static string lastOpenedURL;
        public static string persistentDataPath { get { return Host.DataPath; } }
        public static SystemLanguage systemLanguage { get { return Host.SystemLanguage; } }
        public static NetworkReachability internetReachability { get { return Host.Online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; } }
        public static void OpenURL(string url) { lastOpenedURL = url; Debug.Log("OpenURL " + url); }
        public static void Quit() { Engine.Quit(); PlayerPrefs.Save(); }
    }

    public static class Debug
    {
        public static Action<string> Output = Console.WriteLine;
        public static void Log(object message) { Output(message?.ToString()); }
        public static void LogWarning(object message) { Output("Warning: " + message); }
        public static void LogError(object message) { Output("Error: " + message); }
        public static void LogException(Exception e) { Output("Exception: " + e); }
        /// <summary>
        /// Both draw calls have empty bodies in this stub, while Unity draws the line or ray in the
        /// Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }
    public static class Input
    {
        internal static Touch[] touchList = new Touch[0];
        public static Touch[] touches { get { return touchList.ToArray(); } }
        public static int touchCount { get { return touchList.Length; } }
        public static Touch GetTouch(int index) { return touchList[index]; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> data;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, JsonElement> Data
        {
            get
            {
                if (data == null)
                    data = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
                return data;
            }
        }
        internal static void Unload() { data = null; }
        /// <summary>
        /// Every change is written to disk at once here, while Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { Data[key] = JsonSerializer.SerializeToElement(value); Save(); }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key, int defaultValue = 0) { return Data.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Data.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Data.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue; }
        public static bool HasKey(string key) { return Data.ContainsKey(key); }
        public static void DeleteKey(string key) { Data.Remove(key); Save(); }
        public static void DeleteAll() { Data.Clear(); Save(); }
        public static void Save()
        {
            if (data == null) return;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(data));
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } }
        };

        // Unity writes public fields and [SerializeField] fields, never properties; enums as numbers.
        static void UnityFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            for (Type t = info.Type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                    FieldInfo field = f;
                    p.Get = o => field.GetValue(o);
                    p.Set = (o, v) => field.SetValue(o, v);
                    info.Properties.Add(p);
                }
        }

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions(options) { WriteIndented = prettyPrint });
        }
        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            object read = JsonSerializer.Deserialize(json, objectToOverwrite.GetType(), options);
            foreach (FieldInfo f in objectToOverwrite.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)))) f.SetValue(objectToOverwrite, f.GetValue(read));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get { return name != null; } }
    }

    public static class SceneManager
    {
        static Scene active;
        static AsyncOperation pending;
        static string pendingName;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return active; }

        /// <summary>Loads at the end of the current frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) { pendingName = sceneName; pending = new AsyncOperation { progress = 0.9f }; }
        /// <summary>
        /// The build index only becomes the scene name here, so index 2 makes an active scene named
        /// "2", while Unity looks the index up in the build settings.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex.ToString()); }

        /// <summary>Progress rises to 0.9 and holds there while allowSceneActivation is false.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            pendingName = sceneName;
            pending = new AsyncOperation();
            return pending;
        }

        internal static void Process()
        {
            if (pending == null) return;
            pending.progress = Math.Min(0.9f, pending.progress + 0.3f);
            if (pending.progress < 0.9f || !pending.allowSceneActivation) return;
            AsyncOperation op = pending;
            string sceneName = pendingName;
            pending = null;
            foreach (GameObject g in Host.Objects.ToArray())
                if (g.transform.parentT == null && !g.keepOnLoad) Engine.DestroyNow(g);
            active = new Scene { name = sceneName };
            op.progress = 1f;
            op.isDone = true;
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Clear() { pending = null; active = default(Scene); sceneLoaded = null; }

        /// <summary>Makes the named scene the active one without destroying anything (the driver's first scene).</summary>
        internal static void SetActive(string sceneName) { active = new Scene { name = sceneName }; }
    }
}
