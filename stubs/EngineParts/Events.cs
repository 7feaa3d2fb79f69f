// Stand-in for the game engine's events (UnityEngine.Events: UnityAction, UnityEvent) and pointer events (UnityEngine.EventSystems): plain listener lists and data.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

// Listeners added at run time; like the engine's, they are not copied by Instantiate.
[Serializable] public abstract class UnityEventBase {
    List<Delegate> calls;
    protected void Add(Delegate d) { if (d != null) (calls ??= new List<Delegate>()).Add(d); }
    protected Delegate[] Calls => calls?.ToArray() ?? Array.Empty<Delegate>();
}
[Serializable] public class UnityEvent : UnityEventBase {
    public void AddListener(UnityAction call) => Add(call);
    public void Invoke() { foreach (UnityAction c in Calls) c(); }
}
[Serializable] public class UnityEvent<T0> : UnityEventBase {
    public void AddListener(UnityAction<T0> call) => Add(call);
    public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls) c(arg0); }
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
