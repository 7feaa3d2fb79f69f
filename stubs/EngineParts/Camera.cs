// Stand-in for the game engine's Camera: a perspective projection from the field of view and the Screen size.
using System;

namespace UnityEngine {
public class Camera : Behaviour {
    [field: SerializeField] public float fieldOfView { get; set; } = 60;
    [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;
    public int pixelWidth => Screen.width;
    public int pixelHeight => Screen.height;
    public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1;

    public static Camera[] allCameras => Array.FindAll(FindObjectsOfType<Camera>(), c => c.enabled && c.gameObject.activeInHierarchy);
    public static int allCamerasCount => allCameras.Length;

    float TanHalf => (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180);

    // x, y from 0 to 1 across the view; z the distance in front of the camera.
    public Vector3 WorldToViewportPoint(Vector3 position) {
        var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
        float h = l.z * TanHalf;
        return new Vector3(l.x / (h * aspect) * 0.5f + 0.5f, l.y / h * 0.5f + 0.5f, l.z);
    }
    public Vector3 WorldToScreenPoint(Vector3 position) {
        var v = WorldToViewportPoint(position);
        return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
    }
    public Ray ViewportPointToRay(Vector3 position) {
        var dir = new Vector3((position.x * 2 - 1) * TanHalf * aspect, (position.y * 2 - 1) * TanHalf, 1);
        var rot = transform.rotation;
        return new Ray(transform.position + rot * (dir * nearClipPlane), rot * dir);
    }
    public Ray ScreenPointToRay(Vector3 position) =>
        ViewportPointToRay(new Vector3(position.x / Math.Max(1, pixelWidth), position.y / Math.Max(1, pixelHeight), 0));
}
}
