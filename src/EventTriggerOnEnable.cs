/*
 * Invokes the inspector-wired UnityEvent each time this component is enabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventTriggerOnEnable : MonoBehaviour
{
    [SerializeField] private UnityEvent onEnable;

    private void OnEnable()
    {
        onEnable.Invoke();
    }
}
