/*
 * Each frame picks the visible, unblocked prop nearest the camera's view direction and turns the
 * sibling GameCamera toward it. The turn is proportional to the target's pixel distance from
 * screen centre. It is scaled by a near or far speed chosen from the player's world distance to
 * the target. An axis is dropped whenever the player's look input pushes the other way.
 * sourceCamera is read in Start from GameCamera.Source, which that component sets in its Awake.
 */
using UnityEngine;

[RequireComponent(typeof(GameCamera))]
public class AutoAim : MonoBehaviour
{
    [SerializeField]
    Transform player;
    [SerializeField]
    LayerMask obstacleLayer;

    GameCamera playerCamera;
    Camera sourceCamera;

    public float farAimSpeed = 1f;
    public float nearAimSpeed = 2f;
    public float nearDistance = 2f;

    public float maxAimDistance = 200f;

    /// <summary>
    /// One-slot buffer reused by RaycastNonAlloc; only whether any hit exists matters.
    /// </summary>
    RaycastHit[] obstacleHit = new RaycastHit[1];




    void Start()
    {
        playerCamera = GetComponent<GameCamera>();
        sourceCamera = playerCamera.Source;
    }

    void Update()
    {
        Prop target = FindNearestEnemy();

        if (target != null)
        {
            // Screen centre in pixels, e.g. (960, 540) on a 1920×1080 view.
            var screenOrigin = new Vector3(sourceCamera.pixelWidth * 0.5f, sourceCamera.pixelHeight * 0.5f);
            var screenPoint = sourceCamera.WorldToScreenPoint(target.Center);
            // Depth is zeroed so distance and direction below are measured in the screen plane
            // only.
            screenPoint.z = 0;

            float speed = farAimSpeed;
            float distance = Vector3.Distance(player.position, target.transform.position);
            if (distance < nearDistance)
            {
                speed = nearAimSpeed;
            }

            float screenDistance = (screenOrigin - screenPoint).magnitude;
            // maxAimDistance is in pixels: a target 200 px or more from centre gets no pull this
            // frame.
            if (screenDistance >= maxAimDistance)
            {
                return;
            }

            var input = GameInput.LookVector;

            Vector3 direction = (screenPoint - screenOrigin).normalized;
            // Each axis is cancelled when input opposes the pull, so the player can always steer
            // away; target right of centre with input.x < 0 zeroes x but keeps any y pull.
            if (direction.x < 0 && input.x > 0)
            {
                direction.x = 0;
            }
            else if (direction.x > 0 && input.x < 0)
            {
                direction.x = 0;
            }
            if (direction.y < 0 && input.y > 0)
            {
                direction.y = 0;
            }
            else if (direction.y > 0 && input.y < 0)
            {
                direction.y = 0;
            }

            // The step shrinks as the target nears centre; 100 px right at speed 1 and dt 0.02
            // adds 2 degrees. Screen y grows upward while Tilt grows downward, hence the minus on
            // the next line.
            playerCamera.Rotation += direction.x * screenDistance * speed * Time.deltaTime;
            playerCamera.Tilt += -direction.y * screenDistance * speed * Time.deltaTime;
        }
    }

    Prop FindNearestEnemy()
    {
        // -1 is the lowest possible dot, so any qualifying prop wins; with none, null is returned.
        float bestDot = -1f;
        Prop bestTarget = null;

        foreach (var prop in PlayersInGame.Props)
        {
            if (prop.Hidden)
            {
                continue;
            }

            Vector3 viewportPoint = sourceCamera.WorldToViewportPoint(prop.Center);
            // Keeps only props strictly inside the viewport and in front of the camera (z > 0).
            if (viewportPoint.x <= 0f || viewportPoint.x >= 1f || viewportPoint.y <= 0f || viewportPoint.y >= 1f || viewportPoint.z <= 0f)
            {
                continue;
            }

            // Any hit on obstacleLayer between the camera and the prop centre rules the prop out.
            bool obstructed = Physics.RaycastNonAlloc(sourceCamera.transform.position,
                                                      prop.Center - sourceCamera.transform.position,
                                                      obstacleHit,
                                                      Vector3.Distance(prop.Center, this.sourceCamera.transform.position),
                                                      this.obstacleLayer) > 0;
            if (obstructed)
            {
                continue;
            }

            Vector3 dir = prop.Center - playerCamera.transform.position;
            dir.Normalize();

            // The largest dot is the smallest angle from the view direction, so "nearest" is
            // angular, not by distance.
            float dot = Vector3.Dot(playerCamera.transform.forward, dir);
            if (dot > bestDot)
            {
                bestTarget = prop;
                bestDot = dot;
            }
        }

        return bestTarget;
    }
}
