/*
 * Turns local input into actions for the owning prop: aiming at disguise targets, disguising,
 * using the ability, rotating the model, and feeding jump and move input to PlayerMovement. Start
 * disables the component on copies owned by other players and hands the owner control of the
 * camera. In debug builds, Start first forces offline mode when not connected and makes the
 * instantiation calls Photon would otherwise make. Each frame, UpdateAim runs before HandleInput,
 * so TryDisguise acts on the current frame's target.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PropControl : MonoBehaviour {

	[SerializeField] private GameCamera playerCamera;
	[SerializeField] private LayerMask disguiseLayer;

	[Header("Debug"), SerializeField] private RectTransform aim;

	[SerializeField] private float rotationSensitivity = 3.0f;
	
	[Space, SerializeField] private float disguiseDistance = 3.0f;

	private Prop prop;
	private PropVisuals propVisuals;
	private PlayerMovement propMovement;

	private Transform cameraTransform;

	private PropItem aimedPropItem;

	public event Action OnAbilityUsed;

	public bool CanUseAbility { get; set; }

	public PropItem AimedPropItem => aimedPropItem;

	public RectTransform Aim {
		get {
			return aim;
		}
		set {
			aim = value;
		}
	}

	private void Awake() {
		// The ability starts usable; other code can switch it off through the property.
		CanUseAbility = true;
	}

	private void Start() {
		if (Debug.isDebugBuild) {
			DebugMode();
		}

		var photonView = GetComponent<PhotonView>();
		// On other players' copies the component stops here, so prop, propVisuals and propMovement
		// stay null there.
		if (!photonView.isMine) {
			enabled = false;
			return;
		}

		prop = GetComponent<Prop>();

		propVisuals = GetComponent<PropVisuals>();
		propMovement = GetComponent<PlayerMovement>();

		cameraTransform = playerCamera.transform;
		prop.CameraMode = PlayerCameraMode.Controlled;
	}

	private void Update() {
		UpdateAim();
		HandleInput();

		if (aim == null) {
			return;
		}

		var ray = GetAimRay();
		Debug.DrawLine(ray.origin, ray.origin + ray.direction * 2);
	}

	private void OnDestroy() {
		if (Debug.isDebugBuild && PhotonNetwork.offlineMode) {
			playerCamera.transform.SetParent(null, true);
		}
	}

	private void UpdateAim() {
		if (aim == null) {
			Debug.LogErrorFormat("Set aim in '{0}'!", typeof(PropControl));
			return;
		}

		var ray = GetAimRay();
		
		var touchSomethingNear = Physics.Raycast(ray, out RaycastHit hit, disguiseDistance, disguiseLayer);
		if (touchSomethingNear) {
			var propItemTransform = hit.transform;

			// A hit on a child of a "Prop"-tagged object resolves to that parent.
			if (propItemTransform.parent != null && propItemTransform.parent.tag == "Prop") {
				propItemTransform = propItemTransform.parent;
			}
			
			if (propItemTransform.tag == "Prop") {
				aimedPropItem = propItemTransform.GetComponent<PropItem>();
			} else {
				aimedPropItem = null;
			}
		} else {
			aimedPropItem = null;
		}
	}

	private void HandleInput() {
		if (CanUseAbility && GameInput.IsUseAbility()) {
			UseAbility();
		}

		if (GameInput.IsDisguise()) {
			TryDisguise();
		}

		if (GameInput.IsRotating()) {
			// While rotating, look input turns the prop model instead of the camera.
			playerCamera.CanControl = false;
			propVisuals.Rotate(GameInput.LookVector.x * rotationSensitivity);
		} else {
			playerCamera.CanControl = true;
		}

		propMovement.InputJump = GameInput.IsJump();
		propMovement.InputMoveDirection = GetMoveDirection(GameInput.MoveVector);
	}

	private void UseAbility() {
		prop.PolymorphHunters();

		if (OnAbilityUsed != null) {
			OnAbilityUsed();
		}
	}

	private void TryDisguise() {
		if (aimedPropItem != null && prop.CanDisguise(aimedPropItem)) {
			prop.Disguise(aimedPropItem);
		}
	}

	private Vector3 GetMoveDirection(Vector2 moveVector) {
		var forward = cameraTransform.forward;
		// Flattening the camera axes keeps movement horizontal whatever the camera pitch.
		forward.y = 0;
		forward = forward.normalized * moveVector.y;

		var right = cameraTransform.right;
		right.y = 0;
		right = right.normalized * moveVector.x;

		// Example: input (1,1) sums to a length of about 1.41, which is clamped to 1, so diagonal
		// movement is no faster.
		return Vector3.ClampMagnitude(forward + right, 1);
	}

	private Ray GetAimRay() {
		var ray = playerCamera.Source.ScreenPointToRay(aim.position);
		// The origin moves along the ray to the point level with the prop's center, so
		// disguiseDistance is measured from beside the prop rather than from the camera. Example:
		// a center 5 units ahead along the ray moves the origin 5 units forward.
		var center = prop.Center - ray.origin;

		var overhead = Vector3.Project(center, ray.direction);
		ray.origin += overhead;

		return ray;
	}

	private void DebugMode() {
		if (!PhotonNetwork.connected) PhotonNetwork.offlineMode = true;

		if (PhotonNetwork.offlineMode) {
			Cursor.lockState = CursorLockMode.Locked;

			var me = GetComponent<PhotonView>();
			var propData = new PropData { nickname = "My Prop" };
			GetComponent<Prop>().OnInstantiate(me, propData);
			GetComponent<PropVisuals>().OnInstantiate(me, propData);
			GetComponent<PlayerMovement>().OnInstantiate(me);
		}
	}

}
