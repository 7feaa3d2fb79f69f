// Stand-in for the game engine's events (UnityEngine.Events: UnityAction, UnityEvent) and pointer events (UnityEngine.EventSystems): plain listener lists and data.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

// Listeners added at run time; like the engine's, they are not copied by Instantiate. Persistent calls (an object's
// method by name, as a scene or prefab file holds them: Host.AddPersistentListener) are, onto the clone's object, and run first.
[Serializable] public abstract class UnityEventBase {
    [Serializable] class PersistentCall { public Object target; public string method; }
    List<Delegate> calls;
    List<PersistentCall> persistent;
    protected void Add(Delegate d) { if (d != null) (calls ??= new List<Delegate>()).Add(d); }
    internal void AddPersistent(Object target, string method) => (persistent ??= new List<PersistentCall>()).Add(new PersistentCall { target = target, method = method });
    protected Delegate[] Calls<T>() where T : Delegate {
        var all = new List<Delegate>();
        foreach (var p in persistent ?? new List<PersistentCall>()) all.Add(Delegate.CreateDelegate(typeof(T), p.target, p.method));
        if (calls != null) all.AddRange(calls);
        return all.ToArray();
    }
}
[Serializable] public class UnityEvent : UnityEventBase {
    public void AddListener(UnityAction call) => Add(call);
    public void Invoke() { foreach (UnityAction c in Calls<UnityAction>()) c(); }
}
[Serializable] public class UnityEvent<T0> : UnityEventBase {
    public void AddListener(UnityAction<T0> call) => Add(call);
    public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls<UnityAction<T0>>()) c(arg0); }
}
}

namespace UnityEngine.EventSystems {
public abstract class UIBehaviour : MonoBehaviour { }
public class EventSystem : UIBehaviour {
    public static EventSystem current { get; set; }
}
public class BaseEventData {
    public BaseEventData(EventSystem eventSystem) { }
}
public class PointerEventData : BaseEventData {
    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    public Vector2 delta { get; set; }
}
public interface IEventSystemHandler { }
public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
