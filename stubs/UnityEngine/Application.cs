// Stand-in for the Unity engine: the application, its paths and saved preferences, input, attributes and Android bridges.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsEditor = 7,
        Android = 11,
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public static class Application
    {
        /// <summary>
        /// Unity picks a per-app folder for the platform; here it is a folder under the system temp
        /// path unless Engine.SetPaths sets another.
        /// </summary>
        internal static string persistent = Path.Combine(Path.GetTempPath(), "Museum");
        internal static string data;

        public static string persistentDataPath { get { return persistent; } }

        // src/, the scripts' Assets folder, unless the host sets another.
        public static string dataPath
        {
            get
            {
                if (data != null) return data;
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                    if (File.Exists(Path.Combine(dir.FullName, "src", "Museum.csproj"))) return data = Path.Combine(dir.FullName, "src");
                return data = AppContext.BaseDirectory;
            }
        }

        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
        /// <summary>
        /// This is always Android, whatever the host runs on, unlike Unity, which reports the real
        /// platform.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// This is fixed at local network, unlike Unity, which reports the device's current
        /// connection, so NotReachable never occurs here.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public static event Action quitting;
        internal static void ClearQuitting() { quitting = null; }

        // The host stops when it hears quitting.
        public static void Quit() { quitting?.Invoke(); }

        // There is no browser: the address is printed.
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
    }

    // Kept in a file under persistentDataPath, so values survive a restart.
    public static class PlayerPrefs
    {
        internal static string path;
        static Dictionary<string, JsonElement> values;

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (file != path)
                {
                    path = file;
                    values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }

        /// <summary>
        /// Each set and each delete writes the file at once, unlike Unity, which keeps changes in
        /// memory until Save or quitting.
        /// </summary>
        static void Set(string key, JsonElement value)
        {
            Values[key] = value;
            Save();
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static int GetInt(string key) { return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : 0; }
        public static string GetString(string key) { return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : ""; }
        public static void SetInt(string key, int value) { Set(key, JsonSerializer.SerializeToElement(value)); }
        public static void SetString(string key, string value) { Set(key, JsonSerializer.SerializeToElement(value)); }
    }

    public static class Input
    {
        /// <summary>
        /// This is always zero, unlike Unity, which gives the pointer's screen position.
        /// </summary>
        public static Vector3 mousePosition { get { return Vector3.zero; } }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ContextMenu : Attribute
    {
        public readonly string menuItem;
        public ContextMenu(string itemName) { menuItem = itemName; }
    }

    // There is no Android runtime here: calls do nothing and return default values, a Java object being one that does nothing.
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return Default<T>(); }
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return Default<T>(); }
        public T GetStatic<T>(string fieldName) { return Default<T>(); }
        public void Dispose() { }

        static T Default<T>() { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(null) : default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
