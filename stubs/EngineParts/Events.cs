// Stand-in for the game engine's events (UnityEngine.Events: UnityAction, UnityEvent) and pointer events (UnityEngine.EventSystems): plain listener lists and data.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);
public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

// Listeners added at run time; like the engine's, they are not copied by Instantiate.
[Serializable] public abstract class UnityEventBase {
    List<Delegate> calls;
    protected void Add(Delegate d) { if (d != null) (calls ??= new List<Delegate>()).Add(d); }
    protected void Remove(Delegate d) => calls?.Remove(d);
    protected Delegate[] Calls => calls?.ToArray() ?? Array.Empty<Delegate>();
    public void RemoveAllListeners() => calls?.Clear();
}
[Serializable] public class UnityEvent : UnityEventBase {
    public void AddListener(UnityAction call) => Add(call);
    public void RemoveListener(UnityAction call) => Remove(call);
    public void Invoke() { foreach (UnityAction c in Calls) c(); }
}
[Serializable] public class UnityEvent<T0> : UnityEventBase {
    public void AddListener(UnityAction<T0> call) => Add(call);
    public void RemoveListener(UnityAction<T0> call) => Remove(call);
    public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls) c(arg0); }
}
[Serializable] public class UnityEvent<T0, T1> : UnityEventBase {
    public void AddListener(UnityAction<T0, T1> call) => Add(call);
    public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
    public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> c in Calls) c(arg0, arg1); }
}
}

namespace UnityEngine.EventSystems {
public abstract class UIBehaviour : MonoBehaviour { }
public class EventSystem : UIBehaviour {
    public static EventSystem current { get; set; }
}
public class BaseEventData {
    public BaseEventData(EventSystem eventSystem) { }
    public bool used { get; private set; }
    public void Use() => used = true;
}
public class PointerEventData : BaseEventData {
    public enum InputButton { Left, Right, Middle }
    public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    public Vector2 position { get; set; }
    public Vector2 delta { get; set; }
    public Vector2 pressPosition { get; set; }
    public InputButton button { get; set; }
    public int clickCount { get; set; }
}
public interface IEventSystemHandler { }
public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
