// The engine stand-in's own host API (not part of the engine): scenes, resources, prefabs, input and the frame loop for hosts and tests.
using System;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
public static class Host {
    public static float FrameTime = 1f / 30f;
    public static bool IsDebugBuild { get; set; }

    public static void RegisterScene(string name, Action build) => SceneManager.builders[name] = build;
    public static void RegisterResource(string name, Object asset) => Resources.assets[name] = asset;
    // objects made inside are assets: in no scene, get no messages, are not found, survive scene loads
    public static GameObject BuildPrefab(Func<GameObject> build) {
        Core.assetDepth++;
        try { return build(); } finally { Core.assetDepth--; }
    }

    public static void RunFrames(int count) { for (int i = 0; i < count; i++) Core.Frame(); }
    public static void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds / FrameTime - 1e-4));

    public static void SetAxis(string name, float value) => Input.axes[name] = value;
    public static void SetKey(KeyCode key, bool down) => Input.keys.Set(key, down);
    public static void SetMouseButton(int button, bool down) => Input.mouse.Set(button, down);

    public static void Later(Action action) => Core.later.Add(action);
    public static void AddPersistentListener(Events.UnityEventBase e, Object target, string method) => e.AddPersistent(target, method);

    public static void Broadcast(string message, params object[] args) {
        foreach (var c in Core.objects.SelectMany(g => g.comps).ToArray())
            if (c is MonoBehaviour && c.live) Core.Send(c, message, args);
    }
    // for the other stand-ins: a message to every component of an object
    internal static void SendMessageToObject(GameObject go, string message, params object[] args) {
        foreach (var c in go.comps.ToArray()) if (!c.dying) Core.Send(c, message, args);
    }
    public static void Pause(bool paused) => Broadcast("OnApplicationPause", paused);

    public static void Reset() {
        SceneManager.Reset();
        Core.pending.Clear(); Core.destroyQueue.Clear(); Core.coroutines.Clear(); Core.later.Clear(); Core.pendingDepth = 0;
        Resources.assets.Clear();
        Input.Reset();
        Time.Reset();
        Application.Reset();
    }
}
}
