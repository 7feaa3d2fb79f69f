// Stand-in for the game engine's object model (GameObject, Component, Behaviour): plain in-process, for running the game code without the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
public sealed class GameObject : Object {
    internal readonly List<Component> comps = new List<Component>();
    internal bool active = true, isAsset;
    internal SceneData sceneData;
    internal Transform tr;
    [ThreadStatic] internal static GameObject constructing;
    /// <summary>
    /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is not
    /// defined in the project.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    /// <summary>
    /// Any int is stored as the layer here, while Unity logs an error for a layer outside 0 to 31.
    /// </summary>
    public int layer { get; set; }

    public GameObject(string name, params Type[] components) {
        base.name = name;
        isAsset = Core.assetDepth > 0;
        sceneData = isAsset ? null : Core.CurrentScene;
        if (!isAsset) Core.objects.Add(this);
        tr = (Transform)Core.Construct(this, components.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? typeof(RectTransform) : typeof(Transform));
        comps.Add(tr);
        foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
    }

    public Transform transform => tr;
    public bool activeSelf => active;
    public bool activeInHierarchy => active && !dying && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value) {
        if (active == value) return;
        active = value;
        Core.RefreshTree(this);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type) {
        foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            if (r.m_Type0 != null && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
        if (typeof(RectTransform).IsAssignableFrom(type) && !(tr is RectTransform)) { tr.ReplaceWith((RectTransform)Core.Construct(this, type)); return tr; }
        if (typeof(Transform).IsAssignableFrom(type)) return tr;
        var c = Core.Construct(this, type);
        comps.Add(c);
        Core.Added(c);
        return c;
    }

    internal IEnumerable<Component> Live => comps.Where(c => !c.dying);
    public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);
    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
    public T[] GetComponents<T>() => Live.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.Live.OfType<T>()).ToArray();
    public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
    public Component GetComponentInParent(Type type, bool includeInactive = false) {
        for (var t = tr; t != null; t = t.parent)
            if (includeInactive || t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent(type); if (c != null) return c; }
        return null;
    }
    // depth first, self first; inactive objects (and what is under them) are skipped unless asked
    internal IEnumerable<GameObject> Tree(bool includeInactive) {
        if (!includeInactive && !activeInHierarchy) yield break;
        yield return this;
        foreach (var c in tr.children.ToArray()) foreach (var g in c.gameObject.Tree(includeInactive)) yield return g;
    }
}

public class Component : Object {
    internal GameObject go;
    internal bool awoken, live, started, held;
    protected Component() { go = GameObject.constructing; }
    public GameObject gameObject => go;
    public Transform transform => go?.tr;
    public override string name { get => go?.name; set { if (go != null) go.name = value; } }
    public string tag { get => go.tag; set => go.tag = value; }
    public T GetComponent<T>() => go.GetComponent<T>();
    public T[] GetComponents<T>() => go.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
}

public class Behaviour : Component {
    internal bool enabledFlag = true;
    public bool enabled { get => enabledFlag; set { if (enabledFlag == value) return; enabledFlag = value; Core.Refresh(this); } }
}
}
