/*
 * Drives a CharacterController from input on the owning client, and on other clients glides the
 * transform toward positions received over the network. Update picks the path from isMine, which
 * OnInstantiate sets; until that call isMine is false, so the object only interpolates.
 * SerializeState writes position, moving and grounded on the owner and reads them elsewhere. Each
 * packet it reads restarts the interpolation from the current position.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class PlayerMovement : MonoBehaviour {

   /// <summary>
   /// A received position farther than this from the current one is snapped to instead of blended
   /// toward.
   /// </summary>
   private const float MaxNetworkDistance = 2.0f;
   [SerializeField] private float speed = 6.0f;
   [SerializeField] private float jumpSpeed = 8.0f;
   [SerializeField] private float gravity = 20.0f;

   public bool InputJump { get; set; }
   public Vector3 InputMoveDirection { get; set; }

   private bool isMine;

   private CharacterController controller;
   private float speedMultiplier = 1.0f;

   private float networkFraction;
   private Vector3 clientPosition;
   private Vector3 networkPosition;

   private bool jumping;
   private float velocityY;

   private bool moving;
   private bool grounded;

   public bool Moving {
      get {
         return moving;
      }
   }

   public bool Grounded {
      get {
         return grounded;
      }
   }

   public float SpeedMultiplier {
      get {
         return speedMultiplier;
      }
      set {
         speedMultiplier = value;
      }
   }

   private void Awake() {
      controller = GetComponent<CharacterController>();
      clientPosition = networkPosition = transform.position;
   }

   private void Update() {
      if (isMine) {
         UpdatePosition();
      } else {
         UpdateNetworkedPosition();
      }
   }

   public void OnInstantiate(PhotonView photonView) {
      isMine = photonView.isMine;
   }

   public void SerializeState(PhotonStream stream) {
      if (stream.isWriting) {
         stream.SendNext(transform.position);
         stream.SendNext(moving);
         stream.SendNext(grounded);
      } else {
         // Restart the blend from where the object stands now, so a new packet never makes it jump
         // back to the previous start point.
         networkFraction = 0;
         clientPosition = transform.position;
         networkPosition = (Vector3) stream.ReceiveNext();
         moving = (bool) stream.ReceiveNext();
         grounded = (bool) stream.ReceiveNext();
         // Example: the object is at (0,0,0) and (3,0,0) arrives; the distance 3 exceeds 2, so it
         // teleports.
         if (Vector3.Distance(clientPosition, networkPosition) > MaxNetworkDistance) {
            clientPosition = networkPosition;
            transform.position = networkPosition;
         }
      }
   }

   private void UpdatePosition() {
      var moveDir = InputMoveDirection;
      moveDir *= speed * speedMultiplier;
      // While grounded, vertical speed resets. A jump fires once per press, because jumping stays
      // true until InputJump is released.
      if (controller.isGrounded) {
         velocityY = 0;
         if (InputJump && !jumping) {
            jumping = true;
            velocityY = jumpSpeed;
         } else if (!InputJump) {
            jumping = false;
         }
      }
      // Gravity is applied even when grounded, so every frame still moves the controller slightly
      // downward.
      velocityY += (-gravity * Time.deltaTime);
      moveDir.y = velocityY;

      var flags = controller.Move(moveDir * Time.deltaTime);

      // Bumping a ceiling or landing cancels vertical speed, so it does not keep building while
      // the controller is blocked.
      var hitCeilingOrGround = (flags & CollisionFlags.Above) != 0 || (flags & CollisionFlags.Below) != 0;
      if (hitCeilingOrGround) {
         velocityY = 0.0f;
      }

      var velocity = controller.velocity;
      moving = velocity.x != 0 || velocity.z != 0;
      grounded = controller.isGrounded;
   }

   private void UpdateNetworkedPosition() {
      // The fraction grows by 9 per second, so a blend finishes in about 0.11 s. Lerp clamps
      // anything past 1 to the target.
      networkFraction += Time.deltaTime * 9;
      transform.position = Vector3.Lerp(clientPosition, networkPosition, networkFraction);
   }
   
}
