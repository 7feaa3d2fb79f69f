// Stand-in for the game engine's platform services (Time, Input, Screen, Cursor, Application, Debug, SystemInfo), driven by the Host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine {
public static class Time {
    internal static double timeD, unscaledD;
    public static float time => (float)timeD;
    public static float unscaledTime => (float)unscaledD;
    public static float deltaTime { get; private set; }
    public static float unscaledDeltaTime { get; private set; }
    public static float timeScale { get; set; } = 1f;
    public static int frameCount { get; private set; }
    internal static void Advance() {
        // Every frame advances by the fixed Host.FrameTime in this stub, unlike Unity, which
        // measures the real elapsed time.
        unscaledDeltaTime = Host.FrameTime; deltaTime = Host.FrameTime * timeScale;
        timeD += deltaTime; unscaledD += unscaledDeltaTime; frameCount++;
    }
    internal static void Reset() { timeD = unscaledD = 0; deltaTime = unscaledDeltaTime = 0; timeScale = 1; frameCount = 0; }
}

public static class Input {
    // held state as the host sets it; the state seen during a frame and its down/up edges are fixed at the frame's start
    internal sealed class States<T> {
        readonly HashSet<T> set = new HashSet<T>();
        HashSet<T> now = new HashSet<T>(), before = new HashSet<T>();
        internal void Set(T k, bool down) { if (down) set.Add(k); else set.Remove(k); }
        internal void Begin() { before = now; now = new HashSet<T>(set); }
        internal void Clear() { set.Clear(); now.Clear(); before.Clear(); }
        internal bool Held(T k) => now.Contains(k);
        internal bool Down(T k) => now.Contains(k) && !before.Contains(k);
    }
    internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
    internal static readonly States<KeyCode> keys = new States<KeyCode>();
    internal static readonly States<int> mouse = new States<int>();
    internal static void BeginFrame() { keys.Begin(); mouse.Begin(); }
    internal static void Reset() { axes.Clear(); keys.Clear(); mouse.Clear(); }
    public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
    /// <summary>
    /// This returns the same value as GetAxis, while in Unity GetAxis is smoothed and GetAxisRaw is
    /// not.
    /// </summary>
    public static float GetAxisRaw(string axisName) => GetAxis(axisName);
    public static bool GetKey(KeyCode key) => keys.Held(key);
    public static bool GetKeyDown(KeyCode key) => keys.Down(key);
    public static bool GetMouseButton(int button) => mouse.Held(button);
    public static bool GetMouseButtonDown(int button) => mouse.Down(button);
}

public enum KeyCode {
    Space = 32, E = 101, Q = 113, R = 114
}

public static class Screen {
    /// <summary>
    /// The screen size is fixed in this stub, unlike Unity, which reports the real window or
    /// display.
    /// </summary>
    public static int width { get; } = 1280;
    public static int height { get; } = 720;
    public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
}
public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }
public enum CursorLockMode { None, Locked }
public static class Cursor {
    public static CursorLockMode lockState { get; set; }
}

public enum LogType { Error, Warning, Log, Exception }
public enum SystemLanguage { English = 10, Russian = 30 }

public static class Application {
    public delegate void LogCallback(string condition, string stackTrace, LogType type);
    public static event LogCallback logMessageReceived;
    static int raising;
    internal static void Raise(string condition, string stackTrace, LogType type) {
        if (raising > 2) return;
        raising++;
        try { logMessageReceived?.Invoke(condition, stackTrace, type); } finally { raising--; }
    }
    internal static void Reset() { logMessageReceived = null; }
    public static string version => "1.0";
    public static string identifier => "com.standin.game";
    public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
}

public class Debug {
    public static bool isDebugBuild => Host.IsDebugBuild;
    static void Write(LogType type, object message, string stackTrace = "") {
        var text = message?.ToString() ?? "Null";
        Console.WriteLine(type == LogType.Log ? text : type + ": " + text + (type == LogType.Exception ? "\n" + stackTrace : ""));
        Application.Raise(text, stackTrace, type);
    }
    static string F(string format, object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
    public static void Log(object message) => Write(LogType.Log, message);
    public static void LogFormat(string format, params object[] args) => Write(LogType.Log, F(format, args));
    public static void LogWarning(object message) => Write(LogType.Warning, message);
    public static void LogError(object message) => Write(LogType.Error, message);
    public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, F(format, args));
    public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
    /// <summary>
    /// This draws nothing in the stub, unlike Unity, which shows the line in the Scene view.
    /// </summary>
    public static void DrawLine(Vector3 start, Vector3 end) { }
}

public static class SystemInfo {
    static string id;
    // stable on one machine: a hash of the machine id (or of the machine and user names)
    public static string deviceUniqueIdentifier => id ??= Hash(File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName + "/" + Environment.UserName);
    static string Hash(string s) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
    public static string deviceModel => "Stand-in PC (" + System.Runtime.InteropServices.RuntimeInformation.OSDescription + ")";
}
}

namespace UnityEngine.Assertions {
// src imports this namespace without calling into it
public static class Assert { }
}
