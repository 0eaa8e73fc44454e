// Stand-in for the Unity engine: Time, Application, Screen, SleepTimeout, PlayerPrefs, Debug/ILogger, Input, JsonUtility, GUILayout, GUIUtility, Handheld.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>Frame time: advances only through EngineLoop.Tick.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += deltaTime;
        }

        internal static void ResetClock()
        {
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every Debug log line.</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>Env PERSISTENT_DATA_PATH, else a folder under the user's local application data; created if missing.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LuckyDay");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineLoop.QuitRequested = true;
        }

        /// <summary>
        /// Only logs the address in this stub; Unity opens it with the system's handler, such as a
        /// browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL " + url);
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 720 by 1280 in this stub; Unity reports the actual screen or window size.
        /// </summary>
        public static int width { get { return 720; } }
        public static int height { get { return 1280; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>Key/value settings kept in PlayerPrefs.json in the persistent data folder (written on every change).</summary>
    public static class PlayerPrefs
    {
        private static JObject values;
        private static string loadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        internal static void Invalidate()
        {
            values = null;
        }

        /// <summary>Read again whenever the persistent data folder changes.</summary>
        private static JObject Values()
        {
            string path = FilePath;
            if (values == null || loadedFrom != path)
            {
                values = new JObject();
                loadedFrom = path;
                try
                {
                    values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : values;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PlayerPrefs: cannot read " + path + ": " + e.Message);
                }
            }
            return values;
        }

        private static void Write(string key, JToken value)
        {
            if (value == null)
            {
                Values().Remove(key);
            }
            else
            {
                Values()[key] = value;
            }
            Save();
        }

        private static JToken Read(string key, JTokenType type)
        {
            JToken t = Values()[key];
            return t != null && t.Type == type ? t : null;
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, Values().ToString(Formatting.Indented));
        }

        public static void SetString(string key, string value) { Write(key, new JValue(value ?? "")); }
        public static void SetFloat(string key, float value) { Write(key, new JValue((double)value)); }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue)
        {
            JToken t = Read(key, JTokenType.String);
            return t == null ? defaultValue : (string)t;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            JToken t = Read(key, JTokenType.Float);
            return t == null ? defaultValue : (float)t;
        }

        public static bool HasKey(string key)
        {
            return Values()[key] != null;
        }
    }

    public enum LogType
    {
        /// <summary>
        /// Unity also defines Assert = 1, which this stub leaves out.
        /// </summary>
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public interface ILogger
    {
        void Log(object message);
        void Log(object message, Object context);
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void LogFormat(LogType logType, string format, params object[] args);
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception);
        void LogException(Exception exception, Object context);
    }

    /// <summary>Writes one line per message to standard error: "[Level] message".</summary>
    public class Logger : ILogger
    {
        private static readonly object sync = new object();

        public void Log(object message) { Write(LogType.Log, message, null); }
        public void Log(object message, Object context) { Write(LogType.Log, message, context); }
        public void Log(LogType logType, object message) { Write(logType, message, null); }
        public void Log(LogType logType, object message, Object context) { Write(logType, message, context); }

        public void LogFormat(LogType logType, string format, params object[] args)
        {
            Write(logType, Format(format, args), null);
        }

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            Write(logType, Format(format, args), context);
        }

        public void LogException(Exception exception) { LogException(exception, null); }

        public void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception == null ? "null" : exception.GetType().FullName + ": " + exception.Message, context, exception == null ? "" : exception.StackTrace);
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        private void Write(LogType type, object message, Object context, string stackTrace = "")
        {
            string text = message == null ? "Null" : message.ToString();
            string line = "[" + type + "] " + text.Replace("\r", "").Replace("\n", " | ");
            if (!string.IsNullOrEmpty(stackTrace))
            {
                line += " | " + stackTrace.Replace("\r", "").Replace("\n", " | ");
            }
            lock (sync)
            {
                Console.Error.WriteLine(line);
            }
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger();

        public static void Log(object message) { unityLogger.Log(LogType.Log, message); }
        public static void LogWarning(object message) { unityLogger.Log(LogType.Warning, message); }
        public static void LogError(object message) { unityLogger.Log(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { unityLogger.LogFormat(LogType.Error, format, args); }
        public static void LogException(Exception exception) { unityLogger.LogException(exception); }

    }

    /// <summary>The pointer, fed by SetMouse (player, tests). Down/Up hold for the frame after the change.</summary>
    public static class Input
    {
        private static bool pressed;
        private static bool pendingDown;
        private static bool pendingUp;
        private static bool down;
        private static bool up;

        public static Vector3 mousePosition { get; private set; }

        public static void SetMouse(Vector3 position, bool isPressed)
        {
            mousePosition = position;
            pendingDown |= isPressed && !pressed;
            pendingUp |= !isPressed && pressed;
            pressed = isPressed;
        }

        /// <summary>
        /// Only button 0 is reported, so right and middle buttons always read as up; Unity tracks
        /// each mouse button.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && pressed; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }

        internal static void BeginFrame()
        {
            down = pendingDown;
            up = pendingUp;
            pendingDown = pendingUp = false;
        }

        internal static void ResetState()
        {
            mousePosition = Vector3.zero;
            pressed = pendingDown = pendingUp = down = up = false;
        }
    }

    /// <summary>Unity's JSON (public fields, no properties), done by Newtonsoft.Json.</summary>
    public static class JsonUtility
    {
        private sealed class FieldsOnly : DefaultContractResolver
        {
            /// <summary>
            /// Only public instance fields are written and read, so private fields marked
            /// SerializeField are skipped, unlike Unity's JsonUtility, which includes them;
            /// dictionaries, which Unity's JsonUtility skips, are written here.
            /// </summary>
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return new List<MemberInfo>(objectType.GetFields(BindingFlags.Instance | BindingFlags.Public));
            }
        }

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

        public static T FromJson<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json, settings);
        }

        public static string ToJson(object obj)
        {
            return obj == null ? "" : JsonConvert.SerializeObject(obj, settings);
        }
    }

    /// <summary>Immediate-mode GUI: nothing is drawn and no button is ever pressed.</summary>
    public class GUILayout
    {
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void Label(string text) { }
        public static bool Button(string text) { return false; }
    }

    public class GUIUtility
    {
        /// <summary>The clipboard, kept in memory.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Handheld
    {
        /// <summary>
        /// Only logs; Unity vibrates the device on handheld platforms.
        /// </summary>
        public static void Vibrate()
        {
            Debug.Log("Handheld.Vibrate");
        }
    }
}
