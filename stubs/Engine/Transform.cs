// Stand-in for the game engine's Transform and RectTransform: a parent/children hierarchy with real local/world math.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

public class Transform : Component, IEnumerable {
    internal Transform parentT;
    internal readonly List<Transform> children = new List<Transform>();
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent { get => parentT; set => SetParent(value, true); }
    public Transform root => parentT == null ? this : parentT.root;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    public Vector3 position { get => parentT == null ? localPosition : parentT.TransformPoint(localPosition); set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
    public Quaternion rotation { get => parentT == null ? localRotation : parentT.rotation * localRotation; set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
    /// <summary>
    /// Scales multiply axis by axis and ignore the parents' rotations, so a rotated, unevenly
    /// scaled parent gives a different value from Unity, whose lossyScale takes the rotation into
    /// account.
    /// </summary>
    public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public Vector3 TransformPoint(Vector3 p) { var q = localPosition + localRotation * Vector3.Scale(localScale, p); return parentT == null ? q : parentT.TransformPoint(q); }
    public Vector3 InverseTransformPoint(Vector3 p) {
        if (parentT != null) p = parentT.InverseTransformPoint(p);
        var q = Quaternion.Inverse(localRotation) * (p - localPosition);
        return new Vector3(Div(q.x, localScale.x), Div(q.y, localScale.y), Div(q.z, localScale.z));
    }
    static float Div(float a, float b) => b == 0 ? 0 : a / b;
    public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
    public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }

    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform p, bool worldPositionStays) {
        if (p == parentT) return;
        for (var t = p; t != null; t = t.parentT) if (t == this) return;
        bool wasActive = go.activeInHierarchy;
        Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
        parentT?.children.Remove(this);
        parentT = p;
        if (p != null) {
            p.children.Add(this);
            if (!go.isAsset && p.go.sceneData != null) Core.SetScene(go, p.go.sceneData);
        }
        if (worldPositionStays) {
            localPosition = pos; localRotation = rot; localScale = scale;
            if (p != null) {
                localPosition = p.InverseTransformPoint(pos); localRotation = Quaternion.Inverse(p.rotation) * rot;
                var ps = p.lossyScale; localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }
        if (wasActive != go.activeInHierarchy) Core.RefreshTree(go);
    }

    public int GetSiblingIndex() => parentT != null ? parentT.children.IndexOf(this) : Core.objects.FindAll(o => o.tr.parentT == null && o.sceneData == go.sceneData).IndexOf(go);
    public void SetSiblingIndex(int index) {
        // A root object is left where it is, unlike Unity, where this reorders it among the
        // scene's root objects.
        if (parentT == null) return;
        parentT.children.Remove(this);
        parentT.children.Insert(Mathf.Clamp(index, 0, parentT.children.Count), this);
    }
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    internal void ReplaceWith(Transform n) {
        n.localPosition = localPosition; n.localRotation = localRotation; n.localScale = localScale;
        n.parentT = parentT; n.children.AddRange(children);
        if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = n;
        foreach (var c in children) c.parentT = n;
        go.comps[go.comps.IndexOf(this)] = n; go.tr = n;
        dying = destroyed = true;
    }
}

/// <summary>
/// Adds nothing to Transform, unlike Unity's RectTransform, which has anchors, pivot, sizeDelta and
/// rect.
/// </summary>
public class RectTransform : Transform { }
}
