// Stand-in for the game engine's script runtime (MonoBehaviour, messages by name, coroutines, the frame loop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
public class MonoBehaviour : Behaviour {
    public Coroutine StartCoroutine(IEnumerator routine) {
        if (routine == null) throw new NullReferenceException("routine is null");
        if (go.isAsset || !go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!"); return null; }
        var co = new Coroutine { owner = this };
        co.stack.Push(routine);
        Core.coroutines.Add(co);
        Core.Step(co);
        return co;
    }
    /// <summary>
    /// Only the Coroutine overload exists in this stub; Unity can also stop a coroutine by its
    /// IEnumerator or by method name.
    /// </summary>
    public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
    public void StopAllCoroutines() { foreach (var c in Core.coroutines) if (ReferenceEquals(c.owner, this)) c.done = true; }
}

public class YieldInstruction { }
public sealed class Coroutine : YieldInstruction {
    internal MonoBehaviour owner;
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal object wait;
    internal double until;
    internal bool done;
    internal int frame = -1;
}
public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
/// <summary>
/// Unity's WaitForSecondsRealtime is a CustomYieldInstruction that the coroutine polls; this stub
/// makes it a plain YieldInstruction that the frame loop checks against unscaled time.
/// </summary>
public sealed class WaitForSecondsRealtime : YieldInstruction { internal readonly float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }
/// <summary>
/// Only isDone exists in this stub; Unity's AsyncOperation also has progress, priority,
/// allowSceneActivation and a completed event.
/// </summary>
public class AsyncOperation : YieldInstruction {
    public bool isDone { get; private set; }
    internal void Done() => isDone = true;
}

// the stand-in's registries and frame loop
static class Core {
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Component> pending = new List<Component>();
    internal static readonly List<(Object obj, double at)> destroyQueue = new List<(Object, double)>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    internal static List<Action> later = new List<Action>();
    internal static int pendingDepth, assetDepth;
    internal static bool inFrame;
    internal static SceneData CurrentScene => SceneManager.building ?? SceneManager.active;

    internal static Component Construct(GameObject g, Type t) {
        var prev = GameObject.constructing;
        GameObject.constructing = g;
        try { return (Component)Activator.CreateInstance(t, true); }
        catch (TargetInvocationException e) { throw e.InnerException; }
        finally { GameObject.constructing = prev; }
    }

    // a new component: Awake/OnEnable now, or once the scene build / clone that makes it is over
    internal static void Added(Component c) {
        if (c.go.isAsset) return;
        if (pendingDepth > 0) { c.held = true; pending.Add(c); } else Refresh(c);
    }
    internal static void FlushPending() {
        var list = pending.ToArray(); pending.Clear();
        foreach (var c in list) c.held = false;
        foreach (var c in list) Refresh(c);
    }

    // brings a component's message state in line with its object: Awake once when first active, OnEnable/OnDisable on changes
    internal static void Refresh(Component c) {
        var go = c.go;
        if (c.held || go == null || go.isAsset || c is Transform) return;
        bool on = !c.dying && go.activeInHierarchy;
        if (on && !c.awoken) { c.awoken = true; Send(c, "Awake"); on = !c.dying && go.activeInHierarchy; }
        bool en = on && (!(c is Behaviour b) || b.enabledFlag);
        if (en && !c.live) { c.live = true; Send(c, "OnEnable"); }
        else if (!en && c.live) {
            c.live = false; Send(c, "OnDisable");
            if (c is MonoBehaviour m && !go.activeInHierarchy) m.StopAllCoroutines();
        }
    }
    internal static void RefreshTree(GameObject g) {
        foreach (var x in g.Tree(true).ToList()) foreach (var c in x.comps.ToArray()) Refresh(c);
    }
    internal static void SetScene(GameObject g, SceneData d) { foreach (var x in g.Tree(true)) x.sceneData = d; }

    static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
    internal static MethodInfo Method(Type type, string name) {
        if (methods.TryGetValue((type, name), out var m)) return m;
        for (var t = type; m == null && t != null && t != typeof(Component); t = t.BaseType)
            m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && !x.IsGenericMethodDefinition);
        return methods[(type, name)] = m;
    }
    // calls the message method of that name (any access); exceptions are logged as the engine does
    internal static bool Send(Component c, string name, params object[] args) {
        var m = Method(c.GetType(), name);
        if (m == null) return false;
        var ps = m.GetParameters();
        var a = new object[ps.Length];
        for (int i = 0; i < a.Length; i++) a[i] = args != null && i < args.Length ? args[i] : ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
        try { m.Invoke(c, a); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        catch (ArgumentException e) { Debug.LogException(e); }
        return true;
    }

    static Component[] Snapshot() => objects.SelectMany(g => g.comps).ToArray();

    internal static void Frame() {
        if (inFrame) throw new InvalidOperationException("Host.RunFrames called inside a frame");
        inFrame = true;
        try {
            Time.Advance();
            Input.BeginFrame();
            SceneManager.ProcessAsync();
            var acts = later; later = new List<Action>();
            foreach (var a in acts) { try { a(); } catch (Exception e) { Debug.LogException(e); } }
            foreach (var c in Snapshot()) if (c.live && !c.started) { c.started = true; Send(c, "Start"); }
            // Physics advances once per frame by that frame's deltaTime in this stub, while Unity
            // runs physics on a fixed timestep, sometimes several times in one frame.
            Physics.Step(Time.deltaTime);
            foreach (var c in Snapshot()) if (c.live && c.started) Send(c, "Update");
            RunCoroutines();
            foreach (var c in Snapshot()) if (c.live && c.started) Send(c, "LateUpdate");
            var now = Time.timeD + 1e-6;
            var due = destroyQueue.Where(d => d.at <= now).ToList();
            destroyQueue.RemoveAll(d => d.at <= now);
            foreach (var d in due) Kill(d.obj);
            SceneManager.ProcessPending();
        } finally { inFrame = false; }
    }

    static void RunCoroutines() {
        foreach (var co in coroutines.ToArray()) {
            if (co.done) continue;
            if (co.owner.dying || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
            if (co.frame == Time.frameCount) continue;
            bool ready = co.wait switch {
                WaitForSeconds _ => Time.timeD >= co.until - 1e-6,
                WaitForSecondsRealtime _ => Time.unscaledD >= co.until - 1e-6,
                AsyncOperation op => op.isDone,
                Coroutine c => c.done,
                _ => true
            };
            if (ready) Step(co);
        }
        coroutines.RemoveAll(c => c.done);
    }

    internal static void Step(Coroutine co) {
        co.frame = Time.frameCount;
        while (!co.done) {
            var e = co.stack.Peek();
            bool more;
            try { more = e.MoveNext(); }
            catch (Exception ex) { Debug.LogException(ex); co.done = true; return; }
            if (!more) { co.stack.Pop(); if (co.stack.Count == 0) co.done = true; continue; }
            var y = e.Current;
            if (y is IEnumerator n) { co.stack.Push(n); continue; }
            co.wait = y;
            if (y is WaitForSeconds w) co.until = Time.timeD + w.seconds;
            else if (y is WaitForSecondsRealtime r) co.until = Time.unscaledD + r.seconds;
            return;
        }
    }

    // destroys now: OnDisable, then OnDestroy for what was awake, then the object compares equal to null
    internal static void Kill(Object o) {
        if (o is null || o.dying) return;
        if (o is GameObject g) {
            var tree = g.Tree(true).ToList();
            foreach (var x in tree) x.dying = true;
            foreach (var x in tree) foreach (var c in x.comps.ToArray()) Refresh(c);
            foreach (var x in tree) foreach (var c in x.comps.ToArray()) if (c.awoken && !c.dying) Send(c, "OnDestroy");
            foreach (var x in tree) {
                foreach (var c in x.comps) c.dying = c.destroyed = true;
                x.destroyed = true; objects.Remove(x);
            }
            g.tr.parentT?.children.Remove(g.tr);
        } else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
        else if (o is Component c) {
            c.dying = true;
            Refresh(c);
            if (c.awoken) Send(c, "OnDestroy");
            if (c is MonoBehaviour m) m.StopAllCoroutines();
            c.go.comps.Remove(c);
            c.destroyed = true;
        } else o.dying = o.destroyed = true;
    }
}
}
