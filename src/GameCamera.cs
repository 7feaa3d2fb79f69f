/*
 * Abstract orbit camera base that keeps current and desired yaw (horizontal) and pitch (vertical).
 * Each Update adds look input to the desired angles while CanControl is set. It then clamps both
 * angles to the limits, eases the current angles toward them and lets the subclass place the
 * transform. Setting Rotation or Tilt writes current and desired together, so the camera jumps
 * instead of easing. Subclasses supply InitializeCamera, which runs once in Awake after Source is
 * cached, and UpdateCameraTransform.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public abstract class GameCamera : MonoBehaviour
{
    public bool CanControl
    {
        get { return canControl; }
        set { canControl = value; }
    }
    public Camera Source { get; private set; }

    public float HorizontalMin { get { return horizontalMin; } }
    public float HorizontalMax { get { return horizontalMax; } }
    public float VerticalMin { get { return verticalMin; } }
    public float VerticalMax { get { return verticalMax; } }

    public float Tilt
    {
        get { return vertical; }
        set { vertical = desiredVertical = value; }
    }

    public float Rotation
    {
        get { return horizontal; }
        set { horizontal = desiredHorizontal = value; }
    }

    [SerializeField]
    protected float rotationSpeed = 15f;

    [Header("Limits")]
    [SerializeField]
    protected float horizontalMin = -360f;
    [SerializeField]
    protected float horizontalMax = 360f;

    [Space]
    [SerializeField]
    protected float verticalMin = -40f;
    [SerializeField]
    protected float verticalMax = 85f;

    protected float horizontal;
    protected float vertical;
    float desiredHorizontal;
    float desiredVertical;
    bool canControl = true;




    void Awake()
    {
        Source = GetComponent<Camera>();
        InitializeCamera();
    }

    void Update()
    {
        if (CanControl)
        {
            HandleInput();
        }
        ClampAndSmooth();
        UpdateCameraTransform();
    }

    public virtual void ResetCamera()
    {
        ClampAndSmooth();
        UpdateCameraTransform();
    }

    /// <summary>
    /// The window is 2×limit wide and ends at origin+limit: origin 90 with limit 45 gives max 135
    /// and min 45, each passed through ClampAngle.
    /// </summary>
    public void SetHorizontalLimit(float origin, float limit)
    {
        float max = MathUtility.ClampAngle(origin + limit, -360f, 360f);
        float min = MathUtility.ClampAngle(max - limit * 2, -360f, 360f);

        horizontalMin = min;
        horizontalMax = max;
    }




    void HandleInput()
    {
        Vector2 input = GameInput.LookVector;

        desiredHorizontal += input.x;
        // Pitch is subtracted because positive look input should lower the pitch angle.
        desiredVertical -= input.y;
    }

    void ClampAndSmooth()
    {
        // Targets are clamped before easing so the lerp never heads past a limit.
        desiredHorizontal = MathUtility.ClampAngle(desiredHorizontal, horizontalMin, horizontalMax);
        desiredVertical = MathUtility.ClampAngle(desiredVertical, verticalMin, verticalMax);

        // With rotationSpeed 15 at 60 fps, t = 0.25, so a quarter of the remaining gap closes each
        // frame.
        horizontal = Mathf.LerpAngle(horizontal, desiredHorizontal, rotationSpeed * Time.deltaTime);
        vertical = Mathf.LerpAngle(vertical, desiredVertical, rotationSpeed * Time.deltaTime);

        // Clamped again because LerpAngle takes the shortest way round and can return values
        // outside the window.
        horizontal = MathUtility.ClampAngle(horizontal, horizontalMin, horizontalMax);
        vertical = MathUtility.ClampAngle(vertical, verticalMin, verticalMax);
    }

    protected abstract void InitializeCamera();
    protected abstract void UpdateCameraTransform();
}
