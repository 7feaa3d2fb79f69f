/*
 * Invokes the inspector-wired UnityEvent each time this component is disabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventTriggerOnDisable : MonoBehaviour
{
    [SerializeField] private UnityEvent onDisable;

    private void OnDisable()
    {
        onDisable.Invoke();
    }
}
