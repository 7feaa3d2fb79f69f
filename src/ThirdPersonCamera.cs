/*
 * Third-person camera that orbits a pivot at the base class's yaw and pitch. A sphere cast from
 * the pivot pulls it in when something on collisionLayer is in the way. Obstacles shorten the
 * distance at once, while freed space is regained gradually at rollbackSpeed.
 */
using UnityEngine;

public class ThirdPersonCamera : GameCamera
{
    [Header("3rd person")]
    [SerializeField]
    Transform pivot;
    [SerializeField]
    LayerMask collisionLayer;

    [Space]
    [SerializeField]
    float maxDistance = 3;
    [SerializeField]
    float rollbackSpeed = 5;

    [Space]
    [SerializeField]
    float collisionRadius = 0.05f;

    float distance;
    float adjustedDistance;




    protected override void InitializeCamera()
    {
        distance = adjustedDistance = maxDistance;
    }

    protected override void UpdateCameraTransform()
    {
        if (pivot == null)
        {
            return;
        }
        CheckCollision();
        // With rollbackSpeed 5 at 50 fps, t = 0.1, so a tenth of the gap is regained each frame.
        distance = Mathf.Lerp(distance, adjustedDistance, rollbackSpeed * Time.deltaTime);

        transform.position = GetAdjustedPosition();
        transform.rotation = Quaternion.Euler(vertical, horizontal, 0f);
    }

    /// <summary>
    /// Full distance is restored first so the transform placed by the base call sits at
    /// maxDistance.
    /// </summary>
    public override void ResetCamera()
    {
        distance = adjustedDistance = maxDistance;
        base.ResetCamera();
    }

    void CheckCollision()
    {
        Vector3 rawPosition = GetRawPosition();
        Vector3 dir = (rawPosition - pivot.position).normalized;
        RaycastHit hit;
        // The cast runs along the unobstructed camera direction up to maxDistance; a hit on the
        // pivot itself is ignored.
        if (Physics.SphereCast(pivot.position, collisionRadius, dir, out hit, maxDistance, collisionLayer) && hit.transform != pivot)
        {
            adjustedDistance = hit.distance;
        }
        else
        {
            adjustedDistance = maxDistance;
        }
        // Moving inward is applied at once so the camera does not pass through the obstacle; only
        // moving back out is smoothed.
        if (adjustedDistance < distance)
        {
            distance = adjustedDistance;
        }
    }

    Vector3 GetRawPosition()
    {
        var displace = new Vector3(0f, 0f, -maxDistance);
        var rotation = Quaternion.Euler(vertical, horizontal, 0);
        return rotation * displace + pivot.position;
    }

    Vector3 GetAdjustedPosition()
    {
        var displace = new Vector3(0f, 0f, -distance);
        var rotation = Quaternion.Euler(vertical, horizontal, 0);
        return rotation * displace + pivot.position;
    }
}
