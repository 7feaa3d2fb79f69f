/*
 * Reads the raw mouse, keyboard and axis input for player control. Look input applies the
 * sensitivity and vertical-inversion settings from LocalPrefs on every read, so changes take
 * effect at once.
 */
using UnityEngine;

public static class GameInput
{
    public static Vector2 LookVector
    {
        get
        {
            var prefs = LocalPrefs.Default;
            var y = Input.GetAxis("Mouse Y");
            // With a sensitivity of 2 and inversion on, a mouse move of (0.5, 0.3) gives (1,
            // -0.6).
            return new Vector2(Input.GetAxis("Mouse X"), prefs.VerticalInversion ? -y : y) * prefs.TouchSensitivity;
        }
    }

    public static Vector2 MoveVector
    {
        get { return new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")); }
    }

    public static bool IsFiring() { return Input.GetMouseButton(0); }

    /// <summary>
    /// Reload, ability and disguise are true only in the frame the key goes down, while fire, jump
    /// and rotate stay true while held.
    /// </summary>
    public static bool IsReload() { return Input.GetKeyDown(KeyCode.R); }

    public static bool IsJump() { return Input.GetKey(KeyCode.Space); }

    public static bool IsUseAbility() { return Input.GetKeyDown(KeyCode.Q); }

    public static bool IsDisguise() { return Input.GetKeyDown(KeyCode.E); }

    public static bool IsRotating() { return Input.GetMouseButton(1); }
}
