/*
 * Turns the owning player's input into hunter actions. Each frame it finds the prop under an
 * on-screen aim point, then passes look and shoot rays, movement, jumping, firing, reloading and
 * grenade throws to HunterVisuals, HunterShooting and PlayerMovement. Clients that do not own the
 * hunter disable this component and the camera's auto-aim. Debug builds can force offline mode and
 * set the hunter up locally.
 */
using UnityEngine;

public class HunterControl : MonoBehaviour {
  [SerializeField] private GameCamera playerCamera = null;
  [SerializeField] private LayerMask enemyLayer = default;
  [SerializeField] private bool autoAiming = true;
  [SerializeField] private bool autoShooting = true;

  [Header("Debug")]
  [SerializeField] private RectTransform aim = null;
  [SerializeField] private HunterDefaultData defaults = null;

  private Hunter hunter;
  private HunterVisuals hunterVisuals;
  private HunterShooting hunterShooting;
  private PlayerMovement hunterMovement;
  private Transform cameraTransform;
  private AutoAim autoAim;
  private Prop aimedProp;

  public bool AutoAim {
    get => autoAim.enabled;
    set => autoAim.enabled = value;
  }
  public bool AutoShoot {
    get;
    set;
  }
  public bool CanUseAbility {
    get;
    set;
  }

  public Prop AimedProp {
    get => aimedProp;
  }
  public RectTransform Aim {
    get { return aim; }
    set { aim = value; }
  }

  public event System.Action OnAbilityUsed;

  private void Awake() {
    autoAim = playerCamera.GetComponent<AutoAim>();
    // All three start enabled; the inspector flags replace the two auto settings only in debug
    // builds, in Start.
    this.AutoAim = true;
    this.AutoShoot = true;
    this.CanUseAbility = true;
  }

  private void Start() {
    // DebugMode runs before the ownership check, so offline components already hold default data
    // when they are read below.
    if (Debug.isDebugBuild) {
      DebugMode();
      this.AutoAim = autoAiming;
      this.AutoShoot = autoShooting;
    }

    var photonView = GetComponent<PhotonView>();
    // Only the owner drives this hunter; remote copies stop here with this component and auto-aim
    // turned off.
    if (!photonView.isMine) {
      this.enabled = false;
      this.autoAim.enabled = false;
      return;
    }

    hunter = GetComponent<Hunter>();
    hunterVisuals = GetComponent<HunterVisuals>();
    hunterShooting = GetComponent<HunterShooting>();
    hunterMovement = GetComponent<PlayerMovement>();
    cameraTransform = playerCamera.transform;

    hunter.CameraMode = PlayerCameraMode.Controlled;

    var aimRay = GetAimRay();
    hunterVisuals.InputLookRay = aimRay;
    hunterShooting.InputShootRay = aimRay;
  }

  private void Update() {
    // Aim is updated first, so auto-fire in HandleInput acts on the prop found in this frame.
    UpdateAim();
    HandleInput();
  }

  private void OnDestroy() {
    // In offline debug sessions the player camera is turned back on and unparented, keeping its
    // world position.
    if (Debug.isDebugBuild && PhotonNetwork.offlineMode) {
      playerCamera.gameObject.SetActive(true);
      playerCamera.transform.SetParent(null, true);
    }
  }

  private void UpdateAim() {
    if (aim == null) {
      Debug.LogErrorFormat("Set aim in '{0}'!", typeof(HunterControl));
      return;
    }

    // The ray is limited to enemyLayer and the held weapon's range. A hit counts only if its
    // transform is tagged "Player"; the Prop is then searched from there upward. Any miss clears
    // aimedProp.
    var aimRay = playerCamera.Source.ScreenPointToRay(aim.position);
    var weapon = hunterShooting.WeaponInHand;
    RaycastHit hit;
    var hasHit = Physics.Raycast(aimRay, out hit, weapon.Range, enemyLayer);
    if (hasHit && hit.transform.tag == "Player") {
      aimedProp = hit.transform.GetComponentInParent<Prop>();
    } else {
      aimedProp = null;
    }
  }

  private void HandleInput() {
    // A polymorphed hunter gets no movement, and the method returns before aiming, ability, firing
    // and reload.
    if (hunter.Polymorphed) {
      hunterMovement.InputJump = false;
      hunterMovement.InputMoveDirection = Vector3.zero;
      return;
    }

    var aimRay = GetAimRay();
    hunterVisuals.InputLookRay = aimRay;
    hunterShooting.InputShootRay = aimRay;

    if (CanUseAbility && GameInput.IsUseAbility()) {
      UseAbility();
    }

    // Fires while the button is held, or with AutoShoot on while an aimed prop exists and is not
    // Hidden.
    if (GameInput.IsFiring() || (AutoShoot && aimedProp != null && !aimedProp.Hidden)) {
      hunterShooting.Firing();
    }

    if (GameInput.IsReload()) {
      hunterShooting.TryReload();
    }

    hunterMovement.InputJump = GameInput.IsJump();
    var moveVector = GameInput.MoveVector;
    // Small non-zero input is raised to length 0.4: (0.1, 0.1), length 0.14, becomes about (0.28,
    // 0.28). A zero vector stays zero.
    if (moveVector.magnitude < 0.4f) {
      moveVector = moveVector.normalized * 0.4f;
    }
    hunterVisuals.InputMoveVector = moveVector;
    hunterMovement.InputMoveDirection = GetMoveDirection(moveVector);
  }

  private void UseAbility() {
    if (hunterVisuals.View.IsHandsBusy) {
      return;
    }
    hunterShooting.ThrowGrenade();
    if (OnAbilityUsed != null) {
      OnAbilityUsed();
    }
  }

  private Vector3 GetMoveDirection(Vector2 moveVector) {
    // Camera forward and right are flattened to the horizontal plane and scaled by the stick's y
    // and x. The sum is capped at 1, so a diagonal of length 1.41 becomes 1.
    var forward = cameraTransform.forward;
    forward.y = 0;
    forward = forward.normalized * moveVector.y;
    var right = cameraTransform.right;
    right.y = 0;
    right = right.normalized * moveVector.x;
    return Vector3.ClampMagnitude(forward + right, 1);
  }

  private Ray GetAimRay() {
    // Slides the camera ray's origin along the ray to the point nearest the hunter's center, so
    // look and shoot rays start level with the hunter. The direction is unchanged.
    var aimRay = playerCamera.Source.ScreenPointToRay(aim.position);
    var centerVector = hunter.Center - aimRay.origin;
    var projectedCenterVector = Vector3.Project(centerVector, aimRay.direction);
    aimRay.origin += projectedCenterVector;
    return aimRay;
  }

  #region Debug
  private void DebugMode() {
    // With no connection, Photon switches to offline mode. Each component's OnInstantiate is then
    // called with the default skin and weapon names.
    if (!PhotonNetwork.connected) {
      PhotonNetwork.offlineMode = true;
    }

    if (PhotonNetwork.offlineMode) {
      Cursor.lockState = CursorLockMode.Locked;

      var photonView = GetComponent<PhotonView>();
      var hunterData = new HunterData {
        nickname = "My Hunter",
        skin = defaults.skin.name,
        weapon = defaults.weapon.name,
      };
      GetComponent<Hunter>().OnInstantiate(photonView, hunterData);
      GetComponent<HunterVisuals>().OnInstantiate(photonView, hunterData);
      GetComponent<HunterShooting>().OnInstantiate(photonView, hunterData);
      GetComponent<PlayerMovement>().OnInstantiate(photonView);
    }
  }

  [System.Serializable]
  public class HunterDefaultData {
    public SkinItem skin;
    public WeaponItem weapon;
  }
  #endregion
}
