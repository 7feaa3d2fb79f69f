// Stand-in for the game engine's scene management (SceneManager, Scene) and Resources: scenes are builders the host registers by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement {
public enum LoadSceneMode { Single, Additive }

sealed class SceneData {
    static int next = 1;
    internal readonly string name;
    internal readonly int handle = next++;
    internal bool loaded;
    internal SceneData(string name) { this.name = name; }
    internal static readonly SceneData DontDestroy = new SceneData("DontDestroyOnLoad") { loaded = true };
}

public struct Scene {
    readonly SceneData d;
    internal Scene(SceneData d) { this.d = d; }
    public string name => d?.name;
    public bool isLoaded => d != null && d.loaded;
    public static bool operator ==(Scene a, Scene b) => a.d == b.d;
    public static bool operator !=(Scene a, Scene b) => a.d != b.d;
    public override bool Equals(object o) => o is Scene s && s.d == d;
    public override int GetHashCode() => d?.handle ?? 0;
}

public static class SceneManager {
    internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
    internal static readonly List<SceneData> loaded = new List<SceneData>();
    internal static SceneData active, building;
    static List<Action> queued = new List<Action>(), pending = new List<Action>();
    public static event Action<Scene, LoadSceneMode> sceneLoaded;

    static SceneManager() => Reset();
    internal static void Reset() {
        foreach (var g in Core.objects.Where(g => g.tr.parentT is null).ToList()) Core.Kill(g);
        builders.Clear(); loaded.Clear(); queued.Clear(); pending.Clear(); building = null;
        sceneLoaded = null;
        active = new SceneData("Untitled") { loaded = true };
        loaded.Add(active);
    }

    public static Scene GetSceneByName(string name) => new Scene(loaded.LastOrDefault(s => s.name == name));

    static bool Known(string name) {
        if (builders.ContainsKey(name)) return true;
        Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
        return false;
    }
    // applied at the end of the current frame, or at once when called between frames
    public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
        if (!Known(sceneName)) return;
        if (Core.inFrame) pending.Add(() => Load(sceneName, mode)); else Load(sceneName, mode);
    }
    // done on the next frame
    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) {
        if (!Known(sceneName)) return null;
        var op = new AsyncOperation();
        queued.Add(() => { Load(sceneName, mode); op.Done(); });
        return op;
    }
    public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
    /// <summary>
    /// An unload request for the only loaded scene is queued like any other and leaves no active
    /// scene once it runs, unlike Unity, which refuses to unload the last loaded scene.
    /// </summary>
    public static AsyncOperation UnloadSceneAsync(Scene scene) {
        var d = loaded.FirstOrDefault(s => new Scene(s) == scene);
        if (d == null) { Debug.LogError("Scene to unload is invalid"); return null; }
        var op = new AsyncOperation();
        queued.Add(() => { Unload(d); op.Done(); });
        return op;
    }

    internal static void ProcessAsync() { var q = queued; queued = new List<Action>(); foreach (var a in q) a(); }
    internal static void ProcessPending() { var q = pending; pending = new List<Action>(); foreach (var a in q) a(); }

    static void Load(string name, LoadSceneMode mode) {
        if (mode == LoadSceneMode.Single) foreach (var s in loaded.ToArray()) Unload(s);
        var d = new SceneData(name);
        loaded.Add(d);
        if (mode == LoadSceneMode.Single || active == null) active = d;
        var prev = building;
        building = d; Core.pendingDepth++;
        try { builders[name](); }
        finally { building = prev; Core.pendingDepth--; }
        d.loaded = true;
        if (Core.pendingDepth == 0) Core.FlushPending();
        sceneLoaded?.Invoke(new Scene(d), mode);
    }

    static void Unload(SceneData d) {
        if (!loaded.Contains(d)) return;
        foreach (var g in Core.objects.Where(g => g.sceneData == d && g.tr.parentT is null).ToList()) Core.Kill(g);
        loaded.Remove(d); d.loaded = false;
        if (active == d) active = loaded.FirstOrDefault();
    }
}
}

namespace UnityEngine {
public static class Resources {
    internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
    public static Object Load(string path) => assets.TryGetValue(path, out var o) ? o : null;
    public static T Load<T>(string path) where T : Object => Load(path) as T ?? (Load(path) as GameObject)?.GetComponent<T>();
}
}
