// Stand-in for Unity's Time, Application, Debug, PlayerPrefs, Gizmos and the script attributes
// (not Unity). Time advances with the host's frames; Debug writes to standard output.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        internal static bool inFixedStep;
        static float frameDelta;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float fixedDeltaTime { get; set; } = Engine.FrameStep;
        /// <summary>
        /// Moves only when the host advances a frame, so it stays fixed within a frame, unlike
        /// Unity's real clock.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }

        internal static void Advance(float realDelta)
        {
            frameCount++;
            unscaledTime += realDelta;
            // Unlike Unity, the frame delta is not capped by a maximum delta time.
            frameDelta = realDelta * scale;
            time += frameDelta;
        }

        internal static void Reset()
        {
            scale = 1f; time = 0; unscaledTime = 0; frameDelta = 0; frameCount = 0;
            fixedDeltaTime = Engine.FrameStep;
        }
    }

    public static class Application
    {
        public static bool isPlaying { get; set; } = true;
        /// <summary>From UNITY_PERSISTENT_DATA_PATH, else a per-user folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TopDownRPG");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static void Quit() { Debug.Log("Application.Quit called"); Engine.QuitRequested = true; }
        /// <summary>
        /// Only logs the URL. Unlike Unity, no browser is opened.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log($"Application.OpenURL: {url}");
    }

    public static class Debug
    {
        /// <summary>Host and tests: every line logged, with its kind.</summary>
        public static event Action<LogType, string> MessageLogged;
        public static bool WriteToConsole = true;

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            string line = type switch { LogType.Warning => "[WARNING] " + text, LogType.Error => "[ERROR] " + text, LogType.Exception => "[EXCEPTION] " + text, _ => text };
            if (WriteToConsole) Console.Out.WriteLine(line);
            MessageLogged?.Invoke(type, text);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception e) => Write(LogType.Exception, e?.ToString());
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory and are lost when the process ends, unlike Unity, which keeps
        /// them between runs.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }

    /// <summary>Marks an inspector command; the host's "menu" command runs it by its label.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;
        public ContextMenu(string itemName) { menuItem = itemName; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }
}
