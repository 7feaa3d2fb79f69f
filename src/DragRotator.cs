/*
 * Turns the object about its Y axis while dragged and eases it back to its starting rotation after
 * the drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragRotator : MonoBehaviour, IDragHandler, IEndDragHandler
{
    public float sensitivity = 3f;

    private Quaternion initialRotation;
    private Quaternion desiredRotation;

    private void Awake()
    {
        initialRotation = transform.rotation;
        desiredRotation = initialRotation;
    }

    private void Update()
    {
        transform.rotation = Quaternion.SlerpUnclamped(transform.rotation, desiredRotation, Time.deltaTime * sensitivity);
    }

    public void OnDrag(PointerEventData eventData)
    {
        var drag = eventData.delta;
        // One pixel of drag is 10 degrees, capped below 180 so the slerp still turns the chosen
        // way; 30 px gives 300, clamped to 179.
        drag.x = Mathf.Clamp(drag.x * 10f, -179f, 179f);

        desiredRotation = transform.rotation * Quaternion.Euler(0f, -drag.x, 0f);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        desiredRotation = initialRotation;
    }
}
