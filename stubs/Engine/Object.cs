// Stand-in for the game engine's UnityEngine.Object: names, null-on-destroy, Instantiate (hierarchy clone), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
public class Object {
    internal bool dying, destroyed;
    public virtual string name { get; set; }
    public override string ToString() => name + " (" + GetType().FullName + ")";
    static bool Dead(Object o) => o is null || o.destroyed;
    public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !Dead(o);
    public override bool Equals(object o) => o is Object u ? this == u : o is null && destroyed;
    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

    public static void Destroy(Object obj, float t = 0) { if (!Dead(obj)) Core.destroyQueue.Add((obj, Time.timeD + t)); }
    public static void DontDestroyOnLoad(Object target) {
        var go = target as GameObject ?? (target as Component)?.gameObject;
        // This stub moves the whole hierarchy of the target's root to the persistent scene, while
        // Unity applies DontDestroyOnLoad only to root objects and warns for others.
        if (go != null && !go.isAsset) Core.SetScene(go.tr.root.gameObject, SceneManagement.SceneData.DontDestroy);
    }

    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
    public static Object[] FindObjectsOfType(Type type, bool includeInactive = false) {
        var gos = Core.objects.Where(g => !g.dying && (includeInactive || g.activeInHierarchy)).ToList();
        // Asking for Object, or any other base type of GameObject, returns only game objects in
        // this stub, whereas Unity also returns components and other loaded objects.
        if (type.IsAssignableFrom(typeof(GameObject))) return gos.ToArray();
        return gos.SelectMany(g => g.comps).Where(c => !c.dying && type.IsInstanceOfType(c)).ToArray();
    }

    public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, null, null);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null, null);
    public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => Clone(original, parent, instantiateInWorldSpace, null, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, true, position, rotation);

    static T Clone<T>(T original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot) where T : Object {
        if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        if (original is ScriptableObject) { var so = (T)Activator.CreateInstance(original.GetType(), true); Cloner.CopyFields(original, so, new Dictionary<Object, Object>()); so.name = original.name + "(Clone)"; return so; }
        var src = original as GameObject ?? (original as Component)?.gameObject ?? throw new ArgumentException("Cannot instantiate " + original.GetType().Name);
        var map = new Dictionary<Object, Object>();
        var made = new List<(Component from, Component to)>();
        var root = CloneTree(src, map, made);
        root.name = src.name + "(Clone)";
        Core.pendingDepth++;
        try {
            foreach (var (from, to) in made) Cloner.CopyFields(from, to, map);
            var t = root.tr;
            if (parent == null) { t.localPosition = src.tr.position; t.localRotation = src.tr.rotation; }
            else t.SetParent(parent, worldSpace);
            if (pos.HasValue) t.position = pos.Value;
            if (rot.HasValue) t.rotation = rot.Value;
        } finally { Core.pendingDepth--; }
        if (Core.pendingDepth == 0) Core.FlushPending();
        return (T)map[original];
    }

    static GameObject CloneTree(GameObject s, Dictionary<Object, Object> map, List<(Component, Component)> made) {
        Core.pendingDepth++;
        try {
            var g = new GameObject(s.name, s.tr is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { tag = s.tag, layer = s.layer, active = s.active };
            map[s] = g; map[s.tr] = g.tr;
            g.tr.localPosition = s.tr.localPosition; g.tr.localRotation = s.tr.localRotation; g.tr.localScale = s.tr.localScale;
            made.Add((s.tr, g.tr));
            foreach (var c in s.comps.ToArray()) {
                if (c is Transform || c.dying) continue;
                var n = Core.Construct(g, c.GetType());
                g.comps.Add(n); Core.Added(n);
                map[c] = n; made.Add((c, n));
            }
            foreach (var child in s.tr.children) {
                var cg = CloneTree(child.gameObject, map, made);
                cg.tr.parentT = g.tr; g.tr.children.Add(cg.tr);
            }
            return g;
        } finally { Core.pendingDepth--; }
    }
}

public class ScriptableObject : Object {
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    /// <summary>
    /// This stub only constructs the object by reflection, unlike Unity, where CreateInstance also
    /// calls the new object's Awake and OnEnable.
    /// </summary>
    public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
}

// copies what the engine serializes: public or [SerializeField] fields (every field of the stand-ins' own component types),
// [Serializable] classes, arrays and lists deep; references into the cloned hierarchy go to the clones
static class Cloner {
    static readonly Assembly engine = typeof(Object).Assembly;
    static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

    static FieldInfo[] Fields(Type type) {
        if (cache.TryGetValue(type, out var f)) return f;
        var list = new List<FieldInfo>();
        for (var t = type; t != null && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(Transform) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!fi.IsInitOnly && !fi.IsDefined(typeof(NonSerializedAttribute)) && (fi.IsPublic || fi.IsDefined(typeof(SerializeField)) || t.Assembly == engine) && Serializable(fi.FieldType))
                    list.Add(fi);
        return cache[type] = list.ToArray();
    }

    static bool Serializable(Type t) {
        if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
        if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
        if (t.IsValueType) return !t.IsGenericType;
        var asm = t.Assembly.GetName().Name;
        return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t) && !asm.StartsWith("System") && asm != "Newtonsoft.Json";
    }

    internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0) {
        if (from is Behaviour b) ((Behaviour)to).enabledFlag = b.enabledFlag;
        foreach (var f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, depth));
    }

    static object Copy(object v, Type type, Dictionary<Object, Object> map, int depth) {
        switch (v) {
            case null: return null;
            case Object o: return map.TryGetValue(o, out var m) ? m : o;
            case string _: return v;
            case Array a: {
                var e = type.GetElementType() ?? a.GetType().GetElementType();
                var n = Array.CreateInstance(e, a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), e, map, depth), i);
                return n;
            }
            case IList l when v.GetType().IsGenericType: {
                var e = v.GetType().GetGenericArguments()[0];
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) n.Add(Copy(x, e, map, depth));
                return n;
            }
        }
        var t = v.GetType();
        if (t.IsPrimitive || t.IsEnum || depth > 10) return v;
        if (t.IsValueType && t.Assembly == engine) return v;
        var c = t.IsValueType ? v : (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t));
        CopyFields(v, c, map, depth + 1);
        return c;
    }
}
}
