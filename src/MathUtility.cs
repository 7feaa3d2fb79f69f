/*
 * Clamps an angle to a range after at most one 360-degree wrap.
 */
using UnityEngine;

public static class MathUtility
{
    public static float ClampAngle(float angle, float min, float max)
    {
        // -370 becomes -10 before the clamp is applied.
        if (angle < -360f) { angle += 360f; }
        if (angle > 360f) { angle -= 360f; }
        return Mathf.Clamp(angle, min, max);
    }
}
